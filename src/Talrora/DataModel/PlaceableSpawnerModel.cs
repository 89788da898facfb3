/*
 * Keeps the saved state of one placeable spawner: its spawner definition id, a count of collected
 * items, and a map of per-item states keyed by generated ids. A nested SpawnItemModel wraps each
 * item's state, and its setters write straight into that item's map, deleting keys whose value is
 * empty or not positive. CacheGSData rebuilds the item list from the stored map. CreateStateData
 * instead makes one fresh item per unit of the definition's TotalCount and replaces both the list
 * and the stored map. SpawnerDef is looked up from SpawnerDefId on every read, so that id must be
 * set before SpawnerDef is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using gs;
using gs.data;
using gs.log;
using gs.util;

using Core.JSON;

using Talrora;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.Managers;

namespace Talrora.DataModel
{
    /// <summary>
    /// Model that stores state information about PlaceableSpawners.
    /// </summary>
    public class PlaceableSpawnerModel : BaseModel
    {
        /// <summary>
        /// Model that stores state information about items that have or can be spawned.
        /// </summary>
        /// <remarks>
        /// Subclass currently does not have a setter because it is created when the StateData is create on the PlaceableSpawnerModel.
        /// Otherwise there would be an entry for each spawn item, possibly with SpawnItemModels that have no unique data.
        /// </remarks>
        public class SpawnItemModel : BaseModel
        {
            /// <summary>
            /// Keys inside one item's state map. Each setter below removes its key rather than
            /// storing an empty value.
            /// </summary>
            public const string PLACEABLE_ID_KEY = "placeableid";
            public const string TIMER_ID_KEY = "timerid";
            public const string MARKER_ID_KEY = "markerid";
            public const string SPAWN_CHANCE_DELTA_KEY = "spawnchancedelta";

            /// <summary>
            /// Back reference to the owning spawner, set once in the constructor.
            /// </summary>
            private PlaceableSpawnerModel spawnerModel;

            private string id;
            private string cachedPlaceableId;
            private string cachedTimerId;
            private string cachedMarkerId;
            private int cachedSpawnChanceDelta;
            
            /// <summary>
            /// A null state skips caching, which leaves the cached strings null and the delta at
            /// zero.
            /// </summary>
            public SpawnItemModel(PlaceableSpawnerModel spawnerModel, string id, IDictionary<string, object> state)
            {
                this.spawnerModel = spawnerModel;
                this.id = id;
                this.stateData = state;

                if (this.stateData != null)
                {
                    this.CacheGSData();
                }
            }

            protected override void CacheGSData()
            {
                base.CacheGSData();
                this.TryGetStateProperty(PLACEABLE_ID_KEY, out this.cachedPlaceableId, true);
                this.TryGetStateProperty(TIMER_ID_KEY, out this.cachedTimerId, true);
                this.TryGetStateProperty(MARKER_ID_KEY, out this.cachedMarkerId, true);
                this.TryGetStateProperty(SPAWN_CHANCE_DELTA_KEY, out this.cachedSpawnChanceDelta, true);
            }

            public PlaceableSpawnerModel SpawnerModel
            {
                get { return this.spawnerModel; }
            }

            public string Id
            {
                get { return this.id; }
            }

            public string PlaceableId
            {
                get { return this.cachedPlaceableId; }
                set
                {
                    this.cachedPlaceableId = value;

                    // Null or empty removes the key, so an item with no placeable keeps no entry
                    // for it in its map.
                    if (string.IsNullOrEmpty(this.cachedPlaceableId))
                    {
                        this.State.Del(PLACEABLE_ID_KEY);
                    }
                    else
                    {
                        this.SetStateProperty(PLACEABLE_ID_KEY, this.cachedPlaceableId);
                    }
                }
            }

            public string TimerId
            {
                get { return this.cachedTimerId; }
                set
                {
                    this.cachedTimerId = value;

                    if (string.IsNullOrEmpty(this.cachedTimerId))
                    {
                        this.State.Del(TIMER_ID_KEY);
                    }
                    else
                    {
                        this.SetStateProperty(TIMER_ID_KEY, this.cachedTimerId);
                    }
                }
            }
            
            public string MarkerId
            {
                get { return this.cachedMarkerId; }
                set 
                {
                    this.cachedMarkerId = value;

                    if (string.IsNullOrEmpty(this.cachedMarkerId))
                    {
                        this.State.Del(MARKER_ID_KEY);
                    }
                    else
                    {
                        this.SetStateProperty(MARKER_ID_KEY, this.cachedMarkerId);
                    }
                }
            }

            public int SpawnChanceDelta
            {
                get { return this.cachedSpawnChanceDelta; }
                set
                {
                    // A value of zero or below deletes the key, but the cached field keeps the
                    // value given, so a delta of -2 is returned by the getter yet never stored.
                    this.cachedSpawnChanceDelta = value;

                    //if spawn chance delta is default (0), remove from state
                    if (this.cachedSpawnChanceDelta <= 0)
                    {
                        this.State.Del(SPAWN_CHANCE_DELTA_KEY);
                    }
                    else
                    {
                        this.SetStateProperty(SPAWN_CHANCE_DELTA_KEY, this.cachedSpawnChanceDelta);
                    }
                }
            }
        }

        //////////// MAP KEY CONSTANTS
        
        // In map that spawner state info will live here
        public const string STATE_PATH = "placeablespawners";

        // Map keys
        public const string PLACEABLE_SPAWNER_DEF_ID_KEY = "spawndefid";
        public const string SPAWN_ITEMS_KEY = "spawnitems";
		public const string TOTAL_ITEMS_COLLECTED_KEY = "totalitemscollected";

        private string id;

        private string cachedSpawnerDefId;
        private int cachedTotalSpawnItemsCollected;
        /// <summary>
        /// Starts empty. CacheGSData fills it from state, and the SpawnItemModels setter replaces
        /// it.
        /// </summary>
        private List<SpawnItemModel> cachedSpawnItemModels = new List<SpawnItemModel>();

        /// <summary>
        /// A null state leaves the def id null, the total at zero and the item list empty.
        /// </summary>
        public PlaceableSpawnerModel(string id, IDictionary<string, object> state)
        {
            this.id = id;
            this.stateData = state;

            if (this.stateData != null)
            {
                this.CacheGSData();
            }
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            this.TryGetStateProperty(PLACEABLE_SPAWNER_DEF_ID_KEY, out this.cachedSpawnerDefId, true);
			this.TryGetStateProperty(TOTAL_ITEMS_COLLECTED_KEY, out this.cachedTotalSpawnItemsCollected, true);

            // Each entry of the stored items map becomes one SpawnItemModel appended to the list.
            // An entry whose value is not a Dictionary<string, object> gets a model with null
            // state.
            Dictionary<string, object> spawnItemStates = null;
            if (this.TryGetStateProperty(SPAWN_ITEMS_KEY, out spawnItemStates, true))
            {
                foreach (var keyValuePair in spawnItemStates)
                {
                    this.CreateSpawnItemModel(keyValuePair.Key, keyValuePair.Value as Dictionary<string, object>);
                }
            }
        }

        /// <summary>
        /// Expects spawnerData to hold the def id under "spawnerDefId". Resets the collected total
        /// to 0 before building items.
        /// </summary>
        public void CreateStateData(Dictionary<string, object> spawnerData)
        {
            // Set spawner definition id.
            this.SpawnerDefId = spawnerData.Get<string>("spawnerDefId");
            
            // Initialize total items picked up to 0.
			this.TotalSpawnItemsCollected = 0;

            // Get the current spawn items state, or a new one if there is none.
            Dictionary<string, object> spawnItemsState = this.State.GetOSD<Dictionary<string, object>>(PlaceableSpawnerModel.SPAWN_ITEMS_KEY, Data.Obj());

            List<SpawnItemModel> spawnItemModels = new List<SpawnItemModel>();
            // SpawnerDef is looked up from SpawnerDefId, which is why that id is set first. A
            // TotalCount of 3 makes three items with new Guid ids, and a TotalCount of 0 makes
            // none.
            for (int count = 0; count < this.SpawnerDef.TotalCount; ++count)
            {
                // Create the item's unique id.
                string spawnItemId = Guid.NewGuid().ToString();
                
                // Get the state for the item, or create a new one.
                Dictionary<string, object> spawnItemState = spawnItemsState.GetOSD<Dictionary<string, object>>(spawnItemId, Data.Obj());
                
                // Create the spawn item model that tracks the unique state of the item.
                SpawnItemModel model = this.CreateSpawnItemModel(spawnItemId, spawnItemState);
                spawnItemModels.Add(model);
            }
            // CreateSpawnItemModel already appended each model to the old list. Assigning here
            // replaces that list with only the new items and rewrites the stored items map from
            // them, so items loaded earlier drop out of both.
            this.SpawnItemModels = spawnItemModels;
        }

        /// <summary>
        /// Builds a model bound to this spawner and appends it to the cached list without touching
        /// the stored items map.
        /// </summary>
        private SpawnItemModel CreateSpawnItemModel(string id, Dictionary<string, object> data)
        {
            SpawnItemModel spawnItemModel = new SpawnItemModel(this, id, data);
            this.cachedSpawnItemModels.Add(spawnItemModel);
            return spawnItemModel;
        }

        public string Id
        {
            get { return this.id; }
        }

        public string SpawnerDefId
        {
            get { return this.cachedSpawnerDefId; }
            // Unlike the item setters, this passes the value straight to SetStateProperty, null
            // included.
            set { this.cachedSpawnerDefId = value; this.SetStateProperty(PlaceableSpawnerModel.PLACEABLE_SPAWNER_DEF_ID_KEY, this.cachedSpawnerDefId); }
        }

		public int TotalSpawnItemsCollected
		{
			get { return this.cachedTotalSpawnItemsCollected;  }
			set { this.cachedTotalSpawnItemsCollected = value; this.SetStateProperty(PlaceableSpawnerModel.TOTAL_ITEMS_COLLECTED_KEY, this.cachedTotalSpawnItemsCollected); }
		}

        /// <summary>
        /// The setter rebuilds the items map with each model's Id as key and its State as value. If
        /// two models share an id, the map keeps only the last one's state while the list still
        /// holds both.
        /// </summary>
        public List<SpawnItemModel> SpawnItemModels
        {
            get { return this.cachedSpawnItemModels; }
            set
            { 
                this.cachedSpawnItemModels = value;
                Dictionary<string, object> newData = new Dictionary<string, object>();
                foreach (var itemModel in this.cachedSpawnItemModels)
                {
                    newData[itemModel.Id] = itemModel.State;
                }
                this.SetStateProperty(PlaceableSpawnerModel.SPAWN_ITEMS_KEY, newData);
            }
        }
        
        /// <summary>
        /// Resolved through PlaceableSpawnerManager on every read rather than cached, so a change
        /// to SpawnerDefId shows up at once.
        /// </summary>
        public PlaceableSpawnerDef SpawnerDef
        {
            get { return PlaceableSpawnerManager.GetSpawnerDef(this.cachedSpawnerDefId); }
        }
        
    }
}
