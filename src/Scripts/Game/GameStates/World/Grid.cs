/*
 * Builds a cell grid from a GridModel and keeps track of the Placeable objects that sit on it. It
 * answers placement questions, pathfinding and walkability queries, and marker lookups. Init must
 * run first: it caches child containers and markers, creates one Cell per cell model, rotates the
 * index map when the grid belongs to a placeable, optionally creates the pathfinding controller,
 * and then sets up terrain. Placement finders try candidate anchor rectangles against three tests:
 * unlocked regions, overlap with other placeables, and cell-type compatibility. AddPlaceable and
 * RemovePlaceable then update the model, stamp or clear cell ownership and rebuild the placeable
 * map from the hierarchy. Width and Height swap with the parent placeable's orientation, and an
 * index map turns unrotated indices into rotated ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Talrora.DataModel;
using Talrora.GameStates.World.Terrain;
using Talrora.Managers;
using Talrora.Utils;
using gs;
using Core;
using Pathfinding;


namespace Talrora.GameStates.World {
	public class Grid : MonoBehaviour, IGrid, IMarkerLookup
	{
		/// <summary>
		/// Static, so every Grid instance writes through the same logger.
		/// </summary>
		private static gs.log.Logger logger = LoggerFactory.GetLogger<Grid>();

		/// <summary>
		/// InitTerrain reads this field only during Init, so a terrain assigned afterwards is not
		/// initialized by this class.
		/// </summary>
		public Talrora.GameStates.World.Terrain.TerrainGrid TerrainGrid {
			get {
				return terrain;
			}
			set {
				terrain = value;
			}
		}

		[SerializeField]			private string id;
		[SerializeField]			private TerrainGrid terrain;

		/// <summary>
		/// Cell i is built from cell model i in Init. Dispose sets the list to null, so members
		/// that read cells cannot be used after Dispose.
		/// </summary>
		private List<ICell> cells = new List<ICell>();
		/// <summary>
		/// Keyed by PlaceableModel.Id. UpdatePlaceableMap rebuilds it from the children of the
		/// Placeables container, so it reflects the hierarchy rather than the GridModel.
		/// </summary>
		private Dictionary<string, Placeable> placeableMap = new Dictionary<string, Placeable>();

		public List<Placeable> PlaceableList {
			// Returns a new list on each call, so callers get a snapshot that later map rebuilds
			// do not change.
			get { return placeableMap.Values.ToList(); }
		}

		public GridGraphController GridGraphController {
			get {
				return gridGraphController;
			}
		}

		public Rect RectBounds {
			// Measured in cells with its origin at 0,0, unlike GetWorldSpaceBounds, which is
			// placed in world units.
			get { return new Rect(0, 0, Width, Height); }
		}

		public Bounds AABBBounds {
			// Computed once in Init from the transform position with size Width/2, 100, Height/2.
			// It is not recomputed when the transform moves or the orientation changes.
			get { return bounds; }
		}

		public Transform CachedTransform {
			get { return cachedTransform; }
		}

		public Placeable ParentPlaceable {
			// parentObject holds at most one object, so at most one of ParentPlaceable and
			// ParentSector is non-null.
			get { return this.parentObject as Placeable; }
		}

		public Sector ParentSector {
			get { return this.parentObject as Sector; }
		}

		private Transform cachedTransform;
		private GridModel gridModel;
		private Bounds bounds;
		private Transform placeableContainer;
		private Transform markersContainer;
		private GridGraphController gridGraphController;
		private Object parentObject;

		/// <summary>
		/// Maps an unrotated cell index to the index of the rotated cell. It stays null unless the
		/// grid has a parent placeable. CreateIndexOrientationList resets it to identity and Rotate
		/// permutes it.
		/// </summary>
		private int[] indexOrientationList;

		private BoxCollider boxCollider;

	    /// <summary>
	    /// The order matters. parentObject must be set before Width, Height and Rotate read
	    /// ParentPlaceable. markersContainer must be found before CacheMarkers. Cells and rotation
	    /// must exist before the pathfinding controller is given this grid. If gridModel is null,
	    /// the cell list is left as it was.
	    /// </summary>
	    public void Init(GridModel gridModel, bool createPathfindingGrid, Object parentObject = null)
	    {
	        this.gridModel = gridModel;
	        this.parentObject = parentObject;
	        cachedTransform = transform;
            // FindChild returns null when the child is missing. UpdatePlaceableMap enumerates this
            // container, so a grid without a Placeables child cannot rebuild its map.
            placeableContainer = cachedTransform.FindChild("Placeables");
	        markersContainer = cachedTransform.FindChild("Markers");

	        CacheMarkers();

	        // Width and Height already reflect the parent placeable's orientation here, because
	        // parentObject was assigned above.
	        bounds = new Bounds(cachedTransform.position, new Vector3(Width / 2f, 100f, Height / 2f));
	        if (gridModel != null)
	        {
	            cells = new List<ICell>(gridModel.CellModels.Count);
	            for (int i = 0; i < gridModel.CellModels.Count; i++)
	            {
	                Cell cell = new Cell();
	                // A cell's Index is its position in the model list, which is the unrotated
	                // index.
	                cell.Index = i;
	                cell.Init(gridModel.GetCellModel(i));
	                cell.ParentGrid = this;
	                cells.Add(cell);
	            }
	        }

	        if (ParentPlaceable != null) {
	            // Any orientation other than WEST builds the map with clockwise turns. WEST uses a
	            // single counterclockwise turn.
	            Rotate(ParentPlaceable.Orientation != PlaceableUtils.Orientation.WEST);
	        }

	        // Without this controller, IsWalkable and HasPortals return false and the
	        // walkable-position helpers fall back to the transform position.
	        if (createPathfindingGrid)
	        {
	            gridGraphController = new GridGraphController();
	            gridGraphController.Init(this);
	        }

			InitTerrain();
	    }

		/// <summary>
		/// The cells argument shadows the field and must be sorted ascending, because membership is
		/// tested with BinarySearch. A model is skipped when it is already instantiated, anchored
		/// outside the list, rejected by the filter, fails to load, or lacks a Placeable component.
		/// The map is rebuilt only once, after the loop.
		/// </summary>
		public void InstantiatePlaceables(List<int> cells, System.Func<PlaceableModel, bool> filter, System.Action<Placeable> onInstantiated = null)
	    {
	        List<PlaceableModel> placeableModels = gridModel.GetPlaceableModels();
	        for (int i = 0; i < placeableModels.Count; i++) {
	            PlaceableModel placeableModel = placeableModels[i];

	            // Ignore if a placeable has already been instantiated for the model
	            if (placeableMap.ContainsKey(placeableModel.Id))
	                continue;
	            // A negative BinarySearch result means the anchor index is not in the list.
	            if ((cells.BinarySearch(placeableModel.AnchorCellIndex) < 0)) continue;
	            if (!filter(placeableModel)) continue;
	            GameObject placeableGO = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(placeableModel.AssetId);
	            if (placeableGO == null) {
	                logger.Error(string.Format("Unable to load placeable. AssetId: '{0}', Building Id: '{1}'", placeableModel.AssetId, placeableModel.BuildingId));
	                continue;
	            }

	            Placeable placeable = placeableGO.GetComponent<Placeable>();
	            if (placeable == null) {
	                // The loaded object is destroyed so that a component-less instance is not left
	                // in the scene.
	                Destroy(placeableGO);
	                logger.Error("Placeable missing Placeable component. AssetId: " + placeableModel.AssetId);
	                continue;
	            }

	            // Parenting under the container is what makes UpdatePlaceableMap pick the
	            // placeable up at the end.
	            placeable.transform.SetParent(placeableContainer);
	            placeable.Init(placeableModel, this);
	            UpdatePlaceableCells(placeable, true);

	            if (onInstantiated != null) {
	                onInstantiated(placeable);
	            }
	        }

	        UpdatePlaceableMap();
	    }

	    /// <summary>
	    /// Each placeable is unregistered from PlaceableManager, disposed and destroyed. The map,
	    /// graph controller and cell list are then set to null, so the grid cannot be reused
	    /// without another Init.
	    /// </summary>
	    public void Dispose()
	    {
	        // Placeables
	        if (placeableMap != null) {
	            foreach (Placeable placeable in placeableMap.Values) {
	                PlaceableManager.RemovePlaceable(placeable.Id);
	                placeable.Dispose();
	                Destroy(placeable.gameObject);
	            }
	            placeableMap = null;
	        }

	        // Grid graph controller
	        if (gridGraphController != null) {
	            gridGraphController.Dispose();
	            gridGraphController = null;
	        }

	        // Cells
	        if (cells != null) {
	            for (int i = 0; i < cells.Count; i++) {
	                ((Cell)cells[i]).Dispose();
	            }
	            cells = null;
	        }
	    }

	    /// <summary>
	    /// Resets the map to identity, so each rotation pass starts from the unrotated layout. The
	    /// length is Width * Height, which is the same whichever way the dimensions are swapped.
	    /// </summary>
	    public void CreateIndexOrientationList()
	    {
	        if (ParentPlaceable == null) {
	            return;
	        }

	        int cellCount = Width * Height;
	        indexOrientationList = new int[cellCount];
	        for (int i = 0; i < cellCount; i++) {
	            indexOrientationList[i] = i;
	        }
	    }

	    /// <summary>
	    /// Spreads the flat map row-major into [x, y]. For example, with width 3, entry 4 goes to
	    /// x=1, y=1. The list length must equal width * height.
	    /// </summary>
	    private int[,] Get2DIndexMapFromList(int width, int height)
	    {
	        int[,] twoDimMap = new int[width, height];
	        for (int i = 0, len = indexOrientationList.Length; i < len; i++) {
	            int x = i % width;
	            int y = i / width;
	            twoDimMap[x, y] = indexOrientationList[i];
	        }
	        return twoDimMap;
	    }

	    /// <summary>
	    /// Registers the model, stamps the placeable's Id onto the cells under its current
	    /// AnchorCellIndex, and reparents it before the rebuild so the map includes it.
	    /// </summary>
	    public void AddPlaceable(Placeable placeable)
	    {
	        if (placeable == null) {
	            return;
	        }

	        gridModel.RegisterPlaceable(placeable.PlaceableModel);

	        UpdatePlaceableCells(placeable, true);
	        placeable.CachedTransform.SetParent(placeableContainer);

	        UpdatePlaceableMap();
	    }

	    /// <summary>
	    /// Clears the cells under the previous anchor and size (PrevAnchorCellIndex), not the
	    /// current ones. Detaching from the container drops the placeable from the rebuilt map.
	    /// </summary>
	    public void RemovePlaceable(Placeable placeable)
	    {
	        if (placeable == null) {
	            return;
	        }

	        gridModel.UnregisterPlaceable(placeable.Id);

	        UpdatePlaceableCells(placeable, false);
	        placeable.CachedTransform.SetParent(null);

	        UpdatePlaceableMap();
	    }

	    /// <summary>
	    /// Anchors are row-major with the anchor as the footprint's top-left cell. For example,
	    /// with Width 10, anchor 23 and a 2x2 footprint: x=3, y=2, and cells 23, 24, 33 and 34 are
	    /// touched. The footprint is assumed to lie inside the grid because indices are not
	    /// range-checked. Cells are addressed directly, without the orientation map.
	    /// </summary>
	    public void UpdatePlaceableCells(Placeable placeable, bool addPlaceable)
	    {
	        if (placeable == null) {
	            return;
	        }

	        int x;
	        int y;
	        int cellX;
	        int cellY;
	        int cellIndex;

	        // Remove from cells
	        if (!addPlaceable && placeable.PrevAnchorCellIndex != -1) {
	            x = placeable.PrevAnchorCellIndex % Width;
	            y = placeable.PrevAnchorCellIndex / Width;

	            for (cellY = y; cellY < y + placeable.PrevCellHeight; cellY++) {
	                for (cellX = x; cellX < x + placeable.PrevCellWidth; cellX++) {
	                    cellIndex = cellX + (cellY * Width);
	                    Cell cell = (Cell)cells[cellIndex];
	                    // Clearing writes an empty Id without checking which placeable currently
	                    // owns the cell.
	                    cell.PlaceableId = string.Empty;
	                }
	            }
	        }

	        // Add to cells
	        if (addPlaceable && placeable.AnchorCellIndex != -1) {
	            x = placeable.AnchorCellIndex % Width;
	            y = placeable.AnchorCellIndex / Width;

	            for (cellY = y; cellY < y + placeable.CellHeight; cellY++) {
	                for (cellX = x; cellX < x + placeable.CellWidth; cellX++) {
	                    cellIndex = cellX + (cellY * Width);
	                    Cell cell = (Cell)cells[cellIndex];
	                    cell.PlaceableId = placeable.Id;
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Runs the index through the orientation map, so callers pass unrotated indices and get
	    /// the rotated cell.
	    /// </summary>
	    public Cell GetCellAtIndex(int index)
	    {
	        int orientedIndex = GetOrientedCellIndex(index);
	        return (Cell)cells[orientedIndex];
	    }

		/// <summary>
		/// Collects every anchor at which the footprint fits inside Width by Height. It then draws
		/// random candidates, removing each one that fails, until one passes or none remain. For
		/// example, Width 4, Height 3 and a 2x2 footprint give rows 0 to 1 and columns 0 to 2,
		/// which is 6 candidates. Returns -1 if none pass.
		/// </summary>
		public int GetRandomAvailableAnchorCellIndex(IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return -1;
	        }

	        System.Func<Rect, bool> canPlaceInBounds = (Rect bounds) => {
	            // The placeable itself is ignored in the occupancy test, so its current position
	            // does not block it.
	            return CanPlaceableBePlacedInRegion(bounds) && !IsGridSpaceBoundsOccupied(bounds, placeable) && IsPlaceableTypeCompatible((int)(bounds.x), (int)(bounds.y), placeable);
	        };

	        List<int> availableIndeces = new List<int>();
	        // Rect is a struct, so moving currBounds does not change the placeable's CellBounds.
	        Rect currBounds = placeable.CellBounds;
	        for (int cellY = 0; cellY <= Height - currBounds.height; cellY++) {
	            for (int cellX = 0; cellX <= Width - currBounds.width; cellX++) {
	                availableIndeces.Add((cellY * Width) + cellX);
	            }
	        }

	        while (availableIndeces.Count > 0) {
	            int randomListIndex = Random.Range(0, availableIndeces.Count);
	            int randomCellIndex = availableIndeces[randomListIndex];

	            currBounds.x = randomCellIndex % Width;
	            currBounds.y = randomCellIndex / Width;
	            bool valid = canPlaceInBounds(currBounds);
	            if (valid) {
	                return randomCellIndex;
	            }
	            availableIndeces.RemoveAt(randomListIndex);
	        }
	        return -1;
	    }

	    /// <summary>
	    /// Scans anchors row by row, left to right, and returns the lowest index that passes the
	    /// region, occupancy and type tests. Returns -1 when none pass.
	    /// </summary>
	    public int GetFirstAvailableAnchorCellIndex(IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return -1;
	        }

	        Rect gridSpaceBounds = placeable.CellBounds;
	        int anchorCellIndex = -1;

	        bool validCellFound = false;

	        // Move the grid space bounds rectangle along
	        for (int cellY = 0; cellY <= Height - gridSpaceBounds.height; cellY++) {
	            gridSpaceBounds.y = cellY;

	            for (int cellX = 0; cellX <= Width - gridSpaceBounds.width; cellX++) {
	                gridSpaceBounds.x = cellX;

	                // Check if the placeable can be placed in region
	                if (!CanPlaceableBePlacedInRegion(gridSpaceBounds)) {
	                    continue;
	                }

	                // Check if its currently being occuppied by other placeables
	                if (IsGridSpaceBoundsOccupied(gridSpaceBounds, placeable)) {
	                    continue;
	                }

	                // Check if the space is still valid for this placeable type
	                if (!IsPlaceableTypeCompatible(cellX, cellY, placeable)) {
	                    continue;
	                }

	                anchorCellIndex = (cellY * Width) + cellX;
	                validCellFound = true;
	                break;
	            }

	            if (validCellFound) {
	                break;
	            }
	        }

	        return anchorCellIndex;
	    }

	    /// <summary>
	    /// Walks anchors outward from startingIndex in the order GridUtils.SpiralAnchorIndices
	    /// yields them and returns the first that passes. Each bit in validityFlags skips one test.
	    /// The default of 0 runs all three.
	    /// </summary>
	    public int GetClosestAvailableAnchorCellIndex(IPlaceable placeable, int startingIndex, PlaceableValidityFlags validityFlags = 0)
	    {
	        if (placeable == null) {
	            return -1;
	        }

	        System.Func<Rect, bool> validator = (Rect bounds) => {
	            return ((validityFlags & PlaceableValidityFlags.IgnoreRegion) != 0 || CanPlaceableBePlacedInRegion(bounds))
	                && ((validityFlags & PlaceableValidityFlags.IgnoreBoundsOccupied) != 0 || !IsGridSpaceBoundsOccupied(bounds, placeable))
	                && ((validityFlags & PlaceableValidityFlags.IgnoreTypeCompatibility) != 0 || IsPlaceableTypeCompatible((int)(bounds.x), (int)(bounds.y), placeable));
	        };

	        Rect gridSpaceBounds = placeable.CellBounds;
	        foreach (int cellIndex in GridUtils.SpiralAnchorIndices(this, startingIndex)) {
	            int x = cellIndex % Width;
	            int y = cellIndex / Width;
	            gridSpaceBounds.x = x;
	            gridSpaceBounds.y = y;

	            if (validator(gridSpaceBounds)) {
	                return cellIndex;
	            }
	        }
	        return -1;
	    }

	    /// <summary>
	    /// Unplaced placeables (negative anchor) are skipped. The overlap test uses cell-space
	    /// CellBounds.
	    /// </summary>
	    public List<IPlaceable> GetPlaceablesInGridSpaceBounds(Rect bounds)
	    {
	        List<IPlaceable> placeables = new List<IPlaceable>();
	        foreach (Placeable placeable in PlaceableMap.Values) {
	            if (placeable.AnchorCellIndex < 0)
	                continue;

	            if (IsPlaceableInGridSpaceBounds(placeable, bounds)) {
	                placeables.Add(placeable);
	            }
	        }
	        return placeables;
	    }

	    /// <summary>
	    /// Same as the grid-space version but compares ExpandedWorldBounds.
	    /// </summary>
	    public List<IPlaceable> GetPlaceablesInWorldSpacesBounds(Rect bounds)
	    {
	        List<IPlaceable> placeables = new List<IPlaceable>();
	        foreach (Placeable placeable in PlaceableMap.Values) {
	            if (placeable.AnchorCellIndex < 0)
	                continue;

	            if (IsPlaceableInWorldSpaceBounds(placeable, bounds)) {
	                placeables.Add(placeable);
	            }
	        }
	        return placeables;
	    }

	    /// <summary>
	    /// Returns the first overlapping placeable in dictionary enumeration order. When several
	    /// overlap, which one is returned is not defined by this code.
	    /// </summary>
	    public Placeable GetPlaceableInGridSpaceBounds(Rect bounds)
	    {
	        foreach (Placeable placeable in PlaceableMap.Values) {
	            if (placeable.AnchorCellIndex < 0)
	                continue;

	            if (IsPlaceableInGridSpaceBounds(placeable, bounds)) {
	                return placeable;
	            }
	        }
	        return null;
	    }

	    public bool IsPlaceableInCell(Cell cell)
	    {
	        // An empty Id is what UpdatePlaceableCells writes when it clears a cell.
	        return !string.IsNullOrEmpty(cell.PlaceableId);
	    }

	    public PlaceableModel GetPlaceableModelInCell(Cell cell)
	    {
	        // Looks the model up in the current world model, not in this grid's GridModel.
	        return WorldManager.CurrentWorldModel.GetPlaceableModel(cell.PlaceableId);
	    }

	    /// <summary>
	    /// The region test uses the placeable's current world bounds. The remaining tests use the
	    /// rectangle at cellX, cellY with the placeable's size. The cast requires a concrete
	    /// Placeable.
	    /// </summary>
	    public bool CanPlaceableBePlaced(int cellX, int cellY, IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return false;
	        }

	        if (!CanPlaceableBePlacedInRegion((Placeable)placeable)) {
	            return false;
	        }

	        Rect gridSpaceBounds = new Rect(cellX, cellY, placeable.CellWidth, placeable.CellHeight);

	        // Make sure it doesn't extend past the grid bounds
	        if (!GridUtils.IsGridSpaceBoundsEncasedByGrid(this, gridSpaceBounds)) {
	            return false;
	        }

	        if (IsGridSpaceBoundsOccupied(gridSpaceBounds, placeable)) {
	            return false;
	        }

	        if (!IsPlaceableTypeCompatible(cellX, cellY, placeable)) {
	            return false;
	        }

	        return true;
	    }

	    public void SnapPlaceableToAnchorCellPosition(IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return;
	        }

	        ((Placeable)placeable).CachedTransform.position = GetSnappedPlaceablePosition(placeable);
	    }

	    /// <summary>
	    /// Only sets the anchor, parent grid and position. Cell stamps and the placeable map are
	    /// not changed; AddPlaceable does that.
	    /// </summary>
	    public bool PositionPlaceableOnCell(int x, int y, IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return false;
	        }

	        if (!CanPlaceableBePlaced(x, y, placeable)) {
	            return false;
	        }

	        placeable.AnchorCellIndex = GridUtils.GetCellIndex(this, x, y);
	        ((Placeable)placeable).ParentGrid = this;
	        SnapPlaceableToAnchorCellPosition(placeable);
	        return true;
	    }

	    public bool IsPlaceableInGridSpaceBounds(IPlaceable placeable, Rect bounds)
	    {
	        // Unity's Rect.Overlaps is strict, so footprints that only share an edge, such as
	        // (0,0,2,2) and (2,0,2,2), do not count as overlapping.
	        return placeable != null && bounds.Overlaps(placeable.CellBounds);
	    }

	    public bool IsPlaceableInWorldSpaceBounds(IPlaceable placeable, Rect bounds)
	    {
	        // allowInverse is true because world rectangles here are built with a negative height,
	        // as in GetWorldSpaceBounds.
	        return placeable != null && bounds.Overlaps(placeable.ExpandedWorldBounds, true);
	    }

	    /// <summary>
	    /// The ignored placeable is matched by reference. A null placeableToIgnore skips nothing.
	    /// </summary>
	    public bool IsGridSpaceBoundsOccupied(Rect bounds, IPlaceable placeableToIgnore = null)
	    {
	        foreach (Placeable placeable in PlaceableMap.Values) {
	            if (placeable == (Placeable)placeableToIgnore) {
	                continue;
	            }

	            if (IsPlaceableInGridSpaceBounds(placeable, bounds)) {
	                return true;
	            }
	        }
	        return false;
	    }

	    /// <summary>
	    /// Converts the minimum corner of the placeable's WorldBounds into cell coordinates and
	    /// then collects a CellWidth by CellHeight block. Indices outside the list are skipped, so
	    /// a placeable that is partly off the grid yields fewer cells.
	    /// </summary>
	    public List<Cell> GetCellsUnderPlaceable(Placeable placeable)
	    {
	        if (placeable == null) {
	            return null;
	        }

	        List<Cell> cellsUnderPlaceable = new List<Cell>();

	        Rect bounds = placeable.WorldBounds;

	        Vector2 minCellPosition = GetCellCoordsAtWorldPosition(new Vector3(bounds.xMin, cachedTransform.position.y, bounds.yMin));
	        for (int x = (int)minCellPosition.x; x < (int)(minCellPosition.x + placeable.CellWidth); x++) {
	            for (int y = (int)minCellPosition.y; y < (int)(minCellPosition.y + placeable.CellHeight); y++) {
	                int index = MathUtils.IndexFromCoords(x, y, Width);
	                // Cell out of bounds
	                if (index < 0 || index >= cells.Count) {
	                    continue;
	                }
	                cellsUnderPlaceable.Add((Cell)cells[index]);
	            }
	        }

	        return cellsUnderPlaceable;
	    }

	    /// <summary>
	    /// Same collection as GetCellsUnderPlaceable, but it starts from a cell-space rectangle.
	    /// The result is never null, only possibly empty.
	    /// </summary>
	    public List<Cell> GetCellsUnderGridSpaceBounds(Rect gridSpaceBounds)
	    {
	        List<Cell> cellsUnderPlaceable = new List<Cell>();
	        for (int x = (int)gridSpaceBounds.x; x < (int)(gridSpaceBounds.x + gridSpaceBounds.width); x++) {
	            for (int y = (int)gridSpaceBounds.y; y < (int)(gridSpaceBounds.y + gridSpaceBounds.height); y++) {
	                int index = MathUtils.IndexFromCoords(x, y, Width);
	                // Cell out of bounds
	                if (index < 0 || index >= cells.Count) {
	                    continue;
	                }
	                cellsUnderPlaceable.Add((Cell)cells[index]);
	            }
	        }

	        return cellsUnderPlaceable;
	    }

	    public bool IsWorldSpaceBoundsOccupied(Rect bounds, IPlaceable placeableToIgnore = null)
	    {
	        foreach (Placeable placeable in PlaceableMap.Values) {
	            if (placeable == (Placeable)placeableToIgnore) {
	                continue;
	            }

	            if (IsPlaceableInWorldSpaceBounds(placeable, bounds)) {
	                return true;
	            }
	        }

	        return false;
	    }

	    /// <summary>
	    /// The start cell must lie inside Width by Height. Every footprint cell must then be in
	    /// range and type-compatible. Any failure returns false.
	    /// </summary>
	    public bool IsPlaceableTypeCompatible(int startX, int startY, IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return false;
	        }

	        if ((startX < 0 || startX >= Width) || (startY < 0 || startY >= Height)) {
	            return false;
	        }

	        int cellIndex = -1;

	        for (int x = startX; x < startX + placeable.CellWidth; x++) {
	            for (int y = startY; y < startY + placeable.CellHeight; y++) {
	                cellIndex = MathUtils.IndexFromCoords(x, y, Width);
	                if (cellIndex < 0 || cellIndex >= cells.Count) {
	                    return false;
	                }

	                Cell cell = (Cell)cells[cellIndex];

	                if (!IsPlaceableTypeCompatibleWithCellType(placeable.PlaceableTypeId, cell.CellTypeId)) {
	                    return false;
	                }
	            }
	        }

	        return true;
	    }

	    /// <summary>
	    /// If no cell lies under the placeable, the loop finds nothing to reject and the result is
	    /// true.
	    /// </summary>
	    public bool CanPlaceableBePlacedInRegion(Placeable placeable)
	    {
	        if (placeable == null) {
	            return false;
	        }

	        List<Cell> cellsUnderPlaceable = GetCellsUnderPlaceable(placeable);
	        if (cellsUnderPlaceable == null) {
	            return false;
	        }
	        for (int i = 0; i < cellsUnderPlaceable.Count; i++) {
	            // Region membership is decided by RegionManager for each cell.
	            if (!RegionManager.IsCellInUnlockedRegion(cellsUnderPlaceable[i])) {
	                return false;
	            }
	        }
	        return true;
	    }

	    public bool CanPlaceableBePlacedInRegion(Rect gridSpaceBounds)
	    {
	        List<Cell> cellsUnderPlaceable = GetCellsUnderGridSpaceBounds(gridSpaceBounds);
	        if (cellsUnderPlaceable == null) {
	            return false;
	        }
	        for (int i = 0; i < cellsUnderPlaceable.Count; i++) {
	            if (!RegionManager.IsCellInUnlockedRegion(cellsUnderPlaceable[i])) {
	                return false;
	            }
	        }
	        return true;
	    }

	    /// <summary>
	    /// Takes the top-left cell of the placeable's own Grid, converts its world position into
	    /// this grid's cell coordinates, and tests the footprint from there.
	    /// </summary>
	    public bool IsPlaceableTypeCompatible(IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return false;
	        }

	        Cell topLeftCell = (Cell)((Placeable)placeable).Grid.GetTopLeftCell();
	        if (topLeftCell == null) {
	            return false;
	        }

	        Vector2 coords = GetCellCoordsAtWorldPosition(topLeftCell.Position);
	        return IsPlaceableTypeCompatible((int)coords.x, (int)coords.y, placeable);
	    }

	    /// <summary>
	    /// Indices outside the cell list give null. Otherwise the orientation map is applied.
	    /// </summary>
	    public ICell GetCellAtWorldPosition(Vector3 position)
	    {
	        int index = GetCellIndexAtWorldPosition(position);
	        if (index < 0 || index >= cells.Count) {
	            return null;
	        }
	        return GetCellAtIndex(index);
	    }

	    /// <summary>
	    /// Out-of-range indices, or a null map, pass through unchanged.
	    /// </summary>
	    public int GetOrientedCellIndex(int index)
	    {
	        if (indexOrientationList != null) {
	            if (index < 0 || index >= indexOrientationList.Length) {
	                return index;
	            }
	            return indexOrientationList[index];
	        }
	        return index;
	    }

	    /// <summary>
	    /// Inverts the map by linear search, so the cost grows with cell count. An index that is
	    /// not found is returned unchanged.
	    /// </summary>
	    public int GetUnorientedCellIndex(int orientedIndex)
	    {
	        if (indexOrientationList != null) {
	            if (orientedIndex < 0 || orientedIndex >= indexOrientationList.Length) {
	                return orientedIndex;
	            }
	            for (int i = 0; i < indexOrientationList.Length; i++) {
	                if (indexOrientationList[i] == orientedIndex) {
	                    return i;
	                }
	            }
	        }
	        return orientedIndex;
	    }

	    /// <summary>
	    /// Uses one cell per world unit. Because the world rect has a negative height, yMin is the
	    /// +z edge and row 0 lies at the top. For example, with the grid at the origin, Width 10
	    /// and Height 6: z 2.5 gives row 0 and z -2.9 gives row 5. The int cast truncates toward
	    /// zero, so positions slightly past the left or top edge also map to 0.
	    /// </summary>
	    public Vector2 GetCellCoordsAtWorldPosition(Vector3 position)
	    {
	        Rect bounds = GetWorldSpaceBounds();
	        int x = (int)(((position.x - bounds.xMin) * Width) / (bounds.xMax - bounds.xMin));
	        int y = (int)(((position.z - bounds.yMin) * Height) / (bounds.yMax - bounds.yMin));
	        return new Vector2(x, y);
	    }

	    public int GetCellIndexAtWorldPosition(Vector3 position)
	    {
	        Vector2 coords = GetCellCoordsAtWorldPosition(position);
	        return MathUtils.IndexFromCoords(coords, Width);
	    }

	    public bool ContainsWorldSpacePosition(Vector3 position)
	    {
	        // Inclusive, so points exactly on the grid edge count as inside.
	        return RectTransformUtils.ContainsInclusive(GetWorldSpaceBounds(), position, true);
	    }

	    /// <summary>
	    /// The corner is at minus x and plus z from the transform, and the negative height makes
	    /// the rect extend toward minus z. This matches the row order used by
	    /// GetCellCoordsAtWorldPosition and GetSnappedPlaceablePosition.
	    /// </summary>
	    public Rect GetWorldSpaceBounds()
	    {
	        float width = Width;
	        float height = Height;

	        Vector2 topLeft = new Vector2(
	                                      cachedTransform.position.x - (width / 2.0f),
	                                      cachedTransform.position.z + (height / 2.0f)
	                                     );
	        Vector2 size = new Vector2(width, -height);
	        return new Rect(topLeft, size);
	    }

	    /// <summary>
	    /// Produces the same rectangle as GetWorldSpaceBounds.
	    /// </summary>
	    public Rect GetExpandedWorldSpaceBounds()
	    {
	        float width = Width;
	        float height = Height;

	        Vector2 topLeft = new Vector2(
	                                      cachedTransform.position.x - (width / 2.0f),
	                                      cachedTransform.position.z + (height / 2.0f)
	                                     );
	        Vector2 size = new Vector2(width, -height);
	        return new Rect(topLeft, size);
	    }

	    public bool IsCellIndexValid(int index)
	    {
	        // Checks against Width * Height, not against the current size of the cell list.
	        return (index >= 0) && (index < (Width * Height));
	    }

	    public bool IsCellCoordsValid(int x, int y)
	    {
	        return (x >= 0) && (x <= (Width - 1)) && (y >= 0) && (y <= (Height - 1));
	    }

	    /// <summary>
	    /// Returns null before any cells exist. Otherwise it returns the cell at rotated index 0.
	    /// </summary>
	    public ICell GetTopLeftCell()
	    {
	        if (cells.Count == 0) {
	            return null;
	        }
	        int index = GetOrientedCellIndex(0);
	        return cells[index];
	    }

	    /// <summary>
	    /// Always starts from the identity map and uses the unrotated GridModel sizes, swapping
	    /// width and height after each quarter turn. The clockwise path runs (int)Orientation
	    /// turns; for example, an orientation worth 2 gives two clockwise turns. The
	    /// counterclockwise path runs exactly one turn.
	    /// </summary>
	    public void Rotate(bool clockwise)
	    {
	        if (ParentPlaceable == null) {
	            return;
	        }

	        CreateIndexOrientationList();

	        int width = GridModel != null ? GridModel.Width : 0;
	        int height = GridModel != null ? GridModel.Height : 0;
	        PrintIndexOrientationMap(PlaceableUtils.Orientation.NORTH, width, height);

	        int rotations;
	        int start = (clockwise) ? 0 : (int)ParentPlaceable.Orientation -1;
	        for (int i = start; i < (int)ParentPlaceable.Orientation; i++) {
	            if (clockwise) {
	                RotateClockwise(width, height);
	            } else {
	                RotateCounterClockwise(width, height);
	            }

	            rotations = width;
	            width = height;
	            height = rotations;
	            PrintIndexOrientationMap((PlaceableUtils.Orientation)(i + 1), width, height);
	        }
	    }

	    /// <summary>
	    /// Each pass reads the current map, so turns compose. For example, a 3x2 identity map (rows
	    /// 0 1 2 and 3 4 5) becomes 3 0 4 1 5 2, read as width 2: rows 3 0, 4 1 and 5 2.
	    /// </summary>
	    public void RotateClockwise(int width, int height)
	    {
	        if (ParentPlaceable == null) {
	            return;
	        }

	        int[,] indexMap = Get2DIndexMapFromList(width, height);

	        int newIndex = 0;
	        for (int x = 0; x < width; x++) {
	            for (int y = 0; y < height; y++) {
	                indexOrientationList[newIndex] = indexMap[x, height - 1 - y];
	                newIndex++;
	            }
	        }
	    }

	    /// <summary>
	    /// For the same 3x2 identity map, the result is 2 5 1 4 0 3, read as width 2: rows 2 5, 1 4
	    /// and 0 3.
	    /// </summary>
	    public void RotateCounterClockwise(int width, int height)
	    {
	        if (ParentPlaceable == null) {
	            return;
	        }

	        int[,] indexMap = Get2DIndexMapFromList(width, height);

	        int newIndex = 0;
	        for (int x = 0; x < width; x++) {
	            for (int y = 0; y < height; y++) {
	                indexOrientationList[newIndex] = indexMap[width - 1 - x, y];
	                newIndex++;
	            }
	        }
	    }

	    private void PrintIndexOrientationMap(PlaceableUtils.Orientation orientation, int width, int height)
	    {
	    }

	    public void SwapDimensions()
	    {
	        GridModel.SwapDimensions();
	    }

	    /// <summary>
	    /// NORTH and SOUTH keep the model width, and other orientations report the model height.
	    /// Without a parent placeable the model width is used, and without a model the result is 0.
	    /// </summary>
	    public int Width {
	        get {
	            if (ParentPlaceable != null) {
	                PlaceableUtils.Orientation source = ParentPlaceable.Orientation;
	                if (source == PlaceableUtils.Orientation.NORTH || source == PlaceableUtils.Orientation.SOUTH) {
	                    return GridModel != null ? GridModel.Width : 0;
	                }
	                return GridModel != null ? GridModel.Height : 0;
	            }
	            return GridModel != null ? GridModel.Width : 0;
	        }
	    }

	    /// <summary>
	    /// Mirrors Width: the dimensions swap for orientations other than NORTH and SOUTH.
	    /// </summary>
	    public int Height {
	        get {
	            if (ParentPlaceable != null) {
	                PlaceableUtils.Orientation source = ParentPlaceable.Orientation;
	                if (source == PlaceableUtils.Orientation.NORTH || source == PlaceableUtils.Orientation.SOUTH) {
	                    return GridModel != null ? GridModel.Height : 0;
	                }
	                return GridModel != null ? GridModel.Width : 0;
	            }
	            return GridModel != null ? GridModel.Height : 0;
	        }
	    }

	    public List<ICell> Cells {
	        get {
	            return cells;
	        }
	    }

	    /// <summary>
	    /// Builds a new list on each call. Entries that are not Cell would come out as null because
	    /// of the as cast.
	    /// </summary>
	    public List<Cell> CastedCells {
	        get {
	            List<Cell> output = new List<Cell>();
	            for (int i = 0; i < cells.Count; i++) {
	                output.Add(cells[i] as Cell);
	            }
	            return output;
	        }
	    }

	    public List<IPlaceable> Placeables {
	        get {
	            return placeableMap.Values.Cast<IPlaceable>().ToList();
	        }
	    }

	    /// <summary>
	    /// Set by CacheMarkers during Init. Until then it is null, and GetMarker cannot be used.
	    /// </summary>
	    public Dictionary<string, IMarker> Markers {
	        get;
	        private set;
	    }

	    public IMarker GetMarker(string id)
	    {
	        IMarker marker;
	        return Markers.TryGetValue(id, out marker) ? marker : null;
	    }

	    /// <summary>
	    /// Picks a uniform point within the grid's footprint at the transform's height.
	    /// </summary>
	    public Vector3 GetRandomPosition()
	    {
	        float widthMin = cachedTransform.position.x - (Width / 2f);
	        float widthMax = cachedTransform.position.x + (Width / 2f);
	        float heightMax = cachedTransform.position.z + (Height / 2f);
	        float heightMin = cachedTransform.position.z - (Height / 2f);

	        float x = Random.Range(widthMin, widthMax);
	        float y = Random.Range(heightMax, heightMin);

	        return new Vector3(x, cachedTransform.position.y, y);
	    }

	    /// <summary>
	    /// Returns the transform position when the grid is not walkable or no walkable cell is
	    /// found. Walkable cells from unlocked regions are preferred, and any walkable cell is used
	    /// when no region is unlocked. The chosen cell is snapped to the nearest pathfinding node,
	    /// with the grid's y kept.
	    /// </summary>
	    public Vector3 GetRandomWalkablePosition()
	    {
	        if (!IsWalkable()) {
	            return CachedTransform.position;
	        }

	        ICell[] unlockedCellsInRegions = GetCellsInUnlockedRegions();
	        IEnumerable<ICell> cellsWithFlag;
	        if (unlockedCellsInRegions.Any()) {
	            // Only have us use cells in the grid that we own if they're in an unlocked region
	            cellsWithFlag = unlockedCellsInRegions.Where(c => DoesCellHaveFlag(c, Cell.CellFlags.WALKABLE));
	        } else {
	            cellsWithFlag = GetCellsWithFlag(Cell.CellFlags.WALKABLE);
	        }

	        // Ordering by a random key shuffles the candidates, so FirstOrDefault picks one at
	        // random.
	        ICell cell = cellsWithFlag.OrderBy(_ => Random.value).FirstOrDefault();
	        if (cell == null) {
	            return CachedTransform.position;
	        }

	        Vector3 destination;
	        gridGraphController.GetNearestNodePositionFromWorldPosition(((Cell)cell).Position, out destination);
	        destination.y = CachedTransform.position.y;

	        return destination;
	    }

		/// <summary>
		/// Returns null when the grid is not walkable. Cells are shuffled with a random key and the
		/// first one is returned.
		/// </summary>
		public Cell GetRandomWalkableCell()
	    {
	        if (!IsWalkable()) {
	            return null;
	        }

			IEnumerable<ICell> walkableCells = GetCellsWithFlag(Cell.CellFlags.WALKABLE);
			var randomWalkableCell = walkableCells.OrderBy(_ => Random.value).Cast<Cell>();
			return randomWalkableCell.FirstOrDefault();
	    }


	    /// <summary>
	    /// Clears the map and refills it from the container's children. Children without a
	    /// Placeable are skipped. Dictionary.Add throws if two children share a model Id.
	    /// Placeables positioned on the grid but not parented here are left out.
	    /// </summary>
	    public void UpdatePlaceableMap()
	    {
	        placeableMap.Clear();
	        for (int i = 0; i < placeableContainer.childCount; i++) {
	            Placeable placeable = placeableContainer.GetChild(i).GetComponent<Placeable>();
	            if (placeable == null) {
	                continue;
	            }

	            placeableMap.Add(placeable.PlaceableModel.Id, placeable);
	        }
	    }

	    public Dictionary<string, Placeable> PlaceableMap {
	        get {
	            return placeableMap;
	        }
	    }

	    public string Id {
	        get {
	            return id;
	        }
	        set {
	            id = value;
	        }
	    }

	    public GridModel GridModel {
	        get {
	            return gridModel;
	        }
	    }

	    /// <summary>
	    /// The validity check runs with Default flags against the placeable's current world bounds,
	    /// before it moves. The anchor then becomes the Index of the cell found at worldPos, after
	    /// the orientation map has been applied.
	    /// </summary>
	    public bool PositionPlaceableAtWorldPosition(Vector3 worldPos, IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return false;
	        }
	        if (!CanPlaceableBePlaced(placeable, PlaceableValidityFlags.Default)) {
	            return false;
	        }

	        ICell cell = GetCellAtWorldPosition(worldPos);

	        if (cell == null) {
	            return false;
	        }

	        placeable.AnchorCellIndex = cell.Index;
	        ((Placeable)placeable).ParentGrid = this;
	        SnapPlaceableToAnchorCellPosition(placeable);
	        return true;
	    }

	    /// <summary>
	    /// World-space counterpart of the cell-based check. Each flag bit skips one test: region,
	    /// staying inside the grid's world rect, overlap with others, or type compatibility.
	    /// </summary>
	    public bool CanPlaceableBePlaced(IPlaceable placeable, PlaceableValidityFlags flags = 0)
	    {
	        if (placeable == null) {
	            return false;
	        }

	        if ((flags & PlaceableValidityFlags.IgnoreRegion) == 0) {
	            if (!CanPlaceableBePlacedInRegion((Placeable)placeable)) {
	                return false;
	            }
	        }

	        // Despite its name, this variable holds the grid's world-space rectangle.
	        Rect gridSpaceBounds = GetWorldSpaceBounds();
	        Rect bounds = placeable.WorldBounds;

	        if ((flags & PlaceableValidityFlags.IgnoreWorldBounds) == 0) {
	            if (!RectTransformUtils.ContainsInclusive(gridSpaceBounds, bounds, true)) {
	                return false;
	            }
	        }

	        if ((flags & PlaceableValidityFlags.IgnoreBoundsOccupied) == 0) {
	            if (IsWorldSpaceBoundsOccupied(bounds, placeable)) {
	                return false;
	            }
	        }

	        if ((flags & PlaceableValidityFlags.IgnoreTypeCompatibility) == 0) {
	            if (!IsPlaceableTypeCompatible(placeable)) {
	                return false;
	            }
	        }

	        return true;
	    }

	    /// <summary>
	    /// Orders cells by their distance from the grid's top-left world corner, nearest first.
	    /// </summary>
	    private int SortCellsOnPosition(ICell a, ICell b)
	    {
	        Vector3 topLeftPos = cachedTransform.position;
	        topLeftPos.x -= Width / 2f;
	        topLeftPos.z += Height / 2f;
	        Vector3 aPos = ((Cell)a).Position;
	        Vector3 bPos = ((Cell)b).Position;

	        float distA = Vector3.Distance(topLeftPos, aPos);
	        float distB = Vector3.Distance(topLeftPos, bPos);
	        if ((distA) < (distB)) {
	            return -1;
	        } else if ((distA) > (distB)) {
	            return 1;
	        } else {
	            return 0;
	        }
	    }

	    /// <summary>
	    /// Rules: a missing type on either side passes, and Default or Other cell types accept
	    /// anything. An unknown cell type is logged and fails. A definition with an empty list
	    /// accepts anything; otherwise the placeable type must appear in the list.
	    /// </summary>
	    public bool IsPlaceableTypeCompatibleWithCellType(string placeableTypeId, string cellTypeId)
	    {
	        if (string.IsNullOrEmpty(placeableTypeId) || string.IsNullOrEmpty(cellTypeId)) {
	            // If it has no placeable typeId, then it doesnt have things that would conflict
	            return true;
	        }

	        if (cellTypeId == (string)PlaceableType.Default.Value || cellTypeId == (string)PlaceableType.Other.Value) {
	            return true;
	        }

	        CellTypeDef cellDef = CellTypeManager.GetCellTypeDef(cellTypeId);
	        if (cellDef == null) {
	            logger.Warn(string.Format("Trying to get a CellTypeDef with id '{0}' but it doesn't exist!", cellTypeId));
	            return false;
	        }

	        if (cellDef.PlaceableTypeIds.Count == 0) {
	            return true;
	        }

	        for (int i = 0; i < cellDef.PlaceableTypeIds.Count; i++) {
	            if (placeableTypeId == (string)cellDef.PlaceableTypeIds[i]) {
	                return true;
	            }
	        }

	        return false;
	    }

	    /// <summary>
	    /// Gives the world centre of the footprint. For example, with the grid at the origin, Width
	    /// 10, Height 6, anchor 23 (column 3, row 2) and a 2x2 footprint: x = 3 - 5 + 1 = -1 and z
	    /// = -2 + 3 - 1 = 0. A null placeable yields Vector3.zero.
	    /// </summary>
	    public Vector3 GetSnappedPlaceablePosition(IPlaceable placeable)
	    {
	        if (placeable == null) {
	            return Vector3.zero;
	        }

	        float x = cachedTransform.position.x + (placeable.AnchorCellIndex % Width) - (Width / 2f) + (placeable.CellWidth / 2f);
	        float y = cachedTransform.position.y;
	        float z = cachedTransform.position.z - (placeable.AnchorCellIndex / Width) + (Height / 2f) - (placeable.CellHeight / 2f);

	        return new Vector3(x, y, z);
	    }

	    /// <summary>
	    /// Region cell ids are used directly as indices into this grid's cell list, without the
	    /// orientation map.
	    /// </summary>
	    public ICell[] GetCellsInUnlockedRegions()
	    {
	        return RegionManager.GetUnlockedRegions()
	            .SelectMany(regionId => RegionManager.GetCellsInRegion(regionId))
	            .Select(cellId => cells[cellId]).ToArray();
	    }

		/// <summary>
		/// GetComponentsInChildren without arguments returns only active components. ToDictionary
		/// throws if two markers share an Id.
		/// </summary>
		private void CacheMarkers() {
			if (markersContainer != null) {
				Markers = markersContainer.GetComponentsInChildren<MonoBehaviour>().OfType<IMarker>().ToDictionary(marker => marker.Id, marker => marker);
			} else {
				Markers = new Dictionary<string, IMarker>();
			}
		}

		private void InitTerrain() {
			// Terrain is initialized only when both the scene terrain and the model's terrain data
			// exist.
			if (terrain != null && gridModel.TerrainGridModel != null)
				terrain.Init(gridModel.TerrainGridModel);
		}

	    public bool DoesCellHaveFlag(ICell cell, Cell.CellFlags flag)
	    {
	        ICell _;
	        return DoesCellHaveFlag(cell, flag, out _);
	    }

	    /// <summary>
	    /// If the cell is occupied by a placeable that PlaceableManager knows, the flag is read
	    /// from the matching cell of that placeable's own grid, which lets the building's layout
	    /// override the ground. If that local cell is not found, or no placeable is found, the
	    /// cell's own flag is used. cellWithFlag reports which cell was read.
	    /// </summary>
	    public bool DoesCellHaveFlag(ICell cell, Cell.CellFlags flag, out ICell cellWithFlag)
	    {
	        cellWithFlag = null;
	        if (cell == null) {
	            return false;
	        }

	        bool flagged = false;
			Placeable placeable = PlaceableManager.GetPlaceable(cell.PlaceableId);

	        if (placeable == null) {
	            flagged = CellUtils.IsFlagSet(cell, flag);
	            cellWithFlag = cell;
	        } else {
	            int localCellIndex = MathUtils.ConvertOldIndexToNewRange(cell.Index, placeable.AnchorCellIndex, Width, placeable.CellWidth);
	            var placeableCell = GridUtils.GetCellAtIndex(placeable.Grid, localCellIndex) as Cell;
	            if (placeableCell == null) {
	                flagged = CellUtils.IsFlagSet(cell, flag);
	                cellWithFlag = cell;
	            } else {
	                flagged = CellUtils.IsFlagSet(placeableCell, flag);
	                cellWithFlag = placeableCell;
	            }
	        }
	        return flagged;
	    }

	    public IEnumerable<ICell> GetCellsWithFlag(Cell.CellFlags flag)
	    {
	        // Lazy, so the filter runs again on each enumeration.
	        return cells.Where(cell => DoesCellHaveFlag(cell, flag));
	    }

	    public bool IsWalkable()
	    {
	        // An uninitialized or missing pathfinding controller means the grid is not walkable,
	        // whatever the cell flags say.
	        if (gridGraphController == null || !gridGraphController.Initialized) {
	            return false;
	        }

	        return GetCellsWithFlag(Cell.CellFlags.WALKABLE).Any();
	    }

	    public bool HasPortals()
	    {
	        if (gridGraphController == null || !gridGraphController.Initialized) {
	            return false;
	        }

	        return GetCellsWithFlag(Cell.CellFlags.PORTAL).Any();
	    }

	    /// <summary>
	    /// Uses the global AstarPath instance. Portal cells are tried nearest first, as ordered by
	    /// DistanceComparer, and the first one reachable from the node nearest startPos wins. If
	    /// none is reachable, the result is false and portal is null.
	    /// </summary>
	    public bool GetClosestNavigablePortal(Vector3 startPos, out Cell portal)
	    {
	        portal = null;

	        NNInfo startNode = AstarPath.active.GetNearest(startPos);

	        IEnumerable<Cell> portalCells = GetCellsWithFlag(Cell.CellFlags.PORTAL).Cast<Cell>()
	            .OrderBy(x => x, new CellUtils.DistanceComparer(startPos));

	        foreach (Cell portalCell in portalCells) {
	            NNInfo endNode = AstarPath.active.GetNearest(portalCell.Position);

	            if (!PathUtilities.IsPathPossible(startNode.node, endNode.node)) {
	                continue;
	            }

	            portal = portalCell;
	            return true;
	        }
	        return false;
	    }

	    /// <summary>
	    /// Sorts a copy, so the cell list itself keeps its order. The smallest x wins, and ties go
	    /// to the smallest z.
	    /// </summary>
	    public Cell GetFrontmostCell()
	    {
	        List<ICell> sortedCells = new List<ICell>(cells);
	        sortedCells.Sort(SortCellsOnFrontmostness);
	        return sortedCells[0] as Cell;
	    }

	    private int SortCellsOnFrontmostness(ICell a, ICell b)
	    {
	        Cell cellA = (Cell)a;
	        Cell cellB = (Cell)b;

	        if (cellA.Position.x < cellB.Position.x)
	            return -1;
	        else if (cellA.Position.x > cellB.Position.x)
	            return 1;
	        else {
	            // Lowest z position is the front
	            if (cellA.Position.z < cellB.Position.z)
	                return -1;
	            else
	                return cellA.Position.z > cellB.Position.z ? 1 : 0;
	        }
	    }


	    /// <summary>
	    /// Placable has been updated. Meaning this is the callback for the updated placeable to notify the grid if the graph needs to be updated.
	    /// A grid can brand new the placeable (no transition necessary), or it can swap grids (transition necessary). The second condition requires
	    /// 2 reevaluations of the grid graph (old grid and new grid).
	    /// </summary>
	    /// <param name="updatedPlaceable"></param>
	    /// <param name="placeableChangedGrids"></param>
	    public void UpdateGridGraph(Placeable updatedPlaceable, bool placeableChangedGrids = false)
	    {
	        // A null placeable, or a grid without a controller, does nothing. When a placeable
	        // changes grids, this is expected to run on both grids, and each grid refreshes only
	        // its own side.
	        if (updatedPlaceable == null) {
	            return;
	        }

	        if (GridGraphController != null) {
	            if (placeableChangedGrids) {
	                // if we are the old grid. just use prev bound information, we don't care about the new placeable.
	                if (updatedPlaceable.PrevParentGrid == this) {
	                    GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.PrevCellBounds, updatedPlaceable.PrevMeshBounds);
	                }
	                // we are the new grid, use the new data.
	                else {
	                    GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.CellBounds, updatedPlaceable.MeshBounds);
	                }
	            } else {
	                // update the previous space and the new space, no need to update the whole graph again.
	                GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.PrevCellBounds, updatedPlaceable.PrevMeshBounds);
	                GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.CellBounds, updatedPlaceable.MeshBounds);
	            }
	        }
	    }

		/// <summary>
		/// Refreshes walkability for an arbitrary region. Does nothing when no pathfinding
		/// controller exists.
		/// </summary>
		public void UpdateGridGraph (Rect cellBounds, Bounds meshBounds) {
			if (GridGraphController != null) {
				GridGraphController.UpdateGridGraphWalkability (cellBounds, meshBounds);
			}
		}
	}
}
