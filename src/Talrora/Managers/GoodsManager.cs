/*
 * Caches a total build time for every good, counting its whole ingredient chain, sorted fastest
 * first. The cache is built by `LoadDefs`, so the item defs must already be loaded. The other
 * methods check and consume ingredients against the inventory. They also list goods that placed
 * buildings can produce, goods unlocked at a given level, and goods for a building group.
 * `ProducableGoodsBuildTimes` joins the cache with the producible set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Core;
using gs.log;

namespace Talrora.Managers
{
    public static class GoodsManager
    {
        /// <summary>
        /// One cache row, holding a good's id and its build time for a single unit.
        /// </summary>
        public class GoodsBuildTime
        {
            public string goodsId;
            public uint buildTime;

            public GoodsBuildTime(string goodsId, uint buildTime)
            {
                this.goodsId = goodsId;
                this.buildTime = buildTime;
            }

            /// <summary>
            /// Comparison for ascending buildTime; ties return 0, and `List.Sort` does not keep
            /// their original order.
            /// </summary>
            public static int Sort(GoodsBuildTime a, GoodsBuildTime b)
            {
                if (a.buildTime < b.buildTime)
                {
                    return -1;
                }
                return (a.buildTime > b.buildTime) ? 1 : 0;
            }
        }

        private static List<GoodsBuildTime> goodsBuildTimes = new List<GoodsBuildTime>();

        public static void LoadDefs()
        {
            CalculateGoodsBuildTimes();
        }

        public static void LoadModels()
        {
            // Nothing to do here
        }

        public static void Dispose()
        {
            goodsBuildTimes.Clear();
        }

        private static void CalculateGoodsBuildTimes()
        {
            goodsBuildTimes.Clear();
            // While the Select runs, `goodsBuildTimes` is still the list that was just cleared.
            // Each ingredient's time is therefore computed through recursion rather than taken
            // from the cache. The sorted list then replaces the field.
            goodsBuildTimes = GetGoodsDefs().Select(goodsDef => new GoodsBuildTime(goodsDef.Id, CalculateGoodBuildTime(goodsDef))).ToList();
            goodsBuildTimes.Sort(GoodsBuildTime.Sort);
        }

        /// <summary>
        /// Returns the time to build `count` units: base time times count, plus each ingredient's
        /// time times its quantity times count. Example: bread has base 60 and needs 2 flour, and
        /// flour has base 30 with no ingredients. One bread takes 60 + 30*2 = 120; with count 3 it
        /// takes 180 + 180 = 360. A null def, such as an unknown ingredient id, adds 0.
        /// `Convert.ToUInt32` throws `OverflowException` for negative or too-large values.
        /// </summary>
        private static uint CalculateGoodBuildTime(GoodsDef def, int count = 1)
        {
            if(def == null)
            {
                return 0;
            }

            uint buildTime = Convert.ToUInt32(def.BaseTimeToBuild * count);

            bool hasCached = false;

            foreach(KeyValuePair<string, long> ingredientData in def.IngredientsRequirement)
            {
                // An ingredient equal to the good itself is skipped; without this the recursion
                // would call itself on the same def forever.
                if(ingredientData.Key == def.Id)
                {
                    continue;
                }

                hasCached = false;
                for (int i = 0; i < goodsBuildTimes.Count; i++)
                {
                    if(goodsBuildTimes[i].goodsId == ingredientData.Key)
                    {
                        // The cached time is for one unit, so it is scaled by the ingredient
                        // quantity and the outer count.
                        buildTime += Convert.ToUInt32(goodsBuildTimes[i].buildTime * ingredientData.Value * count);
                        hasCached = true;
                        break;
                    }
                }

                if (!hasCached)
                {
                    // On a cache miss, recurses with the count scaled by the quantity, so deeper
                    // ingredients multiply along the chain.
                    buildTime += CalculateGoodBuildTime(GetGoodsDef(ingredientData.Key), (int)(ingredientData.Value * count));
                }
            }

            return buildTime;
        }

        /// <summary>
        /// Do we have the needed ingrediends in our inventory
        /// </summary>
        /// <returns><c>true</c>, if ingredients requirements was met, <c>false</c> otherwise.</returns>
        public static bool GoodMeetsIngredientRequirements(string goodDefId)
        {
            // Unknown ids return false and goods without ingredients return true. Otherwise every
            // ingredient's inventory count must reach its required amount.
            GoodsDef goodsDef = GetGoodsDef(goodDefId);
            if (goodsDef == null)
            {
                return false;
            }

            if (goodsDef.IngredientsRequirement.Count == 0)
            {
                return true;
            }

            foreach(KeyValuePair<string, long> keyPair in goodsDef.IngredientsRequirement)
            {
                if (InventoryManager.InventoryItemCount(keyPair.Key) < keyPair.Value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lists the shortfall per ingredient. Example: needing 5 and holding 2 adds (id, 3). An
        /// unknown id gives the same empty list as a fully met requirement.
        /// </summary>
        public static List<KeyValuePair<string, long>> GetMissingIngredientsRequirements(string goodDefId)
        {
            List<KeyValuePair<string, long>> missingIngredientsRequirements = new List<KeyValuePair<string, long>>();

            GoodsDef goodsDef = GetGoodsDef(goodDefId);
            if (goodsDef == null)
            {
                return missingIngredientsRequirements;
            }

            if (goodsDef.IngredientsRequirement.Count == 0)
            {
                return missingIngredientsRequirements;
            }

            foreach (KeyValuePair<string, long> keyPair in goodsDef.IngredientsRequirement)
            {
                long itemBalance = InventoryManager.InventoryItemCount(keyPair.Key);
                if (itemBalance < keyPair.Value)
                {
                    missingIngredientsRequirements.Add(new KeyValuePair<string, long>(keyPair.Key, keyPair.Value - itemBalance));
                }
            }

            return missingIngredientsRequirements;
        }

        /// <summary>
        /// Removes nothing unless every ingredient is available, so it never leaves a partial
        /// removal. The def is non-null here because the requirement check above returned true.
        /// </summary>
        public static void ConsumeIngredientsForGood(string goodDefId, string category, string src)
        {
            if (!GoodMeetsIngredientRequirements(goodDefId))
            {
                return;
            }

            GoodsDef goodsDef = GetGoodsDef(goodDefId);

            foreach(KeyValuePair<string, long> keyPair in goodsDef.IngredientsRequirement)
            {
                InventoryManager.RemoveConsumedItem(keyPair.Key, keyPair.Value, category, src, goodDefId);
            }
        }

        public static List<GoodsDef> GetAllProducableGoods()
        {
            List<GoodsDef> outList = new List<GoodsDef>();

            foreach (GameStates.World.Buildings.BaseBuilding building in BuildingManager.PlacedBuildings.Values)
            {
                // Each placed building adds the goods of its group up to its current tier.
                outList.AddUniqueRange(BuildingManager.GetProducableGoodsForBuildingUpToTier(building.Model.GroupId, building.Model.Tier));
            }

            return outList;
        }

        public static List<GoodsDef> GetAllUnlockedGoodsAtAccountLevel(long accountLevel)
        {
            List<GoodsDef> outList = new List<GoodsDef>();

            foreach (GoodsDef goodsDef in GetGoodsDefs())
            {
                // Matches only goods whose required level equals `accountLevel` exactly, not those
                // unlocked at lower levels.
                if (goodsDef.RequiredAccountLevel == accountLevel)
                {
                    outList.Add(goodsDef);
                }
            }

            return outList;
        }

        public static GoodsDef GetGoodsDef(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return ItemManager.GetItemDef<GoodsDef>(id);
        }

        public static IEnumerable<GoodsDef> GetGoodsDefs()
        {
            return ItemManager.GetItemDefs<GoodsDef>();
        }

        /// <summary>
        /// Returns the cached list itself, so changes a caller makes alter the cache.
        /// </summary>
        public static List<GoodsBuildTime> AllGoodsBuildTimes { get { return goodsBuildTimes; } }

        public static List<GoodsDef> GetGoodsDefsForBuildingGroup(string buildingGroup)
        {
            List<GoodsDef> goodsDefsForGroup = new List<GoodsDef>();
            foreach (GoodsDef def in GetGoodsDefs())
            {
                if (def.RequiredBuildingGroup == buildingGroup)
                {
                    goodsDefsForGroup.Add(def);
                }
            }
            return goodsDefsForGroup;
        }

        /// <summary>
        /// Rebuilt on every access, filtering the cache to goods that placed buildings can produce.
        /// It keeps the ascending time order and skips cached ids whose def no longer resolves.
        /// </summary>
        public static List<GoodsBuildTime> ProducableGoodsBuildTimes
        {
            get
            {
                List<GoodsDef> producableGoodsDefs = GetAllProducableGoods();
                List<GoodsBuildTime> outputList = new List<GoodsBuildTime>();
                GoodsDef goodsDef;

                for (int i = 0; i < goodsBuildTimes.Count; i++)
                {
                    goodsDef = GetGoodsDef(goodsBuildTimes[i].goodsId);

                    if (goodsDef == null)
                    {
                        continue;
                    }

                    if (producableGoodsDefs.Contains(goodsDef))
                    {
                        outputList.Add(goodsBuildTimes[i]);
                    }
                }

                return outputList;
            }
        }
    }
}
