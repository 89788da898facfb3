/*
 * Reads one terrain item's category, display name id, coin and gem costs, required account level
 * and display index from "terrain.<id>" once at construction. DisplaySort orders items by display
 * index, and the properties return the cached values without further lookups.
 */
using UnityEngine;
using Core;
using Talrora.Managers;

namespace Talrora.DataModel
{
	public class TerrainItemDef : BaseDefinition
	{
		private string cachedCategory;
        private string cachedDisplayNameId;
        private int cachedCoinCost;
        private int cachedGemCost;
        private int cachedAccountLevelRequired;
        private int cachedDisplayIndex;

        public const string CONFIG_PATH = "terrain";
		public const string CATEGORY_KEY = "category";
        private const string DISPLAY_NAME_ID_KEY = "displaynameid";
        public const string COIN_COST_KEY = "coincost";
        public const string GEM_COST_KEY = "gemcost";
        public const string ACCOUNT_LEVEL_REQUIRED_KEY = "accountlevelrequired";
        public const string DISPLAY_INDEX_KEY = "displayindex";

		public TerrainItemDef(string id) : base(id)
		{
			this.fullConfigPath = TerrainItemDef.CONFIG_PATH + "." + id;
			CacheGSData();
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<TerrainItemDef>();

		protected override void CacheGSData () 
		{
			// Missing fields are logged at different levels: the category as an error, the display
			// name id and display index as warnings, and the three cost and level fields not at
			// all.
			base.CacheGSData();

			if(!TryGetConfigProperty<string>(TerrainItemDef.CATEGORY_KEY, out cachedCategory, true))
			{
				logger.Error("Item {0} has invalid category.", id);
			}

            if (!TryGetConfigProperty<string>(TerrainItemDef.DISPLAY_NAME_ID_KEY, out cachedDisplayNameId, true))
            {
                logger.Warn(string.Format("CellTypePrefab {0} has invalid Display Name Id", id));
            }

            TryGetConfigProperty<int>(TerrainItemDef.COIN_COST_KEY, out cachedCoinCost, true);
            TryGetConfigProperty<int>(TerrainItemDef.GEM_COST_KEY, out cachedGemCost, true);
            TryGetConfigProperty<int>(TerrainItemDef.ACCOUNT_LEVEL_REQUIRED_KEY, out cachedAccountLevelRequired, true);

			if(!TryGetConfigProperty<int>(TerrainItemDef.DISPLAY_INDEX_KEY, out cachedDisplayIndex, true))
			{
				logger.Warn("Item {0} has invalid display index.", id);
			}
		}

        /// <summary>
        /// Ascending DisplayIndex comparison for List.Sort: items at 3 and 3 give 0, and items at 1
        /// and 7 give -1. List.Sort is not stable, so items with equal indexes may come out in any
        /// order.
        /// </summary>
        public static int DisplaySort(TerrainItemDef a, TerrainItemDef b)
        {
            return a.DisplayIndex < b.DisplayIndex ? -1 : (a.DisplayIndex == b.DisplayIndex ? 0 : 1);
        }

		public string Category
		{
			get { return cachedCategory; }
		}

        public string DisplayNameId
        {
            get { return cachedDisplayNameId; }
        }

        public int CoinCost
        {
            get { return cachedCoinCost; }
        }

        public int GemCost
        {
            get { return cachedGemCost; }
        }

        public int AccountLevelRequired
        {
            get { return cachedAccountLevelRequired; }
        }

        public int DisplayIndex
        {
            get { return cachedDisplayIndex; }
        }
	}
}
