/*
 * Reads a building bonus type's display name id, description string id and icon asset id from its
 * config entry once, in the constructor, and serves them through read-only properties.
 */
namespace Talrora.DataModel
{
	/// <summary>
	/// A kind of building bonus (config "buildingbonustypes.&lt;id&gt;"): its name, description and icon.
	/// </summary>
	public class BuildingBonusTypeDef : BaseDefinition
	{
		public const string CONFIG_PATH = "buildingbonustypes";
		public const string DISPLAY_NAME_ID_KEY = "displaynameid";
		public const string DESCRIPTION_STRING_ID_KEY = "descriptionstringid";
		public const string ICON_ASSET_ID_KEY = "iconassetid";

		private string cachedDisplayNameId;
		private string cachedDescriptionStringId;
		private string cachedIconAssetId;

		public BuildingBonusTypeDef(string id) : base(id)
		{
			// The path is built before CacheGSData is called; for id "speed" it is
			// "buildingbonustypes.speed".
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			// The values are read only here, so the properties keep returning them until
			// CacheGSData runs again.
			TryGetConfigProperty(DISPLAY_NAME_ID_KEY, out cachedDisplayNameId, true);
			TryGetConfigProperty(DESCRIPTION_STRING_ID_KEY, out cachedDescriptionStringId, true);
			TryGetConfigProperty(ICON_ASSET_ID_KEY, out cachedIconAssetId, true);
		}

		public string DisplayNameId { get { return cachedDisplayNameId; } }
		public string DescriptionStringId { get { return cachedDescriptionStringId; } }
		public string IconAssetId { get { return cachedIconAssetId; } }
	}
}
