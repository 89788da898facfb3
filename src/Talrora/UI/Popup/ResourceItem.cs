/*
 * Describes a required amount of one item and formats it against the live inventory count. Counts
 * are read from the inventory manager on every access, so the strings follow inventory changes.
 * The icon key is looked up only once, at construction.
 */
namespace Talrora.UI.Popup
{
    /// <summary>
    /// Simple resource entry with display strings for quantity displays in inventory, needed quantity, and delta quatity displays.
    /// </summary>
    public class ResourceItem
    {
        public string LootId { get { return itemId; } }
        public string IconAssetId { get { return iconAssetId; } }
        public long Amount { get { return amount; } }
        public long AmountInInventory { get { return Talrora.Managers.InventoryManager.InventoryItemCount(itemId); } }
        /// <summary>
        /// Positive when the inventory is short: amount 10 with 4 held gives 6, while holding 12
        /// gives -2.
        /// </summary>
        public long Delta { get { return Amount - AmountInInventory;} }
        public string ItemStringFormat { get { return itemStringFormat; } }
        public string CurrencyStringFormat { get { return currencyStringFormat; } }

        private string itemId;
        private string iconAssetId;
        private long amount;
        private bool useDelta;
        private string itemStringFormat;
        private string currencyStringFormat;
        private string missingStringFormat;

        public ResourceItem(string itemId, long amount, bool useDelta = false, string itemStringFormat = "{0}/{1}", string currencyStringFormat = "{1}", string missingStringFormat = "{2}")
        {
            this.itemId = itemId;
            this.amount = amount;
            this.useDelta = useDelta;
            this.itemStringFormat = itemStringFormat;
            this.currencyStringFormat = currencyStringFormat;
            this.missingStringFormat = missingStringFormat;
            
            iconAssetId = Managers.ItemManager.GetIconAssetKey(itemId);
        }

        public string QuantityDisplayString
        {
            get
            {
                string format = ItemStringFormat;

                // Delta mode takes priority over the currency check. The format arguments are
                // held, required and delta: with 4 held of 10, the defaults give "4/10" for items,
                // "10" for currency and "6" in delta mode.
                if (useDelta) {
                    format = missingStringFormat;
                } else if(Talrora.Managers.ItemManager.GetItemType(itemId) == DataModel.ItemDef.ItemType.Currency) {
                    format = CurrencyStringFormat;
                }
                string returnVal = string.Format(format, AmountInInventory, Amount, Delta);
                return returnVal;
            }
        }
    }
}
