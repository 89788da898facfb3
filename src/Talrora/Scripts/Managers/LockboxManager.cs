/*
 * Keeps three static lookup tables of lockbox, lockbox theme and lockbox quality definitions,
 * filled from the "lockboxes", "lockboxthemes" and "lockboxqualities" sections of the game config,
 * and builds lockbox scene objects from them. LoadDefs must run before any getter or CreateLockbox
 * by id can find anything; until then every lookup returns null. The string overload of
 * CreateLockbox resolves its id through GetLockboxDef and then hands off to the definition
 * overload, which instantiates the prefab.
 */
using System.Collections.Generic;

using Core.AssetManager;

using gs;
using gs.data;
using gs.log;

using UnityEngine;

using Talrora;
using Talrora.DataModel;
using Talrora.Utils;
using Talrora.GameStates.World;


namespace Talrora.Managers
{
    public static class LockboxManager
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        /// <summary>
        /// Keyed by the config key, and each definition is built from its key alone. Only LoadDefs
        /// fills these tables and only Dispose empties them.
        /// </summary>
        private static Dictionary<string, LockboxDef> lockboxDefs = new Dictionary<string, LockboxDef>();
        private static Dictionary<string, LockboxThemeDef> lockboxThemeDefs = new Dictionary<string, LockboxThemeDef>();
        private static Dictionary<string, LockboxQualityDef> lockboxQualityDefs = new Dictionary<string, LockboxQualityDef>();

        #region Initializing/Disposing
        public static void LoadDefs()
        {
            // Clearing first lets LoadDefs run again. Dictionary.Add throws on a duplicate key, so
            // reloading into filled tables would fail on the first existing id.
            Dispose();
            Dictionary<string, object> lockboxDictionary = Data.Get< Dictionary<string, object> >(TalroraDataManager.Config, "lockboxes");
            foreach (string key in lockboxDictionary.Keys)
            {
                lockboxDefs.Add(key, new LockboxDef(key));
            }

            Dictionary<string, object> lockboxThemeDictionary = Data.Get< Dictionary<string, object> >(TalroraDataManager.Config, "lockboxthemes");
            foreach (string key in lockboxThemeDictionary.Keys)
            {
                lockboxThemeDefs.Add(key, new LockboxThemeDef(key));
            }

            Dictionary<string, object> lockboxQualityDictionary = Data.Get< Dictionary<string, object> >(TalroraDataManager.Config, "lockboxqualities");
            foreach (string key in lockboxQualityDictionary.Keys)
            {
                lockboxQualityDefs.Add(key, new LockboxQualityDef(key));
            }
        }

        public static void LoadModels()
        {

        }

        public static void Init()
        {

        }
        
        public static void Dispose()
        {
            lockboxDefs.Clear();
            lockboxThemeDefs.Clear();
            lockboxQualityDefs.Clear();
        }
        #endregion

        #region Public Functions
        public static Lockbox CreateLockbox(LockboxDef lockboxDef)
        {
            // Returning here, before instantiation, means no prefab object is created for a null
            // definition.
            if (lockboxDef == null)
            {
                logger.Warn("LockboxDef was null!");
                return null;
            }
            
            // The prefab's Lockbox component is initialized with the definition before the caller
            // receives it.
            Lockbox lockbox = AssetManager.Instance.Instantiate<GameObject>("Lockbox").GetComponent<Lockbox>();
            lockbox.Init(lockboxDef);
            return lockbox;
        }
        
        public static Lockbox CreateLockbox(string lockboxId)
        {
            // A null, empty or unknown id all come back as null here, so this one warning covers
            // each of those cases.
            LockboxDef lockboxDef = LockboxManager.GetLockboxDef(lockboxId);

            if (lockboxDef == null)
            {
                logger.Warn("Could not load LockboxDef with id '{0}'!",
                    lockboxId);
                
                return null;
            }
            
            return CreateLockbox(lockboxDef);
        }
        #endregion
            
        #region Getters
        public static LockboxDef GetLockboxDef(string id)
        {
            // Dictionary.TryGetValue throws on a null key, so null and empty ids are answered with
            // null up front. The two getters below use the same guard.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            
            LockboxDef lockboxDef;
            if (lockboxDefs.TryGetValue(id, out lockboxDef))
            {
                return lockboxDef;
            }
            
            return null;
        }
        
        public static LockboxThemeDef GetLockboxThemeDef(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            
            LockboxThemeDef lockboxThemeDef;
            if (lockboxThemeDefs.TryGetValue(id, out lockboxThemeDef))
            {
                return lockboxThemeDef;
            }
            
            return null;
        }
        
        public static LockboxQualityDef GetLockboxQualityDef(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            
            LockboxQualityDef lockboxQualityDef;
            if (lockboxQualityDefs.TryGetValue(id, out lockboxQualityDef))
            {
                return lockboxQualityDef;
            }
            
            return null;
        }
        #endregion
    }
}
