using System;
using System.Collections.Generic;
using Core;
using gs;
using gs.api;
using gs.data;
using gs.state;

namespace Talrora.State
{
	/// <summary>
	/// The game's state manager (named in the GS descriptor's class map): keeps the player's state in a file under
	/// persistentDataPath (gs DeviceStateManager), writes it every "sm.update" milliseconds when it has changed,
	/// and at once when the game asks for it (STATE_FLUSH_REQUESTED, TalroraDataManager.ForceDiskCommit) or
	/// loses the focus (APPLICATION_LOST_FOCUS).
	/// </summary>
	public class TalroraDeviceStateManager : DeviceStateManager, IEventHandler
	{
		public const string STATE_FLUSH_REQUESTED_EVENT = "STATE_FLUSH_REQUESTED";
		public const string APPLICATION_LOST_FOCUS_EVENT = "APPLICATION_LOST_FOCUS";

		const int DEFAULT_UPDATE_MS = 10000;

		string lastSaved;
		bool running;

		public override void Init(Client api, IDictionary<string, object> state0)
		{
			base.Init(api, state0);
			lastSaved = JSON.Stringify(State);

			GlobalEventDispatcher.Subscribe(STATE_FLUSH_REQUESTED_EVENT, this);
			GlobalEventDispatcher.Subscribe(APPLICATION_LOST_FOCUS_EVENT, this);

			ConcreteAPI concrete = api as ConcreteAPI;
			int updateMs = concrete != null ? Data.Opt(concrete.Descriptor, "sm.update", DEFAULT_UPDATE_MS) : DEFAULT_UPDATE_MS;
			running = true;
			DelayedCallController.DelayCall(Math.Max(updateMs, 100) / 1000f, OnUpdateTimer, true);
		}

		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case STATE_FLUSH_REQUESTED_EVENT:
				case APPLICATION_LOST_FOCUS_EVENT:
					if (running)
					{
						Commit();
					}
					break;
			}
		}

		void OnUpdateTimer()
		{
			if (running)
			{
				Commit();
			}
		}

		/// <summary>Writes the state when it differs from what was last written.</summary>
		protected override void Save(IDictionary<string, object> state)
		{
			string text = JSON.Stringify(state);
			if (text == lastSaved)
			{
				return;
			}
			base.Save(state);
			lastSaved = text;
			logger.Debug("State saved to {0}", FilePath);
		}

		public override void Clear()
		{
			base.Clear();
			lastSaved = null;
		}

		public override void Dispose()
		{
			if (running)
			{
				running = false;
				DelayedCallController.CancelCall(OnUpdateTimer);
				GlobalEventDispatcher.Unsubscribe(STATE_FLUSH_REQUESTED_EVENT, this);
				GlobalEventDispatcher.Unsubscribe(APPLICATION_LOST_FOCUS_EVENT, this);
			}
			base.Dispose();
		}
	}
}
