/*
 * Keeps a production building's goods queue, its completed goods, the production start time and
 * its number of queue slots. CacheGSData copies these from the state dictionary into private
 * fields. Each mutator then changes the cached value and writes it straight back to State; an
 * empty list or a zero timestamp is stored by deleting its key. Producible goods, the maximum
 * queue size and the price of the next slot are not stored: they are looked up through
 * BuildingManager by the building's definition id.
 */
using System.Collections.Generic;
using Core;
using gs.data;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.DataModel.Buildings
{

    public class ProductionBuildingModel : BaseBuildingModel
    {
        public const string QUEUED_GOOD_IDS_KEY = "queuedgoodids";
        public const string ACTIVE_GOOD_ID_KEY = "activegoodid";
        public const string COMPLETED_GOOD_IDS_KEY = "completedgoodids";
        public const string PRODUCTION_STARTED_TIMESTAMP = "productionstartedtimestamp";
        public const string QUEUE_SIZE_KEY = "queuesize";


        /// <summary>
        /// These lists are initialized at declaration, which in C# runs before the base constructor
        /// body, so they are never null when CacheGSData appends to them.
        /// </summary>
        private List<string> cachedQueuedGoodIds = new List<string>();
        private List<string> cachedCompletedGoodIds = new List<string>();
        private List<string> producableGoodsIds;
        private long cachedProductionStartedTimestamp;
        private int cachedQueueSize;

        public ProductionBuildingModel (string id, IDictionary<string, object> state) : base(id, state)
        {

        }

        protected override void CacheGSData ()
        {
            base.CacheGSData();

            List<object> jsonQueuedGoodIds;
            // Each stored entry is cast to string, so a non-string entry makes the cast throw.
            if (TryGetStateProperty(QUEUED_GOOD_IDS_KEY, out jsonQueuedGoodIds))
            {
                for (int i = 0; i < jsonQueuedGoodIds.Count; i++)
                {
                    cachedQueuedGoodIds.Add((string) jsonQueuedGoodIds[i]);
                }
            }

            List<object> jsonCompletedGoodIds;
            if (TryGetStateProperty(COMPLETED_GOOD_IDS_KEY, out jsonCompletedGoodIds))
            {
                for (int i = 0; i < jsonCompletedGoodIds.Count; i++)
                {
                    cachedCompletedGoodIds.Add((string) jsonCompletedGoodIds[i]);
                }
            }

            TryGetStateProperty(PRODUCTION_STARTED_TIMESTAMP, out cachedProductionStartedTimestamp);

            // A stored slot count below the definition's default is raised to it. With a default
            // of 2, a missing value or a stored 1 both become 2, while a stored 4 stays 4.
            int defaultQueueSize = BuildingManager.GetDefaultProductionBuildingQueueSize(BuildingDefId);
            if(!TryGetStateProperty(QUEUE_SIZE_KEY, out cachedQueueSize) || cachedQueueSize < defaultQueueSize)
            {
                cachedQueueSize = defaultQueueSize;
            }
        }

        /// <summary>
        /// Free slots are counted against QueueSize, not MaxQueueSize.
        /// </summary>
        public bool CanEnqueueGoods()
        {
            return cachedQueuedGoodIds.Count < QueueSize;
        }

        /// <summary>
        /// Returns false and leaves the queue unchanged when all QueueSize slots are taken.
        /// </summary>
        public bool EnqueueGood(string goodId)
        {
            if (!CanEnqueueGoods())
            {
                return false;
            }

            cachedQueuedGoodIds.Add(goodId);
            // Assigning the same list back through the property is the step that persists it to
            // State.
            QueuedGoodIds = cachedQueuedGoodIds;

            return true;
        }

        /// <summary>
        /// Removes and returns the oldest queued id, first in first out. Returns null when the
        /// queue is empty.
        /// </summary>
        public string DequeueGood()
        {
            string goodId = null;

            if (cachedQueuedGoodIds.Count > 0)
            {
                goodId = cachedQueuedGoodIds[0];
                cachedQueuedGoodIds.RemoveAt(0);
                QueuedGoodIds = cachedQueuedGoodIds;
            }

            return goodId;
        }

        public void AddCompletedGood(string goodId)
        {
            cachedCompletedGoodIds.Add(goodId);
            CompletedGoodIds = cachedCompletedGoodIds;
        }

        /// <summary>
        /// List.Remove drops only the first matching id, so each duplicate needs its own call. An
        /// unknown id changes nothing in the list, but State is still rewritten.
        /// </summary>
        public void RemoveCompletedGood(string goodId)
        {
            cachedCompletedGoodIds.Remove(goodId);
            CompletedGoodIds = cachedCompletedGoodIds;
        }

        public void RemoveCompletedGoods()
        {
            cachedCompletedGoodIds.Clear();
            CompletedGoodIds = cachedCompletedGoodIds;
        }

        public List<string> QueuedGoodIds
        {
            get { return cachedQueuedGoodIds; }
            // The given list itself becomes the cached list, so later EnqueueGood or DequeueGood
            // calls also change the list the caller passed in.
            set
            {
                cachedQueuedGoodIds = value;

                // An empty queue is stored as an absent key rather than as an empty list.
                if (cachedQueuedGoodIds.Count == 0)
                {
                    Data.Del(State, QUEUED_GOOD_IDS_KEY);
                }
                else
                {
                    GSUtils.SetTypedList(State, QUEUED_GOOD_IDS_KEY, cachedQueuedGoodIds);
                }
            }
        }

        public List<string> CompletedGoodIds
        {
            get { return cachedCompletedGoodIds; }
            set
            {
                cachedCompletedGoodIds = value;

                if (cachedCompletedGoodIds.Count == 0)
                {
                    Data.Del(State, COMPLETED_GOOD_IDS_KEY);
                }
                else
                {
                    GSUtils.SetTypedList(State, COMPLETED_GOOD_IDS_KEY, cachedCompletedGoodIds);
                }
            }
        }

        public List<string> ProducableGoodsIds
        {
            get
            {
                // The list is built once on first access and kept for the model's lifetime. It is
                // ordered by ascending RequiredAccountLevel of each good's definition.
                if (producableGoodsIds == null)
                {
                    var goodIds = BuildingManager.GetProducableGoodsForBuilding(cachedBuildingDefId);

                    producableGoodsIds = new List<string>(goodIds.Keys);
                    producableGoodsIds.Sort(delegate (string a, string b)
                    {
                        GoodsDef goodsDefA = goodIds[a];
                        GoodsDef goodsDefB = goodIds[b];

                        return goodsDefA.RequiredAccountLevel.CompareTo(goodsDefB.RequiredAccountLevel);
                    });
                }

                return producableGoodsIds;
            }
        }

        public long ProductionStartedTimestamp
        {
            get
            {
                return cachedProductionStartedTimestamp;
            }
            set
            {
                // State is written only when the value changes, and zero is stored by removing the
                // key.
                if (value != cachedProductionStartedTimestamp)
                {
                    cachedProductionStartedTimestamp = value;

                    if (cachedProductionStartedTimestamp == 0L)
                    {
                        Data.Del(State, PRODUCTION_STARTED_TIMESTAMP);
                    }
                    else
                    {
                        Data.Set(State, PRODUCTION_STARTED_TIMESTAMP, cachedProductionStartedTimestamp);
                    }
                }
            }
        }

        public int QueueSize
        {
            get
            {
                return cachedQueueSize;
            }
            set
            {
                // The slot count can only grow: smaller or equal values are ignored. The new count
                // is stored as a long.
                if(value > cachedQueueSize)
                {
                    cachedQueueSize = value;
                    Data.Set(State, QUEUE_SIZE_KEY, (long) cachedQueueSize);
                }
            }
        }

        public int MaxQueueSize
        {
            get
            {
                // Capped at 6 whatever the definition returns.
                return Mathf.Min(BuildingManager.GetMaxProductionBuildingQueueSize(BuildingDefId), 6);
            }
        }

        public string SlotUnlockCurrencyType
        {
            get
            {
                // Priced for the slot after the current QueueSize, so the result changes once
                // QueueSize grows.
                return BuildingManager.GetNextSlotUnlockCurrencyType(BuildingDefId, QueueSize);
            }
        }

        public int SlotUnlockCurrencyAmount
        {
            get
            {
                return BuildingManager.GetNextSlotUnlockCurrencyAmount(BuildingDefId, QueueSize);
            }
        }
    }
}
