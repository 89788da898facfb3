/*
 * Chooses a random fish for the player's current level. Each eligible fish item def is weighted by
 * the entry in its spawn curve that matches the player level. Spawn curves are loaded from config
 * into a static map by `LoadDefs`; until then no fish has a curve and none is added to the
 * randomizer. Also rolls great catches against a bonus-adjusted chance, reads two tuning values
 * from globals with built-in defaults, and follows a fish through its building bonus to a
 * character icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Core;
using Talrora.GameStates.World.Buildings;
using gs;
using gs.data;
using gs.log;

namespace Talrora.Managers
{
    public class FishingManager
    {
        /// <summary>
        /// Looked up under globals through `GlobalsManager.Opt`; the constant below is used when
        /// the key is absent.
        /// </summary>
        private const string FISH_GREAT_CATCH_AMOUNT_GLOBAL_KEY = "fish-great-catch-amount";
        private const int DEFAULT_FISH_GREAT_CATCH_AMOUNT = 2;

        private const string FISH_DEFAULT_CHUNK_SIZE_GLOBAL_KEY = "fish-default-chunk-size";
        private const float DEFAULT_FISH_DEFAULT_CHUNK_SIZE = 30f;

        private static Dictionary<string, FishSpawnCurveDef> fishSpawnCurveDefs = new Dictionary<string, FishSpawnCurveDef>();

        public static void LoadDefs()
        {
            // Cleared before adding so that a reload does not throw on duplicate keys.
            fishSpawnCurveDefs.Clear();
            Dictionary<string, object> fishSpawnCurveDefDict = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, "fishspawncurves");
            foreach (string fishSpawnCurveDefId in fishSpawnCurveDefDict.Keys)
            {
                fishSpawnCurveDefs.Add(fishSpawnCurveDefId, new FishSpawnCurveDef(fishSpawnCurveDefId));
            }
        }

        public static void LoadModels()
        {
            // Nothing to do here
        }

        public static void Init()
        {
        }

        public static void Dispose()
        {
            fishSpawnCurveDefs.Clear();
        }

        public static IEnumerable<FishItemDef> GetWildcardFishItemDefs()
        {
            return ItemManager.GetItemDefs<FishItemDef>().Where(fishItemDef => fishItemDef.Wildcard == true);
        }

        /// <summary>
        /// Non-wildcard fish that a building bonus requires are dropped when that building is
        /// placed and has no next bonus requirement. If the building is not placed, the fish stays.
        /// Wildcard fish skip this check. Each remaining fish needs a spawn curve entry for the
        /// player's level, and its Weight becomes the fish's weight in the randomizer.
        /// </summary>
        public static FishItemDef GetWeightedRandomFishItemDef()
        {
            WeightedRandomizer<FishItemDef> weightedRandomizer = new WeightedRandomizer<FishItemDef>();
            IEnumerable<FishItemDef> allFishDefs = ItemManager.GetItemDefs<FishItemDef>();
            foreach (FishItemDef fishItemDef in allFishDefs)
            {
                if (!fishItemDef.Wildcard)
                {
                    string possibleBuildingOwnerId = BuildingBonusManager.GetBuildingIdFromBonusReqItemId(fishItemDef.Id);
                    if (!String.IsNullOrEmpty(possibleBuildingOwnerId))
                    {
                        BaseBuilding building = BuildingManager.GetBuilding(possibleBuildingOwnerId);
                        // `GetBuilding` returning null keeps the fish in the pool; only a placed
                        // building with no further bonus requirement excludes it.
                        if (building != null && BuildingBonusManager.FindNextBuildingBonusReqVO(building) == null)
                        {
                            continue;
                        }
                    }

                }

                FishSpawnCurveDef spawnCurveDef = GetFishSpawnCurveDef(fishItemDef.SpawnCurveId);
                if (spawnCurveDef == null ||
                    spawnCurveDef.FishSpawnCurveEntries.Count == 0)
                {
                    continue;
                }

                FishSpawnCurveDef.FishSpawnCurveEntryDef curveEntryDef = null;

                // Takes the first entry whose LevelRange contains the player level. If none does
                // and the level is above the last entry's Max, that last entry is used. Example:
                // ranges 1-5 and 6-10 give the 6-10 entry at level 12, but no entry at level 0. A
                // level in a gap between ranges also gets none, and the fish is skipped.
                for (int i = 0; i < spawnCurveDef.FishSpawnCurveEntries.Count; i++)
                {
                    if (spawnCurveDef.FishSpawnCurveEntries[i].LevelRange.IsWithin(PlayerModel.Instance.Level))
                    {
                        curveEntryDef = spawnCurveDef.FishSpawnCurveEntries[i];
                        break;
                    }
                    else if (i == spawnCurveDef.FishSpawnCurveEntries.Count - 1)
                    {
                        if (PlayerModel.Instance.Level > spawnCurveDef.FishSpawnCurveEntries[i].LevelRange.Max)
                        {
                            curveEntryDef = spawnCurveDef.FishSpawnCurveEntries[i];
                            break;
                        }
                    }
                }

                if (curveEntryDef == null)
                {
                    continue;
                }

                weightedRandomizer.AddEntry(fishItemDef, curveEntryDef.Weight);
            }

            return weightedRandomizer.GetRandomEntry();
        }

        /// <summary>
        /// Returns null for a null or empty id and for an id that was not loaded, so callers treat
        /// a missing curve the same as no curve.
        /// </summary>
        public static FishSpawnCurveDef GetFishSpawnCurveDef(string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                return null;
            }

            FishSpawnCurveDef outDef = null;
            if (fishSpawnCurveDefs.TryGetValue(id, out outDef))
            {
                return outDef;
            }

            return null;
        }

        /// <summary>
        /// The tool's GreatCatchChance is a percent, adjusted by the "kitten-bonus-fishing-catch"
        /// bonus, and compared to a float roll in 0..100 inclusive. Example: 25 succeeds about a
        /// quarter of the time, and 100 or more always succeeds.
        /// </summary>
        public static bool IsGreatCatch(FishingToolDef fishingToolDef)
        {
            float greatCatchChancePercent =  KittenBonusManager.GetBonusModifiedItemValue(fishingToolDef.GreatCatchChance, "kitten-bonus-fishing-catch");
            return greatCatchChancePercent >= UnityEngine.Random.Range(0.0f, 100.0f);
        }

        /// <summary>
        /// Re-read from config on every access; nothing is cached.
        /// </summary>
        public static int GreatCatchAmount { get { return GlobalsManager.Opt<int>(FISH_GREAT_CATCH_AMOUNT_GLOBAL_KEY, DEFAULT_FISH_GREAT_CATCH_AMOUNT); } }

        public static float DefaultChunkSize { get { return GlobalsManager.Opt<float>(FISH_DEFAULT_CHUNK_SIZE_GLOBAL_KEY, DEFAULT_FISH_DEFAULT_CHUNK_SIZE); } }

        /// <summary>
        /// Follows fish to bonus building to primary character, and returns null as soon as any
        /// link is missing.
        /// </summary>
        public static string GetCharacterIconAssociatedWithFish(string fishId)
        {
            if (string.IsNullOrEmpty(fishId))
            {
                return null; 
            }
            string outputBuidlingId = BuildingBonusManager.GetBuildingIdFromBonusReqItemId(fishId);
            if (string.IsNullOrEmpty(outputBuidlingId))
            {
                return null; 
            }
			CharacterDef ownerCharacterDef =  CharacterManager.GetPrimaryCharacterDefAtBuilding(outputBuidlingId);
			if (ownerCharacterDef == null)
			{
				return null; 
			}
			return ownerCharacterDef.IconAssetId;
        }
    }
}
