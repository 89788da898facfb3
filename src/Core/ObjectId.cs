using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Awake also runs in the editor, so ids are generated when the component is added and then
    /// saved with the scene.
    /// </summary>
    [ExecuteInEditMode]
    public class ObjectId : MonoBehaviour
    {
        [HideInInspector]
        public string id;
        public bool AutoRegister = true;
        
        // Use this for initialization
        void Awake()
        {
            // An existing id is kept so saved ids survive reloads; only an empty id gets a new
            // GUID.
            if (string.IsNullOrEmpty(this.id))
            {
                GenerateId();
            }

            if (AutoRegister)
            {
                ObjectIdManager.RegisterObject(this);
            }
        }

        void OnDestroy()
        {
            ObjectIdManager.UnregisterObject(this);
        }

        public void GenerateId()
        {
            // Guid.ToString gives lowercase hex, matching the lowercasing in the Id setter.
            this.id = System.Guid.NewGuid().ToString();
        }

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Map lookups are case-sensitive, so lowercasing here keeps the keys consistent. A
                // null value throws.
                this.id = value.ToLower();
            }
        }
    }

    /// <summary>
    /// A static map from id to ObjectId. When two objects share an id, the first one registered
    /// wins.
    /// </summary>
    public static class ObjectIdManager
    {
        private static Dictionary<string, ObjectId> objectIdMap = new Dictionary<string, ObjectId>();

        public static ObjectId FindObjectId(string id)
        {
            ObjectId found;
            // A null id throws ArgumentNullException.
            objectIdMap.TryGetValue(id, out found);
            return found;
        }

        public static T FindComponentByObjectId<T>(string id, Transform root = null) where T : class
        {
            var objectId = FindObjectId(id);
            // Objects with AutoRegister off, or not yet awake, are found by walking the given
            // hierarchy and registering it.
            if (objectId == null && root != null)
            {
                //   didn't find object Id, but with root being not null, which means somewhere the object hierarchy is avaliable, register them and find
                //   the object Id.
                RegisterObjects(root);
                objectId = FindObjectId(id);
                if (objectId == null)
                {
                    return null;
                }
            }
            else if (objectId == null)
            {
                return null;   //   no object found, either objectId or root is empty
            }
            
            T component = objectId.GetComponent<T>();
            if (component == null)
            {
                Debug.LogError("Unable to locate component '" + typeof(T).Name + "' on object '" + objectId.name + "' with id : " + id);
            }
            return component;
        }

        public static GameObject FindGameObjectByObjectId(string id, Transform root = null)
        {
            var objectId = FindObjectId(id);
            if (objectId == null && root != null)
            {
                //   didn't find object Id, but with root being not null, which means somewhere the object hierarchy is avaliable, register them and find
                //   the object Id.
                RegisterObjects(root);
                objectId = FindObjectId(id);
                if (objectId == null)
                {
                    return null;
                }
            }
            else if (objectId == null)
            {
                return null;   //   no object found, either objectId or root is empty
            }

            return objectId.gameObject;
        }

        public static void RegisterObject(ObjectId objectId)
        {
            if (objectIdMap.ContainsKey(objectId.Id))
            {
                return;
            }
            objectIdMap.Add(objectId.Id, objectId);
        }

        public static void RegisterObjects(Transform root)
        {
            if (root == null)
            {
                return;
            }
            //  a bit expensive operation, but put a guard to not to duplicate
            var idComponent = root.GetComponent<ObjectId>();
            if (idComponent != null)
            {
                RegisterObject(idComponent);
            }

            // Recurses through the whole subtree, inactive children included.
            foreach (Transform child in root)
            {
                RegisterObjects(child);
            }
        }

        public static void UnregisterObject(ObjectId objectId)
        {
            ObjectId registered;
            // An entry is removed only if it is this same instance, so destroying a duplicate
            // leaves the original registered.
            if (!objectIdMap.TryGetValue(objectId.Id, out registered) || !ReferenceEquals(registered, objectId))
            {
                return;
            }

            objectIdMap.Remove(objectId.id);
        }
    }
}
