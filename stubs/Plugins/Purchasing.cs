// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing plug-in. No store here: every purchase
// answers unpaid; only a test's own call to CompletePurchase completes one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }

	public interface IPurchasingModule { }
	public interface IExtensionProvider { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class IDs : IEnumerable
	{
		private readonly List<string> ids = new List<string>();
		/// <summary>
		/// Only the product ID is kept and the store names are dropped, unlike Unity IAP, where IDs
		/// maps each store name to that store's own product ID.
		/// </summary>
		public void Add(string id, params string[] stores) { ids.Add(id); }
		public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly ProductCollection products = new ProductCollection();

		/// <summary>
		/// The purchasing modules passed in are ignored in this stub.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		/// <summary>Adds a product, priced from the store's configuration (UnityPurchasing.Prices and Currency).</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			UnityPurchasing.Prices.TryGetValue(id, out string price);
			products.all.Add(new Product
			{
				definition = new ProductDefinition { id = id, type = type },
				metadata = new ProductMetadata { localizedPriceString = price ?? string.Empty, isoCurrencyCode = UnityPurchasing.Currency }
			});
			return this;
		}
	}

	public static class UnityPurchasing
	{
		private class Controller : IStoreController { public ProductCollection products { get; set; } }
		private class Extensions : IExtensionProvider { }

		/// <summary>The store's configuration: each product's local price, and the currency.</summary>
		public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
		public static string Currency = "EUR";

		private static IStoreListener listener;
		private static Controller controller;
		private static int transactions;

		/// <summary>Initializes the store for the listener, which then gets the purchase events.</summary>
		public static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder)
		{
			listener = storeListener;
			controller = new Controller { products = builder.products };
			// The listener's OnInitialized runs at once, before Initialize returns, unlike Unity
			// IAP, which calls back only after the store has answered.
			listener.OnInitialized(controller, new Extensions());
		}

		/// <summary>A buy button's purchase: billing answers unpaid, to the listener and to the button's own failure call.</summary>
		public static void Purchase(string productId, Action<Product, PurchaseFailureReason> onPurchaseFailed = null)
		{
			Product product = controller?.products.WithID(productId);
			listener?.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			onPurchaseFailed?.Invoke(product, PurchaseFailureReason.PaymentDeclined);
		}

		/// <summary>For tests only: the store completes a purchase of the product and the listener processes it.</summary>
		internal static PurchaseProcessingResult CompletePurchase(string productId)
		{
			Product product = controller.products.WithID(productId);
			product.transactionID = "T" + ++transactions;
			return listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}
	}
}
