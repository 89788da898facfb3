/*
 * Resolves loot from the config's loot tables, grants it to the inventory, and drives the UI
 * feedback for collected items. Gacha box models are cached by id in a static map that Init and
 * Dispose empty, while loot tables are built fresh on every GetLoot call. Granting goes through
 * ClaimLoot to InventoryManager. CreateTweeningLootDoober picks a flying-icon target with
 * GetLootDooberDestination and calls PlayStorageHit when the icon lands. Tooltip data maps an
 * item's type to localization ids and placeholder replacements.
 */
using System;
using System.Collections.Generic;

using gs;
using gs.data;
using gs.log;

using Core;
using Core.AssetManager;

using UnityEngine;

using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Utils;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Doobers;


namespace Talrora.Managers
{
    public static class LootManager
    {
        /// <summary>
        /// These keys are joined with dots into config paths, such as loottables.and.&lt;id&gt; or
        /// loottables.gachabox.&lt;id&gt;.
        /// </summary>
        public const string LOOT_TYPES_KEY = "loottypes";
        public const string LOOT_TABLES_KEY = "loottables";
        public const string AND_LOOT_TABLE_KEY = "and";
        public const string OR_LOOT_TABLE_KEY = "or";
        public const string GACHA_BOX_KEY = "gachabox";
        
        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        /// <summary>
        /// Cache of gacha box models by id. An entry stays until Dispose, so later config changes
        /// are not seen for ids that are already cached.
        /// </summary>
        private static Dictionary<string, GachaBoxModel> gachaBoxModelMap = new Dictionary<string, GachaBoxModel>();

        #region Initialing/Disposing
        public static void Init()
        {
        	// Init only clears the cache, so calling it again drops every cached gacha box model.
        	Dispose();
        }

        public static void Dispose()
        {
        	if (gachaBoxModelMap != null)
        	{
	        	gachaBoxModelMap.Clear();
	        }
        }
        #endregion

        #region Public Functions
        public static GachaBoxModel GetGachaBoxModel(string gachaBoxId)
        {
            // For an id of "chest" the path is "loottables.gachabox.chest".
            string configPath = LOOT_TABLES_KEY + "." + GACHA_BOX_KEY + "." + gachaBoxId;
            GachaBoxModel gachaBoxModel = null;

            // Check the gacha box model map first, create it if it's not in the map.
            if (gachaBoxModelMap.TryGetValue(gachaBoxId, out gachaBoxModel))
            {
                return gachaBoxModel;
            }

            // A missing id is not cached, so every later call for it checks the config again and
            // logs again.
            if (Data.Has<Dictionary<string, object>>(TalroraDataManager.Config, configPath))
            {
                gachaBoxModel = new GachaBoxModel(gachaBoxId, configPath);
                gachaBoxModelMap.Add(gachaBoxId, gachaBoxModel);
                return gachaBoxModel;
            }

            logger.Error("Could not find Gacha Box Model with id '{0}'!", gachaBoxId);
            return null;
        }

        public static LootContainerModel GetLoot(string lootTableId, int rolls = 1)
        {
            string andLootTablePath = LOOT_TABLES_KEY + "." + AND_LOOT_TABLE_KEY;
            string orLootTablePath = LOOT_TABLES_KEY + "." + OR_LOOT_TABLE_KEY;
            
            LootContainerModel containerModel = new LootContainerModel();

            BaseLootTableModel lootTableModel = null;
            // The and section is checked first, so an id present under both and and or resolves to
            // the and table.
            if (Data.Has<Dictionary<string, object>>( TalroraDataManager.Config, andLootTablePath + "." + lootTableId ))
            {
                lootTableModel = new AndLootTableModel(andLootTablePath + "." + lootTableId);
            }
            else if (Data.Has<Dictionary<string, object>>( TalroraDataManager.Config, orLootTablePath + "." + lootTableId ))
            {
                lootTableModel = new OrLootTableModel(orLootTablePath + "." + lootTableId);
            }
            else
            {
                logger.Error("Could not find loot table '{0}'!", lootTableId);
                // An unknown table yields an empty container rather than null, so callers can
                // still combine or iterate it.
                return containerModel;
            }
            
            // Each roll asks the same table model for loot again and combines the result into the
            // container with the + operator. With rolls = 3 there are three draws combined, and
            // rolls of 0 or less return the empty container.
            for (int i = 0; i < rolls; i++)
            {
                containerModel += lootTableModel.GetLoot();
            }

            return containerModel;
        }
        
        public static IDeltaContext ClaimLoot(LootModel lootModel, string trackingCategory, string trackingAction, string trackingSrc = null)
        {
            // Only the item id and count are taken from the loot model, and the tracking values
            // are forwarded unchanged to InventoryManager.
            return InventoryManager.AddLootInventoryItem(lootModel.ItemId, lootModel.Count, trackingCategory, trackingAction, trackingSrc);
        }
        
        public static IEnumerable<IDeltaContext> ClaimLoot(IEnumerable<LootModel> containerModel, string trackingCategory, string trackingAction, string trackingSrc = null)
        {
            // This is an iterator, so nothing is granted until the result is enumerated, and
            // enumerating it twice grants every item twice. One delta context is yielded per loot
            // model.
            foreach (LootModel lootModel in containerModel)
            {
                yield return ClaimLoot(lootModel, trackingCategory, trackingAction, trackingSrc);
            }

            yield break;
        }

        public static Transform GetLootDooberDestination(string itemId)
        {
            ItemDef def = ItemManager.GetItemDef(itemId);
            // Storage type is checked before item type, so anything stored as goods or building
            // material flies to its storage icon whatever its type.
            if (def.StorageType == "goods")
            {
                return WorldUI.Instance.GoodsStorageIcon;
            }
            else if (def.StorageType == "build-mat")
            {
                return WorldUI.Instance.BuildingMaterialsStorageIcon;
            }
            
            switch (def.Type)
            {
                case ItemDef.ItemType.Currency:
                    // Only the premium and soft currency ids have widgets here. Any other currency
                    // breaks out and lands on the goods storage icon below.
                    if (itemId == "premium")
                    {
                        return WorldUI.Instance.HardCurrencyWidget.DooberDestination;
                    }
                    else if (itemId == "soft")
                    {
                        return WorldUI.Instance.SoftCurrencyWidget.DooberDestination;
                    }
                    
                    break;

                case ItemDef.ItemType.XP:
                    return WorldUI.Instance.XPLabel;

            }
            
            // This is the fallback for every case not returned above.
            return WorldUI.Instance.GoodsStorageIcon;
        }

        public static void CreateTweeningLootDoober(IDeltaContext context,
                                            string itemId,
                                            int count,
                                            Vector3 startPosition,
                                            int depth = -1)
        {
            // This runs before the checks below, so the storage icon is shown even when a check
            // fails and no doober is created.
            ShowStorageIcon(itemId);

            ItemDef.ItemType itemType = ItemManager.GetItemType(itemId);
            if (itemType == ItemDef.ItemType.None)
            {
                logger.Error("Could not find item type loot data [ItemId:{0}]", itemId);
                return;
            }

            string iconKey = ItemManager.GetIconAssetKey(itemId);
            if (String.IsNullOrEmpty(iconKey))
            {
                logger.Error("Could not get loot icon asset key for loot data [ItemId:{0}]", itemId);
                return;
            }

            Transform endTransform = GetLootDooberDestination(itemId);
            if (endTransform == null)
            {
                logger.Error("Could not get loot doober destination for loot data [ItemId:{0}]", itemId);
                return;
            }

            // No animation entries are supplied by this method.
            Dictionary<string, object> anim = new Dictionary<string, object>();

            // The callback captures itemId, so when the doober arrives the matching storage widget
            // plays its hit reaction.
            Action<Doober> onComplete = new Action<Doober>(delegate (Doober doober )
            {
                PlayStorageHit(itemId);
            });

            // depth keeps its -1 default unless the caller gives one, and it is handed on
            // unchanged.
            DooberManager.Instance.AddTweeningDoober(itemId, context, anim, iconKey, startPosition, endTransform, onComplete, depth);
        }

        /// <summary>
        /// Returns a container of header and body localization ids plus optional placeholder maps
        /// for the tooltip. Types with no case, including None, return null. A handled type always
        /// returns a container, even when its def lookup fails, and in that case the ids stay as
        /// empty strings.
        /// </summary>
        public static PropertyContainer GetTooltipDataForLoot(string itemId)
        {
            string headerLocId = string.Empty;
            string bodyLocId = string.Empty;
            Dictionary<string, string> headerMap = null;
            Dictionary<string, string> bodyMap = null;

            ItemDef.ItemType itemType = ItemManager.GetItemType(itemId);
            switch (itemType)
            {
                case ItemDef.ItemType.Currency:
                    // A currency id other than premium or soft leaves both ids empty.
                    if (itemId == "premium")
                    {
                        headerLocId = "hard-currency";
                        bodyLocId = "premium-currency-tooltip-body";
                    }
                    else if (itemId == "soft")
                    {
                        headerLocId = "soft-currency";
                        bodyLocId = "soft-currency-tooltip-body";
                    }
                    break;
                case ItemDef.ItemType.Goods:
                    GoodsDef goodsDef = GoodsManager.GetGoodsDef(itemId);
                    if (goodsDef != null)
                    {
                        headerLocId = goodsDef.DisplayNameId;
                        bodyLocId = "create-good-at-the-building";

                        // find the building that creates this goods
                        BuildingDef goodBuildingDef = BuildingManager.GetAnyBuildingDefFromGroup(goodsDef.RequiredBuildingGroup);
                        // If a building from the goods' required group is found, the body template
                        // gets its {BUILDING_NAME} placeholder filled with that building's
                        // localized name. Otherwise the body falls back to the goods' own
                        // description id.
                        if (goodBuildingDef != null)
                        {
                            bodyMap = new Dictionary<string, string>()
                            {
                                {"{BUILDING_NAME}", LocalizationUtils.Get(goodBuildingDef.DisplayNameId)},
                            };
                        }
                        else
                        {
                            bodyLocId = goodsDef.DescriptionId;
                        }
                    }
                    break;
                case ItemDef.ItemType.BuildingMaterial:
                    BuildingMaterialDef buildingMaterialDef = ItemManager.GetItemDef<BuildingMaterialDef>(itemId);
                    if(buildingMaterialDef != null)
                    {
                        headerLocId = buildingMaterialDef.DisplayNameId;
                        bodyLocId = "building-material-tooltip-body";
                    }
                    break;
                case ItemDef.ItemType.BuildingUpgradeMaterial:
                    BuildingUpgradeMaterialDef buildingUpgradeMaterialDef = ItemManager.GetItemDef<BuildingUpgradeMaterialDef>(itemId);
                    if (buildingUpgradeMaterialDef != null)
                    {
                        headerLocId = buildingUpgradeMaterialDef.DisplayNameId;

                        // Production and storage buildings get their own body text. Any other
                        // building type, including null, uses the generic upgrade-material body.
                        switch (buildingUpgradeMaterialDef.BuildingType)
                        {
                            case "production":
                                bodyLocId = "production-building-upgrade-material-tooltip-body";
                                break;
                            case "storage":
                                bodyLocId = "storage-building-upgrade-material-tooltip-body";
                                break;
                            default:
                                bodyLocId = "building-upgrade-material-tooltip-body";
                                break;
                        }
                    }
                    break;
                case ItemDef.ItemType.XP:
                    headerLocId = "xp-tooltip-header";
                    bodyLocId = "xp-tooltip-body";
                    break;
                case ItemDef.ItemType.DebrisClearer:
                    DebrisClearerDef debrisClearerDef = BuildingManager.GetDebrisClearerDef(itemId);
                    if (debrisClearerDef != null)
                    {
                        headerLocId = debrisClearerDef.DisplayNameId;
                        bodyLocId = "clear-debris";

                        // The debris building's plural name fills {DEBRIS_NAME}. If no building is
                        // found, the clear-debris body is used with no replacements.
                        BuildingDef def = BuildingManager.GetBuildingDefByDebrisClearerId(debrisClearerDef.Id);
                        if (def != null)
                        {
                            bodyMap = new Dictionary<string, string>()
                            {
                                {"{DEBRIS_NAME}", LocalizationUtils.Get(def.DisplayNameIdPlural)},
                            };
                        }
                    }
                    break;
                case ItemDef.ItemType.Building:
                    BuildingDef buildingDef = BuildingManager.GetBuildingDef(itemId);
                    if (buildingDef != null)
                    {
                        // Buildings get a header only, and the body id stays empty.
                        headerLocId = buildingDef.DisplayNameId;
                    }
                    break;

                default:
                    return null;
            }

            // header_loc_replacements is null in every case above, and body_loc_replacements is
            // null unless a placeholder map was built.
            return new PropertyContainer()
            {
                new PropertyContainer.Property( "header_loc_id", headerLocId ),
                new PropertyContainer.Property( "header_loc_replacements", (Dictionary<string, string>)headerMap ),
                new PropertyContainer.Property( "body_loc_id", bodyLocId ),
                new PropertyContainer.Property( "body_loc_replacements", (Dictionary<string, string>)bodyMap ),
            };
        }
        
        public static PropertyContainer GetTooltipDataForLoot(LootModel lootModel)
        {
            // Only the item id matters here, and the count does not affect the tooltip text.
            return GetTooltipDataForLoot(lootModel.ItemId);
        }

        public static void ShowStorageIcon(string itemId)
        {
            ItemDef def = ItemManager.GetItemDef(itemId);
            // Items with any other storage type show no icon.
            switch (def.StorageType)
            {
                case "goods":
                    WorldUI.Instance.ShowGoodsStorageIcon();
                    break;

                case "build-mat":
                    WorldUI.Instance.ShowBuildingMaterialsStorageIcon();
                    break;
            }
        }

        public static void PlayStorageHit(string itemId)
        {
            ItemDef def = ItemManager.GetItemDef(itemId);
            // Goods use the storage delta widget and building materials use the storage widget.
            // Other storage types play nothing.
            switch (def.StorageType)
            {
                case "goods":
                    WorldUI.Instance.GoodsStorageDeltaWidget.PlayHitReact();
                    break;

                case "build-mat":
                    WorldUI.Instance.BuildingMaterialsStorageWidget.PlayHitReact();
                    break;
            }
        }

        public static void PlayCurrencyHit(string itemId)
        {
            ItemDef def = ItemManager.GetItemDef(itemId);
            switch (def.Type)
            {
                case ItemDef.ItemType.Currency:
                    // Any currency id other than soft plays the hard currency reaction.
                    // GetLootDooberDestination differs here, since it only sends premium to the
                    // hard currency widget.
                    if (itemId == "soft")
                    {
                        WorldUI.Instance.SoftCurrencyWidget.PlayHitReact();
                    }
                    else
                    {
                        WorldUI.Instance.HardCurrencyWidget.PlayHitReact();
                    }
                    break;

                case ItemDef.ItemType.XP:
                    WorldUI.Instance.LevelProgressWidget.PlayHitReact();
                    break;

            }
        }
        #endregion
    }
}
