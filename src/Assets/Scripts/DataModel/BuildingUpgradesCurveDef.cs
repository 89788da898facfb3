/*
 * Loads building upgrade costs from the config into lists of tier entries grouped by config key.
 * The constructor stores the config path and calls CacheGSData. CacheGSData reads the dictionary
 * at that path and walks each key's list of entry dictionaries. Each entry becomes a
 * BuildingUpgradeCurveEntry with a tier, coin and premium currency costs, and up to five resource
 * requirements. The nested entry class merges the parallel resource id and count lists into one
 * map, and the finished map is exposed through BuildingUpgradeEntriesMap.
 */
using System.Collections.Generic;
using gs.log;

namespace Talrora.DataModel {
    public class BuildingUpgradesCurveDef : BaseDefinition {
        public const string CONFIG_PATH = "buildingupgradescurve";

        private const string TIER_KEY = "tier";
        private const string COIN_COST_KEY = "coincost";
        private const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";

        private const string RESOURCE_PREFIX_KEY = "resource";
        private const string RESOURCE_COUNT_PREFIX_KEY = "resourcecount";
        private const int MAX_UPGRADE_RESOURCES = 5;

        private Dictionary<string, List<BuildingUpgradeCurveEntry>> buildingUpgradeEntriesMap = new Dictionary<string, List<BuildingUpgradeCurveEntry>>();

        /// <summary>
        /// Passes a null id to the base and sets fullConfigPath itself, which must happen before
        /// CacheGSData reads the config at that path.
        /// </summary>
        public BuildingUpgradesCurveDef(string fullConfigPath) : base(null) {
            this.fullConfigPath = fullConfigPath;
            CacheGSData();
        }

        private static Logger logger = gs.LoggerFactory.GetLogger<BuildingUpgradesCurveDef>();

        protected override void CacheGSData() {
            base.CacheGSData();

            // A missing path is only logged, and reading carries on below.
            if (!Talrora.Managers.TalroraDataManager.Config.ContainsKey(this.fullConfigPath)) {
                logger.Error("Path {0} missing from config.", this.fullConfigPath);
            }

            Dictionary<string, object> BuildingUpgradeEntriesMapFromConfig = gs.data.Data.Get<Dictionary<string, object>>(Talrora.Managers.TalroraDataManager.Config, this.fullConfigPath);
            foreach (KeyValuePair<string, object> kvp in BuildingUpgradeEntriesMapFromConfig) {
                List<object> values = kvp.Value as List<object>;
                foreach (object value in values) {
                    // A key's list is created on its first entry, so a key whose config list is
                    // empty gets no map entry at all.
                    if (!buildingUpgradeEntriesMap.ContainsKey(kvp.Key)) {
                        buildingUpgradeEntriesMap[kvp.Key] = new List<BuildingUpgradeCurveEntry>();
                    }

                    Dictionary<string, object> entryData = value as Dictionary<string, object>;
                    int tier = gs.data.Data.Get<int>(entryData, TIER_KEY);
                    // Coin and premium currency costs default to 0 when absent; tier has no
                    // default.
                    int coinCost = gs.data.Data.Opt(entryData, COIN_COST_KEY, 0);
                    int premiumCurrencyCost = gs.data.Data.Opt(entryData, PREMIUM_CURRENCY_COST_KEY, 0);

                    List<string> upgradeResourceIds = new List<string>();
                    List<int> upgradeResourceCounts = new List<int>();
                    // Resources are read as numbered pairs, resource1/resourcecount1 through
                    // resource5/resourcecount5. The loop stops at the first index with no
                    // resourceN key, so pairs after that gap are never read.
                    for (int i = 1; i <= MAX_UPGRADE_RESOURCES; i++) {
                        string indexStr = i.ToString();
                        string resourceKey = RESOURCE_PREFIX_KEY + indexStr;
                        string resourceCountKey = RESOURCE_COUNT_PREFIX_KEY + indexStr;
                        if (!entryData.ContainsKey(resourceKey)) {
                            break;
                        }

                        string itemId = gs.data.Data.Opt<string>(entryData, resourceKey, null);
                        int itemCount = gs.data.Data.Opt(entryData, resourceCountKey, 0);

                        // A pair with an empty id and a zero count is skipped without ending the
                        // loop. Example: resource1 "wood" with count 3, resource2 "" with count 0
                        // and resource3 "stone" with count 2 yield wood:3 and stone:2.
                        if(string.IsNullOrEmpty(itemId) && itemCount == 0) {
                            continue;
                        }

                        upgradeResourceIds.Add(itemId);
                        upgradeResourceCounts.Add(itemCount);
                    }

                    buildingUpgradeEntriesMap[kvp.Key].Add(new BuildingUpgradeCurveEntry(tier, coinCost, premiumCurrencyCost, upgradeResourceIds, upgradeResourceCounts));  
                }
            }
        }

        public Dictionary<string, List<BuildingUpgradeCurveEntry>> BuildingUpgradeEntriesMap {
            get {
                return buildingUpgradeEntriesMap;
            }
        }

        public class BuildingUpgradeCurveEntry {
            public readonly int Tier;
            public readonly int CoinCost;
            public readonly int PremiumCurrencyCost;
            public readonly Dictionary<string, long> UpgradeResources = new Dictionary<string, long>();

            /// <summary>
            /// Expects the id and count lists to be the same length and in matching order. Counts
            /// are widened from int to long, and if an id repeats only its first count is kept.
            /// </summary>
            public BuildingUpgradeCurveEntry(int tier, int coinCost, int premiumCurrencyCost, List<string> upgradeResourceIds, List<int> upgradeResourceCounts) {
                this.Tier = tier;
                this.CoinCost = coinCost;
                this.PremiumCurrencyCost = premiumCurrencyCost;

                for (int i = 0; i < upgradeResourceIds.Count; i++) {
                    if (!UpgradeResources.ContainsKey(upgradeResourceIds[i])) {
                        UpgradeResources.Add(upgradeResourceIds[i], upgradeResourceCounts[i]);
                    }
                }
            }
        }
    }
}
