/*
 * Reads one building bonus entry from the config and caches its type id and percentage value at
 * construction.
 */
namespace Talrora.DataModel
{
	/// <summary>
	/// One bonus level of a building (config "buildingbonuses.&lt;buildingId&gt;.b&lt;N&gt;"): bonus type and value in percent.
	/// </summary>
	public class BuildingBonusDef : BaseDefinition
	{
		public const string CONFIG_PATH = "buildingbonuses";
		public const string BONUS_TYPE_ID_KEY = "bonustypeid";
		public const string BONUS_VALUE_KEY = "bonusvalue";

		private string cachedBonusTypeId;
		private float cachedBonusValue;

		public BuildingBonusDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			// CacheGSData runs after fullConfigPath is set because it reads through Config, which
			// loads from that path; a missing key leaves the default, null or 0.
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			TryGetConfigProperty(BONUS_TYPE_ID_KEY, out cachedBonusTypeId, true);
			TryGetConfigProperty(BONUS_VALUE_KEY, out cachedBonusValue, true);
		}

		public string BonusTypeId { get { return cachedBonusTypeId; } }
		public float BonusValue { get { return cachedBonusValue; } }
	}
}
