namespace Talrora.DataModel
{
	/// <summary>
	/// Loot already added to the inventory, with the context to apply when it is shown.
	/// </summary>
	public class ClaimedLootModel
	{
		public ClaimedLootModel(LootModel loot, IDeltaContext context)
		{
			Loot = loot;
			Context = context;
		}

		public LootModel Loot { get; private set; }
		public IDeltaContext Context { get; private set; }
	}
}
