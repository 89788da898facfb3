/*
 * Debug camera mode: on entry it hides buttons and HUD, swaps the world camera for the debug
 * camera, and completes when the debug UI raises its exit event. OnExit undoes each of those
 * steps, including the event subscription. Input becomes camera control: a two-finger pinch or the
 * mouse scroll zooms, and drags move or rotate depending on the touch id and a UI toggle.
 */
using Core;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {

    public class DebugCameraAction : BaseAction {
        /// <summary>
        /// The negative multipliers invert the camera's response relative to the input delta.
        /// </summary>
        private float pinchZoomModifier = -0.5f;
        private float scrollZoomModifier = 10f;
        private float moveByModifier = -0.1f;
        private float rotateByModifier = -0.25f;

        public override void OnEnter() {
            base.OnEnter();

            Owner.Container.HideButtons(false);
            Owner.Container.HideHud(true, true, true);

            WorldCamera.ActiveInstance.gameObject.SetActive(false);
            DebugCamera.ActiveInstance.SetActive(true);
            // This handler must be removed in OnExit, which it is, or a later exit event would
            // complete this state again.
            DebugCamera.ActiveInstance.DebugCameraUI.OnExitDebugCameraEvent += Complete;
        }

        public override void OnExit() {
            base.OnExit();

            Owner.Container.ShowHud(true, false);
            DebugCamera.ActiveInstance.DebugCameraUI.OnExitDebugCameraEvent -= Complete;
            DebugCamera.ActiveInstance.SetActive(false);
            WorldCamera.ActiveInstance.gameObject.SetActive(true);
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo) {
            base.OnInputEvent(inputEvent, inputEventInfo);

            // Pinch zoom runs for any input event while two or more touches are down. Example:
            // fingers moving from 100 to 120 pixels apart give 100 - 120 = -20, times -0.5, so a
            // zoom of 10.
            if (Input.touchCount >= 2) {
                Touch t0 = Input.touches[0];
                Touch t1 = Input.touches[1];

                Vector2 t0Prev = t0.position - t0.deltaPosition;
                Vector2 t1Prev = t1.position - t1.deltaPosition;

                float prevDist = (t0Prev - t1Prev).magnitude;
                float dist = (t0.position - t1.position).magnitude;

                float zoomMagnitude = prevDist - dist;

                DebugCamera.ActiveInstance.Zoom(zoomMagnitude * pinchZoomModifier);
            }

            switch (inputEvent) {
                case InputEvents.DragUpdate:
                    int currentTouchId = InputManager.Instance.CurrentTouchId;
                    // For touch id -1 or a single active touch, the UI toggle decides between
                    // moving and rotating.
                    if (currentTouchId == -1 ||
                        (currentTouchId > -1 && InputManager.Instance.ActiveTouchCount == 1)) {
                        if (DebugCamera.ActiveInstance.DebugCameraUI.ShouldDragTranslate) {
                            DebugCamera.ActiveInstance.MoveBy(inputEventInfo.Delta * moveByModifier);
                        }
                        else {
                            DebugCamera.ActiveInstance.RotateBy(inputEventInfo.Delta * rotateByModifier);
                        }
                    }
                    else if (currentTouchId == -2) {
                        DebugCamera.ActiveInstance.RotateBy(inputEventInfo.Delta * rotateByModifier);
                    }
                    else if (currentTouchId == -3) {
                        DebugCamera.ActiveInstance.MoveBy(inputEventInfo.Delta * moveByModifier);
                    }
                    break;
                case InputEvents.MouseScroll:
                    // Only the x component of the delta is used as the scroll amount.
                    DebugCamera.ActiveInstance.Zoom(inputEventInfo.Delta.x * scrollZoomModifier);
                    break;
            }
        }
    }
}
