namespace Talrora.GameStates.World.Actions
{
	/// <summary>A tap on the clubhouse opens the clan hub.</summary>
	public class ManageClanBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.OnGuildButtonClicked();
			Complete();
		}
	}
}
