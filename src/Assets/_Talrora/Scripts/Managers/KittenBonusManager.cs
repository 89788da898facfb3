/*
 * Builds kitten bonus definitions from the keys of the "kittenbonuses" config and links each one
 * to the character whose BonusDefId matches. It then turns that kitten's level into a cumulative
 * percentage that scales item values. LoadDefs relies on KittenManager and ItemManager already
 * holding character definitions, because it looks the owner up for every bonus. Dispose clears
 * both maps. A percentage lookup returns 0 whenever the bonus, its character or the kitten model
 * is missing, so values pass through unchanged.
 */
using System;
using Talrora.DataModel;
using System.Collections.Generic;
using gs;
using gs.data;
using System.Linq;

namespace Talrora.Managers
{
    public static class KittenBonusManager
    {
        public const string KITTEN_BONUS_PROD_ANIMAL        = "kitten-bonus-prod-animal"; 
        public const string KITTEN_BONUS_PROD_FARM_TREE     = "kitten-bonus-prod-farm-tree"; 
        public const string KITTEN_BONUS_PROD_FOOD_FEED     = "kitten-bonus-prod-food-feed";
        public const string KITTEN_BONUS_PROD_FOOD_CRAFT    = "kitten-bonus-prod-craft";         

        public const string KITTEN_BONUS_QUEST_COIN         = "kitten-bonus-quest-coin";
        public const string KITTEN_BONUS_QUEST_XP           = "kitten-bonus-quest-xp";

        public const string KITTEN_BONUS_TRAIN_COIN         = "kitten-bonus-train-coin";
        public const string KITTEN_BONUS_TRAIN_XP           = "kitten-bonus-train-xp";

        public const string KITTEN_BONUS_MEWPS_COIN         = "kitten-bonus-mewps-coin";
        public const string KITTEN_BONUS_MEWPS_XP           = "kitten-bonus-mewps-xp";

        public const string KITTEN_BONUS_FISHING_RADAR      = "kitten-bonus-fishing-radar";     
        public const string KITTEN_BONUS_FISHING_DYNAMITE   = "kitten-bonus-fishing-dynamite";  
        public const string KITTEN_BONUS_FISHING_CATCH      = "kitten-bonus-fishing-catch";     
        public const string KITTEN_BONUS_FISHING_PADDLE     = "kitten-bonus-fishing-paddle";    
        public const string KITTEN_BONUS_FISHING_HOOK       = "kitten-bonus-fishing-hook";      
        public const string KITTEN_BONUS_FISHING_NET        = "kitten-bonus-fishing-net";

        public const string KITTEN_BONUS_SHOP_DECORATIONS   = "kitten-bonus-shop-decos";
        public const string KITTEN_BONUS_SHOP_BUILDINGS     = "kitten-bonus-shop-buildings";

        /// <summary>
        /// Bonus definitions keyed by their config id.
        /// </summary>
        private static Dictionary<string, KittenBonusDef> kittenBonusDefMap = new Dictionary<string, KittenBonusDef>();
        /// <summary>
        /// Character owning each bonus. The value is null when no character definition has that
        /// BonusDefId.
        /// </summary>
        private static Dictionary<KittenBonusDef, CharacterDef> characterDefsByBonus = new Dictionary<KittenBonusDef, CharacterDef>();

        public static void LoadDefs()
        {
            // Clearing first makes LoadDefs repeatable; without it, Add would throw on duplicate
            // keys during a second load.
            Dispose();
            var bonusDefs = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, "kittenbonuses");
            foreach (var key in bonusDefs.Keys)
            {
                var kittenBonusDef = new KittenBonusDef(key);
                kittenBonusDefMap.Add(key, kittenBonusDef);
            }

            // Replaces the previous map with a new dictionary built from the freshly loaded
            // definitions.
            characterDefsByBonus = kittenBonusDefMap.ToDictionary(kvp => kvp.Value, kvp => KittenManager.GetCharacterDefByBonusId(kvp.Key));
        }

        public static void Dispose()
        {
            kittenBonusDefMap.Clear();
            characterDefsByBonus.Clear();
        }

        public static KittenBonusDef GetBonusDef(string id)
        {
            if (!kittenBonusDefMap.ContainsKey(id))
            {
                return null;
            }

            return kittenBonusDefMap[id];
        }

        public static KittenBonusDef GetBonusDefForProductionBuilding(string buildingBonusType)
        {
            // Returns the first definition whose BuildingTypes contains the type, in dictionary
            // enumeration order, or null when none does.
            return kittenBonusDefMap.Values.FirstOrDefault(bonusDef => bonusDef.BuildingTypes.Contains(buildingBonusType));
        }

        public static float GetCurrentBonusPercentage(string bonusDefId)
        {
            var kittenBonusDef = GetBonusDef(bonusDefId);
            if (kittenBonusDef == null)
            {
                return 0f;
            }

            CharacterDef kittenDef;
            if (!characterDefsByBonus.TryGetValue(kittenBonusDef, out kittenDef) || kittenDef == null)
            {
                return 0f;
            }

            var kittenModel = KittenManager.GetKittenModel(kittenDef.Id);
            if (kittenModel == null)
            {
                return 0f;
            }

            float totalBonus = 0f;
            float lastLevelBonus = 0f;
            var bonusIncrements = kittenBonusDef.BonusIncrements;
            // Each level up to the current one adds the most recent increment at or below it.
            // Increments {1:2, 3:5} at level 4 give 2+2+5+5 = 14, and levels below the first key
            // add 0.
            for (int i = 1; i <= kittenModel.CurrentLevel; i++)
            {
                // If there is a bonus increment for this level, apply it
                if (bonusIncrements.ContainsKey(i))
                {
                    lastLevelBonus = bonusIncrements[i];
                }
                // If not, apply the last level used also for levels in between
                totalBonus += lastLevelBonus;
            }

            return totalBonus;
        }

        public static int GetCeiledBonusModifiedItemValue(float baseValue, string bonusDefId)
        {
            // Rounds up, so 45.6 becomes 46; a base of 40 with no bonus stays 40.
            return (int) System.Math.Ceiling(GetBonusModifiedItemValue(baseValue, bonusDefId));
        }

        public static float GetBonusModifiedItemValue(float baseValue, string bonusDefId)
        {
            var bonusPercentage = GetCurrentBonusPercentage(bonusDefId);
            // A base of 40 with a 14 percent bonus gives 40 + 5.6 = 45.6.
            return baseValue + (baseValue * (bonusPercentage / 100f));
        }
    }
}
