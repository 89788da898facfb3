using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.Managers
{
	/// <summary>
	/// Timers of the world (construction, production, growth, order cooldowns...). A timer is kept in the state at
	/// "worldtimers.<id>" so it survives a restart; its owner keeps the id and re-attaches a callback with StartTimer.
	/// The callback gets the timer id once the timer's end time is reached (checked each frame).
	/// </summary>
	public static class WorldTimerManager
	{
		public const string STATE_PATH = "worldtimers";
		private const string START_TIMESTAMP_KEY = "starttimestamp";
		private const string INTERVAL_SECONDS_KEY = "intervalseconds";

		public class WorldTimer
		{
			private readonly IDictionary<string, object> stateData;
			private long pausedTimestamp = -1;

			public WorldTimer(string id, IDictionary<string, object> stateData)
			{
				Id = id;
				this.stateData = stateData;
			}

			public string Id { get; private set; }

			public Action<string> Callback { get; set; }

			public long StartTimestamp
			{
				get { return Data.Opt<long>(stateData, START_TIMESTAMP_KEY, 0); }
				set { Data.Set(stateData, START_TIMESTAMP_KEY, value); }
			}

			public long IntervalSeconds
			{
				get { return Data.Opt<long>(stateData, INTERVAL_SECONDS_KEY, 0); }
				set { Data.Set(stateData, INTERVAL_SECONDS_KEY, value); }
			}

			public long EndTimestamp
			{
				get { return StartTimestamp + IntervalSeconds; }
			}

			public long SecondsRemaining
			{
				get
				{
					long now = Paused ? pausedTimestamp : ServerTimestampManager.NowTimestamp;
					return Math.Max(0, EndTimestamp - now);
				}
			}

			/// <summary>A paused timer does not run: on resume its start moves by the paused time.</summary>
			public bool Paused
			{
				get { return pausedTimestamp >= 0; }
				set
				{
					if (value == Paused)
					{
						return;
					}
					long now = ServerTimestampManager.NowTimestamp;
					if (value)
					{
						pausedTimestamp = now;
					}
					else
					{
						StartTimestamp += now - pausedTimestamp;
						pausedTimestamp = -1;
					}
				}
			}
		}

		private static Dictionary<string, WorldTimer> timerMap = new Dictionary<string, WorldTimer>();
		private static MonoBehaviourProxy proxy;

		private static IDictionary<string, object> State
		{
			get { return Data.GetOSD<IDictionary<string, object>>(TalroraDataManager.State, STATE_PATH, new Dictionary<string, object>()); }
		}

		public static WorldTimer CreateTimer(long intervalSeconds, Action<string> callback)
		{
			string id = Guid.NewGuid().ToString();
			IDictionary<string, object> timerState = Data.Obj(START_TIMESTAMP_KEY, ServerTimestampManager.NowTimestamp, INTERVAL_SECONDS_KEY, intervalSeconds);
			Data.Set(State, id, timerState);

			WorldTimer timer = new WorldTimer(id, timerState);
			timer.Callback = callback;
			timerMap[id] = timer;
			StartTicking();
			return timer;
		}

		/// <summary>Attaches the callback to a kept timer; restart starts its interval again from now.</summary>
		public static WorldTimer StartTimer(string id, bool restart, Action<string> callback)
		{
			WorldTimer timer = GetTimer(id);
			if (timer == null)
			{
				return null;
			}
			if (restart)
			{
				timer.StartTimestamp = ServerTimestampManager.NowTimestamp;
			}
			timer.Callback = callback;
			StartTicking();
			return timer;
		}

		public static WorldTimer GetTimer(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			WorldTimer timer;
			if (!timerMap.TryGetValue(id, out timer))
			{
				IDictionary<string, object> timerState = Data.Opt<IDictionary<string, object>>(State, id, null);
				if (timerState == null)
				{
					return null;
				}
				timer = new WorldTimer(id, timerState);
				timerMap.Add(id, timer);
			}
			return timer;
		}

		public static void DestroyTimer(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return;
			}
			timerMap.Remove(id);
			State.Remove(id);
		}

		/// <summary>Calls back every running timer whose end time has come (once per timer).</summary>
		public static void Update()
		{
			List<WorldTimer> ended = null;
			foreach (WorldTimer timer in timerMap.Values)
			{
				if (timer.Callback != null && !timer.Paused && timer.SecondsRemaining <= 0)
				{
					if (ended == null)
					{
						ended = new List<WorldTimer>();
					}
					ended.Add(timer);
				}
			}
			if (ended == null)
			{
				return;
			}
			foreach (WorldTimer timer in ended)
			{
				Action<string> callback = timer.Callback;
				timer.Callback = null;
				callback(timer.Id);
			}
		}

		public static void Dispose()
		{
			timerMap.Clear();
		}

		private static void StartTicking()
		{
			if (proxy == null || proxy != MonoBehaviourProxy.Instance)
			{
				proxy = MonoBehaviourProxy.Instance;
				proxy.UpdateEvent += Update;
			}
		}
	}
}
