namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a cow pasture: it has no menu, so the building is focused, jiggled and selected, then the action ends.</summary>
	public class ManageCowPastureBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Complete();
		}
	}
}
