/*
 * Provides a free-look debug camera for the world scene. Awake registers the instance, records the
 * starting position, rotation and field of view, and hides the camera. SetActive and Init look up
 * the DebugCameraUI under the "UI Root" object and rebind it to this camera. The reset and
 * copy-from-world-camera actions rebind it as well, so the FOV slider reflects the new values.
 * Zoom, MoveBy and RotateBy move the camera in its own local frame. SetFOV and Raycast map slider
 * values and screen points into camera and world space.
 */
namespace Talrora.GameStates.World
{
    using UnityEngine;

    public class DebugCamera : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it holds the most recently awakened instance.
        /// </summary>
        public static DebugCamera ActiveInstance;

        public Camera Camera
        {
            get
            {
                if (localCamera == null)
                {
                    // Depends on cachedTransform, so it must not be read before Awake has run.
                    // Awake assigns cachedTransform first for that reason.
                    localCamera = cachedTransform.GetComponent<Camera>();
                }
                return this.localCamera;
            }
        }

        public DebugCameraUI DebugCameraUI
        {
            get { return debugCameraUI; }
        }

        public RangeAttribute FOVRange
        {
            get { return fovRange; }
        }

        public Transform CachedTransform
        {
            get { return this.cachedTransform; }
        }
        private Transform cachedTransform;

        private Camera localCamera;
        private DebugCameraUI debugCameraUI;

        private Quaternion origRotation;
        private Vector3 origPosition;
        private float origFieldOfView;

        /// <summary>
        /// Bounds for SetFOV and the UI slider. A normalized value of 0 maps to 1 degree and 1 maps
        /// to 179 degrees.
        /// </summary>
        private RangeAttribute fovRange = new RangeAttribute(1, 179);

        public void Awake()
        {
            ActiveInstance = this;
            cachedTransform = transform;
            origPosition = cachedTransform.position;
            origRotation = cachedTransform.rotation;
            // These values are what Reset restores.
            origFieldOfView = Camera.fieldOfView;

            this.SetActive(false);
        }

        public void SetActive(bool active)
        {
            // Init runs first so the UI is found and synced before it is shown or hidden with the
            // camera.
            this.Init();

            this.gameObject.SetActive(active);

            if (this.debugCameraUI != null)
            {
                this.debugCameraUI.SetActive(active);
            }
        }

        public void Init()
        {
            if (this.debugCameraUI == null)
            {
                // The UI is searched for by object name, including inactive children. If no object
                // is found, the field stays null and later calls try the lookup again.
                var uiRoot = GameObject.Find("UI Root");
                if (uiRoot != null)
                {
                    this.debugCameraUI = uiRoot.transform.GetComponentInChildren<DebugCameraUI>(true);
                }
            }

            if (this.debugCameraUI != null)
            {
                // Runs on every call, so the slider and label are re-read from the current field
                // of view.
                this.debugCameraUI.Init(this);
            }
        }

        public void Reset()
        {
            cachedTransform.position = origPosition;
            cachedTransform.rotation = origRotation;
            Camera.fieldOfView = origFieldOfView;
            // Rebinding the UI updates the FOV slider to the restored value.
            this.Init();
        }

        public void SetToWorldCamera()
        {
            cachedTransform.position = WorldCamera.ActiveInstance.CachedTransform.position;
            cachedTransform.rotation = WorldCamera.ActiveInstance.CachedTransform.rotation;
            Camera.fieldOfView = WorldCamera.ActiveInstance.Camera.fieldOfView;
            this.Init();
        }

        public void Zoom(float delta)
        {
            float ZOOM_SPEED = 0.5f;
            // Moves along the view direction at half the input rate. For example, a delta of 4
            // moves the camera 2 units forward, and a negative delta moves it back.
            cachedTransform.position += cachedTransform.forward * delta * ZOOM_SPEED;
        }

        public void MoveBy(Vector2 delta)
        {
            // The offset lies in the camera's own right and up plane, so the view direction does
            // not change.
            cachedTransform.position += delta.x * cachedTransform.right + delta.y * cachedTransform.up;
        }

        public void RotateBy(Vector2 delta)
        {
            Quaternion qYaw = Quaternion.AngleAxis(-delta.x, Vector3.up); // left right
            Quaternion qPitch = Quaternion.AngleAxis(delta.y, Vector3.right); // up down

            // Both rotations are applied in local space. The result is then rebuilt from Euler
            // angles with roll set to 0 and pitch clamped to plus or minus 80 degrees.
            Quaternion newRot = cachedTransform.rotation * qPitch * qYaw;
            float clampedPitch = ClampAngle(newRot.eulerAngles.x, -80f, 80f);
            newRot = Quaternion.Euler(clampedPitch, newRot.eulerAngles.y, 0);
            cachedTransform.rotation = newRot;
        }

        private static float ClampAngle(float angle, float min, float max)
        {
            // eulerAngles.x is reported from 0 to 360, so a value such as 350 is shifted by 360 to
            // -10, which lies inside -80..80 and is kept. A value such as 200 becomes -160, which
            // is still outside. It is snapped to -80 because its wrapped distance to -80 is 80
            // while its distance to 80 is 120.
            if (min < 0 && max > 0 && (angle > max || angle < min))
            {
                angle -= 360;
                if (angle > max || angle < min)
                {
                    if (Mathf.Abs(Mathf.DeltaAngle(angle, min)) < Mathf.Abs(Mathf.DeltaAngle(angle, max)))
                        return min;
                    return max;
                }
            }
            else if (min > 0 && (angle > max || angle < min))
            {
                // For a range entirely above zero, negative angles are lifted by 360 before the
                // same nearest-bound snap.
                angle += 360;
                if (angle > max || angle < min)
                {
                    if (Mathf.Abs(Mathf.DeltaAngle(angle, min)) < Mathf.Abs(Mathf.DeltaAngle(angle, max)))
                        return min;
                    return max;
                }
            }

            if (angle < min) return min;
            if (angle > max) return max;
            return angle;
        }

        public void SetFOV(float normalizedFOV)
        {
            // Mathf.Lerp clamps its input, so for example 0.5 gives 90 degrees and values outside
            // 0..1 stop at 1 or 179.
            Camera.fieldOfView = Mathf.Lerp(this.FOVRange.min, this.FOVRange.max, normalizedFOV);
        }

        public Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition)
        {
            // This is the horizontal ground plane at y = 0.
            Plane hitPlane = new Plane(Vector3.up, 0.0f);

            Ray ray = Camera.ScreenPointToRay(screenPosition);
            float distance;
            // Plane.Raycast returns false for rays parallel to the plane or pointing away from it,
            // and then the caller's default is returned.
            if (!hitPlane.Raycast(ray, out distance))
            {
                return defaultPosition;
            }
            return ray.origin + ray.direction * distance;
        }
    }
}
