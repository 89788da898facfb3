/*
 * Builds the playable world from a WorldModel and answers spatial queries over it. Awake caches
 * the Sectors, Cats and Characters child containers. Init then instantiates one Sector per sector
 * model into sectorMap, computes the world bounds and makes sure a CutsceneController is attached.
 * The grid, sector and marker lookups all walk sectorMap, so they depend on Init having run and on
 * Dispose not having cleared the map yet.
 */
using Core;
using Core.AssetManager;
using Talrora;
using Talrora.Cutscenes;
using Talrora.DataModel;
using Talrora.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class World : MonoBehaviour, IMarkerLookup
    {
        public static string PrefabSourceOutputPath = "Assets/Resources/Runtime/Worlds/";
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<World>();

        private Transform cachedTransform;

        [SerializeField]
        private string id;

        private Transform sectorContainer;
        private Transform catContainer;
        private Transform characterContainer;
        private Rect worldSize;
        private CutsceneController cutsceneController;

        /// <summary>
        /// Keyed by each entry's key in Model.SectorModels; only sectors that were instantiated and
        /// carry a Sector component are stored.
        /// </summary>
        private Dictionary<string, Sector> sectorMap = new Dictionary<string, Sector>();

        /// <summary>
        /// Set false at the start of Init and true only at its end, so it stays false if Init
        /// throws.
        /// </summary>
        public bool Initialized { get; private set; }
        public WorldModel Model { get; private set; }

        public string Id
        {
            set { id = value; }
            get { return id; }
        }

        public Rect WorldSize
        {
            get { return worldSize; }
        }

        public Transform CatContainer
        {
            get { return catContainer; }
        }

        public Transform CharacterContainer
        {
            get { return characterContainer; }
        }

        private void Awake()
        {
            this.cachedTransform = transform;
            // Points the UI input camera at the Camera child of the UI root.
            UICamera.currentCamera = TalroraGameStateController.Instance.UIRootTransform.FindChildComponent<UICamera>("Camera").cachedCamera;
            // FindChild returns null for a missing child, which leaves the matching container
            // null.
            this.sectorContainer = cachedTransform.FindChild("Sectors");
            this.catContainer = cachedTransform.FindChild("Cats");
            this.characterContainer = cachedTransform.FindChild("Characters");
        }

        public void Init(WorldModel model)
        {
            this.Initialized = false;
            this.Model = model;

            foreach (KeyValuePair<string, SectorModel> pair in Model.SectorModels)
            {
                SectorModel sectorModel = pair.Value;

                // A sector that fails to instantiate is logged and skipped, so the world can come
                // up with fewer sectors than the model lists.
                GameObject sectorObj = AssetManager.Instance.Instantiate<GameObject>(sectorModel.AssetId);
                if (sectorObj == null)
                {
                    logger.Error("Unable to load sector. AssetId: " + sectorModel.AssetId);
                    continue;
                }

                Sector sector = sectorObj.GetComponent<Sector>();

                // An instantiated object without a Sector component is destroyed, so it is not
                // left in the scene.
                if (sector == null)
                {
                    Destroy(sectorObj);
                    logger.Error("Sector missing Sector component. AssetId: " + sectorModel.AssetId);
                    continue;
                }

                sectorObj.transform.SetParent(this.sectorContainer);
                sector.Init(sectorModel, this);

                // Dictionary.Add throws on a key already present, and sectorMap is not cleared at
                // the start of Init.
                sectorMap.Add(pair.Key, sector);
            }

            // Runs after every sector is in place, because CalculateWorldSize reads all grids.
            this.worldSize = CalculateWorldSize();

            // Reuses a CutsceneController already on the object and adds one only when none
            // exists.
            cutsceneController = gameObject.GetComponent<CutsceneController>();
            if (cutsceneController == null)
            {
                cutsceneController = gameObject.AddComponent<CutsceneController>();
            }

            this.Initialized = true;
        }

        public void Dispose()
        {
            if (this.cutsceneController != null)
            {
                this.cutsceneController.Dispose();
                this.cutsceneController = null;
            }

            // Each sector is disposed before its GameObject is destroyed; sectorMap is null
            // afterwards, so the lookups that read it work only before this call.
            if (this.sectorMap != null)
            {
                foreach (Sector sector in this.sectorMap.Values)
                {
                    sector.Dispose();
                    Destroy(sector.gameObject);
                }
                this.sectorMap = null;
            }
        }

        public IMarker GetMarker(string id)
        {
            // Select is lazy and FirstOrDefault stops at the first non-null marker, so sectors
            // after the match are not queried; the result is null when no sector has the id.
            IEnumerable<IMarker> markers = Sectors.Select(sector => sector.GetMarker(id));

            return markers.FirstOrDefault(marker => marker != null);
        }

        public Vector3 WorldToUIPosition(Vector3 worldPosition)
        {
            // Projects through the active game camera to screen space, then back through the UI
            // camera; z is zeroed to put the point on the UI plane.
            Vector3 screenPoint = CameraManager.ActiveCamera.Camera.WorldToScreenPoint(worldPosition);
            Vector3 newWorldPosition = UICamera.mainCamera.ScreenToWorldPoint(screenPoint);
            newWorldPosition.z = 0;

            return newWorldPosition;
        }

        /// <summary>
        /// Builds a new list on each call by concatenating every sector's GridList in map order.
        /// </summary>
        public List<Grid> GetAllGrids()
        {
            var gridList = new List<Grid>();

            foreach (var sector in sectorMap.Values)
            {
                gridList.AddRange(sector.GridList);
            }

            return gridList;
        }

        public List<Grid> GetAllWalkableGrids()
        {
            var gridList = new List<Grid>();

            foreach (var sector in sectorMap.Values)
            {
                var gridListFromSector = sector.GridList;
                for (int i = 0; i < gridListFromSector.Count; i++)
                {
                    if (gridListFromSector[i].IsWalkable())
                    {
                        gridList.Add(gridListFromSector[i]);
                    }
                }
            }

            return gridList;
        }

        /// <summary>
        /// Linear scan over every sector's grids that returns the first matching id, or null.
        /// </summary>
        public Grid GetGridById(string id)
        {
            foreach (var sector in sectorMap.Values)
            {
                var gridListFromSector = sector.GridList;
                for (int i = 0; i < gridListFromSector.Count; i++)
                {
                    if (gridListFromSector[i].Id == id)
                    {
                        return gridListFromSector[i];
                    }
                }
            }

            return null;
        }

        public Grid GetRandomGrid()
        {
            var gridList = GetAllGrids();

            if (gridList.Count == 0)
            {
                return null;
            }

            // Random.Range with int arguments excludes the upper bound, so 4 grids give an index
            // from 0 to 3.
            var randomPos = UnityEngine.Random.Range(0, gridList.Count);

            return gridList[randomPos];
        }

        public Grid GetRandomWalkableGrid()
        {
            var gridList = GetAllWalkableGrids();

            if (gridList.Count == 0)
            {
                return null;
            }

            var randomPos = UnityEngine.Random.Range(0, gridList.Count);

            return gridList[randomPos];
        }

        public List<Grid> GetAllGridsSortedClosestToPosition(Vector3 position)
        {
            List<Grid> grids = GetAllGrids();

            // Sorts nearest first by the distance from each grid's transform to the position, and
            // recomputes both distances on every comparison.
            grids.Sort((Grid gridA, Grid gridB)=>
            {
                if (Vector3.Distance(gridA.transform.position, position) < Vector3.Distance(gridB.transform.position, position))
                    return -1;
                return 1;
            });

            return grids;
        }

        /// <summary>
        /// On success, grid is the first grid in GetAllGrids order that has a free anchor cell for
        /// the placeable. On failure, grid is null and anchorIndex is -1, either from its initial
        /// value or from the last grid checked.
        /// </summary>
        public bool GetFirstAvailableGridPosition(IPlaceable placeable, out Grid grid, out int anchorIndex)
        {
            anchorIndex = -1;
            grid = null;
            foreach(Grid tempGrid in GetAllGrids())
            {
                anchorIndex = tempGrid.GetFirstAvailableAnchorCellIndex(placeable);
                if(anchorIndex != -1)
                {
                    grid = tempGrid;
                    return true;
                }
            }
            return false;
        }

        public Grid GetGridContainingPosition(Vector3 position)
        {
            var gridsAroundPosition = GetAllGridsSortedClosestToPosition(position);

            // Grid bounds are 2D rects tested against the position's x and z, so height is
            // ignored.
            var vector2position = new Vector2(position.x, position.z);

            // Grids are tested nearest first, so where bounds overlap the nearest grid wins; the
            // result is null when no bounds contain the point.
            for(int i = 0; i < gridsAroundPosition.Count; i++)
            {
                if(gridsAroundPosition[i].GetWorldSpaceBounds().ContainsInclusive(vector2position, true))
                {
                    return gridsAroundPosition[i];                
                }
            }

            return null;
        }

        public Sector GetSector(string sectorId)
        {
            Sector sector;

            if (sectorMap.TryGetValue(sectorId, out sector))
            {
                return sector;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list copy, whereas Sectors exposes the map's live value collection.
        /// </summary>
        public List<Sector> SectorList
        {
            get { return sectorMap.Values.ToList<Sector>(); }
        }

        public IEnumerable<Sector> Sectors
        {
            get { return sectorMap.Values; }
        }

        #region Private Member Methods

        private Rect CalculateWorldSize()
        {
            // Starts from an empty Rect at the origin, so the x range only widens from 0; e.g.
            // grids spanning x 5 to 20 give xMin 0 and xMax 20.
            Rect worldSize = new Rect();

            var gridList = GetAllGrids();

            foreach (var grid in gridList)
            {
                var gridWorldSpaceBounds = grid.GetWorldSpaceBounds();

                if (gridWorldSpaceBounds.xMin < worldSize.xMin)
                {
                    worldSize.xMin = gridWorldSpaceBounds.xMin;
                }

                if (gridWorldSpaceBounds.xMax > worldSize.xMax)
                {
                    worldSize.xMax = gridWorldSpaceBounds.xMax;
                }

                if (gridWorldSpaceBounds.yMin > worldSize.yMin)
                {
                    worldSize.yMin = gridWorldSpaceBounds.yMin;
                }

                if (gridWorldSpaceBounds.yMax < worldSize.yMax)
                {
                    worldSize.yMax = gridWorldSpaceBounds.yMax;
                }

            }

            return worldSize;
        }
        #endregion

    }
}
