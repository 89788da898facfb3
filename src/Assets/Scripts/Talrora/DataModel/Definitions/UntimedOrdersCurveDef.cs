/*
 * Builds untimed-order settings from one config dictionary. The "itemnames" entry maps slot keys
 * such as "item3" to item ids. Every other key is a level, written as letters then a number,
 * holding one dictionary of order limits, cooldown, rewards and weighted item slots. Each level
 * becomes an UntimedOrderEntry that shares the class's item map, and the lowest level parsed is
 * kept as OrderEntriesMinLevel. Callers read entries through UntimedOrderEntries; no level
 * fallback is done here.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core;
using Talrora.Managers;
using gs;
using gs.data;
using gs.log;

namespace Talrora.DataModel
{
	/// <summary>
	/// Brief: Attempt to generate untimed orders. See <see cref="Untimed-Orders">Document Page</see>
	/// </summary>
	public class UntimedOrdersCurveDef : BaseDefinition
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<UntimedOrdersCurveDef>();

		public const string MIN_ORDERS_KEY = "minorders";
		public const string MAX_ORDERS_KEY = "maxorders";
		public const string COOLDOWN_KEY = "cooldown";
		public const string MIN_COIN_REWARD_KEY = "mincoinreward";
		public const string MAX_COIN_REWARD_KEY = "maxcoinreward";
		public const string MIN_XP_REWARD_KEY = "minxpreward";
		public const string MAX_XP_REWARD_KEY = "maxxpreward";
		public const string HELP_COIN_REWARD = "helpcoinreward";
		public const string HELP_XP_REWARD_KEY = "helpxpreward";
		public const string HELP_SPECIAL_REWARD_KEY = "helpspecialreward";
		public const string HELP_SPECIAL_REWARD_COUNT_KEY = "helpspecialrewardcount";

		public const string MIN_ITEM_PREFIX_KEY = "minitem";
		public const string MAX_ITEM_PREFIX_KEY = "maxitem";
		public const string ITEM_PREFIX_KEY = "item";
		public const string ITEM_WEIGHT_PREFIX_KEY = "itemweight";
		public const string ITEM_NAME_LIST_KEY = "itemnames";
		
		/// <summary>
		/// Slots 1 to this number are probed for each level, so configured slots may have gaps.
		/// </summary>
		public const int NUM_ITEMS_TO_PICK_FROM = 1000;

		public class UntimedOrderEntry
		{
			public readonly int Level;
			public readonly int MinOrders;
			public readonly int MaxOrders;
			public readonly int Cooldown;
			public readonly int MinCoinReward;
			public readonly int MaxCoinReward;
			public readonly int MinXPReward;
			public readonly int MaxXPReward;
			public readonly int HelpCoinReward;
			public readonly int HelpXPReward;
			public readonly int HelpSpecialRewardCount;
			public readonly string HelpSpecialReward;

			private Dictionary<string, string> itemMap;
			private Dictionary<int, ItemEntry> itemEntries = new Dictionary<int, ItemEntry>();
			
			/// <summary>
			/// Reads every scalar field with Data.Get and converts the cooldown text to seconds
			/// with TimeUtils.FormattedTimeToSeconds. It then keeps each item slot that has a
			/// non-zero weight, keyed by slot number.
			/// </summary>
			public UntimedOrderEntry(int level, Dictionary<string, object> entryData, Dictionary<string, string> itemMap)
			{
				this.itemMap = itemMap;

				Level = level;
				MinOrders = Data.Get<int>(entryData, MIN_ORDERS_KEY);
				MaxOrders = Data.Get<int>(entryData, MAX_ORDERS_KEY);

				string cooldownString = Data.Get<string>(entryData, COOLDOWN_KEY);
				Cooldown = TimeUtils.FormattedTimeToSeconds(cooldownString);
				
				MinCoinReward = Data.Get<int>(entryData, MIN_COIN_REWARD_KEY);
				MaxCoinReward = Data.Get<int>(entryData, MAX_COIN_REWARD_KEY);
				MinXPReward = Data.Get<int>(entryData, MIN_XP_REWARD_KEY);
				MaxXPReward = Data.Get<int>(entryData, MAX_XP_REWARD_KEY);

				HelpCoinReward = Data.Get<int>(entryData, HELP_COIN_REWARD);
				HelpXPReward = Data.Get<int>(entryData, HELP_XP_REWARD_KEY);
				HelpSpecialReward = Data.Get<string>(entryData, HELP_SPECIAL_REWARD_KEY);
				HelpSpecialRewardCount = Data.Get<int>(entryData, HELP_SPECIAL_REWARD_COUNT_KEY);
				
				for (int itemIndex = 1; itemIndex <= NUM_ITEMS_TO_PICK_FROM; ++itemIndex)
				{
					ItemEntry entry = ItemEntry.TryCreate(itemIndex, entryData);
					if (entry != null)
						itemEntries.Add(itemIndex, entry);
				}
			}

			/// <summary>
			/// Maps each kept slot's item id, found under "item&lt;index&gt;" in the item map, to
			/// its weight. Slots with no name are dropped, and two slots naming the same item make
			/// Dictionary.Add throw.
			/// </summary>
			public Dictionary<string, int> GetWeightedCurve()
			{
				// Create weighted curve for this item count
				Dictionary<string, int> weightedCurve = new Dictionary<string, int>(itemEntries.Count);

				foreach (ItemEntry itemEntry in itemEntries.Values)
				{
					// Get the mapped item
					string itemId = GetItemByIndex(itemEntry.Index);
					if (string.IsNullOrEmpty(itemId))
					{
						continue;  // Skip items that don't exist
					}

					weightedCurve.Add(itemId, itemEntry.Weight);
				}

				return weightedCurve;
			}

			/// <summary>
			/// Finds the first item map key whose value is the given item and strips its letters to
			/// a slot number (item7 gives 7). It returns that slot's entry, or null if the item
			/// isn't named or its slot has no weight.
			/// </summary>
			public ItemEntry GetEntryByItemId(string item)
			{
				foreach (KeyValuePair<string, string> pair in itemMap)
				{
					if (pair.Value == item)
					{
						string lowLevelStr = Regex.Replace(pair.Key, "(?i)^[a-z]+", string.Empty);
						int level = int.Parse(lowLevelStr);
						// Found It, return the entry
						return GetEntry(level);
					}
				}
				return null;
			}

			private ItemEntry GetEntry(int index)
			{
				ItemEntry entry;
				if (itemEntries.TryGetValue(index, out entry))
					return entry;
				return null;
			}
			private string GetItemByIndex(int index)
			{
				string key = string.Format("{0}{1}", ITEM_PREFIX_KEY, index);
				string itemName;
				if (itemMap.TryGetValue(key, out itemName))
				{
					return itemName;
				}
				return null;
			}

			public class ItemEntry
			{
				public ItemEntry(int index, int weight, int minItems, int maxItems)
				{
					Index = index;
					Weight = weight;
					MinItems = minItems;
					MaxItems = maxItems;
				}

				/// <summary>
				/// A missing or zero weight marks the slot unused and yields null. Any other
				/// weight, negative included, creates an entry, with min and max items defaulting
				/// to 1.
				/// </summary>
				public static ItemEntry TryCreate(int index, Dictionary<string, object> entryData)
				{
					string idx = index.ToString();
					int weight = Data.Opt<int>(entryData, ITEM_WEIGHT_PREFIX_KEY + idx, 0);
					if(weight == 0)
						return null;
					return new ItemEntry(index, weight, Data.Opt<int>(entryData, MIN_ITEM_PREFIX_KEY + idx, 1), Data.Opt<int>(entryData, MAX_ITEM_PREFIX_KEY + idx, 1));
				}

				public readonly int Index;
				public readonly int Weight;
				public readonly int MinItems;
				public readonly int MaxItems;
			}
		}

		private Dictionary<string, string> itemMap;

		private Dictionary<int, UntimedOrderEntry> untimedOrderEntries = new Dictionary<int, UntimedOrderEntry>();

		/// <summary>
		/// Starts at int.MaxValue so the first level replaces it; it stays there when no level
		/// entries exist.
		/// </summary>
		private int orderEntriesMinLevel = int.MaxValue;

		public UntimedOrdersCurveDef(string fullConfigPath) : base(null)
		{
			this.fullConfigPath = fullConfigPath;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!TalroraDataManager.Config.ContainsKey(fullConfigPath))
			{
				logger.Error("Path {0} missing from config.", fullConfigPath);
			}

			Dictionary<string, object> entryData = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, fullConfigPath);

			// Stored on the definition and passed by reference to every level entry, so all
			// entries resolve slots against the same names.
			itemMap = GSUtils.GetTypedDictionary<string>(entryData, ITEM_NAME_LIST_KEY);

			foreach (KeyValuePair<string, object> dictEntry in entryData)
			{
				// The cast runs before the itemnames check, so for that entry its result is simply
				// unused.
				Dictionary<string, object> untimedOrderEntry = dictEntry.Value as Dictionary<string, object>;

				if (dictEntry.Key == ITEM_NAME_LIST_KEY)
				{
					continue;  // Skip the item name list entry
				}

				// Parse strings with any letter at the begining, but stop at the first number
				var stringChecked = Regex.Replace(dictEntry.Key, "(?i)^[a-z]+", string.Empty);

				// Level keys reduce by stripping leading letters ("l12" gives 12). A key with no
				// number throws, and two keys reducing to the same level make Add throw.
				int level = int.Parse(stringChecked);

				UntimedOrderEntry orderEntry = new UntimedOrderEntry(level, untimedOrderEntry, itemMap);
				untimedOrderEntries.Add(level, orderEntry);
				orderEntriesMinLevel = System.Math.Min(orderEntriesMinLevel, level);
			}
		}

		/// <summary>
		/// Exposes the live dictionary rather than a copy.
		/// </summary>
		public Dictionary<int, UntimedOrderEntry> UntimedOrderEntries
		{
			get { return untimedOrderEntries; }
		}
		
		/// <summary>
		/// The minimum level that orders get generated for.  Anything below this level doesn't generate orders.
		/// </summary>
		public int OrderEntriesMinLevel
		{
			get { return orderEntriesMinLevel; }
		}
	}
}
