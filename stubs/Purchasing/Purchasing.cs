// Stand-in for Unity IAP (UnityEngine.Purchasing): products, the configuration builder, the store listener
// and controller. There is no billing service here: initialization lists the configured products (without
// prices), and every purchase ends in OnPurchaseFailed(PurchasingUnavailable), except one that a test has set
// itself with StandInStore.SetPurchaseForTest (one purchase per call). Callbacks are made synchronously.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = id;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			// Every product is marked purchasable here. Unity IAP sets this from the store's
			// product data.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		private readonly List<Product> products;

		internal ProductCollection(List<Product> products)
		{
			this.products = products;
		}

		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IPurchasingModule
	{
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);

		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		private ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule module, params IPurchasingModule[] modules)
		{
			// The modules are ignored, and every call gives a new, empty builder. Unity IAP picks
			// its store implementation from the module.
			return new ConfigurationBuilder();
		}

		public ICollection<ProductDefinition> products
		{
			get { return definitions; }
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.RemoveAll(p => p.id == id);
			definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StandInStore store = new StandInStore(listener, builder.products);
			listener.OnInitialized(store, store);
		}
	}

	/// <summary>The local store behind UnityPurchasing: it takes no payment.</summary>
	public class StandInStore : IStoreController, IExtensionProvider
	{
		private static readonly HashSet<string> purchasesSetByTests = new HashSet<string>();

		private readonly IStoreListener listener;
		private readonly ProductCollection collection;
		private readonly HashSet<Product> pending = new HashSet<Product>();

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
		{
			this.listener = listener;
			collection = new ProductCollection(definitions.Select(d => new Product(d, MetadataFor(d.id))).ToList());
		}

		/// <summary>For tests only: the next purchase of this product goes through (once).</summary>
		public static void SetPurchaseForTest(string productId)
		{
			purchasesSetByTests.Add(productId);
		}

		private static ProductMetadata MetadataFor(string productId)
		{
			return new ProductMetadata(string.Empty, productId, string.Empty, "USD", 0m);
		}

		public ProductCollection products
		{
			get { return collection; }
		}

		public void InitiatePurchase(Product product)
		{
			if (product == null || collection.WithID(product.definition.id) != product)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (pending.Contains(product))
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				return;
			}
			if (!purchasesSetByTests.Remove(product.definition.id))
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
				return;
			}
			product.transactionID = Guid.NewGuid().ToString("N");
			product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"test\"}";
			if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
			{
				// Nothing ever removes a product from pending, because this controller has no
				// ConfirmPendingPurchase as Unity IAP's does. Once ProcessPurchase returns
				// Pending, every later purchase of that product fails with
				// ExistingPurchasePending.
				pending.Add(product);
			}
		}
	}
}
