using Talrora.NGUI;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings {

	/// <summary> 
	/// Collector component of a harvestable tree building; exposes its drag-drop item.
	/// </summary>
	public class HarvestableTreeBuildingCollector : MonoBehaviour {

        private SGNUIDragDropItem dragDropItem;
        public SGNUIDragDropItem DragDropItem
        {
            get
            {
                // Looks the component up on first use and caches it; while none is attached, every
                // access searches again and returns null.
                if(dragDropItem == null)
                {
                    dragDropItem = GetComponent<SGNUIDragDropItem>();
                }
                return dragDropItem;
            }
        }

		public void Init() {
		}
	}
}
