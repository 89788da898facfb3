/*
 * Records a fishing item being used, via GameItemSellHook with the action "Use", passing null and
 * -1 as its last two arguments.
 */
namespace Talrora.Analytics
{
	public class FishingItemRemoveTracking : GameItemSellHook
	{
		public FishingItemRemoveTracking(string itemId, int itemQuantity, string outputResourceId, string category, string src)
			: base(itemId, itemQuantity, outputResourceId, category, "Use", src, null, -1) { }
	}
}
