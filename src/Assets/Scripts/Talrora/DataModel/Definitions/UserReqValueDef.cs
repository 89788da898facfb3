/*
 * Loads one user requirement value from "userreqvalues.<id>". The "valuetype" string is required
 * and logs a warning when it can't be read. "datalocation" and "datavalue" are optional and are
 * cached as null when absent.
 */
using gs;
using gs.data;
using gs.log;

namespace Talrora.DataModel
{
	/// <summary>
	/// User Requirement Values are the properties that are analyzed using Comparison Operators.
	/// </summary>
	public class UserReqValueDef : BaseDefinition
	{
		private static Logger logger = LoggerFactory.GetLogger<UserReqValueDef>();

		public const string CONFIG_PATH = "userreqvalues";
		public const string VALUE_TYPE_KEY = "valuetype";
		public const string DATA_LOCATION_KEY = "datalocation";
		public const string DATA_VALUE_KEY = "datavalue";

		string cachedValueType;
		string cachedDataLocation;
		string cachedDataValue;

		public UserReqValueDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			if (!TryGetConfigProperty<string>(VALUE_TYPE_KEY, out cachedValueType, true))
			{
				logger.Warn(string.Format("User Requirement Values has an invalid ValueType entry!"));
			}

			// Both optional reads fall back to null without logging, so either property may return
			// null.
			cachedDataLocation = Data.Opt<string>(Config, DATA_LOCATION_KEY, null);
			cachedDataValue = Data.Opt<string>(Config, DATA_VALUE_KEY, null);
		}

		public string ValueType { get { return cachedValueType; } }
		public string DataLocation { get { return cachedDataLocation; } }		
		public string DataValue { get { return cachedDataValue; } }
	}
}
