/*
 * Keeps one Material per string id and shares it by reference counting in a static dictionary.
 * CreateSharedMaterial stores the given material under a new id. For an id it already knows, it
 * ignores the argument, returns the stored material and raises the count.
 * GetSharedMaterialInstance raises the count only for known ids. Each acquisition needs a matching
 * DisposeMaterial, which lowers the count and, at zero, removes the entry and destroys the
 * material.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using gs;
using gs.log;
using Talrora.Utils;

namespace Talrora.Managers
{
    public static class SharedMaterialManager
    {
        static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        public class SharedMaterialItem
        {
            /// <summary>
            /// Starts at 0, but the manager increments it before handing the material out, so a
            /// stored entry holds at least 1 until its last dispose.
            /// </summary>
            int refCount = 0;
            public string Id;
            public Material Material;
            
            public int IncRefCount() 
            {
                refCount++;
                return refCount;
            }

            public int DecRefCount() 
            {
                refCount--;
                return refCount;
            }

            public int RefCount 
            {
                get { return refCount;}
            }
        }
        
        static Dictionary<string, SharedMaterialItem> materialMap = new Dictionary<string, SharedMaterialItem>();

        public static bool HasSharedMaterial(string id)
        {
            // Unlike the other lookups, this one checks for null, because Dictionary throws
            // ArgumentNullException on a null key.
            return id != null && materialMap.ContainsKey(id);
        }

        public static Material CreateSharedMaterial(string id, Material material)
        {
            SharedMaterialItem item = null;
            materialMap.TryGetValue(id, out item);
            // For an id that is already stored, the passed material is not kept: the caller gets
            // the material registered first, and the argument is left untouched.
            if (item != null) {
                item.IncRefCount();
                return item.Material;
            }  
            
            item = new SharedMaterialItem();
            item.Id = id;
            item.Material = material;
            materialMap.Add(id, item);
            item.IncRefCount();
            return item.Material;
        }
        
        public static void DisposeMaterial(string id)
        {
            SharedMaterialItem item = null;
            if (!materialMap.TryGetValue(id, out item))
            {
                logger.Error("Attempting to dispose unknown shared material " + id);
                return;
            }
            
            // Two creates followed by one dispose leave the count at 1, so the material stays
            // alive until a second dispose.
            int refCount = item.DecRefCount();
            if (refCount > 0) {
                return;
            }
            
            materialMap.Remove(id);
            
            // destroy the material
            if (!Application.isPlaying && Application.isEditor) {
                // Destroy is deferred and cannot be used in edit mode, so the editor outside play
                // mode needs DestroyImmediate.
                UnityEngine.Object.DestroyImmediate(item.Material); 
            } else {
                UnityEngine.Object.Destroy(item.Material); 
            }
        }

        public static Material GetSharedMaterialInstance(string id) {
            SharedMaterialItem item = null;
            materialMap.TryGetValue(id, out item);
            if (item != null) {
                item.IncRefCount();
            }
            // An unknown id returns null without counting, so that case must not be followed by
            // DisposeMaterial, which would only log an error.
            return item != null ? item.Material : null;
        }
    }
   
}
