/*
 * Item definition for lockboxes, read from lockboxes.<id>. After the shared ItemDef fields are
 * cached, it adds theme, loot table and quality ids, a description string id, the item and amount
 * needed to unlock it, and a minimum level. The ids are stored as strings only; nothing here
 * resolves them to other definitions.
 */
namespace Talrora.DataModel
{
    public class LockboxDef : ItemDef
    {
        public const string CONFIG_PATH = "lockboxes";
        public const string THEME_ID_KEY = "themeid";
        public const string LOOT_TABLE_ID_KEY = "loottableid";
        public const string QUALITY_ID_KEY = "qualityid";
        public const string DESCRIPTION_STRING_ID_KEY = "descriptionstringid";
		public const string UNLOCK_COST_ITEM_ID_KEY = "unlockcostitemid";
		public const string UNLOCK_COST_ITEM_AMOUNT_KEY = "unlockcostitemamount";
		public const string MIN_LEVEL_REQUIREMENT_KEY = "minlevelrequirement";

        string cachedThemeId;
        string cachedLootTableId;
        string cachedQualityId;
        string cachedDescriptionStringId;
		string cachedUnlockCostItemId;
		int cachedUnlockCostItemAmount;
		int cachedMinLevelRequirement;

        public LockboxDef(string id) : base(id)
        {
            // ItemDef's constructor reads nothing, so this class sets the path and calls
            // CacheGSData itself. Create(ItemType.Lockbox, id) reaches this constructor.
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            // The base call comes first so the display name, icon, sell price and type override
            // are cached too. ValidatePremiumCurrencyCost is not overridden, so a missing premium
            // currency cost is logged as an error.
            base.CacheGSData();
            TryGetConfigProperty<string>(THEME_ID_KEY, out cachedThemeId, true);
            TryGetConfigProperty<string>(LOOT_TABLE_ID_KEY, out cachedLootTableId, true);
            TryGetConfigProperty<string>(QUALITY_ID_KEY, out cachedQualityId, true);
            TryGetConfigProperty<string>(DESCRIPTION_STRING_ID_KEY, out cachedDescriptionStringId, true);
			TryGetConfigProperty<string>(UNLOCK_COST_ITEM_ID_KEY, out cachedUnlockCostItemId, true);
			TryGetConfigProperty<int>(UNLOCK_COST_ITEM_AMOUNT_KEY, out cachedUnlockCostItemAmount, true);
			TryGetConfigProperty<int>(MIN_LEVEL_REQUIREMENT_KEY, out cachedMinLevelRequirement, true);
        }

        public string ThemeId { get { return cachedThemeId; } }
        public string LootTableId { get { return cachedLootTableId; } }
        public string QualityId { get { return cachedQualityId; } }
        public string DescriptionStringId { get { return cachedDescriptionStringId; } }
		public string UnlockCostItemId { get { return cachedUnlockCostItemId; } }
		public int UnlockCostItemAmount { get { return cachedUnlockCostItemAmount; } }
		public int MinLevelRequirement { get { return cachedMinLevelRequirement; } }
    }
}
