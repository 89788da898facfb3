/*
 * Loads one character bark definition from config under characterbark.<id>: a level range, quest
 * start and end requirements, and separate locked and unlocked sets of localization ids with
 * weights and animation names. CacheGSData reads the plain values, then walks the numbered keys
 * for each set through ParseLocIdsAndWeights and ParseAnimationNames, which fill the cached maps
 * and lists. An empty locked or unlocked localization set is logged as an error but still loaded.
 */
using gs.data;
using gs.log;
using System.Collections.Generic;

// Tables data needed by CharacterBark
namespace Talrora.DataModel {
    public class CharacterBarkDef : BaseDefinition {
        public const string CONFIG_PATH = "characterbark";

        public const string CHARACTER_ID_KEY = "characterid";

        public const string MIN_LEVEL_KEY = "minlevel";
        public const string MAX_LEVEL_KEY = "maxlevel";
        public const string QUEST_START_KEY = "queststartrequirement";
        public const string QUEST_END_KEY = "questendrequirement";

        /// <summary>
        /// These key formats have a {0} slot that is filled with 1, 2, 3 and so on, giving keys
        /// such as lockedlocid1 and lockedlocweight1.
        /// </summary>
        public const string LOCKED_LOC_ID_KEY = "lockedlocid{0}";
        public const string LOCKED_LOC_WEIGHT_KEY = "lockedlocweight{0}";
        public const string UNLOCKED_LOC_ID_KEY = "unlockedlocid{0}";
        public const string UNLOCKED_LOC_WEIGHT_KEY = "unlockedlocweight{0}";

        public const string LOCKED_ANIM_NAME_KEY = "lockedanimname{0}";
        public const string UNLOCKED_ANIM_NAME_KEY = "unlockedanimname{0}";

        private int cachedMinLevel;
        private int cachedMaxLevel;
        private string cachedQuestStartRequirement;
        private string cachedQuestEndRequirement;

        private Dictionary<string, float> cachedLockedLocIds = new Dictionary<string, float>();
        private Dictionary<string, float> cachedUnlockedLocIds = new Dictionary<string, float>();

        private List<string> cachedLockedAnimationNames = new List<string>();
        private List<string> cachedUnlockedAnimationNames = new List<string>();

        public CharacterBarkDef(string id) : base(id) {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        private static Logger logger = gs.LoggerFactory.GetLogger<CharacterBarkDef>();

        protected override void CacheGSData() {
            base.CacheGSData();

            // Level bounds and quest requirements are stored as read, with no further checks.
            TryGetConfigProperty(MIN_LEVEL_KEY, out cachedMinLevel, true);
            TryGetConfigProperty(MAX_LEVEL_KEY, out cachedMaxLevel, true);
            TryGetConfigProperty(QUEST_START_KEY, out cachedQuestStartRequirement, true);
            TryGetConfigProperty(QUEST_END_KEY, out cachedQuestEndRequirement, true);

            ParseLocIdsAndWeights(LOCKED_LOC_ID_KEY, LOCKED_LOC_WEIGHT_KEY, ref cachedLockedLocIds);
            if (cachedLockedLocIds.Count == 0) {
                logger.Error("Bark {0} has no locked localization ids", id);
            }

            ParseLocIdsAndWeights(UNLOCKED_LOC_ID_KEY, UNLOCKED_LOC_WEIGHT_KEY, ref cachedUnlockedLocIds);
            if (cachedUnlockedLocIds.Count == 0) {
                logger.Error("Bark {0} has no unlocked localization ids", id);
            }

            ParseAnimationNames(LOCKED_ANIM_NAME_KEY, ref cachedLockedAnimationNames);
            ParseAnimationNames(UNLOCKED_ANIM_NAME_KEY, ref cachedUnlockedAnimationNames);
        }

        /// <summary>
        /// Reads numbered id and weight pairs from index 1 upward and stops at the first index
        /// where either key is missing or unreadable. Example: with lockedlocid1, lockedlocweight1
        /// and lockedlocid2 present but no lockedlocweight2, the result is one entry, and pair 3 is
        /// never read. A locId repeated at a later index makes Dictionary.Add throw an
        /// ArgumentException.
        /// </summary>
        private void ParseLocIdsAndWeights(string locIdKey, string locWeightKey, ref Dictionary<string, float> locIdsAndWeightsMap) {
            int subIndex = 1;

            while (true) {
                string locId;
                float locWeight;

                string locIdKeyStr = string.Format(locIdKey, subIndex);
                string locWeightKeyStr = string.Format(locWeightKey, subIndex);
                if (!TryGetConfigProperty(locIdKeyStr, out locId, true)
                    || !TryGetConfigProperty(locWeightKeyStr, out locWeight, true)) {
                    break;
                }

                locIdsAndWeightsMap.Add(locId, locWeight);

                subIndex += 1;
            }
        }

        /// <summary>
        /// Collects animation names from index 1 upward until the first missing key, so with names
        /// 1, 2 and 4 only names 1 and 2 are kept. Names are appended to the given list, which is
        /// not replaced.
        /// </summary>
        private void ParseAnimationNames(string configKey, ref List<string> animationNamesList) {
            int subIndex = 1;

            while (true) {
                string animationName;
                string animationKeyStr = string.Format(configKey, subIndex);
                if (!TryGetConfigProperty(animationKeyStr, out animationName, true)) {
                    break;
                }

                animationNamesList.Add(animationName);
                subIndex += 1;
            }
        }

        public int MinLevel {
            get {
                return cachedMinLevel;
            }
        }

        public int MaxLevel {
            get {
                return cachedMaxLevel;
            }
        }

        public string QuestStartRequirement {
            get {
                return cachedQuestStartRequirement;
            }
        }

        public string QuestEndRequirement {
            get {
                return cachedQuestEndRequirement;
            }
        }

        /// <summary>
        /// Maps each localization id to its weight; the weights are stored as read and are not
        /// normalized here.
        /// </summary>
        public Dictionary<string, float> LockedLocIds {
            get {
                return cachedLockedLocIds;
            }
        }

        public Dictionary<string, float> UnlockedLocIds {
            get {
                return cachedUnlockedLocIds;
            }
        }

        /// <summary>
        /// Animation names in index order, stopping at the first gap.
        /// </summary>
        public List<string> LockedAnimationNames {
            get {
                return cachedLockedAnimationNames;
            }
        }

        public List<string> UnlockedAnimationNames {
            get {
                return cachedUnlockedAnimationNames;
            }
        }

    }
}
