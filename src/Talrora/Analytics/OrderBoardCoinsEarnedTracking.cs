namespace Talrora.Analytics
{
	/// <summary>Coins earned by filling an order (queued by the order panels, sent once the order is loaded).</summary>
	public class OrderBoardCoinsEarnedTracking : EarnCurrencyTracking
	{
		public OrderBoardCoinsEarnedTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string src = null)
			: base(itemId, itemQuantity, currencyCode, currencyAmount, category, "Order")
		{
			if (!string.IsNullOrEmpty(src))
			{
				hookData.Add("src", src);
			}
		}
	}
}
