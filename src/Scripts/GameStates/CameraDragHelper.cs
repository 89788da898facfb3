/*
 * Turns one- and two-finger touch drags into camera panning and pinch zooming, and plays a
 * decaying fling when the last finger lifts. Input events add and remove touch ids. Each frame,
 * Update recomputes the touch centroid and finger spacing through UpdateDrag, then either changes
 * the camera distance (two touches) or shifts the look-at point by the centroid's world-space
 * movement (one touch). While moving it builds a friction-damped dragVelocity or pinchVelocity,
 * which Fling replays for a bounded number of steps to pick an eased target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talrora.GameStates.World;
using Core;

namespace Talrora.GameStates
{
    public class CameraDragHelper
    {
        public const int MAX_FLING_STEPS = 10;
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler Completed = delegate {};

        private Vector2           previousScreenCentroid;
        private Vector2           currentScreenCentroid;
        private float             previousDist;
        private float             currentDist;
        /// <summary>
        /// Pan momentum per frame, decayed by DragFriction and replayed by Fling; it is zeroed
        /// during pinches, sharp turns and clamping.
        /// </summary>
        private Vector3           dragVelocity;
        private float             pinchVelocity;
        /// <summary>
        /// Time of the latest two-finger frame; PinchComplete compares against it, so a release
        /// soon after a pinch gets a zoom fling instead of a pan fling.
        /// </summary>
        private float             lastPinchTime;
        private List<int>         touchIds = new List<int>();

        public CameraDragHelper()
        {
        }

        private bool IsDragZoomComplete { get { return touchIds.Count == 0; } }

        public void Update(float elapsed)
        {
            if (touchIds.Count > 0)
            {
                // Shifts the current centroid into the previous slot first, so the deltas below
                // cover just this frame.
                UpdateDrag();

                if (touchIds.Count == 2)
                {
                    // Drops pan momentum so a pan fling cannot start from velocity gathered before
                    // the pinch.
                    lastPinchTime = Time.time;
                    dragVelocity = Vector3.zero;

                    float deltaDist = currentDist - previousDist;

                    float cameraDist = WorldCamera.ActiveInstance.Distance + (deltaDist * WorldCamera.ActiveInstance.PinchZoomSpeed);
                    WorldCamera.ActiveInstance.SetCameraDistance(cameraDist, 0.01f, true, false);

                    // Mathf.Sign returns 1 for zero, so a zero delta counts as positive; a
                    // reversal of pinch direction discards the old momentum.
                    if (Mathf.Sign(deltaDist) != Mathf.Sign(pinchVelocity))
                    {
                        pinchVelocity = 0f;
                    }

                    // Example: with friction 0.5, velocity 2 and a delta of 1, the velocity
                    // becomes 2 * 0.5 + 1 = 2.
                    pinchVelocity *= WorldCamera.ActiveInstance.PinchFriction;
                    pinchVelocity += deltaDist;

                    if (Mathf.Approximately(pinchVelocity, 0f))
                    {
                        pinchVelocity = 0;
                    }
                }
                else if (touchIds.Count == 1)
                {
                    // Once PinchCompleteDelay has passed since the last two-finger frame, pinch
                    // momentum is cleared and the distance snapped, and this repeats on each later
                    // one-finger frame.
                    if (PinchComplete())
                    {
                        pinchVelocity = 0f;

                        WorldCamera.ActiveInstance.SnapDistanceToScroll();
                    }

                    // Translation is previous minus current world point, so the look-at moves
                    // against the finger and the ground point under the finger stays under it.
                    Vector3 previousPos   = WorldCamera.ActiveInstance.Raycast(previousScreenCentroid, Vector3.one);
                    Vector3 currentPos    = WorldCamera.ActiveInstance.Raycast(currentScreenCentroid, Vector3.one);
                    Vector3 translation   = previousPos - currentPos;
                    Vector3 newLookAtPos  = WorldCamera.ActiveInstance.LookAtPosition + translation;

                    WorldCamera.ActiveInstance.SetLookAtPosition(newLookAtPos, 0f);

                    // Calculate velocity for possible fling at end of drag.
                    dragVelocity *= WorldCamera.ActiveInstance.DragFriction;
                    // Example: with DragFriction 0.8, velocity (1,0,0) and translation (1,0,0),
                    // the velocity becomes (1.8,0,0).
                    dragVelocity += translation;

                    // If we are traveling in a different direction than dragVelocity, that means we have a sharp turn,
                    // in which case we reset the velocity so the flick only occurs in the direction we finish moving in.
                    if (!Mathf.Approximately(0f, translation.magnitude))
                    {
                        float dragAngle = Vector3.Angle(translation, dragVelocity);
                        if (dragAngle > WorldCamera.ActiveInstance.DragAngleCutoff)
                        {
                            dragVelocity = Vector3.zero;
                        }
                    }

                    // Sometimes the lookAt cannot move at its calculated speed, because its point is already clamped to some edge,
                    // it this cas we also want to reset the drag velocity.
                    if (newLookAtPos != WorldCamera.ActiveInstance.LookAtPosition)
                    {
                        dragVelocity = Vector3.zero;
                    }

                    // Small x and z residues are zeroed so a near-still finish gives no fling; y
                    // is left as is.
                    if (Mathf.Approximately(dragVelocity.x, 0f))
                    {
                        dragVelocity.x = 0f;
                    }

                    if (Mathf.Approximately(dragVelocity.z, 0f))
                    {
                        dragVelocity.z = 0f;
                    }
                }
            }
        }

        public void AddInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo)
        {
            switch (inputEvent)
            {
            case InputEvents.DragBegin:
                OnNewDrag(eventInfo);
                break;

            case InputEvents.DragEnd:
                // The touch is removed before the check, so the fling and Completed happen only
                // when the last finger lifts; lifting one of two fingers returns to panning.
                OnDragEnd();
                if (IsDragZoomComplete)
                {
                    Fling();
                    Completed(this, EventArgs.Empty);
                }
                break;
            }
        }

        private void OnNewDrag(InputManager.InputEventInfo eventInfo)
        {
            // A third finger is ignored, and its later DragEnd finds no id to remove.
            if (touchIds.Count < 2)
            {
                touchIds.Add(UICamera.currentTouchID);
                // Rebases the centroid on the new finger set at once, so the next Update compares
                // centroids of the same fingers and the camera does not jump.
                UpdateDrag();
            }
        }

        private void OnDragEnd()
        {
            touchIds.Remove(UICamera.currentTouchID);
            // Same rebasing as in OnNewDrag, for the remaining fingers.
            UpdateDrag();
        }

        private void UpdateDrag()
        {
            previousScreenCentroid = currentScreenCentroid;
            currentScreenCentroid = Vector2.zero;

            foreach (var touchId in touchIds)
            {
                UICamera.MouseOrTouch touch = UICamera.GetTouch(touchId);

                // NGUI can sometimes return a null touch.
                if (touch != null)
                {
                    currentScreenCentroid += touch.pos;
                }
            }

            currentScreenCentroid /= (float)touchIds.Count;

            if (touchIds.Count == 2)
            {
                UICamera.MouseOrTouch touch0 = UICamera.GetTouch(touchIds[0]);
                UICamera.MouseOrTouch touch1 = UICamera.GetTouch(touchIds[1]);

                // NGUI can sometimes return null touch.
                if (touch0 != null && touch1 != null)
                {
                    // Spacing is measured between world hit points, not pixels; the previous
                    // spacing is rebuilt from each touch's pos plus delta.
                    previousDist = Vector3.Distance(WorldCamera.ActiveInstance.Raycast(touch0.pos + touch0.delta, Vector3.zero), WorldCamera.ActiveInstance.Raycast(touch1.pos + touch1.delta, Vector3.zero));
                    currentDist = Vector3.Distance(WorldCamera.ActiveInstance.Raycast(touch0.pos, Vector3.zero), WorldCamera.ActiveInstance.Raycast(touch1.pos, Vector3.zero));
                }
            }
            else
            {
                previousDist = 0f;
                currentDist = 0f;
            }
        }

        /// <summary>
        /// Picks a pan fling or a zoom fling by whether PinchCompleteDelay has passed since the
        /// last pinch frame.
        /// </summary>
        private void Fling()
        {
            if (PinchComplete())
            {
                Vector3 newLookAtPos = WorldCamera.ActiveInstance.LookAtPosition;

                // Check to see if we are already beyond the edge of the world, and we need to get back into the map.
                if (!WorldCamera.ActiveInstance.IsPointInBounds(newLookAtPos))
                {
                    // A look-at already outside the bounds is eased back over ElasticSnapTime and
                    // no fling is played.
                    WorldCamera.ActiveInstance.SetLookAtPosition(WorldCamera.ActiveInstance.ClampPointToBounds(newLookAtPos, 0f, true), WorldCamera.ActiveInstance.ElasticSnapTime);
                }
                else if (dragVelocity != Vector3.zero)
                {
                    // This is the simplest cheapest way to simulate a fling using the amount of drag per frame being reduced by friction each frame.
                    // We can simulate the frames until the velocity is too small, or we reach max steps. We can always do this for rendering purposes,
                    // but for difficul to reach locations it could result in some pretty slow flings.
                    for (int i = 0; i < MAX_FLING_STEPS; i++)
                    {
                        // Example: velocity (2,0,0) with friction 0.5 adds 2, 1, 0.5 and so on,
                        // about 3.996 in total after ten steps.
                        newLookAtPos += dragVelocity;
                        dragVelocity *= WorldCamera.ActiveInstance.DragFriction;
                        if (Mathf.Approximately(dragVelocity.magnitude, 0))
                        {
                            break;
                        }
                    }
                    Vector3 clampedPos = WorldCamera.ActiveInstance.ClampPointToBounds(newLookAtPos, 0f, false);
                    // Duration scales with the travel distance, floored at MinDragFlingTime so
                    // short flings are not instant.
                    float timeToGoal = Vector3.Distance(WorldCamera.ActiveInstance.LookAtPosition, clampedPos) * WorldCamera.ActiveInstance.DragFlingTimeMod;
                    timeToGoal = Mathf.Max(timeToGoal, WorldCamera.ActiveInstance.MinDragFlingTime);

                    WorldCamera.ActiveInstance.SetLookAtPosition(clampedPos, timeToGoal, false, false, WorldCamera.ActiveInstance.EastOutQrt);
                }
            }
            else
            {
                float multiResult = 0f;

                if (!Mathf.Approximately(pinchVelocity, 0))
                {
                    for (int i = 0; i < MAX_FLING_STEPS; i++)
                    {
                        multiResult += pinchVelocity * WorldCamera.ActiveInstance.PinchZoomSpeed;
                        pinchVelocity *= WorldCamera.ActiveInstance.PinchFriction;
                        if (Mathf.Approximately(pinchVelocity, 0))
                        {
                            break;
                        }
                    }
                    // The target is clamped to 0..1 before the duration is taken from the clamped
                    // change, so a fling past a limit gets a shorter time.
                    multiResult = Mathf.Clamp01(WorldCamera.ActiveInstance.Distance + multiResult);

                    float timeToGoal = Mathf.Abs(multiResult - WorldCamera.ActiveInstance.Distance) * WorldCamera.ActiveInstance.PinchFlingTimeMod;
                    WorldCamera.ActiveInstance.SetCameraDistance(multiResult, timeToGoal, false, true);
                }
                else
                {
                    WorldCamera.ActiveInstance.SnapDistanceToScroll();
                }
            }
        }

        /// <summary>
        /// lastPinchTime starts at 0, so this is true once Time.time exceeds the delay if no pinch
        /// has happened.
        /// </summary>
        private bool PinchComplete()
        {
            return (lastPinchTime + WorldCamera.ActiveInstance.PinchCompleteDelay) < Time.time;
        }
    }
}
