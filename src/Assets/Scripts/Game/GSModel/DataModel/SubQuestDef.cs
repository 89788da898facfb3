/*
 * Extends the shared quest definition with the text and behaviour fields of a sub quest: title and
 * summary string ids, an optional start toaster string and whether it shows automatically, an
 * optional extra string, the quest type, and flags for consuming completion items and for
 * search-and-find. The constructor body is empty because the BaseQuestDef constructor sets the
 * config path and calls CacheGSData, which dispatches to the override here.
 */
using gs.data;

namespace Talrora.DataModel
{
	public class SubQuestDef : BaseQuestDef
	{
		/// <summary>
		/// String values for the questtype field, which is read into QuestType.
		/// </summary>
		public static class QuestTypes
		{
			public const string ITEM_TURN_IN = "itemturnin";
			public const string ACTION = "action";
		}

		#region Constants
		public const string ID_KEY = "id";
		public const string TITLE_ID_KEY = "titleid";
		public const string SUMMARY_ID_KEY = "summaryid";
		public const string START_TOASTER_STRING_ID_KEY = "starttoasterstringid";
		public const string AUTO_SHOW_START_TOASTER_KEY = "autoshowstarttoaster";
		public const string EXTRA_STRING_ID_KEY = "extrastringid";
		public const string QUEST_TYPE_KEY = "questtype";
		public const string CONSUME_COMPLETION_ITEMS_KEY = "consumecompletionitems";
		public const string SEARCH_AND_FIND_KEY = "searchandfind";
		#endregion
	
		#region Cached data
		private string cachedTitleId;
		private string cachedSummaryId;
		private string cachedStartToasterStringId;
		private bool cachedAutoShowStartToaster;
		private string cachedExtraStringId;
		private string cachedQuestType;
		private bool cachedConsumeCompletionItems;
		private bool cachedSearchAndFind;
		#endregion

		public SubQuestDef(string id) : base(id)
		{
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SubQuestDef>();
		protected override void CacheGSData()
		{
			// Runs first so the shared quest fields are filled before the sub quest ones.
			base.CacheGSData();

			if (!TryGetConfigProperty(TITLE_ID_KEY, out cachedTitleId, true))
			{
				logger.Error("Item {0} has invalid title id.", id);
			}
			if (!TryGetConfigProperty(SUMMARY_ID_KEY, out cachedSummaryId, true))
			{
				logger.Error("Item {0} has invalid summary id.", id);
			}

			// The start toaster and extra string ids are optional and read as an empty string when
			// missing, with no error logged; the other fields log an error when they can't be
			// read.
			cachedStartToasterStringId = Data.Opt<string>(Config, START_TOASTER_STRING_ID_KEY, string.Empty);

			if (!TryGetConfigProperty(AUTO_SHOW_START_TOASTER_KEY, out cachedAutoShowStartToaster, true))
			{
				logger.Error("Item {0} has invalid auto show start toaster.", id);
			}

			cachedExtraStringId = Data.Opt<string>(Config, EXTRA_STRING_ID_KEY, string.Empty);

			if (!TryGetConfigProperty(QUEST_TYPE_KEY, out cachedQuestType, true))
			{
				logger.Error("Item {0} has invalid quest type.", id);
			}

			if (!TryGetConfigProperty(CONSUME_COMPLETION_ITEMS_KEY, out cachedConsumeCompletionItems, true))
			{
				logger.Error("Item {0} has invalid consume completion items.", id);
			}

			if (!TryGetConfigProperty(SEARCH_AND_FIND_KEY, out cachedSearchAndFind, true))
			{
				logger.Error("Item {0} has invalid search and find.", id);
			}
		}

		public string TitleId
		{
			get { return cachedTitleId; }
		}

		public string SummaryId
		{
			get { return cachedSummaryId; }
		}

		public string StartToasterStringId
		{
			get { return cachedStartToasterStringId; }
		}

		public bool AutoShowStartToaster
		{
			get { return cachedAutoShowStartToaster; }
		}

		public string ExtraStringId
		{
			get { return cachedExtraStringId; }
		}

		public string QuestType
		{
			get { return cachedQuestType; }
		}

		public bool ConsumeCompletionItems
		{
			get { return cachedConsumeCompletionItems; }
		}
		
		public bool SearchAndFind
		{
			get { return cachedSearchAndFind; }
		}
	}
}
