/*
 * Records items sold from storage as sell events with category "Storage" and action "Sell".
 */
namespace Talrora.Analytics
{
	public class StorageItemSellTracking : GameItemSellHook
	{
		/// <summary>
		/// The empty output item and source are dropped; the currency is sent only with a code and
		/// a non-negative amount.
		/// </summary>
		public StorageItemSellTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount)
			: base(itemId, itemQuantity, string.Empty, "Storage", "Sell", string.Empty, currencyCode, currencyAmount) { }
	}
}
