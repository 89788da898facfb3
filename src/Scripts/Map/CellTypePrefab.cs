using UnityEngine;

using Core;

namespace Talrora.GameStates.World
{
    /**
     * A CellTypePrefab is a prefab asset that can be applied to cells on a grid and parented to the cell for some visual aspect changes to a cell
     */
    public class CellTypePrefab : MonoBehaviour
    {
        // Output path for generated cell type prefab assets
        [HideInInspector]
        public static string PrefabSourceOutputPath = "Assets/Resources/Runtime/CellTypePrefabs/";

		[SerializeField]
		string id;

		/// <summary>
		/// Called by Cell just before this prefab's GameObject is destroyed.
		/// </summary>
		public void Dispose()
		{
		}

		public string Id { get { return id; } set { id = value; } }
		
	}
}
