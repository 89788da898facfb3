namespace Talrora.DataModel
{
	/// <summary>
	/// A loot table that gives every entry; an entry with a percentage between 0 and 100 drops with that chance.
	/// </summary>
	public class AndLootTableModel : BaseLootTableModel
	{
		public AndLootTableModel(string lootTablePath) : base(lootTablePath)
		{
		}

		public override LootContainerModel GetLoot()
		{
			LootContainerModel lootData = new LootContainerModel();
			foreach (BaseLootTableEntryDef entry in lootTableEntries)
			{
				float percentage = entry.Percentage;
				if (percentage > 0f && percentage < 100f && UnityEngine.Random.value * 100f >= percentage)
				{
					continue;
				}
				lootData += GetEntryLoot(entry);
			}
			return lootData;
		}
	}
}
