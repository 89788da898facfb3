/*
 * Builds a GAME_BONUS analytics event for an item and a coin amount granted as missing coins, on
 * top of the common player fields.
 */
namespace Talrora.Analytics
{
	public class AddMissingCoinsTracking : AnalyticsTracking
	{
		public AddMissingCoinsTracking(string itemId, int itemQuantity, int currencyAmount, string category) : base("GAME_BONUS")
		{
			AddCommonData();

			hookData.Add("item_id", itemId);
			hookData.Add("item_qty", itemQuantity);
			hookData.Add("currency_cd", "Coins");
			hookData.Add("amount", currencyAmount);
			hookData.Add("category", category);
			hookData.Add("action", "Missing coins");
		}
	}
}
