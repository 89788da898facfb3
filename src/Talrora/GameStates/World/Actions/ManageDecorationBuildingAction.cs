namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on a decoration: it has no menu, so the building is focused, jiggled and selected, then the action ends.</summary>
	public class ManageDecorationBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Complete();
		}
	}
}
