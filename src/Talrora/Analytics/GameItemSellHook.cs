namespace Talrora.Analytics
{
	/// <summary>
	/// An item leaving the inventory (GAME_ITEM_SELL): sold for currency, or used (action "Use") to make another
	/// item. A null currency code or a negative amount means no currency was gained.
	/// </summary>
	public class GameItemSellHook : AnalyticsTracking
	{
		public GameItemSellHook(string itemId, int itemQuantity, string outputItemId, string category, string action, string src, string currencyCode, int currencyAmount)
			: base("GAME_ITEM_SELL")
		{
			AddCommonData();

			hookData.Add("item_id", itemId);
			hookData.Add("item_qty", itemQuantity);
			if (!string.IsNullOrEmpty(outputItemId))
			{
				hookData.Add("output_item_id", outputItemId);
			}
			hookData.Add("category", category);
			hookData.Add("action", action);
			if (!string.IsNullOrEmpty(src))
			{
				hookData.Add("src", src);
			}
			if (!string.IsNullOrEmpty(currencyCode) && currencyAmount >= 0)
			{
				hookData.Add("currency_cd", currencyCode);
				hookData.Add("amount", currencyAmount);
			}
		}
	}
}
