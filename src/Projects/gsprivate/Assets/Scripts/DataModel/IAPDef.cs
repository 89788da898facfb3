/*
 * Holds one in-app purchase offer read from the iap.<id> config entry. It caches flags,
 * localization and icon ids, a premium currency value, shop tab ordering and up to five bonus
 * items when the constructor runs. The Unity IAP Product is not read from config; it is assigned
 * through the Product setter. Until a Product is assigned, CostString reports "Invalid" and Valid
 * is false. Valid also asks ActionTracker, so a one-time offer drops out once a purchase has been
 * tracked under ActionTrackerKey.
 */
using gs;
using Core;
using Talrora.Tracking;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Talrora.DataModel
{
	public class IAPDef : BaseDefinition
	{
		public const string CONFIG_PATH = "iap";
		public const string ACTIVE_KEY = "active";
		public const string ACTIVE_IN_SHOP_KEY = "activeinshop";
		public const string ONE_TIME_PURCHASE_KEY = "onetimepurchase"; 
		public const string BUNDLE_ID_KEY = "androidbundleid";

		public const string CATEGORY_ALL = "all";
		public const string CATEGORY_POPULAR = "popular";

		public const string PRODUCT_TYPE_CONSUMABLE = "consumable";
		public const string PRODUCT_TYPE_NON_CONSUMABLE = "nonconsumable";
		public const string PRODUCT_TYPE_SUBSCRIPTION = "subscription";

		public const string DISPLAY_NAME_ID_KEY = "displaynameid";
		public const string DESCRIPTION_ID_KEY = "descriptionid";
		public const string ALL_BANNER_TEXT_ID_KEY = "allbannertextid";
		public const string POPULAR_BANNER_TEXT_ID_KEY = "popularbannertextid";
		public const string PREMIUM_CURRENCY_VALUE_KEY = "premiumcurrencyvalue";
		public const string ICON_ASSET_ID_KEY = "iconassetid";
		public const string POPULAR_OFFERS_DISPLAY_ORDER_KEY = "popularoffersdisplayorder";
		public const string ALL_OFFERS_DISPLAY_ORDER_KEY = "alloffersdisplayorder";
		public const string PRODUCT_TYPE_KEY = "producttype";

		public const string BONUS_ITEM_ID_BASE_KEY = "bonusitemid{0}";
		public const string BONUS_ITEM_COUNT_BASE_KEY = "bonusitemcount{0}";
		/// <summary>
		/// Upper bound on the numbered bonus slots, which are one-based: bonusitemid1 through
		/// bonusitemid5.
		/// </summary>
		public const int MAX_BONUS_ITEMS = 5;

		bool active;
		bool activeInShop;
		bool oneTimePurchase;
		string bundleId;

		string displayNameId;
		string descriptionId;
		string allBannerTextId;
		string popularBannerTextId;
		int premiumCurrencyValue;
		string iconAssetId;
		int popularOffersDisplayOrder;
		int allOffersDisplayOrder;

		/// <summary>
		/// Maps bonus item id to quantity. It stays null when bonusitemid1 is absent, so check
		/// HasBonusItems before reading BonusItems.
		/// </summary>
		Dictionary<string, int> bonusItems;
		string productType;

		Product product;

		static Dictionary<string, int> va;
		public IAPDef(string id) : base(id)
		{
			// The path is built before CacheGSData runs; id "gems1" gives "iap.gems1".
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		//caching these values because they are not bound to be changed
		protected override void CacheGSData() 
		{
			base.CacheGSData();
			active = gs.data.Data.Opt<bool>(Config, ACTIVE_KEY, false);
			activeInShop = gs.data.Data.Opt<bool>(Config, ACTIVE_IN_SHOP_KEY, false);
			oneTimePurchase = gs.data.Data.Opt<bool>(Config, ONE_TIME_PURCHASE_KEY, false);

			// Construction fails with ArgumentException when TryGetConfigProperty reports no
			// bundle id. Valid still checks separately for an empty value.
			if(!TryGetConfigProperty<string>(BUNDLE_ID_KEY, out bundleId, true))
			{
				throw new ArgumentException("IAP Def needs bundle Id");
			}

			displayNameId = gs.data.Data.Opt<string>(Config, DISPLAY_NAME_ID_KEY, null);
			descriptionId = gs.data.Data.Opt<string>(Config, DESCRIPTION_ID_KEY, null);
			allBannerTextId = gs.data.Data.Opt<string>(Config, ALL_BANNER_TEXT_ID_KEY, null);
			popularBannerTextId = gs.data.Data.Opt<string>(Config, POPULAR_BANNER_TEXT_ID_KEY, null);
			
			premiumCurrencyValue = gs.data.Data.Opt<int>(Config, PREMIUM_CURRENCY_VALUE_KEY, 0);
		    // This read replaces the Opt default of 0 and throws when it fails, so a premium
		    // currency value is required, unlike the optional keys around it.
		    if(!TryGetConfigProperty<int>(PREMIUM_CURRENCY_VALUE_KEY, out premiumCurrencyValue, true))
			{
					throw new ArgumentException("IAP Def needs to contain premium currency.");
			}

			iconAssetId = gs.data.Data.Opt<string>(Config, ICON_ASSET_ID_KEY, null);
			// -1 is the "not shown" marker that ShowInPopularTab and ShowInAllTab test for.
			popularOffersDisplayOrder = gs.data.Data.Opt<int>(Config, POPULAR_OFFERS_DISPLAY_ORDER_KEY, -1);
			allOffersDisplayOrder = gs.data.Data.Opt<int>(Config, ALL_OFFERS_DISPLAY_ORDER_KEY, -1);
			productType = gs.data.Data.Opt<string>(Config, PRODUCT_TYPE_KEY, PRODUCT_TYPE_CONSUMABLE);
			
			//extract bonus items
			for(int i = 1; i <= MAX_BONUS_ITEMS; i++)
			{
				string bonusItem;
				if(TryGetConfigProperty(string.Format(BONUS_ITEM_ID_BASE_KEY, i), out bonusItem, true))
				{
					if(bonusItems == null)
					{
						bonusItems = new Dictionary<string, int>();
					}

					int quantity;
					if(!TryGetConfigProperty(string.Format(BONUS_ITEM_COUNT_BASE_KEY, i), out quantity, true))
					{
						quantity = 1;
					}

					bonusItems.Add(bonusItem, quantity);
				}
				else
				{
					break;
				}
			}
			
		}

		/// <summary>
		/// Sorts ascending by all-tab position. Entries at -1 would sort first, so filter with
		/// ShowInAllTab before sorting.
		/// </summary>
		public static int SortOnAll(IAPDef a, IAPDef b)
		{
			return a.allOffersDisplayOrder.CompareTo(b.allOffersDisplayOrder);
		}

		public static int SortOnPopular(IAPDef a, IAPDef b)
		{
			return a.popularOffersDisplayOrder.CompareTo(b.popularOffersDisplayOrder);
		}

		public bool ShowInAllTab{ get{ return allOffersDisplayOrder > -1; } }
		public bool ShowInPopularTab{ get{ return popularOffersDisplayOrder > -1; } }
		public bool Active{ get{ return active; } }
		public bool ActiveInShop{ get { return activeInShop; } }
		/// <summary>
		/// True only when the offer is active, a Product is assigned, the bundle id is non-empty,
		/// and either the offer is not one-time or ActionTracker has no count for ActionTrackerKey.
		/// A one-time offer with a count of 1 is not valid. activeInShop plays no part here.
		/// </summary>
		public bool Valid{ get{ return active && product != null && !string.IsNullOrEmpty(bundleId) && (!OneTimePurchase || (OneTimePurchase) && ActionTracker.GetTrackCount(ActionTrackerKey) <= 0 ) ; } }
		/// <summary>
		/// Per-offer tracker key: id "starter" gives "bundlespurchased.starter".
		/// </summary>
		public string ActionTrackerKey{ get{ return string.Format("{0}.{1}", "bundlespurchased", id); } }
		public bool OneTimePurchase { get{ return oneTimePurchase; } }
		public string BundleId{ get{ return bundleId; } }

		public string DisplayNameId{ get{ return displayNameId; } }
		public string DescriptionId{ get{ return descriptionId; } }
		public string AllBannerTextId{ get{ return allBannerTextId; } }
		public string PopularBannerTextId{ get{ return popularBannerTextId; } }
		public int PremiumCurrencyValue { get{ return premiumCurrencyValue; } }
		public string IconAssetId{ get{ return iconAssetId; } }
		public int PopularOffersDisplayOrder{ get{ return popularOffersDisplayOrder; } }
		public int AllOffersDisplayOrder{ get{ return allOffersDisplayOrder; } }

		public bool HasBonusItems{ get{ return bonusItems != null && bonusItems.Count > 0; } }
		public Dictionary<string, int> BonusItems{ get{ return bonusItems; } }

		public string CostString 
		{ 
			get
			{   
				if( product != null )
				{
					return product.metadata.localizedPriceString;
				}

				return "Invalid";
			} 

		}

		public Product Product
		{
			get { return product; }
			set { product = value; }
		} 

		/// <summary>
		/// Any producttype string other than the three known values maps to Consumable.
		/// </summary>
		public ProductType ProductType
		{
			get
			{
				switch (productType) 
				{
					case PRODUCT_TYPE_CONSUMABLE:
						return ProductType.Consumable;

					case PRODUCT_TYPE_NON_CONSUMABLE:
						return ProductType.NonConsumable;

					case PRODUCT_TYPE_SUBSCRIPTION:
						return ProductType.Subscription;

					default:
						return ProductType.Consumable;
				}
			}
		}
		
	}
}
