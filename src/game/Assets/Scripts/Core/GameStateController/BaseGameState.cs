using System.Collections.Generic;
using Core.AssetManager;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Lifecycle hooks are OnLoad (ending in "state_loaded"), OnInit, OnEnter, OnUpdate, OnSuspend,
    /// OnPrepareResume, OnResume and OnExit; the container instance lives from OnLoad until OnExit.
    /// </summary>
    public class BaseGameState
    {
        /******************************************
        * INSTANCE PROPERTIES
        ******************************************/

        /// <summary>
        /// Used to store the state of a state for resuming.
        /// </summary>
        protected PropertyContainer stateData;

        /// <summary>
        /// Used to store the data of the state.
        /// </summary>
        protected GameStateDef stateDef;

        /// <summary>
        /// Adopted from PureMVC. Stores incase state needs additional information like where the user came from, what was the last state even if state is paused.
        /// </summary>
        protected PropertyContainer lastStateData;

        /// <summary>
        /// Flag that states whether state is current suspended (put in background).
        /// </summary>
        protected bool suspended;

        /// <summary>
        /// Controller instance used to dispatch events and switch states if required.
        /// </summary>
        protected GameStateController controller;

        /// <summary>
        /// Instance container reference
        /// </summary>
        protected BaseGameStateContainer container;

        /// <summary>
        /// Holding reference to loaded asset package (container)
        /// </summary>
        protected AssetLoadProxy containerAssetLoadProxy;

        /// <summary>
        /// Holding reference to loaded asset package (additional state input assets)
        /// </summary>
        protected AssetLoadProxy extraAssetLoadProxy;

        /// <summary>
        /// Number of load conditions in OnLoad which have yet to complete
        /// </summary>
        private int loadCount;


        /******************************************
        * INITIALIZATION
        ******************************************/

        /// <summary>
        /// Sets the controller, state definition and data objects.
        /// </summary>
        /// <param name="controller">A reference to the controller instance maintaining this state.</param>
        /// <param name="stateDef">A definition of the state with prefab information.</param>
        /// <param name="stateData">State specific data.</param>
        /// <param name="lastStateData">Last state's data for resuming if a paused state.</param>
        public void SetData(GameStateController controller, GameStateDef stateDef, PropertyContainer stateData, PropertyContainer lastStateData)
        {
            this.controller = controller;
            StateDef = stateDef;
            this.stateData = stateData;
            this.lastStateData = lastStateData;
        }

        /// <summary>
        /// Called by the state controller when beginning the process of loading this state.
        /// In general, loading any game objects asynchronously is found here.
        /// </summary>
        public virtual void OnLoad()
        {
            // Read once, because the base getter builds a new list on every access.
            List<string> extraKeys = AssetKeysToLoad;
            // One count for OnLoad itself, released by the final TryCompleteLoad call, so a load
            // that finishes synchronously cannot fire OnLoaded before the remaining work is
            // counted.
            loadCount++;
            if (extraKeys.Count > 0)
            {
                // Reserved before any load starts, so the extras still hold the count while the
                // container load completes.
                loadCount++;
            }

            // Does the state require a container asset load?
            if (stateDef != null && !string.IsNullOrEmpty(stateDef.AssetKey))
            {
                // Has it been previously cached? (replace prefab with container instance)
                if (cachedContainers.TryGetValue(stateDef.AssetKey, out container))
                {
                    // Taken out of the shared cache while in use; OnExit puts it back with
                    // Dictionary.Add, which would throw if the key were still present.
                    cachedContainers.Remove(stateDef.AssetKey);
                    // The cached instance may have been used under another controller, so it is
                    // rebound before reuse.
                    container.Controller = controller;
                    container.gameObject.SetActive(true);
                }
                else
                {
                    // Reached on a cache miss, where TryGetValue has set container to null; it
                    // stays null if the load below fails, which the null checks in OnInit,
                    // OnEnter, OnUpdate and OnExit allow for.
                    loadCount++;
                    SyncAssetLoadResult result = AssetManager.AssetManager.Instance.LoadAssetSync(stateDef.AssetKey);
                    // On success OnContainerLoaded runs inline and releases this count.
                    if (result.Success)
                    {
                        containerAssetLoadProxy = result.AssetLoadProxy;
                        OnContainerLoaded();
                    }
                    else
                    {
                        Debug.LogError(string.Format("GameState Container load failure (id {0}): {1}",
                            stateDef.AssetKey ?? "null", result.AssetLoadError.Message));
                        // Failure still releases the count, so the state finishes loading without
                        // a container.
                        TryCompleteLoad();
                    }
                }
            }

            // Need to async load? (more for future support)
            if (extraKeys.Count > 0)
            {
                // The error callback also releases the count, so a failed extra load does not
                // stall OnLoaded.
                extraAssetLoadProxy = AssetManager.AssetManager.Instance.LoadAssetsAsync(
                    extraKeys, OnExtraAssetsLoaded, error => TryCompleteLoad(), true);
            }
            // Releases the count taken on entry. Example: an uncached container plus extra keys
            // counts 3; the container load, the extras callback and this call each take one, and
            // OnLoaded fires at 0.
            TryCompleteLoad();
        }

        /// <summary>
        /// Called by the state controller when a back button request is received by the application.
        /// </summary>
        /// <returns>Did this state handle the back button request? If false, state controller will try the next highest state.</returns>
        public virtual bool HandleBackButton()
        {
            return false;
        }


        /// <summary>
        /// Called when the state's "container" asset load completes.
        /// </summary>
        protected void OnContainerLoaded()
        {
            // Load and instantiate the state's container
            GameObject go = AssetManager.AssetManager.Instance.Instantiate<GameObject>(stateDef.AssetKey);
            container = go.GetComponent<BaseGameStateContainer>();
            container.Controller = controller;

            // Parent to anchor path
            if (stateDef.AnchorPath != null)
            {
                // GameObject.Find only finds active objects; with no match the instance is left
                // where Instantiate placed it.
                GameObject anchor = GameObject.Find(stateDef.AnchorPath);
                if (anchor != null)
                {
                    // worldPositionStays false keeps the prefab's local position, rotation and
                    // scale under the anchor.
                    go.transform.SetParent(anchor.transform, false);
                }
            }

            TryCompleteLoad();
        }

        /// <summary>
        /// Called by AssetManager when the state's "extra" asset loads completes.
        /// </summary>
        /// <param name="assetLoadProxy">Proxy of the state's extra asset load</param>
        protected void OnExtraAssetsLoaded(AssetLoadProxy assetLoadProxy)
        {
            TryCompleteLoad();
        }

        private void TryCompleteLoad()
        {
            // Each pending load calls this once; OnLoaded fires on the call that brings the count
            // to 0.
            if (--loadCount <= 0)
            {
                OnLoaded();
            }
        }

        /// <summary>
        /// Called when calling goto, in the state machine. State should initialize itself again.
        /// </summary>
        public virtual void OnInit()
        {
            if (container != null)
            {
                container.Reset();
            }
        }

        /// <summary>
        /// Called when transition into state has completed and the state should play itself out.
        /// </summary>
        public virtual void OnEnter()
        {
            if (container != null)
            {
                container.Begin();
            }
        }

        /// <summary>
        /// Called each frame, this function should keep the state moving.
        /// </summary>
        /// <param name="elapsed">Seconds since the last frame</param>
        public virtual void OnUpdate(float elapsed)
        {
            // By default just update the container (the state doesn't have to do anything)
            if (container != null)
            {
                container.OnUpdate(elapsed);
            }
        }

        /// <summary>
        /// Called when parent state has completed its transition and is ready to switch back to us for resuming.
        /// </summary>
        public virtual void OnPrepareResume()
        {
            // The base state is ready at once; override to delay, then call OnPreparedToResume.
            OnPreparedToResume();
        }

        /// <summary>
        /// Called when the state should resume itself out (after a previously stacked state has completed itself).
        /// </summary>
        public virtual void OnResume()
        {
            suspended = false;
        }

        /// <summary>
        /// Called when transition out of this state has completed and this state should be unloaded.
        /// </summary>
        public virtual void OnExit()
        {
            if (container != null)
            {
                // Cached containers are only deactivated and keyed by AssetKey; their asset load
                // is kept, so the next OnLoad for that key reuses the instance without loading.
                if (stateDef.CachePrefab)
                {
                    container.gameObject.SetActive(false);
                    cachedContainers.Add(stateDef.AssetKey, container);
                }
                else
                {
                    // Dispose runs before Destroy so the container can clean up while still
                    // intact.
                    container.Dispose();
                    GameObject.Destroy(container.gameObject);
                    // Null for containers taken from the cache, which were not loaded by this
                    // instance.
                    if (containerAssetLoadProxy != null)
                    {
                        AssetManager.AssetManager.Instance.UnloadAssets(containerAssetLoadProxy.LoadId);
                        containerAssetLoadProxy = null;
                    }
                }
            }

            // Extra assets are released whether or not the container is cached.
            if (extraAssetLoadProxy != null)
            {
                AssetManager.AssetManager
                            .Instance.UnloadAssets(extraAssetLoadProxy.LoadId);
                extraAssetLoadProxy = null;
            }
        }

        /// <summary>
        /// Called when this state is being suspended, usually because a new state is being pushed on the stack.
        /// </summary>
        public virtual void OnSuspend()
        {
            suspended = true;
        }

        /// <summary>
        /// This state object can dispatch events through the state controller.
        /// </summary>
        public void DispatchEvent(string e, PropertyContainer data = null)
        {
            // Without a controller the event is dropped.
            if (controller != null)
            {
                controller.DispatchEvent(e, data);
            }
        }

        /// <summary>
        /// Events dispatched from the state machine can be propagated into a state for handling.
        /// </summary>
        public virtual void OnStateMachineEvent(string e, PropertyContainer data)
        {
        }

        /// <summary>
        /// Called internally when loading has completed in OnLoad;
        /// compatibility for state machine can be grouped here.
        /// </summary>
        protected virtual void OnLoaded()
        {
            // Transitions override this and OnComplete to send "transition_" events instead.
            DispatchEvent("state_loaded");
        }

        /// <summary>
        /// Called when state has suspended itself but is ready for resume after child state has completed.
        /// </summary>
        protected virtual void OnPreparedToResume()
        {
            DispatchEvent("state_prepared_to_resume");
        }

        /// <summary>
        /// Usually called when state has ended itself (self contained in container).
        /// Compatibility for newer state machine revolves around parameters being set.
        /// </summary>
        protected virtual void OnComplete()
        {
            DispatchEvent("state_complete");
        }


        /******************************************
        * PROPERTIES
        ******************************************/

        public PropertyContainer StateData
        {
            get { return stateData; }
            set { stateData = value; }
        }

        public PropertyContainer LastStateData
        {
            get { return lastStateData; }
            set { lastStateData = value; }
        }

        public bool IsSuspended
        {
            get { return suspended; }
        }

        public BaseGameStateContainer Container
        {
            get { return container; }
            set { container = value; }
        }

        public GameStateDef StateDef
        {
            get { return stateDef; }
            set { stateDef = value; }
        }
        
        /// <summary>
        /// Override to list extra asset keys; any entry makes OnLoad wait for an async load of
        /// them.
        /// </summary>
        public virtual List<string> AssetKeysToLoad
        {
            get { return new List<string>(); }
        }

        public GameStateController Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Static, so cached containers are shared by all states and controllers, at most one per
        /// AssetKey.
        /// </summary>
        private static Dictionary<string, BaseGameStateContainer> cachedContainers = new Dictionary<string, BaseGameStateContainer>();
    }
}
