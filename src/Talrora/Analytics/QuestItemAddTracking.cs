/*
 * Tracks an item given as a quest reward, with the quest id as source.
 */
namespace Talrora.Analytics
{
	public class QuestItemAddTracking : InventoryItemAddTracking
	{
		public QuestItemAddTracking(string itemId, int itemQuantity, string questId)
			: base(itemId, itemQuantity, "Quest", "Reward", questId) { }
	}
}
