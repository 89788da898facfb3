/*
 * Reads a terrain category's display name id and display index from "terraincategories.<id>" at
 * construction, logging an error when the name id is missing. DisplaySort orders categories by
 * ascending index.
 */
using UnityEngine;
using Talrora.Managers;

namespace Talrora.DataModel
{
	public class TerrainCategoryDef : BaseDefinition
	{
        private string cachedDisplayNameId;
        private int cachedDisplayIndex;

        public const string CONFIG_PATH = "terraincategories";
        public const string DISPLAY_NAME_ID_KEY = "displaynameid";
        public const string DISPLAY_INDEX_KEY = "displayindex";

        public TerrainCategoryDef(string id) : base(id)
		{
			this.fullConfigPath = TerrainCategoryDef.CONFIG_PATH + "." + id;
			CacheGSData();
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<TerrainCategoryDef>();

		protected override void CacheGSData () 
		{
			base.CacheGSData();

			if(!TryGetConfigProperty<string>(TerrainCategoryDef.DISPLAY_NAME_ID_KEY, out cachedDisplayNameId, true))
			{
				logger.Error("Item {0} has invalid display name id.", id);
			}

			TryGetConfigProperty<int>(TerrainCategoryDef.DISPLAY_INDEX_KEY, out cachedDisplayIndex, true);
		}

        /// <summary>
        /// Returns -1, 0 or 1 by comparing DisplayIndex, for use with List.Sort; categories with
        /// indexes 4 and 1 give 1, which places the index-1 category first.
        /// </summary>
        public static int DisplaySort(TerrainCategoryDef a, TerrainCategoryDef b)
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
	}
}
