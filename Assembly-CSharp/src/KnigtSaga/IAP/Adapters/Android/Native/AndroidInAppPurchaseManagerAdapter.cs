/*
 * Connects the game's purchase interface to the Android billing client. It registers product SKUs,
 * connects, turns the client's callbacks into this class's events and builds the product list.
 * Construction writes the public key into the native settings, subscribes three callbacks on the
 * shared client and registers six fixed SKUs, so a later RequestProductData call only has to
 * connect. On a successful setup, the inventory becomes a static product list shared by every
 * instance. A purchase reaches PurchaseSuccessfulEvent only after the store reports it Purchased
 * and the item has then been consumed. Dispose removes the callbacks.
 */
namespace KnigtSaga.IAP.Adapters.Android.Native
{
    using UnityClient.Store;
    using UnityClient.Store.IAP.Classes;
    using QuaneRel.Client.Purchases.Products;
    using System.Collections.Generic;
    using UnityEngine;
    using System;

    public class AndroidInAppPurchaseManagerAdapter : IInAppPurchaser, IDisposable
    {
        public event Action<List<IIapProduct>> ProductListReceivedEvent;

        public event Action<string> ProductListRequestFailedEvent;

        public event Action<IStoreKitTransaction> ProductPurchaseAwaitingConfirmationEvent;

        public event Action<IStoreKitTransaction> PurchaseSuccessfulEvent;

        public event Action<IStoreKitTransaction> PurchaseFailedEvent;

        public event Action<string> PurchaseCancelledEvent;

        public event Action<string> ReceiptValidationFailedEvent;

        public event Action<string> ReceiptValidationRawResponseReceivedEvent;

        public event Action<string> RestoreTransactionsFailedEvent;

        /// <summary>
        /// Returns the static list, so every adapter instance sees the same products. The list
        /// stays empty until billing setup succeeds.
        /// </summary>
        public List<IIapProduct> Products
        {
            get
            {
                return _products;
            }
        }

        /// <summary>
        /// Reflects the billing client's inventory flag, not whether Products has any entries.
        /// </summary>
        public bool ProductsLoaded
        {
            get
            {
                return AndroidInAppPurchaseManager.Client.IsInventoryLoaded;
            }
        }

        public AndroidInAppPurchaseManagerAdapter()
        {
            AndroidNativeSettings.Instance.base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_BASE64_PUBLIC_KEY";

            // Handlers are attached before any Connect call, so setup and purchase callbacks that
            // fire later reach this instance.
            Subscribe();
            AddProducts();
        }

        private void Subscribe()
        {
            AndroidInAppPurchaseManager.Client.ActionProductPurchased += OnTransactionComplete;
            AndroidInAppPurchaseManager.Client.ActionProductConsumed += OnProductConsumed;
            AndroidInAppPurchaseManager.Client.ActionBillingSetupFinished += OnStoreKitInitComplete;
        }

        /// <summary>
        /// Runs when billing setup ends. The list is filled only while it is empty, so a second
        /// successful setup adds no duplicates, whether it comes from another Connect or from
        /// another instance sharing the static list. Each entry uses the SKU-only product
        /// constructor, so its Amount is zero.
        /// </summary>
        private void OnStoreKitInitComplete(BillingResult result)
        {
            if (result.IsSuccess)
            {
                if (Products.Count == 0)
                {
                    foreach (var p in AndroidInAppPurchaseManager.Client.Inventory.Products)
                    {
                        _products.Add(new AndroidInAppProductAdapter(p));
                    }
                }
                Debug.Log("AndroidInAppPurchaseManagerAdapter OnStoreKitInitComplete: Inited successfully, Avaliable products count: " + Products.Count);
            }
            else
            {
                Debug.LogError("AndroidInAppPurchaseManagerAdapter OnStoreKitInitComplete: Failed in init Stoke Kit :(");
            }
        }

        private void OnTransactionComplete(BillingResult result)
        {
            Debug.Log("AndroidInAppPurchaseManagerAdapter OnTransactionComplete: " + result.Purchase.SKU);
            Debug.Log("AndroidInAppPurchaseManagerAdapter OnTransactionComplete: state: " + result.Purchase.State.ToString());
            // Every transaction built here records a quantity of 1 and uses the purchase's
            // original JSON as its receipt.
            var transaction = GetTransaction(result.Purchase.SKU, result.Purchase.OrderId, result.Purchase.OriginalJson, 1);
            switch (result.Purchase.State)
            {
                case GooglePurchaseState.Purchased:
                    // A purchased item is consumed first. Success is reported from
                    // OnProductConsumed once the client confirms consumption, not here.
                    AndroidInAppPurchaseManager.Client.Consume(result.Purchase.SKU);
                    break;
                case GooglePurchaseState.Failed:
                    Debug.LogError("AndroidInAppPurchaseManagerAdapter OnTransactionComplete: Transaction failed, product = " + result.Purchase.SKU);
                    Debug.LogError("AndroidInAppPurchaseManagerAdapter OnTransactionComplete: Transaction failed with error, description: " + result.Message);
                    if (PurchaseFailedEvent != null)
                    {
                        PurchaseFailedEvent(transaction);
                    }
                    break;

                case GooglePurchaseState.Cancelled:
                    break;
            }
        }

        /// <summary>
        /// Second step of a successful purchase: raises PurchaseSuccessfulEvent with a transaction
        /// rebuilt from the consumed purchase.
        /// </summary>
        private void OnProductConsumed(BillingResult result)
        {
            var transaction = GetTransaction(result.Purchase.SKU, result.Purchase.OrderId, result.Purchase.OriginalJson, 1);
            if (PurchaseSuccessfulEvent != null)
            {
                PurchaseSuccessfulEvent(transaction);
            }
        }

        private InAppTransactionAdapter GetTransaction(string ProductID, string transactionID, string receipt, int quantity)
        {
            return new InAppTransactionAdapter(ProductID, transactionID, receipt, quantity);
        }

        /// <summary>
        /// Registers six SKUs, each made from the application bundle identifier plus a tier suffix,
        /// for example "&lt;bundle&gt;.gems_tier3". Each one contains "gems", so its ProductType is
        /// CRYSTAL.
        /// </summary>
        private void AddProducts()
        {
            AndroidInAppPurchaseManager.Client.AddProduct(Application.bundleIdentifier + ".gems_tier3");
            AndroidInAppPurchaseManager.Client.AddProduct(Application.bundleIdentifier + ".gems_tier5");
            AndroidInAppPurchaseManager.Client.AddProduct(Application.bundleIdentifier + ".gems_tier10");
            AndroidInAppPurchaseManager.Client.AddProduct(Application.bundleIdentifier + ".gems_tier20");
            AndroidInAppPurchaseManager.Client.AddProduct(Application.bundleIdentifier + ".gems_tier50");
            AndroidInAppPurchaseManager.Client.AddProduct(Application.bundleIdentifier + ".gems_tier60");
        }

        public bool CanMakePayments()
        {
            // Reports whether the billing client is connected, which is only known after Connect.
            return AndroidInAppPurchaseManager.Client.IsConnected;
        }

        /// <summary>
        /// Adds the given SKUs to those already registered, then connects. The results arrive
        /// through OnStoreKitInitComplete.
        /// </summary>
        public void RequestProductData(string[] productIDs)
        {
            foreach (string id in productIDs)
            {
                AndroidInAppPurchaseManager.Client.AddProduct(id);
            }

            AndroidInAppPurchaseManager.Client.Connect();
        }

        /// <summary>
        /// Connects with only the SKUs already registered, which include the six added by the
        /// constructor.
        /// </summary>
        public void RequestProductData()
        {
            AndroidInAppPurchaseManager.Client.Connect();
        }

        public void RequestProductData(List<IIapProduct> products)
        {
            foreach (IIapProduct p in products)
            {
                AndroidInAppPurchaseManager.Client.AddProduct(p.Id);
            }

            AndroidInAppPurchaseManager.Client.Connect();
        }

        public void Purchase(IIapProduct product, int quantity = 1)
        {
            AndroidInAppPurchaseManager.Client.Purchase(product.Id);
        }

        public void RestoreCompletedTransactions()
        {
        }

        public List<IStoreKitTransaction> GetAllSavedTransactions()
        {
            return new List<IStoreKitTransaction>();
        }

        public void ValidateReceipt(string receipt, bool isTest = true)
        {
        }

        /// <summary>
        /// Detaches the three handlers from the shared client. Without this, the client keeps
        /// calling into this instance after it is disposed.
        /// </summary>
        public void Dispose()
        {
            AndroidInAppPurchaseManager.Client.ActionProductPurchased -= OnTransactionComplete;
            AndroidInAppPurchaseManager.Client.ActionProductConsumed -= OnProductConsumed;
            AndroidInAppPurchaseManager.Client.ActionBillingSetupFinished -= OnStoreKitInitComplete;
        }

        private static List<IIapProduct> _products = new List<IIapProduct>();
    }
}
