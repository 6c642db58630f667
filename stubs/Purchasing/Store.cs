// Stand-in for Unity Purchasing (UnityPurchasing, ConfigurationBuilder, StandardPurchasingModule and the store behind them): no store here; every purchase fails as not paid unless a test asked for one to go through.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        private static readonly List<string> testSuccesses = new List<string>();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }

        /// <summary>
        /// Test-only switch of this stand-in (not in Unity's API): the next InitiatePurchase of
        /// productId goes through to ProcessPurchase instead of failing as PaymentDeclined. One call
        /// lets one purchase through. It has no receipt, so receipt validation still refuses it.
        /// </summary>
        public static void TestPurchaseSucceeds(string productId)
        {
            lock (testSuccesses)
            {
                testSuccesses.Add(productId);
            }
        }

        internal static bool TakeTestSuccess(string productId)
        {
            lock (testSuccesses)
            {
                return testSuccesses.Remove(productId);
            }
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<KeyValuePair<string, ProductType>> products = new List<KeyValuePair<string, ProductType>>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new KeyValuePair<string, ProductType>(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers at once: OnInitialized with every product the builder defines (no store price is
        /// known: localizedPriceString "-", isoCurrencyCode empty), or NoProductsAvailable when it
        /// defines none.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (KeyValuePair<string, ProductType> entry in builder.products)
            {
                products.Add(new Product(new ProductDefinition(entry.Key, entry.Key), new ProductMetadata("-", string.Empty), true));
            }
            if (products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            LocalStore store = new LocalStore(listener, new ProductCollection(products.ToArray()));
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store behind the controller: nobody pays here.</summary>
    internal sealed class LocalStore : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener listener;
        private int transactionCount;

        internal LocalStore(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        /// <summary>
        /// Answers at once: OnPurchaseFailed with PaymentDeclined, or ProductUnavailable for an id
        /// the game did not define; ProcessPurchase only when a test called
        /// StandardPurchasingModule.TestPurchaseSucceeds for this id.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            Product product = Find(productId);
            if (product == null)
            {
                listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId), new ProductMetadata(string.Empty, string.Empty), false), PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StandardPurchasingModule.TakeTestSuccess(productId))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            transactionCount++;
            product.transactionID = "test-transaction-" + transactionCount;
            product.receipt = null;
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        private Product Find(string productId)
        {
            foreach (Product product in products.all)
            {
                if (product.definition.id == productId)
                {
                    return product;
                }
            }
            return null;
        }
    }
}
