/*
 * Holds one world cell type read from the config under world.celltypes.<id>: its walk penalty, the
 * placeable type ids allowed on it, and a set of cell type prefabs. CacheGSData copies each
 * prefab's settings into a map of string values keyed by prefab id and records every prefab id in
 * a list. GetCellTypePrefabAssetId and GetCellTypeIconAssetId then look up the assetid and
 * iconassetid values in that map.
 */
using System.Collections.Generic;
using Talrora.Managers;
using gs.data;
using gs.log;

namespace Talrora.DataModel {
    public class CellTypeDef : BaseDefinition {
        public const string CONFIG_PATH = "world.celltypes";
        public const string ALL_CELLTYPE_ID = "";
        public const string DEFAULT_CELLTYPE_ID = "";

        const string WALK_PENALTY_KEY = "walkpenalty";
        const string PLACEABLE_TYPES_KEY = "placeabletypes";
        const string CELL_TYPE_PREFABS_KEY = "celltypeprefabs";
        const string ASSET_ID_KEY = "assetid";
        const string ICON_ASSET_ID_KEY = "iconassetid";
        
        uint cachedWalkPenalty;
        List<object> cachedPlaceableTypeIds;

        Dictionary<string, Dictionary<string, string>> cachedCellTypePrefabsMap = new Dictionary<string, Dictionary<string, string>>();
        List<string> cachedCellTypePrefabIds = new List<string>();

        /// <summary>
        /// fullConfigPath must be set before CacheGSData reads from it.
        /// </summary>
        public CellTypeDef(string id) : base(id) {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        private static Logger logger = gs.LoggerFactory.GetLogger<CellTypeDef>();

        protected override void CacheGSData() {
            // This override does not call base.CacheGSData. A missing walk penalty or prefab map
            // is only warned about.
            if (!TryGetConfigProperty(WALK_PENALTY_KEY, out cachedWalkPenalty, true)) {
                logger.Warn(string.Format("CellType {0} has invalid walk penalty.", id));
            }

            Dictionary<string, object> cellTypePrefabsMap;
            if (!TryGetConfigProperty(CELL_TYPE_PREFABS_KEY, out cellTypePrefabsMap, true)) {
                logger.Warn(string.Format("CellType {0} has invalid cell type prefab Map.", id));
            }

            if (cellTypePrefabsMap != null) {
                foreach (string cellTypePrefabId in cellTypePrefabsMap.Keys) {
                    // Every prefab id is listed here, but only ids whose value is a dictionary get
                    // a map entry, so the lookups below return null for the rest.
                    cachedCellTypePrefabIds.Add(cellTypePrefabId);
                    Dictionary<string, object> prefabData = cellTypePrefabsMap[cellTypePrefabId] as Dictionary<string, object>;
                    if (prefabData != null) {
                        Dictionary<string, string> prefabStrings = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, object> entry in prefabData) {
                            // Values are stored as their ToString text, and a null value stays
                            // null.
                            prefabStrings[entry.Key] = entry.Value != null ? entry.Value.ToString() : null;
                        }
                        cachedCellTypePrefabsMap[cellTypePrefabId] = prefabStrings;
                    }
                }
            }

            if (!TryGetConfigProperty(PLACEABLE_TYPES_KEY, out cachedPlaceableTypeIds, true)) {
                logger.Warn(string.Format("CellType {0} has invalid Placeable Type Ids", id));
            }
        }

        /// <summary>
        /// Returns null without logging when the prefab id is unknown, and logs an error before
        /// returning null when the prefab has no assetid.
        /// </summary>
        public string GetCellTypePrefabAssetId(string cellTypePrefabId) {
            if (!cachedCellTypePrefabsMap.ContainsKey(cellTypePrefabId)) {
                return null;
            }

            if (!cachedCellTypePrefabsMap[cellTypePrefabId].ContainsKey(ASSET_ID_KEY)) {
                logger.Error("Missing cell type prefab asset id for cell type prefab id: " + cellTypePrefabId);
                return null;
            }

            return cachedCellTypePrefabsMap[cellTypePrefabId][ASSET_ID_KEY];
        }

        /// <summary>
        /// Same lookup as GetCellTypePrefabAssetId, but for the iconassetid value.
        /// </summary>
        public string GetCellTypeIconAssetId(string cellTypePrefabId) {
            if (!cachedCellTypePrefabsMap.ContainsKey(cellTypePrefabId)) {
                return null;
            }

            if (!cachedCellTypePrefabsMap[cellTypePrefabId].ContainsKey(ICON_ASSET_ID_KEY)) {
                logger.Error("Missing cell type icon asset id for cell type prefab id: " + cellTypePrefabId);
                return null;
            }

            return cachedCellTypePrefabsMap[cellTypePrefabId][ICON_ASSET_ID_KEY];
        }

        /// <summary>
        /// Raw list from the config; the element type is not checked.
        /// </summary>
        public List<object> PlaceableTypeIds {
            get {
                return cachedPlaceableTypeIds;
            }
        }

        public List<string> CellTypePrefabIds {
            get {
                return cachedCellTypePrefabIds;
            }
        }

        public uint WalkPenalty {
            get {
                return cachedWalkPenalty;
            }
        }
    }
}
