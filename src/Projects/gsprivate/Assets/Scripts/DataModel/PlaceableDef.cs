/*
 * Describes a world placeable from world.placeables.<id>: asset and icon ids, a placeable type id,
 * width and height, an optional building type and a list of building ids. The constructor caches
 * everything once. Missing required values are logged as warnings instead of stopping
 * construction. The class is marked Serializable.
 */
using UnityEngine;
using gs.log;
using System;

namespace Talrora.DataModel
{
	[Serializable]
	public class PlaceableDef : BaseDefinition
	{
		public const string CONFIG_PATH = "world.placeables";

		// Gets
		public const string ASSET_ID_KEY = "assetid";
		public const string ID_KEY = "id";
		public const string ICON_ASSET_ID_KEY = "iconassetid";
		public const string BUILDING_TYPE_KEY = "buildingtype";
		public const string BUILDING_IDS_KEY = "buildingids";
		public const string PLACEABLE_TYPE_ID_KEY = "placeabletypeid";
		public const string WIDTH_KEY = "width";
		public const string HEIGHT_KEY = "height";

		private string cachedAssetId;
		private string cachedIconAssetId;
		private string cachedPlaceableTypeId;
		private string cachedBuildingType;
		private int cachedWidth, cachedHeight;
		/// <summary>
		/// Created with the object, so BuildingIds is an empty list rather than null when the key
		/// is absent. The getter hands out this same list, so callers that change it change the
		/// definition.
		/// </summary>
		private System.Collections.Generic.List<string> cachedBuildingIds = new System.Collections.Generic.List<string>();
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<PlaceableDef>();

		public PlaceableDef(string id) : base(id)
		{
			this.fullConfigPath = CONFIG_PATH + "." + id; 
			CacheGSData();
		}

		protected override void CacheGSData ()
		{
			// Asset, icon, type id, width and height each log a warning when missing. Building
			// type and building ids are read without any warning.
			if(!TryGetConfigProperty<string>(ASSET_ID_KEY, out cachedAssetId, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Asset Id.", id));
			}
			if(!TryGetConfigProperty<string>(ICON_ASSET_ID_KEY, out cachedIconAssetId, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Icon Asset Id.", id));
			}
			if(!TryGetConfigProperty<string>(PLACEABLE_TYPE_ID_KEY, out cachedPlaceableTypeId, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Placeable Type Id.", id));
			}
			if(!TryGetConfigProperty<int>(WIDTH_KEY, out cachedWidth, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Width.", id));
			}
			if(!TryGetConfigProperty<int>(HEIGHT_KEY, out cachedHeight, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Height.", id));
			}
			TryGetConfigProperty<string>(BUILDING_TYPE_KEY, out cachedBuildingType, true);

			System.Collections.Generic.List<object> buildingIds;
			// The config gives a list of objects and each element is cast to string, so a
			// non-string entry throws InvalidCastException.
			if(TryGetConfigProperty<System.Collections.Generic.List<object>>(
				BUILDING_IDS_KEY, out buildingIds, true))
			{
				for(int i = 0; i < buildingIds.Count; ++i)
				{
					cachedBuildingIds.Add((string)buildingIds[i]);
				}
			}
		}

		#region Public Properties
		public int Width
		{
			get { return cachedWidth; }
		}
		public int Height
		{
			get { return cachedHeight; }	
		}
		public string PlaceableTypeId
		{
			get { return cachedPlaceableTypeId; }
		}
		public string IconAssetId
		{
			get { return cachedIconAssetId; }
		}
		public string AssetId
		{
			get { return cachedAssetId; }
		}
		public string BuildingType
		{
			get { return cachedBuildingType; }
		}
		public System.Collections.Generic.List<string> BuildingIds
		{
			get { return cachedBuildingIds; }
		}
		#endregion
	}
}
