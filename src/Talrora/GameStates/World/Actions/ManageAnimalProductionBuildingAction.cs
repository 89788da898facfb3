using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>Opens the animal production menu of the tapped building (feed the ingredient, rush, collect).</summary>
	public class ManageAnimalProductionBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			if (!Owner.Container.ShowAnimalProductionBuildingMenu(building as ProductionBuilding, building.Placeable.CachedTransform))
			{
				Complete();
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideAnimalProductionBuildingMenu();
		}
	}
}
