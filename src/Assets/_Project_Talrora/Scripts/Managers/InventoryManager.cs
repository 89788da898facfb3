/*
 * Keeps the player's item counts in game state under the "inventory" node and caches one
 * InventoryItemModel per item id, each bound to the state path "inventory.<id>". Each Add… helper
 * builds an analytics tracking object and ends in AddInventoryItem, which sends currency to
 * PlayerModel, XP to the player's XP, kitten characters to KittenManager, and stores every other
 * type in a cached model before firing analytics, action tracking, quest checks and
 * OnInventoryModified. Removal and consumption only touch ids already in the cache. Init must run
 * whenever state data is replaced so the cache matches it. Pending changes are saved in state
 * under a GUID and applied later through RemoveAndApplyPending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrora.Analytics;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.DataModel.Inventory;
using Talrora.Tracking;
using Talrora.Utils;
using gs;
using gs.data;
using gs.log;

namespace Talrora.Managers
{


    public static class InventoryManager
    {
        
        /// <summary>
        /// Raised only by the stored-item paths (add, remove, consume) with the item's new total
        /// and the signed change; currency, XP and character adds never raise it.
        /// </summary>
        public static event InventoryModifiedHandler OnInventoryModified;
        
        public delegate void InventoryModifiedHandler(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context);

        public static void Init()
        {
            // Clearing first drops models for ids that are no longer in the new state before the
            // map is rebuilt.
            Dispose();
            CreateInventoryItemModelMap();
        }

        public static void Dispose()
        {
            if (inventoryItemModelsMap != null)
            {
                inventoryItemModelsMap.Clear();
            }
        }

        /// <summary>
        /// Models point at paths inside the state data, so replacing that data means the whole
        /// cache must be rebuilt through Init.
        /// </summary>
        public static void OnStateDataChanged()
        {
            Init();
        }

        #region inventory item model map pseudo cache

        // Stores the state data state path of inventory item object state
        // key: item model id
        // value: item model FullStatePath
        public const string INVENTORY_KEY = "inventory";

        // The InventoryItemModel object has been cached to avoid a lot re-creating the object.
        private static Dictionary<string, InventoryItemModel> inventoryItemModelsMap = new Dictionary<string, InventoryItemModel>();

        /// <summary>
        /// Creates an empty "inventory" node in state on first run, then wraps each id already
        /// stored there in a model; it only reads existing entries and never creates per-item
        /// state.
        /// </summary>
        private static void CreateInventoryItemModelMap()
        {
            Dictionary<string, object> inventoryData;
            if(!Data.Has<Dictionary<string, object>>(TalroraDataManager.State, INVENTORY_KEY))
            {
                inventoryData = new Dictionary<string, object>();
                Data.Set(TalroraDataManager.State, INVENTORY_KEY, inventoryData);
            }
            else
            {
                inventoryData = Data.Get<Dictionary<string, object>>(TalroraDataManager.State, INVENTORY_KEY);
            }

            foreach(string id in inventoryData.Keys)
            {
                // Prevent adding the same id.
                if(inventoryItemModelsMap.ContainsKey(id))
                {
                    continue;
                }

                // The path "inventory." + id must match the one built in
                // GetOrCreateInventoryItemModel so both reach the same state entry.
                InventoryItemModel itemModel = new InventoryItemModel("inventory." + id, id);
                inventoryItemModelsMap.Add(id, itemModel);
            }
        }

        // Get or create a inventory item to cache.
        private static InventoryItemModel GetOrCreateInventoryItemModel(string itemModelId)
        {
            string fullStatePath;

            InventoryItemModel itemModel;
            // On a cache miss the model is built and its state entry is created only when none
            // exists, so a count already saved in state is not overwritten.
            if(!inventoryItemModelsMap.TryGetValue(itemModelId, out itemModel))
            {
                fullStatePath = "inventory." + itemModelId;
                itemModel = new InventoryItemModel(fullStatePath, itemModelId);

                if(!Data.Has(TalroraDataManager.State, fullStatePath))
                {
                    itemModel.CreateStateData();
                }

                // Cache model state data to object
                inventoryItemModelsMap[itemModelId] = itemModel;
            }

            return itemModel;
        }

        /// <summary>
        /// Returns null instead of creating, so removal and consumption never add empty entries to
        /// state.
        /// </summary>
        private static InventoryItemModel GetInventoryItemModel(string itemModelId)
        {
            InventoryItemModel itemModel;
            if(!inventoryItemModelsMap.TryGetValue(itemModelId, out itemModel))
            {
                return null;
            }
            return itemModel;
        }

        private static void RemoveInventoryItemModel(string itemModelId)
        {
            InventoryItemModel itemModel;
            if(inventoryItemModelsMap.TryGetValue(itemModelId, out itemModel))
            {
                // Deletes the saved state entry as well as the cache entry, so an item emptied by
                // RemoveInventoryItem disappears from state entirely.
                Data.Del(TalroraDataManager.State, itemModel.FullStatePath);
                inventoryItemModelsMap.Remove(itemModelId);
            }
        }

        #endregion

        #region AddInventoryItem helpers

        public static IDeltaContext AddDebugConsoleInventoryItem(string itemId, int itemQuantity)
        {
            DebugConsoleItemAddTracking tracking = new DebugConsoleItemAddTracking(itemId, itemQuantity);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddQuestInventoryItem(string itemId, int itemQuantity, string questId)
        {
            //apply bonus if available
            itemQuantity = TalroraQuestManager.GetBonusModifiedRewardValue(itemId, itemQuantity);

            QuestItemAddTracking tracking = new QuestItemAddTracking(itemId, itemQuantity, questId);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddStarterInventoryItem(string itemId, int itemQuantity)
        {
            AnalyticsTracking tracking = null;

            // Starting "soft" and "premium" balances send an EarnCurrency event here and leave
            // tracking null, so no second tracking object is passed on to AddInventoryItem.
            if(itemId == "soft" || itemId == "premium")
            {
                //starter currencies aren't really "earned" through play, but set by design, so its alright.
                AnalyticsManager.TrackEvent(new EarnCurrencyTracking(null, 0, itemId == "soft" ? "Coins" : "Gems", itemQuantity, "Bonus", "Starting balance"));
            }
            else
            {
                tracking = new StarterItemAddTracking(itemId, itemQuantity);
            }

            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddBuildingStorageInventoryItem(string itemId)
        {
            // Always adds exactly one unit and passes no tracking, so no analytics event is sent
            // for this add.
            return AddInventoryItem(itemId, 1, null);
        }

        public static IDeltaContext AddGiftInventoryItem(string itemId, int quantity, string senderId)
        {
            GiftItemAddTracking tracking = new GiftItemAddTracking(itemId, quantity, senderId);
            return AddInventoryItem(itemId, quantity, tracking);
        }

        public static IDeltaContext AddTimedOrderInventoryItem(string itemId, int itemQuantity, BuildingDef def, string src)
        {
            // The building's group id is used as the analytics category, with the action fixed to
            // "Collect".
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, def.GroupId, "Collect", src);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddPendingInventoryItem(string itemId, int itemQuantity, string category, string action, string src)
        {
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, category, action, src);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext RemovePendingInventoryItem(string itemId, int itemQuantity, string inputResources, string category, string src)
        {
            InventoryItemUseTracking tracking = new InventoryItemUseTracking(itemId, itemQuantity, inputResources, category, src);
            // Only the tracking type differs from an add; RemoveAndApplyPending passes a negative
            // quantity here, and the default branch of AddInventoryItem adds that to Count, which
            // lowers it.
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static void RemoveStorageInventoryItem(string itemId, int itemQuantity, string currencyCode, int amount)
        {
            var itemSellTracking = new StorageItemSellTracking(itemId, itemQuantity, currencyCode, amount);
            // The sale tracking records the currency code and amount, but only the item count is
            // removed here; the currency side is handled elsewhere.
            RemoveInventoryItem(itemId, itemQuantity, itemSellTracking);
        }
        
        public static IDeltaContext AddTrainOrderInventoryItem(string itemId, int itemQuantity, BuildingDef def, string src)
        {
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, def.GroupId, "Collect", src);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }        

        public static IDeltaContext AddLootInventoryItem(string itemId, int itemQuantity, string category, string action, string src = null)
        {
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, category, action, src);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddCRMInventoryItem(string itemId, int itemQuantity, string action)
        {
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, "CRM", action, null);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }
        
        public static IDeltaContext AddMissingResourceInventoryItem(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string src)
        {
            // fire off buy tracking event
            var itemDef = ItemManager.GetItemDef(itemId);
            // Buy tracking is sent only for non-currency items; the add that follows is tracked as
            // a "Purchase" either way.
            if(itemDef.Type != ItemDef.ItemType.Currency)
            {
                var buyMissingResourceTracking = new BuyMissingResourceTracking(itemId, itemQuantity, currencyCode, currencyAmount, category, src);
                AnalyticsManager.TrackEvent(buyMissingResourceTracking);
            }

            // add resource to inventory as part of transaction
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, category, "Purchase", src);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddCollectedInventoryItem(string itemId, int itemQuantity, BuildingDef def)
        {
            // Here the category is the building type and the source is the building's own id,
            // unlike the timed and train order helpers, which use the group id.
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, def.BuildingType, "Collect", def.Id);
            return AddInventoryItem(itemId, itemQuantity, tracking);
        }

        public static IDeltaContext AddFishingInventoryItem(string itemId, long count)
        {
            // The analytics event receives the count cast to int while the inventory receives the
            // full long value.
            FishingItemAddTracking tracking = new FishingItemAddTracking(itemId, (int)count);
            return AddInventoryItem(itemId, count, tracking);
        }

        public static void RemoveFishingInventoryToolItem(string itemId, long count, string category, string outputResourceId="")
        {
            // The output resource defaults to an empty string when the tool use produces nothing.
            FishingItemRemoveTracking tracking = new FishingItemRemoveTracking(itemId, (int)count, outputResourceId, category, null);
            RemoveInventoryItem(itemId, count, tracking);
        }

        public static void RemoveFeedingInventoryItem(string itemId, long count, string src)
        {
            const string FOOD_CONSUMED_CATEGORY = "Feeding";
            // Feeding is recorded as consumption with no gained item, using the fixed "Feeding"
            // category.
            RemoveConsumedItem(itemId, count, FOOD_CONSUMED_CATEGORY, src, null);
        }

        #endregion
        public static IDeltaContext AddLockboxInventoryItem(string itemId, long count, string category, string action, string src)
        {
            InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, (int)count, category, action, src);
            return AddInventoryItem(itemId, count, tracking);
        }

        /// <summary>
        /// Returns null when the id has no ItemDef, so any caller that applies the result must
        /// null-check it, as RemoveAndApplyPending does.
        /// </summary>
        public static IDeltaContext AddInventoryItem(string itemId, long count, AnalyticsTracking tracking = null)
        {
            ItemDef itemDef = ItemManager.GetItemDef(itemId);
            if(itemDef == null)
            {
                logger.Error("AddInventoryItem failed to add item with id '{0}' because the ItemDef was null!", itemId);
                return null;
            }

            switch(itemDef.Type)
            {
                case ItemDef.ItemType.Currency:
                    // The tracking object goes to CurrencyAdd instead of being sent here, and the
                    // count is narrowed to int.
                    return PlayerModel.Instance.CurrencyAdd(itemId, (int)count, "soft", false, tracking);

                case ItemDef.ItemType.XP:
                    return PlayerModel.Instance.AddXp((uint)count);

                case ItemDef.ItemType.Character:
                {
                    CharacterDef def = CharacterManager.GetDef(itemId);
                    // Only kitten characters create anything, one CreateKitten call per unit
                    // (count 3 gives three calls); other character types just get a context back.
                    if(def.CharacterType == CharacterType.Kitten)
                    {
                        for(int i=0; i<count; i++)
                        {
                            KittenManager.CreateKitten(itemId);
                        }
                    }

                    ItemDeltaContext context = new ItemDeltaContext(count);
                    return context;
                }

                default:
                    InventoryItemModel model = GetOrCreateInventoryItemModel(itemId);
                    // Storing the item does not go through a currency balance; the model's Count
                    // is written directly through its state path.
                    model.Count += count;

                    if(tracking != null)
                    {
                        AnalyticsManager.TrackEvent(tracking);
                    }
                    
                    // Every stored add also counts toward the "itemscollected" action stat for
                    // this id.
                    ActionTracker.Track(ActionTracker.ConstructPath(itemId, "itemscollected"), count);

                    // Quest checks run after Count is updated, so they see the new total.
                    TalroraQuestManager.RunChecks();

                    ItemDeltaContext itemContext = new ItemDeltaContext(count);

                    if(OnInventoryModified != null)
                    {
                        // Listeners receive the total after the add, not the amount added; the
                        // amount is in the context.
                        OnInventoryModified.Invoke(itemDef.Type, itemId, model.Count, itemContext);
                    }

                    // The context is returned without being applied, so the caller decides when to
                    // apply it, unlike the removal and consumption paths.
                    return itemContext;
            }
        }

        public static void RemoveDebrisClearerItem(string itemId, long amtToRemove, BuildingDef buildingDef)
        {
            DebrisClearerItemUseTracking tracking = new DebrisClearerItemUseTracking(itemId, (int)amtToRemove, buildingDef);
            RemoveInventoryItem(itemId, amtToRemove, tracking);
        }

        public static void RemoveConsumedItem(string itemId, long amtToRemove, string category, string src, string gainedItemId)
        {
            AnalyticsTracking tracking = null;
            
            ItemDef itemDef = ItemManager.GetItemDef(itemId);
            if(itemDef.Type == ItemDef.ItemType.Currency)
            {
                // Spending currency is recorded as buying one unit of gainedItemId, labelled
                // "Coins" for "soft" and "Gems" for any other currency id.
                tracking = new ItemBuyTracking(gainedItemId, 1, itemId == "soft" ? "Coins" : "Gems", (int)amtToRemove, category, src);
            }
            else
            {
                tracking = new InventoryItemUseTracking(itemId, (int)amtToRemove, gainedItemId, category, src);
            }

            RemoveInventoryItem(itemId, amtToRemove, tracking);
        }

        public static void RemoveGiftItem(string itemId, long amtToRemove, string senderId)
        {
            InventoryItemUseTracking tracking = new InventoryItemUseTracking(itemId, (int)amtToRemove, string.Empty, "Gift", senderId);
            RemoveInventoryItem(itemId, amtToRemove, tracking);
        }

        public static void RemoveInventoryItem(string itemId, long amtToRemove, AnalyticsTracking tracking = null)
        {
            ItemDef itemDef = ItemManager.GetItemDef(itemId);
            if(itemDef == null)
            {
                return;
            }

            switch(itemDef.Type)
            {
            case ItemDef.ItemType.Currency:
                // Currency removal applies the consume context immediately and skips the apply
                // when the call returns null.
                CurrencyDeltaContext context = PlayerModel.Instance.CurrencyConsume(itemId, (int)amtToRemove);
                if(context != null)
                {
                    context.Apply();
                }
                break;

            default:
                // Non-currency types go to the overload below, which works on the cached model.
                RemoveInventoryItem(itemDef.Type, itemId, amtToRemove, tracking);
                break;
            }
        }

        public static void RemoveInventoryItem(ItemDef.ItemType itemType, string itemId, long amtToRemove, AnalyticsTracking tracking = null)
        {
            // check if inventory item is in memory cache
            if(!inventoryItemModelsMap.ContainsKey(itemId))
            {
                return;
            }

            InventoryItemModel itemModel = GetInventoryItemModel(itemId);
            if(itemModel != null)
            {
                // The removal is clamped to what is held: Count 3 with amtToRemove 5 removes 3 and
                // leaves 0.
                long previousItemCount = Math.Min(itemModel.Count, amtToRemove);
                itemModel.Count -= previousItemCount;

                // Remove from cache when amount is zero
                if(itemModel.Count == 0)
                {
                    // Reaching zero deletes the state entry and the cache entry, so later counts
                    // for this id return 0.
                    RemoveInventoryItemModel(itemId);
                }

                TalroraQuestManager.RunChecks();

                if(tracking != null)
                {
                    AnalyticsManager.TrackEvent(tracking);
                }

                // The delta is the amount actually removed (after clamping), negated.
                ItemDeltaContext deltaContext = new ItemDeltaContext(-1 * previousItemCount);

                if(OnInventoryModified != null)
                {
                    OnInventoryModified.Invoke(itemType, itemId, itemModel.Count, deltaContext);
                }

                // Applied here, unlike the add path, which leaves applying to its caller.
                deltaContext.Apply();
            }
        }

        // NOTE: there is not negative analytics tracking for this; tracking must occur at the actual check for consumption
        public static bool TryConsumeInventoryItem(ItemDef.ItemType itemType, string itemId, uint amtToConsume)
        {
            // Fails without changing anything when the item isn't cached or the count is short;
            // Count 2 minus 3 gives -1 in signed 64-bit arithmetic, so it returns false.
            InventoryItemModel itemModel = GetInventoryItemModel(itemId);
            if(itemModel != null)
            {
                if(itemModel.Count - amtToConsume >= 0)
                {
                    // Unlike RemoveInventoryItem, a model that reaches zero here stays in the
                    // cache and in state with a count of 0.
                    itemModel.Count -= amtToConsume;

                    // Successful consumption counts toward the "itemscollected" stat's
                    // counterpart, "itemsconsumed", for this id.
                    ActionTracker.Track(ActionTracker.ConstructPath(itemId, "itemsconsumed"), amtToConsume);

                    ItemDeltaContext context = new ItemDeltaContext(-1 * amtToConsume);

                    if(OnInventoryModified != null)
                    {
                        OnInventoryModified.Invoke(itemType, itemId, itemModel.Count, context);
                    }

                    context.Apply();

                    return true;
                }
            }

            return false;
        }

        #region get from model helpers
        /// <summary>
        /// Scans only cached models and skips ids with no ItemDef; results may include zero-count
        /// models left behind by TryConsumeInventoryItem.
        /// </summary>
        public static List<InventoryItemModel> GetInventoryItemsByStorageType(string storageType)
        {
            List<InventoryItemModel> result = new List<InventoryItemModel>();

            foreach(var itemModel in inventoryItemModelsMap.Values)
            {
                var itemDef = ItemManager.GetItemDef(itemModel.Id);
                if(itemDef == null || itemDef.StorageType != storageType)
                {
                    continue;
                }

                result.Add(itemModel);
            }

            return result;
        }

        public static List<InventoryItemModel> GetInventoryItemsByType(ItemDef.ItemType type)
        {
            List<InventoryItemModel> result = new List<InventoryItemModel>();
            
            foreach(var itemModel in inventoryItemModelsMap.Values)
            {
                var itemDef = ItemManager.GetItemDef(itemModel.Id);
                if(itemDef == null || itemDef.Type != type)
                {
                    continue;
                }
                
                result.Add(itemModel);
            }
            
            return result;
        }

        /// <summary>
        /// Reads only the cache, so an uncached id gives 0; currencies are not looked up here.
        /// </summary>
        public static long InventoryItemCount(ItemDef.ItemType itemType, string itemId)
        {
            // check if inventory item is in memory cache
            if(!inventoryItemModelsMap.ContainsKey(itemId))
            {
                return 0;
            }

            InventoryItemModel itemModel = GetInventoryItemModel(itemId);
            if(itemModel != null)
            {
                return itemModel.Count;
            }

            return 0;
        }

        public static long InventoryItemCount(string itemId)
        {
            // An id with no ItemDef resolves to ItemType.None and falls through to the cache
            // lookup, which returns 0 when it is absent.
            ItemDef.ItemType itemType = ItemManager.GetItemType(itemId);
            switch(itemType)
            {
                case ItemDef.ItemType.Currency:
                    // Currency balances live on PlayerModel, not in the inventory cache.
                    return PlayerModel.Instance.CurrencyBalance(itemId);
                default:
                    if(!inventoryItemModelsMap.ContainsKey(itemId))
                    {
                        return 0;
                    }
                    return inventoryItemModelsMap[itemId].Count;
            }
        }
        #endregion

        /// <summary>
        /// Sums the counts of cached items whose def has this storage type; two goods items holding
        /// 4 and 6 give 10.
        /// </summary>
        public static long GetStorageInventoryCount(string storageType)
        {
            long count = 0;

            foreach(var itemModel in inventoryItemModelsMap.Values)
            {
                var itemDef = ItemManager.GetItemDef(itemModel.Id);
                if(itemDef == null)
                {
                    continue;
                }

                if(itemDef.StorageType == storageType)
                {
                    count += itemModel.Count;
                }
            }

            return count;
        }

        public static bool HasAtleast(string itemId, long amount)
        {
            // Uses the id-only overload, so currency balances are checked as well as stored items.
            return InventoryItemCount(itemId) >= amount;
        }

        public const string STORAGE_TYPE_GOODS = "goods";
        public const string STORAGE_TYPE_BUILDING_MATERIALS = "build-mat";

        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

    #region Pending Inventory Items

        /// <summary>
        /// Each pending change is saved in state as "pendingitemchanges.&lt;guid&gt;" with the item
        /// id, signed delta, category, action and source fields named below.
        /// </summary>
        public const string PENDING_ITEMS_KEY = "pendingitemchanges";
        public const string PENDING_ITEM_ID_KEY = "itemid";
        public const string PENDING_CHANGE_AMT_KEY = "changeamtkey";
        public const string PENDING_CATEGORY_KEY = "category";
        public const string PENDING_ACTION_KEY = "action";
        public const string PENDING_SRC_KEY = "src";

        public static void RedeemAllPending()
        {
            if(Data.Has<Dictionary<string, object>>(TalroraDataManager.State, PENDING_ITEMS_KEY))
            {
                Dictionary<string, object> pendingIds = Data.Get<Dictionary<string, object>>(TalroraDataManager.State, PENDING_ITEMS_KEY);
                // The keys are copied with ToList first, because each redemption deletes its own
                // entry and, once none remain, the whole pending node.
                foreach(string guid in pendingIds.Keys.ToList())
                {
                    RemoveAndApplyPending(guid);
                }
            }
        }

        public static string AddToPending(string itemId, long delta, string category, string action, string src)
        {
            // A fresh GUID per change lets several pending changes for the same item exist side by
            // side.
            string guid = Guid.NewGuid().ToString();

            // The parent node must exist before child paths under it are set.
            if(!Data.Has(TalroraDataManager.State, PENDING_ITEMS_KEY))
            {
                Data.Set(TalroraDataManager.State, PENDING_ITEMS_KEY, new Dictionary<string, object>());
            }

            string setPath = PENDING_ITEMS_KEY + "." + guid;
            Data.Set(TalroraDataManager.State, setPath, Data.Obj());
            Data.Set(TalroraDataManager.State, setPath + "." + PENDING_ITEM_ID_KEY, itemId);
            Data.Set(TalroraDataManager.State, setPath + "." + PENDING_CHANGE_AMT_KEY, delta);
            Data.Set(TalroraDataManager.State, setPath + "." + PENDING_CATEGORY_KEY, category);
            Data.Set(TalroraDataManager.State, setPath + "." + PENDING_ACTION_KEY, action);
            Data.Set(TalroraDataManager.State, setPath + "." + PENDING_SRC_KEY, src);

            // Callers keep the GUID to redeem this specific change later through
            // RemoveAndApplyPending.
            return guid;
        }

        public static void RemoveAndApplyPending(string guid)
        {
            string setPath = PENDING_ITEMS_KEY + "." + guid;
            // An unknown or already-redeemed GUID does nothing, so redeeming twice has no effect.
            if(Data.Has(TalroraDataManager.State, setPath))
            {
                string itemId = Data.Get<string>(TalroraDataManager.State, setPath + "." + PENDING_ITEM_ID_KEY);
                long delta = Data.Get<long>(TalroraDataManager.State, setPath + "." + PENDING_CHANGE_AMT_KEY);
                string category = Data.Get<string>(TalroraDataManager.State, setPath + "." + PENDING_CATEGORY_KEY);
                string action = Data.Get<string>(TalroraDataManager.State, setPath + "." + PENDING_ACTION_KEY);
                string src = Data.Get<string>(TalroraDataManager.State, setPath + "." + PENDING_SRC_KEY);
                // A positive delta is added and applied, a negative delta goes through
                // RemovePendingInventoryItem, and a zero delta only deletes the entry.
                if(delta > 0)
                {
                    IDeltaContext addItem = AddPendingInventoryItem(itemId, (int)delta, category, action, src);;
                    if(addItem != null)
                    {
                        addItem.Apply();
                    }
                }
                else if(delta < 0)
                {
                    string inputResourcesCSV = "TO DO";
                    RemovePendingInventoryItem(itemId, (int)delta, inputResourcesCSV, category, src).Apply();
                }


                // The entry is deleted after applying, whatever the delta was.
                Data.Del(TalroraDataManager.State, setPath);

                // An empty pending node is removed as well, so RedeemAllPending's Has check is
                // false until AddToPending creates it again.
                if(Data.Get<Dictionary<string, object>>(TalroraDataManager.State, PENDING_ITEMS_KEY).Keys.Count == 0)
                {
                    Data.Del(TalroraDataManager.State, PENDING_ITEMS_KEY);
                }
            }
        }
    #endregion
    }
}
