/*
 * Moves a transform to the spot in one camera's view where a world point appears in another
 * camera's view.
 */
using UnityEngine;

namespace Core
{
    public static class TransformExtensions
    {
        public static void OverlayPosition(this Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam, bool preserveZ = true)
        {
            var z = trans.position.z;
            // The viewport z keeps the point's distance from worldCam, and ViewportToWorldPoint
            // reuses it as the distance in front of myCam.
            worldPos = worldCam.WorldToViewportPoint(worldPos);
            worldPos = myCam.ViewportToWorldPoint(worldPos);

            var parent = trans.parent;
            // localPosition is relative to the parent, so the world point is converted into parent
            // space first.
            trans.localPosition = parent != null ? parent.InverseTransformPoint(worldPos) : worldPos;

            if (preserveZ)
            {
                var p = trans.position;
                p.z = z;
                trans.position = p;
            }
        }
    }
}
