/*
 * Tracks one farm plot: which good is planted, when growth started and an optional timer id, all
 * kept in the plot's own state dictionary. Growth is derived rather than stored: PlotState,
 * ElapsedTime, CompletionPercentage and GrowTimeLeft compare the local server clock minus start_ts
 * against the good's base build time after KittenBonusManager's farm bonus. Planting, rushing,
 * setting, harvesting and clearing only move the good id and start time; a cleared plot has an
 * empty id and a start of -1. A paused flag, held in memory only, freezes elapsed time at 0
 * between planting without a timer and starting it.
 */
using System;
using System.Collections.Generic;
using gs;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings
{
    public class FarmPlotModel : BaseModel
    {
        public enum PlotStates
        {
            Invalid,
            Available,
            Growing,
            ReadyToHarvest
        }

        public const string TIMER_ID_KEY     = "timer";
        public const string GOOD_ID_KEY      = "good";
        public const string START_TIMESTAMP_KEY = "start_ts";
        
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<FarmPlotModel>();
        
        private string id;
        private string cachedGoodId;
        private long cachedStartTimestamp;
        private string cachedTimerId;
        /// <summary>
        /// True only when the constructor received no state dictionary.
        /// </summary>
        private bool isNew;
        /// <summary>
        /// Not persisted: a reloaded plot always starts unpaused. While true, ElapsedTime reads 0.
        /// </summary>
        private bool paused;
        
        public FarmPlotModel(string id, Dictionary<string, object> stateData = null)
        {
            this.id = id;
            this.stateData = stateData;
            if (this.stateData == null)
            {
                this.stateData = new Dictionary<string, object>();
                isNew = true;
            }
            CacheGSData();
        }

        /// <summary>
        /// Public re-read of the same three keys CacheGSData reads, with the same repair of a
        /// missing start time.
        /// </summary>
        public void CacheData()
        {
            TryGetStateProperty(TIMER_ID_KEY, out cachedTimerId);
            TryGetStateProperty(GOOD_ID_KEY, out cachedGoodId);
            TryGetStateProperty(START_TIMESTAMP_KEY, out cachedStartTimestamp);
            // A good without a valid start time is treated as planted now, which writes start_ts
            // and raises ModelChanged.
            if (HasGood && cachedStartTimestamp <= 0)
            {
                StartTime = ServerTimestampManager.NowLocalTimestamp;
            }
        }
        
        /// <summary>
        /// With startTimer false the plot is paused and start_ts is -1, so it stays Growing with 0
        /// elapsed until StartPlantGoodTimer runs.
        /// </summary>
        public void PlantGood(string goodId, bool startTimer = true)
        {
            GoodId = goodId;
            paused = !startTimer;
            
            if (startTimer)
            {
                StartPlantGoodTimer();
            }
            else
            {
                StartTime = -1;
            }
        }

        public void StartPlantGoodTimer()
        {
            StartTime = ServerTimestampManager.NowLocalTimestamp;
            paused = false;
        }

        public void HarvestGood()
        {
            // Ignored unless the good has finished growing; on success the good is cleared and
            // start_ts reset to -1.
            if (PlotState != PlotStates.ReadyToHarvest)
            {
                return;
            }

            GoodId = string.Empty;
            StartTime = -1;
        }

        /// <summary>
        /// Back-dates the start by the modified build time so ElapsedTime equals it and PlotState
        /// reads ReadyToHarvest. Example: build time 60 and now 1000 give start 940, elapsed 60,
        /// and 60 &lt; 60 is false. Needs a good whose def resolves, and while paused the plot
        /// still reads Growing.
        /// </summary>
        public void RushGood()
        {
            StartTime = ServerTimestampManager.NowLocalTimestamp - GetModifiedBuildTime(GoodsDef.BaseTimeToBuild);
        }

        /// <summary>
        /// Same back-dating as RushGood, applied to a newly set good so the plot is ready at once.
        /// </summary>
        public void SetPlot(string goodId)
        {
            GoodId = goodId;
            StartTime = ServerTimestampManager.NowLocalTimestamp - GetModifiedBuildTime(GoodsDef.BaseTimeToBuild);
        }

        public void ClearPlot()
        {
            GoodId = string.Empty;
            StartTime = -1;
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            TryGetStateProperty(TIMER_ID_KEY, out cachedTimerId);
            TryGetStateProperty(GOOD_ID_KEY, out cachedGoodId);
            TryGetStateProperty(START_TIMESTAMP_KEY, out cachedStartTimestamp);
            // CacheGSData runs from the constructor, so this write raises ModelChanged before any
            // subscriber can exist; only the empty default handler runs.
            if (HasGood && cachedStartTimestamp <= 0)
            {
                StartTime = ServerTimestampManager.NowLocalTimestamp;
            }
        }

        /// <summary>
        /// Applies the farm production bonus from KittenBonusManager to the base time; every timing
        /// property below goes through this.
        /// </summary>
        public int GetModifiedBuildTime(int baseBuildTime)
        {
            return KittenBonusManager.GetCeiledBonusModifiedItemValue(baseBuildTime, "kitten-bonus-prod-farm-tree"); 
        }
        
        public string Id
        {
            get { return id; }
        }

        public bool HasGood
        {
            get { return !string.IsNullOrEmpty(cachedGoodId); }
        }

        public string GoodId
        {
            get { return cachedGoodId; }
            set
            {
                // Unchanged values are skipped so no redundant write or ModelChanged occurs.
                if (cachedGoodId == value)
                {
                    return;
                }
                
                cachedGoodId = value;
                SetStateProperty(GOOD_ID_KEY, value);
            }
        }

        public GoodsDef GoodsDef
        {
            get
            {
                if (string.IsNullOrEmpty(cachedGoodId))
                {
                    return null;
                }

                return GoodsManager.GetGoodsDef(cachedGoodId);
            }
        }

        public int BuildTime
        {
            get
            {
                if (!HasGood)
                {
                    // -1 signals that no good is planted.
                    return -1;
                }
                
                return GetModifiedBuildTime(GoodsDef.BaseTimeToBuild);
            }
        }

        public PlotStates PlotState
        {
            get
            {
                // An empty good id means the plot is free; an id whose def cannot be found logs an
                // error and yields Invalid.
                if (string.IsNullOrEmpty(cachedGoodId))
                {
                    return PlotStates.Available;
                }

                GoodsDef goodsDef = GoodsDef;

                if (goodsDef == null)
                {
                    logger.Error("Unable to locate goods def for '{0}'.", cachedGoodId);
                    return PlotStates.Invalid;
                }

                // Growing while elapsed is strictly below the modified build time; equal or beyond
                // is ReadyToHarvest.
                return ElapsedTime < GetModifiedBuildTime(goodsDef.BaseTimeToBuild) ? PlotStates.Growing : PlotStates.ReadyToHarvest;
            }
        }

        public long StartTime
        {
            get { return cachedStartTimestamp;  }
            set 
            {
                cachedStartTimestamp = value;
                // Routed through SetStateProperty, so every StartTime change raises ModelChanged.
                SetStateProperty(START_TIMESTAMP_KEY, value);
            }
        }

        public long ElapsedTime
        {
            get 
            { 
                // Paused plots report 0; otherwise it is the local clock minus start_ts, which
                // keeps growing past the build time.
                if (!paused)
                    return  ServerTimestampManager.NowLocalTimestamp - cachedStartTimestamp;
                return 0;
            }
        }

        public long GrowTime
        {
            get { return HasGood ? GetModifiedBuildTime(GoodsDef.BaseTimeToBuild) : -1; }
        }

        public float CompletionPercentage
        {
            get 
            { 
                if (!HasGood)
                {
                    return 0;
                }

                float elapsedTime = ElapsedTime;
                int growTime = GetModifiedBuildTime(GoodsDef.BaseTimeToBuild);

                // Not capped: elapsed 30 with grow time 120 gives 25, elapsed 150 gives 125.
                return elapsedTime / (float)growTime * 100;
            }
        }

        public string TimerId
        {
            get { return cachedTimerId; }
            set
            {
                cachedTimerId = value;
                if (string.IsNullOrEmpty(cachedTimerId))
                {
                    // Written directly, so unlike GoodId and StartTime a timer change raises no
                    // ModelChanged.
                    gs.data.Data.Del(State, TIMER_ID_KEY);
                }
                else
                {
                    gs.data.Data.Set<string>(State, TIMER_ID_KEY, cachedTimerId);
                }
            }
        }

        public bool IsNew
        {
            get { return isNew; }
        }

        public bool IsGrowing
        {
            get 
            {
                float completion = CompletionPercentage;
                // Needs a timer id and a completion strictly between 0 and 100; a paused plot at 0
                // or a finished one is not growing.
                return !string.IsNullOrEmpty(TimerId) && (completion > 0 && completion < 100);
            }
        }

        public long GrowTimeLeft
        {
            get 
            {
                // No good or no timer id both report 0 left.
                if (!HasGood || string.IsNullOrEmpty(TimerId))
                {
                    return 0;
                }

                // Clamped at 0: grow time 120 with elapsed 90 gives 30, with elapsed 150 gives 0.
                return Math.Max(GetModifiedBuildTime(GoodsDef.BaseTimeToBuild) - ElapsedTime, 0);
            }
        }
    }
}
