namespace Talrora.Analytics
{
	/// <summary>Premium currency spent to finish a timer early (production rush, train cooldown).</summary>
	public class ItemHurryTracking : GameItemBuyHook
	{
		public ItemHurryTracking(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string src = null)
			: base(itemId, itemQuantity, currencyCode, currencyAmount, category, "Hurry", src) { }
	}
}
