/*
 * Lets a UI object keep per-state snapshots of itself in a serialized container. Saving, showing
 * and deleting a state each forward the state index, and this object where needed, to the
 * container. Adding a state first appends a slot and then stores the object's current look into
 * it.
 */
namespace Talrora.UI.State
{
    using UnityEngine;

    public class UIStateElement : MonoBehaviour
    {
        [SerializeField]
        private UIStateDataContainer stateDataContainer;

        public void SaveState(int stateIndex)
        {
            this.stateDataContainer.StoreData(stateIndex, base.gameObject);
        }

        public void ShowState(int stateIndex)
        {
            this.stateDataContainer.ApplyData(stateIndex, base.gameObject);
        }

        public void StateAdded(int stateIndex)
        {
            this.stateDataContainer.AddData();
            this.stateDataContainer.StoreData(stateIndex, base.gameObject);
        }

        public void StateDeleted(int stateIndex)
        {
            this.stateDataContainer.DeleteData(stateIndex);
        }

        public void ResetAll()
        {
            // Replaces the container with a new one, discarding all stored state data.
            this.stateDataContainer = new UIStateDataContainer();
        }
    }
}
