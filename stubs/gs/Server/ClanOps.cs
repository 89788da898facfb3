// Stands in for the game's server (the maker's gs game server): clans of this machine's users: create,
// search, join/request, leave, accept, decline, promote, demote, kick, invite, ban, change settings and
// data. Clan documents: {id, name, description, language, region, joinPermission, displayImage, motto,
// country, players{pid:{rank}}, pending{pid:{joinMessage}}, invites, bans, data, updatedAt(ms)}. A new clan
// is in the region of this machine's players (America).
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace gs.server
{
	public partial class LocalGameServer
	{
		private const long LEADER = 1, OFFICER = 2, MEMBER = 3;
		private static readonly string[] ChangeableKeys = { "name", "description", "language", "displayImage", "motto", "country", "region", "joinPermission" };

		private IDictionary<string, object> Clans
		{
			get { return Data.GetOSD<IDictionary<string, object>>(store, "clans", new Dictionary<string, object>()); }
		}

		private IDictionary<string, object> ClanOf(string userId)
		{
			return Clans.Values.Select(Data.As).FirstOrDefault(c => Data.Has(c, "players." + userId));
		}

		private IDictionary<string, object> ClanById(IDictionary<string, object> req)
		{
			string id = Data.Opt<string>(req, "clanId", string.Empty);
			var clan = Data.Opt<IDictionary<string, object>>(Clans, id, null);
			if (clan == null) throw new ServerError("No clan {0}", id);
			return clan;
		}

		private static long RankOf(IDictionary<string, object> clan, string userId)
		{
			return Data.Opt<long>(clan, "players." + userId + ".rank", 0);
		}

		/// <summary>The acting user's rank in the clan; fails unless it is at least the rank needed.</summary>
		private static long Require(IDictionary<string, object> clan, string userId, long needed)
		{
			long rank = RankOf(clan, userId);
			if (rank == 0) throw new ServerError("Not a member of this clan");
			if (rank > needed) throw new ServerError("Rank too low for this");
			return rank;
		}

		private IDictionary<string, object> Touch(IDictionary<string, object> clan)
		{
			clan["updatedAt"] = System.Math.Max(Now(), Data.Opt<long>(clan, "updatedAt", 0) + 1);
			return Data.Obj("clan", clan);
		}

		private void AddMember(IDictionary<string, object> clan, string userId, long rank)
		{
			Data.Del(clan, "pending." + userId);
			Data.Del(clan, "invites." + userId);
			Data.Set(clan, "players." + userId, Data.Obj("rank", rank));
		}

		private void RegisterClanOps()
		{
			ops["clan.mine"] = (user, req) => Data.Obj("clan", ClanOf(user));
			ops["clan.create"] = CreateClan;
			ops["clan.search"] = SearchClans;
			ops["clan.join"] = JoinClan;
			ops["clan.leave"] = LeaveClan;
			ops["clan.accept"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, OFFICER);
				string pid = Data.Opt<string>(req, "playerId", string.Empty);
				if (!Data.Has(clan, "pending." + pid)) throw new ServerError("{0} has not asked to join", pid);
				if (ClanOf(pid) != null)
				{
					Data.Del(clan, "pending." + pid);
					throw new ServerError("{0} is already in a clan", pid);
				}
				AddMember(clan, pid, MEMBER);
				Deliver(new[] { pid }, user, "clanAccepted", Data.Opt<string>(clan, "name", ""), Data.Obj("clanId", clan["id"]));
				return Touch(clan);
			};
			ops["clan.decline"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, OFFICER);
				if (!Data.Del(clan, "pending." + Data.Opt<string>(req, "playerId", string.Empty))) throw new ServerError("No such request");
				return Touch(clan);
			};
			ops["clan.promote"] = (user, req) => SetRank(user, req, true);
			ops["clan.demote"] = (user, req) => SetRank(user, req, false);
			ops["clan.kick"] = (user, req) =>
			{
				var clan = ClanById(req);
				string pid = Data.Opt<string>(req, "playerId", string.Empty);
				long mine = Require(clan, user, OFFICER);
				long theirs = RankOf(clan, pid);
				if (theirs == 0) throw new ServerError("{0} is not a member", pid);
				if (theirs <= mine) throw new ServerError("Can't kick a member of equal or higher rank");
				Data.Del(clan, "players." + pid);
				return Touch(clan);
			};
			ops["clan.invite"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, OFFICER);
				string pid = Data.Opt<string>(req, "playerId", string.Empty);
				ExistingUser(pid);
				Data.Set(clan, "invites." + pid, Data.Opt<object>(req, "data", null) ?? Data.Obj());
				return Touch(clan);
			};
			ops["clan.uninvite"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, OFFICER);
				Data.Del(clan, "invites." + Data.Opt<string>(req, "playerId", string.Empty));
				return Touch(clan);
			};
			ops["clan.updatePlayer"] = (user, req) =>
			{
				var clan = ClanById(req);
				string pid = Data.Opt<string>(req, "playerId", string.Empty);
				if (pid != user) Require(clan, user, OFFICER);
				var entry = Data.Opt<IDictionary<string, object>>(clan, "players." + pid, null);
				if (entry == null) throw new ServerError("{0} is not a member", pid);
				foreach (var pair in Data.Opt<IDictionary<string, object>>(req, "data", null) ?? Data.Obj())
				{
					if (pair.Key != "rank") entry[pair.Key] = pair.Value;
				}
				return Touch(clan);
			};
			ops["clan.ban"] = (user, req) =>
			{
				var clan = ClanById(req);
				long mine = Require(clan, user, OFFICER);
				string pid = Data.Opt<string>(req, "playerId", string.Empty);
				long theirs = RankOf(clan, pid);
				if (theirs != 0 && theirs <= mine) throw new ServerError("Can't ban a member of equal or higher rank");
				Data.Del(clan, "players." + pid);
				Data.Del(clan, "pending." + pid);
				long duration = Data.Opt<long>(req, "duration", 0);
				Data.Set(clan, "bans." + pid, Data.Obj("until", duration > 0 ? Now() + duration : -1L, "data", Data.Opt<object>(req, "data", null)));
				return Touch(clan);
			};
			ops["clan.unban"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, OFFICER);
				Data.Del(clan, "bans." + Data.Opt<string>(req, "playerId", string.Empty));
				return Touch(clan);
			};
			ops["clan.change"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, OFFICER);
				foreach (var pair in Data.Opt<IDictionary<string, object>>(req, "changes", null) ?? Data.Obj())
				{
					if (!ChangeableKeys.Contains(pair.Key)) throw new ServerError("Clan setting {0} can't be changed", pair.Key);
					if (pair.Key == "name") CheckName(pair.Value as string, Data.Opt<string>(clan, "id", null));
					clan[pair.Key] = pair.Value;
				}
				return Touch(clan);
			};
			ops["clan.updateData"] = (user, req) =>
			{
				var clan = ClanById(req);
				Require(clan, user, MEMBER);
				var data = Data.GetOSD<IDictionary<string, object>>(clan, "data", new Dictionary<string, object>());
				foreach (var pair in Data.Opt<IDictionary<string, object>>(req, "data", null) ?? Data.Obj()) data[pair.Key] = pair.Value;
				return Touch(clan);
			};
			ops["GetClansForUsers"] = (user, req) =>
			{
				var result = Data.Obj();
				foreach (var id in Data.Opt<List<string>>(req, "ids", null) ?? new List<string>()) result[id] = ClanOf(id);
				return result;
			};
		}

		private void CheckName(string name, string ownId)
		{
			if (string.IsNullOrEmpty(name) || name.Trim().Length == 0) throw new ServerError("A clan needs a name");
			if (Clans.Values.Any(c => Data.Opt<string>(c, "id", null) != ownId
				&& string.Equals(Data.Opt<string>(c, "name", null), name.Trim(), System.StringComparison.OrdinalIgnoreCase)))
			{
				throw new ServerError("The clan name {0} is taken", name);
			}
		}

		private object CreateClan(string user, IDictionary<string, object> req)
		{
			if (ClanOf(user) != null) throw new ServerError("Already in a clan");
			string name = Data.Opt<string>(req, "name", null);
			CheckName(name, null);
			var extra = Data.Opt<IDictionary<string, object>>(req, "data", null) ?? Data.Obj();
			string id = NewId("k");
			var clan = Data.Obj("id", id, "name", name.Trim(), "description", "", "language", "en", "region", (long)gs.clan.Region.America,
				"joinPermission", 0L, "displayImage", "", "motto", "", "country", "",
				"players", Data.Obj(), "pending", Data.Obj(), "invites", Data.Obj(), "bans", Data.Obj(), "data", Data.Obj());
			foreach (var pair in extra)
			{
				if (ChangeableKeys.Contains(pair.Key)) clan[pair.Key] = pair.Value;
				else if (pair.Key != "id" && pair.Key != "players") Data.Set(clan, "data." + pair.Key, pair.Value);
			}
			clan["name"] = name.Trim();
			AddMember(clan, user, LEADER);
			Clans[id] = clan;
			return Touch(clan);
		}

		private object SearchClans(string user, IDictionary<string, object> req)
		{
			var filters = (Data.Opt<List<string>>(req, "filters", null) ?? new List<string>()).Select(f => new N1qlFilter(f)).ToList();
			IEnumerable<IDictionary<string, object>> found = Clans.Values.Select(Data.As)
				.Where(c => filters.All(f => f.Matches(c, "clan:" + c["id"])))
				.OrderBy(c => Data.Opt<string>(c, "id", ""));
			foreach (var term in (Data.Opt<List<string>>(req, "ordering", null) ?? new List<string>()).AsEnumerable().Reverse())
			{
				string expr = term.Trim();
				bool desc = expr.EndsWith(" desc", System.StringComparison.OrdinalIgnoreCase);
				if (desc || expr.EndsWith(" asc", System.StringComparison.OrdinalIgnoreCase)) expr = expr.Substring(0, expr.LastIndexOf(' '));
				var key = new N1qlFilter(expr);
				var sorted = found.ToList();
				var comparer = Comparer<object>.Create(N1qlFilter.Order);
				found = desc ? sorted.OrderByDescending(c => key.Evaluate(c, "clan:" + c["id"]), comparer)
					: sorted.OrderBy(c => key.Evaluate(c, "clan:" + c["id"]), comparer);
			}
			int offset = System.Math.Max(0, Data.Opt<int>(req, "offset", 0));
			int limit = Data.Opt<int>(req, "limit", 0);
			var page = found.Skip(offset).Take(limit > 0 ? limit : int.MaxValue).Cast<object>().ToList();
			return Data.Obj("clans", page);
		}

		private object JoinClan(string user, IDictionary<string, object> req)
		{
			var clan = ClanById(req);
			if (ClanOf(user) != null) throw new ServerError("Already in a clan");
			long until = Data.Opt<long>(clan, "bans." + user + ".until", 0);
			if (until == -1 || until > Now()) throw new ServerError("Banned from this clan");
			var joinData = Data.Opt<IDictionary<string, object>>(req, "data", null) ?? Data.Obj();
			long permission = Data.Opt<long>(clan, "joinPermission", 0);
			string status;
			if (permission == 0 || Data.Has(clan, "invites." + user))
			{
				AddMember(clan, user, MEMBER);
				status = "joined";
			}
			else if (permission == 1)
			{
				Data.Set(clan, "pending." + user, Data.Obj("joinMessage", Data.Opt<string>(joinData, "joinMessage", "")));
				status = "requested";
			}
			else throw new ServerError("This clan is invite only");
			var result = Touch(clan);
			result["status"] = status;
			return result;
		}

		private object LeaveClan(string user, IDictionary<string, object> req)
		{
			var clan = ClanById(req);
			long rank = Require(clan, user, MEMBER);
			Data.Del(clan, "players." + user);
			var players = Data.Opt<IDictionary<string, object>>(clan, "players", null);
			if (players.Count == 0)
			{
				Clans.Remove(Data.Get<string>(clan, "id"));
				return Data.Obj("clan", null);
			}
			if (rank == LEADER && !players.Values.Any(p => Data.Opt<long>(p, "rank", MEMBER) == LEADER))
			{
				string heir = players.OrderBy(p => Data.Opt<long>(p.Value, "rank", MEMBER)).First().Key;
				Data.Set(clan, "players." + heir + ".rank", LEADER);
			}
			return Touch(clan);
		}

		private object SetRank(string user, IDictionary<string, object> req, bool promote)
		{
			var clan = ClanById(req);
			string pid = Data.Opt<string>(req, "playerId", string.Empty);
			long wanted = Data.Opt<long>(req, "rank", MEMBER);
			long mine = Require(clan, user, OFFICER);
			long theirs = pid == user ? mine : RankOf(clan, pid);
			if (theirs == 0) throw new ServerError("{0} is not a member", pid);
			if (wanted < LEADER || wanted > MEMBER) throw new ServerError("No such rank {0}", wanted);
			if (promote ? wanted >= theirs : wanted <= theirs) throw new ServerError(promote ? "Not a promotion" : "Not a demotion");
			if (pid != user && (theirs <= mine && mine != LEADER || wanted < mine)) throw new ServerError("Rank too low for this");
			if (pid == user && mine == LEADER && !Data.Opt<IDictionary<string, object>>(clan, "players", null)
				.Any(p => p.Key != user && Data.Opt<long>(p.Value, "rank", MEMBER) == LEADER))
			{
				throw new ServerError("The only leader can't step down");
			}
			Data.Set(clan, "players." + pid + ".rank", wanted);
			return Touch(clan);
		}
	}
}
