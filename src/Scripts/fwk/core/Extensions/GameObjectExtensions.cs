/*
 * Adds a hierarchy-path name and a destroyed-object check to GameObject.
 */
using UnityEngine;

namespace Core
{
    public static class GameObjectExtensions
    {
        public static string Path(this GameObject src)
        {
            string path = string.Empty;

            Transform t = src.transform;
            while (t != null)
            {
                // Names are prepended while walking up to the root, so Root/Panel/Button becomes
                // "ROOT_PANEL_BUTTON" after upper-casing.
                path = string.IsNullOrEmpty(path) ? t.name : t.name + "_" + path;
                t = t.parent;
            }

            return path.ToUpper();
        }

        public static bool IsDestroyed(this GameObject src)
        {
            // Unity's overloaded equality reports a destroyed object as null while the reference
            // itself is not, so this is true for destroyed objects and false for a real null.
            return src == null && !object.ReferenceEquals(src, null);
        }
    }
}
