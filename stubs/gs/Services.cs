// Stand-in for the maker's gs game-services SDK (gs.analytics, gs.crm, gs.popup): analytics that records
// the events it is given and sends nothing; CRM events (in-game offers, deep links, map badges) read from
// config "__gs.crm.<trigger>" and marked done in state; the CRM's popups keep their state, draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using gs.log;
using gs.popup;

namespace gs.analytics
{
	/// <summary>Records tracked events (Events) and moves them to Flushed on Flush; sends nothing.</summary>
	public class Analytics
	{
		private static readonly Logger logger = LoggerFactory.GetLogger("gs.analytics.Analytics");

		public List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
		public List<KeyValuePair<string, IDictionary<string, object>>> Flushed = new List<KeyValuePair<string, IDictionary<string, object>>>();

		public virtual void TrackEvent(string hook, IDictionary<string, object> values)
		{
			logger.Debug("Track {0} {1}", hook, JSON.Stringify(values));
			Events.Add(new KeyValuePair<string, IDictionary<string, object>>(hook, values == null ? null : new Dictionary<string, object>(values)));
		}

		public virtual void Flush()
		{
			Flushed.AddRange(Events);
			Events.Clear();
		}
	}

	/// <summary>The class the descriptor names when tracking is off (the editor): events are counted, not kept.</summary>
	public class NullAnalytics : Analytics
	{
		public int Dropped { get; private set; }

		public override void TrackEvent(string hook, IDictionary<string, object> values)
		{
			Dropped++;
		}
	}

	/// <summary>The class the descriptor names when tracking is on.</summary>
	public class DefaultAnalytics : Analytics
	{
	}
}

namespace gs.crm
{
	/// <summary>CRM events for a trigger, walked one at a time.</summary>
	public class CustomerRelationshipEvent
	{
		private readonly CRM crm;
		private readonly List<IDictionary<string, object>> events;
		private int index = -1;

		internal CustomerRelationshipEvent(CRM crm, List<IDictionary<string, object>> events)
		{
			this.crm = crm;
			this.events = events;
		}

		private IDictionary<string, object> Current { get { return index >= 0 && index < events.Count ? events[index] : null; } }

		/// <summary>Moves to the next event; false when there is none.</summary>
		public bool hasNext()
		{
			if (index + 1 >= events.Count) return false;
			index++;
			popup = new Popup(Data.Opt<IDictionary<string, object>>(Current, "popup", null));
			return true;
		}

		public string id { get { return Data.Opt<string>(Current, "id", null); } }
		public string type { get { return Data.Opt<string>(Current, "type", null); } }
		public IDictionary<string, object> data { get { return Data.Opt<IDictionary<string, object>>(Current, "data", null); } }
		/// <summary>Expiry timestamp (ms), -1 when the event doesn't expire.</summary>
		public long expireAt { get { return Data.Opt<long>(Current, "expireAt", -1); } }
		public Popup popup { get; private set; }

		/// <summary>Marks the current event done so it isn't offered again.</summary>
		public void complete()
		{
			if (Current != null) crm.MarkDone(id);
		}
	}

	public class CRM
	{
		public const string CONFIG_PATH = "__gs.crm";
		public const string STATE_PATH = "__gs.crm.done";
		private readonly Client api;

		public CRM(Client api)
		{
			this.api = api;
		}

		/// <summary>The events configured for the trigger that aren't done or expired, or null.</summary>
		public CustomerRelationshipEvent checkForEvent(string trigger)
		{
			var configured = Data.Opt<IList<object>>(api.Config, CONFIG_PATH + "." + trigger, null);
			if (configured == null) return null;
			long now = gs.util.DateTimeExtensions.EpochMilliseconds(DateTime.UtcNow);
			var open = configured.Select(Data.As)
				.Where(e => e != null && !Data.Has(api.State, STATE_PATH + "." + Data.Opt<string>(e, "id", ""))
					&& (Data.Opt<long>(e, "expireAt", -1) < 0 || Data.Opt<long>(e, "expireAt", -1) > now))
				.ToList();
			return open.Count == 0 ? null : new CustomerRelationshipEvent(this, open);
		}

		internal void MarkDone(string eventId)
		{
			if (!string.IsNullOrEmpty(eventId)) Data.Set(api.State, STATE_PATH + "." + eventId, true);
		}
	}
}

namespace gs.popup
{
	public class PopupEventArgs : EventArgs
	{
	}

	public class ButtonClickArgs : EventArgs
	{
		public string id { get; private set; }
	}

	/// <summary>A CRM popup: its description (buttons, size) is data; it keeps whether it is shown and
	/// reports button clicks; nothing is drawn.</summary>
	public class Popup : IDisposable
	{
		public IDictionary<string, object> Description { get; private set; }
		public int x { get; set; }
		public int y { get; set; }
		public int width { get; private set; }
		public int height { get; private set; }
		public bool Visible { get; private set; }
		public bool Disposed { get; private set; }

		public event EventHandler<PopupEventArgs> PopupLoaded;
		public event EventHandler<PopupEventArgs> PopupLoadFailed;
		public event EventHandler<ButtonClickArgs> onButtonClick;

		public Popup(IDictionary<string, object> description)
		{
			Description = description ?? new Dictionary<string, object>();
			width = Data.Opt<int>(Description, "width", 400);
			height = Data.Opt<int>(Description, "height", 300);
		}

		/// <summary>Nothing to fetch: the popup is loaded from its description.</summary>
		public bool isLoaded() { return !Disposed; }

		public void show() { Visible = !Disposed; }
		public void hide() { Visible = false; }

		public void Dispose()
		{
			Visible = false;
			Disposed = true;
			PopupLoaded = null;
			PopupLoadFailed = null;
			onButtonClick = null;
		}
	}
}
