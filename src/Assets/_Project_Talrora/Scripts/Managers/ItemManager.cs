/*
 * Loads every item definition from config into one id-keyed map plus a cached array, and answers
 * lookups by id, type or def class. LoadDefs walks ItemDef.DataPathMap, reading the config
 * dictionary at each type's path and creating one ItemDef per key. Item ids must be unique across
 * all types, because they share one map. Description text for goods and debris clearers is built
 * from localization keys and building defs. ItemVO pairs an id and quantity and looks up its def
 * lazily.
 */
using System.Collections.Generic;
using System.Linq;
using Talrora.DataModel;
using Talrora.Utils;
using gs.data;

namespace Talrora.Managers
{
    public static class ItemManager
    {
        public const string ITEM_ID_XP = "xp";

        public static void LoadDefs()
        {
            Dispose();

            foreach(ItemDef.ItemType type in ItemDef.DataPathMap.Keys)
            {
                InitializeItemSet(type, ItemDef.DataPathMap[type]);
            }

            // The array snapshot is taken once after all types load, so the GetItemDefs overloads
            // enumerate it without touching the map.
            itemDefValues = itemDefMap.Values.ToArray();
        }

        public static void Dispose()
        {
            itemDefMap.Clear();
            // Resetting to an empty array means GetItemDefs returns an empty result, not null,
            // before loading.
            itemDefValues = new ItemDef[0];
        }

        public static void LoadModels()
        {

        }

        private static void InitializeItemSet(ItemDef.ItemType itemType, string configPath)
        {
            Dictionary<string, object> decoDefs = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, configPath);

            foreach(string key in decoDefs.Keys)
            {
                ItemDef itemDef = ItemDef.Create(itemType, key);
                // Dictionary.Add throws when the same id appears under two item types' config
                // paths.
                itemDefMap.Add(key, itemDef);
            }
        }

        public static ItemDef GetItemDef(string id)
        {
            // A null or empty id returns null rather than reaching the dictionary, which would
            // throw on a null key.
            if(string.IsNullOrEmpty(id))
            {
                return null;
            }

            ItemDef itemDef;
            if(itemDefMap.TryGetValue(id, out itemDef))
            {
                return itemDef;
            }
            return null;
        }

        public static T GetItemDef<T>(string id) where T : ItemDef
        {
            if(string.IsNullOrEmpty(id) || !itemDefMap.ContainsKey(id))
            {
                return null;
            }

            // The "as" cast yields null when the id exists but its def is not of type T.
            return itemDefMap[id] as T;
        }

        public static ItemDef[] GetItemDefs()
        {
            return itemDefValues;
        }

        public static IEnumerable<T> GetItemDefs<T>() where T : ItemDef
        {
            return itemDefValues.OfType<T>();
        }

        public static IEnumerable<ItemDef> GetItemDefs(ItemDef.ItemType type)
        {
            // Filtered lazily, so each enumeration rescans the cached array.
            return itemDefValues.Where(itemDef => itemDef.Type == type);
        }

        public static string GetIconAssetKey(string itemId)
        {
            ItemDef itemDef = GetItemDef(itemId);
            if(itemDef != null)
            {
                return itemDef.IconAssetId;
            }
            return null;
        }

        public static ItemDef.ItemType GetItemType(string itemId)
        {
            ItemDef itemDef = GetItemDef(itemId);
            if(itemDef == null)
            {
                return ItemDef.ItemType.None;
            }
            return itemDef.Type;
        }

        public static string GetItemDescription(ItemDef item)
        {
            GoodsDef goods = item as GoodsDef;
            if(goods != null)
            {
                // A goods description id wins; without one, the text names a building from the
                // good's required group, or is empty when no building matches.
                if(!string.IsNullOrEmpty(goods.DescriptionId))
                {
                    return LocalizationUtils.Get(goods.DescriptionId);
                }
                else
                {
                    var building = BuildingManager.GetAnyBuildingDefFromGroup(goods.RequiredBuildingGroup);
                    if(building == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return LocalizationUtils.Get("create-good-at-the-building", new Dictionary<string, string>(){
                            {"{BUILDING_NAME}", LocalizationUtils.Get(building.DisplayNameId)}});
                    }
                }
            }

            DebrisClearerDef debrisClearer = item as DebrisClearerDef;
            if(debrisClearer != null)
            {
                // Debris clearers get text naming the plural of the debris building they clear;
                // any other def, or a clearer with no matching building, gives an empty string.
                var buildingDef = BuildingManager.GetBuildingDefByDebrisClearerId(debrisClearer.Id);
                if(buildingDef != null)
                {
                    return LocalizationUtils.Get("clear-debris", new Dictionary<string, string>(){
                        {"{DEBRIS_NAME}", LocalizationUtils.Get(buildingDef.DisplayNameIdPlural)}});
                }
            }

            return string.Empty;
        }

        public class ItemVO
        {
            public ItemVO(string id, int quantity)
            {
                this.id = id;
                this.quantity = quantity;
            }

            public string Id
            {
                get { return id; } 
            }

            public int Quantity
            {
                get { return quantity; }
            }

            public ItemDef ItemDef
            {
                get
                {
                    // The def is looked up on first access and kept; if the lookup returns null,
                    // it is tried again on the next access.
                    if(itemDef == null)
                    {
                        itemDef = ItemManager.GetItemDef(id);
                    }
                    return itemDef; 
                }
            }

            private string id;
            private int quantity;
            private ItemDef itemDef;
        }


        private static Dictionary<string, ItemDef> itemDefMap = new Dictionary<string, ItemDef>();
        private static ItemDef[] itemDefValues = new ItemDef[0];
    }
}
