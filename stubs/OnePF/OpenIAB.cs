// Stands in for the OpenIAB (OnePF) in-app billing plugin: billing is supported, and every purchase fails
// unpaid (purchaseFailedEvent) unless a test's own call makes the next one succeed. Purchases that succeeded
// are owned until consumed. For tests only: SucceedNextPurchase(), Reset() (also clears OpenIABEventManager).
using System;
using System.Collections.Generic;

namespace OnePF
{
    public static class OpenIAB
    {
        static bool initialized;
        static bool succeedNextPurchase;
        static readonly List<Purchase> owned = new List<Purchase>();

        /// <summary>
        /// The store keys are ignored, and billingSupportedEvent fires at once because there is no
        /// store to connect to.
        /// </summary>
        public static void init(Dictionary<string, string> storeKeys)
        {
            initialized = true;
            Console.WriteLine("OpenIAB: billing supported");
            OpenIABEventManager.BillingSupported();
        }

        // Only a real store uses SKU mapping.
        public static void mapSku(string sku, string storeName, string storeSku)
        {
        }

        public static void queryInventory()
        {
            if (!initialized)
            {
                OpenIABEventManager.QueryInventoryFailed("Billing is not initialized");
                return;
            }
            OpenIABEventManager.QueryInventorySucceeded(new Inventory(owned));
        }

        /// <summary>
        /// No store screen opens and the developer payload is ignored; the result events fire
        /// before this returns.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload)
        {
            if (!succeedNextPurchase || !initialized || owned.Exists(p => p.Sku == sku))
            {
                Console.WriteLine("OpenIAB: purchase of " + sku + " failed: not paid");
                OpenIABEventManager.PurchaseFailed("Purchase not paid: " + sku);
                return;
            }
            succeedNextPurchase = false;
            Purchase purchase = new Purchase(sku);
            owned.Add(purchase);
            Console.WriteLine("OpenIAB: purchased " + sku);
            OpenIABEventManager.PurchaseSucceeded(purchase);
        }

        public static void consumeProduct(Purchase purchase)
        {
            if (purchase == null || !owned.Remove(purchase))
            {
                OpenIABEventManager.ConsumeFailed("Item not owned");
                return;
            }
            Console.WriteLine("OpenIAB: consumed " + purchase.Sku);
            OpenIABEventManager.ConsumeSucceeded(purchase);
        }

        public static void SucceedNextPurchase()
        {
            succeedNextPurchase = true;
        }

        public static void Reset()
        {
            initialized = false;
            succeedNextPurchase = false;
            owned.Clear();
            OpenIABEventManager.Clear();
        }
    }

    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
    }

    public static class OpenIAB_iOS
    {
        public const string STORE = "appstore";
    }

    /// <summary>
    /// Holds only the SKU, without the order and token details of a store purchase.
    /// </summary>
    public class Purchase
    {
        internal Purchase(string sku)
        {
            Sku = sku;
        }

        public string Sku { get; private set; }
    }

    public class Inventory
    {
        readonly List<Purchase> purchases;

        internal Inventory(List<Purchase> owned)
        {
            purchases = new List<Purchase>(owned);
        }

        public List<Purchase> GetAllPurchases()
        {
            return new List<Purchase>(purchases);
        }
    }
}
