/*
 * Reads one reward definition from __gs.rewards.<id> at construction and exposes its loot id. A
 * loot id that can't be read is logged as an error, and construction still completes.
 */
namespace Talrora.DataModel
{
	public class QuestRewardsDef : BaseDefinition
	{
		#region Constants
		public const string CONFIG_PATH = "__gs.rewards";

		public const string ID_KEY = "id";
		public const string LOOT_ID_KEY = "lootid";
		#endregion
	
		#region Cached data
		private string cachedLootId;
		#endregion

		public QuestRewardsDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;

			CacheGSData();
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<QuestRewardsDef>();
		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!TryGetConfigProperty(LOOT_ID_KEY, out cachedLootId, true))
			{
				logger.Error("Item {0} has invalid loot id.", id);
			}
		}

		public string LootId
		{
			get { return cachedLootId; }
		}
	}
}
