/*
 * Binds the debug camera's on-screen panel to a DebugCamera through NGUI widgets. Init finds the
 * FOV slider and its value label by child path and loads them from the camera's current field of
 * view. Button and slider callbacks forward to the camera's reset, copy-from-world-camera and
 * SetFOV methods. The two checkboxes set a single translate-or-rotate flag from opposite sides,
 * and the exit button raises an event for subscribers.
 */
namespace Talrora.GameStates.World
{
    using System;
    using Core;
    using UnityEngine;
    using UI;

    public class DebugCameraUI : MonoBehaviour
    {
        private Transform cachedTranform;
        private DebugCamera debugCamera;

        private UISlider fovSlider;
        private UILabel fovValueLabel;

        // TOUCH will drag/translate the camera, otherwise pan/rotate
        private bool shouldDragTranslate = true;
        public bool ShouldDragTranslate
        {
            get { return this.shouldDragTranslate; }
        }

        public event System.Action OnExitDebugCameraEvent;

        public void Init(DebugCamera debugCamera)
        {
            cachedTranform = transform;
            this.debugCamera = debugCamera;

            fovSlider = GameObjectUtils.FindChildComponent<UISlider>(this.cachedTranform, "FOVSlider");
            fovValueLabel = GameObjectUtils.FindChildComponent<UILabel>(this.cachedTranform, "FOVSlider/Thumb/ValueLabel");
            // The current field of view is converted back to 0..1 over the camera's range. For
            // example, 60 degrees gives (60 - 1) / 178, about 0.33.
            fovSlider.value = Mathf.InverseLerp(debugCamera.FOVRange.min, debugCamera.FOVRange.max, debugCamera.Camera.fieldOfView);
            // N0 formats the number with no decimal places.
            fovValueLabel.text = debugCamera.Camera.fieldOfView.ToString("N0");
        }

        public void SetActive(bool active)
        {
            this.gameObject.SetActive(active);
        }

        public void OnExitButtonClicked()
        {
            if (this.OnExitDebugCameraEvent != null)
            {
                this.OnExitDebugCameraEvent();
            }
        }

        public void OnResetButtonClicked()
        {
            this.debugCamera.Reset();
        }

        public void OnSetToWorldCameraButton()
        {
            this.debugCamera.SetToWorldCamera();
        }

        public void OnFOVSliderValueChanged(float value)
        {
            this.debugCamera.SetFOV(value);
            this.fovValueLabel.text = this.debugCamera.Camera.fieldOfView.ToString("N0");
        }

        public void OnTranslateCheckbox()
        {
            // UIToggle.current is the toggle raising this callback. The translate box stores its
            // value directly, while the rotate box stores the inverse.
            this.shouldDragTranslate = UIToggle.current.value;
        }

        public void OnRotateCheckbox()
        {
            this.shouldDragTranslate = !UIToggle.current.value;
        }
    }
}
