/*
 * Describes one local notification from localnotifications.<id>: an enabled flag, its type id,
 * title and message string ids, whether it bypasses the global cooldown, and a trigger time. Every
 * value is cached once when the constructor calls CacheGSData, and the getters return the cached
 * copies. The trigger time is the only derived value and is held as a count of seconds.
 */
using gs.data;
using Core;
using gs.util;

namespace Talrora.DataModel
{
	public class LocalNotificationDef : BaseDefinition
	{
		public const string CONFIG_PATH = "localnotifications";
		public const string ENABLED_KEY = "enabled";
		public const string TYPE_ID_KEY = "typeid";
		public const string TITLE_STRING_ID_KEY = "titlestringid";
		public const string MESSAGE_STRING_ID_KEY = "messagestringid";
		public const string IGNORE_GLOBAL_COOLDOWN_KEY = "ignoreglobalcooldown";
		public const string TRIGGER_TIME_KEY = "triggertime";
		public const string RECURRING_KEY = "recurring";
        public const string MIN_THRESHOLD_TIME_KEY = "minthresholdtime";
        public const string IGNORE_TYPE_RESTRICTION_KEY = "ignoretyperestriction";

        bool cachedEnabled;
		string cachedTypeId;
		string cachedTitleStringId;
		string cachedMessageStringId;
		bool cachedIgnoreGlobalCooldown;
		int cachedTriggerTime;
		
		public LocalNotificationDef(string id) : base(id)
		{
			// Set before CacheGSData so the reads come from this id's entry, e.g.
			// "localnotifications.daily".
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}
		
		protected override void CacheGSData()
		{
			TryGetConfigProperty<bool>(ENABLED_KEY, out cachedEnabled, true);
			// The type id is kept as a plain string; nothing here resolves it.
			TryGetConfigProperty<string>(TYPE_ID_KEY, out cachedTypeId, true);
			TryGetConfigProperty<string>(TITLE_STRING_ID_KEY, out cachedTitleStringId, true);
			TryGetConfigProperty<string>(MESSAGE_STRING_ID_KEY, out cachedMessageStringId, true);
			TryGetConfigProperty<bool>(IGNORE_GLOBAL_COOLDOWN_KEY, out cachedIgnoreGlobalCooldown, true);

			string triggerTime;
			TryGetConfigProperty<string>(TRIGGER_TIME_KEY, out triggerTime, true);
			// converts string to time and then to seconds, if there's no trigger time, 0 will be assigned
			if (string.IsNullOrEmpty(triggerTime))
			{
				cachedTriggerTime = 0;
			}
			else
			{
				cachedTriggerTime = Core.TimeUtils.FormattedTimeToSeconds(triggerTime);
			}
		}
		
		public bool Enabled { get{ return cachedEnabled; } }
		public string TypeId { get{ return cachedTypeId; } }
		public string TitleStringId { get{ return cachedTitleStringId; } }
		public string MessageStringId { get{ return cachedMessageStringId; } }
		public bool IgnoreGlobalCooldown { get{ return cachedIgnoreGlobalCooldown; } }
		public int TriggerTime { get{ return cachedTriggerTime; } }
	}
}
