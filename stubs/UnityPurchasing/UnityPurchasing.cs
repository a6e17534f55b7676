// Stand-in for Unity IAP (UnityEngine.Purchasing): a plain store that initialises, lists products with prices and
// answers every purchase as not paid, unless a test sets UnityPurchasing.NextPurchaseSucceeds (InitializeLater: the
// store answers Initialize when the test calls CompleteInitialize).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
    }

    public static class UnityPurchasing
    {
        // Every product costs the same (USD).
        private const decimal Price = 0.99m;
        // Test hook: the next purchase is paid (then the flag clears).
        public static bool NextPurchaseSucceeds;
        // Test hook: the store answers Initialize only when CompleteInitialize is called (a store slow to answer).
        public static bool InitializeLater;
        private static Action s_PendingInitialize;
        public static bool IsInitialized { get; private set; }
        public static List<Product> Products = new List<Product>();

        public static void Initialize(IEnumerable<ProductDefinition> definitions, Action onInitialized)
        {
            if (InitializeLater)
            {
                InitializeLater = false;
                s_PendingInitialize = delegate { Initialize(definitions, onInitialized); };
                return;
            }
            Products = new List<Product>();
            foreach (ProductDefinition d in definitions)
            {
                ProductMetadata meta = new ProductMetadata { localizedPrice = Price,
                    localizedPriceString = "$" + Price.ToString("0.00", CultureInfo.InvariantCulture) };
                Products.Add(new Product { definition = d, metadata = meta });
            }
            IsInitialized = true;
            Debug.Log("[UnityPurchasing stand-in] initialised with " + Products.Count + " products");
            if (onInitialized != null) onInitialized();
        }

        public static void CompleteInitialize()
        {
            Action pending = s_PendingInitialize;
            s_PendingInitialize = null;
            if (pending != null) pending();
        }

        public static Product GetProduct(string productId)
        {
            return Products.Find(p => p.definition.id == productId);
        }

        // Answers at once: onPurchased(product) if paid, else onFailed(product or null, reason).
        public static void InitiatePurchase(string productId, Action<Product> onPurchased, Action<Product, PurchaseFailureReason> onFailed)
        {
            Product product = GetProduct(productId);
            PurchaseFailureReason reason = PurchaseFailureReason.PaymentDeclined;
            bool paid = false;
            if (!IsInitialized) reason = PurchaseFailureReason.PurchasingUnavailable;
            else if (product == null) reason = PurchaseFailureReason.ProductUnavailable;
            else paid = NextPurchaseSucceeds;
            NextPurchaseSucceeds = false;
            if (paid)
            {
                Debug.Log("[UnityPurchasing stand-in] purchase paid: " + productId);
                if (onPurchased != null) onPurchased(product);
            }
            else
            {
                Debug.Log("[UnityPurchasing stand-in] purchase failed: " + productId + " (" + reason + ")");
                if (onFailed != null) onFailed(product, reason);
            }
        }

        // Nothing was ever paid for non-consumables here, so a restore succeeds with nothing to give back.
        public static void RestoreTransactions(Action<bool> onRestored)
        {
            if (onRestored != null) onRestored(IsInitialized);
        }

        public static void ResetForTests()
        {
            IsInitialized = false; NextPurchaseSucceeds = false; InitializeLater = false; s_PendingInitialize = null; Products = new List<Product>();
        }
    }
}
