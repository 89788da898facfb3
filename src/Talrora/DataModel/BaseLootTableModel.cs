using System.Collections.Generic;
using gs.data;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// A loot table read from config at lootTablePath ("loottables.&lt;and|or|gachabox&gt;.&lt;id&gt;"),
	/// whose map entries {itemid | tableid, mincount, maxcount, percentage} are its lootTableEntries.
	/// </summary>
	public abstract class BaseLootTableModel
	{
		protected readonly string lootTablePath;
		protected List<BaseLootTableEntryDef> lootTableEntries = new List<BaseLootTableEntryDef>();

		protected BaseLootTableModel(string lootTablePath)
		{
			this.lootTablePath = lootTablePath;

			IDictionary<string, object> table = Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, lootTablePath, null);
			if (table != null)
			{
				foreach (KeyValuePair<string, object> entry in table)
				{
					if (entry.Value is IDictionary<string, object>)
					{
						lootTableEntries.Add(CreateEntryDef(lootTablePath + "." + entry.Key));
					}
				}
			}
		}

		protected virtual BaseLootTableEntryDef CreateEntryDef(string entryPath)
		{
			return new BaseLootTableEntryDef(entryPath);
		}

		public string LootTablePath
		{
			get { return lootTablePath; }
		}

		/// <summary>
		/// A random count between the entry's min and max counts, both included.
		/// </summary>
		public int GetRandomLootCount(BaseLootTableEntryDef entry)
		{
			int min = entry.MinCount;
			int max = entry.MaxCount;
			if (max <= min)
			{
				return min;
			}
			return UnityEngine.Random.Range(min, max + 1);
		}

		/// <summary>
		/// Loot of an entry: its item with a random count, or the loot rolled from its nested table.
		/// </summary>
		protected LootContainerModel GetEntryLoot(BaseLootTableEntryDef entry)
		{
			LootContainerModel loot = new LootContainerModel();
			if (!string.IsNullOrEmpty(entry.ItemId))
			{
				loot.AddLoot(new LootModel(entry.ItemId, GetRandomLootCount(entry)));
			}
			else if (!string.IsNullOrEmpty(entry.TableId))
			{
				loot += LootManager.GetLoot(entry.TableId, System.Math.Max(1, GetRandomLootCount(entry)));
			}
			return loot;
		}

		public abstract LootContainerModel GetLoot();
	}
}
