/*
 * Reads one comparison operator definition from the config entry "compoperators.<id>". The
 * constructor caches its "operator" string once, so the Operator property only returns the cached
 * text. If that entry can't be read, a warning is logged and construction continues.
 */
using gs;
using gs.log;

namespace Talrora.DataModel
{
	/// <summary>
	/// Comparison Operators represent comparison operators like ==, !=, &lt;, &gt;, etc.
	/// </summary>
	public class CompOperatorDef : BaseDefinition
	{
		private static Logger logger = LoggerFactory.GetLogger<CompOperatorDef>();

		public const string CONFIG_PATH = "compoperators";

		public CompOperatorDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			if (!TryGetConfigProperty<string>(OPERATOR_KEY, out cachedOperator, true))
			{
				logger.Warn(string.Format("Comp Operators has an invalid Operator entry!"));
			}
		}

		public string Operator { get { return cachedOperator; } }

		public const string OPERATOR_KEY = "operator";

		string cachedOperator;
	}
}
