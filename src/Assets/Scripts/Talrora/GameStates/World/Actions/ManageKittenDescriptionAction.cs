/*
 * Focuses the camera on the kitten from stateData and pushes KittenClickedAction onto the kitten.
 * After the camera's default tween duration, it shows the kitten's description menu. Any input
 * completes the action; OnExit hides the menu, pops the kitten state it pushed, and cancels the
 * delayed call in case the menu has not appeared yet.
 */
namespace Talrora.GameStates.World.Actions
{
	using UnityEngine;
	using Core;
	using Talrora.Managers;

	public class ManageKittenDescriptionAction : BaseAction
	{
		private Kitten kitten;

		public ManageKittenDescriptionAction() : base()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			this.kitten = this.stateData.Get<Kitten>("kitten");
			// Pushed rather than changed, so the PopState in OnExit returns the kitten to its
			// earlier state.
			this.kitten.StateMachine.PushState(new Talrora.GameStates.World.Actions.KittenClickedAction(), null);

			// Focus on camera onto kitten
			WorldCamera.ActiveInstance.FocusOnTarget(this.kitten.TrackingNode.position);

			// Show the Kitten's menu once the camera is on top of him
			DelayedCallController.DelayCall(WorldCamera.ActiveInstance.DefaultTweenDuration, this.OnCameraReachedKitten);
		}

		public override void OnExit()
		{
			base.OnExit();

			this.Owner.Container.HideKittenDescriptionMenu();
			this.kitten.StateMachine.PopState();

			// Cancelling the call stops the menu from appearing after the action has ended early.
			DelayedCallController.CancelCall(this.OnCameraReachedKitten);
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			this.Complete();
		}

		private void OnCameraReachedKitten()
		{
			this.Owner.Container.ShowKittenDescriptionMenu(this.kitten);
		}
	}
}
