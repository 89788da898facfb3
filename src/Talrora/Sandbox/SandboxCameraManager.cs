/*
 * Turns up to two drag touches into camera motion on WorldCamera.ActiveInstance. The touches'
 * screen centroid pans the look-at point, and with two touches the change in their
 * ground-projected spread adjusts the camera distance. OnDragStart, OnDragEnd and OnPress keep
 * touchIds current. UpdateDrag recomputes centroid and spread from those ids, both when these
 * events arrive and once per frame in Update while any touch is held. Update also folds each
 * frame's pan into a decaying velocity, which Fling adds to the look-at point once the last touch
 * lifts, while scroll input changes the distance directly by a fixed factor.
 */
using UnityEngine;
using System.Collections.Generic;

using Talrora.GameStates.World;

namespace Talrora.Sandbox
{
    public class SandboxCameraManager : MonoBehaviour
    {
        /// <summary>
        /// Ids of the touches now steering the camera. OnDragStart keeps the list at two or fewer,
        /// and UpdateDrag drops any id that UICamera no longer reports.
        /// </summary>
        private List<int> touchIds = new List<int>();

        Vector2 previousScreenCentroid;
        Vector2 currentScreenCentroid;

        float previousDist;
        float currentDist;

        /// <summary>
        /// Pan momentum, built up frame by frame in Update and applied all at once by Fling.
        /// </summary>
        Vector3 velocity;

        void Update()
        {
            if (touchIds.Count > 0)
            {
                // Refreshes the centroids and pinch distances before they are used, so the
                // previous values hold the last call's results and the current values hold this
                // frame's.
                UpdateDrag();

                //Scale zoom camera based on finger distance
                float distAmount = currentDist - previousDist;
                // Spreading two fingers makes currentDist exceed previousDist, so the distance
                // grows by that difference times PinchZoomSpeed. With fewer than two touches both
                // values are zero and the distance is unchanged.
                float newDistance = Talrora.GameStates.World.WorldCamera.ActiveInstance.Distance + distAmount * Talrora.GameStates.World.WorldCamera.ActiveInstance.PinchZoomSpeed;
                Talrora.GameStates.World.WorldCamera.ActiveInstance.SetCameraDistance(newDistance, .01f, true);

                //Move camera based on screen centroid movement
                Vector3 previousWorldPosition = Talrora.GameStates.World.WorldCamera.ActiveInstance.Raycast(previousScreenCentroid, Vector3.one, -1f);
                Vector3 currentWorldPosition = Talrora.GameStates.World.WorldCamera.ActiveInstance.Raycast(currentScreenCentroid, Vector3.one, -1f);

                // Previous minus current moves the look-at point opposite to the finger motion.
                // Example: the centroid ray hits (5,0,5) last frame and (6,0,5) now, so the
                // look-at point shifts by (-1,0,0).
                Vector3 diffPosition = previousWorldPosition - currentWorldPosition;
                Talrora.GameStates.World.WorldCamera.ActiveInstance.SetLookAtPosition(Talrora.GameStates.World.WorldCamera.ActiveInstance.LookAtPosition + diffPosition);
                Talrora.GameStates.World.WorldCamera.ActiveInstance.SetCameraDistance(newDistance, .01f, true);

                // Friction decays earlier motion before this frame's pan is added. With
                // DragFriction 0.9, velocity (1,0,0) and pan (0.5,0,0) give (1.4,0,0).
                velocity *= Talrora.GameStates.World.WorldCamera.ActiveInstance.DragFriction;
                velocity += diffPosition;
            }
            
            //temp zoom controls
            if (Core.InputManager.IsKeyDown(KeyCode.W))
            {
                Talrora.GameStates.World.WorldCamera.ActiveInstance.Distance = 1;
            }
            if (Core.InputManager.IsKeyDown(KeyCode.S))
            {
                Talrora.GameStates.World.WorldCamera.ActiveInstance.Distance = 0;
            }
        }

        public void OnDragStart()
        {
            // A third finger is ignored, so the pinch maths only ever uses the first two ids.
            if (touchIds.Count < 2)
            {
                // UICamera.currentTouchID names the touch that raised this event.
                touchIds.Add(UICamera.currentTouchID);
                UpdateDrag();
            }
        }

        public void OnScroll(float delta)
        {
            // Each unit of scroll changes the distance by 5, so a delta of 0.2 adds 1.
            float newDistance = Talrora.GameStates.World.WorldCamera.ActiveInstance.Distance + delta * 5f;
            Talrora.GameStates.World.WorldCamera.ActiveInstance.SetCameraDistance(newDistance, .15f, true);
        }

        public void OnDragEnd()
        {
            touchIds.Remove(UICamera.currentTouchID);
            UpdateDrag();

            // Momentum is applied only when the last touch lifts, not when one of two fingers
            // leaves.
            if (DragZoomComplete())
            {
                Fling();
            }
        }

        void OnPress(bool isDown)
        {
            if (!isDown)
            {
                // A released press is removed here too, so touchIds does not keep an id whose
                // press has ended even if no OnDragEnd arrives for it.
                touchIds.Remove(UICamera.currentTouchID);
                UpdateDrag();
            }
        }

        bool DragZoomComplete()
        {
            return touchIds.Count == 0;
        }

        void UpdateDrag()
        {
            // Shifting current into previous first is what lets Update compare this call's
            // centroid with the last one.
            previousScreenCentroid = currentScreenCentroid;
            currentScreenCentroid = Vector2.zero;

            // Stale ids are collected and removed after the loop, because removing from touchIds
            // while enumerating it would throw InvalidOperationException.
            List<int> removeIds = new List<int>();

            foreach (int id in touchIds)
            {
                UICamera.MouseOrTouch touch = UICamera.GetTouch(id);
                if (touch != null)
                {
                    currentScreenCentroid += touch.pos;
                }
                else
                {
                    removeIds.Add(id);
                }
            }

            foreach (int id in removeIds)
            {
                touchIds.Remove(id);
            }

            if (touchIds.Count > 0)
            {
                // Average of all held touches: touches at (100,200) and (300,400) give (200,300).
                currentScreenCentroid /= touchIds.Count;
            }
            else
            {
                // With no touches left the centroid holds its last value, so any pan difference
                // computed from it afterwards is zero.
                currentScreenCentroid = previousScreenCentroid;
            }

            if (touchIds.Count == 2)
            {
                UICamera.MouseOrTouch m1 = UICamera.GetTouch(touchIds[0]);
                UICamera.MouseOrTouch m2 = UICamera.GetTouch(touchIds[1]);

                // For each touch, pos and pos + delta are raycast through the world camera. The
                // world-space gap between the two touches is taken at both points, and the
                // difference between the two gaps drives the pinch zoom in Update.
                previousDist = Vector3.Distance(Talrora.GameStates.World.WorldCamera.ActiveInstance.Raycast(m1.pos + m1.delta, Vector3.zero, -1f), Talrora.GameStates.World.WorldCamera.ActiveInstance.Raycast(m2.pos + m2.delta, Vector3.zero, -1f));
                currentDist = Vector3.Distance(Talrora.GameStates.World.WorldCamera.ActiveInstance.Raycast(m1.pos, Vector3.zero, -1f), Talrora.GameStates.World.WorldCamera.ActiveInstance.Raycast(m2.pos, Vector3.zero, -1f));
            
            }
            else
            {
                // Zeroing both values makes the zoom change in Update zero outside a two-touch
                // pinch.
                previousDist = 0;
                currentDist = 0;
            }
        }

        void Fling()
        {
            // Adds the whole accumulated velocity in one step by assigning LookAtPosition
            // directly.
            Talrora.GameStates.World.WorldCamera.ActiveInstance.LookAtPosition += velocity;
        }

    }
}
