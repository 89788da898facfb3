/*
 * Loads one shop item's purchase data from the config subtree at "shop.<id>": costs, category,
 * building, ownership cap, stacking group, unlock level and a list of quest unlock requirements.
 * The constructor sets the path and calls CacheGSData, which fills the cached fields, and the
 * properties return them unchanged. Quest requirements come from numbered key pairs read through
 * the nested QuestUnlockData.TryCreate, and reading stops at the first missing number. A second
 * constructor lets a caller supply the building id, which replaces any value read from config.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using gs;
using gs.log;
using gs.data;
using Talrora.Managers;

namespace Talrora.DataModel
{
    [Serializable]
    public class ShopItemDef : BaseDefinition
    {
        /// <summary>
        /// One quest requirement: the quest id and the lowest quest state, as an int, that counts
        /// as meeting it.
        /// </summary>
        public class QuestUnlockData
        {
            public string QuestId;
            public int MinimumQuestState;

            public QuestUnlockData() {}

            /// <summary>
            /// Builds the entry for one slot from keys formed by appending the number, so index 3
            /// reads "questtounlock3" and "queststatetounlock3". Returns null when the quest id is
            /// absent or empty, and that null is what ends the loading loop.
            /// </summary>
            public static QuestUnlockData TryCreate(Dictionary<string, object> config, int index)
            {
                string q = Data.Opt<string>(config, ShopItemDef.QUEST_TO_UNLOCK_BASE_KEY + index.ToString(), null);
                if(string.IsNullOrEmpty(q))
                {
                    return null;
                }

                // When no state is given, the requirement defaults to QuestState.Completed.
                int s = Data.Opt<int>(config, ShopItemDef.QUEST_STATE_TO_UNLOCK_BASE_KEY + index.ToString(), (int)QuestState.Completed); // Default to Quest state COMPLETED

                return new QuestUnlockData()
                {
                    QuestId = q,
                    MinimumQuestState = s
                };
            }
        }

        /// <summary>
        /// MaxCap value that means no ownership limit; it is the default when maxcap is absent.
        /// </summary>
        public const int INFINITE_OWN_AMOUNT = -1;
        /// <summary>
        /// Upper bound on numbered quest slots, so keys past questtounlock10 are never read.
        /// </summary>
        public const int MAX_QUEST_UNLOCK_REQS = 10;
        /// <summary>
        /// AccountLevelToUnlock value used when accountleveltounlock is absent.
        /// </summary>
        public const int NO_ACCOUNT_LEVEL_REQUIRED = 0;

        public const string CONFIG_PATH = "shop";
        public const string BUILDING_ID_KEY = "buildingid";
        public const string CATEGORY_KEY = "category";
        public const string COIN_COST_KEY = "coincost";
        public const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";
        public const string ITEM_COST_KEY = "itemcost";
        public const string ITEM_COST_VALUE_KEY = "itemcostvalue";
        public const string MAX_CAP_KEY = "maxcap";
        public const string STACK_GROUP_KEY = "stackgroup";
        public const string STACK_GROUP_INDEX_KEY = "stackgroupindex";
        public const string LOCKED_TOOLTIP_STRING_ID_KEY = "lockedtooltipstringid";
        public const string ACCOUNT_LEVEL_TO_UNLOCK_KEY = "accountleveltounlock";

        // Quest to unlock base keys
        public const string QUEST_TO_UNLOCK_BASE_KEY = "questtounlock";
        public const string QUEST_STATE_TO_UNLOCK_BASE_KEY = "queststatetounlock";

		private string cachedBuildingId;
        private string cachedCategory;
        private int cachedCoinCost;
        private int cachedPremiumCurrencyCost;
        private string cachedItemCost;
        private int cachedItemCostValue;
        private int cachedMaxCap;
        private string cachedStackGroup;
        private int cachedStackGroupIndex;
        private string cachedLockedTooltipStringId;
        private int cachedAccountLevelToUnlock;

        // List of (Quest IDs, Minimum Quest Phase) to unlock the ShopItem
        private List<QuestUnlockData> cachedQuestsToUnlockList = new List<QuestUnlockData>();

        public ShopItemDef(string id) : base(id)
        {
            this.fullConfigPath = ShopItemDef.CONFIG_PATH + "." + id;
            CacheGSData();
        }

        public ShopItemDef(string id, string buildingId) : base(id)
        {
            this.fullConfigPath = ShopItemDef.CONFIG_PATH + "." + id;
            CacheGSData();
            // Assigned after CacheGSData so the passed building id overwrites the one loaded from
            // config; moving it before the call would let the config value win.
            this.cachedBuildingId = buildingId;
        }

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ShopItemDef>();

        protected override void CacheGSData()
        {
            base.CacheGSData();

            // A missing building id or category is logged as an error but does not stop loading;
            // coin cost, item cost and the stack fields are read without any log.
            if (!TryGetConfigProperty<string>(ShopItemDef.BUILDING_ID_KEY, out cachedBuildingId, true))
            {
                logger.Error("Item {0} has invalid building id.", id);
            }

            if (!TryGetConfigProperty<string>(ShopItemDef.CATEGORY_KEY, out cachedCategory, true))
            {
                logger.Error("Item {0} has invalid category.", id);
            }

            TryGetConfigProperty<int>(ShopItemDef.COIN_COST_KEY, out cachedCoinCost, true);

            if(!TryGetConfigProperty<int>(ShopItemDef.PREMIUM_CURRENCY_COST_KEY, out cachedPremiumCurrencyCost, true))
            {
                logger.Error(string.Format("ShopItemDef {0} has an invalid Premium currency cost", Id));
            }

            TryGetConfigProperty<string>(ShopItemDef.ITEM_COST_KEY, out cachedItemCost, true);
            TryGetConfigProperty<int>(ShopItemDef.ITEM_COST_VALUE_KEY, out cachedItemCostValue, true);

            // Data.Opt returns the fallback when the key is absent, so an item without maxcap gets
            // -1 and one without accountleveltounlock gets 0.
            cachedMaxCap = Data.Opt<int>(Config, ShopItemDef.MAX_CAP_KEY, ShopItemDef.INFINITE_OWN_AMOUNT);
            cachedAccountLevelToUnlock = Data.Opt<int>(Config, ACCOUNT_LEVEL_TO_UNLOCK_KEY, NO_ACCOUNT_LEVEL_REQUIRED);

            TryGetConfigProperty<string>(ShopItemDef.STACK_GROUP_KEY, out cachedStackGroup, true);
            TryGetConfigProperty<int>(ShopItemDef.STACK_GROUP_INDEX_KEY, out cachedStackGroupIndex, true);
            TryGetConfigProperty<string>(ShopItemDef.LOCKED_TOOLTIP_STRING_ID_KEY, out cachedLockedTooltipStringId, true);

            // Load up the quest unlock list. Only loops until it finds an invalid entry.
            for (int i = 1; i <= MAX_QUEST_UNLOCK_REQS; ++i)
            {
                // Slots are read from 1 upward. If questtounlock1 and questtounlock3 are set but
                // questtounlock2 is missing, only slot 1 is loaded, because the null for slot 2
                // reaches the break.
                QuestUnlockData tryCreate = QuestUnlockData.TryCreate(Config, i);
                if (tryCreate != null)
                {
                    cachedQuestsToUnlockList.Add(tryCreate);
                    continue;
                }

                break;
            }
        }

        public string BuildingId
        {
            get { return cachedBuildingId; }
        }

        public string Category
        {
            get { return cachedCategory; }
        }

        public int CoinCost
        {
            get { return cachedCoinCost; }
        }

        public int PremiumCurrencyCost
        {
            get { return cachedPremiumCurrencyCost; }
        }

        public string ItemCost
        {
            get { return cachedItemCost; }
        }

        public int ItemCostValue
        {
            get { return cachedItemCostValue; }
        }

        public int MaxCap
        {
            get { return cachedMaxCap; }
        }

        public string StackGroup
        {
            get { return cachedStackGroup; }
        }

        public int StackGroupIndex
        {
            get { return cachedStackGroupIndex; }
        }

        public string LockedTooltipStringId
        {
            get { return cachedLockedTooltipStringId; }
        }

        public int AccountLevelToUnlock
        {
            get { return cachedAccountLevelToUnlock; }
        }

        /// <summary>
        /// The list is returned directly and keeps slot order; it is empty, never null, when the
        /// item has no quest requirements.
        /// </summary>
        public List<QuestUnlockData> QuestsToUnlockIdList
        {
            get { return cachedQuestsToUnlockList; }
        }
    }
}
