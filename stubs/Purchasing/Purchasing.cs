// Stand-in for Unity IAP (UnityEngine.Purchasing): the store answers unpaid; only a test's FakeStore.TestReportPurchase reports a purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum InitializationFailureReason { }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
    public enum PurchaseProcessingResult { Complete }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product WithID(string id) => list.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) => FakeStore.Initialize(listener, builder);
    }

    // The store itself; it answers on the next frame, as a real store answers later.
    public class FakeStore : IStoreController, IExtensionProvider
    {
        public static Dictionary<string, string> Prices = new Dictionary<string, string>();
        static FakeStore store;
        static IStoreListener listener;
        static readonly List<Action> answers = new List<Action>();
        readonly ProductCollection collection = new ProductCollection();

        static FakeStore()
        {
            Engine.Update += () => { var a = answers.ToArray(); answers.Clear(); foreach (var x in a) x(); };
            Engine.Reset += () => { answers.Clear(); store = null; listener = null; Prices.Clear(); };
        }

        public ProductCollection products => collection;

        internal static void Initialize(IStoreListener l, ConfigurationBuilder builder)
        {
            listener = l;
            var s = new FakeStore();
            foreach (var d in builder.products)
            {
                string price;
                Prices.TryGetValue(d.id, out price);
                // Prices come from the static Prices table, filled before Initialize, and an id
                // missing there gets an empty string, whereas Unity IAP fills localizedPriceString
                // from the store's product data.
                s.collection.list.Add(new Product { definition = d, metadata = new ProductMetadata { localizedPriceString = price ?? "" } });
            }
            store = s;
            answers.Add(() => l.OnInitialized(s, s));
        }

        public void InitiatePurchase(string productId)
        {
            var p = collection.WithID(productId);
            var l = listener;
            Debug.Log("Purchase started: " + productId);
            // Every purchase fails in this stub, one Engine.Update later. An id not in the
            // collection gets ProductUnavailable with a null product, and any other id gets
            // PaymentDeclined. Unity IAP instead asks the platform store and can call
            // ProcessPurchase.
            answers.Add(() => l.OnPurchaseFailed(p, p == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined));
        }

        // Only a test calls this: it reports the product as bought to the game's listener.
        public static PurchaseProcessingResult TestReportPurchase(string productId)
        {
            var p = store?.collection.WithID(productId);
            if (p == null) throw new InvalidOperationException("FakeStore: no initialized product " + productId);
            return listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
        }
    }
}
