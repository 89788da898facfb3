/*
 * Caches three settings of a notification type from localnotificationtypes.<id>: an enabled flag,
 * a description string id, and whether it triggers at startup. They are read in the constructor.
 */
using gs.data;
using Core;
using gs.util;

namespace Talrora.DataModel
{
	public class LocalNotificationTypeDef : BaseDefinition
	{
		public const string CONFIG_PATH = "localnotificationtypes";
		public const string ENABLED_KEY = "enabled";
		public const string DESCRIPTION_STRING_ID_KEY = "descriptionstringid";
		public const string TRIGGER_AT_STARTUP_KEY = "triggeratstartup";
		
		bool cachedEnabled;
		string cachedDescriptionStringId;
		bool cachedTriggerAtStartup;
		
		public LocalNotificationTypeDef(string id) : base(id)
		{
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}
		
		protected override void CacheGSData()
		{
			// Results of the reads are not checked, so a missing key gives no warning.
			TryGetConfigProperty<bool>(ENABLED_KEY, out cachedEnabled, true);
			TryGetConfigProperty<string>(DESCRIPTION_STRING_ID_KEY, out cachedDescriptionStringId, true);
			TryGetConfigProperty<bool>(TRIGGER_AT_STARTUP_KEY, out cachedTriggerAtStartup, true);
		}
		
		public bool Enabled { get{ return cachedEnabled; } }
		public string DescriptionStringId { get{ return cachedDescriptionStringId; } }
		public bool TriggerAtStartup { get{ return cachedTriggerAtStartup; } }
	}
}
