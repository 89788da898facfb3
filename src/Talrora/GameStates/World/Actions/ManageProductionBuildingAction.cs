using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>Opens the production menu of the tapped building (queue goods, rush, collect).</summary>
	public class ManageProductionBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			if (!Owner.Container.ShowProductionBuildingMenu(building as ProductionBuilding, building.Placeable.CachedTransform))
			{
				Complete();
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideProductionBuildingMenu();
		}
	}
}
