namespace Talrora.Analytics
{
	/// <summary>
	/// An item used up (as FishingItemRemoveTracking): the sell hook with action "Use" and no currency gained.
	/// </summary>
	public class InventoryItemUseTracking : GameItemSellHook
	{
		public InventoryItemUseTracking(string itemId, int itemQuantity, string outputItemId, string category, string src)
			: base(itemId, itemQuantity, outputItemId, category, "Use", src, null, -1) { }
	}
}
