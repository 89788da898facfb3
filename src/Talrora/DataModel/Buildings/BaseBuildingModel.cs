/*
 * Building model that keeps a building's persisted state dictionary and caches its def id, tier,
 * timer id, lifecycle state, bonus level and unlock timestamp in fields. The constructor takes the
 * state dictionary and fills those caches through CacheGSData, which subclasses extend. Property
 * setters update the cache and write the matching key into State directly, so none of them raise
 * ModelChanged; BuildingState raises BuildingStateChanged instead and stamps the unlock time once.
 * Definition data such as GroupId comes from BuildingManager through BuildingDefId.
 */
using System.Collections.Generic;
using gs;
using Core;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings
{
    public class BaseBuildingModel : BaseModel
    {
        public const string BUILDING_DEF_ID_KEY = "buildingdefid";
        public const string TIER_KEY = "tier";
        public const string TIMER_ID_KEY = "timerid";
        public const string BUILDING_STATE_KEY = "buildingstate";
        public const string BONUS_LEVEL_KEY = "bonuslevel";
        public const string UNLOCKED_TS_KEY = "unlockedts";
        
        public enum BuildingStates
        {
            None,
            Constructing,
            Constructed,
            Working,
            Idling,
            Dirty,
            FloodedBroken,
            Broken,
            Dilapidated,
            Repairing,
            Repaired
        }
        
        protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseBuildingModel>();

        protected string id;
        protected string cachedBuildingDefId;
        protected string cachedTimerId;
        protected BuildingStates cachedBuildingState;
        protected BuildingStates cachedPrevBuildingState;
        protected long cachedUnlockedTS;
        /// <summary>
        /// -1 marks not loaded; CacheGSData overwrites it with 0 when the key is absent, because
        /// TryGetStateProperty always assigns default(T).
        /// </summary>
        protected int cachedTier = -1;
        protected int cachedBuildingBonusLevel = -1;
        
        public delegate void BuildingStateChangedHandler(BaseBuildingModel CatModel);
        /// <summary>
        /// Raised from the BuildingState setter after the new state is stored and any unlock
        /// timestamp has been written.
        /// </summary>
        public event BuildingStateChangedHandler BuildingStateChanged;
        
        public BaseBuildingModel(string id, IDictionary<string, object> state)
        {
            this.id = id;
            // Set before CacheGSData so reads go against the supplied dictionary rather than a
            // lookup by fullStatePath.
            this.stateData = state;

            // Virtual call: subclass overrides run here, before the subclass constructor body, so
            // they can rely only on subclass fields that have initializers.
            CacheGSData();
        }

        /// <summary>
        /// Only the def id is present, so CacheGSData takes the building state from the def's
        /// initial state and leaves the other cached values at their defaults.
        /// </summary>
        public static Dictionary<string, object> CreateDefaultState(string buildingDefId)
        {
            return new Dictionary<string, object>
            {
                {BUILDING_DEF_ID_KEY, buildingDefId}
            };
        }

        protected override void CacheGSData()
        {
            TryGetStateProperty(TIMER_ID_KEY, out cachedTimerId);
            TryGetStateProperty(TIER_KEY, out cachedTier);
            // Must be read before the building state below, since BuildingDef resolves through
            // BuildingDefId.
            TryGetStateProperty(BUILDING_DEF_ID_KEY, out cachedBuildingDefId);
            
            string buildingStateString;
            if (!TryGetStateProperty(BUILDING_STATE_KEY, out buildingStateString))
            {
                // No stored state: start from the def's configured initial state, with None passed
                // as the fallback value.
                cachedBuildingState = EnumUtils.StringToEnum<BuildingStates>(BuildingDef.InitialBuildingState, BuildingStates.None);
            }
            else
            {
                cachedBuildingState = EnumUtils.StringToEnum<BuildingStates>(buildingStateString, BuildingStates.None);    
            }
            
            // No transition has happened yet, so previous and current state start equal.
            cachedPrevBuildingState = cachedBuildingState;
            
            TryGetStateProperty(BONUS_LEVEL_KEY, out cachedBuildingBonusLevel);
            TryGetStateProperty(UNLOCKED_TS_KEY, out cachedUnlockedTS);
        }

        public virtual void CopyStatefulData( BaseBuildingModel model )
        {
            
        }
        
        public int Tier
        {
            get 
            {
                // Values below 1, including the 0 from an absent key, read as 1; the clamp updates
                // only the cache, not the stored state.
                if (cachedTier < 1)
                {
                    cachedTier = 1;
                }
                return cachedTier;
            }
            set 
            { 
                // Tier only ever increases; an equal or lower value is ignored. Example: stored 2,
                // setting 1 leaves 2, setting 3 stores 3.
                if (value > cachedTier)
                {
                    cachedTier = value;
                    gs.data.Data.Set<int>(State, TIER_KEY, cachedTier);
                }
            }
        }

        public string GroupId
        {
            get { return BuildingDef.GroupId; }
        }

        public string Id
        {
            get { return id; }
        }

        public string BuildingDefId
        {
            get { return cachedBuildingDefId; }
            set
            {
                cachedBuildingDefId = value;
                gs.data.Data.Set<string>(State, BUILDING_DEF_ID_KEY, cachedBuildingDefId);
            }
        }

        public string TimerId
        {
            get { return cachedTimerId; }
            set
            {
                cachedTimerId = value;
                // Null or empty removes the key instead of storing an empty id.
                if (string.IsNullOrEmpty(cachedTimerId))
                {
                    gs.data.Data.Del(State, TIMER_ID_KEY);   
                }
                else
                {
                    gs.data.Data.Set<string>(State, TIMER_ID_KEY, cachedTimerId);
                }
            }
        }
        
        public BuildingStates BuildingState
        {
            get { return cachedBuildingState; }
            set
            {
                // Setting the current state again is a no-op: no write, no previous-state update
                // and no event.
                if (cachedBuildingState == value)
                {
                    return;
                }

                cachedPrevBuildingState = cachedBuildingState;
                cachedBuildingState = value;
                
                // None is represented by the absence of the key; every other state is stored by
                // enum name.
                if (cachedBuildingState == BuildingStates.None)
                {
                    gs.data.Data.Del(State, BUILDING_STATE_KEY);
                }
                else
                {
                    gs.data.Data.Set<string>(State, BUILDING_STATE_KEY, cachedBuildingState.ToString());
                }

                // The unlock stamp is written only while it is still 0 or less. It is set on
                // reaching Constructed, or on reaching Idling from any state except None; e.g.
                // None to Idling leaves it unset, Working to Idling sets it.
                if (UnlockedTS <= 0)
                {
                    if (cachedBuildingState == BuildingStates.Constructed)
                    {
                        UnlockedTS = ServerTimestampManager.NowTimestamp;
                    }
                    else if (cachedBuildingState == BuildingStates.Idling && cachedPrevBuildingState != BuildingStates.None)
                    {
                        UnlockedTS = ServerTimestampManager.NowTimestamp;
                    }
                }

                // Unlike ModelChanged this event has no default handler, hence the null check.
                if (BuildingStateChanged != null)
                {
                    BuildingStateChanged(this);
                }
            }
        }

        public int BuildingBonusLevel
        {
            get 
            {
                if (cachedBuildingBonusLevel < 0)
                {
                    cachedBuildingBonusLevel = 0;
                }
                return cachedBuildingBonusLevel;
            }
            set 
            { 
                // Same rule as Tier: only a larger value is stored.
                if (value > cachedBuildingBonusLevel)
                {
                    cachedBuildingBonusLevel = value;
                    gs.data.Data.Set<int>(State, BONUS_LEVEL_KEY, cachedBuildingBonusLevel);
                }
            }
        }
        
        public long UnlockedTS
        {
            get
            {
                // Negative values read as 0, which the BuildingState setter treats as not unlocked
                // yet.
                if (cachedUnlockedTS < 0)
                {
                    cachedUnlockedTS = 0;
                }
                return cachedUnlockedTS;
            }
            set
            {
                cachedUnlockedTS = value;
                gs.data.Data.Set<long>(State, UNLOCKED_TS_KEY, cachedUnlockedTS);
            }
        }
        
        public BuildingDef BuildingDef
        {
            // Looked up through BuildingManager on every access, not cached.
            get { return BuildingManager.GetBuildingDef(BuildingDefId); }
        }

        public BuildingStates PrevBuildingState
        {
            get { return cachedPrevBuildingState; }
        }
    }
}
