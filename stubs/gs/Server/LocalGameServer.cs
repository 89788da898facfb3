// Stands in for the game's server (the maker's gs game server), on this machine: it keeps the users,
// clans, inbox messages, friends and competitions of this machine's users in one JSON file under
// persistentDataPath (gs-server.json) and answers the SDK's named ops the way the game's client expects:
// {"r": result} on success, {"_error": {"message"}} on failure, {"r": {"error": code, ...}} for the
// competition errors. No network: the SDK calls it directly.
using System;
using System.Collections.Generic;
using System.IO;
using gs.data;
using gs.log;

namespace gs.server
{
	/// <summary>A failed op: becomes {"_error": {"message"}}.</summary>
	public class ServerError : Exception
	{
		public ServerError(string format, params object[] args) : base(args.Length == 0 ? format : string.Format(format, args)) { }
	}

	/// <summary>A failed competition op: becomes {"r": {"error": code, ...fields}}.</summary>
	public class CodedError : Exception
	{
		public IDictionary<string, object> Fields { get; private set; }

		public CodedError(int code, params object[] fields) : base("competition error " + code)
		{
			Fields = gs.data.Data.Obj(fields);
			Fields["error"] = (long)code;
		}
	}

	public partial class LocalGameServer
	{
		private static readonly Logger logger = LoggerFactory.GetLogger("gs.server.LocalGameServer");
		private static LocalGameServer instance;

		private readonly Dictionary<string, Func<string, IDictionary<string, object>, object>> ops =
			new Dictionary<string, Func<string, IDictionary<string, object>, object>>();
		private IDictionary<string, object> store;
		private string storeFile;

		/// <summary>The game's config, as the server has it (the same config0).</summary>
		public IDictionary<string, object> Config { get; set; }

		/// <summary>The clock the server uses (ms since the epoch); tests may move it.</summary>
		public Func<long> Now = () => gs.util.DateTimeExtensions.EpochMilliseconds(DateTime.UtcNow);

		public static LocalGameServer Instance
		{
			get
			{
				string file = Path.Combine(GSPaths.DataDir, "gs-server.json");
				if (instance == null || instance.storeFile != file) instance = new LocalGameServer(file);
				return instance;
			}
		}

		private LocalGameServer(string file)
		{
			storeFile = file;
			store = File.Exists(file) ? JSON.Parse<Dictionary<string, object>>(File.ReadAllText(file)) : null;
			if (store == null) store = new Dictionary<string, object>();
			ops["Ping"] = (user, req) => Data.Obj("msg", Data.Opt<string>(req, "msg", null));
			ops["GetWorldState"] = GetWorldState;
			RegisterIdentityOps();
			RegisterInboxOps();
			RegisterClanOps();
			RegisterCompetitionOps();
		}

		/// <summary>Runs an op for a user and returns the response envelope.</summary>
		public object Handle(string userId, string opId, IDictionary<string, object> request)
		{
			Func<string, IDictionary<string, object>, object> op;
			if (!ops.TryGetValue(opId ?? string.Empty, out op))
			{
				return Data.Obj("_error", Data.Obj("message", "Unknown op " + opId));
			}
			var backup = Data.Clone(store);
			try
			{
				User(userId);
				object result = op(userId, Data.Clone(request) ?? new Dictionary<string, object>());
				Save();
				return Data.Obj("r", Data.Clone(result));
			}
			catch (CodedError e)
			{
				store = backup;
				return Data.Obj("r", e.Fields);
			}
			catch (ServerError e)
			{
				store = backup;
				logger.Debug("{0} by {1} failed: {2}", opId, userId, e.Message);
				return Data.Obj("_error", Data.Obj("message", e.Message));
			}
		}

		private void Save()
		{
			string fresh = storeFile + ".new";
			File.WriteAllText(fresh, JSON.Stringify(store));
			if (File.Exists(storeFile)) File.Delete(storeFile);
			File.Move(fresh, storeFile);
		}

		/// <summary>Takes what the server keeps of a user's saved state: the world (for visits), level and city.</summary>
		public void Publish(string userId, IDictionary<string, object> state)
		{
			var user = User(userId);
			user["world"] = Data.Clone(Data.Opt<object>(state, "world", null));
			user["level"] = Data.Opt<long>(state, "account.level", Data.Opt<long>(user, "level", 1));
			user["cityName"] = Data.Opt<string>(state, "world.name", Data.Opt<string>(user, "cityName", null));
			Save();
		}

		/// <summary>The server's record of a user, created on first sight.</summary>
		private IDictionary<string, object> User(string userId)
		{
			if (string.IsNullOrEmpty(userId)) throw new ServerError("No user");
			var users = Data.GetOSD<IDictionary<string, object>>(store, "users", new Dictionary<string, object>());
			var user = Data.Opt<IDictionary<string, object>>(users, userId, null);
			if (user == null)
			{
				user = Data.Obj("id", userId, "displayName", userId, "displayImage", "", "friends", Data.Obj(), "level", 1L);
				users[userId] = user;
			}
			return user;
		}

		private IDictionary<string, object> ExistingUser(string userId)
		{
			var user = Data.Opt<IDictionary<string, object>>(store, "users." + userId, null);
			if (user == null) throw new ServerError("Unknown user {0}", userId);
			return user;
		}

		private string NewId(string prefix)
		{
			long next = Data.Opt<long>(store, "nextId", 1);
			store["nextId"] = next + 1;
			return prefix + next;
		}

		private object GetWorldState(string userId, IDictionary<string, object> req)
		{
			string id = Data.Opt<string>(req, "userId", Data.Opt<string>(req, "id", null));
			var world = Data.Opt<IDictionary<string, object>>(ExistingUser(id ?? string.Empty), "world", null);
			if (world == null) throw new ServerError("User {0} has no saved world", id);
			return Data.Obj("state", world);
		}
	}
}
