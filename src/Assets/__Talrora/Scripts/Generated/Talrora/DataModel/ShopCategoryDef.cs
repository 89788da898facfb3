/*
 * Reads one shop category's display name id, display index and icon asset id from
 * "shopcategories.<id>" once at construction, logging an error only when the display name id is
 * missing. DisplaySort orders categories by that index.
 */
using System;
using UnityEngine;
using Talrora.Managers;

namespace Talrora.DataModel
{
	[Serializable]
	public class ShopCategoryDef : BaseDefinition
	{
		private string cachedDisplayNameId;
		private int cachedDisplayIndex;
		private string cachedIconAssetId;

		public const string CONFIG_PATH = "shopcategories";
		public const string DISPLAY_NAME_ID_KEY = "displaynameid";
		public const string DISPLAY_INDEX_KEY = "displayindex";
		public const string ICON_ASSET_ID_KEY = "iconassetid";

		public ShopCategoryDef(string id) : base(id)
		{
			this.fullConfigPath = ShopCategoryDef.CONFIG_PATH + "." + id;
			CacheGSData();
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ShopCategoryDef>();

		protected override void CacheGSData ()
		{
			base.CacheGSData();

			if(!TryGetConfigProperty<string>(ShopCategoryDef.DISPLAY_NAME_ID_KEY, out cachedDisplayNameId, true))
			{
				logger.Error("Item {0} has invalid display name id.", id);
			}

			TryGetConfigProperty<int>(ShopCategoryDef.DISPLAY_INDEX_KEY, out cachedDisplayIndex, true);
			TryGetConfigProperty<string>(ShopCategoryDef.ICON_ASSET_ID_KEY, out cachedIconAssetId, true);
		}

		/// <summary>
		/// Comparison for List.Sort that orders by ascending DisplayIndex: indexes 2 and 5 give -1,
		/// so the index-2 category comes first; equal indexes give 0.
		/// </summary>
		public static int DisplaySort(ShopCategoryDef a, ShopCategoryDef b)
		{
			return a.DisplayIndex < b.DisplayIndex ? -1 : (a.DisplayIndex == b.DisplayIndex ? 0 : 1);
		}

		public string DisplayNameId
		{
			get { return cachedDisplayNameId; }
		}

		public int DisplayIndex
		{
			get { return cachedDisplayIndex; }
		}

		public string IconAssetId
		{
			get { return cachedIconAssetId; }
		}
	}
}
