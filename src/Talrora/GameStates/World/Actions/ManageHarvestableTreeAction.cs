using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>Opens the fruit tree menu: drag the collector over the fruits to harvest them.</summary>
	public class ManageHarvestableTreeAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.ShowHarvestableTreeBuildingMenu(building as HarvestableTreeBuilding, building.Placeable.CachedTransform);
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideHarvestableTreeBuildingMenu();
		}
	}
}
