/*
 * Records an item collected by fishing, via InventoryItemAddTracking with the labels Fishing and
 * Collect.
 */
namespace Talrora.Analytics
{
	public class FishingItemAddTracking : InventoryItemAddTracking
	{
		public FishingItemAddTracking(string itemId, int itemQuantity) 
			: base(itemId, itemQuantity, "Fishing", "Collect", string.Empty) {}
	}
}
