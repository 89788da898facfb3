/*
 * Loads one user requirement from "userreqs.<id>". It caches three plain strings: the value to
 * test, the comparison operator and the value to compare against. Each of these that cannot be
 * read logs its own warning, while the optional "groupid" is cached without any warning. Nothing
 * here evaluates the requirement; callers read the cached strings through the properties.
 */
using gs;
using gs.data;
using gs.log;

namespace Talrora.DataModel
{
	/// <summary>
	/// User Requirements are dynamic rules that evaluate to either true or false based on attributes on the user.
	/// </summary>
	public class UserReqDef : BaseDefinition
	{
		private static Logger logger = LoggerFactory.GetLogger<UserReqDef>();

		public const string CONFIG_PATH = "userreqs";
		public const string USER_REQ_VALUE_KEY = "userreqvalue";
		public const string COMP_OPERATOR_KEY = "compoperator";
		public const string COMP_VALUE_KEY = "compvalue";
		public const string GROUP_ID_KEY = "groupid";

		string cachedUserReqValue;
		string cachedCompOperator;
		string cachedCompValue;
		string cachedGroupId;

		public UserReqDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			if (!TryGetConfigProperty<string>(USER_REQ_VALUE_KEY, out cachedUserReqValue, true))
			{
				logger.Warn(string.Format("User Requirements has an invalid UserReqValue entry!"));
			}

			if (!TryGetConfigProperty<string>(COMP_OPERATOR_KEY, out cachedCompOperator, true))
			{
				logger.Warn(string.Format("User Requirements has an invalid CompOperator entry!"));
			}

			if (!TryGetConfigProperty<string>(COMP_VALUE_KEY, out cachedCompValue, true))
			{
				logger.Warn(string.Format("User Requirements has an invalid CompValue entry!"));
			}

			// An absent group id yields null rather than a warning, so null here means the config
			// names no group.
			cachedGroupId = Data.Opt<string>(Config, GROUP_ID_KEY, null);
		}

		public string UserReqValue { get { return cachedUserReqValue; } }
		public string CompOperator { get { return cachedCompOperator; } }
		public string CompValue { get { return cachedCompValue; } }
		public string GroupId { get { return cachedGroupId; } }
	}
}
