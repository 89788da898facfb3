/*
 * Building model that records which kind of item a storage building holds. The value is read once
 * from the storageitemtype state key during CacheGSData, after the base class has cached its own
 * data. It is exposed read-only, with no setter that writes it back.
 */
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings
{
    public class StorageBuildingModel : BaseBuildingModel
    {

        public const string STORAGE_ITEM_TYPE_KEY = "storageitemtype";

        public const string STORAGE_TYPE_COINS = "coin";
        public const string STORAGE_TYPE_GOODS = "goods";
        public const string STORAGE_TYPE_BUILDING_MATERIALS = "build-mat";

        private string cachedStorageItemType;

        public StorageBuildingModel (string id, IDictionary<string, object> state) : base(id, state)
        {

        }

        protected override void CacheGSData ()
        {
            base.CacheGSData();

            TryGetStateProperty(STORAGE_ITEM_TYPE_KEY, out cachedStorageItemType);
        }

        public string StorageItemType
        {
            get { return cachedStorageItemType; }
        }
    }
}
