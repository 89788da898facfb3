/*
 * Represents one grid cell on top of a CellModel, which holds its type, prefab id and flags. Its
 * world placement comes from the parent Grid's width, height and unoriented index, centred on the
 * grid and then offset by the grid's transform. Bounds and editor gizmos are built from that
 * position. Setters that would change model data throw NotSupportedException.
 */
using Core;
using Talrora.DataModel;
using System;
using UnityEngine;
using Talrora.Managers;

namespace Talrora.GameStates.World
{
    public class Cell : ICell
    {
        /// <summary>
        /// Bit values that can be combined with |; the lowest one is 0x0002.
        /// </summary>
        [Flags]
		public enum CellFlags
		{
			WALKABLE = 0x0002,
			PORTAL = 0x0004,
			BRIDGE = 0x0008
		}

        [HideInInspector, SerializeField]
        int index;

        CellModel cellModel;

        Grid parentGrid = null;

		CellTypePrefab cellTypePrefab;
		/// <summary>
		/// Small downward offset, added to every local position.
		/// </summary>
		static Vector3 CellTypePrefabOffset = new Vector3(0, -.01f, 0);

		// 
		// Placables are objects placed on top of empty cells. Like a Hut, or Trees.
		//
		string placeableId = string.Empty;

		static readonly string DEFAULT_FLAGS_KEY = "cell-default-flags";
        static readonly string DEFAULT_PLACEABLE_FLAGS_KEY = "placeable-cell-default-flags";

        /// <summary>
        /// Read from GlobalsManager as an int and cast on each access.
        /// </summary>
        public static Cell.CellFlags DefaultFlags { get { return (Cell.CellFlags)GlobalsManager.Get<int>(DEFAULT_FLAGS_KEY); } }
        public static Cell.CellFlags DefaultPlaceableFlags { get { return (Cell.CellFlags)GlobalsManager.Get<int>(DEFAULT_PLACEABLE_FLAGS_KEY); } }

        public void Init(CellModel cellModel)
        {
            this.cellModel = cellModel;

            UpdateCellType();
        }

		public void UpdateCellTypePrefab(string cellTypePrefabId)
		{
			cellModel.CellTypePrefabId = cellTypePrefabId;
			UpdateCellType();
		}
		
        private void UpdateCellType()
        {
		}

        #region Cleanup A.K.A Teardown A.K.A Dispose 
        /// <summary>
        /// Repeated calls are harmless, because the prefab field is set to null after it is
        /// destroyed.
        /// </summary>
        public void Dispose()
        {
            DestroyCellTypePrefab();
        }

        void DestroyCellTypePrefab()
        {
            if (cellTypePrefab != null)
            {
                cellTypePrefab.Dispose();
                UnityEngine.Object.Destroy(cellTypePrefab.gameObject);
                cellTypePrefab = null;
            }
        }
        #endregion

        public Boolean HasPlaceable()
		{
			// IsNullOrEmpty already covers null; any non-empty id counts as a placeable.
			return (placeableId != null && !String.IsNullOrEmpty(placeableId));
		}

        public Rect GetWorldBounds()
        {
            Vector3 cellLocation = this.Position;
            float left = cellLocation.x - 0.5f;
            float top = cellLocation.z + 0.5f;

            // Rect x maps to world x and Rect y to world z; the height of -1 makes the rect reach
            // from top down to top - 1.
            var bounds = new Rect(left, top, 1, -1);

            return bounds;
        }

        /// <summary>
        /// Return the cell's bounds as a unit-sized box around its position
        /// </summary>
        public Bounds AABBBounds
        {
            get
            {
				Bounds result = new Bounds(Position, Vector3.one);

				return result;
			}
        }

        public Bounds GridGraphBounds
        {
            get
            {
                // Wider than the cell's unit box by 0.25 on each side in x and z.
                Bounds result = new Bounds(Position, new Vector3(1.5f, 1, 1.5f));

                return result;
            }
        }

		public Int32 Index
		{
			get { return index; }
			set { index = value; }
		}
		public String CellTypeId { get { return CellModel.CellTypeId; } set { throw (new NotSupportedException()); } }

		public String CellTypePrefabId { get { return CellModel.CellTypePrefabId; } set { throw (new NotSupportedException()); } }

		public Cell.CellFlags Flags { get { return CellModel.Flags; } set { throw (new NotSupportedException()); } }

		/// <summary>
		/// The setter casts explicitly, so an IGrid that is not a Grid throws InvalidCastException.
		/// </summary>
		public IGrid ParentGrid { get { return parentGrid; } set { parentGrid = (Grid) value;  } }

		public CellModel CellModel { get { return cellModel; } }
		public String PlaceableId { get { return placeableId; } set { placeableId = value; } }

		public Vector3 LocalPosition {
			get
			{
				var unorientedCellIndex = (ParentGrid as Grid).GetUnorientedCellIndex(index);
				var row = (unorientedCellIndex / ParentGrid.Width);
                var col = (unorientedCellIndex % ParentGrid.Width);

                // Centres the grid on its origin: with Width 4, column 0 gets x = -2, and
                // GridCellOffset moves that to -1.5, the middle of the cell. Rows run toward
                // negative z.
                var localPos = new Vector3(col - (ParentGrid.Width / 2f), 0, -row + (ParentGrid.Height / 2f)) + CellTypePrefabOffset + GridCellOffset;
                return localPos;
            }
        }

        public Vector3 Position
        {
			get
			{
				// Needs ParentGrid to be set.
				return LocalPosition + ((ParentGrid as MonoBehaviour).transform.position);
			}
        }

		public void OnDrawGizmos()
		{
			DrawGizmos(Color.green);
		}

		public void OnDrawGizmosSelected()
		{
			DrawGizmos(Color.blue);
		}

		static Vector3 GridCellOffset = new Vector3(0.5f, 0, -0.5f);

		void DrawGizmos(Color color)
		{
			Gizmos.color = Color.green;
			var position = Position;
            Gizmos.DrawLine(new Vector3(position.x - .5f, 0, position.z + .5f),
				new Vector3(position.x + .5f, 0, position.z + .5f));
			Gizmos.DrawLine(new Vector3(position.x - .5f, 0, position.z - .5f),
				new Vector3(position.x + .5f, 0, position.z - .5f));
			Gizmos.DrawLine(new Vector3(position.x - .5f, 0, position.z + .5f),
				new Vector3(position.x - .5f, 0, position.z - .5f));
			Gizmos.DrawLine(new Vector3(position.x + .5f, 0, position.z + .5f),
				new Vector3(position.x + .5f, 0, position.z - .5f));

			var highlightColor = color;
			highlightColor.a = 0.25f;
			Gizmos.color = highlightColor;

			Gizmos.DrawCube(position, new Vector3(1, 0, 1));
		}

	}
}
