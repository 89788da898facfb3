// Stand-in for the maker's gs game-services SDK (gs.GS, gs.Client, gs.APIError and small helpers):
// GS.Init builds the API from the descriptor (config0, state0, the class-name map), runs offline on
// this machine, and hands what needs the game's server to the local stand-in under stubs/gs/Server. Online, its
// connection checker reports the server lost while the engine stand-in's web (TALRORA_WEB_ROOT) is gone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using gs.analytics;
using gs.api;
using gs.clan;
using gs.connection.checker;
using gs.crm;
using gs.data;
using gs.debug;
using gs.identity;
using gs.inbox;
using gs.log;
using gs.quest;
using gs.server;
using gs.state;

namespace gs
{
	public class APIError : Exception
	{
		public APIError() { }
		public APIError(string message) : base(message) { }
		public APIError(string format, params object[] args) : base(args == null || args.Length == 0 ? format : string.Format(format, args)) { }
	}

	/// <summary>Where the SDK keeps its files (Unity's persistentDataPath).</summary>
	public static class GSPaths
	{
		private static string overrideDir;

		public static string DataDir
		{
			get
			{
				string dir = overrideDir ?? UnityEngine.Application.persistentDataPath;
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "gs");
				Directory.CreateDirectory(dir);
				return dir;
			}
			set { overrideDir = value; }
		}
	}

	public static class GS
	{
		private static readonly Logger logger = LoggerFactory.GetLogger("gs.GS");
		private static readonly Dictionary<string, Client> apis = new Dictionary<string, Client>();

		/// <summary>Builds the API from the descriptor and calls back; on failure GetAPI() stays null.</summary>
		public static void Init(IDictionary<string, object> descriptor, Action callback)
		{
			Init(null, descriptor, callback);
		}

		public static void Init(string name, IDictionary<string, object> descriptor, Action callback)
		{
			string key = name ?? string.Empty;
			try
			{
				var api = new ConcreteAPI(descriptor);
				apis[key] = api;
			}
			catch (Exception e)
			{
				logger.Error("GS init failed: {0}", e);
				apis.Remove(key);
			}
			if (callback != null) callback();
		}

		public static Client GetAPI()
		{
			return GetAPI((string)null);
		}

		public static Client GetAPI(string name)
		{
			Client api;
			return apis.TryGetValue(name ?? string.Empty, out api) ? api : null;
		}

		public static Client Api
		{
			get
			{
				var api = GetAPI();
				if (api == null) throw new APIError("GS API is not initialized");
				return api;
			}
		}

		/// <summary>Commits and drops the API.</summary>
		public static void Reset()
		{
			foreach (var api in apis.Values.ToList()) api.Dispose();
			apis.Clear();
		}
	}

	public class StateChangeEventArgs : EventArgs
	{
		public IList<string> Paths { get; private set; }
		/// <summary>True for a new version of the state from the server (the acting user switched), false for a commit of the device's own changes.</summary>
		public bool FromServer { get; private set; }
		public StateChangeEventArgs(IList<string> paths, bool fromServer) { Paths = paths; FromServer = fromServer; }
	}

	public class StateExceptionEventArgs : EventArgs
	{
		public Exception Exception { get; private set; }
		public StateExceptionEventArgs(Exception e) { Exception = e; }
	}

	/// <summary>The API the game talks to (GS.Api).</summary>
	public abstract class Client
	{
		public abstract IDictionary<string, object> Config { get; }
		public abstract IDictionary<string, object> State { get; }
		public abstract string ClientId { get; }
		public abstract string SocialId { get; set; }
		/// <summary>The acting user: the social id when connected, else the client id.</summary>
		public string UserId { get { return string.IsNullOrEmpty(SocialId) ? ClientId : SocialId; } }

		public event EventHandler OnStateChange;
		public event EventHandler OnStateException;

		public abstract void Update();
		public abstract void AsyncOp(string opId, IDictionary<string, object> request, Action<object> callback);
		public abstract void Debug(DebugFlags flag, object value);
		public abstract void Dispose();

		public abstract IdentityManager IdentityManager { get; }
		public abstract ClanManager ClanManager { get; }
		public abstract DefaultQuestManager QuestManager { get; }
		public abstract Analytics Analytics { get; }
		public abstract CRM CRM { get; }
		public abstract Inbox inbox { get; }

		protected void RaiseStateChange(IList<string> paths, bool fromServer)
		{
			var handler = OnStateChange;
			if (handler != null) handler(this, new StateChangeEventArgs(paths, fromServer));
		}

		protected void RaiseStateException(Exception e)
		{
			var handler = OnStateException;
			if (handler != null) handler(this, new StateExceptionEventArgs(e));
		}
	}
}

namespace gs.api
{
	public class ConcreteAPI : Client
	{
		private static readonly Logger logger = LoggerFactory.GetLogger("gs.ConcreteAPI");

		private readonly IDictionary<string, object> descriptor;
		private readonly IDictionary<string, object> config;
		private readonly StateManager stateManager;
		private readonly ClanManager clanManager;
		private readonly Analytics analytics;
		private readonly DefaultQuestManager questManager;
		private readonly IdentityManager identityManager;
		private readonly CRM crm;
		private readonly Inbox inboxApi;
		private readonly LocalGameServer server;
		private IDictionary<string, object> committed;
		private string clientId;
		private string socialId;
		private ConnectionChecker checker;

		public event EventHandler OnConnectionStatusChange;

		public ConcreteAPI(IDictionary<string, object> descriptor)
		{
			this.descriptor = descriptor ?? new Dictionary<string, object>();
			string url = Data.Opt<string>(this.descriptor, "http.url", null);
			if (!string.IsNullOrEmpty(url))
			{
				logger.Warn("No network: requests for {0} are served by the local game-server stand-in", url);
				checker = new UnityEngine.GameObject("gs.ConnectionChecker").AddComponent<ConnectionChecker>();
				checker.Changed = available => { if (OnConnectionStatusChange != null) OnConnectionStatusChange(this, new ConnectionStatusEventArgs(available)); };
			}
			server = LocalGameServer.Instance;
			LoadIds();

			config = Data.Opt<IDictionary<string, object>>(this.descriptor, "config0", null) ?? new Dictionary<string, object>();
			server.Config = config;
			var di = Data.Opt<IDictionary<string, object>>(this.descriptor, "di", null) ?? new Dictionary<string, object>();
			var assemblies = Data.Opt<string[]>(this.descriptor, "assemblyPaths", null) ?? new string[0];

			stateManager = Create<StateManager>(di, assemblies) ?? new DeviceStateManager();
			stateManager.Init(this, Data.Opt<IDictionary<string, object>>(this.descriptor, "state0", null));
			committed = Data.Clone(stateManager.State);

			analytics = Create<Analytics>(di, assemblies) ?? new Analytics();
			clanManager = Create<ClanManager>(di, assemblies) ?? new AsyncOpClanManager();
			clanManager.Attach(this);
			identityManager = new IdentityManager(this);
			inboxApi = new Inbox(this);
			crm = new CRM(this);
			questManager = new DefaultQuestManager(this);
			server.Publish(UserId, stateManager.State);
			clanManager.Sync();
		}

		/// <summary>Creates the class the map names for the base type T (by full name), by reflection.</summary>
		private static T Create<T>(IDictionary<string, object> di, string[] assemblyNames) where T : class
		{
			object named;
			string className = di.TryGetValue(typeof(T).FullName, out named) ? named as string : null;
			if (string.IsNullOrEmpty(className)) return null;
			Type type = FindType(className, assemblyNames);
			if (type == null) throw new APIError("Class {0} named for {1} can't be found", className, typeof(T).FullName);
			if (!typeof(T).IsAssignableFrom(type)) throw new APIError("{0} is not a {1}", className, typeof(T).FullName);
			return (T)Activator.CreateInstance(type);
		}

		private static Type FindType(string className, string[] assemblyNames)
		{
			var type = Type.GetType(className);
			if (type != null) return type;
			var assemblies = new List<Assembly>();
			foreach (var name in assemblyNames)
			{
				try { assemblies.Add(Assembly.Load(new AssemblyName(name))); }
				catch (Exception) { logger.Warn("Assembly {0} can't be loaded", name); }
			}
			assemblies.Add(typeof(GS).Assembly);
			assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
			foreach (var assembly in assemblies)
			{
				type = assembly.GetType(className);
				if (type != null) return type;
			}
			return null;
		}

		#region Ids
		private string IdsFile { get { return Path.Combine(GSPaths.DataDir, "gs.client.json"); } }

		private void LoadIds()
		{
			var saved = File.Exists(IdsFile) ? JSON.Parse(File.ReadAllText(IdsFile)) : null;
			clientId = Data.Opt<string>(saved, "clientId", null);
			socialId = Data.Opt<string>(saved, "socialId", null);
			if (string.IsNullOrEmpty(clientId))
			{
				clientId = "c" + Guid.NewGuid().ToString("N").Substring(0, 16);
				SaveIds();
			}
		}

		private void SaveIds()
		{
			File.WriteAllText(IdsFile, JSON.Stringify(Data.Obj("clientId", clientId, "socialId", socialId)));
		}
		#endregion

		public override IDictionary<string, object> Config { get { return config; } }
		public override IDictionary<string, object> State { get { return stateManager.State; } }
		public override string ClientId { get { return clientId; } }

		/// <summary>Connecting a social id makes it the acting user, whose state is the server's; the change is reported through OnStateChange.</summary>
		public override string SocialId
		{
			get { return socialId; }
			set
			{
				if (socialId == value) return;
				Update();
				socialId = string.IsNullOrEmpty(value) ? null : value;
				SaveIds();
				server.Publish(UserId, State);
				clanManager.Sync();
				RaiseStateChange(new List<string>(), true);
			}
		}

		public IDictionary<string, object> Descriptor { get { return descriptor; } }

		/// <summary>Commits the state changes made since the last update: saves them through the state manager,
		/// hands the world to the game-server stand-in and raises OnStateChange with the changed paths.</summary>
		public override void Update()
		{
			var paths = new List<string>();
			Diff(committed, State, null, paths);
			clanManager.Sync();
			if (paths.Count == 0) return;
			try
			{
				stateManager.Commit();
			}
			catch (Exception e)
			{
				logger.Error("State commit failed: {0}", e.Message);
				RaiseStateException(e);
				return;
			}
			committed = Data.Clone(State);
			server.Publish(UserId, State);
			RaiseStateChange(paths, false);
		}

		private static void Diff(object before, object after, string path, List<string> paths)
		{
			var a = before as IDictionary<string, object>;
			var b = after as IDictionary<string, object>;
			if (a != null && b != null)
			{
				foreach (var pair in b)
				{
					string sub = path == null ? pair.Key : path + "." + pair.Key;
					object old;
					if (!a.TryGetValue(pair.Key, out old)) paths.Add(sub);
					else Diff(old, pair.Value, sub, paths);
				}
				foreach (var key in a.Keys)
				{
					if (!b.ContainsKey(key)) paths.Add(path == null ? key : path + "." + key);
				}
				return;
			}
			if (!SameValue(before, after)) paths.Add(path ?? string.Empty);
		}

		private static bool SameValue(object a, object b)
		{
			if (a == null || b == null) return a == null && b == null;
			if (Data.IsNumber(a) && Data.IsNumber(b)) return Convert.ToDouble(a) == Convert.ToDouble(b);
			var la = a as System.Collections.IList;
			var lb = b as System.Collections.IList;
			if (la != null && lb != null)
			{
				if (la.Count != lb.Count) return false;
				for (int i = 0; i < la.Count; i++)
				{
					var sub = new List<string>();
					Diff(la[i], lb[i], "x", sub);
					if (sub.Count > 0) return false;
				}
				return true;
			}
			if (a is IDictionary<string, object> || b is IDictionary<string, object>) return false;
			return a.Equals(b);
		}

		/// <summary>Runs a named server op; the callback gets {"r": result} or {"_error": {"message"}}.</summary>
		public override void AsyncOp(string opId, IDictionary<string, object> request, Action<object> callback)
		{
			object response = server.Handle(UserId, opId, request);
			if (callback != null) callback(response);
		}

		public override void Debug(DebugFlags flag, object value)
		{
			switch (flag)
			{
				case DebugFlags.LOGGING:
					LoggerFactory.SetLevels(Data.As(value));
					break;
			}
		}

		public override void Dispose()
		{
			Update();
			stateManager.Dispose();
			if (checker != null) UnityEngine.Object.Destroy(checker.gameObject);
		}

		public override IdentityManager IdentityManager { get { return identityManager; } }
		public override ClanManager ClanManager { get { return clanManager; } }
		public override DefaultQuestManager QuestManager { get { return questManager; } }
		public override Analytics Analytics { get { return analytics; } }
		public override CRM CRM { get { return crm; } }
		public override Inbox inbox { get { return inboxApi; } }
	}
}

namespace gs.debug
{
	public enum DebugFlags
	{
		LOGGING
	}
}

namespace gs.util
{
	public static class DateTimeExtensions
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long EpochMilliseconds(this DateTime time)
		{
			return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
		}
	}
}

namespace gs.platform
{
	public static class PlatformOptions
	{
		public enum STORE
		{
			GOOGLE,
			APPLE,
			AMAZON
		}

		/// <summary>The store name the descriptor carries.</summary>
		public static string GetStore(STORE store)
		{
			return store.ToString().ToLowerInvariant();
		}
	}
}

namespace gs.persist
{
	/// <summary>An SDK object that can dump its kept data.</summary>
	public interface Persistable
	{
		object persist(string reason);
	}
}

namespace gs.connection.checker
{
	public class ConnectionStatusEventArgs : EventArgs
	{
		public ConnectionStatusEventArgs(bool connectionAvailable) { ConnectionAvailable = connectionAvailable; }

		public bool ConnectionAvailable { get; private set; }
	}

	/// <summary>Watches the way to the game's server while the API is online. The server is reached over the network,
	/// which the engine stand-in's web stands for: it is reachable while that web answers. Looks every few seconds on
	/// the frame loop and reports each change.</summary>
	public class ConnectionChecker : UnityEngine.MonoBehaviour
	{
		private const float CHECK_SECONDS = 5f;

		internal Action<bool> Changed;
		private bool available = true;

		private System.Collections.IEnumerator Start()
		{
			while (true)
			{
				yield return new UnityEngine.WaitForSecondsRealtime(CHECK_SECONDS);
				if (UnityEngine.WWW.NetworkAvailable != available)
				{
					available = !available;
					Changed(available);
				}
			}
		}
	}
}
