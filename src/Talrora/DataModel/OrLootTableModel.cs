/*
 * Picks one entry from a loot table by weight and wraps it, with a random count, in a loot
 * container.
 */
using Core;
using gs.data;
using System.Linq;
using UnityEngine;

namespace Talrora.DataModel
{
	public class OrLootTableModel : BaseLootTableModel
	{
		static gs.log.Logger logger = gs.LoggerFactory.GetLogger<OrLootTableModel>();

		private WeightedRandomizer<BaseLootTableEntryDef> lootRandomizer;

		/// <summary>
		/// The randomizer is filled once here, using each entry's Percentage as its weight.
		/// </summary>
		public OrLootTableModel (string lootTablePath) : base(lootTablePath)
		{
			// Initialize weighted randomizer
			lootRandomizer = new WeightedRandomizer<BaseLootTableEntryDef>();
			foreach (BaseLootTableEntryDef itemDef in this.lootTableEntries)
			{
				lootRandomizer.AddEntry (itemDef, itemDef.Percentage);
			}
		}

		public override LootContainerModel GetLoot()
		{
			LootContainerModel lootData = new LootContainerModel();

			// Use the weighted randomizer to pick the loot
			BaseLootTableEntryDef item = lootRandomizer.GetRandomEntry();
			// A null pick or an entry without an item id only logs a warning, so the caller gets
			// an empty container rather than an exception.
			if (item == null || string.IsNullOrEmpty(item.ItemId))
			{
				OrLootTableModel.logger.Warn("Could not get a find a valid Loot Table entry from the randomizer.");
			}
			else
			{
				LootModel loot = new LootModel(item.ItemId, this.GetRandomLootCount(item));
				lootData.AddLoot(loot);
			}
			return lootData;
		}
	}
}
