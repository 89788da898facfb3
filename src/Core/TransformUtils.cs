/*
 * Finds transforms by name, either searching down from a root depth first (exact or substring
 * match) or walking up from a start transform through its parents. Unless includeInactive is set,
 * objects that are not active in the hierarchy are never returned.
 */
using UnityEngine;

namespace Core
{
    /// <summary>Searches of a transform hierarchy by name (depth first, the root included).</summary>
    public static class TransformUtils
    {
        public static Transform FindTransformWithName(Transform root, string name, bool includeInactive = false)
        {
            return Find(root, name, false, includeInactive);
        }

        public static Transform FindTransformContainingName(Transform root, string name, bool includeInactive = false)
        {
            return Find(root, name, true, includeInactive);
        }

        /// <summary>The nearest of the transform and its ancestors named <paramref name="name"/>.</summary>
        public static Transform FindParentWithName(Transform start, string name, bool includeInactive = false)
        {
            // Walks upward one parent at a time. An inactive match is passed over and the walk
            // continues to higher ancestors.
            for (Transform current = start; current != null; current = current.parent)
            {
                if (current.name == name && (includeInactive || current.gameObject.activeInHierarchy))
                {
                    return current;
                }
            }

            return null;
        }

        private static Transform Find(Transform current, string name, bool partial, bool includeInactive)
        {
            // When inactive objects are excluded, the whole subtree is skipped, since the children
            // of an object inactive in the hierarchy are inactive too.
            if (current == null || (!includeInactive && !current.gameObject.activeInHierarchy))
            {
                return null;
            }

            // Substring matching uses string.Contains, which is case-sensitive. The node is tested
            // before its children, and the first match in child order wins.
            if (partial ? current.name.Contains(name) : current.name == name)
            {
                return current;
            }

            for (int i = 0; i < current.childCount; i++)
            {
                Transform found = Find(current.GetChild(i), name, partial, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
