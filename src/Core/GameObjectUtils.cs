/*
 * Static helpers for Unity object hierarchies: copying and resetting transforms, measuring
 * renderer bounds and projecting them to screen rectangles, depth-first searches for components,
 * recursive layer setting, destroying children, stretching UI rects, and cloning without the
 * "(Clone)" name suffix. The recursive searches walk children through Transform enumeration, which
 * includes inactive children, and the collecting overloads share one list passed down through the
 * recursion. FindChildComponent is the path lookup DALVEROConsole.Awake uses to find its row
 * template and scroll content.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core
{
    public static class GameObjectUtils
    {
        public static string LOG_CATEGORY = "Game Object Utils";

        public static void CopyTransform(GameObject gameObject, Transform original)
        {
            gameObject.transform.localScale = original.localScale;
            gameObject.transform.rotation = original.rotation;
            gameObject.transform.position = original.position;
            // Set after position, so the final local offset equals the original's, whatever the
            // two parents are.
            gameObject.transform.localPosition = original.localPosition;
        }

        public static void CopyRectTransform(GameObject gameObject, RectTransform original)
        {
            RectTransform rectTransform = gameObject.transform as RectTransform;

            // Objects without a RectTransform are left unchanged.
            if (rectTransform == null)
                return;

            rectTransform.localScale = original.localScale;
            rectTransform.rotation = original.rotation;
            rectTransform.position = original.position;
            // Anchors and pivot are not copied.
            rectTransform.sizeDelta = original.sizeDelta;
        }

        public static void ResetTransform(GameObject gameObject)
        {
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.rotation = Quaternion.identity;
            gameObject.transform.position = Vector3.zero;
            gameObject.transform.localPosition = Vector3.zero;

        }

        /// <summary>
        /// Renderers come from GetComponentsInChildren, which includes the root's own and skips
        /// inactive ones; ignored entries are matched by GameObject name, and the dictionary's
        /// values are never read.
        /// </summary>
        public static Bounds GetObjectBounds(GameObject gameObject, Dictionary<string, bool> ignoreChildrenNames = null)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();

            // No renderers gives a default Bounds with zero center and size.
            if (renderers.Length == 0)
                return new Bounds();

            if (renderers.Length == 1)
            {
                if (ignoreChildrenNames != null && ignoreChildrenNames.ContainsKey(renderers[0].gameObject.name))
                    return new Bounds();
                else
                    return renderers[0].bounds;
            }

            Bounds bounds;

            // The union is seeded with the root's renderer if it has one, else the first one
            // found, because Encapsulate on an empty Bounds would also take in the origin.
            if (gameObject.GetComponent<Renderer>() != null)
                bounds = gameObject.GetComponent<Renderer>().bounds;
            else
                bounds = renderers[0].bounds;

            for (int i = 0; i < renderers.Length; i++)
            {
                if (ignoreChildrenNames != null && ignoreChildrenNames.ContainsKey(renderers[i].gameObject.name))
                    continue;

                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        public static Rect BoundsToScreenRect(GameObject gameObject, Bounds bounds)
        {
            var cam = NGUITools.FindCameraForLayer(gameObject.layer);

            // The top-left and bottom-right corners at z = 0 are projected with the camera
            // NGUITools picks for the object's layer.
            Vector3 min = cam.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
            Vector3 max = cam.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));

            // Screen y grows upward, so it is flipped for GUI coordinates: with Screen.height 1080
            // and the top corner at y 800, the rect starts at y 280 and is min.y - max.y tall.
            return new Rect(min.x, Screen.height - min.y, max.x - min.x, min.y - max.y);
        }

        public static List<T> GetComponents<T>(GameObject root, List<T> components = null) where T : Component
        {
            if (components == null)
                components = new List<T>();

            // GetComponent takes at most one T per object; results come in pre-order, each parent
            // before its children.
            T component = root.GetComponent<T>();

            if (component != null)
                components.Add(component);

            foreach (Transform child in root.transform)
            {
                // The same list is passed down so every level appends to it.
                GetComponents(child.gameObject, components);
            }

            return components;
        }

        public static List<GameObject> GetObjectsWithComponents<T>(GameObject root, List<GameObject> objects = null) where T : Component
        {
            if (objects == null)
                objects = new List<GameObject>();

            T component = root.GetComponent<T>();

            if (component != null)
                objects.Add(root);

            foreach (Transform child in root.transform)
            {
                GetObjectsWithComponents<T>(child.gameObject, objects);
            }

            return objects;
        }

        public static List<T> GetComponents<T>(GameObject root, List<GameObject> ignoreAsChildList, List<T> components = null) where T : Component
        {
            if (components == null)
                components = new List<T>();

            // An ignored object is skipped along with its whole subtree, not just itself.
            if (ignoreAsChildList != null && ignoreAsChildList.Contains(root))
                return components;

            T component = root.GetComponent<T>();

            if (component != null)
                components.Add(component);

            foreach (Transform child in root.transform)
            {
                GetComponents(child.gameObject, ignoreAsChildList, components);
            }

            return components;
        }

        public static bool HasComponent<T>(GameObject root) where T : Component
        {
            T component = root.GetComponent<T>();

            if (component != null)
                return true;

            // Returns on the first match, so the rest of the tree is not walked.
            foreach (Transform child in root.transform)
            {
                if (HasComponent<T>(child.gameObject))
                    return true;
            }

            return false;
        }

        public static T GetComponentInAncestors<T>(this GameObject root) where T : Component
        {

            // Starts at the parent, so root's own components are never returned, and the nearest
            // ancestor wins.
            for (Transform current = root.transform.parent; current != null; current = current.parent)
            {
                T component = current.gameObject.GetComponent<T>();

                if (component != null)
                    return component;
            }

            return null;
        }

        public static T GetComponentInDescendents<T>(this GameObject root) where T : Component
        {
            foreach (Transform child in root.transform)
            {
                T component = child.gameObject.GetComponent<T>();

                if (component != null)
                    return component;

                // Each child's subtree is searched before its next sibling, depth-first; root
                // itself is not checked.
                component = GetComponentInDescendents<T>(child.gameObject);

                if (component != null)
                    return component;
            }

            return null;
        }

        public static List<T> GetComponentsInDirectChildren<T>(this GameObject root) where T : Component
        {
            List<T> outputComponents = new List<T>();

            foreach (Transform child in root.transform)
            {
                // Only the first level is checked; grandchildren are not searched.
                T component = child.GetComponent<T>();

                if (component != null)
                    outputComponents.Add(component);
            }

            return outputComponents;
        }

        /// <summary>
        /// Sets the layer for our object and all child objects
        /// </summary>
        /// <param name="gameObject">Target object.</param>
        /// <param name="layer">Target layer.</param>
        public static void SetLayerRecursive(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;

            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursive(child.gameObject, layer);
            }
        }

        public static void DestroyAllChildren(GameObject gameObject)
        {
            // Children are gathered first because SetParent(null) removes them from the transform
            // being enumerated.
            List<Transform> outChildrenList = new List<Transform>();

            foreach (Transform child in gameObject.transform)
            {
                outChildrenList.Add(child);
            }

            foreach (Transform child in outChildrenList)
            {
                //set parent is needed if Destroy has 0 delay time, if time greater ZERO not needed
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static void ParentStretchRectTransform(RectTransform parent, RectTransform child)
        {
            child.SetParent(parent, false);
            child.localPosition = Vector3.zero;
            child.rotation = parent.rotation;
            child.localScale = parent.localScale;

            child.anchorMin = Vector2.zero;
            // Anchors spanning 0 to 1 with zero offsets make the child fill the parent's rect
            // exactly.
            child.anchorMax = Vector2.one;

            child.sizeDelta = Vector2.zero;
            child.offsetMin = Vector2.zero;
            child.offsetMax = Vector2.zero;
        }

        public static T FindChildComponent<T>(this Transform src, string path) where T : Component
        {
            // A null source, empty path, missing child or missing component all give null.
            if (src == null || string.IsNullOrEmpty(path))
                return null;

            // A slash-separated path such as "Content/Item" reaches deeper descendants.
            Transform child = src.FindChild(path);

            if (child == null)
            {
                return null;
            }

            return child.GetComponent<T>();
        }

        public static T Instantiate<T>(T srcObject) where T : UnityEngine.Object
        {
            T cloneObject = UnityEngine.Object.Instantiate(srcObject);

            if (cloneObject == null)
                return null;

            int clonePart = cloneObject.name.IndexOf("(Clone)");

            // Remove cuts everything from the first "(Clone)" onward, so "Enemy(Clone)" becomes
            // "Enemy".
            if (clonePart != -1)
                cloneObject.name = cloneObject.name.Remove(clonePart);

            return cloneObject;
        }

        public static T InstantiateByComponent<T>(T srcComponent) where T : MonoBehaviour
        {
            // The whole GameObject is cloned and the first T on the copy is returned.
            return Instantiate(srcComponent.gameObject).GetComponent<T>();
        }
    }
}
