/*
 * Idle action for the visit screen: a drag start pushes a drag action seeded with the input
 * position, and mouse scroll zooms the world camera.
 */
using Core;
using Talrora.GameStates.World;

namespace Talrora.GameStates.Visit
{
	public class ViewOnlyAction : State<VisitState>
	{
		float mouseWheelZoomSpeed = .75f;
		float mouseWheelZoomTweenDuration = .15f;
		
		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			base.OnInputEvent(inputEvent, inputEventInfo);
			
			switch (inputEvent)
			{
				case InputEvents.DragBegin:
					// Pushed rather than changed, so this action stays beneath the drag on the
					// stack.
					stateMachine.PushState(
						new ViewOnlyDragAction(inputEventInfo),
						new PropertyContainer(
							"inputAnchor", inputEventInfo.Position,
							"cameraAnchor", UnityEngine.Vector3.zero
						)
					);
					break;
				case InputEvents.MouseScroll:
					// The scroll amount comes from Delta.x; a delta of 2 moves the distance by 2 ×
					// 0.75 = 1.5, tweened over 0.15 s.
					WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.Distance + inputEventInfo.Delta.x * mouseWheelZoomSpeed, mouseWheelZoomTweenDuration);
					break;
			}
		}
	}
}
