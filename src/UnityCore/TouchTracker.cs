/*
 * Tracks a touch against this GameObject's collider and turns it into touched, dragged, held,
 * clicked and released events. Update runs a small state machine on the touching flag. A Began
 * phase whose raycast hits the collider starts tracking. Each later frame checks Ended first, then
 * Moved, then the hold timer. The static helpers read mouse button 0 in the editor and
 * Input.touches elsewhere. They hit-test through the camera NGUITools finds for the collider's
 * layer.
 */
using UnityEngine;

using Core;

namespace Core
{
    public class TouchTracker : MonoBehaviour
    {

        #region Delegates and Events
        /// <summary>
        /// Positions passed to the events are screen coordinates in pixels, as reported by Input.
        /// </summary>
        public delegate void TouchDelegate(TouchTracker touchTracker, Vector2 screenTouchPosition);
        /// <summary>
        /// delta is the movement since the previous Moved frame, not since the touch began.
        /// </summary>
        public delegate void DraggedDelegate(TouchTracker touchTracker, Vector2 delta, Vector2 screenTouchPosition);
        public event TouchDelegate TouchedEvent, ReleasedEvent, ClickedEvent, HeldEvent;
        public event DraggedDelegate DraggedEvent;
        #endregion
        //----------------------------------------------------------------------
        #region Private fields
        private bool touching;
        /// <summary>
        /// Hold timing is measured in Time.fixedTime seconds from the Began frame.
        /// </summary>
        private float holdStartTime;
        private bool holdEventDispatched;
        /// <summary>
        /// Once set, this stays set until the next touch begins, and it suppresses both the click
        /// and the hold events.
        /// </summary>
        private bool dragThresholdBroken;
        private Vector2 initialTouchPosition;
        private Vector2 lastFrameTouchPosition;
        private Vector2 totalTouchDelta;
        private Vector2 touchLocation;
        #endregion
        //------------------------------------------------------------------------
        #region Exposed public variables
        [SerializeField]
        public float HoldTime = 0.1f;
        /// <summary>
        /// A distance in screen pixels from the initial touch. At the default 0, any movement
        /// breaks it. It is compared squared: with 10, a move of (6,8) gives 100, which is not over
        /// 100, while (6,9) gives 117 and starts dragging.
        /// </summary>
        [SerializeField]
        public float DragThreshold;
        /// <summary>
        /// Clears only the flags. Positions and the hold start are reset when the next touch
        /// begins. Unity also invokes Reset in the editor when the component is added or reset.
        /// </summary>
        public void Reset()
        {
            this.touching = false;
            this.holdEventDispatched = false;
            this.dragThresholdBroken = false;
        }
        #endregion
        //------------------------------------------------------------------------
        #region overied methods
        private void Update()
        {
            //Start tracking the touch
            if (!this.touching && TouchTracker.HasTouchPhaseOccurred(TouchPhase.Began, out this.touchLocation))
            {
                //does it touch the object if it has a collider on it
                if (TouchTracker.TouchHitObject(gameObject.GetComponent<UnityEngine.Collider>(), this.touchLocation))
                {
                    // Both positions start at the touch point, so the first drag delta is measured
                    // from where the touch began.
                    this.initialTouchPosition = this.lastFrameTouchPosition = this.touchLocation;
                    this.totalTouchDelta = Vector2.zero;
                    this.dragThresholdBroken = false;
                    this.holdEventDispatched = false;
                    this.holdStartTime = Time.fixedTime;

                    this.touching = true;

                    // Touched fires only when the Began point hits this object's own Collider. A
                    // Collider on the same GameObject is required, because TouchHitObject
                    // dereferences it.
                    if (this.TouchedEvent != null) this.TouchedEvent(this, this.touchLocation);
                }
            }
            else if (this.touching)
            {
                //Check for a release
                if (TouchTracker.HasTouchPhaseOccurred(TouchPhase.Ended, out this.touchLocation))
                {
                    //stop tracking the touch
                    this.touching = false;

                    // On release, a click needs both an undragged touch and a release point that
                    // still hits the collider. Released always fires after any click.
                    this.initialTouchPosition = this.touchLocation;
                    this.totalTouchDelta = Vector2.zero;

                    //dispatch a click event if the touch did not break the drag threshold
                    if (!this.dragThresholdBroken && TouchTracker.TouchHitObject(gameObject.GetComponent<UnityEngine.Collider>(), this.touchLocation))
                    {
                        //dispatch a clicked event
                        if (this.ClickedEvent != null)
                            this.ClickedEvent(this, this.touchLocation);
                    }

                    //dispatch a release event
                    if (this.ReleasedEvent != null)
                        this.ReleasedEvent(this, this.touchLocation);
                }
                //calculate dragging
                else if (TouchTracker.HasTouchPhaseOccurred(TouchPhase.Moved, out this.touchLocation))
                {
                    //keep track of the total touch delta
                    this.totalTouchDelta = this.touchLocation - this.initialTouchPosition;

                    //       break the drag threshold once the touch has moved far enough from its start
                    if (!this.dragThresholdBroken && this.totalTouchDelta.sqrMagnitude > DragThreshold * DragThreshold)
                        this.dragThresholdBroken = true; //   once the threshold is broken, drag events are dispatched for every movement

                    // Example: initial (100,100), last frame (110,100), now (115,104).
                    // totalTouchDelta is (15,4), and Dragged receives delta (5,4).
                    if (this.dragThresholdBroken && this.DraggedEvent != null)
                        this.DraggedEvent(this, this.touchLocation - this.lastFrameTouchPosition, this.touchLocation);

                    //keep track of the last location for the next frame
                    this.lastFrameTouchPosition = this.touchLocation;
                }

                //check for a hold event
                if (this.touching && !this.dragThresholdBroken && !this.holdEventDispatched && (Time.fixedTime - this.holdStartTime > this.HoldTime))
                {
                    // The hold check follows the release check, so a release frame has already
                    // cleared touching and cannot fire Held. Held fires at most once per touch,
                    // after HoldTime (0.1 s by default) without a drag.
                    this.holdEventDispatched = true;

                    if (this.HeldEvent != null)
                    {
                        // The hold position comes from GetTouchLocation, which is the mouse or the
                        // first touch, rather than from the tracked touchLocation.
                        this.HeldEvent(this, TouchTracker.GetTouchLocation());
                    }
                }

            }
        }
        #endregion
        //------------------------------------------------------------------------
        #region Public Static methods
        public static bool HasTouchPhaseOccurred(TouchPhase phase, out Vector2 screenPosition)
        {
            // In the editor only Began, Ended and Moved can be reported, from mouse button 0 and
            // mouse axis movement. Stationary and Canceled always return false there.
            if (Application.isEditor)
            {
                //checks mouse phase
                if ((phase == TouchPhase.Began && Input.GetMouseButtonDown(0)) ||
                    (phase == TouchPhase.Ended && Input.GetMouseButtonUp(0)))
                {
                    screenPosition = Input.mousePosition;
                    return true;
                }

                //if theres mouse movement and the phase is moved then return true
                else if (phase == TouchPhase.Moved && (Mathf.Abs(Input.GetAxis("Mouse X")) > 0.0f || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.0f))
                {
                    // moved
                    screenPosition = Input.mousePosition;
                    return true;
                }
            }
            else
            {
                // On device, the first touch in any finger order whose phase matches wins, so any
                // finger can satisfy the check.
                foreach (Touch touch in Input.touches)
                {
                    if (touch.phase == phase)
                    {
                        screenPosition = touch.position;
                        return true;
                    }
                }
            }

            // The out position is zero whenever the phase did not occur. Update relies on this
            // return value, not on the position.
            screenPosition = Vector2.zero;
            return false;
        }

        public static Vector2 GetTouchLocation()
        {
            if (Application.isEditor)
            {
                // In the editor this returns the mouse position even when no button is held.
                return Input.mousePosition;
            }
            else if (Input.touches.Length > 0)
            {
                return Input.touches[0].position;
            }
            else
            {
                return Vector2.zero;
            }
        }

        public static bool HasTouchOccurredThisFrame()
        {
            if (Application.isEditor)
            {
                return Input.GetMouseButtonDown(0);
            }
            // On device this is true while any touch exists in any phase, whereas the editor
            // branch is true only on the frame the button goes down.
            return Input.touches.Length > 0;
        }

        //------------------------------------------------------------------------
        #region overloaded static methods
        public static bool HasTouchPhaseOccurred(TouchPhase phase)
        {
            Vector2 unused;
            return TouchTracker.HasTouchPhaseOccurred(phase, out unused);
        }

        public static bool HasTouchPhaseOccurredForLayer(TouchPhase phase, int layer)
        {
            Vector2 touchPos;
            if (TouchTracker.HasTouchPhaseOccurred(phase, out touchPos))
            {
                // Uses the camera NGUITools finds for the layer to turn the screen point into a
                // ray.
                Camera touchingCamera = NGUITools.FindCameraForLayer(layer);

                Ray touchRay = touchingCamera.ScreenPointToRay(touchPos);
                RaycastHit touchRayHit;

                // The mask 1 << layer restricts the raycast to that layer; layer 8 gives mask 256.
                // Any collider on the layer counts as a hit.
                if (Physics.Raycast(touchRay.origin, touchRay.direction, out touchRayHit, float.PositiveInfinity, 1 << layer))
                {
                    return true;
                }
            }
            return false;

        }

        public static bool TouchHitObject(Collider target, Vector3 touchPos)
        {
            // The Vector2 touch position widens to a Vector3 with z 0 before ScreenPointToRay.
            Camera touchingCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);

            Ray touchRay = touchingCamera.ScreenPointToRay(touchPos);
            RaycastHit touchRayHit;

            // Only the nearest hit on the target's layer is checked. Another collider on the same
            // layer in front of the target makes this false.
            if (Physics.Raycast(touchRay.origin, touchRay.direction, out touchRayHit, float.PositiveInfinity, 1 << target.gameObject.layer) && touchRayHit.collider == target)
            {
                return true;
            }
            return false;
        }

        public static bool TouchHitObject(Collider target, Ray inputRay)
        {
            RaycastHit touchRayHit;

            // Same nearest-hit test as above, but with a ray the caller has already built.
            if (Physics.Raycast(inputRay.origin, inputRay.direction, out touchRayHit, float.PositiveInfinity, 1 << target.gameObject.layer) && touchRayHit.collider == target)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
#endregion
