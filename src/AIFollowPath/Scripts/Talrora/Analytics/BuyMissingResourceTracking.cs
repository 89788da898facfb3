/*
 * Records a purchase that covers a missing resource, passing every argument on to GameItemBuyHook
 * with the action "Missing resource".
 */
namespace Talrora.Analytics
{
	public class BuyMissingResourceTracking : GameItemBuyHook
	{
		public BuyMissingResourceTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string src) 
			: base(itemId, itemQuantity, currencyCode, currencyAmount, category, "Missing resource", src) {}
	}
}
