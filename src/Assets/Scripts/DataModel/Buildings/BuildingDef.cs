/*
 * Holds one building's settings, read from the config under buildings.<id>, cached once at
 * construction and exposed through read-only properties. CacheGSData calls the base loader first,
 * then reads each key through TryGetConfigProperty or Data.Opt. Some keys get defaults: a group id
 * of NONE, a debris clearer count of 1, and completed states for required quests when the quest
 * and state lists differ in length. List values in the config are parsed from comma-separated
 * strings. IconAssetId is not cached; it is looked up through PlaceableManager on each read.
 */
using System.Collections.Generic;
using Core;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings {
    [System.Serializable]
    public class BuildingDef : ItemDef {

        /// <summary>
        /// Maps a key from 1 to 3 to that many cat node names, spread symmetrically by node number
        /// around cat_node_3; for example, key 2 gives cat_node_2 and cat_node_4.
        /// </summary>
        public static Dictionary<int, List<string>> CatStationPositioningMap = new Dictionary<int, List<string>>() {
            { 1, new List<string>(){ "cat_node_3"} },
            { 2, new List<string>(){ "cat_node_2", "cat_node_4"}},
            { 3, new List<string> { "cat_node_1", "cat_node_3", "cat_node_5"} }
        };

        public const string CONFIG_PATH = "buildings";

        public const int MAX_CATTRIBUTES = 20;

        public const string CAT_ID_KEY = "catid";
        public const string INITIAL_BUILDING_STATE_KEY = "initialbuildingstate";

        public const string GROUP_ID_KEY = "groupid";
        public const string TYPE_KEY = "type";
        public const string BONUS_TYPE_KEY = "bonustype";
        public const string TIER_KEY = "tier";
        public const string TIME_TO_BUILD_KEY = "timetobuild";
        public const string POPULATION_ALLOWANCE_KEY = "populationallowance";
        public const string STORAGE_ITEM_TYPE_KEY = "storageitemtype";
        public const string STORAGE_CAPACITY_KEY = "storagecapacity";
        public const string CONSTRUCTION_XP_GRANTED_KEY = "constructionxpgranted";
        public const string CAN_BE_REMOVED_KEY = "canberemoved";
        public const string DEBRIS_CLEARER_ID_KEY = "debrisclearerid";
        public const string DEBRIS_CLEARER_COUNT_KEY = "debrisclearercount";
        public const string MOVABLE_KEY = "movable";

        /// <summary>
        /// Group id used when the config has no groupid key.
        /// </summary>
        public const string NULL_GROUP_ID = "NONE";
        public const string REQUIRED_CHARACTERS_KEY = "requiredcharactersforproduction";
        public const string REQUIRED_UNLOCKED_QUESTS_KEY = "requiredunlockedquestsforproduction";
        public const string REQUIRED_QUEST_STATES_KEY = "requiredqueststatesforproduction";

        public const string REPLACEMENT_BUILDING_ID_KEY = "replacementbuildingid";

        public const string REPAIRING_EFFECT_ASSET_ID_KEY = "repairingeffectassetid";
        public const string REPAIRED_EFFECT_ASSET_ID_KEY = "repairedeffectassetid";

        private string cachedCatId;
        private string cachedInitialBuildingState;

        private string cachedGroupId;

        private string cachedType;
        private string cachedBonusType;

        private uint cachedTier;

        private uint cachedBuildTimeRequirement;

        private uint cachedPopulationAllowance;

        private string cachedStorageItemType;
        private uint cachedStorageCapacity;

        private uint cachedConstructionXpGranted;

        private bool cachedCanBeRemoved;

        private string cachedDebrisClearerId;
        private int cachedDebrisClearerCount;

        private string cachedReplacementBuildingId;

        private string cachedRepairingEffectAssetId;
        private string cachedRepairedEffectAssetId;

        private bool cachedMovable;

        private string[] cachedRequiredCharacters;
        private string[] cachedRequiredUnlockedQuests;
        private int[] cachedRequiredQuestStates;

        /// <summary>
        /// The config path is built from the id and must be set before CacheGSData reads from it;
        /// for example, id "farm" reads from buildings.farm.
        /// </summary>
        public BuildingDef(string id) : base(id) {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingDef>();

        protected override void CacheGSData() {
            base.CacheGSData();

            TryGetConfigProperty(CAT_ID_KEY, out cachedCatId, true);
            TryGetConfigProperty(INITIAL_BUILDING_STATE_KEY, out cachedInitialBuildingState, true);

            // An absent groupid yields NULL_GROUP_ID.
            cachedGroupId = gs.data.Data.Opt(Config, GROUP_ID_KEY, NULL_GROUP_ID);

            // A missing or unreadable type or tier is only warned about, and loading goes on.
            if (!TryGetConfigProperty(TYPE_KEY, out cachedType, true)) {
                logger.Warn(string.Format("Building {0} has invalid Type.", id));
            }

            if (!TryGetConfigProperty(TIER_KEY, out cachedTier, true)) {
                logger.Warn(string.Format("Building {0} has invalid Tier.", id));
            }

            TryGetConfigProperty(BONUS_TYPE_KEY, out cachedBonusType, true);

            string time;
            // The build time is stored in config as formatted text and converted to whole seconds.
            // If the key is absent, the field keeps its default of 0.
            if (TryGetConfigProperty(TIME_TO_BUILD_KEY, out time, true)) {
                cachedBuildTimeRequirement = (uint)Core.TimeUtils.FormattedTimeToSeconds(time);
            }

            TryGetConfigProperty(POPULATION_ALLOWANCE_KEY, out cachedPopulationAllowance, true);

            TryGetConfigProperty(STORAGE_ITEM_TYPE_KEY, out cachedStorageItemType, true);
            TryGetConfigProperty(STORAGE_CAPACITY_KEY, out cachedStorageCapacity, true);
            
            TryGetConfigProperty(CONSTRUCTION_XP_GRANTED_KEY, out cachedConstructionXpGranted, true);

            TryGetConfigProperty(CAN_BE_REMOVED_KEY, out cachedCanBeRemoved, true);
            
            TryGetConfigProperty(DEBRIS_CLEARER_ID_KEY, out cachedDebrisClearerId, true);
            // A missing or unreadable debris clearer count falls back to 1, not 0.
            if (!TryGetConfigProperty(DEBRIS_CLEARER_COUNT_KEY, out cachedDebrisClearerCount, true)) {
                cachedDebrisClearerCount = 1;
            }
            
            TryGetConfigProperty(MOVABLE_KEY, out cachedMovable, true);

            TryGetConfigProperty(REPLACEMENT_BUILDING_ID_KEY, out cachedReplacementBuildingId, true);

            TryGetConfigProperty(REPAIRING_EFFECT_ASSET_ID_KEY, out cachedRepairingEffectAssetId, true);
            TryGetConfigProperty(REPAIRED_EFFECT_ASSET_ID_KEY, out cachedRepairedEffectAssetId, true);

            // Each list is read as one string, stripped of spaces, split on commas, with empty
            // pieces dropped; an absent key gives an empty array. Example: "a, b,,c" becomes a, b
            // and c.
            cachedRequiredCharacters = gs.data.Data.Opt(Config, REQUIRED_CHARACTERS_KEY, string.Empty).Replace(" ", string.Empty).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            cachedRequiredUnlockedQuests = gs.data.Data.Opt(Config, REQUIRED_UNLOCKED_QUESTS_KEY, string.Empty).Replace(" ", string.Empty).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] questStatesStringArray = gs.data.Data.Opt(Config, REQUIRED_QUEST_STATES_KEY, string.Empty).Replace(" ", string.Empty).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Quest states pair with required quests by index, so both lists must have the same
            // length. When they differ, every required quest gets the COMPLETED state instead; for
            // example, quests "q1,q2" with states "3" yield two COMPLETED entries.
            if (questStatesStringArray.Length != cachedRequiredUnlockedQuests.Length) {
                logger.Error("Required unlocked quests count doesn't match quest states count. Defaulting to completed state for all required quests.");
                cachedRequiredQuestStates = new int[cachedRequiredUnlockedQuests.Length];

                for (int i = 0; i < cachedRequiredQuestStates.Length; ++i) {
                    cachedRequiredQuestStates[i] = (int)Talrora.DataModel.Quests.QuestProgressData.State.COMPLETED;
                }
            }
            else {
                // The lengths match, so each state is parsed as an int; a non-numeric entry makes
                // int.Parse throw a FormatException.
                cachedRequiredQuestStates = new int[questStatesStringArray.Length];

                for (int i = 0; i < cachedRequiredQuestStates.Length; ++i) {
                    cachedRequiredQuestStates[i] = int.Parse(questStatesStringArray[i]);
                }
            }
        }

        /// <summary>
        /// Appends -plural to the base display name id, so name_x becomes name_x-plural.
        /// </summary>
        public string DisplayNameIdPlural {
            get {
                return string.Format("{0}-plural", cachedDisplayNameId);
            }
        }

        public string GroupId {
            get {
                return cachedGroupId;
            }
        }

        public string BuildingType {
            get {
                return cachedType;
            }
        }

        public uint Tier {
            get {
                return cachedTier;
            }
        }

        public string BonusType {
            get {
                return cachedBonusType;
            }
        }

        /// <summary>
        /// Build time in seconds, as converted in CacheGSData.
        /// </summary>
        public uint BuildTimeRequirement {
            get {
                return cachedBuildTimeRequirement;
            }
        }

        public uint PopulationAllowance {
            get {
                return cachedPopulationAllowance;
            }
        }

        public string StorageItemType {
            get {
                return cachedStorageItemType;
            }
        }

        public uint StorageCapacity {
            get {
                return cachedStorageCapacity;
            }
        }

        public uint ConstructionXpGranted {
            get {
                return cachedConstructionXpGranted;
            }
        }

        public bool CanBeRemoved {
            get {
                return cachedCanBeRemoved;
            }
        }

        public string DebrisClearerId {
            get {
                return cachedDebrisClearerId;
            }
        }
        
        /// <summary>
        /// 1 when the config gives no valid count.
        /// </summary>
        public int DebrisClearerCount {
            get {
                return cachedDebrisClearerCount;
            }
        }
        
        public bool Movable {
            get { return cachedMovable; }
        }

        /// <summary>
        /// Index i of RequiredUnlockedQuests pairs with index i of RequiredQuestStates.
        /// </summary>
        public string[] RequiredCharacters {
            get { return cachedRequiredCharacters; }
        }

        public string[] RequiredUnlockedQuests {
            get { return cachedRequiredUnlockedQuests; }
        }

        public int[] RequiredQuestStates {
            get { return cachedRequiredQuestStates; }
        }

        /// <summary>
        /// Looked up on every read from the placeable def linked to this building's id; null when
        /// there is none.
        /// </summary>
        public override string IconAssetId {
            get {
                PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(Id);
                return placeableDef == null ? null : placeableDef.IconAssetId;
            }
        }

        public string CatId {
            get {
                return cachedCatId;
            }
        }

        public string InitialBuildingState {
            get {
                return cachedInitialBuildingState;
            }
        }

        public string ReplacementBuildingId {
            get {
                return cachedReplacementBuildingId;
            }
        }

        public string RepairingEffectAssetId {
            get {
                return cachedRepairingEffectAssetId;
            }
        }

        public string RepairedEffectAssetId {
            get {
                return cachedRepairedEffectAssetId;
            }
        }

        /// <summary>
        /// Returns false for every building, overriding the base class's premium currency cost
        /// check.
        /// </summary>
        protected override bool ValidatePremiumCurrencyCost() {
            return false;
        }
    }
}
