// Stand-in for the maker's gs game-services SDK (gs.state): the state manager that holds the player's
// state tree and keeps it on the device. The game names its own subclass in the descriptor's class map
// (e.g. Talrora.State.OfflineDeviceStateManager) and the SDK creates it by reflection.
using System;
using System.Collections.Generic;
using System.IO;
using gs.data;
using gs.log;

namespace gs.state
{
	public abstract class StateManager
	{
		protected static readonly Logger logger = LoggerFactory.GetLogger("gs.state.StateManager");

		/// <summary>The API this manager serves (set by Init).</summary>
		protected Client Api { get; private set; }

		/// <summary>The live state tree the game reads and writes through Data.</summary>
		public IDictionary<string, object> State { get; protected set; }

		/// <summary>Loads the kept state, or starts from a copy of state0.</summary>
		public virtual void Init(Client api, IDictionary<string, object> state0)
		{
			Api = api;
			State = Load();
			if (State == null)
			{
				State = state0 != null ? Data.Clone(state0) : new Dictionary<string, object>();
				logger.Info("Starting from state0");
			}
		}

		/// <summary>The kept state, or null when there is none.</summary>
		protected abstract IDictionary<string, object> Load();

		/// <summary>Keeps the state.</summary>
		protected abstract void Save(IDictionary<string, object> state);

		/// <summary>Keeps the current state now.</summary>
		public virtual void Commit()
		{
			Save(State);
		}

		/// <summary>Forgets the kept state (the next Init starts from state0).</summary>
		public abstract void Clear();

		/// <summary>Keeps the state one last time.</summary>
		public virtual void Dispose()
		{
			Commit();
		}
	}

	/// <summary>Keeps the state as JSON in persistentDataPath/&lt;class full name&gt;.dat, writing a new file
	/// first and keeping the previous one as .bck.</summary>
	public class DeviceStateManager : StateManager
	{
		public virtual string FilePath
		{
			get { return Path.Combine(GSPaths.DataDir, GetType().FullName + ".dat"); }
		}

		protected override IDictionary<string, object> Load()
		{
			foreach (var path in new[] { FilePath, FilePath + ".bck" })
			{
				if (!File.Exists(path)) continue;
				var state = JSON.Parse<Dictionary<string, object>>(File.ReadAllText(path));
				if (state != null) return state;
				logger.Warn("Kept state {0} can't be read", path);
			}
			return null;
		}

		protected override void Save(IDictionary<string, object> state)
		{
			string path = FilePath;
			string fresh = path + ".new";
			File.WriteAllText(fresh, JSON.Stringify(state));
			if (File.Exists(path))
			{
				File.Copy(path, path + ".bck", true);
				File.Delete(path);
			}
			File.Move(fresh, path);
		}

		public override void Clear()
		{
			foreach (var path in new[] { FilePath, FilePath + ".bck", FilePath + ".new" })
			{
				if (File.Exists(path)) File.Delete(path);
			}
		}
	}
}
