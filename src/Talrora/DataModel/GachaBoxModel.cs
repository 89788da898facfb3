/*
 * Builds a loot table whose entries are GachaBoxEntryDef objects, and rolls one entry per GetLoot
 * call, weighted by each entry's Percentage.
 */
using Core;

namespace Talrora.DataModel
{
	/// <summary>
	/// A gacha box ("loottables.gachabox.&lt;id&gt;"): one entry picked by weight (percentage) per roll.
	/// </summary>
	public class GachaBoxModel : BaseLootTableModel
	{
		private string id;

		public GachaBoxModel(string id, string gachaBoxPath) : base(gachaBoxPath)
		{
			this.id = id;
		}

		protected override BaseLootTableEntryDef CreateEntryDef(string entryPath)
		{
			return new GachaBoxEntryDef(entryPath);
		}

		public string Id
		{
			get { return id; }
		}

		public override LootContainerModel GetLoot()
		{
			// The randomizer is rebuilt on each call. With no entries it is not used, and an empty
			// loot container is returned.
			WeightedRandomizer<BaseLootTableEntryDef> randomizer = new WeightedRandomizer<BaseLootTableEntryDef>();
			foreach (BaseLootTableEntryDef entry in lootTableEntries)
			{
				randomizer.AddEntry(entry, entry.Percentage);
			}
			BaseLootTableEntryDef picked = lootTableEntries.Count > 0 ? randomizer.GetRandomEntry() : null;
			return picked != null ? GetEntryLoot(picked) : new LootContainerModel();
		}
	}
}
