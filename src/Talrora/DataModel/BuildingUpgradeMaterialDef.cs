namespace Talrora.DataModel
{
	/// <summary>
	/// A material used to upgrade buildings of a type (config "buildingupgradematerials.&lt;id&gt;", key "buildingtype").
	/// </summary>
	public class BuildingUpgradeMaterialDef : ItemDef
	{
		public const string CONFIG_PATH = "buildingupgradematerials";
		public const string BUILDING_TYPE_KEY = "buildingtype";

		private string cachedBuildingType;

		public BuildingUpgradeMaterialDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			TryGetConfigProperty(BUILDING_TYPE_KEY, out cachedBuildingType, true);
		}

		public string BuildingType { get { return cachedBuildingType; } }
	}
}
