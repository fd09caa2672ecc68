// Stands in for Unity IAP (UnityEngine.Purchasing), the billing service, written from IAPManager.
// It answers unpaid: the store's products have a price but no receipt. Only a test's own call,
// UnityPurchasing.GiveReceipt (the stand-in's own), gives a product of the last store a receipt.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Subscription }

	public class ProductDefinition
	{
		public string id { get; }
		public ProductDefinition(string id) { this.id = id; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return receipt != null; } }
	}

	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();
		public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
	}

	public interface IStoreController { ProductCollection products { get; } }
	public interface IExtensionProvider { }

	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { }
	public enum PurchaseProcessingResult { Complete }
	public class PurchaseEventArgs { }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id)); return this; }
	}

	public static class UnityPurchasing
	{
		class Store : IStoreController, IExtensionProvider
		{
			public ProductCollection products { get; } = new ProductCollection();
		}

		static Store store;

		/// <summary>The store answers on a later frame with the builder's products, priced and unpaid.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var created = new Store();
			foreach (var definition in builder.products)
				created.products.list.Add(new Product { definition = definition, metadata = new ProductMetadata { localizedPriceString = "$1.99" } });
			store = created;
			Engine.NextFrame(() => listener.OnInitialized(created, created));
		}

		/// <summary>The stand-in's own (a test's call): the product of the last initialized store gets a receipt.</summary>
		public static void GiveReceipt(string productId)
		{
			store.products.WithID(productId).receipt = "{\"Store\":\"stand-in\",\"Payload\":\"" + productId + "\"}";
		}
	}
}
