/*
 * Shared base for quest definitions stored under __gs.quests.<id>. The constructor sets that path
 * and then calls the virtual CacheGSData, so subclass overrides run during base construction; the
 * overrides that call base.CacheGSData first get the shared fields filled before their own. The
 * base reads the model type, icon, priority, activation and visibility flags. From
 * sub-dictionaries it builds an UnlockReqDef over the unlock block, one CompletionReqDef per
 * completion entry, one RewardDef per reward entry, and a map of command lists. UnlockReqDef also
 * parses its eval text for prerequisite quest ids and a minimum account level.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using gs.data;

namespace Talrora.DataModel
{
	public  abstract class BaseQuestDef : BaseDefinition
	{
		#region Constants
		public const string CONFIG_PATH = "__gs.quests";

		public const string QUEST_MODEL_TYPE_KEY = "questmodeltype";
		public const string QUEST_ICON_ID_KEY = "questiconid";
		public const string UNLOCK_KEY = "unlock";
		public const string COMPLETION_KEY = "completion";
		public const string COMPLETION_REQUIREMENT_BASE_KEY = "completion.requirement";
		public const string REWARDS_KEY = "rewards";
		public const string COMMANDS_KEY = "commands";
		const string PRIORITY_KEY = "priority";
		public const string VISIBLE_KEY = "visible";
		public const string MANUAL_COMPLETE_KEY = "manualcomplete";
		public const string ACTIVATE_METHOD_KEY = "activatemethod";
		public const string FINAL_QUEST_CHAIN_QUEST_KEY = "finalquestchainquest";

		/// <summary>
		/// Values for the questmodeltype field, which QuestModelType returns; that property reads
		/// as an empty string when the field is absent.
		/// </summary>
		public static class QuestModelTypes
		{
			public const string EPIC = "epic";
			public const string SUB = "sub";
		}

		public static class QuestActivateMethod
		{
			public const string Pull = "pull";
			public const string Push = "push";
		}
		#endregion
	
		#region Cached data
		private string cachedQuestModelType;
		private string cachedIconId;
		private int cachedPriority;
		private UnlockReqDef cachedUnlockReq;
		private List<CompletionReqDef> completionReqList = new List<CompletionReqDef>();
		private List<RewardDef> rewardDefList = new List<RewardDef>();

		private Dictionary<string, List<object>> commandsMap;

		private string cachedActivateMethod;
		private bool cachedVisible;
		private bool cachedAutoComplete;
		private bool cachedFinalQuestChainQuest;
		#endregion

		/// <summary>
		/// Wraps the unlock block. The eval string is kept as text and parsed only when
		/// RequirementQuestIds or LevelRequirement is read, so every read repeats the parse.
		/// </summary>
		public class UnlockReqDef
		{
			public const string EVAL_KEY = "eval";

			private string cachedEval;
			private Dictionary<string, object> config;

			public UnlockReqDef(Dictionary<string, object> config)
			{
				this.config = config;
				CacheGSData();
			}

			/// <summary>
			/// The lazy capture takes the text between "quests." and the nearest following
			/// ".state", so "quests.q1.state" yields q1.
			/// </summary>
			public static Regex QuestRequirementSearchPattern = new Regex(@"quests\.(.*?)\.state");
			public static string LevelRequirementSearchPattern = "account.level >= ";

			private void CacheGSData()
			{
				cachedEval = Data.Opt<string>(config, EVAL_KEY);
			}

			/// <summary>
			/// Processes eval data and returns all quest ids that serve as requirements
			/// </summary>
			/// <returns>Quest ids that serve as requirements</returns>
			public List<string> RequirementQuestIds
			{
				get
				{
					// Returns null, not an empty list, both when eval is empty and when nothing
					// matches, because the list is created only on the first match; callers must
					// null-check. Example: "quests.a.state==2 && quests.b.state==2 &&
					// quests.a.state>0" gives a and b, with duplicates dropped in first-seen
					// order.
					if (string.IsNullOrEmpty(cachedEval))
					{
						return null;
					}

					List<string> retVal = null;

					MatchCollection matchList = QuestRequirementSearchPattern.Matches(cachedEval);
					foreach (Match matchInfo in matchList)
					{
						if (retVal == null)
						{
							retVal = new List<string>();
						}

						string id = matchInfo.Groups[1].Value;
						if (!retVal.Contains(id))
						{
							retVal.Add(id);
						}
					}

					return retVal;
				}
			}

			/// <summary>
			/// Processes eval data and returns value of any level requirements
			/// </summary>
			/// <returns>Account level required or 1 if not specified</returns>
			public int LevelRequirement
			{
				get
				{
					if (string.IsNullOrEmpty(cachedEval))
					{
						return 1;
					}

					// The search text is matched literally, including its spaces, so
					// "account.level>=5" is not found and the result is 1.
					int startIndex = cachedEval.IndexOf(LevelRequirementSearchPattern);
					if (startIndex == -1)
					{
						return 1;
					}

					// Takes the text after the pattern, cuts it at the first space, then keeps
					// only a leading optional minus sign and its digits. Example: "account.level
					// >= 12) && x" becomes "12)" after the cut and "12" after the regex, so the
					// result is 12.
					string levelRequirementStr = cachedEval.Substring(startIndex + LevelRequirementSearchPattern.Length);
					int spaceIndex = levelRequirementStr.IndexOf(' ');
					if (spaceIndex != -1)
					{
						levelRequirementStr = levelRequirementStr.Substring(0, spaceIndex);
					}

					Match levelDigits = Regex.Match(levelRequirementStr, @"^-?\d+");
					if (levelDigits.Success)
					{
						levelRequirementStr = levelDigits.Value;
					}

					// If no digits lead the text, the cut text is passed on unchanged and
					// int.Parse throws FormatException.
					return int.Parse(levelRequirementStr);
				}
			}

			public string Eval
			{
				get { return cachedEval; }
			}
		}

		/// <summary>
		/// Wraps one completion entry. The entry's key in the completion map becomes Id, and the
		/// requirement and icon override ids default to an empty string when missing.
		/// </summary>
		public class CompletionReqDef
		{
			public const string EVAL_KEY = "eval";
			public const string TARGET_KEY = "target";
			public const string LABEL_KEY = "label";
			public const string ITEM_ID_KEY = "itemid";
			public const string REQ_ID_KEY = "completionreqid";
			public const string ICON_OVERRIDE_ID_KEY = "iconoverrideid";

			private string id;
			private string cachedEval;
			private int cachedTarget;
			private string cachedLabel;
			private string cachedItemId;
			private string cachedRequirementId;
			private string cachedIconOverrideId;

			private Dictionary<string, object> config;

			public CompletionReqDef(string id, Dictionary<string, object> config)
			{
				this.id = id;
				this.config = config;
				CacheGSData();
			}

			private void CacheGSData()
			{
				cachedEval = Data.Opt<string>(config, EVAL_KEY);
				cachedTarget = Data.Opt<int>(config, TARGET_KEY);
				cachedLabel = Data.Opt<string>(config, LABEL_KEY);
				cachedItemId = Data.Opt<string>(config, ITEM_ID_KEY);
				cachedRequirementId = Data.Opt<string>(config, REQ_ID_KEY, string.Empty);
				cachedIconOverrideId = Data.Opt<string>(config, ICON_OVERRIDE_ID_KEY, string.Empty);
			}

			public string Id
			{
				get { return id; }
			}

			public string Eval
			{
				get { return cachedEval; }
			}

			public int Target
			{
				get { return cachedTarget; }
			}

			public string Label
			{
				get { return cachedLabel; }
			}

			public string ItemId
			{
				get { return cachedItemId; }
			}

			/// <summary>
			/// Returns the same target value as Target.
			/// </summary>
			public int ItemValue
			{
				get { return cachedTarget; }
			}

			public string RequirementId
			{
				get { return cachedRequirementId; }
			}

			public string IconOverrideId
			{
				get { return cachedIconOverrideId; }
			}
		}

		/// <summary>
		/// Wraps one reward entry keyed by its id, holding a type string and an integer value.
		/// </summary>
		public class RewardDef
		{
			public const string TYPE_KEY = "type";
			public const string VALUE_KEY = "value";

			private string id;
			private string cachedType;
			private int cachedValue;

			private Dictionary<string, object> config;

			public RewardDef(string id, Dictionary<string, object> config)
			{
				this.id = id;
				this.config = config;
				CacheGSData();
			}

			private void CacheGSData()
			{
				cachedType = Data.Opt<string>(config, TYPE_KEY);
				cachedValue = Data.Opt<int>(config, VALUE_KEY);
			}

			public string Id
			{
				get { return id; }
			}

			public string Type
			{
				get { return cachedType; }
			}

			public int Value
			{
				get { return cachedValue; }
			}
		}

		public BaseQuestDef(string id)
			: base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;

			CacheGSData();
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseQuestDef>();
		protected override void CacheGSData()
		{
			base.CacheGSData();

			cachedQuestModelType = Data.Opt<string>(Config, QUEST_MODEL_TYPE_KEY, string.Empty);

			if (!TryGetConfigProperty(QUEST_ICON_ID_KEY, out cachedIconId, true))
			{
				logger.Error("Item {0} has invalid icon id.", id);
			}
			if (!TryGetConfigProperty(PRIORITY_KEY, out cachedPriority, true))
			{
				logger.Error("Item {0} has invalid priority.", id);
			}

			// An UnlockReqDef is created even when the config has no unlock block, so
			// UnlockRequirement is never null after caching.
			cachedUnlockReq = new UnlockReqDef(Data.Opt<Dictionary<string, object>>(Config, UNLOCK_KEY));
			cachedFinalQuestChainQuest = Data.Opt<bool>(Config, FINAL_QUEST_CHAIN_QUEST_KEY);

			// Completion and reward entries keep the map's enumeration order. Entries that Opt
			// does not return as a dictionary are skipped.
			Dictionary<string, object> completionReqs = Data.Opt<Dictionary<string, object>>(Config, COMPLETION_KEY);
			if (completionReqs != null)
			{
				foreach (KeyValuePair<string, object> entry in completionReqs)
				{
					Dictionary<string, object> completionReq = Data.Opt<Dictionary<string, object>>(completionReqs, entry.Key);
					if (completionReq != null)
					{
						CompletionReqDef req = new CompletionReqDef(entry.Key, completionReq);
						CompletionReqList.Add(req);
					}
				}
			}

			Dictionary<string, object> rewards = Data.Opt<Dictionary<string, object>>(Config, REWARDS_KEY);
			if (rewards != null)
			{
				foreach (KeyValuePair<string, object> entry in rewards)
				{
					Dictionary<string, object> reward = Data.Opt<Dictionary<string, object>>(rewards, entry.Key);
					if (reward != null)
					{
						RewardDef req = new RewardDef(entry.Key, reward);
						RewardDefList.Add(req);
					}
				}
			}

			// Created on every call, so the map is non-null even without a commands block; each
			// key maps to whatever list Opt returns for it.
			commandsMap = new Dictionary<string, List<object>>();
			Dictionary<string, object> commands = Data.Opt<Dictionary<string, object>>(Config, COMMANDS_KEY);
			if (commands != null)
			{
				foreach (string key in commands.Keys)
				{
					commandsMap.Add(key, Data.Opt<List<object>>(commands, key));
				}
			}

			if (!TryGetConfigProperty(ACTIVATE_METHOD_KEY, out cachedActivateMethod, true))
			{
				logger.Error("Item {0} has invalid activate method.", id);
			}
			// Unlike a failed icon or priority read, a failed visible read also sets a fallback,
			// so the quest stays visible.
			if (!TryGetConfigProperty(VISIBLE_KEY, out cachedVisible, true))
			{
				cachedVisible = true;
				logger.Error("Item {0} has invalid visible flag.", id);
			}
			// Stored inverted: a true manualcomplete value makes AutoComplete false.
			cachedAutoComplete = !Data.Opt<bool>(Config, MANUAL_COMPLETE_KEY);
		}

		public string QuestModelType
		{
			get { return cachedQuestModelType; }
		}

		public string IconId
		{
			get { return cachedIconId; }
		}

		public int Priority
		{
			get { return cachedPriority; }
		}

		public UnlockReqDef UnlockRequirement
		{
			get { return cachedUnlockReq; }
		}

		public List<CompletionReqDef> CompletionReqList
		{
			get { return completionReqList; }
		}

		public List<RewardDef> RewardDefList
		{
			get { return rewardDefList; }
		}

		public Dictionary<string, List<object>> CommandsMap
		{
			get { return commandsMap; }
		}

		public string ActivateMethod
		{
			get { return cachedActivateMethod; }
		}

		public bool Visible
		{
			get { return cachedVisible; }
		}

		public bool AutoComplete
		{
			get { return cachedAutoComplete; }
		}

		public bool FinalQuestChainQuest
		{
			get { return cachedFinalQuestChainQuest; }
		}
	}
}
