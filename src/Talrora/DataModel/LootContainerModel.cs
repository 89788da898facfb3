/*
 * Collects loot drops in two lists: one merged per item id, which Count and enumeration expose,
 * and one holding every drop in the order it was added. The + operator builds a new container by
 * replaying both operands' individual entries through AddLoot, so the two lists in the result
 * agree.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrora.DataModel
{
	/// <summary>
	/// The result of rolling loot: the loot per item (counts of the same item added together),
	/// and each single drop in the order it was added (IndividualLootEntries).
	/// </summary>
	public class LootContainerModel : IEnumerable<LootModel>
	{
		public class LootEntry
		{
			public LootEntry(string itemId, int count)
			{
				ItemId = itemId;
				Count = count;
			}

			public string ItemId { get; private set; }
			public int Count { get; private set; }
		}

		private List<LootModel> loot = new List<LootModel>();
		private List<LootEntry> individualLootEntries = new List<LootEntry>();

		public void AddLoot(LootModel lootModel)
		{
			// Null drops and drops without an item id are left out of both lists.
			if (lootModel == null || string.IsNullOrEmpty(lootModel.ItemId))
			{
				return;
			}

			individualLootEntries.Add(new LootEntry(lootModel.ItemId, lootModel.Count));

			// Example: adding (wood, 2) and then (wood, 3) leaves one merged entry, wood 5, and
			// two individual entries.
			LootModel existing = loot.Find(x => x.ItemId == lootModel.ItemId);
			if (existing != null)
			{
				existing.Count += lootModel.Count;
			}
			else
			{
				// A new LootModel is stored, so later merges change this container's copy and not
				// the caller's object.
				loot.Add(new LootModel(lootModel.ItemId, lootModel.Count));
			}
		}

		/// <summary>
		/// This is the number of distinct item ids, not the total quantity.
		/// </summary>
		public int Count
		{
			get { return loot.Count; }
		}

		public IEnumerable<LootEntry> IndividualLootEntries
		{
			get { return individualLootEntries; }
		}

		public static LootContainerModel operator +(LootContainerModel left, LootContainerModel right)
		{
			LootContainerModel result = new LootContainerModel();
			foreach (LootContainerModel container in new[] { left, right })
			{
				// A null operand adds nothing; if both operands are null, the result is empty.
				if (container == null)
				{
					continue;
				}
				foreach (LootEntry entry in container.individualLootEntries)
				{
					result.AddLoot(new LootModel(entry.ItemId, entry.Count));
				}
			}
			return result;
		}

		public IEnumerator<LootModel> GetEnumerator()
		{
			return loot.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
