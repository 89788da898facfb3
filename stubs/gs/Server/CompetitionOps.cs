// Stands in for the game's server (the maker's gs game server): clan competitions (the competition ops):
// weekly lobbies, competition instances per lobby and league, the lobby's global leaderboard, tasks
// (new, start, complete, abort, buckets, help) and finalization with league moves. The competition
// record lives in the clan document at data.competitions, as the client reads it.
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace gs.server
{
	public partial class LocalGameServer
	{
		private const long WEEK_MS = 7L * 24 * 3600 * 1000;
		private const string DEFAULT_LEAGUE = "league-1";
		private readonly Random random = new Random();

		/// <summary>The current lobby: one competition a week (Monday 00:00 UTC to the next).</summary>
		private IDictionary<string, object> Lobby()
		{
			long monday = new DateTime(1970, 1, 5, 0, 0, 0, DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond
				- new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond;
			long week = (Now() - monday) / WEEK_MS;
			long start = monday + week * WEEK_MS;
			return Data.Obj("id", "lobby-" + week, "starttime", start, "endtime", start + WEEK_MS);
		}

		private IDictionary<string, object> MyClan(string user)
		{
			var clan = ClanOf(user);
			if (clan == null) throw new CodedError(4);
			return clan;
		}

		private IDictionary<string, object> Comps(IDictionary<string, object> clan)
		{
			var comps = Data.GetOSD<IDictionary<string, object>>(clan, "data.competitions", new Dictionary<string, object>());
			if (!comps.ContainsKey("league")) comps["league"] = DEFAULT_LEAGUE;
			return comps;
		}

		/// <summary>The clan's record of the running competition (joined on first use), or error 8.</summary>
		private IDictionary<string, object> Current(IDictionary<string, object> clan, out string compId)
		{
			var lobby = Lobby();
			var comps = Comps(clan);
			comps["currentlobby"] = lobby;
			string league = Data.Opt<string>(comps, "league", DEFAULT_LEAGUE);
			compId = lobby["id"] + ":" + league;
			comps["currentcompetition"] = compId;
			var record = Data.Opt<IDictionary<string, object>>(comps, "competitions." + Esc(compId), null);
			if (record == null)
			{
				record = Data.Obj("starttime", lobby["starttime"], "endtime", lobby["endtime"], "league", league, "players", Data.Obj());
				Data.Set(comps, "competitions." + Esc(compId), record);
				var instance = CompInstance(compId, true);
				Data.Set(instance, "clans." + clan["id"] + ".points", Data.Obj("p", 0L, "t", Now()));
			}
			if (Now() >= Data.Opt<long>(record, "endtime", 0)) throw new CodedError(8);
			return record;
		}

		private static string Esc(string id) { return id.Replace('.', '_'); }

		private IDictionary<string, object> CompInstance(string compId, bool create)
		{
			var instance = Data.Opt<IDictionary<string, object>>(store, "competitions.instances." + Esc(compId), null);
			if (instance == null && create)
			{
				var lobby = Lobby();
				string lobbyId = compId.Substring(0, compId.IndexOf(':'));
				instance = Data.Obj("id", compId, "lastupdate", Now(), "league", compId.Substring(compId.IndexOf(':') + 1),
					"leaderboard", "lb:" + lobbyId, "starttime", lobby["starttime"], "endtime", lobby["endtime"], "clans", Data.Obj());
				Data.Set(store, "competitions.instances." + Esc(compId), instance);
			}
			return instance;
		}

		private IDictionary<string, object> Player(IDictionary<string, object> record, string user)
		{
			return Data.GetOSD<IDictionary<string, object>>(record, "players." + user,
				Data.Obj("points", 0L, "completedtasks", Data.Arr(), "abortedtasks", Data.Arr()));
		}

		private void AddPoints(IDictionary<string, object> clan, string compId, long points)
		{
			var instance = CompInstance(compId, true);
			string clanId = (string)clan["id"];
			var score = Data.GetOSD<IDictionary<string, object>>(instance, "clans." + clanId + ".points", Data.Obj("p", 0L, "t", Now()));
			score["p"] = Data.Opt<long>(score, "p", 0) + points;
			score["t"] = Now();
			instance["lastupdate"] = Now();
			var board = Data.GetOSD<IDictionary<string, object>>(store, "competitions.leaderboards." + Esc((string)instance["leaderboard"]) + ".entries", new Dictionary<string, object>());
			var entry = Data.GetOSD<IDictionary<string, object>>(board, clanId, Data.Obj("p", 0L, "t", Now()));
			entry["p"] = Data.Opt<long>(entry, "p", 0) + points;
			entry["t"] = Now();
		}

		/// <summary>The task the request names: the acting player's started task, or (with playerid) a clan mate's.</summary>
		private IDictionary<string, object> FindTask(IDictionary<string, object> record, IDictionary<string, object> req, string user)
		{
			string taskId = Data.Opt<string>(req, "taskid", null);
			string owner = Data.Opt<string>(req, "playerid", user);
			if (!Data.Has(record, "players." + owner)) throw new CodedError(7, "id", owner);
			var task = Data.Opt<IDictionary<string, object>>(record, "players." + owner + ".startedtask", null);
			if (task == null || Data.Opt<string>(task, "id", null) != taskId) throw new CodedError(1, "id", taskId);
			return task;
		}

		private IDictionary<string, object> WithClan(IDictionary<string, object> result, IDictionary<string, object> clan)
		{
			result["clan"] = Touch(clan)["clan"];
			return result;
		}

		private void RegisterCompetitionOps()
		{
			ops["competitions.GetLobby"] = (user, req) =>
			{
				var clan = ClanOf(user);
				var result = Data.Obj("lobby", Lobby());
				if (clan != null) Comps(clan)["currentlobby"] = Lobby();
				return clan == null ? result : WithClan(result, clan);
			};
			ops["competitions.GetCompetitionInstance"] = (user, req) =>
			{
				string id = Data.Opt<string>(req, "id", string.Empty);
				var instance = CompInstance(id, false);
				if (instance == null) throw new CodedError(1, "id", id);
				return Data.Obj("instance", instance);
			};
			ops["competitions.GetLeaderboard"] = (user, req) =>
			{
				string id = Data.Opt<string>(req, "id", string.Empty);
				var board = Data.Opt<IDictionary<string, object>>(store, "competitions.leaderboards." + Esc(id), null);
				if (board == null) throw new CodedError(1, "id", id);
				return Data.Obj("leaderboard", board);
			};
			ops["competitions.GetNewTasks"] = (user, req) =>
			{
				MyClan(user);
				long level = Data.Opt<long>(req, "level", 1);
				var defs = TaskDefs().Where(t => Data.Opt<long>(t, "level", 1) <= level).ToList();
				var tasks = new List<object>();
				foreach (var difficulty in Data.Opt<List<string>>(req, "difficulties", null) ?? new List<string>())
				{
					var pool = defs.Where(t => string.Equals(Data.Opt<string>(t, "difficulty", ""), difficulty, StringComparison.OrdinalIgnoreCase)).ToList();
					if (pool.Count > 0) tasks.Add(pool[random.Next(pool.Count)]);
				}
				return Data.Obj("tasks", tasks);
			};
			ops["competitions.StartTask"] = (user, req) =>
			{
				var clan = MyClan(user);
				string compId;
				var record = Current(clan, out compId);
				var player = Player(record, user);
				if (player.ContainsKey("startedtask")) throw new ServerError("A task is already started");
				var task = Data.Opt<IDictionary<string, object>>(req, "task", null);
				string defId = Data.Opt<string>(task, "defid", null);
				if (defId == null) throw new CodedError(1, "id", defId);
				var buckets = (Data.Opt<IList<object>>(task, "bucketstate", null) ?? new List<object>())
					.Select(b => (object)Data.Obj("size", Data.Opt<long>(b, "size", 1))).ToList();
				var started = Data.Obj("id", NewId("t"), "defid", defId, "startedts", Now(), "bucketstate", buckets,
					"helpbucket", Data.Opt<long>(task, "helpbucket", -1));
				player["startedtask"] = started;
				return WithClan(Data.Obj("task", started), clan);
			};
			ops["competitions.CompleteTask"] = (user, req) =>
			{
				var clan = MyClan(user);
				string compId;
				var record = Current(clan, out compId);
				var task = FindTask(record, req, user);
				var player = Player(record, user);
				long points = Data.Opt<long>(req, "points", DefaultPoints(Data.Opt<string>(task, "defid", null)));
				player["points"] = Data.Opt<long>(player, "points", 0) + points;
				Data.GetOSD<IList<object>>(player, "completedtasks", new List<object>()).Add(task["id"]);
				player.Remove("startedtask");
				AddPoints(clan, compId, points);
				return WithClan(Data.Obj("points", points), clan);
			};
			ops["competitions.AbortTask"] = (user, req) =>
			{
				var clan = MyClan(user);
				string compId;
				var record = Current(clan, out compId);
				var task = FindTask(record, req, user);
				var player = Player(record, user);
				Data.GetOSD<IList<object>>(player, "abortedtasks", new List<object>()).Add(task["id"]);
				player.Remove("startedtask");
				return WithClan(Data.Obj(), clan);
			};
			ops["competitions.FillBucket"] = (user, req) =>
			{
				var clan = MyClan(user);
				string compId;
				var task = FindTask(Current(clan, out compId), req, user);
				int index = Data.Opt<int>(req, "bucketindex", -1);
				var buckets = Data.Opt<IList<object>>(task, "bucketstate", null);
				if (buckets == null || index < 0 || index >= buckets.Count) throw new CodedError(3, "index", (long)index);
				if (Data.Has(buckets[index], "filledby")) throw new CodedError(9);
				Data.Set(buckets[index], "filledby", user);
				return WithClan(Data.Obj(), clan);
			};
			ops["competitions.RequestTaskHelp"] = (user, req) =>
			{
				var clan = MyClan(user);
				string compId;
				var task = FindTask(Current(clan, out compId), req, user);
				int index = Data.Opt<int>(req, "bucketindex", -1);
				if (index < 0 || index >= Data.Opt<IList<object>>(task, "bucketstate", null).Count) throw new CodedError(3, "index", (long)index);
				task["helpbucket"] = (long)index;
				return WithClan(Data.Obj(), clan);
			};
			ops["competitions.FinalizeCompetition"] = Finalize;
		}

		private IEnumerable<IDictionary<string, object>> TaskDefs()
		{
			var tasks = Data.Opt<object>(Config, "tasks", null);
			var list = tasks as IList<object>;
			var all = list ?? (Data.As(tasks) ?? Data.Obj()).Values.ToList();
			return all.Select(Data.As).Where(t => t != null);
		}

		private long DefaultPoints(string defId)
		{
			var def = TaskDefs().FirstOrDefault(t => Data.Opt<string>(t, "taskid", null) == defId);
			string difficulty = (Data.Opt<string>(def, "difficulty", "easy") ?? "easy").ToLowerInvariant();
			var points = Data.Opt<IDictionary<string, object>>(Config, "taskpoints", null) ?? Data.Obj();
			var match = points.FirstOrDefault(p => string.Equals(p.Key, difficulty, StringComparison.OrdinalIgnoreCase));
			return match.Key == null ? 1 : Data.Opt<long>(match.Value, null, 1);
		}

		/// <summary>Ranks the clan in its instance once the competition ended and moves it between leagues
		/// (top three with enough points up, below the threshold down).</summary>
		private object Finalize(string user, IDictionary<string, object> req)
		{
			var clan = MyClan(user);
			string compId = Data.Opt<string>(req, "id", string.Empty);
			var comps = Comps(clan);
			var record = Data.Opt<IDictionary<string, object>>(comps, "competitions." + Esc(compId), null);
			var instance = CompInstance(compId, false);
			if (record == null || instance == null) throw new CodedError(1, "id", compId);
			if (record.ContainsKey("finalizationresult")) throw new CodedError(2, "id", compId);
			if (Now() < Data.Opt<long>(record, "endtime", 0)) throw new ServerError("Competition {0} has not ended", compId);
			string clanId = (string)clan["id"];
			var standings = (Data.Opt<IDictionary<string, object>>(instance, "clans", null) ?? Data.Obj())
				.OrderByDescending(c => Data.Opt<long>(c.Value, "points.p", 0))
				.ThenBy(c => Data.Opt<long>(c.Value, "points.t", 0)).Select(c => c.Key).ToList();
			int rank = Math.Max(0, standings.IndexOf(clanId));
			long points = Data.Opt<long>(instance, "clans." + clanId + ".points.p", 0);
			var leagues = (Data.Opt<IDictionary<string, object>>(Config, "leagues", null) ?? Data.Obj())
				.OrderBy(l => Data.Opt<long>(l.Value, "tier", 0)).Select(l => l.Key).ToList();
			string oldLeague = Data.Opt<string>(record, "league", DEFAULT_LEAGUE);
			int tier = leagues.IndexOf(oldLeague);
			int movement = points < Data.Opt<long>(req, "minpointthreshold", 0) ? -1 : rank <= 2 ? 1 : 0;
			int newTier = tier < 0 ? -1 : Math.Max(0, Math.Min(leagues.Count - 1, tier + movement));
			string newLeague = newTier < 0 ? oldLeague : leagues[newTier];
			movement = newTier < 0 ? 0 : newTier - tier;
			var result = Data.Obj("oldleague", oldLeague, "newleague", newLeague, "rank", (long)rank, "movement", (long)movement);
			record["finalizationresult"] = result;
			comps["league"] = newLeague;
			return WithClan(Data.Obj("result", result), clan);
		}
	}
}
