/*
 * Caches a good's production data from its config when constructed. This covers build time in
 * seconds, ingredient counts by item id, the required building group, tier and account level,
 * display order, description, produced item count, production XP and build cost. Missing keys fall
 * back to defaults such as one produced item, no XP and a zero soft currency cost.
 */
using System.Collections.Generic;
using gs.data;

namespace Talrora.DataModel
{
	/// <summary>
	/// A good produced by a building group (config "goods.&lt;id&gt;"): build time, ingredients, unlock and rewards.
	/// </summary>
	public class GoodsDef : ItemDef
	{
		public const string CONFIG_PATH = "goods";
		public const string TIME_TO_BUILD_KEY = "timetobuild";
		public const string INGREDIENTS_KEY = "ingredients";
		public const string REQUIRED_BUILDING_GROUP_KEY = "requiredbuildinggroup";
		public const string REQUIRED_BUILDING_TIER_KEY = "requiredbuildingtier";
		public const string REQUIRED_ACCOUNT_LEVEL_KEY = "requiredaccountlevel";
		public const string DISPLAY_INDEX_KEY = "displayindex";
		public const string DESCRIPTION_ID_KEY = "descriptionid";
		public const string PRODUCED_ITEMS_GRANTED_KEY = "produceditemsgranted";
		public const string PRODUCTION_XP_GRANTED_KEY = "productionxpgranted";
		public const string BUILD_COST_CURRENCY_TYPE_KEY = "buildcostcurrencytype";
		public const string BUILD_COST_CURRENCY_AMOUNT_KEY = "buildcostcurrencyamount";

		private int cachedBaseTimeToBuild;
		/// <summary>
		/// Keyed by ingredient id, holding the required count. CacheGSData adds or overwrites
		/// entries but never removes them, and the map stays empty when the config has no
		/// ingredients map.
		/// </summary>
		private Dictionary<string, long> cachedIngredients = new Dictionary<string, long>();
		private string cachedRequiredBuildingGroup;
		private uint cachedRequiredBuildingTier;
		private int cachedRequiredAccountLevel;
		private int cachedDisplayIndex;
		private string cachedDescriptionId;
		private int cachedProducedItemsGranted;
		private int cachedProductionXPGranted;
		private string cachedBuildCostCurrencyType;
		private long cachedBuildCostCurrencyAmount;

		public GoodsDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			string time;
			// Without a timetobuild key the base time stays 0. Otherwise the formatted string is
			// converted to seconds.
			if (TryGetConfigProperty(TIME_TO_BUILD_KEY, out time, true))
			{
				cachedBaseTimeToBuild = Core.TimeUtils.FormattedTimeToSeconds(time);
			}

			Dictionary<string, object> ingredients = Data.Opt<Dictionary<string, object>>(Config, INGREDIENTS_KEY, null);
			if (ingredients != null)
			{
				foreach (string ingredientId in ingredients.Keys)
				{
					// Every key comes from the map itself, so Get reads an existing value; each
					// count is read as a long.
					cachedIngredients[ingredientId] = Data.Get<long>(ingredients, ingredientId);
				}
			}

			cachedRequiredBuildingGroup = Data.Opt<string>(Config, REQUIRED_BUILDING_GROUP_KEY, null);
			// Tier and account level default to 1, and produced items also default to 1. Display
			// index, XP and the cost amount default to 0.
			cachedRequiredBuildingTier = Data.Opt<uint>(Config, REQUIRED_BUILDING_TIER_KEY, 1u);
			cachedRequiredAccountLevel = Data.Opt<int>(Config, REQUIRED_ACCOUNT_LEVEL_KEY, 1);
			cachedDisplayIndex = Data.Opt<int>(Config, DISPLAY_INDEX_KEY, 0);
			cachedDescriptionId = Data.Opt<string>(Config, DESCRIPTION_ID_KEY, null);
			cachedProducedItemsGranted = Data.Opt<int>(Config, PRODUCED_ITEMS_GRANTED_KEY, 1);
			cachedProductionXPGranted = Data.Opt<int>(Config, PRODUCTION_XP_GRANTED_KEY, 0);
			// With no currency type key, the cost is in soft currency.
			cachedBuildCostCurrencyType = Data.Opt<string>(Config, BUILD_COST_CURRENCY_TYPE_KEY, CurrencyType.Soft);
			cachedBuildCostCurrencyAmount = Data.Opt<long>(Config, BUILD_COST_CURRENCY_AMOUNT_KEY, 0L);
		}

		public int BaseTimeToBuild { get { return cachedBaseTimeToBuild; } }
		/// <summary>
		/// The cached dictionary itself is returned, so callers that modify it change the
		/// requirements this definition reports.
		/// </summary>
		public Dictionary<string, long> IngredientsRequirement { get { return cachedIngredients; } }
		public string RequiredBuildingGroup { get { return cachedRequiredBuildingGroup; } }
		public uint RequiredBuildingTier { get { return cachedRequiredBuildingTier; } }
		public int RequiredAccountLevel { get { return cachedRequiredAccountLevel; } }
		public int DisplayIndex { get { return cachedDisplayIndex; } }
		public string DescriptionId { get { return cachedDescriptionId; } }
		public int ProducedItemsGranted { get { return cachedProducedItemsGranted; } }
		public int ProductionXPGranted { get { return cachedProductionXPGranted; } }

		/// <summary>
		/// Currency and amount paid to start producing (planting) one of this good.
		/// </summary>
		public void GetBuildCostData(out string currencyType, out long currencyAmount)
		{
			// Both values come from the cache, so a good without cost keys reports soft currency
			// and 0.
			currencyType = cachedBuildCostCurrencyType;
			currencyAmount = cachedBuildCostCurrencyAmount;
		}
	}
}
