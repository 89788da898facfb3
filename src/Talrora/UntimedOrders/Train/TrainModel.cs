/*
 * Models one train of order cars: its request or reward state and an ordered list of TrainCarModel
 * entries, each a BaseOrderModel with a reward id and a collected flag. A train is either loaded
 * from existing state by the constructor, where CacheGSData rebuilds the cars from the traincars
 * map, or filled from incoming data by CreateStateData. CreateStateData gives every car a new GUID
 * id and then replaces the stored car map. Setters on both classes update a cached field and the
 * state together. Aggregate properties report whether every car is filled, how many are, and
 * whether the filled cars have had their rewards collected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using gs.data;
using gs.log;
using Talrora.Managers;

namespace Talrora.DataModel
{
    public class TrainModel : BaseModel
    {     
        /// <summary>
        /// Adds a reward id and a collected flag to the base order fields, and keeps its owning
        /// train so it can build tracking ids.
        /// </summary>
        public class TrainCarModel : BaseOrderModel
        {
            public const string REWARD_ID_KEY = "rewardid";
            public const string REWARD_COLLECTED_KEY = "rewardcollected";

            private string id;
            private TrainModel trainModel;
            private string cachedRewardId;
            private bool cachedRewardCollected;

            public TrainCarModel(TrainModel trainModel, string id)
            {
                this.trainModel = trainModel;
                this.id = id;
            }
            
            public override void CreateStateData(System.Object trainCarData)
            {
                // Base fields are written first. rewardCollected is optional in the incoming data
                // and defaults to false.
                base.CreateStateData(trainCarData);
                RewardId = Data.Get<string>(trainCarData, "rewardId");
                RewardCollected = Data.Opt(trainCarData, "rewardCollected", false);
            }

            protected override void CacheGSData()
            {
                base.CacheGSData();
                TryGetStateProperty(REWARD_ID_KEY, out cachedRewardId);
                TryGetStateProperty(REWARD_COLLECTED_KEY, out cachedRewardCollected);
            }
            
            /// <summary>
            /// A new dictionary snapshot of the current values, so changing it touches neither this
            /// car nor its state.
            /// </summary>
            public Dictionary<string, object> ToStateDictionary()
            {
                return new Dictionary<string, object>()
                {
                    {REQUIRED_GOOD_KEY, RequiredGoodId},
                    {REQUIRED_GOOD_COUNT_KEY, RequiredGoodCount},
                    {XP_REWARD_KEY, XpReward},
                    {COIN_REWARD_KEY, CoinReward},
                    {REWARD_ID_KEY, RewardId},
                    {REWARD_COLLECTED_KEY, RewardCollected},
                    {FILLED_KEY, Filled}
                };
            }

            public TrainModel TrainModel
            {
                get
                {
                    return trainModel;
                }
            }

            public string Id
            {
                get
                {
                    return id;
                }
            }

            public string RewardId 
            {
                get
                {
                    return cachedRewardId;
                }
                set
                {
                    cachedRewardId = value;
                    SetStateProperty(REWARD_ID_KEY, cachedRewardId);
                }
            }

            public bool RewardCollected 
            {
                get
                {
                    return cachedRewardCollected;
                }
                set
                {
                    cachedRewardCollected = value;
                    SetStateProperty(REWARD_COLLECTED_KEY, cachedRewardCollected);
                }
            }

            public string GetTrackingSource()
            {
                // Builds the train number and the 1-based car position, both as two digits:
                // train_7 with this car third in the list gives 07_03. A car missing from
                // TrainCarModels gets IndexOf -1 and so position 00, and int.Parse throws
                // FormatException if no integer follows train_.
                string trainId = int.Parse(trainModel.Id.Replace("train_", string.Empty)).ToString("D2");
                string trainCarIndex = (trainModel.TrainCarModels.IndexOf(this) + 1).ToString("D2");
                return string.Format("{0}_{1}", trainId, trainCarIndex);
            }
        }

        public const string STATE_PATH = "trains";
        public const string CONFIG_PATH = "world.trains";

        public const string TRAIN_STATE_KEY = "trainstate";
        public const string TRAIN_CARS_KEY = "traincars";

        /// <summary>
        /// Saved in state as an int, so REWARD is stored as 1.
        /// </summary>
        public enum TrainStates
        {
            REQUEST = 0,
            REWARD
        }

        private string id;

        private TrainStates cachedTrainState;
        private List<TrainCarModel> cachedTrainCarModels = new List<TrainCarModel>();

        public TrainModel(string id, IDictionary<string, object> state)
        {
            this.id = id;
            stateData = state;

            if (stateData != null)
            {
                CacheGSData();
            }
        }

        public void CreateStateData(Dictionary<string, object> trainData)
        {
            // The boxed value must be an int for this unboxing cast to succeed. A missing key
            // starts the train at REQUEST.
            TrainState = trainData.ContainsKey("trainState") ? (TrainStates)(int)trainData["trainState"] : TrainStates.REQUEST;

            // Gets the traincars map from state, with a fresh Data.Obj() as the fallback, for the
            // per-car lookups below.
            IDictionary<string, object> trainCarsState = Data.GetOSD<IDictionary<string, object>>(State, TRAIN_CARS_KEY, (Dictionary<string, object>)Data.Obj());
            List<Dictionary<string, object>> trainCarsData = Data.Get<List<Dictionary<string, object>>>(trainData, "trainCarsData");
            List<TrainCarModel> newTrainCarModels = new List<TrainCarModel>();

            foreach (Dictionary<string, object> trainCarData in trainCarsData)
            {
                // Each car gets a new GUID, so car state stored under earlier ids is never matched
                // and every car starts from its fallback entry.
                string id = System.Guid.NewGuid().ToString();
                Dictionary<string, object> carState = Data.GetOSD<Dictionary<string, object>>(trainCarsState, id, (Dictionary<string, object>)Data.Obj());

                // CreateTrainCarModel also appends to cachedTrainCarModels, but that list is
                // discarded when TrainCarModels is assigned below, so only these new cars remain.
                TrainCarModel newModel = CreateTrainCarModel(id, carState);
                newTrainCarModels.Add(newModel);

                newModel.CreateStateData(trainCarData);
            }

            // The setter swaps in the new list and rewrites traincars from each car's State, keyed
            // by its GUID, which drops entries for cars not in the list.
            TrainCarModels = newTrainCarModels;
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            int trainStateValue;
            TryGetStateProperty(TRAIN_STATE_KEY, out trainStateValue);
            cachedTrainState = (TrainStates)trainStateValue;

            Dictionary<string, object> trainCarStateData;
            if (TryGetStateProperty(TRAIN_CARS_KEY, out trainCarStateData))
            {
                foreach (KeyValuePair<string, object> trainCarPair in trainCarStateData)
                {
                    // Values that are not dictionaries reach CreateTrainCarModel as null. Cars are
                    // appended in the map's enumeration order, which also fixes their tracking
                    // positions.
                    CreateTrainCarModel(trainCarPair.Key, trainCarPair.Value as Dictionary<string, object>);
                }
            }

            // A train loaded in REWARD state with no filled car is reset to REQUEST through the
            // setter, which also writes the reset to state.
            if (cachedTrainState == TrainStates.REWARD && FilledCarCount == 0)
            {
                TrainState = TrainStates.REQUEST;
            }
        }

        private TrainCarModel CreateTrainCarModel(string id, Dictionary<string, object> data)
        {
            TrainCarModel trainCarModel = new TrainCarModel(this, id);
            // Binds the car's state and caches its fields before the car joins the list.
            trainCarModel.SetAndCacheGSData(data);
            cachedTrainCarModels.Add(trainCarModel);
            return trainCarModel;
        }

        public string Id { get { return id; } }

        public TrainStates TrainState
        {
            get
            {
                return cachedTrainState;
            }
            set
            {
                cachedTrainState = value;
                SetStateProperty<int>(TRAIN_STATE_KEY, (int)cachedTrainState);
            }
        }

        public List<TrainCarModel> TrainCarModels
        {
            get { return cachedTrainCarModels; }
            set
            {
                cachedTrainCarModels = value;

                Dictionary<string, object> newTrainCarState = new Dictionary<string, object>();
                foreach (TrainCarModel trainCar in cachedTrainCarModels)
                {
                    // Keyed by car id, so a later car with a duplicate id overwrites the earlier
                    // entry.
                    newTrainCarState[trainCar.Id] = trainCar.State;
                }

                SetStateProperty(TRAIN_CARS_KEY, newTrainCarState);
            }
        }

        public int TrainSize
        {
            get
            {
                return cachedTrainCarModels.Count;
            }
        }

        public bool Filled
        {
            get
            {
                // An empty train counts as filled.
                foreach (TrainCarModel trainCarModel in cachedTrainCarModels)
                {
                    if (!trainCarModel.Filled)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public int FilledCarCount
        {         
            get
            {
                int filledCarCount = 0;
                foreach (TrainCarModel trainCarModel in cachedTrainCarModels)
                {
                    if (trainCarModel.Filled)
                    {
                        filledCarCount++;
                    }
                }

                return filledCarCount;
            }
        }

        public bool AllRewardsAccepted
        {
            get
            {
                foreach (TrainCarModel trainCarModel in cachedTrainCarModels)
                {
                    // Only filled cars count, so an unfilled car with an uncollected reward does
                    // not make this false, and an empty train returns true.
                    if (!trainCarModel.RewardCollected && trainCarModel.Filled)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public TrainDef TrainDef
        {
            get
            {
                // Looked up by train id from UntimedOrdersManager on every access rather than
                // cached.
                return UntimedOrdersManager.GetTrainDef(id);
            }
        }        
    }
}
