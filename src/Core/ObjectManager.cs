/*
 * Instantiates a GameObject either from a prefab reference or from a prefab found by path under
 * Resources. When the prefab is null or nothing is found at the path, both overloads log an error
 * tagged ObjectManager and return null instead of throwing, so callers must check the result.
 */
using UnityEngine;

namespace Core
{
    /// <summary>Creates game objects from prefabs or from prefabs under Resources.</summary>
    public static class ObjectManager
    {
        public static GameObject Instantiate(GameObject prefab)
        {
            if (prefab == null)
            {
                Logger.LogError("ObjectManager", "Cannot instantiate a null prefab");
                return null;
            }

            return (GameObject)Object.Instantiate(prefab);
        }

        public static GameObject Instantiate(string resourcesPath)
        {
            GameObject prefab = Resources.Load<GameObject>(resourcesPath);

            if (prefab == null)
            {
                Logger.LogError("ObjectManager", "No prefab in Resources at " + resourcesPath);
                return null;
            }

            return (GameObject)Object.Instantiate(prefab);
        }
    }
}
