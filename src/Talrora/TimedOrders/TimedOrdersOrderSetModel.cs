/*
 * Models one set of timed-order cargos and its reward, keeping cached copies of values that it
 * mirrors into a state dictionary through BaseModel's state accessors. A set is either loaded from
 * existing state, where the constructor runs CacheGSData to read the reward, the set state and one
 * TimedOrdersCargoModel per entry under the cargos key, or filled from incoming data by
 * CreateStateData. CreateStateData writes the reward fields, resets the set to WaitingToLoad, and
 * creates the cargo models with their state entries. Every setter updates the cache and the state
 * together, and changing OrderSetState notifies OrderStateChangedEvent listeners. The set counts
 * as filled when each of its cargos is.
 */
using System.Collections.Generic;
using System.Linq;
using Talrora.Sandbox;
using Core;

namespace Talrora.DataModel
{
    public class TimedOrdersOrderSetModel : BaseModel
    {
        /// <summary>
        /// Stored in state as its int value under ordersetstate. The getter casts it back, so an
        /// unknown stored int yields an unnamed States value.
        /// </summary>
        public enum States
        {
            WaitingToLoad = 0,
            Loading = 1,
            Filled = 2
        }

        /// <summary>
        /// These state keys are lower case and differ from the camel-case keys read from incoming
        /// data in CreateStateData.
        /// </summary>
        public const string CARGOS_KEY = "cargos";
        public const string ORDER_SET_STATE_KEY = "ordersetstate";
        public const string REWARD_ID_KEY = "rewardid";
        public const string REWARD_COUNT_KEY = "rewardcount";

        private string id;
        private int index;
        private string cachedRewardId;
        private int cachedRewardCount;
        private int cachedOrderSetState;

        private List<TimedOrdersCargoModel> cachedCargoModels = new List<TimedOrdersCargoModel>();
        private TimedOrdersModel timedOrdersModel;

        /// <summary>
        /// Raised after every OrderSetState assignment, including one that keeps the same value.
        /// </summary>
        public System.Action<TimedOrdersOrderSetModel> OrderStateChangedEvent;

        public TimedOrdersOrderSetModel(TimedOrdersModel timedOrdersModel, string id, int index, IDictionary<string, object> stateData)
        {
            this.timedOrdersModel = timedOrdersModel;
            this.id = id;
            this.index = index;
            this.stateData = stateData;

            // A null state skips caching, leaving the cached fields at their defaults and the
            // cargo list empty.
            if (stateData != null)
            {
                CacheGSData();
            }
        }

        public void CreateStateData(object data)
        {
            RewardId = gs.data.Data.Get<string>(data, "rewardId");
            RewardCount = gs.data.Data.Get<int>(data, "rewardCount");
            // The state setter raises OrderStateChangedEvent here, before the cargo list is
            // cleared and rebuilt below, so listeners still see the previous cargo models.
            OrderSetState = States.WaitingToLoad;

            cachedCargoModels.Clear();

            Dictionary<string, object> orderSetCargoData = gs.data.Data.Get<Dictionary<string, object>>(data, "orderSetCargoData");
            Dictionary<string, object> orderSetState;
            // Creates the cargos map in state when it is absent, so the cargo entries written
            // below have a parent map.
            if (!TryGetStateProperty<Dictionary<string, object>>(CARGOS_KEY, out orderSetState))
            {
                orderSetState = new Dictionary<string, object>();
                gs.data.Data.Set(State, CARGOS_KEY, orderSetState);
            }

            foreach (KeyValuePair<string, object> cargoDataPair in orderSetCargoData)
            {
                Dictionary<string, object> cargoState;
                // An existing cargo state entry under the same key is reused, so a cargo keeps its
                // stored state when the set is filled again. Otherwise an empty entry is added.
                if (gs.data.Data.Has(orderSetState, cargoDataPair.Key))
                {
                    cargoState = gs.data.Data.Get<Dictionary<string, object>>(orderSetState, cargoDataPair.Key);
                }
                else
                {
                    cargoState = new Dictionary<string, object>();
                    gs.data.Data.Set(orderSetState, cargoDataPair.Key, cargoState);
                }

                TimedOrdersCargoModel newCargoModel = CreateCargoModel(cargoDataPair.Key, cargoState);
                // CreateCargoModel has already added this model to cachedCargoModels. This call
                // then fills its state from the cargo's incoming data.
                newCargoModel.CreateStateData(cargoDataPair.Value);
            }

        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            TryGetStateProperty(REWARD_ID_KEY, out cachedRewardId);
            TryGetStateProperty(REWARD_COUNT_KEY, out cachedRewardCount);
            TryGetStateProperty(ORDER_SET_STATE_KEY, out cachedOrderSetState);

            Dictionary<string, object> cargoDataMap;
            if (TryGetStateProperty(CARGOS_KEY, out cargoDataMap))
            {
                foreach (KeyValuePair<string, object> cargoDataPair in cargoDataMap)
                {
                    // Entries whose value is not a dictionary reach CreateCargoModel as null
                    // through the as cast.
                    CreateCargoModel(cargoDataPair.Key, cargoDataPair.Value as Dictionary<string, object>);
                }
            }

        }

        private TimedOrdersCargoModel CreateCargoModel(string id, Dictionary<string, object> data)
        {
            // Builds the cargo, binds its state through SetAndCacheGSData and appends it, so the
            // caller gets the same instance the list holds.
            TimedOrdersCargoModel timedOrdersCargoModel = new TimedOrdersCargoModel(this, id);
            timedOrdersCargoModel.SetAndCacheGSData(data);
            cachedCargoModels.Add(timedOrdersCargoModel);
            return timedOrdersCargoModel;
        }

        public TimedOrdersCargoModel GetCargoModel(string id)
        {
            // Returns the first cargo whose Id matches, or null when none does.
            return cachedCargoModels.FirstOrDefault((TimedOrdersCargoModel cargoModel) =>
            {
                return cargoModel.Id == id;
            });
        }

        public bool Filled
        {
            get
            {
                // An empty cargo list counts as filled, since the loop finds no unfilled cargo.
                foreach (TimedOrdersCargoModel timedOrdersCargoModel in cachedCargoModels)
                {
                    if (!timedOrdersCargoModel.Filled)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public string GetTrackingSource()
        {
            // Strips the order_set_ prefix and pads the number to two digits: order_set_3 gives 03
            // and order_set_12 gives 12. int.Parse throws FormatException if what remains is not
            // an integer.
            return int.Parse(id.Replace("order_set_", string.Empty)).ToString("D2");
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
        }

        public List<TimedOrdersCargoModel> CargoModels
        {
            get
            {
                // Returns the live list, so changes made through it change this model's cargos.
                return cachedCargoModels;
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

        public int RewardCount
        {
            get
            {
                return cachedRewardCount;
            }
            set
            {
                cachedRewardCount = value;
                SetStateProperty(REWARD_COUNT_KEY, cachedRewardCount);
            }
        }

        public States OrderSetState
        {
            get
            {
                return (States)cachedOrderSetState;
            }
            set
            {
                cachedOrderSetState = (int)value;
                SetStateProperty(ORDER_SET_STATE_KEY, cachedOrderSetState);

                if (OrderStateChangedEvent != null)
                {
                    OrderStateChangedEvent.Invoke(this);
                }
            }
        }

        public TimedOrdersModel TimedOrdersModel
        {
            get
            {
                return timedOrdersModel;
            }
        }

    }
}
