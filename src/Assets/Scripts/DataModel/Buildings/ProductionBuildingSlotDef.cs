/*
 * Defines how many production queue slots a building has, how many are free, and what each extra
 * slot costs. CacheGSData reads the total and free slot counts, then builds the extra slot cost
 * list from numbered currency type and amount keys through SlotCostDef.Create.
 * GetNextProductionBuildingSlotCostDef picks the next slot's cost from that list based on the
 * current queue size.
 */
using System.Collections.Generic;
using gs.log;

namespace Talrora.DataModel.Buildings {
    public class ProductionBuildingSlotDef : BaseDefinition {
        public class SlotCostDef {
            const string BASE_CURRENCY_TYPE_KEY = "slotcurrencytype{0}";
            const string BASE_CURRENCY_AMOUNT_KEY = "slotcurrencyamount{0}";

            string cachedCurrencyType;
            int cachedCurrencyAmount;

            public SlotCostDef(string currencyType, int currencyAmount) {
                cachedCurrencyType = currencyType;
                cachedCurrencyAmount = currencyAmount;
            }

            /// <summary>
            /// Reads the slotcurrencytypeN and slotcurrencyamountN keys for the given count; for
            /// example, count 2 reads slotcurrencytype2 and slotcurrencyamount2. Returns null when
            /// the type is missing or empty or the amount is zero or below, so the caller skips
            /// that slot.
            /// </summary>
            public static SlotCostDef Create(int count, Dictionary<string, object> data) {
                string currencyType = gs.data.Data.Opt<string>(data, string.Format(BASE_CURRENCY_TYPE_KEY, count), null);
                
                if (string.IsNullOrEmpty(currencyType)) {
                    return null;
                }

                int currencyAmount = gs.data.Data.Opt<int>(data, string.Format(BASE_CURRENCY_AMOUNT_KEY, count), 0);

                if (currencyAmount <= 0) {
                    return null;
                }

                return new SlotCostDef(currencyType, currencyAmount);
            }

            public string CurrencyType {
                get {
                    return cachedCurrencyType;
                }
            }

            public int CurrencyAmount {
                get {
                    return cachedCurrencyAmount;
                }
            }
        }

        public const string CONFIG_PATH = "productionbuildingslots";
        public const string DEFAULT_ID = "default";

        const string TOTAL_SLOTS_KEY = "totalslots";
        const string FREE_SLOTS_KEY = "freeslots";

        private int cachedTotalSlots;
        private int cachedFreeSlots;
        private List<SlotCostDef> extraSlotCosts = new List<SlotCostDef>();

        public ProductionBuildingSlotDef(string id) : base(id) {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        private static Logger logger = gs.LoggerFactory.GetLogger<ProductionBuildingSlotDef>();

        protected override void CacheGSData() {
            base.CacheGSData();

            if (!TryGetConfigProperty(TOTAL_SLOTS_KEY, out cachedTotalSlots, true)) {
                logger.Error(string.Format("{0} has invalid total slots.", id));
            }

            if (!TryGetConfigProperty(FREE_SLOTS_KEY, out cachedFreeSlots, true)) {
                logger.Error(string.Format("{0} has invalid free slots.", id));
            }

            // Cleared first so that a repeated load doesn't append duplicates.
            extraSlotCosts.Clear();

            // Reads slot numbers 1 to TotalSlots - 1. Slots with no valid cost are skipped, so
            // later costs move down one place in the list.
            for (int i = 1; i < cachedTotalSlots; ++i) {
                SlotCostDef def = SlotCostDef.Create(i, Config);

                if (def != null) {
                    extraSlotCosts.Add(def);
                }
            }
        }

        /// <summary>
        /// Expects currentQueueSize between FreeSlots and TotalSlots. The index counts from the
        /// first paid slot and is clamped to the last cost. Example: with 5 total, 2 free and 4
        /// costs, a queue of 2 gives costs[0], a queue of 4 gives costs[2], and a queue of 5 gives
        /// null.
        /// </summary>
        public SlotCostDef GetNextProductionBuildingSlotCostDef(int currentQueueSize) {
            if (currentQueueSize == TotalSlots) {
                return null;
            }

            int index = currentQueueSize - FreeSlots;

            if (index >= extraSlotCosts.Count) {
                return extraSlotCosts[extraSlotCosts.Count - 1];
            }

            return extraSlotCosts[index];
        }

        public int TotalSlots {
            get {
                return cachedTotalSlots;
            }
        }

        public int FreeSlots {
            get {
                return cachedFreeSlots;
            }
        }
    }
}
