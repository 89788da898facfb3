/*
 * Tracks an item bought in the shop: a purchase whose source is always "Shop".
 */
namespace Talrora.Analytics
{
	public class PurchaseShopItemTracking : GameItemBuyHook
	{
		public PurchaseShopItemTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category)
			: base(itemId, itemQuantity, currencyCode, currencyAmount, category, "Purchase", "Shop") { }
	}
}
