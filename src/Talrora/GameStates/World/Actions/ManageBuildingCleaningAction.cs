using Talrora.DataModel.Buildings;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a dirty building: swipe the muck off it; the building is then idle again (its "Muck" child goes).</summary>
	public class ManageBuildingCleaningAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.ShowBuildingSwipeMenu(building, building.Placeable.CachedTransform, OnBuildingMuckCleared);
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideBuildingSwipeMenu();
		}

		private void OnBuildingMuckCleared()
		{
			building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
			Complete();
		}
	}
}
