/*
 * Wraps a CameraDragHelper for the length of one drag. It seeds the helper with the DragBegin
 * event that created the action, forwards every later input event and frame update to it, and
 * completes when the helper raises Completed.
 */
using Core;
using gs.data;

namespace Talrora.GameStates.World.Actions {
    public class DragCameraAction : BaseAction {
        private CameraDragHelper helper;

        public DragCameraAction(InputManager.InputEventInfo eventInfo) {
            helper = new CameraDragHelper();
            // The helper decides when the drag ends; this action just completes in response.
            helper.Completed += (sender, e) => Complete();
            helper.AddInputEvent(InputEvents.DragBegin, eventInfo);
        }

        public override void OnEnter() {
            base.OnEnter();

            // Lets this action take world zoom input while the drag is active.
            handlesWorldZoom = true;
        }

        public override void Update(float elapsed) {
            base.Update(elapsed);

            helper.Update(elapsed);
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo) {
            base.OnInputEvent(inputEvent, eventInfo);

            helper.AddInputEvent(inputEvent, eventInfo);
        }
    }
}
