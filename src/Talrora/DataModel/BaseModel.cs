/*
 * Base for models that wrap a config dictionary and a state dictionary kept in the gs data store
 * under TalroraDataManager.Config and TalroraDataManager.State. Config and State are looked up
 * lazily from fullConfigPath and fullStatePath unless a subclass has already assigned configData
 * or stateData. Subclasses read typed values with TryGetConfigProperty and TryGetStateProperty,
 * either inside their own dictionary or from the global root, and cache them in CacheGSData. State
 * writes made through SetStateProperty are followed by the ModelChanged event, so listeners hear
 * of every change made that way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
    public abstract class BaseModel
    {
        /// <summary>
        /// Per-model state dictionary; subclasses may assign it directly, otherwise State fills it
        /// lazily from the global state root.
        /// </summary>
        protected IDictionary<string, object> stateData;
        protected IDictionary<string, object> configData;
        protected string fullConfigPath = string.Empty;
        protected string fullStatePath = string.Empty;

        /// <summary>
        /// Starts with an empty handler, so DispatchModelChanged can invoke it without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event System.EventHandler ModelChanged = delegate { };
        
        protected BaseModel(){}

        //
        //  Return whether model has config data
        //
        public bool HasConfigData
        {
            // Checks the global config root at fullConfigPath rather than the cached Config, so
            // asking this does not fill configData.
            get { return gs.data.Data.Has<Dictionary<string, object>>(TalroraDataManager.Config, fullConfigPath); }
        }
        
        //
        //  Return whether model has state data
        //
        public bool HasStateData
        {
            // Reading State here may trigger its lazy lookup.
            get { return State != null; }
        }

        //
        //  Return config data
        //      ex. Config.Building.harvestable_tree
        //
        public virtual IDictionary<string, object> Config
        {
            get
            {
                // A null lookup result is not remembered: each access repeats the lookup until one
                // returns a dictionary.
                if (configData == null)
                {
                    configData = gs.data.Data.Opt<Dictionary<string, object>>(TalroraDataManager.Config, fullConfigPath, null);
                }
                return configData;
            }
        }

        public string FullConfigPath
        {
            get { return fullConfigPath; }
        }
        
        //
        //  Return state data
        //      ex. State.buildings.queued.contractor.bridge_above.bunny_contractor
        //
        public virtual IDictionary<string, object> State
        {
            get
            {
                if (stateData == null)
                {
                    stateData = gs.data.Data.Opt<Dictionary<string, object>>(TalroraDataManager.State, fullStatePath, null);
                }                
                return stateData;
            }
        }
        
        public string FullStatePath
        {
            get { return fullStatePath; }
        }

        //
        //  Cache common configuration data from GS
        //
        protected virtual void CacheGSData()
        {
        }

        public virtual List<string> GetAssetIds()
        {
            return null;
        }

        //
        //
        //  MODEL INTERFACE
        //
        //

        protected Dictionary<string, object> GetConfigData(string path)
        {
            return gs.data.Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, path);
        }

        /// <summary>
        /// With useLocalConfig true, path is resolved inside this model's Config; with false, it is
        /// resolved from the global config root. Returns false when Config is null or the key is
        /// absent.
        /// </summary>
        protected bool TryGetConfigProperty<T>(string path, out T configProperty, bool useLocalConfig = true)
        {
            // Assigned first so the out parameter holds default(T) on every false return, which
            // callers rely on as a fallback value.
            configProperty = default(T);
            
            if (!useLocalConfig)
            {
                if (gs.data.Data.Has<T>(TalroraDataManager.Config, path))
                {
                    configProperty = gs.data.Data.Get<T>(TalroraDataManager.Config, path);
                    return true;
                }
            } else if (Config != null && gs.data.Data.Has<T>(Config, path))
            {
                configProperty = gs.data.Data.Get<T>(Config, path);
                return true;
            }

            return false;
        }
        
        protected Dictionary<string, object> GetStateData(string path)
        {
            return gs.data.Data.Get<Dictionary<string, object>>(TalroraDataManager.State, path);
        }
        
        /// <summary>
        /// Same lookup rules as TryGetConfigProperty, against State or the global state root;
        /// returns false and default(T) when State is null or the key is missing.
        /// </summary>
        protected bool TryGetStateProperty<T>(string path, out T stateProperty, bool useLocalState = true)
        {
            stateProperty = default(T);
            
            if (!useLocalState)
            {
                if (gs.data.Data.Has<T>(TalroraDataManager.State, path))
                {
                    stateProperty = gs.data.Data.Get<T>(TalroraDataManager.State, path);
                    return true;
                }
            } else if (State != null && gs.data.Data.Has<T>(State, path))
            {
                stateProperty = gs.data.Data.Get<T>(State, path);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Writes into this model's State and then raises ModelChanged; state writes that should
        /// notify listeners have to go through here.
        /// </summary>
        protected void SetStateProperty<T>(string path, T value)
        {
            gs.data.Data.Set<T>(State, path, value);
            DispatchModelChanged();
        }
        
        /// <summary>
        /// If omitCondition accepts the value, the key is removed instead of stored, and
        /// ModelChanged fires only when something was actually deleted. Example: with v =&gt; v ==
        /// 0, writing 0 to a present key deletes it; writing 0 to an absent key does nothing.
        /// </summary>
        protected void SetStateProperty<T>(string path, T value, Func<T, bool> omitCondition)
        {
            if (omitCondition(value))
            {
                if (gs.data.Data.Has(State, path))
                {
                    gs.data.Data.Del(State, path);
                    DispatchModelChanged();
                }
            }
            else
            {
                SetStateProperty<T>(path, value);
            }
        }

        protected void DispatchModelChanged()
        {
            ModelChanged(this, EventArgs.Empty);
        }
    }
}
