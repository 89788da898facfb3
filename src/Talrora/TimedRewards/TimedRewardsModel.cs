/*
 * Tracks a stack of rewards that grows by one every IntervalSeconds of server time, up to
 * MaxStackCount, for one entry under timedrewards. The interval, cap, loot table and starting
 * count come from config. The current count and an anchor timestamp, from which elapsed intervals
 * are measured, live in state and are created on first load. Update turns whole intervals since
 * the anchor into stack count, and the Count, AnchorTimestamp and TimeToNextReward getters each
 * call it first. GetReward spends one count for one roll of the loot table.
 */
using Talrora.Managers;
using gs;
using gs.log;
using gs.data;

namespace Talrora.DataModel
{
    public class TimedRewardsModel : BaseModel
    {
        public const string BASE_DATA_PATH = "timedrewards";
        public const string INTERVAL_SECONDS_KEY = "intervalseconds";
        public const string MAX_STACK_COUNT_KEY = "maxstackcount";
        public const string LOOT_TABLE_ID_KEY = "loottableid";
        public const string STARTING_COUNT_KEY = "startingcount";
        public const string TIMER_ID_KEY = "timerid";
        public const string COUNT_KEY = "count";
        public const string ANCHOR_TIMESTAMP_KEY = "anchortimestamp";

        private string id;

        private long cachedIntervalSeconds;
        private int cachedMaxStackCount;
        private string cachedLootTableId;
        private int cachedStartingCount;
        private int cachedCount;
        private long cachedAnchorTimestamp;

        public TimedRewardsModel(string id)
        {
            this.id = id;
            // Config and state share the same path, timedrewards.<id>, and both are set before
            // CacheGSData runs.
            fullConfigPath = BASE_DATA_PATH + "." + id;
            fullStatePath = BASE_DATA_PATH + "." + id;
            CacheGSData();
        }

        private static Logger logger = LoggerFactory.GetLogger<TimedRewardsModel>();

        protected override void CacheGSData()
        {
            if (!TryGetConfigProperty(INTERVAL_SECONDS_KEY, out cachedIntervalSeconds))
            {
                logger.Error("This model does not have a definition for interval seconds!");
            }

            if (!TryGetConfigProperty(MAX_STACK_COUNT_KEY, out cachedMaxStackCount))
            {
                logger.Error("This model does not have a definition for max stack count!");
            }

            if (!TryGetConfigProperty(LOOT_TABLE_ID_KEY, out cachedLootTableId))
            {
                logger.Error("This model does not have a definition for loot table id!");
            }

            if (!TryGetConfigProperty(STARTING_COUNT_KEY, out cachedStartingCount))
            {
                logger.Error("This model does not have a definition for starting count!");
            }

            // Config is read first because a missing count is seeded from StartingCount. Assigning
            // through the private setter writes the count to state without calling Update.
            if (!TryGetStateProperty(COUNT_KEY, out cachedCount))
            {
                logger.Warn("This model does not have a count yet. Initializing it with the starting count");
                Count = StartingCount;
            }

            if (!TryGetStateProperty(ANCHOR_TIMESTAMP_KEY, out cachedAnchorTimestamp))
            {
                logger.Warn("This model does not have an anchor timestamp. Creating one now.");
                // A new anchor starts the first interval at load time.
                AnchorTimestamp = ServerTimestampManager.NowTimestamp;
            }
        }

        public void Update()
        {
            // Protect against the count ever going higher than the max
            if (cachedCount >= MaxStackCount)
            {
                // While the stack is full the anchor follows now, so no time builds up. After a
                // claim, the next interval therefore starts from the last Update rather than from
                // when the stack filled.
                AnchorTimestamp = ServerTimestampManager.NowTimestamp;
            }
            else
            {
                // Determine if the count needs to go up since the last known count
                long timeSinceLastAnchor = ServerTimestampManager.NowTimestamp - cachedAnchorTimestamp;
                // Only whole intervals count. IntervalSeconds must be positive, since a zero
                // interval makes this long division throw DivideByZeroException.
                int newCountsFromAnchor = (int)(timeSinceLastAnchor / IntervalSeconds);

                if (newCountsFromAnchor >= 1)
                {
                    // The anchor advances by whole intervals only and keeps the leftover. Example:
                    // interval 3600, anchor 1000 and now 8500 give 2 new counts and an anchor of
                    // 8200, so 300 seconds carry into the next interval.
                    AnchorTimestamp = cachedAnchorTimestamp + (newCountsFromAnchor * IntervalSeconds);
                    // Clamped to the cap: count 4, cap 5 and 2 new counts give 5.
                    Count = (cachedCount + newCountsFromAnchor > MaxStackCount) ? MaxStackCount : cachedCount + newCountsFromAnchor;
                }
            }
        }

        public LootContainerModel GetReward()
        {
            Update();

            LootContainerModel reward = null;
            if (Count > 0)
            {
                // One roll of the loot table. A count is spent only when LootManager returns a
                // container, and null is returned when the stack is empty or no loot came back.
                reward = Talrora.Managers.LootManager.GetLoot(LootTableId, 1);
                if (reward != null)
                {
                    Count--;
                }
            }

            return reward;
        }

        public long TimeToNextReward
        {
            get
            {
                Update();
                long timeSinceLastAnchor = ServerTimestampManager.NowTimestamp - AnchorTimestamp;
                long timeToNext = 0;
                // A full stack reports 0. Otherwise, with interval 3600 and 300 seconds since the
                // anchor, the result is 3300.
                if (Count < MaxStackCount)
                {
                    timeToNext = IntervalSeconds - (timeSinceLastAnchor % IntervalSeconds);
                }

                return timeToNext;
            }
        }

        public string Id { get { return id; } }
        public long IntervalSeconds { get { return cachedIntervalSeconds; } }
        public int MaxStackCount { get { return cachedMaxStackCount; } }
        public string LootTableId { get { return cachedLootTableId; } }
        public int StartingCount { get { return cachedStartingCount; } }

        public int Count
        {
            get
            {
                // Update reads the cached fields and writes through the private setters, which do
                // not call Update, so this getter cannot recurse.
                Update();
                return cachedCount;
            }
            private set
            {
                cachedCount = value;
                Data.Set(State, COUNT_KEY, cachedCount);
            }
        }

        public long AnchorTimestamp
        {
            get
            {
                Update();
                return cachedAnchorTimestamp;
            }
            private set
            {
                cachedAnchorTimestamp = value;
                Data.Set(State, ANCHOR_TIMESTAMP_KEY, cachedAnchorTimestamp);
            }
        }
    }
}
