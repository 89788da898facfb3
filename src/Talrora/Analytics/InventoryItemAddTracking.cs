namespace Talrora.Analytics
{
	/// <summary>
	/// An item earned into the inventory (GAME_BONUS, as DebugConsoleItemAddTracking and EarnCurrencyTracking).
	/// </summary>
	public class InventoryItemAddTracking : AnalyticsTracking
	{
		public InventoryItemAddTracking(string itemId, int itemQuantity, string category, string action, string src = null)
			: base("GAME_BONUS")
		{
			AddCommonData();

			hookData.Add("item_id", itemId);
			hookData.Add("item_qty", itemQuantity);
			hookData.Add("category", category);
			hookData.Add("action", action);
			if (!string.IsNullOrEmpty(src))
			{
				hookData.Add("src", src);
			}
		}
	}
}
