namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a repaired building: it goes back to idling (effect, trackers, quest checks).</summary>
	public class ManageRepairedBuildingAction : ManageBuildingAction
	{
		protected override bool ShouldJiggle { get { return false; } }

		public override void OnEnter()
		{
			base.OnEnter();

			building.FinishBuildingRepair();
			Complete();
		}
	}
}
