/*
 * Holds one grid cell. Its region and flags come from read-only config, while its cell type and
 * chosen prefab live in a state dictionary, which is created empty when none is given. CacheGSData
 * runs once in the constructor and turns missing type ids into empty strings. After that, the
 * CellTypePrefabId setter resolves a prefab through CellTypeManager, updates CellTypeId to match
 * and raises DispatchModelChanged. CellTypeDef, CellTypePrefabAssetId and GetAssetIds are worked
 * out from those two ids on each call.
 */
using System.Collections.Generic;

using Core;

using gs.data;

using Talrora.GameStates.World;
using Talrora.Managers;

namespace Talrora.DataModel
{
    public class CellModel : BaseModel
    {
        private const string REGION_KEY = "regionid";
        private const string FLAGS_KEY = "flags";
        private const string DEFAULT_FLAGS_KEY = "cell-default-flags";
        private const string DEFAULT_PLACEABLE_FLAGS_KEY = "placeable-cell-default-flags";
        private const string CELL_TYPE_KEY = "celltypeid";
        private const string CELL_TYPE_PREFAB_KEY = "celltypeprefabid";

        private string cachedRegionId;
        private string cachedCellTypeId;
        private string cachedCellTypePrefabId;

        /// <summary>
        /// Incremented by every constructor call and never decremented here, so it counts cells
        /// created, not cells alive.
        /// </summary>
        public static int CellModelCount;

        public CellModel (IDictionary<string, object> config, IDictionary<string, object> state)
        {
            configData = config;

            // A null state gets a fresh empty dictionary, so the setters below always have
            // somewhere to write.
            if (state == null)
            {
                stateData = (Dictionary<string, object>) Data.Obj();
            }
            else
            {
                stateData = state;
            }

            CacheGSData();

            CellModelCount++;
        }

        public string RegionId
        {
            get { return cachedRegionId; }
        }

        /// <summary>
        /// Filled from config during CacheGSData. Assigning it later changes only this object, not
        /// State or config.
        /// </summary>
        public Cell.CellFlags Flags { get; set; }

        public string CellTypeId
        {
            get { return cachedCellTypeId; }
            // Writes through SetStateProperty without raising a change event; the CellTypePrefabId
            // setter does the dispatching.
            set
            {
                cachedCellTypeId = value;
                SetStateProperty(CELL_TYPE_KEY, cachedCellTypeId);
            }
        }

        public string CellTypePrefabId
        {
            get { return cachedCellTypePrefabId; }
            set
            {
                cachedCellTypePrefabId = value;

                // Clearing the prefab also clears the type id, so the two ids never disagree.
                if(string.IsNullOrEmpty(cachedCellTypePrefabId))
                {
                    CellTypeId = string.Empty;
                    Data.Del(State, CELL_TYPE_PREFAB_KEY);
                    DispatchModelChanged();
                    return;
                }

                var cellTypeDef = CellTypeManager.GetCellTypeDefForPrefab(cachedCellTypePrefabId);

                // A prefab id that CellTypeManager cannot resolve is discarded: both ids become
                // empty and the prefab key is deleted.
                if(cellTypeDef == null)
                {
                    CellTypeId = string.Empty;
                    cachedCellTypePrefabId = string.Empty;
                    Data.Del(State, CELL_TYPE_PREFAB_KEY);
                }
                else
                {
                    CellTypeId = cellTypeDef.Id;
                    Data.Set(State, CELL_TYPE_PREFAB_KEY, cachedCellTypePrefabId);
                }

                DispatchModelChanged();
            }
        }

        /// <summary>
        /// Resolved on every read. Returns null when no type id is set.
        /// </summary>
        public CellTypeDef CellTypeDef
        {
            get
            {
                string cellTypeId = CellTypeId;

                if(string.IsNullOrEmpty(cellTypeId))
                {
                    return null;
                }

                return CellTypeManager.GetCellTypeDef(cellTypeId);
            }
        }

        public string CellTypePrefabAssetId
        {
            get
            {
                // Null when CellTypeManager finds no prefab definition for the current pair of
                // type id and prefab id.
                var cellTypePrefabDef = CellTypeManager.GetCellTypePrefabDefFromId(CellTypeId, CellTypePrefabId);

                if(cellTypePrefabDef == null)
                {
                    return null;
                }

                return cellTypePrefabDef.AssetId;
            }
        }

        public override List<string> GetAssetIds ()
        {
            var assetId = CellTypePrefabAssetId;
            // Returns null, not an empty list, when there is no asset, so callers must check for
            // null.
            return assetId != null ? new List<string>(){ assetId } : null;
        }

        // - CacheGSData -----------------------------------------------------------

        protected override void CacheGSData ()
        {
            int flags;
            // Config flags are stored as an int and cast to Cell.CellFlags; a missing value falls
            // back to Cell.DefaultFlags.
            Flags = TryGetConfigProperty(FLAGS_KEY, out flags) ? (Cell.CellFlags) flags : Cell.DefaultFlags;
            TryGetConfigProperty(REGION_KEY, out cachedRegionId);

            TryGetStateProperty(CELL_TYPE_KEY, out cachedCellTypeId);
            // Null and empty are both folded into string.Empty, so right after loading the getters
            // never return null.
            if(string.IsNullOrEmpty(cachedCellTypeId))
            {
                cachedCellTypeId = string.Empty;
            }

            TryGetStateProperty(CELL_TYPE_PREFAB_KEY, out cachedCellTypePrefabId);
            if(string.IsNullOrEmpty(cachedCellTypePrefabId))
            {
                cachedCellTypePrefabId = string.Empty;
            }
        }
    }
}
