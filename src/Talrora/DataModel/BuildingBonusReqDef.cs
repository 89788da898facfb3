namespace Talrora.DataModel
{
	/// <summary>
	/// What a building's bonus levels cost (config "buildingbonusrequirements.&lt;buildingId&gt;"): the item fed and the amount curve.
	/// </summary>
	public class BuildingBonusReqDef : BaseDefinition
	{
		public const string CONFIG_PATH = "buildingbonusrequirements";
		public const string ITEM_ID_KEY = "itemid";
		public const string CURVE_ID_KEY = "curveid";

		private string cachedItemId;
		private string cachedCurveId;

		public BuildingBonusReqDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			TryGetConfigProperty(ITEM_ID_KEY, out cachedItemId, true);
			TryGetConfigProperty(CURVE_ID_KEY, out cachedCurveId, true);
		}

		public string ItemId { get { return cachedItemId; } }
		public string CurveId { get { return cachedCurveId; } }
	}
}
