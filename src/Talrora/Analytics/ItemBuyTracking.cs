/*
 * Tracks an item bought with currency under the action "Purchase", with an optional source.
 */
namespace Talrora.Analytics
{
	public class ItemBuyTracking : GameItemBuyHook
	{
		public ItemBuyTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string src = null)
			: base(itemId, itemQuantity, currencyCode, currencyAmount, category, "Purchase", src) { }
	}
}
