/*
 * Holds the shop's item definitions and sorted tab definitions, which LoadDefs clears and rebuilds
 * from config. Other code looks items up by id, by category or by stack group. GetModifiedCost
 * sends building and decoration prices through KittenBonusManager. The badge counts add up how
 * many more of each unlocked, capped item can be placed: item by item, then per category with each
 * stack group counted once, then over all loaded tabs.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates.World;

namespace Talrora.Managers
{
	/// <summary>
	/// The placeable shop: its items (config "shop") and tabs (config "shopcategories"), their costs after the
	/// kittens' shop bonuses and the badge counts (how many more of the unlocked items can still be placed).
	/// </summary>
	public static class ShopManager
	{
		public const string BUILDING_CATEGORY = "building";
		public const string DECORATION_CATEGORY = "decoration";

		/// <summary>
		/// Empty until LoadDefs runs, and empty again after Dispose.
		/// </summary>
		private static Dictionary<string, ShopItemDef> shopItemDefMap = new Dictionary<string, ShopItemDef>();
		private static List<ShopCategoryDef> categories = new List<ShopCategoryDef>();

		public static List<ShopCategoryDef> Categories
		{
			get { return categories; }
		}

		public static void LoadDefs()
		{
			// Clearing first lets LoadDefs run again without Add throwing on ids that are already
			// present.
			Dispose();

			foreach (string id in Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, ShopItemDef.CONFIG_PATH, new Dictionary<string, object>()).Keys)
			{
				shopItemDefMap.Add(id, new ShopItemDef(id));
			}
			foreach (string id in Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, ShopCategoryDef.CONFIG_PATH, new Dictionary<string, object>()).Keys)
			{
				categories.Add(new ShopCategoryDef(id));
			}
			categories.Sort(ShopCategoryDef.DisplaySort);
		}

		public static void Dispose()
		{
			shopItemDefMap.Clear();
			categories.Clear();
		}

		public static ShopItemDef GetShopItemDef(string id)
		{
			ShopItemDef shopItemDef;
			if (string.IsNullOrEmpty(id) || !shopItemDefMap.TryGetValue(id, out shopItemDef))
			{
				return null;
			}
			return shopItemDef;
		}

		public static List<ShopItemDef> GetShopItemDefsByCategory(string category)
		{
			// Unsorted: the order is whatever order the dictionary's values come in.
			return shopItemDefMap.Values.Where(def => def.Category == category).ToList();
		}

		public static List<ShopItemDef> GetShopItemDefsByStackGroup(string stackGroup)
		{
			return shopItemDefMap.Values.Where(def => def.StackGroup == stackGroup).OrderBy(def => def.StackGroupIndex).ToList();
		}

		/// <summary>The cost after the kittens' bonus for the category (buildings, decorations).</summary>
		public static int GetModifiedCost(int cost, string category)
		{
			string bonusDefId = null;
			if (category == BUILDING_CATEGORY)
			{
				bonusDefId = KittenBonusManager.KITTEN_BONUS_SHOP_BUILDINGS;
			}
			else if (category == DECORATION_CATEGORY)
			{
				bonusDefId = KittenBonusManager.KITTEN_BONUS_SHOP_DECORATIONS;
			}
			// Prices in other categories, and prices of zero or less, come back unchanged:
			// GetModifiedCost(0, "building") returns 0.
			if (bonusDefId == null || cost <= 0)
			{
				return cost;
			}
			return KittenBonusManager.GetCeiledBonusModifiedItemValue(cost, bonusDefId);
		}

		/// <summary>How many more of an unlocked, capped item can be placed.</summary>
		public static int GetBadgingContribution(ShopItemVO shopItemVO)
		{
			// Non-building items, locked items and items with no cap add nothing to the badge.
			if (shopItemVO.BuildingDef == null || !shopItemVO.Unlocked || shopItemVO.CanOwnInfinite)
			{
				return 0;
			}
			// Example: MaxCap 5, 4 owned and 1 of them in storage gives 3 placed, so 2 more can be
			// placed; more placed than the cap clamps to 0.
			int placed = shopItemVO.TotalOwned - shopItemVO.TotalStoredNotPlaced;
			return System.Math.Max(0, shopItemVO.ShopItemDef.MaxCap - placed);
		}

		public static int GetBadgingContributionByStackGroup(string stackGroup)
		{
			return GetShopItemDefsByStackGroup(stackGroup).Sum(def => GetBadgingContribution(new ShopItemVO(def)));
		}

		public static int GetBadgingContributionByCategory(string category)
		{
			int total = 0;
			// Each stack group is counted once per category, through the group sum, instead of
			// once for each of its members.
			HashSet<string> countedStackGroups = new HashSet<string>();
			foreach (ShopItemDef def in GetShopItemDefsByCategory(category))
			{
				if (string.IsNullOrEmpty(def.StackGroup))
				{
					total += GetBadgingContribution(new ShopItemVO(def));
				}
				else if (countedStackGroups.Add(def.StackGroup))
				{
					// The group sum takes every item of the group, including members whose
					// category differs from this one.
					total += GetBadgingContributionByStackGroup(def.StackGroup);
				}
			}
			return total;
		}

		public static int GetBadgingContributionTotal()
		{
			// Only items whose category is among the loaded tabs count toward the total.
			return categories.Sum(category => GetBadgingContributionByCategory(category.Id));
		}
	}
}
