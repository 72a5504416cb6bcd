// Stands in for Unity IAP (UnityEngine.Purchasing) and the app store behind it. Initialisation answers
// (on the next frame, as the store does asynchronously) with the builder's products: available, no
// receipt, a price string. It answers unpaid: every purchase ends in OnPurchaseFailed(product,
// PaymentDeclined). Only test code may make it answer paid, through StandInStore.TestPurchaseHook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Android;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	/// <summary>The hook by which test code alone makes the store answer paid.</summary>
	public static class StandInStore
	{
		/// <summary>Set only by tests: true for a product makes its purchase succeed (ProcessPurchase with a receipt).</summary>
		public static Func<Product, bool> TestPurchaseHook;
	}

	public enum ProductType
	{
		NonConsumable,
	}

	public enum FakeStoreUIMode
	{
		DeveloperUser,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		Unknown,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}

	/// <summary>Store names as IDs use them.</summary>
	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	/// <summary>A product's store-specific ids, each for one or more stores.</summary>
	public class IDs : IEnumerable
	{
		private readonly Dictionary<string, string> storeToId = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores) storeToId[store] = id;
		}

		internal string ForStore(string store)
		{
			string id;
			return storeToId.TryGetValue(store, out id) ? id : null;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return storeToId.GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public string storeSpecificId { get; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool availableToPurchase { get; }
		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			// The store's one price for every product here; its title is the product id.
			metadata = new ProductMetadata { localizedTitle = definition.id, localizedDescription = string.Empty,
				isoCurrencyCode = "USD", localizedPrice = 0.99m, localizedPriceString = "$0.99" };
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		private readonly List<Product> products = new List<Product>();

		public Product[] all
		{
			get { return products.ToArray(); }
		}

		/// <summary>The product with this id, or else with this store-specific id; null if none.</summary>
		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id) ?? products.FirstOrDefault(p => p.definition.storeSpecificId == id);
		}

		internal void Add(ProductDefinition definition)
		{
			if (products.Any(p => p.definition.id == definition.id)) return;
			products.Add(new Product(definition));
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule instance;

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			if (instance == null) instance = new StandardPurchasingModule();
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>Adds a product; on this (Google Play) store its store-specific id is the GooglePlay id given, else the id.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeSpecificId = storeIDs == null ? null : storeIDs.ForStore(GooglePlay.Name);
			products.Add(new ProductDefinition(id, storeSpecificId ?? id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener);
			foreach (ProductDefinition definition in builder.products) store.products.Add(definition);
			AndroidDevice.Post(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The app store: the controller and extensions handed to the listener.</summary>
	internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private readonly IStoreListener listener;

		public ProductCollection products { get; }

		internal Store(IStoreListener listener)
		{
			this.listener = listener;
			products = new ProductCollection();
		}

		public void InitiatePurchase(Product product)
		{
			AndroidDevice.Post(() =>
			{
				if (product == null || products.WithID(product.definition.id) != product)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				}
				else if (StandInStore.TestPurchaseHook != null && StandInStore.TestPurchaseHook(product))
				{
					product.receipt = "{\"Store\":\"" + GooglePlay.Name + "\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"\"}";
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			});
		}

		public void FetchAdditionalProducts(HashSet<ProductDefinition> additional, Action successCallback, Action<InitializationFailureReason> failCallback)
		{
			AndroidDevice.Post(() =>
			{
				foreach (ProductDefinition definition in additional) products.Add(definition);
				if (successCallback != null) successCallback();
			});
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T extension ? extension : default(T);
		}

		/// <summary>Nothing was bought here before, so restoring finds nothing: it only reports that it finished.</summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			AndroidDevice.Post(() => callback(true));
		}
	}
}
