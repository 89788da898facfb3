using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using gs;
using gs.data;
using Talrora.DataModel;
using Talrora.Social.Clans;
using Talrora.Social.Competitions;
using Talrora.Social.Competitions.Exceptions;
using Talrora.Social.Competitions.Ops;
using Talrora.Social.Contacts;

namespace Talrora.Managers
{
	/// <summary>
	/// The player's view of the clan competitions (the weekly lobby of the game server): the lobby, the clan's
	/// record of the current competition (in the clan's data, ClanCompetitionsData), the competition instance
	/// (standings, kept in CompetitionState.CachedData), the player's task choices, started task, cooldown and
	/// rewards (CompetitionState, in the player's state). It runs the competition ops and dispatches the
	/// CLAN_COMP_* events the screens listen for.
	/// </summary>
	public class CompetitionDataManager
	{
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<CompetitionDataManager>();
		private static CompetitionDataManager instance;

		private static readonly TaskDifficulty[] ChoiceDifficulties = { TaskDifficulty.Easy, TaskDifficulty.Medium, TaskDifficulty.Hard };

		private LobbyClanData lobby;
		private gs.clan.ClanManager watchedManager;

		public static CompetitionDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CompetitionDataManager();
				}

				instance.WatchClan();
				return instance;
			}
		}

		/// <summary>Follows the clan manager of the running API: the competition of the player's clan is loaded once the clan is known (the HUD's competition marker and button show only when it is).</summary>
		private void WatchClan()
		{
			var manager = GS.GetAPI() == null ? null : GS.Api.ClanManager;
			if (manager != null && manager != watchedManager)
			{
				watchedManager = manager;
				manager.OnConnect += OnClanConnect;
				if (manager.currentClan != null && !IsLoaded && !IsLoading)
				{
					Reset();
				}
			}
		}

		private void OnClanConnect(object sender, gs.clan.ClanManagerEventArgs e)
		{
			Reset();
		}

		#region Lifecycle

		public bool IsLoaded { get; private set; }

		public bool IsLoading { get; private set; }

		public CompetitionState State { get; private set; }

		/// <summary>Loads the lobby, the clan's competition and its instance again, then dispatches CLAN_COMP_MANAGER_RELOADED.</summary>
		public void Reset()
		{
			IsLoaded = false;
			IsLoading = false;
			State = new CompetitionState(TalroraDataManager.State.GetOSD<object>(CompetitionState.STATE_PATH, Data.Obj()));
			if (Clan == null)
			{
				return;
			}

			IsLoading = true;
			var lobbyOp = new GetLobbyOp();
			lobbyOp.TaskCompleted += task =>
			{
				lobby = lobbyOp.Result;
				RefreshInstance(OnLoaded);
			};
			lobbyOp.TaskError += task => OnLoadFailed(lobbyOp.ErrorResponse);
			lobbyOp.StartTask();
		}

		private void OnLoaded()
		{
			if (State.CachedData != null && State.FinalizedCompetitions.Contains(State.CachedData.Id) == false && State.Finalized)
			{
				// A new competition: the flags of the last one no longer apply.
				State.Finalized = false;
				State.CollectedLeagueRewards = false;
				State.CollectedCheckpointRewards = false;
				State.LeagueRewards = new LootEntry[0];
				State.CheckpointRewards = new LootEntry[0][];
			}

			State.Sync();
			if (State.TaskChoices.Length == 0)
			{
				FetchTaskChoices(ChoiceDifficulties, null);
			}

			IsLoading = false;
			IsLoaded = true;
			GlobalEventDispatcher.DispatchEvent("CLAN_COMP_MANAGER_RELOADED", null);
			if (CompetitionEnded)
			{
				GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_ENDED", null);
			}
		}

		private void OnLoadFailed(APIError error)
		{
			IsLoading = false;
			logger.Error("Competition load failed: {0}", error == null ? "unknown" : error.Message);
		}

		/// <summary>Forgets the player's competition state (e.g. on leaving the clan).</summary>
		public void ClearState()
		{
			TalroraDataManager.State[CompetitionState.STATE_PATH] = Data.Obj();
			State = new CompetitionState(TalroraDataManager.State[CompetitionState.STATE_PATH]);
		}

		/// <summary>Drops the loaded competition (e.g. on leaving the clan) and dispatches CLAN_COMP_MANAGER_RELOADED, so the
		/// HUD's competition marker, no longer loaded, hides.</summary>
		public void Dispose()
		{
			IsLoaded = false;
			IsLoading = false;
			lobby = null;
			GlobalEventDispatcher.DispatchEvent("CLAN_COMP_MANAGER_RELOADED", null);
		}

		#endregion

		#region Clan and competition

		private gs.clan.Clan Clan
		{
			get { return GS.GetAPI() == null ? null : GS.Api.ClanManager.currentClan; }
		}

		private ClanCompetitionsData ClanData
		{
			get { return Clan == null ? null : new ClanCompetitionsData(Clan); }
		}

		private string CurrentCompetitionId
		{
			get { return ClanData == null ? null : ClanData.CurrentCompetition; }
		}

		public CompetitionInstanceClanData CurrentCompetitionInstanceClanData
		{
			get
			{
				var data = ClanData;
				CompetitionInstanceClanData record;
				return data != null && data.CurrentCompetition != null && data.Competitions.TryGetValue(data.CurrentCompetition, out record) ? record : null;
			}
		}

		private CompetitionInstancePlayerData PlayerData
		{
			get
			{
				var record = CurrentCompetitionInstanceClanData;
				CompetitionInstancePlayerData player;
				return record != null && record.Players.TryGetValue(ServerIdentityManager.ClientIdentity, out player) ? player : null;
			}
		}

		private LobbyClanData Lobby
		{
			get { return lobby ?? (ClanData == null ? null : ClanData.CurrentLobby); }
		}

		/// <summary>A competition is open now (the lobby's week is running).</summary>
		public bool CompetitionReady
		{
			get { return Lobby != null && DateTime.UtcNow >= Lobby.StartTime && DateTime.UtcNow < Lobby.EndTime; }
		}

		/// <summary>The clan takes part in a competition that the player has not finalized yet.</summary>
		public bool CompetitionStarted
		{
			get { return CurrentCompetitionInstanceClanData != null && !State.FinalizedCompetitions.Contains(CurrentCompetitionId); }
		}

		public bool CompetitionEnded
		{
			get { return CompetitionStarted && DateTime.UtcNow >= CompetitionEndTime; }
		}

		public DateTime CompetitionEndTime
		{
			get
			{
				var record = CompetitionStarted ? CurrentCompetitionInstanceClanData : null;
				return record != null ? record.EndTime : Lobby != null ? Lobby.EndTime : DateTime.UtcNow;
			}
		}

		public DateTime NextCompetitionStartTime
		{
			get
			{
				if (Lobby == null)
				{
					return DateTime.UtcNow;
				}

				return DateTime.UtcNow < Lobby.StartTime ? Lobby.StartTime : Lobby.EndTime;
			}
		}

		/// <summary>Without a clan the player takes no part.</summary>
		public bool HasClientOptedOut
		{
			get { return Clan == null; }
		}

		public string ClientLeagueId
		{
			get
			{
				var record = CurrentCompetitionInstanceClanData;
				string league = record != null && !string.IsNullOrEmpty(record.League) ? record.League : ClanData != null ? ClanData.League : null;
				return league ?? LeagueDef.DEFAULT_LEAGUE;
			}
		}

		private LeagueDef ClientLeague
		{
			get
			{
				LeagueDef league;
				return ClanDataManager.LeagueDefs != null && ClanDataManager.LeagueDefs.TryGetValue(ClientLeagueId, out league) ? league : null;
			}
		}

		public int ClientClanScore
		{
			get
			{
				CompetitionInstance.ClanInfo info;
				if (Clan != null && State.CachedData != null && State.CachedData.Id == CurrentCompetitionId && State.CachedData.Clans.TryGetValue(Clan.id, out info))
				{
					return info.Points.Points;
				}

				var record = CurrentCompetitionInstanceClanData;
				return record == null ? 0 : record.CurrentScore;
			}
		}

		private int[] CheckpointThresholds
		{
			get
			{
				var league = ClientLeague;
				var record = CurrentCompetitionInstanceClanData;
				return league == null ? new int[0] : league.GetCheckpointThresholdsFromActiveMemberCount(record == null ? 0 : record.Players.Count);
			}
		}

		#endregion

		#region Tasks

		public Task StartedTask
		{
			get { return PlayerData == null ? null : PlayerData.StartedTask; }
		}

		public bool StartedTaskIsExpired
		{
			get
			{
				var task = StartedTask;
				if (task == null || task.Def == null || task.Def.Duration <= TimeSpan.Zero)
				{
					return false;
				}

				return DateTime.UtcNow > task.StartedTs + task.Def.Duration;
			}
		}

		public bool StartTaskIsComplete
		{
			get { return StartedTask != null && !StartedTaskIsExpired && TaskProgress >= StartedTask.TotalSize; }
		}

		/// <summary>
		/// How much of the started task is done: the filled crates of a turn-in task, the items held for a "have"
		/// task, otherwise the items of the task's kind gained since the task started (over the anchor).
		/// </summary>
		public int TaskProgress
		{
			get
			{
				var task = StartedTask;
				if (task == null || task.Def == null)
				{
					return 0;
				}

				int progress;
				switch (task.Def.Type)
				{
					case TaskType.TurnIn:
						progress = task.BucketStates.Where(b => !string.IsNullOrEmpty(b.FilledBy)).Sum(b => b.Size);
						break;
					case TaskType.Have:
						progress = (int)ItemCount(task);
						break;
					default:
						progress = (int)(ItemCount(task) - State.TaskProgressAnchor);
						break;
				}

				return Math.Max(0, Math.Min(task.TotalSize, progress));
			}
		}

		private static long ItemCount(Task task)
		{
			string itemId = task.Def.Bucket.Argument;
			return string.IsNullOrEmpty(itemId) ? 0 : InventoryManager.InventoryItemCount(itemId);
		}

		/// <summary>Tasks taken in this competition: finished, aborted and the started one.</summary>
		public int TotalTasksTaken
		{
			get
			{
				var player = PlayerData;
				return player == null ? 0 : player.CompletedTasks.Length + player.AbortedTasks.Length + (player.StartedTask != null ? 1 : 0);
			}
		}

		public int ClientTasksRemaining
		{
			get { return ClientLeague == null ? 0 : Math.Max(0, ClientLeague.TaskCount - TotalTasksTaken); }
		}

		/// <summary>The bonus task (the one after the league's task count) is finished.</summary>
		public bool BonusTaskComplete
		{
			get
			{
				var player = PlayerData;
				return ClientLeague != null && player != null && player.CompletedTasks.Length + player.AbortedTasks.Length > ClientLeague.TaskCount;
			}
		}

		/// <summary>Until the cooldown's end on the game's clock, which the task panel's countdown reads; the panel's
		/// get-it-now ends it at the device's now.</summary>
		public bool PlayerOnTaskCooldown
		{
			get { return State.TaskCooldown > ServerTimestampManager.Now && State.TaskCooldown > DateTime.UtcNow; }
		}

		/// <summary>Premium currency to skip the task cooldown (global "clan-comp-skip-cooldown-cost").</summary>
		public long SkipCooldownCost
		{
			get { return GlobalsManager.Opt<long>("clan-comp-skip-cooldown-cost", 0); }
		}

		private TimeSpan TaskCooldown
		{
			get { return TimeUtils.FormattedTimeToTimeSpan(GlobalsManager.Opt<string>("clan-comp-task-cooldown", "0s")); }
		}

		public Task[] GetTaskChoices()
		{
			if (State.TaskChoices.Length == 0)
			{
				State.TaskChoices = ChooseTasks(ChoiceDifficulties.Select(d => (TaskDifficulty?)d).ToArray());
			}

			return State.TaskChoices;
		}

		/// <summary>Throws away the offered tasks (they are not offered again this competition) and gets new ones.</summary>
		public void TrashTasks()
		{
			State.TrashedTask = State.TrashedTask.Concat(State.TaskChoices.Select(t => t.DefId)).Distinct().ToArray();
			State.TaskChoices = new Task[0];
			FetchTaskChoices(ChoiceDifficulties, null);
		}

		/// <summary>Asks the server for one task per difficulty; a difficulty it offers none or only a trashed one of comes from the local task curve.</summary>
		private void FetchTaskChoices(TaskDifficulty[] difficulties, Action<Task[]> onDone)
		{
			var op = new GetNewTasksOp(PlayerModel.Instance.Level, difficulties);
			op.TaskCompleted += task =>
			{
				var defs = op.Results.Where(d => ClanDataManager.GetTaskDef(d.Id) != null && !State.TrashedTask.Contains(d.Id)).ToArray();
				var choices = difficulties.Select(d => defs.Where(x => x.Difficulty == d).Select(x => new Task(x.Id)).FirstOrDefault() ?? ChooseTasks(new TaskDifficulty?[] { d }).FirstOrDefault()).Where(t => t != null).ToArray();
				if (onDone != null)
				{
					onDone(choices);
				}
				else
				{
					State.TaskChoices = choices;
				}
			};
			op.TaskError += task =>
			{
				var choices = ChooseTasks(difficulties.Select(d => (TaskDifficulty?)d).ToArray());
				if (onDone != null)
				{
					onDone(choices);
				}
				else
				{
					State.TaskChoices = choices;
				}
			};
			op.StartTask();
		}

		/// <summary>One random task of each difficulty from the task curve of the player's level, not yet trashed.</summary>
		private Task[] ChooseTasks(TaskDifficulty?[] difficulties)
		{
			var grouped = ClanDataManager.GroupTasksByDifficulty(ClanDataManager.GetCompetitionTasksForLevel(PlayerModel.Instance.Level));
			var choices = new List<Task>();
			foreach (var difficulty in difficulties)
			{
				List<string> ids;
				if (!grouped.TryGetValue(difficulty.Value, out ids))
				{
					continue;
				}

				var fresh = ids.Where(id => !State.TrashedTask.Contains(id)).ToList();
				if (fresh.Count == 0)
				{
					fresh = ids;
				}

				choices.Add(new Task(fresh[UnityEngine.Random.Range(0, fresh.Count)]));
			}

			return choices.ToArray();
		}

		public void StartTask(Task task, Action onComplete)
		{
			bool first = !CompetitionStarted;
			var op = new StartTaskOp(task);
			op.TaskCompleted += done =>
			{
				State.TaskChoices = new Task[0];
				State.TaskProgressAnchor = op.Result.Def != null && op.Result.Def.Type != TaskType.TurnIn ? ItemCount(op.Result) : 0;
				RefreshInstance(() =>
				{
					if (first)
					{
						GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_STARTED", null);
					}

					GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_UPDATED", null);
					Call(onComplete);
				});
			};
			op.TaskError += done => LogFailure("StartTask", op, onComplete);
			op.StartTask();
		}

		/// <summary>Starts the bonus task offered once the league's tasks are done.</summary>
		public void StartBonusTask(Action onComplete)
		{
			FetchTaskChoices(new[] { TaskDifficulty.Bonus }, choices =>
			{
				if (choices.Length == 0)
				{
					logger.Warn("No bonus task for level {0}", PlayerModel.Instance.Level);
					Call(onComplete);
					return;
				}

				StartTask(choices[0], onComplete);
			});
		}

		public void AbortTasks(Action onComplete)
		{
			var task = StartedTask;
			if (task == null)
			{
				Call(onComplete);
				return;
			}

			var op = new AbortTaskOp(task.Id);
			op.TaskCompleted += done => EndTask(onComplete);
			op.TaskError += done => LogFailure("AbortTask", op, onComplete);
			op.StartTask();
		}

		public void CompleteTask(Action onComplete)
		{
			var task = StartedTask;
			if (task == null || !StartTaskIsComplete)
			{
				Call(onComplete);
				return;
			}

			var op = new CompleteTaskOp(task.Id, ClanDataManager.GetTaskPoints(task.DefId));
			op.TaskCompleted += done =>
			{
				GlobalEventDispatcher.DispatchEvent("CLAN_COMP_SCORE_UPDATED", null);
				EndTask(onComplete);
			};
			op.TaskError += done => LogFailure("CompleteTask", op, onComplete);
			op.StartTask();
		}

		private void EndTask(Action onComplete)
		{
			State.TaskProgressAnchor = 0;
			// The cooldown waits for the next task; once the bonus task is done no task follows.
			State.TaskCooldown = BonusTaskComplete ? ServerTimestampManager.Now : ServerTimestampManager.Now + TaskCooldown;
			RefreshInstance(() =>
			{
				GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_UPDATED", null);
				Call(onComplete);
			});
		}

		/// <summary>Turns in the items of one crate of the started turn-in task.</summary>
		public void FillBucket(int bucketIndex, Action onComplete)
		{
			var task = StartedTask;
			if (task == null || bucketIndex < 0 || bucketIndex >= task.BucketStates.Length)
			{
				return;
			}

			string itemId = task.Def.Bucket.Argument;
			int size = task.BucketStates[bucketIndex].Size;
			if (!InventoryManager.HasAtleast(itemId, size))
			{
				logger.Warn("Not enough {0} to fill crate {1}", itemId, bucketIndex);
				return;
			}

			var op = new FillBucketOp(task.Id, bucketIndex);
			op.TaskCompleted += done =>
			{
				InventoryManager.RemoveInventoryItem(itemId, size);
				GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_UPDATED", null);
				Call(onComplete);
			};
			op.TaskError += done => LogFailure("FillBucket", op, null);
			op.StartTask();
		}

		/// <summary>Asks clan mates for help with one crate of the started task.</summary>
		public void RequestTaskHelp(int bucketIndex, Action onComplete)
		{
			var task = StartedTask;
			if (task == null)
			{
				return;
			}

			var op = new RequestHelpOp(task.Id, bucketIndex);
			op.TaskCompleted += done => Call(onComplete);
			op.TaskError += done => LogFailure("RequestTaskHelp", op, null);
			op.StartTask();
		}

		#endregion

		#region Standings

		/// <summary>Fetches the clan's competition instance (the standings) into State.CachedData.</summary>
		private void RefreshInstance(Action onDone)
		{
			string id = CurrentCompetitionId;
			if (id == null)
			{
				Call(onDone);
				return;
			}

			var op = new GetCompetitionInstanceOp(id);
			op.TaskCompleted += task =>
			{
				State.CachedData = op.Result;
				State.FetchTs = DateTime.UtcNow;
				Call(onDone);
			};
			op.TaskError += task => LogFailure("GetCompetitionInstance", op, onDone);
			op.StartTask();
		}

		public List<ClanStandingsVO> ClanStandings
		{
			get
			{
				var result = new List<ClanStandingsVO>();
				if (State.CachedData == null)
				{
					return result;
				}

				var lastViewed = new Dictionary<string, int>(State.LastViewedPoints);
				int[] checkpoints = CheckpointThresholds;
				int rank = 0;
				foreach (var clan in State.CachedData.Clans.OrderByDescending(c => c.Value.Points.Points).ThenBy(c => c.Value.Points.Timestamp))
				{
					var proxy = ClientClanManager.GetClanProxy(clan.Key);
					int previous;
					result.Add(new ClanStandingsVO
					{
						clanId = clan.Key,
						clanName = proxy.Clan != null ? proxy.Clan.displayName : clan.Key,
						clanIconId = proxy.Clan != null ? proxy.Clan.displayImage : null,
						isClientClan = Clan != null && Clan.id == clan.Key,
						rank = ++rank,
						previousScore = lastViewed.TryGetValue(clan.Key, out previous) ? previous : 0,
						currentScore = clan.Value.Points.Points,
						checkpoints = checkpoints
					});
					lastViewed[clan.Key] = clan.Value.Points.Points;
				}

				State.LastViewedPoints = lastViewed;
				return result;
			}
		}

		/// <summary>The clan's members with their points and tasks taken in this competition, best first.</summary>
		public List<LeaderboardEntryVO> ClientClanLeaderboardVOs
		{
			get
			{
				var record = CurrentCompetitionInstanceClanData;
				if (Clan == null)
				{
					return new List<LeaderboardEntryVO>();
				}

				return Clan.players.Keys.Select(playerId =>
				{
					CompetitionInstancePlayerData player = null;
					if (record != null)
					{
						record.Players.TryGetValue(playerId, out player);
					}

					return new LeaderboardEntryVO
					{
						playerContact = ContactsManager.GetContactById(playerId),
						playerScore = player == null ? 0 : player.Points,
						taskStarted = player == null ? 0 : player.CompletedTasks.Length + player.AbortedTasks.Length + (player.StartedTask != null ? 1 : 0)
					};
				}).OrderByDescending(x => x.playerScore).ToList();
			}
		}

		/// <summary>The lobby's leaderboard of all clans, handed on once the clans it shows are fetched (its rows show
		/// only clans the client holds).</summary>
		public void GetGlobalLeaderboard(Action<Leaderboard> onComplete)
		{
			if (State.CachedData == null || string.IsNullOrEmpty(State.CachedData.Leaderboard))
			{
				return;
			}

			var op = new GetLeaderboardOp(State.CachedData.Leaderboard);
			op.TaskCompleted += task => ClientClanManager.UpdateClanProxy(
				op.Result.Entries.Take(Talrora.Social.GlobalLeaderboardVH.NUM_ENTRIES).Select(e => e.ClanId).ToArray(), () => onComplete(op.Result));
			op.TaskError += task => LogFailure("GetLeaderboard", op, null);
			op.StartTask();
		}

		#endregion

		#region Rewards

		public bool ReadyToCollectLeagueRewards
		{
			get { return CompetitionEnded && !State.CollectedLeagueRewards; }
		}

		public bool ReadyToCollectCheckpointRewards
		{
			get { return CompetitionEnded && State.CollectedLeagueRewards && !State.CollectedCheckpointRewards; }
		}

		public bool ClientRewardsReady
		{
			get { return ReadyToCollectLeagueRewards || ReadyToCollectCheckpointRewards; }
		}

		public bool HasReachedFirstCheckpoint
		{
			get
			{
				int[] thresholds = CheckpointThresholds;
				return thresholds.Length > 0 && ClientClanScore >= thresholds[0];
			}
		}

		/// <summary>Ranks the clan (league move) once the competition ended; the clan's record then holds the result.</summary>
		public void FinalizeCompetition(Action onComplete)
		{
			var record = CurrentCompetitionInstanceClanData;
			if (record == null)
			{
				return;
			}

			int[] thresholds = CheckpointThresholds;
			var op = new FinalizeCompetitionOp(CurrentCompetitionId, thresholds.Length > 0 ? thresholds[0] : 0);
			op.TaskCompleted += task => OnFinalized(op.Result, onComplete);
			op.TaskError += task =>
			{
				if (op.ErrorResponse is AlreadyFinalizedException)
				{
					// A clan mate finalized first: take the result from the clan.
					ClientClanManager.UpdateClientClanProxy(() => OnFinalized(CurrentCompetitionInstanceClanData.FinalizationResult, onComplete));
					return;
				}

				LogFailure("FinalizeCompetition", op, null);
			};
			op.StartTask();
		}

		private void OnFinalized(FinalizationResult result, Action onComplete)
		{
			var league = ClientLeague;
			LootEntry[] loot = new LootEntry[0];
			if (result != null && result.DoesClanGetBonus && league != null)
			{
				loot = league.PromoteLoot.SelectMany(tableId => LootManager.GetLoot(tableId)).Select(l => new LootEntry(l.ItemId, l.Count)).ToArray();
			}

			State.LeagueRewards = loot;
			Call(onComplete);
		}

		public LootEntry[] LeagueLootEntries
		{
			get { return State.LeagueRewards ?? new LootEntry[0]; }
		}

		public void ClaimLeagueRewards()
		{
			if (State.CollectedLeagueRewards)
			{
				return;
			}

			foreach (var entry in LeagueLootEntries)
			{
				InventoryManager.AddLootInventoryItem(entry.Id, entry.Amount, "clan_competition", "league_reward");
			}

			State.CollectedLeagueRewards = true;
		}

		/// <summary>One group per checkpoint of the league: the score needed and the rewards to choose from.</summary>
		public RewardGroupVO[] RewardGroupVOs
		{
			get
			{
				var league = ClientLeague;
				if (league == null)
				{
					return new RewardGroupVO[0];
				}

				int[] thresholds = CheckpointThresholds;
				var unlockLeagues = ClanDataManager.CheckpointsByUnlockLeague;
				int tier = league.Tier;
				if (State.CheckpointRewards.Length != thresholds.Length)
				{
					State.CheckpointRewards = Enumerable.Range(0, thresholds.Length).Select(i => RollCheckpointRewards(league, i)).ToArray();
				}

				return Enumerable.Range(0, thresholds.Length).Select(i =>
				{
					string unlockLeague = i < unlockLeagues.Count ? unlockLeagues[i] : league.LeagueId;
					LeagueDef unlockDef;
					return new RewardGroupVO
					{
						requiredScore = thresholds[i],
						unlockedLeagueId = unlockLeague,
						unlocked = !ClanDataManager.LeagueDefs.TryGetValue(unlockLeague, out unlockDef) || unlockDef.Tier <= tier,
						entries = State.CheckpointRewards[i].Select(e => new RewardEntryVO(e.Id, e.Amount, e.DisplayIconId)).ToArray()
					};
				}).ToArray();
			}
		}

		private static LootEntry[] RollCheckpointRewards(LeagueDef league, int checkpoint)
		{
			if (checkpoint >= league.CheckpointRewards.Length)
			{
				return new LootEntry[0];
			}

			var entries = new List<LootEntry>();
			foreach (var def in league.CheckpointRewards[checkpoint])
			{
				var loot = LootManager.GetLoot(def.LootTableId).FirstOrDefault();
				if (loot != null)
				{
					entries.Add(new LootEntry(loot.ItemId, loot.Count, def.IconId));
				}
			}

			return entries.ToArray();
		}

		public void ClaimCheckpointRewards(List<RewardEntryVO> rewards)
		{
			if (State.CollectedCheckpointRewards)
			{
				return;
			}

			foreach (var reward in rewards)
			{
				InventoryManager.AddLootInventoryItem(reward.ItemId, reward.Quantity, "clan_competition", "checkpoint_reward");
			}

			State.CollectedCheckpointRewards = true;
		}

		/// <summary>Closes the competition for the player: it is finalized and its task choices are dropped.</summary>
		public void FinalizeState()
		{
			if (State.CachedData == null)
			{
				return;
			}

			State.FinalizeCompetition();
			State.TaskChoices = new Task[0];
			State.TrashedTask = new string[0];
			GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_UPDATED", null);
		}

		#endregion

		private static void Call(Action action)
		{
			if (action != null)
			{
				action();
			}
		}

		private static void LogFailure(string what, Talrora.AsyncTasks.AsyncOpTask op, Action onDone)
		{
			logger.Error("Competition {0} failed: {1}", what, op.ErrorResponse == null ? "unknown" : op.ErrorResponse.Message);
			Call(onDone);
		}
	}
}
