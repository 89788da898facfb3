/*
 * Holds the shop id, asset id and icon asset id of one cell type prefab, read from config under a
 * path the caller supplies. The cell type id is not read from config; it is passed in and stored
 * as given.
 */
using Talrora.Managers;

using gs.data;
using gs.log;

namespace Talrora.DataModel {
    public class CellTypePrefabDef : BaseDefinition {
        const string SHOP_ID_KEY = "shopid";
        const string ASSET_ID_KEY = "assetid";
        const string ICON_ASSET_ID_KEY = "iconassetid";

        string cachedCellTypeId;
        string cachedShopId;
        string cachedAssetId;
        string cachedIconAssetId;

        /// <summary>
        /// Example: configPath x.prefabs with id p reads from x.prefabs.p. Both fields are set
        /// before CacheGSData runs.
        /// </summary>
        public CellTypePrefabDef(string configPath, string cellTypeId, string id) : base(id) {
            fullConfigPath = configPath + "." + id;
            cachedCellTypeId = cellTypeId;
            CacheGSData();
        }

        private static Logger logger = gs.LoggerFactory.GetLogger<CellTypePrefabDef>();

        /// <summary>
        /// Does not call base.CacheGSData; each missing key is warned about and loading continues.
        /// </summary>
        protected override void CacheGSData() {
            if (!TryGetConfigProperty(SHOP_ID_KEY, out cachedShopId, true)) {
                logger.Warn(string.Format("CellTypePrefab {0} has invalid Shop Id", id));
            }

            if (!TryGetConfigProperty(ASSET_ID_KEY, out cachedAssetId, true)) {
                logger.Warn(string.Format("CellTypePrefab {0} has invalid Asset Id", id));
            }

            if (!TryGetConfigProperty(ICON_ASSET_ID_KEY, out cachedIconAssetId, true)) {
                logger.Warn(string.Format("CellTypePrefab {0} has invalid Icon Asset Id", id));
            }
        }

        public string CellTypeId {
            get {
                return cachedCellTypeId;
            }
        }

        public string ShopId {
            get {
                return cachedShopId;
            }
        }

        public string AssetId {
            get {
                return cachedAssetId;
            }
        }

        public string IconAssetId {
            get {
                return cachedIconAssetId;
            }
        }
    }
}
