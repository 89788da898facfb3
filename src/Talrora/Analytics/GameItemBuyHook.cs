namespace Talrora.Analytics
{
	/// <summary>
	/// Currency spent on an item (GAME_ITEM_BUY): what was bought, with which currency and how much of it.
	/// </summary>
	public class GameItemBuyHook : AnalyticsTracking
	{
		public GameItemBuyHook(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string action, string src)
			: base("GAME_ITEM_BUY")
		{
			AddCommonData();

			hookData.Add("item_id", itemId);
			hookData.Add("item_qty", itemQuantity);
			hookData.Add("currency_cd", currencyCode);
			hookData.Add("amount", currencyAmount);
			hookData.Add("category", category);
			hookData.Add("action", action);
			if (!string.IsNullOrEmpty(src))
			{
				hookData.Add("src", src);
			}
		}
	}
}
