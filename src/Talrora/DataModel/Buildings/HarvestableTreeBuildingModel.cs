/*
 * Harvestable tree building that adds a growth timer id, a growth start timestamp, a growing state
 * and a list of collectible child models to the base building state. CacheGSData reads these after
 * the base values and builds one collectible model per entry under collectibles. New collectibles
 * come from CreateCollectibleModel, which stores a fresh dictionary under collectibles.<id> and
 * hands that same instance to the child. Setters here go through SetStateProperty and so raise
 * ModelChanged.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class HarvestableTreeBuildingModel : BaseBuildingModel
    {
        public enum GrowingStates
        {
            not_grown,
            growing,
            ready_to_harvest
        }
        
        public const string GROWTH_TIMER_ID = "growth_timer_id";
        public const string START_TIMESTAMP_KEY = "start_ts";
        public const string GROWING_STATE_KEY = "growing_state";
        public const string COLLECTIBLES_KEY = "collectibles";
        
        private string cachedGrowthTimerId;
        private long cachedStartTimestamp;
        private GrowingStates growingState;
        /// <summary>
        /// Its initializer runs before the base constructor calls CacheGSData, so the override can
        /// already add to it.
        /// </summary>
        private List<HarvestableTreeCollectibleModel> collectibleModels = new List<HarvestableTreeCollectibleModel>();

        public HarvestableTreeBuildingModel(string id, IDictionary<string, object> state) : base(id, state)
        {
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            TryGetStateProperty(GROWTH_TIMER_ID, out cachedGrowthTimerId);
            TryGetStateProperty(START_TIMESTAMP_KEY, out cachedStartTimestamp);

            string growingStateString;
            TryGetStateProperty(GROWING_STATE_KEY, out growingStateString);
            // Absent or empty means not_grown; any other string must be an exact GrowingStates
            // name, since Enum.Parse throws on names it does not know.
            if (string.IsNullOrEmpty(growingStateString))
            {
                growingState = GrowingStates.not_grown;
            }
            else
            {
                growingState = (GrowingStates)System.Enum.Parse(typeof(GrowingStates), growingStateString);
            }

            Dictionary<string, object> collectiblesData;
            TryGetStateProperty(COLLECTIBLES_KEY, out collectiblesData);

            if (collectiblesData != null)
            {
                foreach (KeyValuePair<string, object> collectibleKVP in collectiblesData)
                {
                    HarvestableTreeCollectibleModel collectibleModel = new HarvestableTreeCollectibleModel();
                    // A value that is not a dictionary reaches Init as null state data.
                    collectibleModel.Init(collectibleKVP.Key, collectibleKVP.Value as Dictionary<string, object>);
                    collectibleModels.Add(collectibleModel);
                }
            }
        }

        /// <summary>
        /// A new empty dictionary is written at this id's path and a new model appended even if one
        /// with this id is already cached; GetCollectibleModel returns the first match.
        /// </summary>
        public HarvestableTreeCollectibleModel CreateCollectibleModel(string id)
        {
            // Makes sure the collectibles container exists before the entry is written beneath it
            // as collectibles.<id>.
            if (!gs.data.Data.Has(State, COLLECTIBLES_KEY))
            {
                SetStateProperty(COLLECTIBLES_KEY, new Dictionary<string, object>());
            }

            string path = string.Format("{0}.{1}", COLLECTIBLES_KEY, id);
            
            Dictionary<string, object> collectibleData = new Dictionary<string, object>();
            // The dictionary instance stored here is the one given to the collectible's Init
            // below; each SetStateProperty call here raises ModelChanged on the tree.
            SetStateProperty(path, collectibleData);

            HarvestableTreeCollectibleModel collectibleModel = new HarvestableTreeCollectibleModel();
            collectibleModel.Init(id, collectibleData);
            collectibleModels.Add(collectibleModel);
            
            return collectibleModel;
        }

        public HarvestableTreeCollectibleModel GetCollectibleModel(string id)
        {
            foreach (HarvestableTreeCollectibleModel model in collectibleModels)
            {
                if (model.Id == id)
                {
                    return model;
                }
            }
            
            return null;
        }
        
        public long StartTimestamp
        {
            get { return cachedStartTimestamp; }
            set
            {
                cachedStartTimestamp = value;
                SetStateProperty(START_TIMESTAMP_KEY, cachedStartTimestamp);
            }
        }

        public GrowingStates GrowingState
        {
            get { return growingState; }
            set
            {
                growingState = value;
                // Stored by enum name so CacheGSData can parse it back.
                SetStateProperty(GROWING_STATE_KEY, growingState.ToString());
            }
        }

        public List<HarvestableTreeCollectibleModel> CollectibleModels
        {
            get { return collectibleModels; }
        }
        
        public string GrowthTimerId
        {
            get { return cachedGrowthTimerId; }
            set 
            { 
                cachedGrowthTimerId = value;
                // Stored even when null or empty, unlike the base building's TimerId, which
                // deletes its key.
                SetStateProperty(GROWTH_TIMER_ID, cachedGrowthTimerId);
            }
        }
    }
}
