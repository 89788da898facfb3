/*
 * Builds timed-order data from one config dictionary. The "itemnames" entry maps slot keys such as
 * "item3" to item ids. Every other key is a level, written as letters followed by a number such as
 * "l5", whose value is a list of order sets. Each order set becomes a TimedOrdersOrderSetEntry
 * that holds its rewards and the weighted item slots it found, and all of them share one item map.
 * GetOrderSetEntries then picks the order sets for a player level, using the nearest configured
 * level at or below it.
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
	/// Brief: Timed Orders Definition. See @ref Timed-Orders
	/// </summary>
	public class TimedOrdersCurveDef : BaseDefinition
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<TimedOrdersCurveDef>();

		/// <summary>
		/// Highest slot number probed for each order set; slots are checked one by one, so
		/// configured slots may have gaps.
		/// </summary>
		public const int MAX_ITEMS = 1000;

		public const string ITEM_NAME_LIST_KEY = "itemnames";
		
		public class TimedOrdersOrderSetEntry 
		{
			/// <summary>
			/// Reads the reward fields with Data.Get, then probes slots 1 to MAX_ITEMS and keeps
			/// only slots with a non-zero weight, keyed by slot number.
			/// </summary>
			public TimedOrdersOrderSetEntry(object entryData, Dictionary<string, string> itemMap)
			{
				this.itemMap = itemMap;

				MinCoinReward = Data.Get<int>(entryData, MIN_COIN_REWARD_KEY);
				MaxCoinReward = Data.Get<int>(entryData, MAX_COIN_REWARD_KEY);
				MinXPReward = Data.Get<int>(entryData, MIN_XP_REWARD_KEY);
				MaxXPReward = Data.Get<int>(entryData, MAX_XP_REWARD_KEY);
				RewardId = Data.Get<string>(entryData, REWARD_ID_KEY);
				RewardCount = Data.Get<int>(entryData, REWARD_COUNT_KEY);
				HelpCoinReward = Data.Get<int>(entryData, HELP_COIN_REWARD_KEY);
				HelpXPReward = Data.Get<int>(entryData, HELP_XP_REWARD_KEY);
				HelpRewardId = Data.Get<string>(entryData, HELP_REWARD_ID_KEY);
				HelpRewardCount = Data.Get<int>(entryData, HELP_REWARD_COUNT_KEY);

				// Get the slot items
				for (int itemIndex = 1; itemIndex <= MAX_ITEMS; ++itemIndex)
				{
					ItemEntry entry = ItemEntry.TryCreate(itemIndex, entryData);
					if (entry != null)
					{
						itemEntries.Add(itemIndex, entry);
					}
				}
			}

			/// <summary>
			/// Pairs each kept slot's weight with the item id named for that slot. For example, a
			/// weight of 40 on slot 3 plus itemnames item3 = wheat gives {wheat: 40}. Slots without
			/// a name are left out, and two slots naming the same item make Dictionary.Add throw.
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
			/// Reverse lookup: finds the first itemnames key whose value equals the item and strips
			/// its leading letters to get the slot number (item3 gives 3). It returns that slot's
			/// entry, or null when the item is unnamed or its slot has no weight.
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

			public const string MIN_COIN_REWARD_KEY = "fillcoinminreward";
			public const string MAX_COIN_REWARD_KEY = "fillcoinmaxreward";
			public const string MIN_XP_REWARD_KEY = "fillxpminreward";
			public const string MAX_XP_REWARD_KEY = "fillxpmaxreward";
			public const string REWARD_ID_KEY = "completereward";
			public const string REWARD_COUNT_KEY = "completerewardcount";
			public const string HELP_COIN_REWARD_KEY = "helpcoinreward";
			public const string HELP_XP_REWARD_KEY = "helpxpreward";
			public const string HELP_REWARD_ID_KEY = "helpreward";
			public const string HELP_REWARD_COUNT_KEY = "helprewardcount";
			public const string MIN_ITEM_PREFIX_KEY = "minitem";
			public const string MAX_ITEM_PREFIX_KEY = "maxitem";
			public const string ITEM_PREFIX_KEY = "item";
			public const string ITEM_WEIGHT_PREFIX_KEY = "itemweight";

			public readonly int MinCoinReward;
			public readonly int MaxCoinReward;
			public readonly int MinXPReward;
			public readonly int MaxXPReward;
			public readonly string RewardId;
			public readonly int RewardCount;
			public readonly int HelpCoinReward;
			public readonly int HelpXPReward;
			public readonly string HelpRewardId;
			public readonly int HelpRewardCount;
			
			Dictionary<string, string> itemMap;
			Dictionary<int, ItemEntry> itemEntries = new Dictionary<int, ItemEntry>();
			
			public class ItemEntry
			{
				public ItemEntry(int index, int weight, int minItems, int maxItems)
				{
					Index = index;
					Weight = weight;
					MinItems = minItems;
					MaxItems = maxItems;
				}

				public static ItemEntry TryCreate(int index, object entryData)
				{
					string idx = index.ToString();
					// Only a missing or exactly zero weight marks the slot unused; min and max
					// item counts default to 1 when absent.
					int weight = Data.Opt<int>(entryData, ITEM_WEIGHT_PREFIX_KEY + idx, 0);
					if (weight == 0)
						return null;
					return new ItemEntry(index, weight, Data.Opt<int>(entryData, MIN_ITEM_PREFIX_KEY + idx, 1), Data.Opt<int>(entryData, MAX_ITEM_PREFIX_KEY + idx, 1));
				}

				public readonly int Index;
				public readonly int Weight;
				public readonly int MinItems;
				public readonly int MaxItems;
			}
		}

		private Dictionary<int, List<TimedOrdersOrderSetEntry>> timedOrderLevelEntries = new Dictionary<int, List<TimedOrdersOrderSetEntry>>();

		/// <summary>
		/// Starts at int.MaxValue so the first parsed level always replaces it; it stays there if
		/// the config has no level entries.
		/// </summary>
		private int minEntryLevel = int.MaxValue;
		
		public TimedOrdersCurveDef(string fullConfigPath) : base(null)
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

			// This same item map instance is handed to every order set built below.
			Dictionary<string, string> itemMap = GSUtils.GetTypedDictionary<string>(entryData, ITEM_NAME_LIST_KEY);

			foreach (KeyValuePair<string, object> dictEntry in entryData)
			{
				if (dictEntry.Key == ITEM_NAME_LIST_KEY)
				{
					continue;  // Skip the item name list entry
				}

				// Every key other than itemnames must hold a list. If the value is not a
				// List<object>, the as-cast yields null and the foreach below throws.
				List<TimedOrdersOrderSetEntry> entryList = new List<TimedOrdersOrderSetEntry>();

				// Create the whole orderset list
				foreach (object setEntry in dictEntry.Value as List<object>)
				{
					entryList.Add(new TimedOrdersOrderSetEntry(setEntry, itemMap));
				}

				// Parse strings with any letter at the begining, but stop at the first number
				var stringChecked = Regex.Replace(dictEntry.Key, "(?i)^[a-z]+", string.Empty);
				
				// Stripping the leading letters turns "l12" into 12. A key with no digits after
				// its letters makes int.Parse throw, and two keys that reduce to the same level
				// make Add throw.
				int levelMin = int.Parse(stringChecked);
				
				timedOrderLevelEntries.Add(levelMin, entryList);
                
				minEntryLevel = System.Math.Min(minEntryLevel, levelMin);
			}
		}
		
		public List<TimedOrdersOrderSetEntry> GetOrderSetEntries(int level)
		{
			if (timedOrderLevelEntries.ContainsKey(level))
			{
				return timedOrderLevelEntries[level];
			}
			else
			{
				// The exact level is not configured, so take the highest configured level not
				// above the requested one, starting from the lowest. With levels 1, 5 and 10, a
				// request for 7 returns level 5's list, and a request for 0 falls back to level
				// 1's.
				int bestLevel = minEntryLevel;
				foreach (int entryLevel in timedOrderLevelEntries.Keys)
				{
					if (entryLevel <= level && entryLevel > bestLevel)
						bestLevel = entryLevel;
				}
				return timedOrderLevelEntries[bestLevel];
			}
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so changes made by callers alter this
		/// definition.
		/// </summary>
		public Dictionary<int, List<TimedOrdersOrderSetEntry>> TimedOrderLevelEntries
		{
			get { return timedOrderLevelEntries; }
		}
	}
}
