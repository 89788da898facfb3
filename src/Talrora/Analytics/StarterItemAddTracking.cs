namespace Talrora.Analytics
{
	/// <summary>Items the player starts with (as the starting currency balance in InventoryManager).</summary>
	public class StarterItemAddTracking : InventoryItemAddTracking
	{
		/// <summary>
		/// The last two base arguments are fixed, so every starting balance reports "Bonus" and
		/// "Starting balance".
		/// </summary>
		public StarterItemAddTracking(string itemId, int itemQuantity)
			: base(itemId, itemQuantity, "Bonus", "Starting balance") { }
	}
}
