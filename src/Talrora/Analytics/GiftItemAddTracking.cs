/*
 * Tracks a gift received into the inventory, with the sender as source.
 */
namespace Talrora.Analytics
{
	public class GiftItemAddTracking : InventoryItemAddTracking
	{
		public GiftItemAddTracking(string itemId, int itemQuantity, string senderId)
			: base(itemId, itemQuantity, "Gift", "Receive", senderId) { }
	}
}
