/*
 * Builds a map from player level to soft currency cap out of a config node whose keys look like
 * "l5", and answers cap questions for the current PlayerModel level. CacheGSData fills the map
 * once at construction. The two query methods read PlayerModel.Instance.Level on each call, and
 * the cap lookup falls back to the player's CoinCapacity when that level has no entry.
 */
using gs.log;
using gs.data;

using gs;
using System.Collections.Generic;
using Core;
using Talrora.Managers;

namespace Talrora.DataModel
{
    public class SoftCurrencyCapCurveDef : BaseDefinition
    {
        private const string PREFIX = "l";

        private Dictionary<int, int> softCurrencyCaps = new Dictionary<int, int>();

        public SoftCurrencyCapCurveDef(string fullConfigPath) : base(null)
        {
            this.fullConfigPath = fullConfigPath;
            CacheGSData();
        }

        private static gs.log.Logger logger = LoggerFactory.GetLogger<SoftCurrencyCapCurveDef>();

        protected override void CacheGSData()
        {
            base.CacheGSData();

            if (!TalroraDataManager.Config.ContainsKey(fullConfigPath))
            {
                logger.Error("Path {0} missing from config.", fullConfigPath);
            }

            Dictionary<string, long> configCurve = GSUtils.GetTypedDictionary<long>(TalroraDataManager.Config, fullConfigPath);
            foreach (KeyValuePair<string, long> capLimit in configCurve)
            {
                string key = capLimit.Key;
                int value = (int)capLimit.Value;

                // Every "l" is stripped before parsing, so "l12" gives level 12; a key that leaves
                // non-digits behind makes int.Parse throw FormatException. When two keys parse to
                // the same level, the first one enumerated is kept.
                int parsed_level_num = int.Parse(key.Replace(PREFIX, string.Empty));
                if (softCurrencyCaps.ContainsKey(parsed_level_num))
                {
                    continue;
                }

                softCurrencyCaps.Add(parsed_level_num, value);
            }
        }

        public int GetSoftCurrencyCapForLevel()
        {
            if (softCurrencyCaps.ContainsKey(PlayerModel.Instance.Level))
            {
                return softCurrencyCaps[PlayerModel.Instance.Level];
            }

            return PlayerModel.Instance.CoinCapacity;
        }

        public bool SoftCurrencyCapIncreasedForLevel()
        {
            return softCurrencyCaps.ContainsKey(PlayerModel.Instance.Level);
        }
    }
}
