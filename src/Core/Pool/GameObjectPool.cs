/*
 * Recycles instances cloned from one MonoBehaviour template so they are not instantiated and
 * destroyed repeatedly. The constructor parents the template under a per-type container, which
 * sits under a shared root object. It then pre-creates initialCount inactive clones and pushes
 * each through Free. Get pops a live instance or creates one, then calls every IPoolable.OnGet.
 * Free deactivates the instance, reparents it, pushes it and calls OnFree. Reset frees every live
 * instance. Dispose also disposes IDisposable components and destroys the objects. instances
 * records every object the pool knows about, and freeList holds the subset that can be handed out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Core.Pool
{
    public class GameObjectPool<T> where T : MonoBehaviour
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Core.GameObjectPool");
        private const string POOL_CONTAINER_NAME = "GameObjectPool";
        private const string POOL_TEMPLATE_FORMAT = "{0}-Template";
        private const string POOL_INSTANCE_FORMAT = "{0}-Instance";
        private const string POOL_NAME_FORMAT = "{0}-Pool";

        /// <summary>
        /// Static, so there is one slot per closed type T. Constructing another pool of the same T
        /// reassigns it, and Free in every pool of that T then parents to the newest container.
        /// </summary>
        private static Transform poolContainer;
        private T template;
        private List<T> instances;
        private Stack<T> freeList;

        public T Template
        {
            get { return template; }
            set
            {
                template = value;
            }
        }

        public GameObjectPool(T template, int initialCount)
        {
            this.template = template;
            
            if (template == null)
            {
                throw new ArgumentNullException("template", "Passing a null template to GameObjectPool.");
            }
            //   create the pool container
            var container = GameObject.Find(POOL_CONTAINER_NAME);
            // The root is looked up by name, so pools of all types share one root object.
            if (container == null)
            {
                container = new GameObject(POOL_CONTAINER_NAME);
            }

            poolContainer = new GameObject(string.Format(POOL_NAME_FORMAT, typeof(T).ToString())).transform;
            poolContainer.SetParent(container.transform, false);

            // The template is renamed with the full type name, for example "Bar.Foo-Template" for
            // Foo in namespace Bar, and kept under the pool container.
            template.name = string.Format(POOL_TEMPLATE_FORMAT, typeof(T).ToString());
            template.transform.SetParent(poolContainer,false);

            instances = new List<T>(initialCount);
            freeList = new Stack<T>(initialCount);

            // Create adds each clone to instances, and Free then pushes it and runs OnFree, so
            // pre-created objects start in the same state as returned ones.
            for (int i = 0; i < initialCount; i++)
            {
                Free(Create());
            }
        }

        #region Free methods
        public void Free(T instance)
        {
            if (instance == null)
            {
                logger.Warn("Attempting to return a null object to a GameObjectPool.");
                return;
            }

            if (instance.gameObject.activeSelf)
                instance.gameObject.SetActive(false);

            // Reparenting with worldPositionStays false keeps the local transform values rather
            // than the world position.
            instance.transform.SetParent(poolContainer,false);

            // Stack.Contains is a linear scan. It stops a double Free from pushing the same object
            // twice and handing it out to two callers. OnFree runs only on the first Free.
            if (!freeList.Contains(instance))
            {
                freeList.Push(instance);

                // Free also adopts objects this pool did not create, so Reset and Dispose will
                // later include them.
                if (!instances.Contains(instance))
                {
                    instances.Add(instance);
                }

                //   call the OnFree methods
                foreach (var poolable in instance.GetComponents<MonoBehaviour>().OfType<IPoolable>())
                {
                    poolable.OnFree();
                }
            }
        }

        #endregion
        public void Dispose()
        {
            Reset();    //   frees all instances and drops destroyed ones from the list

            // Reset has already removed destroyed entries, so every instance here can be queried
            // for components.
            for (int i = 0; i < this.instances.Count; i++)
            {
                T instance = this.instances[i];
                
                foreach (var disposable in instance.GetComponents<MonoBehaviour>().OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                // Unity's Destroy is deferred to the end of the frame, which is why the lists are
                // cleared straight afterwards rather than waiting.
                UnityEngine.Object.Destroy(instance.gameObject);
            }

            this.instances.Clear();
            this.freeList.Clear();
        }

        public T Get()
        {
            // Because T is constrained to MonoBehaviour, the null test uses Unity's overloaded
            // equality. Entries destroyed while sitting in the stack count as null and are popped
            // and skipped.
            T instance = null;

            // pop off the stack and ignore and null references
            while (instance == null && freeList.Count > 0)
            {
                instance = freeList.Pop();
            }

            //   no free objects exist - create one
            if (instance == null)
            {
                // A newly created instance goes into instances but never through freeList, so it
                // is handed out directly.
                instance = Create();
            }

            //   call the OnGet methods
            foreach (var poolable in instance.GetComponents<MonoBehaviour>().OfType<IPoolable>())
            {
                poolable.OnGet();
            }
            
            // Get neither activates nor reparents the instance. It stays inactive under the pool
            // container unless an OnGet handler or the caller changes that.
            return instance;
        }

        /// <summary>
        /// Return the pool to its starting state, Free all objects
        /// </summary>
        public void Reset()
        {
            // The loop walks backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = instances.Count - 1; i >= 0; i--)
            {
                T inst = instances[i];

                if (inst == null)
                {
                    instances.RemoveAt(i);
                    continue;
                }

                if(freeList.Contains(inst))
                {
                    continue;   //   already in the free list
                }

                Free(inst);
            }
        }

        /// <summary>
        /// Create a instance from the template and add it to the instance pool
        /// </summary>
        /// <returns>An instace from the template</returns>
        private T Create()
        {
            // The clone is made through GameObjectUtils from the template, named like
            // "Bar.Foo-Instance", deactivated and recorded in instances.
            T obj = GameObjectUtils.InstantiateByComponent<T>(template);
            obj.name = string.Format(POOL_INSTANCE_FORMAT, typeof(T).ToString());
            obj.gameObject.SetActive(false);
            instances.Add(obj);

            return obj;
        }
    }
}
