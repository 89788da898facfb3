/*
 * Holds one loaded object with its manifest entry and hands it out in one of three forms: as
 * itself, as the T component of a GameObject, or as a fresh clone converted the same way. Unload
 * only drops the reference, after which Get returns null and Instantiate logs an error.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.AssetManager
{
    /// <summary>A loaded asset of the manifest: its definition and the loaded object, which it hands out or clones.</summary>
    public class Asset
    {
        private readonly AssetVO assetVO;
        private Object assetObject;

        public Asset(AssetVO assetVO, Object assetObject)
        {
            this.assetVO = assetVO;
            this.assetObject = assetObject;
        }

        public void Unload()
        {
            assetObject = null;
        }

        public T Get<T>() where T : Object
        {
            T typed = assetObject as T;

            // When the object is not itself a T but is a GameObject, its T component is returned
            // instead, or null if it has none.
            if (typed == null && assetObject is GameObject)
            {
                typed = ((GameObject)assetObject).GetComponent(typeof(T)) as T;
            }

            return typed;
        }

        public T Instantiate<T>() where T : Object
        {
            if (assetObject == null)
            {
                AssetManager.LogError("Asset '{0}' has no loaded object to instantiate", assetVO != null ? assetVO.Id : "null");
                return null;
            }

            // The whole object is cloned first, so for a GameObject the returned component belongs
            // to the new instance.
            Object instance = Object.Instantiate(assetObject);
            T typed = instance as T;

            if (typed == null && instance is GameObject)
            {
                typed = ((GameObject)instance).GetComponent(typeof(T)) as T;
            }

            return typed;
        }

        public bool TryInstantiate<T>(out T instantiatedObject) where T : Object
        {
            // A null object gives false without the error log that Instantiate would write.
            instantiatedObject = assetObject != null ? Instantiate<T>() : null;
            return instantiatedObject != null;
        }
    }
}
