/*
 * Builds a GAME_BONUS event for currency earned, with the category and action supplied by the
 * caller.
 */
namespace Talrora.Analytics
{
	public class EarnCurrencyTracking : AnalyticsTracking
	{
		public EarnCurrencyTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string action)
			: base("GAME_BONUS")
		{
			AddCommonData();

			// The item fields are added only when an item id is given, so currency-only rewards
			// carry no item_id or item_qty.
			if (!string.IsNullOrEmpty(itemId))
			{
				hookData.Add("item_id", itemId);
				hookData.Add("item_qty", itemQuantity);
			}
			hookData.Add("currency_cd", currencyCode);
			hookData.Add("amount", currencyAmount);
			hookData.Add("category", category);
			hookData.Add("action", action);
		}
	}
}
