/*
 * Loads a train definition from "trains.<id>". The base caching runs first, then the "unlocklevel"
 * integer is cached for UnlockLevel. A missing or unreadable value logs an error naming the train
 * id.
 */
using gs;
using gs.log;

namespace Talrora.DataModel
{
	public class TrainDef : BaseDefinition
	{
		private static Logger logger = LoggerFactory.GetLogger<TrainDef>();

		public const string CONFIG_PATH = "trains";

		public TrainDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!TryGetConfigProperty<int>(UNLOCK_LEVEL_KEY, out cachedUnlockLevel, true))
			{
				logger.Error(string.Format("Train {0} has an invalid Unlock Level", id));
			}
		}

		public int UnlockLevel { get { return cachedUnlockLevel; } }
		
		public const string UNLOCK_LEVEL_KEY = "unlocklevel";
		public const int INVALID_UNLOCK_LEVEL = -1;
		
		private int cachedUnlockLevel;
	}
}
