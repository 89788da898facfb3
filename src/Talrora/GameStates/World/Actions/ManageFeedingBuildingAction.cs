namespace Talrora.GameStates.World.Actions
{
	/// <summary>
	/// The feeding building: the feeding menu, where fish are fed to the kittens to raise the building bonuses
	/// ("centerOnBuildingId" names the bonus building to show first). Closing the menu completes the action.
	/// </summary>
	public class ManageFeedingBuildingAction : ManageBuildingAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Core.AssetManager.AssetManager.Instance.LoadAssetSync(FeedingMenu.ASSET_ID);
			FeedingMenu feedingMenu = Owner.Container.CreateFeedingMenu();
			feedingMenu.Init(Complete, stateData.Get<string>("centerOnBuildingId"));
			feedingMenu.Show();
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.DestroyFeedingMenu();
		}
	}
}
