/*
 * Loads storage capacity curves, one per building group, from a config node that maps each group
 * name to a list of tier and capacity entries. CacheGSData reads the whole node once at
 * construction into storageUpgradeEntriesMap, and GetCapacityEntryForBuildingGroup then searches
 * that map for a given group and tier.
 */
using gs;
using Core;
using gs.data;
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
    public class StorageUpgradeCurveDef : BaseDefinition
	{
        public class StorageUpgradeCurveEntry
        {
            public int Tier;
            public int Capacity;

            public StorageUpgradeCurveEntry(int tier, int capacity)
            {
                Tier = tier;
                Capacity = capacity;
            }
        }

        private Dictionary<string, List<StorageUpgradeCurveEntry>> storageUpgradeEntriesMap = new Dictionary<string, List<StorageUpgradeCurveEntry>>();

        public const string CONFIG_PATH = "storageupgradecurve";
        private const string TIER_KEY = "tier";
        private const string CAPACITY_KEY = "capacity";

        public StorageUpgradeCurveDef(string fullConfigPath) : base(null)
        {
            this.fullConfigPath = fullConfigPath;
            CacheGSData();
        }

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<StorageUpgradeCurveDef>();
        
        protected override void CacheGSData()
        {
            base.CacheGSData();

            if (!TalroraDataManager.Config.ContainsKey(fullConfigPath))
            {
                logger.Error("Path {0} missing from config.", fullConfigPath);
            }

            var upgradeCurve = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, fullConfigPath);
            foreach (KeyValuePair<string, object> pair in upgradeCurve)
            {
                // Each group's value must be a list: the as cast yields null for anything else,
                // and the foreach below then throws NullReferenceException.
                var dataList = pair.Value as List<object>;
                foreach (var curveNode in dataList)
                {
                    // A group's list is created on its first entry, so a group whose config list
                    // is empty never gets a key and every lookup for it returns null.
                    if (storageUpgradeEntriesMap.ContainsKey(pair.Key) == false)
                    {
                        storageUpgradeEntriesMap[pair.Key] = new List<StorageUpgradeCurveEntry>();
                    }

                    var curveNodeDict = curveNode as Dictionary<string, object>;
                    int tier = Data.Get<int>(curveNodeDict, TIER_KEY);
                    int capacity = Data.Get<int>(curveNodeDict, CAPACITY_KEY);
                    storageUpgradeEntriesMap[pair.Key].Add(new StorageUpgradeCurveEntry(tier, capacity));
                }
            }
        }

        /// <summary>
        /// Scans the group's entries in config order and returns the first with a matching tier.
        /// For "farm" holding tiers 1 and 2 with capacities 50 and 80, tier 2 gives the 80 entry,
        /// while tier 3 gives null, as does an unknown group.
        /// </summary>
        public StorageUpgradeCurveEntry GetCapacityEntryForBuildingGroup(string buildingGroup, int tier)
        {
            if (storageUpgradeEntriesMap.ContainsKey(buildingGroup) == false)
            {
                return null;
            }

            foreach (StorageUpgradeCurveEntry e in storageUpgradeEntriesMap[buildingGroup])
            {
                if (e.Tier == tier)
                {
                    return e;
                }
            }

            return null;
        }
	}
}
