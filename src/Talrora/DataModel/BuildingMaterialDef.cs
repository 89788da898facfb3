namespace Talrora.DataModel
{
	/// <summary>
	/// A material used to construct buildings (config "buildingmaterials.&lt;id&gt;").
	/// </summary>
	public class BuildingMaterialDef : ItemDef
	{
		public const string CONFIG_PATH = "buildingmaterials";

		public BuildingMaterialDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}
	}
}
