/*
 * Queues the popup named by "popupId" in stateData and completes when that popup reports back;
 * without a popupId it completes at once.
 */
namespace Talrora.GameStates.World.Actions
{
	using Talrora.Managers;
	using Talrora.UI.Popup;

	public class ShowFireAndForgetPopupAction : BaseAction
	{
		public ShowFireAndForgetPopupAction()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			string popupId;
			if (this.stateData.TryGet("popupId", out popupId))
			{
				// The same callback is passed for both outcomes, so either one ends the action.
				PopupManager.Queue.Push(popupId, CompleteCallback, CompleteCallback, this.stateData);
			}
			else
			{
				this.Complete();
			}
		}
		
		private void CompleteCallback(BasePopup popup)
		{
			this.Complete();
		}
	}
}
