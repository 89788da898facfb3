/*
 * Tracks which world regions are unlocked, builds their runtime Region objects and drives
 * unlocking. LoadDefs reads region definitions from config before Begin runs. Begin merges saved
 * unlock flags with tracked unlock actions, builds each region, maps cells to regions, computes
 * neighbours, then queues and flushes an initial state per region. Unlocks are queued by
 * UnlockRegion and applied by FlushRegionStateChanges, which sets terrain, records the unlock,
 * grants first-time XP and moves the unlock sign to the next candidate. Inventory, currency and XP
 * events refresh whether that candidate is affordable. End reverses Begin, and Dispose also clears
 * the definitions.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Talrora.DataModel;
using Core;
using gs.log;
using gs;
using gs.data;
using Talrora.GameStates.World.Regions;
using Talrora.Tracking;

namespace Talrora.Managers
{
    public class RegionManager
    {
        /// <summary>
        /// Serves both as the key in the state data and as the prefix of the ActionTracker paths
        /// that record unlocks.
        /// </summary>
        public const string STATE_PATH = "unlockedregions";
        const string UnlockedState = "unlocked";
        /// <summary>
        /// The empty delegate means raising the event with no subscribers does not throw.
        /// </summary>
        public static event System.Action<string, string> RegionStateChangeEvent = delegate { };

        /// <summary>
        /// A pending state change. Its delta list is created lazily and stays null when there is
        /// nothing to apply, and FlushRegionStateChanges checks for that.
        /// </summary>
        public class RegionStateChange
        {
            public string RegionId { get; private set; }
            public string StateName { get; private set; }

            public List<IDeltaContext> DeltaContexts { get; private set; }

            public RegionStateChange(string regionId, string stateName)
            {
                this.RegionId = regionId;
                this.StateName = stateName;
            }

            public void AddDeltaContext(IDeltaContext deltaContext)
            {
                if (DeltaContexts == null)
                    DeltaContexts = new List<IDeltaContext>();
                DeltaContexts.Add(deltaContext);
            }
        }

        static gs.log.Logger logger = gs.LoggerFactory.GetLogger<RegionManager>();
        /// <summary>
        /// Holds only definitions that have anchor cells, because LoadDefs skips the rest.
        /// </summary>
        static Dictionary<string, RegionDef> regionDefMap = new Dictionary<string, RegionDef>();
        static Dictionary<string, Talrora.GameStates.World.Regions.Region> regions = new Dictionary<string, Talrora.GameStates.World.Regions.Region>();
        /// <summary>
        /// Region id to unlock flag, read with Opt(id, false). It is null before Begin and after
        /// End. When Begin creates it, the same dictionary is stored in the state data, so later
        /// flags land there.
        /// </summary>
        static Dictionary<string, object> unlockedRegionIds;
        static string nextUnlockableRegion;
        static Talrora.GameStates.World.Regions.RegionUnlockFlowManager unlockFlow;
        /// <summary>
        /// Cell index to region id for every built region. CalculateNeighborRegions reads it, so it
        /// must be filled for all regions before neighbours are computed.
        /// </summary>
        static Dictionary<int, string> cellIdToRegionMap = new Dictionary<int, string>();
        static Queue<RegionStateChange> queuedRegionStateChanges = new Queue<RegionStateChange>();
        static List<string> allAssetIds = new List<string>();
        public static List<string> AssetIdsToLoad
        {
            get { return allAssetIds; }
        }
        /// <summary>
        /// Region id to the ids of regions whose cells border it, filled in Begin.
        /// </summary>
        static Dictionary<string, string[]> regionNeighborsMap = new Dictionary<string, string[]>();

        /// <summary>
        /// True when there is no unlock flow or the flow is not busy.
        /// </summary>
        public static bool UnlocksAllowed
        {
            get
            {
                return unlockFlow == null || unlockFlow.Busy == false;
            }
        }

        public static void LoadDefs()
        {
            regionDefMap.Clear();

            // Only the keys of the config "region" section are used here; RegionDef(regionId) gets
            // its own fields.
            Dictionary<string, object> regionDefs = gs.data.Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, "region");
            foreach (string regionId in regionDefs.Keys)
            {
                RegionDef regionDef = new RegionDef(regionId);
                if (regionDef.AnchorCellIds != null)
                {
                    regionDefMap.Add(regionId, regionDef);
                }
            }
            
            // Rebuilt on each call from three sources. Distinct runs per source only, so an id
            // that appears in two sources is listed twice.
            allAssetIds = new List<string>();
            allAssetIds.AddRange(RegionUnlockFlowManager.ASSETS_LOADED_ON_START);
            allAssetIds.AddRange(regionDefMap.
                Values.
                SelectMany(x => x.Teasers.Select(y => y.AssetId)).
                Distinct());
            allAssetIds.AddRange(regionDefMap.
                Values.
                Select(x => x.LockedStateAssetId).
                Distinct());
        }

        public static void LoadModels()
        {
        }
        
        /// <summary>
        /// Drops the reference without calling Dispose. Afterwards SetRegionState uses a debris
        /// delay of 0 and applies unlock deltas directly instead of moving a sign.
        /// </summary>
        public static void DisableUnlockFlow() 
        {
            unlockFlow = null;
        }

        public static void Begin(IDictionary<string, object> stateData)
        {
            if (stateData.Has<Dictionary<string, object>>(STATE_PATH))
            {
                unlockedRegionIds = stateData.Get<Dictionary<string, object>>(STATE_PATH);

                // Fill in empty region flags.
                var entriesWithNullValues = (from entry in unlockedRegionIds where entry.Value == null select entry.Key).ToArray();
                foreach (string regionId in entriesWithNullValues)
                {
                    unlockedRegionIds[regionId] = true;
                }
            }
            else
            {
                unlockedRegionIds = new Dictionary<string, object>();
                stateData.Set(STATE_PATH, unlockedRegionIds);
            }

            // Now go through and check if they are unlocked from the tracking.
            foreach (var predefinedRegion in regionDefMap.Keys)
            {
                // A region whose flag is false or missing is still marked unlocked if its unlock
                // action has been tracked at least once.
                if (!unlockedRegionIds.Opt(predefinedRegion, false) &&
                    ActionTracker.GetTrackCount(ActionTracker.ConstructPath(STATE_PATH, predefinedRegion)) > 0)
                {
                    unlockedRegionIds[predefinedRegion] = true;
                }
            }

            // Bootstrap the regions
            foreach (KeyValuePair<string, RegionDef> entry in regionDefMap)
            {
                // Create the region
                Talrora.GameStates.World.Regions.Region region;
                try
                {
                    // A region whose construction throws is logged and skipped. It keeps its
                    // definition but gets no Region, cells or neighbour entry, so
                    // IsRegionTouchingUnlockedCells is false for it and it never becomes the next
                    // unlockable region.
                    region = new Talrora.GameStates.World.Regions.Region(entry.Value, WorldManager.CurrentWorld);
                }
                catch (System.Exception e)
                {
                    logger.Warn(e.Message, e);
                    continue;
                }
            
                string regionId = entry.Key;
                regions[regionId] = region;
                // ToDictionary throws if one region's Cells contains the same index twice.
                cellIdToRegionMap.AddRange(Enumerable.
                    ToDictionary(region.Cells, cell => cell, _ => regionId));
                    
                // An already unlocked region queues the unlocked state. Because its flag is
                // already true, QueueRegionStateChange attaches no XP reward.
                string regionState = entry.Value.DefaultState;
                if (unlockedRegionIds.Opt(regionId, false))
                {
                    regionState = UnlockedState;
                }
                    
                QueueRegionStateChange(regionId, regionState);
            }

            // This runs in a second pass so every region's cells are already in cellIdToRegionMap
            // when neighbours are looked up.
            foreach (Talrora.GameStates.World.Regions.Region region in regions.Values)
            {
                regionNeighborsMap[region.Def.Id] = CalculateNeighborRegions(region.Def, region.Cells, region.Grid);
            }


            // These three subscriptions are removed again in End.
            InventoryManager.OnInventoryModified += OnInventoryModified;
            PlayerModel.Instance.CurrencyChangedEvent += CurrencyChangedEvent;
            PlayerModel.Instance.XpChangedEvent += XpChangedEvent;

            // unlockFlow is still null here and OnRegionStateChange is not yet subscribed, so the
            // initial states apply terrain deltas directly and do not trigger this class's
            // handler.
            FlushRegionStateChanges();

            // Picked after the flush, from the merged unlock flags.
            nextUnlockableRegion = GetNextUnlockableRegion();
            if (nextUnlockableRegion != null)
            {
                unlockFlow = new RegionUnlockFlowManager(GetSignPosition(nextUnlockableRegion));
                UpdateNextUnlockableRegionSign();
            }
            
            RegionStateChangeEvent += OnRegionStateChange;
        }

        public static void End()
        {
            if (unlockFlow != null)
            {
                unlockFlow.Dispose();
                unlockFlow = null;
            }

            // Every built Region is disposed before the map is cleared.
            foreach (Talrora.GameStates.World.Regions.Region region in regions.Values)
            {
                region.Dispose();
            }
            regions.Clear();

            nextUnlockableRegion = null;
            unlockedRegionIds = null;
            cellIdToRegionMap.Clear();
            regionNeighborsMap.Clear();
            queuedRegionStateChanges.Clear();

            RegionStateChangeEvent -= OnRegionStateChange;
            InventoryManager.OnInventoryModified -= OnInventoryModified;
            PlayerModel.Instance.CurrencyChangedEvent -= CurrencyChangedEvent;
            PlayerModel.Instance.XpChangedEvent -= XpChangedEvent;
        }
        
        public static void Dispose()
        {
            End();
            regionDefMap.Clear();
        }

        /// <summary>
        /// The sign offset from the definition is relative to the region grid's position. The
        /// result is Vector3.zero when the region was not built or has no grid.
        /// </summary>
        public static Vector3 GetSignPosition(string regionId)
        {
            Talrora.GameStates.World.Regions.Region region;
            if (regions.TryGetValue(regionId, out region) && region.Grid != null)
            {
                return region.Grid.transform.position + region.Def.SignPosition;
            }
            
            return Vector3.zero;
        }

        /// <summary>
        /// Candidates are locked regions that border an unlocked region and whose dependency is
        /// met, ordered by account level requirement. OrderBy is stable, so ties keep dictionary
        /// enumeration order.
        /// </summary>
        public static List<RegionDef> GetNextNUnlockableRegions(int count)
        {
            return (from regionDef
                in (from regionDef in regionDefMap.Values select regionDef)
                where IsRegionUnlocked(regionDef.Id) == false
                   && IsRegionTouchingUnlockedCells(regionDef.Id) == true
                   && IsRegionUnlockDependencyMet(regionDef.Id) == true
                orderby regionDef.AccountLevelRequirement
                select regionDef).Take(count).ToList();
        }

        /// <summary>
        /// Same selection as GetNextNUnlockableRegions, but returns only the first id, or null when
        /// no region qualifies.
        /// </summary>
        public static string GetNextUnlockableRegion()
        {
            return (from regionDef
                in (from regionDef in regionDefMap.Values select regionDef)
                where IsRegionUnlocked(regionDef.Id) == false
                    && IsRegionTouchingUnlockedCells(regionDef.Id) == true
                    && IsRegionUnlockDependencyMet(regionDef.Id) == true
                orderby regionDef.AccountLevelRequirement
                select regionDef.Id).FirstOrDefault();
        }

        public static ICollection<RegionDef> GetAllRegions()
        {
            return regionDefMap.Values;
        }
        
        /// <summary>
        /// Unknown regions are ignored, and no event is raised for them. "unlocked" sets terrain to
        /// Unlocked. The first time, it also records the flag, tracks the action, runs quest checks
        /// and picks the next region; if a flow and a next region exist, the terrain delta goes to
        /// MoveTo instead of being applied here. "locked" applies FullyLocked. Any other name
        /// changes no terrain but still raises the event.
        /// </summary>
        private static void SetRegionState(string regionId, string targetState)
        {
            Talrora.GameStates.World.Regions.Region region;
            if (!regions.TryGetValue(regionId, out region))
            {
                return;
            }

            if (targetState == UnlockedState)
            {
                IContext delta = region.SetTerrainState(Talrora.DataModel.Terrain.TerrainState.Unlocked, unlockFlow != null ? unlockFlow.DebrisInstantiationDelay : 0f);
                
                if (!unlockedRegionIds.Opt(regionId, false))
                {
                    // The flag is set before GetNextUnlockableRegion so this region drops out of
                    // the candidates and its neighbours can qualify.
                    unlockedRegionIds.Set(regionId, true);
                    ActionTracker.Track(ActionTracker.ConstructPath(STATE_PATH, regionId), 1);
                    TalroraQuestManager.RunChecks();
                    
                    // Move to next region
                    nextUnlockableRegion = GetNextUnlockableRegion();
                    if (unlockFlow != null) 
                    {
                        if (nextUnlockableRegion != null) 
                        {
                            unlockFlow.MoveTo(GetSignPosition(nextUnlockableRegion), delta);
                            RegionStateChangeEvent(regionId, targetState);
                            return;
                        }
                        else
                        {
                            // With no region left to unlock, the flow is disposed and the delta is
                            // applied below.
                            unlockFlow.Dispose();
                            unlockFlow = null;
                        }
                    }
                }
                
                delta.Apply();
            }
            else if (targetState == "locked")
            {
                // Locked
                IContext delta = region.SetTerrainState(Talrora.DataModel.Terrain.TerrainState.FullyLocked, 0f);
                delta.Apply();
            }
            
            RegionStateChangeEvent(regionId, targetState);
        }
        
        /// <summary>
        /// Does nothing when the region is already unlocked or was not built. Buildings on its
        /// cells get an UnlockedTS if they have none. The unlock itself only takes effect at the
        /// next FlushRegionStateChanges, because the flag is set in SetRegionState.
        /// </summary>
        public static void UnlockRegion(string regionId)
        {
            if (!unlockedRegionIds.Opt(regionId, false))
            {
                Talrora.GameStates.World.Regions.Region region;
                if (regions.TryGetValue(regionId, out region))
                {
                    var lockedCells = from idx in region.Cells select region.Grid.GetCellAtIndex(idx);
                    foreach (Talrora.GameStates.World.Cell cell in lockedCells)
                    {
                        if (cell.HasPlaceable())
                        {
                            Talrora.GameStates.World.Placeable placeable = PlaceableManager.GetPlaceable(cell.PlaceableId);
                            if (placeable.Building.Model.UnlockedTS <= 0)
                            {
                                placeable.Building.Model.UnlockedTS = ServerTimestampManager.NowTimestamp;
                            }
                        }
                    }

                    QueueRegionStateChange(regionId, UnlockedState);
                }
            }
        }

        /// <summary>
        /// The XP delta is created when the change is queued but is applied only at flush, after
        /// SetRegionState. regionDefMap[regionId] throws for an id without a definition.
        /// </summary>
        private static void QueueRegionStateChange(string regionId, string stateName)
        {
            var regionChange = new RegionStateChange(regionId, stateName);
            if (stateName == UnlockedState && !unlockedRegionIds.Opt(regionId, false))
            {
                // Only give out the XP reward the first time
                regionChange.AddDeltaContext(PlayerModel.Instance.AddXp(regionDefMap[regionId].XPReward));
            }
            queuedRegionStateChanges.Enqueue(regionChange);
        }

        /// <summary>
        /// Changes run in queue order, and each change's deltas are applied right after its state.
        /// The queue is cleared only once all entries are processed.
        /// </summary>
        public static void FlushRegionStateChanges()
        {
            foreach (var regionChange in queuedRegionStateChanges)
            {
                SetRegionState(regionChange.RegionId, regionChange.StateName);

                // Apply delta context
                if (regionChange.DeltaContexts != null)
                {
                    foreach (var deltaContext in regionChange.DeltaContexts)
                        deltaContext.Apply();
                }
            }
            queuedRegionStateChanges.Clear();
        }

        public static List<string> GetUnlockedRegions()
        {
            // Every value must be a bool, because the cast throws otherwise. This class only ever
            // writes true.
            return (from entry in unlockedRegionIds where ((bool)entry.Value) == true select entry.Key).ToList();
        }

        /// <summary>
        /// Returns null for a null, empty or unknown id.
        /// </summary>
        public static RegionDef GetRegionDef(string regionId)
        {
            if (String.IsNullOrEmpty(regionId))
            {
                return null;
            }

            if (regionDefMap.ContainsKey(regionId) == false)
            {
                return null;
            }

            return regionDefMap[regionId];
        }

        public static string GetRegionFromLockedStateObject(LockedStateObject lockedObj)
        {
            // Linear search over all built regions. Returns null when no region owns that object.
            Talrora.GameStates.World.Regions.Region region = regions.Values.FirstOrDefault(x => x.LockedStateObject == lockedObj);
            return region != null ? region.Def.Id : null;
        }

        /// <summary>
        /// Returns null for a cell outside every region. IsCellInUnlockedRegion then reports false
        /// through IsRegionUnlocked's empty-id check.
        /// </summary>
        public static string GetRegionFromCell(Talrora.GameStates.World.Cell cell)
        {
            string regionId;
            if (cellIdToRegionMap != null && cellIdToRegionMap.TryGetValue(cell.Index, out regionId))
            {
                return regionId;
            }
            else
            {
                return null;
            }
        }

        public static int[] GetCellsInRegion(string regionId)
        {
            Talrora.GameStates.World.Regions.Region region;
            if (regions.TryGetValue(regionId, out region))
            {
                return region.Cells;
            }
            else
            {
                return null;
            }
        }

        private static void UpdateNextUnlockableRegionSign()
        {
            if (nextUnlockableRegion != null && unlockFlow != null)
            {
                unlockFlow.Affordable = CanAffordRegion(nextUnlockableRegion);
            }
        }

        /// <summary>
        /// True when any neighbour is unlocked. False when the region has no neighbour entry.
        /// </summary>
        public static bool IsRegionTouchingUnlockedCells(string regionId)
        {
            string[] neighbors;
            if (regionNeighborsMap.TryGetValue(regionId, out neighbors))
            {
                return neighbors.Any(IsRegionUnlocked);
            }
            
            return false;
        }

        public static bool IsRegionUnlockDependencyMet(string regionId)
        {
            // Throws KeyNotFoundException for an id with no definition. A region with no
            // dependency set always passes.
            RegionDef regionDef = regionDefMap[regionId];

            return String.IsNullOrEmpty(regionDef.RegionDependency) == true ||
                   unlockedRegionIds.Opt(regionDef.RegionDependency, false);
        }

        /// <summary>
        /// Collects the ids of regions that own a cell next to this region, using index arithmetic
        /// on a grid of Width columns. With one anchor, the cells are treated as rows of four in
        /// ascending index order. With more anchors, every cell's four neighbours are checked,
        /// skipping cells of the region itself.
        /// </summary>
        static string[] CalculateNeighborRegions(RegionDef regionDef, int[] regionCells, Talrora.GameStates.World.IGrid grid)
        {
            HashSet<string> neighborRegions = new HashSet<string>();
            string regionIdTmp;

            // Single anchor point
            if (regionDef.AnchorCellIds.Count == 1)
            {
                for (int cellIndex = 0; cellIndex < regionCells.Length; cellIndex++)
                {
                    // Check if cell below is in a region
                    if (cellIndex < 4)
                    {
                        // In the single-anchor branch, only the first four cells look one row
                        // lower (index minus Width). With Width 10 and first cells 22 to 25, it
                        // checks cells 12 to 15.
                        int cell = regionCells[cellIndex] - grid.Width;
                        if (cell > -1 && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }

                    // Check if cell above is in a region
                    if (cellIndex > (regionCells.Length - 1) - 4)
                    {
                        int cell = regionCells[cellIndex] + grid.Width;
                        if (cell < grid.Cells.Count && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }
                    
                    // Check cell to the left
                    if (cellIndex % 4 == 0)
                    {
                        int cell = regionCells[cellIndex] - 1;
                        // An index that divides by Width starts a row. Subtracting 1 from it would
                        // wrap to the previous row's last cell: with Width 10, cell 30 would reach
                        // 29.
                        if (regionCells[cellIndex] % grid.Width == 0)
                        {
                            // Do nothing. Because we are on the edge of a row of the grid
                        }
                        else if (cell > -1 && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }

                    // Check cell to the right
                    if ((cellIndex + 1) % 4 == 0)
                    {
                        int cell = regionCells[cellIndex] + 1;
                        // Likewise, a cell whose index plus 1 divides by Width ends a row, so its
                        // right-hand step is skipped.
                        if ((regionCells[cellIndex] + 1) % grid.Width == 0)
                        {
                            // Do nothing. Because we are on the edge of the grid
                        }
                        else if (cell < grid.Cells.Count && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }
                }
            }
            // Multiple anchor points
            else
            {
                // Array.IndexOf is a linear scan, so this branch costs about n squared for n
                // region cells.
                foreach (int cellIndex in regionCells)
                {
                    // Check if cell right is in a region
                    if ((cellIndex + 1) % grid.Width != 0)
                    {
                        int cell = cellIndex + 1;
                        if (Array.IndexOf(regionCells, cell) == -1 && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }

                    // Check if cell left is in a region
                    if (cellIndex % grid.Width != 0)
                    {
                        int cell = cellIndex - 1;
                        if (Array.IndexOf(regionCells, cell) == -1 && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }

                    // Check if cell above is in a region
                    if (cellIndex >= grid.Width)
                    {
                        int cell = cellIndex - grid.Width;
                        if (Array.IndexOf(regionCells, cell) == -1 && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }

                    // Check if cell below is in a region
                    if (cellIndex + grid.Width < grid.Width * grid.Height)
                    {
                        int cell = cellIndex + grid.Width;
                        if (Array.IndexOf(regionCells, cell) == -1 && cellIdToRegionMap.TryGetValue(cell, out regionIdTmp))
                        {
                            neighborRegions.Add(regionIdTmp);
                        }
                    }
                }
            }
            
            return neighborRegions.ToArray();
        }

        /// <summary>
        /// Requires the account level first, then at least the required quantity of every item. Any
        /// shortfall returns false. Throws for an id without a definition.
        /// </summary>
        public static bool CanAffordRegion(string regionId)
        {
            RegionDef regionDef = regionDefMap[regionId];

            if (PlayerModel.Instance.Level < regionDef.AccountLevelRequirement)
            {
                return false;
            }

            foreach (KeyValuePair<string, long> itemReq in regionDef.ItemRequirements)
            {
                if (!InventoryManager.HasAtleast(itemReq.Key, itemReq.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsCellInUnlockedRegion(Talrora.GameStates.World.Cell cell)
        {
            string regionId = GetRegionFromCell(cell);
            return IsRegionUnlocked(regionId);
        }

        public static bool IsRegionUnlocked(string regionId)
        {
            // A null or empty id counts as locked.
            return String.IsNullOrEmpty(regionId) == false && unlockedRegionIds.Opt(regionId, false);
        }

        /// <summary>
        /// Refreshes the sign's affordability and re-registers unlocked placeables on every state
        /// change, including "locked" ones.
        /// </summary>
        private static void OnRegionStateChange(string regionId, string regionState)
        {
            UpdateNextUnlockableRegionSign();
            
            if (regionState == UnlockedState)
            {
                // Check for any regions that may now be unlockable.
                foreach (RegionDef regionDef in regionDefMap.Values)
                {
                    // You are already unlocked!
                    if (unlockedRegionIds.Opt(regionDef.Id, false))
                    {
                        continue;
                    }
                    
                    if (PlayerModel.Instance.Level >= regionDef.AccountLevelRequirement)
                    {
                        if (IsRegionUnlockDependencyMet(regionDef.Id))
                        {
                        }
                    }
                }
            }
            
            PlaceableManager.TryRegisterUnlockedPlaceables();
        }

        /// <summary>
        /// Inventory, XP and currency changes can all change affordability, so each refreshes the
        /// sign.
        /// </summary>
        static void OnInventoryModified(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            UpdateNextUnlockableRegionSign();
        }

        static void XpChangedEvent(XpDeltaContext obj)
        {
            UpdateNextUnlockableRegionSign();
        }

        static void CurrencyChangedEvent(CurrencyDeltaContext obj)
        {
            UpdateNextUnlockableRegionSign();
        }
    }
}
