using System.Globalization;
using UnityEngine;

namespace Core
{
    /// <summary>Grid index maths (row-major cells, index = y * width + x) and vector parsing.</summary>
    public static class MathUtils
    {
        public static int IndexFromCoords(int x, int y, int width)
        {
            return y * width + x;
        }

        public static int IndexFromCoords(Vector2 coords, int width)
        {
            return IndexFromCoords((int)coords.x, (int)coords.y, width);
        }

        public static Vector2 CoordsFromIndex(int index, int width)
        {
            return new Vector2(index % width, index / width);
        }

        /// <summary>
        /// Converts an index of a grid <paramref name="oldWidth"/> wide to the index of the same cell in a
        /// grid <paramref name="newWidth"/> wide whose cell 0 is at <paramref name="anchorIndex"/>; -1 when outside it.
        /// </summary>
        public static int ConvertOldIndexToNewRange(int oldIndex, int anchorIndex, int oldWidth, int newWidth)
        {
            int x = oldIndex % oldWidth - anchorIndex % oldWidth;
            int y = oldIndex / oldWidth - anchorIndex / oldWidth;

            if (x < 0 || y < 0 || x >= newWidth)
            {
                return -1;
            }

            return IndexFromCoords(x, y, newWidth);
        }

        /// <summary>Parses "x,y,z" (optionally in parentheses or brackets); missing components are 0.</summary>
        public static bool TryParseVector(string value, out Vector3 vector)
        {
            float[] components;
            bool parsed = TryParseComponents(value, 3, out components);
            vector = parsed ? new Vector3(components[0], components[1], components[2]) : Vector3.zero;
            return parsed;
        }

        public static bool TryParseVector(string value, out Vector2 vector)
        {
            float[] components;
            bool parsed = TryParseComponents(value, 2, out components);
            vector = parsed ? new Vector2(components[0], components[1]) : Vector2.zero;
            return parsed;
        }

        private static bool TryParseComponents(string value, int count, out float[] components)
        {
            components = new float[count];

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            string[] parts = value.Trim().Trim('(', ')', '[', ']').Split(',');

            if (parts.Length > count)
            {
                return false;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out components[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
