/*
 * Builds a GAME_BONUS event for an item added from the debug console; AddCommonData is not called,
 * so player level and balances are absent.
 */
namespace Talrora.Analytics
{
	public class DebugConsoleItemAddTracking : AnalyticsTracking
	{
		public DebugConsoleItemAddTracking(string itemId, int itemQuantity)
			: base("GAME_BONUS")
		{
			hookData.Add("item_id", itemId);
			hookData.Add("item_qty", itemQuantity);
			hookData.Add("category", "Debug Console");
			hookData.Add("action", "Debug Add");
		}
	}
}
