/*
 * Holds the building upgrade curve def and finds the next upgrade entry for a building group. It
 * does this by reading the tier of the group's storage building and matching the following tier in
 * the curve. LoadDefs must run before any lookup, because the def field starts out null.
 */
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;

namespace Talrora.Managers
{
	public class BuildingUpgradeManager
	{
		// where an upgrade was bought from (analytics)
		public enum ClickLocation
		{
			Storage
		}

		private static BuildingUpgradesCurveDef buildingUpgradesDef;
		public static BuildingUpgradesCurveDef BuildingUpgradesDef
		{
			get { return buildingUpgradesDef; }
		}

		public static void LoadDefs()
		{
			buildingUpgradesDef = new BuildingUpgradesCurveDef("buildingupgradescurve");
		}

		public static void Dispose()
		{

		}
		
		public static BuildingUpgradesCurveDef.BuildingUpgradeCurveEntry GetNextUpgradeEntryForBuildingGroup(string buildingGroup)
		{
			if (!buildingUpgradesDef.BuildingUpgradeEntriesMap.ContainsKey(buildingGroup))
			{
				return null;
			}

			StorageBuilding existingBuilding = BuildingManager.GetStorageBuildingByGroup(buildingGroup);

			if (existingBuilding == null)
			{
				return null;
			}

			// For example, a storage building at tier 2 makes this 3, and the first entry for the
			// group with Tier 3 is returned. If no entry matches, the result is null.
			int nextBuildingTier = existingBuilding.Model.Tier + 1;

			foreach (BuildingUpgradesCurveDef.BuildingUpgradeCurveEntry entry in buildingUpgradesDef.BuildingUpgradeEntriesMap[buildingGroup])
			{
				if (entry.Tier == nextBuildingTier)
				{
					return entry;
				}
			}

			return null;
		}
	}
}
