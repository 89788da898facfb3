/*
 * Static fields, shared by every instance, hold a point and a ray; any DebugDraw in the scene
 * draws them as gizmos when their Show flags are set.
 */
using UnityEngine;

namespace Talrora.Utils
{
    /// <summary>
    /// A utility class for logging drawings at runtime.
    /// </summary>
    public class DebugDraw : MonoBehaviour
    {
        public static Vector3 WorldPoint;
        public static bool ShowWorldPoint;

        public static Ray WorldRay;
        public static bool ShowWorldRay;

        private void OnDrawGizmos()
        {
            if (ShowWorldPoint)
            {
                Gizmos.DrawCube(DebugDraw.WorldPoint, new Vector3(0.2f, 0.2f, 0.2f));
            }

            if (ShowWorldRay)
            {
                // The ray is drawn at 1000 times its direction vector.
                Gizmos.DrawRay(DebugDraw.WorldRay.origin, DebugDraw.WorldRay.direction * 1000.0f);
            }
        }
    }
}
