/*
 * Builds per-level item reward tables from one config dictionary in which every key is a level
 * written as letters followed by a number. Each level's dictionary becomes an
 * UntimedOrderRewardEntry with parallel arrays of reward item ids and their weights. The lowest
 * level seen is kept as OrderEntriesMinLevel.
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
	/// Brief: Untimed Order Rewards Definition. See <see cref="Untimed-Orders">Document Page</see>
	/// </summary>
	public class UntimedOrderRewardsCurveDef : BaseDefinition
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<UntimedOrderRewardsCurveDef>();

		public const string ITEM_REWARD_PREFIX_KEY = "itemreward";
		public const string ITEM_REWARD_WEIGHT_KEY = "itemrewardweight";
        
		public class UntimedOrderRewardEntry
		{
			public readonly int Level;
			public readonly string[] ItemRewards;
			public readonly int[] ItemRewardWeights;

			public UntimedOrderRewardEntry(int level, Dictionary<string, object> entryData)
			{
				Level = level;
				
				List<string> itemRewards = new List<string>();
				List<int> itemRewardWeights = new List<int>();

				// Create the lists - note valid indices to this list are 1 - (n);
				int index = 0;
				// Reads itemreward1, itemreward2 and so on, stopping at the first index with no
				// reward string, so a gap ends the list. With rewards 1, 2 and 4, only 1 and 2 are
				// read.
				while (true)
				{
					index++;
					string fullItemRewardsKey = ITEM_REWARD_PREFIX_KEY + index;
					string fullItemRewardsWeightsKey = ITEM_REWARD_WEIGHT_KEY + index;

					if(!Data.Has<string>(entryData, fullItemRewardsKey))
					{
						break;
					}

					// Skipping keeps both arrays the same length but shifts positions. If reward 1
					// has weight 0 and reward 2 has weight 5, ItemRewards[0] holds reward 2.
					int itemRewardWeight = Data.Opt<int>(entryData, fullItemRewardsWeightsKey, 0);
					if (itemRewardWeight <= 0)  // Skip items with a weight of 0
					{
						continue;
					}

					itemRewards.Add(Data.Get<string>(entryData, fullItemRewardsKey));
					itemRewardWeights.Add(itemRewardWeight);
				}

				ItemRewards = itemRewards.ToArray();
				ItemRewardWeights = itemRewardWeights.ToArray();
			}
		}

		private Dictionary<int, UntimedOrderRewardEntry> untimedOrderRewardEntries =
			new Dictionary<int, UntimedOrderRewardEntry>();

		/// <summary>
		/// Stays at int.MaxValue when the config has no entries.
		/// </summary>
		private int orderEntriesMinLevel = int.MaxValue;

		public UntimedOrderRewardsCurveDef(string fullConfigPath) : base(null)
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

			// No itemnames entry is skipped here, so every key must reduce to a number or
			// int.Parse throws. A value that is not a dictionary reaches the entry constructor as
			// null.
			foreach (KeyValuePair<string, object> dictEntry in entryData)
			{
				Dictionary<string, object> orderEntry = dictEntry.Value as Dictionary<string, object>;
				// Parse strings with any letter at the begining, but stop at the first number
				var stringChecked = Regex.Replace(dictEntry.Key, "(?i)^[a-z]+", string.Empty);

				int level = int.Parse(stringChecked);
				UntimedOrderRewardEntry orderSetEntry = new UntimedOrderRewardEntry(level, orderEntry);
				untimedOrderRewardEntries.Add(level, orderSetEntry);
				orderEntriesMinLevel = System.Math.Min(orderEntriesMinLevel, level);
			}
		}

		public Dictionary<int, UntimedOrderRewardEntry> UntimedOrderRewardEntries
		{
			get { return untimedOrderRewardEntries; }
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
