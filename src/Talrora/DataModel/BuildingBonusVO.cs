using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// A building that has bonuses, with its bonus level and next requirement (null at the max level).
	/// </summary>
	public class BuildingBonusVO
	{
		public BuildingBonusVO(BaseBuilding building)
		{
			Building = building;
		}

		public BaseBuilding Building { get; private set; }
		public string BuildingId { get { return Building.Id; } }
		public int BonusLevel { get { return Building.Model.BuildingBonusLevel; } }
		public BuildingBonusReqVO NextRequirement { get { return BuildingBonusManager.FindNextBuildingBonusReqVO(Building); } }
	}
}
