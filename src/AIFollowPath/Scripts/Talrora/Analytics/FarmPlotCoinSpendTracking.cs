/*
 * Records coins spent on a farm item as a purchase with quantity 0, category farm and an empty
 * source.
 */
namespace Talrora.Analytics
{
	public class FarmPlotCoinSpendTracking : GameItemBuyHook
	{
		public FarmPlotCoinSpendTracking(string itemId, int currencyAmount) 
			: base(itemId, 0, "Coins", currencyAmount, "farm", "Purchase", string.Empty){}
	}
}
