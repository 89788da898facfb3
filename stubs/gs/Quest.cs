// Stand-in for the maker's gs game-services SDK (gs.quest): the quest manager. Quest definitions come
// from config "__gs.quests.<id>"; each quest's state lives in the state tree at "quests.<id>"
// ({state, progress{<req>: {progress, target}}} plus what the game adds). Unlock and completion checks
// evaluate the definitions' "eval" expressions over the state (and the session store).
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using gs.eval.parser;
using gs.log;

namespace gs.quest
{
	public class QuestEventArgs : EventArgs
	{
		public string Id { get; private set; }
		public int OldState { get; private set; }
		public int NewState { get; private set; }

		public QuestEventArgs(string id) : this(id, -1, -1) { }

		public QuestEventArgs(string id, int oldState, int newState)
		{
			Id = id;
			OldState = oldState;
			NewState = newState;
		}
	}

	public class DefaultQuestManager
	{
		public const string CONFIG_PATH = "__gs.quests";
		public const string STATE_PATH = "quests";

		public const int LOCKED = 0;
		public const int AVAILABLE = 1;
		public const int IN_PROGRESS = 2;
		public const int ABLE_TO_COMPLETE = 3;
		public const int COMPLETED = 4;

		private static readonly Logger logger = LoggerFactory.GetLogger("gs.quest.DefaultQuestManager");
		private readonly Client api;

		/// <summary>Raised with QuestEventArgs whenever the manager changes a quest's state.</summary>
		public event EventHandler OnQuestStateChanged;

		/// <summary>Values kept for this session only; expressions see them after the state.</summary>
		public IDictionary<string, object> SessionStore { get; set; }

		/// <summary>Set when quest state was changed from outside; Update then commits it.</summary>
		public bool IsDirty { get; set; }

		public DefaultQuestManager(Client api)
		{
			this.api = api;
			foreach (var id in QuestIds) QuestStateOf(id);
		}

		private IDictionary<string, object> Definitions
		{
			get { return Data.Opt<IDictionary<string, object>>(api.Config, CONFIG_PATH, null) ?? new Dictionary<string, object>(); }
		}

		private IEnumerable<string> QuestIds { get { return Definitions.Keys.ToList(); } }

		private IDictionary<string, object> Definition(string id)
		{
			return Data.Opt<IDictionary<string, object>>(Definitions, id, null);
		}

		/// <summary>The quest's live state map, created locked when missing (null for unknown quests).</summary>
		private IDictionary<string, object> QuestStateOf(string id)
		{
			if (Definition(id) == null) return null;
			var quests = Data.GetOSD<IDictionary<string, object>>(api.State, STATE_PATH, new Dictionary<string, object>());
			var state = Data.Opt<IDictionary<string, object>>(quests, id, null);
			if (state == null)
			{
				state = new Dictionary<string, object> { { "state", (long)LOCKED } };
				quests[id] = state;
			}
			return state;
		}

		public IDictionary<string, object> GetQuestState(string id)
		{
			return id == null ? null : QuestStateOf(id);
		}

		/// <summary>Id → state map of the quests whose state is the one given.</summary>
		public IDictionary<string, IDictionary<string, object>> GetQuestStates(int state)
		{
			var result = new Dictionary<string, IDictionary<string, object>>();
			foreach (var id in QuestIds)
			{
				var q = QuestStateOf(id);
				if (Data.Opt<int>(q, "state", LOCKED) == state) result[id] = q;
			}
			return result;
		}

		public IDictionary<string, object> GetProgress(string id)
		{
			var q = QuestStateOf(id);
			return q == null ? null : Data.GetOSD<IDictionary<string, object>>(q, "progress", new Dictionary<string, object>());
		}

		public IDictionary<string, object> GetReward(string id)
		{
			return Data.Opt<IDictionary<string, object>>(Definition(id), "rewards", null) ?? new Dictionary<string, object>();
		}

		#region Checks
		private object Evaluate(string expression, object state)
		{
			return new ExpressionParser(expression, state, SessionStore).Evaluate();
		}

		public bool CheckUnlockedRequirements(string id, object state)
		{
			string eval = Data.Opt<string>(Definition(id), "unlock.eval", null);
			try
			{
				return string.IsNullOrEmpty(eval) || ExpressionParser.IsTrue(Evaluate(eval, state));
			}
			catch (FormatException e)
			{
				logger.Error("Quest {0} unlock eval: {1}", id, e.Message);
				return false;
			}
		}

		public bool CheckCompletionRequirements(string id, object state)
		{
			var reqs = Data.Opt<IDictionary<string, object>>(Definition(id), "completion", null);
			if (reqs == null) return true;
			foreach (var pair in reqs)
			{
				long progress, target;
				if (!Measure(id, pair.Value, state, out progress, out target)) return false;
			}
			return true;
		}

		/// <summary>Evaluates one completion requirement: a truth value counts as 0 or the target, a number is
		/// the progress towards the target (1 when not given).</summary>
		private bool Measure(string id, object req, object state, out long progress, out long target)
		{
			target = Math.Max(1, Data.Opt<long>(req, "target", 1));
			string eval = Data.Opt<string>(req, "eval", null);
			object value;
			try
			{
				value = string.IsNullOrEmpty(eval) ? (object)false : Evaluate(eval, state);
			}
			catch (FormatException e)
			{
				logger.Error("Quest {0} completion eval: {1}", id, e.Message);
				value = false;
			}
			if (value is bool || value == null || value is string) progress = ExpressionParser.IsTrue(value) ? target : 0;
			else progress = Math.Min(target, (long)Math.Floor(Convert.ToDouble(value)));
			return progress >= target;
		}

		private bool UpdateProgress(string id)
		{
			var reqs = Data.Opt<IDictionary<string, object>>(Definition(id), "completion", null);
			var progressMap = GetProgress(id);
			bool all = true;
			if (reqs == null) return true;
			foreach (var pair in reqs)
			{
				long progress, target;
				all &= Measure(id, pair.Value, api.State, out progress, out target);
				var entry = Data.GetOSD<IDictionary<string, object>>(progressMap, pair.Key, new Dictionary<string, object>());
				entry["progress"] = progress;
				entry["target"] = target;
			}
			return all;
		}

		private bool IsManual(string id)
		{
			return Data.Opt<bool>(Definition(id), "manualcomplete", false);
		}

		private void ChangeState(string id, IDictionary<string, object> q, int newState)
		{
			int old = Data.Opt<int>(q, "state", LOCKED);
			if (old == newState) return;
			q["state"] = (long)newState;
			if (newState == IN_PROGRESS && !q.ContainsKey("progress")) q["progress"] = new Dictionary<string, object>();
			logger.Debug("Quest {0}: {1} -> {2}", id, old, newState);
			var handler = OnQuestStateChanged;
			if (handler != null) handler(this, new QuestEventArgs(id, old, newState));
		}

		/// <summary>Unlocks quests whose unlock eval holds and moves active quests whose completion
		/// requirements are met on (manual ones to able-to-complete), until nothing changes.</summary>
		public void RunChecks()
		{
			bool changed = true;
			for (int pass = 0; changed && pass < 100; pass++)
			{
				changed = false;
				foreach (var id in QuestIds)
				{
					var q = QuestStateOf(id);
					int state = Data.Opt<int>(q, "state", LOCKED);
					if (state == LOCKED && CheckUnlockedRequirements(id, api.State))
					{
						ChangeState(id, q, AVAILABLE);
						changed = true;
					}
					else if (state == IN_PROGRESS && UpdateProgress(id))
					{
						ChangeState(id, q, IsManual(id) ? ABLE_TO_COMPLETE : COMPLETED);
						changed = true;
					}
					else if (state == ABLE_TO_COMPLETE && !UpdateProgress(id))
					{
						ChangeState(id, q, IN_PROGRESS);
						changed = true;
					}
				}
			}
		}

		/// <summary>Starts an available quest.</summary>
		public bool ActivateQuest(string id)
		{
			var q = QuestStateOf(id);
			if (q == null || Data.Opt<int>(q, "state", LOCKED) != AVAILABLE) return false;
			ChangeState(id, q, IN_PROGRESS);
			UpdateProgress(id);
			return true;
		}

		/// <summary>Completes an active quest whose requirements are met; false otherwise.</summary>
		public bool CompleteManualQuest(string id)
		{
			var q = QuestStateOf(id);
			if (q == null) return false;
			int state = Data.Opt<int>(q, "state", LOCKED);
			if (state != ABLE_TO_COMPLETE && !(state == IN_PROGRESS && UpdateProgress(id))) return false;
			ChangeState(id, q, COMPLETED);
			IsDirty = true;
			return true;
		}

		/// <summary>Commits quest state changed since the last update.</summary>
		public void Update()
		{
			if (!IsDirty) return;
			IsDirty = false;
			api.Update();
		}
		#endregion
	}
}
