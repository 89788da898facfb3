// Stand-in for the maker's gs game-services SDK (gs.clan): clans as the client sees them and the clan
// manager. Every operation goes to the game's server (here the local stand-in, stubs/gs/Server) and the
// answer updates the cached Clan objects, currentClan and the OnConnect/OnDisconnect/OnChange events.
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using gs.persist;

namespace gs.clan
{
	/// <summary>Member ranks; a lower number is a higher role.</summary>
	public enum Rank
	{
		leader = 1,
		officer = 2,
		member = 3,
		NONE = 4
	}

	public enum JoinPermission
	{
		OPEN = 0,
		APPROVAL = 1,
		INVITE = 2
	}

	/// <summary>Clan regions as the server stores them: the game's searches ask America as 0.</summary>
	public enum Region
	{
		unknown = -1,
		America = 0,
		Europe = 1,
		Asia = 2,
		Oceania = 3,
		Africa = 4
	}

	public class ClanEventArgs : EventArgs
	{
		public Clan Clan { get; private set; }
		public ClanEventArgs(Clan clan) { Clan = clan; }
	}

	public class ClanManagerEventArgs : EventArgs
	{
		public Clan Clan { get; private set; }
		public ClanManagerEventArgs(Clan clan) { Clan = clan; }
	}

	public class Clan
	{
		private readonly ClanManager manager;

		public string id { get; private set; }
		public string displayName { get; private set; }
		public string description { get; private set; }
		public string language { get; private set; }
		public string displayImage { get; private set; }
		public string motto { get; private set; }
		public string country { get; private set; }
		public Region region { get; private set; }
		public JoinPermission joinPermission { get; private set; }
		public IDictionary<string, object> players { get; private set; }
		public IDictionary<string, object> pending { get; private set; }
		public IDictionary<string, object> invites { get; private set; }
		public IDictionary<string, object> bans { get; private set; }
		public IDictionary<string, object> data { get; private set; }
		public long updatedAt { get; private set; }

		public event EventHandler<ClanEventArgs> OnChange;

		internal Clan(ClanManager manager, IDictionary<string, object> doc)
		{
			this.manager = manager;
			Apply(doc);
		}

		/// <summary>Takes the values of a clan document from the server.</summary>
		internal void Apply(IDictionary<string, object> doc)
		{
			id = Data.Get<string>(doc, "id");
			displayName = Data.Opt<string>(doc, "name", string.Empty);
			description = Data.Opt<string>(doc, "description", string.Empty);
			language = Data.Opt<string>(doc, "language", string.Empty);
			displayImage = Data.Opt<string>(doc, "displayImage", string.Empty);
			motto = Data.Opt<string>(doc, "motto", string.Empty);
			country = Data.Opt<string>(doc, "country", string.Empty);
			region = Data.Opt(doc, "region", Region.unknown);
			joinPermission = Data.Opt(doc, "joinPermission", JoinPermission.OPEN);
			players = Map(doc, "players");
			pending = Map(doc, "pending");
			invites = Map(doc, "invites");
			bans = Map(doc, "bans");
			data = Map(doc, "data");
			updatedAt = Data.Opt<long>(doc, "updatedAt", 0);
			var handler = OnChange;
			if (handler != null) handler(this, new ClanEventArgs(this));
		}

		private static IDictionary<string, object> Map(IDictionary<string, object> doc, string key)
		{
			return Data.Clone(Data.Opt<IDictionary<string, object>>(doc, key, null)) ?? new Dictionary<string, object>();
		}

		private void Op(string op, Action<IDictionary<string, object>> ok, Action<APIError> fail, params object[] args)
		{
			var request = Data.Obj(args);
			request["clanId"] = id;
			manager.Run("clan." + op, request, ok, fail);
		}

		/// <summary>Joins (open clans) or asks to join (approval clans); the answer has "status".</summary>
		public void join(IDictionary<string, object> joinData, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("join", ok, fail, "data", joinData); }
		public void leave(Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("leave", ok, fail); }
		public void acceptPlayer(string playerId, IDictionary<string, object> acceptData, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("accept", ok, fail, "playerId", playerId, "data", acceptData); }
		public void declinePlayer(string playerId, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("decline", ok, fail, "playerId", playerId); }
		public void promotePlayer(string playerId, Rank rank, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("promote", ok, fail, "playerId", playerId, "rank", (long)rank); }
		public void demotePlayer(string playerId, Rank rank, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("demote", ok, fail, "playerId", playerId, "rank", (long)rank); }
		public void kickPlayer(string playerId, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("kick", ok, fail, "playerId", playerId); }
		public void invitePlayer(string playerId, IDictionary<string, object> inviteData, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("invite", ok, fail, "playerId", playerId, "data", inviteData); }
		public void uninvitePlayer(string playerId, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("uninvite", ok, fail, "playerId", playerId); }
		public void updatePlayer(string playerId, IDictionary<string, object> playerData, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("updatePlayer", ok, fail, "playerId", playerId, "data", playerData); }
		public void ban(string playerId, long duration, IDictionary<string, object> banData, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("ban", ok, fail, "playerId", playerId, "duration", duration, "data", banData); }
		public void unbanPlayer(string playerId, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("unban", ok, fail, "playerId", playerId); }

		public void renameClan(string value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("name", value), ok, fail); }
		public void changeImage(string value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("displayImage", value), ok, fail); }
		public void changeDescription(string value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("description", value), ok, fail); }
		public void changeLanguage(string value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("language", value), ok, fail); }
		public void changeMotto(string value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("motto", value), ok, fail); }
		public void changeCountry(string value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("country", value), ok, fail); }
		public void changeRegion(Region value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("region", (long)value), ok, fail); }
		public void changeJoinPermission(JoinPermission value, Action<IDictionary<string, object>> ok, Action<APIError> fail) { change(Data.Obj("joinPermission", (long)value), ok, fail); }

		/// <summary>Changes several settings at once (name, description, language, displayImage, motto,
		/// country, region, joinPermission).</summary>
		public void change(IDictionary<string, object> changes, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("change", ok, fail, "changes", changes); }

		/// <summary>Merges values into the clan's free-form data.</summary>
		public void updateData(IDictionary<string, object> values, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Op("updateData", ok, fail, "data", values); }
	}

	public abstract class ClanManager
	{
		private readonly Dictionary<string, Clan> clans = new Dictionary<string, Clan>();

		protected Client Api { get; private set; }

		/// <summary>The acting user's clan, or null.</summary>
		public Clan currentClan { get; private set; }

		public event EventHandler<ClanManagerEventArgs> OnConnect;
		public event EventHandler<ClanManagerEventArgs> OnDisconnect;

		internal void Attach(Client api)
		{
			Api = api;
		}

		/// <summary>Sends one clan op to the game's server; ok gets the result map, fail the error.</summary>
		protected abstract void Send(string op, IDictionary<string, object> request, Action<IDictionary<string, object>> ok, Action<APIError> fail);

		internal void Run(string op, IDictionary<string, object> request, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			Send(op, request, result =>
			{
				var doc = Data.Opt<IDictionary<string, object>>(result, "clan", null);
				if (doc != null) createLocal(doc);
				Sync();
				if (ok != null) ok(result);
			}, error =>
			{
				if (fail != null) fail(error);
			});
		}

		/// <summary>The Clan for a clan document, updating the cached one with the same id.</summary>
		public Clan createLocal(IDictionary<string, object> doc)
		{
			string clanId = Data.Get<string>(doc, "id");
			Clan clan;
			if (clans.TryGetValue(clanId, out clan))
			{
				if (Data.Opt<long>(doc, "updatedAt", 0) >= clan.updatedAt) clan.Apply(doc);
			}
			else
			{
				clan = new Clan(this, doc);
				clans[clanId] = clan;
			}
			return clan;
		}

		public void create(string name, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			create(name, null, ok, fail);
		}

		public void create(string name, IDictionary<string, object> clanData, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			Run("clan.create", Data.Obj("name", name, "data", clanData), ok, fail);
		}

		/// <summary>Finds clans: filters are the server's WHERE conditions over the clan document d;
		/// the answer's "clans" holds Clan objects.</summary>
		public void search(IList<object> filters, IList<object> ordering, int limit, int offset, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			Send("clan.search", Data.Obj("filters", filters, "ordering", ordering, "limit", limit, "offset", offset), result =>
			{
				var docs = Data.Opt<IList<object>>(result, "clans", null) ?? new List<object>();
				var found = docs.Select(d => (object)createLocal(Data.As(d))).ToList();
				var answer = new Dictionary<string, object>(result);
				answer["clans"] = found;
				if (ok != null) ok(answer);
			}, fail);
		}

		/// <summary>Asks the server which clan the acting user is in and raises OnConnect/OnDisconnect when
		/// that changed.</summary>
		public void Sync()
		{
			if (Api == null) return;
			Send("clan.mine", null, result =>
			{
				var doc = Data.Opt<IDictionary<string, object>>(result, "clan", null);
				var clan = doc == null ? null : createLocal(doc);
				var old = currentClan;
				if (old == clan) return;
				currentClan = clan;
				if (old != null && OnDisconnect != null) OnDisconnect(this, new ClanManagerEventArgs(old));
				if (clan != null && OnConnect != null) OnConnect(this, new ClanManagerEventArgs(clan));
			}, error => LoggerFactory.GetLogger("gs.clan.ClanManager").Warn("Clan sync failed: {0}", error.Message));
		}
	}

	/// <summary>The clan manager that runs its ops through the API's async-op channel.</summary>
	public class AsyncOpClanManager : ClanManager, Persistable
	{
		protected override void Send(string op, IDictionary<string, object> request, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			Api.AsyncOp(op, request, response =>
			{
				string message = Data.Opt<string>(response, "_error.message", null);
				if (message != null) fail(new APIError(message));
				else ok(Data.Opt<IDictionary<string, object>>(response, "r", null) ?? new Dictionary<string, object>());
			});
		}

		public object persist(string reason)
		{
			return Data.Obj("reason", reason, "user", Api.UserId,
				"currentClan", currentClan == null ? null : currentClan.id);
		}
	}
}
