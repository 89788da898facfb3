/*
 * Registers the shop bundles of config with Unity Purchasing and turns the store's callbacks into
 * game grants and caller callbacks. InitializePlatformStore registers the active bundle ids with
 * Unity Purchasing, and OnInitialized later keeps the controller and gives every bundle definition
 * its store Product. A purchase begins in TryPurchase, which keeps one pair of success and failure
 * callbacks. ProcessPurchase or OnPurchaseFailed then takes that pair, clears it and invokes one
 * callback. The bundle map is read from config once, on first use, and is never rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.Tracking;
using UnityEngine.Purchasing;

namespace Talrora.Managers
{
	/// <summary>
	/// In-app purchases through Unity Purchasing: the bundles of config "iap", the platform store's products and
	/// the purchases. A purchase the store completes grants the bundle's premium currency and bonus items.
	/// </summary>
	public class IAPManager : IStoreListener
	{
		public const string CATEGORY_ALL = "all";
		public const string CATEGORY_POPULAR = "popular";

		/// <summary>
		/// Created on first read of Instance and kept for the rest of the run.
		/// </summary>
		private static IAPManager instance;

		public static IAPManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new IAPManager();
				}
				return instance;
			}
		}

		public event Action InitializationSuccessEvent;
		public event Action<InitializationFailureReason> InitializationFailureEvent;

		/// <summary>
		/// Keyed by the config id of each bundle; null until IAPDefMap is first read.
		/// </summary>
		private Dictionary<string, IAPDef> iapDefMap;
		private IStoreController storeController;
		private bool initializing;
		private Action<string, CurrencyDeltaContext> purchaseSuccessCallback;
		private Action<string, PurchaseFailureReason> purchaseFailureCallback;

		private Dictionary<string, IAPDef> IAPDefMap
		{
			get
			{
				if (iapDefMap == null)
				{
					iapDefMap = new Dictionary<string, IAPDef>();
					// A missing config path yields an empty map, so later lookups return null
					// instead of throwing.
					foreach (string id in Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, IAPDef.CONFIG_PATH, new Dictionary<string, object>()).Keys)
					{
						iapDefMap.Add(id, new IAPDef(id));
					}
				}
				return iapDefMap;
			}
		}

		public bool Initialized
		{
			// No separate flag is kept: the store counts as ready once OnInitialized has stored a
			// controller.
			get { return storeController != null; }
		}

		public void InitializePlatformStore()
		{
			// Re-raises the success event, so a subscriber that arrives after initialization still
			// hears of it.
			if (Initialized)
			{
				if (InitializationSuccessEvent != null)
				{
					InitializationSuccessEvent();
				}
				return;
			}
			// A second call while a request is pending adds nothing; its subscribers hear the
			// result of the first request.
			if (initializing)
			{
				return;
			}
			initializing = true;

			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			// Only active bundles become store products, but OnInitialized still looks up a
			// Product for every definition.
			foreach (IAPDef def in IAPDefMap.Values.Where(def => def.Active))
			{
				builder.AddProduct(def.BundleId, def.ProductType);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		public IAPDef GetIAPDef(string id)
		{
			IAPDef def;
			if (string.IsNullOrEmpty(id) || !IAPDefMap.TryGetValue(id, out def))
			{
				return null;
			}
			return def;
		}

		public IAPDef GetIAPDefByBundleId(string bundleId)
		{
			// A linear scan of the map; if two definitions share a bundle id, the first one in map
			// order wins.
			return IAPDefMap.Values.FirstOrDefault(def => def.BundleId == bundleId);
		}

		/// <summary>The purchasable bundles of the shop's tabs, in their display order.</summary>
		public Dictionary<string, List<IAPDef>> GetActiveShopDefinitions()
		{
			// A bundle can be flagged for both tabs and then appears in both lists.
			List<IAPDef> shopDefs = IAPDefMap.Values.Where(def => def.Valid && def.ActiveInShop).ToList();
			List<IAPDef> all = shopDefs.Where(def => def.ShowInAllTab).ToList();
			all.Sort(IAPDef.SortOnAll);
			List<IAPDef> popular = shopDefs.Where(def => def.ShowInPopularTab).ToList();
			popular.Sort(IAPDef.SortOnPopular);
			return new Dictionary<string, List<IAPDef>> { { CATEGORY_ALL, all }, { CATEGORY_POPULAR, popular } };
		}

		public void TryPurchase(string iapDefId, Action<string, CurrencyDeltaContext> successCallback, Action<string, PurchaseFailureReason> failureCallback)
		{
			IAPDef def = GetIAPDef(iapDefId);
			// The failure reason tells the two cases apart: PurchasingUnavailable when the store
			// is not initialized, and ProductUnavailable when the store is ready but the id is
			// unknown or invalid.
			if (!Initialized || def == null || !def.Valid)
			{
				if (failureCallback != null)
				{
					failureCallback(iapDefId, Initialized ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable);
				}
				return;
			}
			// Only one purchase is tracked: a new TryPurchase replaces the callbacks of any
			// purchase still pending.
			purchaseSuccessCallback = successCallback;
			purchaseFailureCallback = failureCallback;
			storeController.InitiatePurchase(def.Product);
		}

		#region IStoreListener

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			// Cleared on both success and failure, so a call after a failed initialization can try
			// again.
			initializing = false;
			storeController = controller;
			foreach (IAPDef def in IAPDefMap.Values)
			{
				def.Product = controller.products.WithID(def.BundleId);
			}
			if (InitializationSuccessEvent != null)
			{
				InitializationSuccessEvent();
			}
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			initializing = false;
			if (InitializationFailureEvent != null)
			{
				InitializationFailureEvent(error);
			}
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			IAPDef def = GetIAPDefByBundleId(e.purchasedProduct.definition.id);
			if (def == null)
			{
				// An unknown product grants nothing and is reported as a failure, yet the purchase
				// is still returned as Complete, so the store does not deliver it again.
				OnPurchaseFailed(e.purchasedProduct, PurchaseFailureReason.ProductUnavailable);
				return PurchaseProcessingResult.Complete;
			}

			// The returned context is what the success callback receives.
			CurrencyDeltaContext context = PlayerModel.Instance.CurrencyAdd("premium", def.PremiumCurrencyValue, "premium");
			if (def.HasBonusItems)
			{
				foreach (KeyValuePair<string, int> bonusItem in def.BonusItems)
				{
					InventoryManager.AddInventoryItem(bonusItem.Key, bonusItem.Value).Apply();
				}
			}
			ActionTracker.Track(def.ActionTrackerKey, 1);

			// The callback is copied and the fields cleared before it runs, so a callback that
			// starts another purchase keeps that purchase's new callbacks.
			Action<string, CurrencyDeltaContext> callback = purchaseSuccessCallback;
			ClearPurchaseCallbacks();
			if (callback != null)
			{
				callback(def.Id, context);
			}
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			// The id passed to the callback is null when the product is null or matches no bundle.
			IAPDef def = product != null ? GetIAPDefByBundleId(product.definition.id) : null;
			Action<string, PurchaseFailureReason> callback = purchaseFailureCallback;
			ClearPurchaseCallbacks();
			if (callback != null)
			{
				callback(def != null ? def.Id : null, reason);
			}
		}

		#endregion

		/// <summary>
		/// Clearing after each result means a pair of callbacks fires at most once.
		/// </summary>
		private void ClearPurchaseCallbacks()
		{
			purchaseSuccessCallback = null;
			purchaseFailureCallback = null;
		}
	}
}
