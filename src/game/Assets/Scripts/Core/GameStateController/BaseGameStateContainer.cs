using UnityEngine;

namespace Core
{
    /// <summary>
    /// Component on a state's prefab, driven by the owning BaseGameState through Reset, Begin,
    /// OnUpdate and Dispose.
    /// </summary>
    public class BaseGameStateContainer : MonoBehaviour
    {
        /// <summary>
        /// Controller instance reference.
        /// </summary>
        protected GameStateController controller;

        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is added or
        /// reset.
        /// </summary>
        public virtual void Reset()
        {
        }

        public virtual void Begin()
        {
        }

        public virtual void OnUpdate(float elapsed)
        {
        }

        public virtual void Dispose()
        {
        }

        public virtual void OnStateMachineEvent(string e, PropertyContainer data)
        {
        }

        /// <summary>
        /// General, may dispatch error events, counting victory states,
        /// or any other wild cards in the design to the state machine.
        /// </summary>
        public void DispatchEvent(string e, PropertyContainer data = null)
        {
            if (controller != null)
            {
                controller.DispatchEvent(e, data);
            }
        }

        public GameStateController Controller
        {
            get { return controller; }
            set { controller = value; }
        }
    }
}
