/*
 * Shared base for item definitions. It caches the fields common to items (display name, icon, sell
 * price, premium currency cost, storage type and an optional type override) and maps between
 * ItemType values and concrete definition classes. Create builds a definition from an ItemType by
 * reflection. Type goes the other way: it prefers the configured override, and otherwise looks up
 * the instance's runtime class in a reverse map built on first use. Subclasses set fullConfigPath
 * and call CacheGSData themselves, and can override ValidatePremiumCurrencyCost to make the
 * premium cost optional.
 */
using System;
using UnityEngine;
using gs;
using gs.data;
using System.Collections.Generic;
using Talrora.DataModel.Buildings;
using Talrora.DataModel.Fishing;

namespace Talrora.DataModel
{
	public abstract class ItemDef : BaseDefinition
	{
		public const string DISPLAY_NAME_ID_KEY = "displaynameid";
		public const string ICON_ASSET_ID_KEY = "iconassetid";
		public const string SELL_PRICE_KEY = "sellprice";
		public const string STORAGE_TYPE_KEY = "storagetype";
		public const string TYPE_OVERRIDE_KEY = "typeoverride";
		public const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";

		public enum ItemType
		{
			Building,
			Goods,
			DebrisClearer,
			MiscItem,
			Currency,
			XP,
			Character,
			BuildingMaterial,
			BuildingUpgradeMaterial,
			FishingTool,
			FishItem,
			Lockbox,
			None
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ItemDef>();

		/// <summary>
		/// Forward map used by Create. Currency, XP and None have no entry, so Create logs an error
		/// and returns null for them. The reverse map that Type uses is built from this one.
		/// </summary>
		private static Dictionary<ItemType, Type> itemTypeToDefMap = new Dictionary<ItemType, Type>
		{
			{ ItemType.Building, typeof(BuildingDef) },
			{ ItemType.Goods, typeof(GoodsDef) },
			{ ItemType.DebrisClearer, typeof(DebrisClearerDef) },
			{ ItemType.MiscItem , typeof(MiscItem)},
			{ ItemType.Character , typeof(CharacterDef)},
			{ ItemType.BuildingMaterial , typeof(BuildingMaterialDef)},
			{ ItemType.BuildingUpgradeMaterial, typeof(BuildingUpgradeMaterialDef) },
			{ ItemType.FishingTool, typeof(FishingToolDef) },
			{ ItemType.FishItem, typeof(FishItemDef) },
			{ ItemType.Lockbox, typeof(LockboxDef)}
		};

		/// <summary>
		/// Config section name per item type; Lockbox uses "lockboxes", matching
		/// LockboxDef.CONFIG_PATH.
		/// </summary>
		public static Dictionary<ItemDef.ItemType, string> DataPathMap = new Dictionary<ItemDef.ItemType, string>
		{ 
			{ ItemDef.ItemType.Goods, "goods" },  
			{ ItemDef.ItemType.DebrisClearer, "debrisclearers" },  
			{ ItemDef.ItemType.Building,  "buildings" }, 
			{ ItemDef.ItemType.MiscItem,  "miscitems" },
			{ ItemDef.ItemType.Character, "characters" },
			{ ItemDef.ItemType.BuildingMaterial, "buildingmaterials" },
			{ ItemDef.ItemType.BuildingUpgradeMaterial, "buildingupgradematerials" },
			{ ItemDef.ItemType.FishingTool, "fishingtools" },
			{ ItemDef.ItemType.FishItem, "fish" },
			{ ItemDef.ItemType.Lockbox, "lockboxes" },
		};

		/// <summary>
		/// Reverse of itemTypeToDefMap; it stays null until Type first needs it.
		/// </summary>
		private static Dictionary<Type, ItemDef.ItemType> itemDefTypeToItemTypeMap = null;

		protected string cachedDisplayNameId;
		protected string cachedIconAssetId;

		private ItemType cachedOverrideType = ItemType.None;
		private int cachedSellPrice;
		private int cachedPremiumCurrencyCost;
		private string cachedStorageType;

		public ItemDef(string id) : base(id)
		{
		}

		/// <summary>
		/// Activator passes id as the only argument, so each mapped class needs a public
		/// constructor that takes the id string.
		/// </summary>
		public static ItemDef Create(ItemType itemType, string id)
		{
			if (!itemTypeToDefMap.ContainsKey(itemType))
			{
				logger.Error("Item def of type {0} does not exist, id:{1}", itemType, id);
				return null;
			}
			return (ItemDef)Activator.CreateInstance(itemTypeToDefMap[itemType], id);
		}

		private static void InitItemTypeDefMap()
		{
			// The map is built once; later calls return here.
			if (itemDefTypeToItemTypeMap != null)
				return;
			
			itemDefTypeToItemTypeMap = new Dictionary<Type, ItemType>();
			foreach (ItemType itemType in itemTypeToDefMap.Keys)
			{
				itemDefTypeToItemTypeMap.Add(itemTypeToDefMap[itemType], itemType);
			}
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			// needed display name id
			if (!TryGetConfigProperty<string>(DISPLAY_NAME_ID_KEY, out cachedDisplayNameId, true))
			{
				logger.Warn(string.Format("Item {0} has an invalid Display Name Id", id));
			}
			// needed icon asset id
			if (!(this is BuildingDef) && !TryGetConfigProperty<string>(ICON_ASSET_ID_KEY, out cachedIconAssetId, true))
			{
				cachedIconAssetId = DefaultIconId;
				logger.Warn(string.Format("Item {0} has an invalid Icon Asset Id", id));
			}

			cachedSellPrice = gs.data.Data.Opt<int>(Config, SELL_PRICE_KEY, 0);
			cachedPremiumCurrencyCost = gs.data.Data.Opt<int>(Config, PREMIUM_CURRENCY_COST_KEY, 0);

			TryGetConfigProperty<string>(STORAGE_TYPE_KEY, out cachedStorageType, true);

			string overrideType;
			// An unparseable or "None" override leaves cachedOverrideType at None, so Type falls
			// back to the class mapping.
			if (TryGetConfigProperty<string>(TYPE_OVERRIDE_KEY, out overrideType, true))
			{
				ItemType typeOverride = Core.EnumUtils.StringToEnum<ItemType>(overrideType, ItemType.None);
				if (typeOverride != ItemType.None)
				{
					cachedOverrideType = typeOverride;
				}
			}

			// The cost is read on both branches. ValidatePremiumCurrencyCost only decides whether
			// a missing value is logged as an error, and MiscItem turns that logging off.
			if (ValidatePremiumCurrencyCost())
			{
				if (!TryGetConfigProperty<int>(PREMIUM_CURRENCY_COST_KEY, out cachedPremiumCurrencyCost, true))
				{
					logger.Error(string.Format("{0} {1} has an invalid Premium currency cost", GetType().Name, Id));
				}
			}
			else
			{
				TryGetConfigProperty<int>(PREMIUM_CURRENCY_COST_KEY, out cachedPremiumCurrencyCost, true);
			}
		}

		public string DisplayNameId { get { return cachedDisplayNameId; } }
		public virtual string IconAssetId { get { return cachedIconAssetId; } }
		public virtual string DefaultIconId { get { return null; } }
		public int SellPrice { get { return cachedSellPrice; } }
		public int PremiumCurrencyCost { get { return cachedPremiumCurrencyCost; } }

		/// <summary>
		/// Example: a GoodsDef whose config has typeoverride "MiscItem" reports MiscItem; without
		/// that key it reports Goods through the reverse map.
		/// </summary>
		public ItemType Type
		{
			get
			{
				if (cachedOverrideType != ItemType.None)
				{
					return cachedOverrideType;
				}
				InitItemTypeDefMap();
				return itemDefTypeToItemTypeMap[GetType()];
			}
		}

		public string StorageType { get { return cachedStorageType; } }

		protected virtual bool ValidatePremiumCurrencyCost()
		{
			return true;
		}
	}
}
