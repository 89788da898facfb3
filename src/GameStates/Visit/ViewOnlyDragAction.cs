/*
 * Camera drag state that hands its first DragBegin and every later input event and update to a
 * CameraDragHelper, and completes itself when the helper raises Completed.
 */
using System;
using Core;
using gs;
using Talrora.GameStates.World;
using Talrora.Utils;

namespace Talrora.GameStates.Visit
{
	public class ViewOnlyDragAction : State<VisitState>
	{
		private CameraDragHelper helper;
		
		public ViewOnlyDragAction(InputManager.InputEventInfo eventInfo)
		{
			helper = new CameraDragHelper();
			helper.Completed += (object sender, EventArgs e) =>
			{
				Complete();
			};
			// The DragBegin that caused the push is replayed here, since this state only receives
			// events after it exists.
			helper.AddInputEvent(InputEvents.DragBegin, eventInfo);
		}
		
		public override void Update(float elapsed)
		{
			base.Update(elapsed);
			helper.Update(elapsed);
		}
		
		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo)
		{
			base.OnInputEvent(inputEvent, eventInfo);
			helper.AddInputEvent(inputEvent, eventInfo);
		}
	}
}
