/*
 * Wraps an epic quest's config: on top of the shared quest fields from BaseQuestDef it reads a
 * call-to-action string id, an unlocked tooltip string id, a force-execute flag and a keyed map of
 * sub quest chains. Each chain becomes a SubQuestChainDef holding its start and end quest ids.
 * Epic quests are also linked through Prev and Next into a doubly linked list, which
 * InsertNodeAfter reorders by moving one node so it follows another.
 */
using System.Collections.Generic;
using gs.data;

namespace Talrora.DataModel
{
	public class EpicQuestDef : BaseQuestDef
	{
		/// <summary>
		/// Holds one entry of the questchains map: the map key becomes Id, and a missing start or
		/// end quest id reads as an empty string rather than null.
		/// </summary>
		public class SubQuestChainDef
		{
			public const string QUEST_CHAIN_START_ID = "questchainstartid";
			public const string QUEST_CHAIN_END_ID = "questchainendid";

			private string id;
			private string cachedQuestChainStartId;
			private string cachedQuestChainEndId;

			private Dictionary<string, object> config;

			public SubQuestChainDef(string id, Dictionary<string, object> config)
			{
				this.id = id;
				this.config = config;
				CacheGSData();
			}

			private void CacheGSData()
			{
				cachedQuestChainStartId = Data.Opt<string>(config, QUEST_CHAIN_START_ID, string.Empty);
				cachedQuestChainEndId = Data.Opt<string>(config, QUEST_CHAIN_END_ID, string.Empty);
			}

			public string Id
			{
				get { return id; }
			}

			public string QuestChainStartId
			{
				get { return cachedQuestChainStartId; }
			}

			public string QuestChainEndId
			{
				get { return cachedQuestChainEndId; }
			}
		}

		#region Constants
		public const string CTA_STRING_ID_KEY = "ctastringid";
		public const string UNLOCKED_TOOLTIP_STRING_ID_KEY = "unlockedtooltipstringid";
		public const string QUEST_CHAINS_KEY = "questchains";
		public const string QUEST_CHAIN_KEY = "questchain";
		public const string FORCE_EXECUTE_KEY = "forceexecute";

		#endregion
	
		#region Cached data
		private string cachedCTAStringId;
		private string cachedUnlockedTooltipStringId;
		/// <summary>
		/// Filled by CacheGSData, which runs from the BaseQuestDef constructor. In C# this
		/// initializer runs before the base constructor, so the list already exists when the
		/// override adds to it.
		/// </summary>
		private List<SubQuestChainDef> questChainList = new List<SubQuestChainDef>();
		private bool cachedForceExecute;
		private EpicQuestDef next = null; //	Next epic quest
		private EpicQuestDef prev = null; //	Previous epic quest
		#endregion

		public EpicQuestDef(string id) : base(id)
		{
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<EpicQuestDef>();
		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!TryGetConfigProperty(CTA_STRING_ID_KEY, out cachedCTAStringId, true))
			{
				logger.Error("Item {0} has invalid cta string id.", id);
			}
			if (!TryGetConfigProperty(UNLOCKED_TOOLTIP_STRING_ID_KEY, out cachedUnlockedTooltipStringId, true))
			{
				logger.Error("Item {0} has invalid unlocked tooltip string id.", id);
			}

			// When forceexecute can't be read, the flag falls back to true and no error is logged.
			if (!TryGetConfigProperty(FORCE_EXECUTE_KEY, out cachedForceExecute, true))
			{
				cachedForceExecute = true;
			}

			Dictionary<string, object> subQuestChains = Data.Opt<Dictionary<string, object>>(Config, QUEST_CHAINS_KEY);
			if (subQuestChains != null)
			{
				foreach (KeyValuePair<string, object> entry in subQuestChains)
				{
					// Entries that Opt does not return as a dictionary are skipped; the kept
					// chains follow the map's enumeration order.
					Dictionary<string, object> subQuestChain = Data.Opt<Dictionary<string, object>>(subQuestChains, entry.Key);
					if (subQuestChain != null)
					{
						SubQuestChainDef req = new SubQuestChainDef(entry.Key, subQuestChain);
						questChainList.Add(req);
					}
				}
			}
		}

		/// <summary>
		/// First detaches nodeToInsert by joining its old neighbours to each other, then splices it
		/// in directly after this node. Example: with A-B-C-D, B.InsertNodeAfter(D) sets C.Next to
		/// null, then links B-D-C, giving A-B-D-C with C.Prev now D.
		/// </summary>
		public void InsertNodeAfter(EpicQuestDef nodeToInsert)
		{
			if (nodeToInsert.Prev != null)
			{
				nodeToInsert.Prev.Next = nodeToInsert.Next;
			}

			if (nodeToInsert.Next != null)
			{
				nodeToInsert.next.prev = nodeToInsert.Prev;
			}

			nodeToInsert.Prev = this;
			nodeToInsert.Next = Next;
			Next = nodeToInsert;

			if (nodeToInsert.Next != null)
			{
				nodeToInsert.next.prev = nodeToInsert;
			}
		}

		public string CTAStringId
		{
			get { return cachedCTAStringId; }
		}

		public string UnlockedTooltipStringId
		{
			get { return cachedUnlockedTooltipStringId; }
		}

		public bool ForceExecute
		{
			get { return cachedForceExecute; }
		}

		public List<SubQuestChainDef> SubQuestChainList
		{
			get { return questChainList; }
		}

		public EpicQuestDef Prev
		{
			get { return prev; }
			set { prev = value; }
		}

		public EpicQuestDef Next
		{
			get { return next; }
			set { next = value; }
		}
	}
}
