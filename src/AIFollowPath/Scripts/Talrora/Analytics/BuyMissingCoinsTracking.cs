/*
 * Records a purchase that covers missing coins, via GameItemBuyHook with the action fixed to
 * "Missing coins" and an empty source.
 */
namespace Talrora.Analytics
{
	public class BuyMissingCoinsTracking : GameItemBuyHook
	{
		public BuyMissingCoinsTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category)
			: base(itemId, itemQuantity, currencyCode, currencyAmount, category, "Missing coins", string.Empty)
		{
		}
	}
}
