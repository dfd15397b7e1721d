// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. Initialize lists the
// configured products as available at one price and calls OnInitialized on the next frame; each
// purchase is answered on the next frame, declined (PaymentDeclined) unless a test switched the store
// to paid, when it gets a receipt that the stand-in CrossPlatformValidator reads back. Reported as
// "[store] …".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }

    public enum PurchaseProcessingResult { Complete }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    /// <summary>Exists for the compile: this host is no iPhone, so nothing asks for it.</summary>
    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; }
        public string id { get; }
        public string storeSpecificId => id;
    }

    public class ProductMetadata
    {
        public string localizedPriceString => "$2.99";
        public string isoCurrencyCode => "USD";
        public decimal localizedPrice => 2.99m;
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// availableToPurchase is fixed at true for every product in this stub, unlike Unity IAP,
        /// which reports what the store says for that product.
        /// </summary>
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }
        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> theProducts = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// This stub ignores the product type and keeps only the id, unlike Unity IAP, whose
        /// ProductDefinition keeps the type it was added with.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            theProducts.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Test control only: while true the store pays every purchase. Off by default,
        /// reset by Engine.Reset.</summary>
        public static bool TestOnlyPurchasesArePaid;

        static readonly List<(int frame, Action action)> thePending = new List<(int, Action)>();
        static int theTransactionCount;

        static UnityPurchasing()
        {
            Engine.s_TweenPhase.Add(RunPending);
            Engine.s_ResetHooks.Add(() => { thePending.Clear(); TestOnlyPurchasesArePaid = false; theTransactionCount = 0; });
        }

        /// <summary>
        /// This stub never calls OnInitializeFailed, even with no products configured; it always
        /// answers OnInitialized on a later frame.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.theProducts.Select(d => new Product(d)).ToArray());
            NextFrame(() =>
            {
                Engine.Report("store", "initialised with " + store.products.all.Length + " products");
                listener.OnInitialized(store, store);
            });
        }

        internal static string NewTransactionId() => "standin-" + ++theTransactionCount;

        internal static void NextFrame(Action action) => thePending.Add((Time.frameCount, action));

        static void RunPending()
        {
            foreach (var pending in thePending.Where(p => p.frame < Time.frameCount).ToArray())
            {
                thePending.Remove(pending);
                Engine.Guard(pending.action);
            }
        }
    }

    sealed class Store : IStoreController, IExtensionProvider
    {
        /// <summary>The "Store" field of this stand-in's receipts.</summary>
        internal const string ReceiptStore = "StandIn";
        readonly IStoreListener theListener;

        public Store(IStoreListener listener, Product[] products)
        {
            theListener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        /// <summary>No store extensions on this host.</summary>
        public T GetExtension<T>() => default;

        public void InitiatePurchase(Product product)
        {
            var id = product.definition.id;
            var paid = UnityPurchasing.TestOnlyPurchasesArePaid;
            Engine.Report("store", "purchase asked: " + id);
            UnityPurchasing.NextFrame(() =>
            {
                if (!paid)
                {
                    Engine.Report("store", "declined: " + id + " (" + PurchaseFailureReason.PaymentDeclined + ")");
                    theListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = UnityPurchasing.NewTransactionId();
                product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    { "Store", ReceiptStore }, { "TransactionID", product.transactionID }, { "ProductID", id }
                });
                Engine.Report("store", "paid: " + id + " (transaction " + product.transactionID + ")");
                theListener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }
    }
}
