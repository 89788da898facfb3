/*
 * Reads one kitten bonus entry from kittenbonuses.<id>: the building types it applies to, and
 * bonus percentages keyed by level. Both are cached in the constructor.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Talrora.DataModel
{
	public class KittenBonusDef : BaseDefinition
	{
		public const string CONFIG_PATH = "kittenbonuses";
		public const string BUILDING_TYPES_KEY = "buildingtypes";
		public const string INCREMENT_LEVEL_KEY = "incrementlevel{0}";
		public const string INCREMENT_PERCENTAGE_KEY = "incrementpercentage{0}";

		string[] cachedBuildingTypes;
		Dictionary<int, float> cachedBonusIncrements = new Dictionary<int, float>();

		public KittenBonusDef (string id) : base(id)
		{
			this.id = id;
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData ()
		{
			string buildingTypes;
			TryGetConfigProperty<string>(BUILDING_TYPES_KEY,out buildingTypes, true);
			if(!string.IsNullOrEmpty(buildingTypes))
			{
				buildingTypes = StringUtils.RemoveSpacesFromString(buildingTypes);
				// Spaces are stripped before splitting, so "farm, mill" yields ["farm","mill"]. A
				// missing or empty value gives an empty array, never null.
				cachedBuildingTypes = buildingTypes.Split(new char[]{','});
			}
			else
			{
				cachedBuildingTypes = new string[]{};
			}


			int increasedLevel = 1;

			// Pairs are read as incrementlevel1/incrementpercentage1, then 2, and so on, stopping
			// at the first index that lacks either key. The level value read, not the index,
			// becomes the dictionary key, so a repeated level throws.
			while(true)
			{
				int level;
				float increment;
				string levelKey = string.Format(INCREMENT_LEVEL_KEY, increasedLevel);
				string incrementKey = string.Format(INCREMENT_PERCENTAGE_KEY, increasedLevel);
				if(!TryGetConfigProperty<int>(levelKey, out level, true)
					|| !TryGetConfigProperty<float>(incrementKey, out increment, true))
				{
					break;
				}
				cachedBonusIncrements.Add(level, increment);
				increasedLevel ++;
			}
		}

		public string[] BuildingTypes{get{return cachedBuildingTypes;}}
		public Dictionary<int, float> BonusIncrements{get{return cachedBonusIncrements;}}
	}
}
