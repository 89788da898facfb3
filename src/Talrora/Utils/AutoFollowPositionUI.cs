/*
 * Pins a UI object over a world object. Every LateUpdate it projects the target's position plus a
 * world-space offset from the world camera onto the UI camera, then sets z to 0.
 */
using UnityEngine;

using Talrora.GameStates.World;

namespace Talrora.Utils
{
    public class AutoFollowPositionUI : MonoBehaviour
    {
        private GameObject followTarget;
        private Vector3 worldSpaceFollowOffset;

        private Transform cachedTransform;

        public Transform CachedTransform
        {
            get
            {
                if (cachedTransform == null)
                {
                    cachedTransform = base.transform;
                }

                return cachedTransform;
            }
        }

        public GameObject FollowTarget
        {
            get { return followTarget; }
            // Setting the target repositions the object at once, while a new offset takes effect
            // on the next LateUpdate.
            set { followTarget = value; UpdatePosition(); }
        }

        public Vector3 WorldSpaceFollowOffset
        {
            get { return worldSpaceFollowOffset; }
            set { worldSpaceFollowOffset = value; }
        }

        public void LateUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // With no target set, the UI object keeps its last position.
            if (followTarget == null)
            {
                return;
            }

            NGUIMath.OverlayPosition(this.CachedTransform, followTarget.transform.position + this.worldSpaceFollowOffset,
                    WorldCamera.ActiveInstance.Camera, TalroraUICamera.ActiveInstance);

            Vector3 convertPos = this.CachedTransform.position;
            convertPos.z = 0;
            this.CachedTransform.position = convertPos;
        }
    }
}
