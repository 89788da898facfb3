using UnityEngine;

namespace Core
{
    /// <summary>Rect containment tests that can count the edges as inside (Rect.Contains excludes the max edges).</summary>
    public static class RectTransformUtils
    {
        // an edge met within float rounding (a placeable dropped flush with a grid's edge) counts as on it
        private const float EDGE_TOLERANCE = 0.0001f;

        public static bool ContainsInclusive(this Rect rect, Vector2 point, bool allowInverse)
        {
            Rect r = allowInverse ? Normalized(rect) : rect;
            return point.x >= r.xMin - EDGE_TOLERANCE && point.x <= r.xMax + EDGE_TOLERANCE && point.y >= r.yMin - EDGE_TOLERANCE && point.y <= r.yMax + EDGE_TOLERANCE;
        }

        /// <summary>Tests the point's x and z (the ground plane), as grids and placeables use them.</summary>
        public static bool ContainsInclusive(this Rect rect, Vector3 point, bool allowInverse)
        {
            return ContainsInclusive(rect, new Vector2(point.x, point.z), allowInverse);
        }

        public static bool ContainsInclusive(this Rect rect, Rect other, bool allowInverse)
        {
            Rect o = allowInverse ? Normalized(other) : other;
            return ContainsInclusive(rect, new Vector2(o.xMin, o.yMin), allowInverse) &&
                ContainsInclusive(rect, new Vector2(o.xMax, o.yMax), allowInverse);
        }

        private static Rect Normalized(Rect rect)
        {
            return Rect.MinMaxRect(Mathf.Min(rect.xMin, rect.xMax), Mathf.Min(rect.yMin, rect.yMax),
                Mathf.Max(rect.xMin, rect.xMax), Mathf.Max(rect.yMin, rect.yMax));
        }
    }
}
