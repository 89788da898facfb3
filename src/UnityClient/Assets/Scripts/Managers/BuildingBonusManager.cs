/*
 * Keeps building bonus definitions loaded from config and answers three questions about them:
 * which bonuses a building has unlocked, what the next unlock costs, and how an unlocked bonus
 * changes a value. LoadDefs first calls Dispose and then fills the static lookup tables. The other
 * methods read those tables together with the building's BuildingBonusLevel from BuildingManager.
 * For a building at level N, bonus keys b0 through b(N-1) are active, the next bonus def is bN,
 * and the item cost of that next step comes from the requirement curve at level N+1.
 * Bonus-modified values add a percentage and round up.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Feeding;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.World.Buildings;
using Talrora.Utils;

namespace Talrora.Managers {
    /// <summary>
    /// Holds all state in static fields, so every caller shares one set of tables and one
    /// FeedingModel; the tables stay empty until LoadDefs runs.
    /// </summary>
    public static class BuildingBonusManager {

        /// <summary>
        /// Bonus type ids that can be passed as buildingBonusType to GetBonusModifiedValue or
        /// GetBonusModifiedItemValue, where they are matched against BuildingBonusDef.BonusTypeId.
        /// </summary>
        public const string ORDER_INCREASED_CURRENCY = "order-increased-currency";
        public const string ORDER_INCREASED_XP = "order-increased-xp";
        public const string PRODUCTION_INCREASED_XP = "production-increased-xp";
        public const string PRODUCTION_DECREASED_TIME = "production-decreased-time";

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        private static FeedingModel feedingModel;

        /// <summary>
        /// Outer key is the building id; inner key is the per-level index from config, such as b0,
        /// which the lookups build as "b" plus a level number.
        /// </summary>
        private static Dictionary<string, Dictionary<string, BuildingBonusDef>> buildingBonusDefs = new Dictionary<string, Dictionary<string, BuildingBonusDef>>();
        /// <summary>
        /// Keyed by requirement id, and FindNextBuildingBonusReqVO looks entries up by building id,
        /// so these ids double as building ids.
        /// </summary>
        private static Dictionary<string, BuildingBonusReqDef> buildingBonusReqDefs = new Dictionary<string, BuildingBonusReqDef>();
        private static Dictionary<string, BuildingBonusReqCurveDef> buildingBonusReqCurveDefs = new Dictionary<string, BuildingBonusReqCurveDef>();
        private static Dictionary<string, BuildingBonusTypeDef> buildingBonusTypeDefs = new Dictionary<string, BuildingBonusTypeDef>();

        /// <summary>
        /// Reverse lookup from a requirement's item id to the requirement's Id, which is read by
        /// GetBuildingIdFromBonusReqItemId.
        /// </summary>
        private static Dictionary<string, string> bonusReqItemIdToBuldingIdMap = new Dictionary<string, string>();

        public static event Action<BaseBuilding> BuildingBonusLevelChanged;


        /// <summary>
        /// Reloading is done by a full reset: Dispose runs first, so it also removes every
        /// BuildingBonusLevelChanged subscriber and drops the FeedingModel. Subscribers must attach
        /// again after each load.
        /// </summary>
        public static void LoadDefs () {
            Dispose();
            // Building Bonus Type Defs
            Dictionary<string, object> buildingBonusTypeDefData = TalroraDataManager.Config.Opt<Dictionary<string, object>>("buildingbonustypes");
            foreach ( string id in buildingBonusTypeDefData.Keys ) {
                Dictionary<string, object> data = buildingBonusTypeDefData.Opt<Dictionary<string, object>>(id);
                if ( data == null ) {
                    logger.Error("Could not find BuildingBonusTypeDef map with id '{0}'!", new object[]{ id });
                    continue;
                }
                // Only the id is passed in, so the def reads its own data. Dictionary.Add throws
                // if an id appears twice.
                buildingBonusTypeDefs.Add(id, new BuildingBonusTypeDef(id));
            }

            // Building Bonus Defs
            Dictionary<string, object> buildingBonusDict = TalroraDataManager.Config.Opt<Dictionary<string, object>>("buildingbonuses");
            foreach ( string buildingId in buildingBonusDict.Keys ) {
                Dictionary<string, object> buildingBonusDefDataContainer = buildingBonusDict.Opt<Dictionary<string, object>>(buildingId);
                if ( buildingBonusDefDataContainer == null ) {
                    logger.Error("Could not find BuildingBonusDef map with buildingId '{0}'!", new object[]{ buildingId });
                    continue;
                }

                // Each index under a building becomes one level entry; the inner dictionary for a
                // building is created lazily on its first index.
                foreach ( string index in buildingBonusDefDataContainer.Keys ) {
                    Dictionary<string, object> data = buildingBonusDefDataContainer.Opt<Dictionary<string, object>>(index);
                    if (data == null) {
                        logger.Error("BuildingBonusDef for buildingId '{0}' has a null entry at index '{1}'!", new object[]{ buildingId, index });
                    }

                    if (!buildingBonusDefs.ContainsKey(buildingId)) {
                        buildingBonusDefs.Add(buildingId, new Dictionary<string, BuildingBonusDef>());
                    }

                    // Joins the building id and the index with a dot: building "A" with index "b0"
                    // gives the def id "A.b0".
                    string bonusDefId = string.Join(".", new []{ buildingId, index });
                    buildingBonusDefs[buildingId].Add(index, new BuildingBonusDef(bonusDefId));
                }
            }

            Dictionary<string, object> buildingBonusReqDict = TalroraDataManager.Config.Opt<Dictionary<string, object>>("buildingbonusrequirements");
            foreach ( string reqId in buildingBonusReqDict.Keys ) {
                BuildingBonusReqDef buildingBonusReqDef = new BuildingBonusReqDef(reqId);
                // Dictionary.Add throws if two requirements share the same ItemId, because the
                // reverse map needs one entry per item.
                bonusReqItemIdToBuldingIdMap.Add(buildingBonusReqDef.ItemId, buildingBonusReqDef.Id);
                buildingBonusReqDefs.Add(reqId, buildingBonusReqDef);
            }

            Dictionary<string, object> buildingBonusReqCurveDict = TalroraDataManager.Config.Opt<Dictionary<string, object>>("buildingbonusreqcurves");
            foreach ( string curveId in buildingBonusReqCurveDict.Keys ) {
                buildingBonusReqCurveDefs.Add(curveId, new BuildingBonusReqCurveDef(curveId));
            }
        }

        public static void LoadModels () {
            feedingModel = new FeedingModel();
        }

        public static void Init () {
        }

        public static void Dispose () {
            // Clears each inner per-building dictionary before the outer one is cleared.
            foreach ( string key in buildingBonusDefs.Keys ) {
                Dictionary<string, BuildingBonusDef> buildingBonusDefDict = buildingBonusDefs[key];
                if (buildingBonusDefDict != null) {
                    buildingBonusDefDict.Clear();
                }
            }
            buildingBonusDefs.Clear();
            buildingBonusReqDefs.Clear();
            bonusReqItemIdToBuldingIdMap.Clear();
            buildingBonusReqCurveDefs.Clear();
            buildingBonusTypeDefs.Clear();

            // Setting the event to null removes all handlers at once.
            BuildingBonusLevelChanged = null;

            // Because this is null, the next read of the FeedingModel property creates a new,
            // empty model.
            feedingModel = null;
        }

        /// <summary>
        /// Stores the new level on the building model first and then notifies listeners, so
        /// handlers see the updated level.
        /// </summary>
        public static void SetBuildingBonusLevel (BaseBuilding building, int bonusLevel) {
            building.Model.BuildingBonusLevel = bonusLevel;

            if ( BuildingBonusLevelChanged != null ) BuildingBonusLevelChanged(building);
        }

        public static bool BuildingHasBonus (string buildingId) {
            // Returns false both when the building has no entry and when its entry has no levels.
            return buildingBonusDefs.ContainsKey(buildingId) && buildingBonusDefs[buildingId].Count > 0;
        }

        /// <summary>
        /// Finds the next BuildingBonusReqVO for the building with id <code>buildingId</code>.
        /// </summary>
        /// <returns>The next <code>BuildingBonusReqVO</code> or <code>null</code> if the building has reached
        /// its max bonus level.</returns>
        public static BuildingBonusReqVO FindNextBuildingBonusReqVO (string buildingId) {
            // Returns null and logs an error when BuildingManager does not know the id, for
            // example when the building is not active.
            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if ( building == null ) {
                logger.Error("Could not find BaseBuilding with id '{0}'!", new object[]{ buildingId });
                return null;
            }
            return FindNextBuildingBonusReqVO(building);
        }

        /// <summary>
        /// Finds the next <code>BuildingBonusReqVO</code> for <code>building</code>.
        /// </summary>
        /// <param name="building">The building to get the new <code>BuildingBonusReqVO</code> for.</param>
        /// <returns>The next <code>BuildingBonusReqVO</code> or <code>null</code> if the building has reached
        /// its max bonus level.</returns>
        public static BuildingBonusReqVO FindNextBuildingBonusReqVO ( BaseBuilding building ) {

            BuildingBonusReqDef buildingBonusReqDef;
            // Requirements are keyed by building id, so a building without a requirement entry has
            // no next step.
            if ( !buildingBonusReqDefs.TryGetValue(building.Id, out buildingBonusReqDef) ) {
                logger.Error("There is no bonus req def for the building with id '{0}'!", new object[]{ building.Id });
                return null;
            }

            BuildingBonusReqCurveDef curveDef;
            if ( !buildingBonusReqCurveDefs.TryGetValue(buildingBonusReqDef.CurveId, out curveDef) ) {
                logger.Error("There is no curve found for building with id '{0}'.", new object[]{ building.Id });
                return null;
            }

            // The curve is asked about the level after the current one: a building at level 2 asks
            // for the item amount of level 3.
            int nextBonusLevel = building.Model.BuildingBonusLevel + 1;

            int reqItemAmount = curveDef.GetReqItemAmountAtLevel(nextBonusLevel);
            // A result of -1 from the curve means it has no amount for that level, so the caller
            // receives null, the same value it gets for a missing def.
            if ( reqItemAmount == -1 ) return null;

            return new BuildingBonusReqVO(buildingBonusReqDef, reqItemAmount);
        }

        public static BuildingBonusDef FindNextBuildingBonusDef (string buildingId) {
            Dictionary<string, BuildingBonusDef> bonuses;
            if ( !buildingBonusDefs.TryGetValue(buildingId, out bonuses) ) {
                logger.Error("Could not find BuildingBonusDef for building with id '{0}'!", new object[]{ buildingId });
                return null;
            }

            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if ( building == null ) {
                logger.Error("Could not find BaseBuilding with id '{0}'!", new object[]{ buildingId });
                return null;
            }

            // No +1 here, because bonus keys start at b0. At BuildingBonusLevel 2, keys b0 and b1
            // are already active and b2 is the next one. If b2 is missing, the building is at its
            // last defined bonus.
            int nextLevel = building.Model.BuildingBonusLevel;
            string bonusKey = "b" + nextLevel;

            BuildingBonusDef bonusDef;
            if ( !bonuses.TryGetValue(bonusKey, out bonusDef) ) {
                logger.Debug("There is no bonus level after the current level '{0}'.", new object[]{ nextLevel });
                return null;
            }

            return bonusDef;
        }

        /// <summary>
        /// Returns null in two cases: when there is no next bonus def, and when the def names a
        /// type id that was not loaded. In the second case the error is logged twice, once by
        /// GetBuildingBonusTypeDef and once here.
        /// </summary>
        public static BuildingBonusTypeDef FindNextBuildingBonusTypeDef ( string buildingId ) {
            BuildingBonusDef buildingBonusDef = FindNextBuildingBonusDef(buildingId);
            if ( buildingBonusDef != null ) {
                BuildingBonusTypeDef btypeDef = GetBuildingBonusTypeDef(buildingBonusDef.BonusTypeId);
                if ( btypeDef == null ) {
                    logger.Error("Could not find BuildingBonusTypeDef with id '{0}'!", new object[]{ buildingBonusDef.BonusTypeId });
                    return null;
                }
                return btypeDef;
            }
            return null;
        }

        public static bool CanAffordNextBuildingBonus(string buildingId) {
            // Returns false when the building, its requirement, or its curve is missing, and also
            // when the building has reached its last curve level.
            BuildingBonusReqVO reqVO = FindNextBuildingBonusReqVO(buildingId);
            if (reqVO == null) {
                return false;
            }

            // Both the specific required item and every wildcard fish item count toward the
            // requirement; their inventory counts are added together.
            List<FishItemDef> itemIdsToSearch = new List<FishItemDef>();

            FishItemDef itemDef = ItemManager.GetItemDef<FishItemDef>(reqVO.ItemId);

            // the required bonus item counts towards the requirement
            itemIdsToSearch.Add(itemDef);

            // all wildcard fish items count towards the requirement as well
            itemIdsToSearch.AddRange(FishingManager.GetWildcardFishItemDefs());

            // The total is kept as a long so that summing several item counts does not overflow an
            // int.
            long currentInventoryCount = 0;
            foreach ( FishItemDef itemId in itemIdsToSearch ) {
                currentInventoryCount += InventoryManager.InventoryItemCount(itemId.Id);
            }

            // Gets the feeding progress for this building, or creates it with the required amount
            // if none exists. The inventory is compared with its NeededDelta rather than with the
            // full ItemAmount, so items already fed reduce the amount still needed.
            BuildingBonusModel bonusModel = FeedingModel.AddOrGetBuildingBonusModel(reqVO.BuildingId, reqVO.ItemAmount);

            return currentInventoryCount >= bonusModel.NeededDelta;
        }

        /// <summary>
        /// Never returns null: on any lookup failure the result is an empty dictionary, and a
        /// building at level 0 also gets an empty dictionary.
        /// </summary>
        public static Dictionary<string, BuildingBonusDef> GetActiveBuildingBonuses (string buildingId) {
            Dictionary<string, BuildingBonusDef> buildingBonuses = new Dictionary<string, BuildingBonusDef>();

            Dictionary<string, BuildingBonusDef> bonusDefDict;
            if ( !buildingBonusDefs.TryGetValue(buildingId, out bonusDefDict) ) {
                logger.Warn("Could not find BuildingBonusDef for building with id '{0}'!", new object[]{ buildingId });
                return buildingBonuses;
            }

            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if ( building == null ) {
                logger.Error("Could not find BaseBuilding with id '{0}'!", new object[]{ buildingId });
                return buildingBonuses;
            }

            // Walks levels from low to high and keys the result by bonus type, so a later level
            // replaces an earlier one of the same type. Example: b0 has type T with value 5, b2
            // has type T with value 10, and the level is 3; T then maps to the b2 def. Missing
            // level keys are skipped with a warning.
            for ( int i = 0;i < building.Model.BuildingBonusLevel; i++ ) {
                string bonusKey = "b" + i;
                if ( !bonusDefDict.ContainsKey(bonusKey) ) {
                    logger.Warn("Could not find bonuses for building with id '{0}' at index '{1}'. Skipping to next level.", new object[]{ buildingId, bonusKey });
                    continue;
                }

                BuildingBonusDef bonusDef = bonusDefDict[bonusKey];

                buildingBonuses[bonusDef.BonusTypeId] = bonusDef;
            }

            return buildingBonuses;
        }

        public static BuildingBonusTypeDef GetBuildingBonusTypeDef (string buildingBonusTypeId) {
            BuildingBonusTypeDef btypeDef;
            if ( !buildingBonusTypeDefs.TryGetValue(buildingBonusTypeId, out btypeDef) ) {
                logger.Error("Could not find BuildingBonusTypeDef with id '{0}'!", new object[]{ buildingBonusTypeId });
                return null;
            }
            return btypeDef;
        }

        /// <summary>
        /// Looks up a requirement curve by its id. It returns null and logs an error when the id is
        /// unknown.
        /// </summary>
        public static BuildingBonusReqCurveDef GetBuildingBonusReqCurveDef (string curveId) {
            BuildingBonusReqCurveDef curveDef;
            if ( !buildingBonusReqCurveDefs.TryGetValue(curveId, out curveDef) ) {
                logger.Error("Could not find BuildingBonusReqCurveDef with id '{0}'!", new object[]{ curveId });
                return null;
            }
            return curveDef;
        }

        /// <summary>
        /// Takes its candidates from the requirement table, not from the bonus def table. Ids that
        /// BuildingManager cannot resolve are left out, and the order follows the dictionary's
        /// enumeration.
        /// </summary>
        public static List<BaseBuilding> GetActiveBuildingsWithBonuses () {
            List<BaseBuilding> buildings = new List<BaseBuilding>();
            foreach ( string key in buildingBonusReqDefs.Keys ) {
                BaseBuilding building = BuildingManager.GetBuilding(key);
                if ( building == null ) {
                    logger.Debug("Could not find BaseBuilding with id '{0}'. Skipping to the next one.", new object[]{ key });
                    continue;
                }
                buildings.Add(building);
            }


            return buildings;
        }

        /// <summary>
        /// Filters buildings the same way as GetActiveBuildingsWithBonuses, but wraps each found
        /// building in a BuildingBonusVO.
        /// </summary>
        public static List<BuildingBonusVO> GetActiveBuildingVOsWithBonuses () {
            List<BuildingBonusVO> buildingVOs = new List<BuildingBonusVO>();
            foreach ( string key in buildingBonusReqDefs.Keys ) {
                BaseBuilding building = BuildingManager.GetBuilding(key);
                if ( building == null ) {
                    logger.Debug("Could not find BaseBuilding with id '{0}'. Is it active? Skipping to the next one.", new object[]{ key });
                    continue;
                }

                buildingVOs.Add(new BuildingBonusVO(building));
            }
            return buildingVOs;
        }

        /// <summary>
        /// Uses only the highest-level active bonus of the requested type for this one building.
        /// With no such bonus, baseValue is returned unrounded.
        /// </summary>
        public static float GetBonusModifiedValue ( string buildingId, string buildingBonusType, float baseValue ) {
            Dictionary<string, BuildingBonusDef> activeBuildingBonuses = GetActiveBuildingBonuses(buildingId);
            if ( !activeBuildingBonuses.ContainsKey(buildingBonusType) ) {
                return baseValue;
            }

            return CalculateModifiedBonus(baseValue, activeBuildingBonuses[buildingBonusType].BonusValue);
        }

        /// <summary>
        /// This will return the modified value of a base value provided an item ID.
        /// ex: Passing (goodId="fish-child-tuna", buildingBonusType="production-increased-xp",
        /// baseValue="100") will return by what amount the xp received should be modified, if
        /// anything, based on the active building bonuses.
        /// </summary>
        /// <param name="goodId">Good identifier.</param>
        /// <param name="buildingBonusType">Building bonus type.</param>
        /// <param name="baseValue">Base value.</param>
        /// <returns>The modified value or <code>baseValue</code> if no bonus is found.</returns>
        public static float GetBonusModifiedItemValue ( string goodId, string buildingBonusType, float baseValue ) {
            GoodsDef goodDef = GoodsManager.GetGoodsDef(goodId);
            if ( goodDef == null ) {
                return baseValue;
            }

            // Every building in the good's required group is considered, and a group with no
            // buildings leaves the value unchanged.
            List<BaseBuilding> buildings = BuildingManager.GetBuildingsOfGroup(goodDef.RequiredBuildingGroup);
            if ( buildings.Count == 0 ) {
                return baseValue;
            }

            float bonusValue = 0;
            foreach ( BaseBuilding building in buildings ) {
                Dictionary<string, BuildingBonusDef> activeBuildingBonuses = GetActiveBuildingBonuses(building.Id);

                if ( !activeBuildingBonuses.ContainsKey(buildingBonusType) ) {
                    continue;
                }

                // The bonus with the largest absolute value wins, whatever its sign. With bonuses
                // of +5 and -8, the result uses -8. When two values have the same magnitude, the
                // one found first is kept.
                if ( Math.Abs(activeBuildingBonuses[buildingBonusType].BonusValue) > Math.Abs(bonusValue) ) {
                    bonusValue = activeBuildingBonuses[buildingBonusType].BonusValue;
                }
            }

            // A zero result means no building had this bonus type, or the bonuses it found were
            // all zero. In that case baseValue is returned without the rounding that
            // CalculateModifiedBonus would apply.
            if ( bonusValue == 0 ) {
                return baseValue;
            }

            return CalculateModifiedBonus(baseValue, bonusValue);
        }

        /// <summary>
        /// Calculates the modified bonus.
        /// </summary>
        /// <param name="baseValue">The actual value of the item being checked.</param>
        /// <param name="modifierPercentage">The amount of bonus received. Negative bonuses should be
        /// received here. You should not use 
        /// a percentage representation here -- for example, if you want a 10% increase, you would
        /// send 10 for <code>modifierPercentage</code>. To increase by 1.5%, you would send 1.5;
        /// to decrease by .03%, you would send -0.03. For 200%, send 200; for 2000%, send 2000.
        /// </param>
        /// <example>
        /// Get the total PetXP gained for a fish item with a specific xpBase of 100 with a given
        /// production rate increase XP bonus buff of 5 percent:
        /// <code>
        /// float totalXpWithBonus = CalculateModifiedBonus(xpBase, 5);
        /// </code>
        /// Get the total PetXP gained for a fish item with a specific xpBase of 257 with a given
        /// production rate increase XP bonus debuff (aka negative bonus) of 2 percent:
        /// <code>
        /// float totalXpWithBonus2 = CalculateModifiedBonus(xpBase, -2);
        ///</code>
        /// </example>
        /// <returns>The modified bonus, rounded up to a whole number.</returns>
        private static float CalculateModifiedBonus ( float baseValue, float modifierPercentage ) {
            // Math.Ceiling rounds toward positive infinity. For example, 257 with -2 gives 257 -
            // 5.14 = 251.86, which becomes 252; 100 with 5 gives exactly 105. A negative result
            // such as -1.5 becomes -1.
            return (float)Math.Ceiling(baseValue + baseValue * (modifierPercentage / 100f));
        }

        /// <summary>
        /// Looks up the requirement that uses this item and returns that requirement's Id. It
        /// returns null and logs an error when no requirement uses the item.
        /// </summary>
        public static string GetBuildingIdFromBonusReqItemId ( string itemId ) {
            string buildingId;
            if ( !bonusReqItemIdToBuldingIdMap.TryGetValue(itemId, out buildingId) ) {
                logger.Error("Could not find BuldingId associated with Bonus Req Item Id '{0}'!", new object[]{ itemId });
                return null;
            }
            return buildingId;
        }
            

        /// <summary>
        /// Creates the model lazily, so it can be read before LoadModels runs or after Dispose has
        /// cleared it. LoadModels, by contrast, always replaces the current instance with a new
        /// one.
        /// </summary>
        public static FeedingModel FeedingModel {
            get {
                if ( feedingModel == null ) {
                    feedingModel = new FeedingModel();
                }

                return feedingModel;
            }
        }
    }
}
