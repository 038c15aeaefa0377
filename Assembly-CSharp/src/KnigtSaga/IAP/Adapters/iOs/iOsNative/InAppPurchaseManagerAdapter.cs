/*
 * Wraps the StoreKit PaymentManager singleton from the iOS Native plugin behind the game's
 * IInAppPurchaser interface. The constructor subscribes to PaymentManager's static init and
 * transaction events and registers the game's product ids. A RequestProductData overload then asks
 * the singleton to load the store. On a successful init the store's products are wrapped in
 * InAppProductAdapter objects and kept in a static list exposed as Products. Each finished
 * transaction is wrapped in an InAppTransactionAdapter and passed on through
 * PurchaseSuccessfulEvent or PurchaseFailedEvent, and Dispose detaches both static handlers.
 */
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityClient.Store.IAP.Classes;
using SA.IOSNative.StoreKit;
using SA.Common.Models;
using UnityEngine;
using System;
using UnityClient.Store;

namespace KnigtSaga.IAP.Adapters.iOs.iOsNative
{
    /// <summary>
    /// Owns no store state itself apart from the static product list; every query and action goes
    /// through Singleton&lt;PaymentManager&gt;.Instance.
    /// </summary>
    public class InAppPurchaseManagerAdapter : IInAppPurchaser, IDisposable
    {
        #region Constructor

        /// <summary>
        /// The handlers go on static events, so every constructed instance receives every init and
        /// transaction callback until it is disposed. Product ids are only registered here; the
        /// store is not loaded until a RequestProductData overload runs.
        /// </summary>
        public InAppPurchaseManagerAdapter()
        {
            PaymentManager.OnStoreKitInitComplete += OnStoreKitInitComplete;
            PaymentManager.OnTransactionComplete += OnTransactionComplete;
            AddProducts();
        }

        /// <summary>
        /// Registers 54 ids: six gold tiers, six gem tiers, energy slots, nickname change, and five
        /// advance tiers for each of eight hero classes. Each id is the app's bundle identifier
        /// plus a suffix, so a bundle identifier of "app.id" gives "app.id.gold_tier3".
        /// </summary>
        private void AddProducts()
        {
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gold_tier3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gold_tier5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gold_tier10");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gold_tier20");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gold_tier50");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gold_tier60");

            // Gem packs use the same six tier suffixes as the gold packs above.
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gems_tier3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gems_tier5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gems_tier10");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gems_tier20");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gems_tier50");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".gems_tier60");

            //energyId
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".extr_energy_slots");

            //nickname
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".change_nickname");

            //heroAdvance
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_warrior_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_warrior_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_warrior_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_warrior_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_warrior_t6");

            // Each hero class gets the same five advance tiers, t2 through t6, built the same way
            // as the warrior ids.
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_archer_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_archer_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_archer_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_archer_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_archer_t6");

            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_mage_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_mage_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_mage_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_mage_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_mage_t6");

            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_rogue_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_rogue_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_rogue_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_rogue_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_rogue_t6");

            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_monk_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_monk_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_monk_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_monk_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_monk_t6");

            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_paladin_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_paladin_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_paladin_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_paladin_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_paladin_t6");

            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_hunter_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_hunter_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_hunter_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_hunter_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_hunter_t6");

            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_priest_t2");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_priest_t3");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_priest_t4");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_priest_t5");
            Singleton<PaymentManager>.Instance.AddProductId(Application.bundleIdentifier + ".advance_priest_t6");
        }

        /// <summary>
        /// Runs when PaymentManager finishes loading the store. A failed load is only logged, and
        /// Products keeps whatever it already held.
        /// </summary>
        private void OnStoreKitInitComplete(Result result)
        {
            if (result.IsSucceeded)
            {
                // Because _products is static, only the first successful init across all instances
                // fills it. Later inits, including ones started from a new adapter, leave the
                // existing list unchanged and add no duplicates.
                if (Products.Count == 0)
                {
                    foreach (var iosproduct in Singleton<PaymentManager>.Instance.Products)
                    {
                        _products.Add(new InAppProductAdapter(iosproduct));
                    }

                }

                Debug.Log("Inited successfully, Avaliable products count: " + Products.Count);
            }
            else
            {
                Debug.Log("Failed in init Stoke Kit :(");
            }
        }

        /// <summary>
        /// Turns each PaymentManager transaction result into an IStoreKitTransaction and forwards
        /// it to whichever event matches its state.
        /// </summary>
        private void OnTransactionComplete(PurchaseResult result)
        {
            Debug.Log("OnTransactionComplete: " + result.ProductIdentifier);
            Debug.Log("OnTransactionComplete: state: " + result.State);
            // One transaction object is built before the switch and handed to whichever event
            // fires, with the quantity fixed at 1.
            var transaction = new InAppTransactionAdapter(result.ProductIdentifier, result.TransactionIdentifier,
                result.Receipt, 1);
            switch (result.State)
            {
                case PurchaseState.Purchased:
                    // The null check covers the case where no handler is attached, since raising
                    // an event with no subscribers would throw.
                    if (PurchaseSuccessfulEvent != null)
                    {
                        PurchaseSuccessfulEvent(transaction);
                    }

                    break;
                // Deferred purchases raise no event, so handlers hear only about Purchased and
                // Failed results. Any state not listed in the switch also passes through silently.
                case PurchaseState.Deferred:
                    break;
                case PurchaseState.Failed:
                    Debug.LogError("Transaction failed, product = " + result.ProductIdentifier);
                    // result.Error is read only in this branch, where a failed transaction is
                    // expected to carry error details.
                    Debug.LogError("Transaction failed with error, code: " + result.Error.Code);
                    Debug.LogError("Transaction failed with error, description: " + result.Error.Message);
                    if (PurchaseFailedEvent != null)
                    {
                        PurchaseFailedEvent(transaction);
                    }

                    break;
            }
        }

        #endregion

        #region InAppPurchaseManagerEvents

        public event Action<List<IIapProduct>> ProductListReceivedEvent;

        public event Action<string> ProductListRequestFailedEvent;

        public event Action<IStoreKitTransaction> ProductPurchaseAwaitingConfirmationEvent;

        public event Action<IStoreKitTransaction> PurchaseSuccessfulEvent;

        public event Action<IStoreKitTransaction> PurchaseFailedEvent;

        public event Action<string> PurchaseCancelledEvent;

        public event Action<string> ReceiptValidationFailedEvent;

        public event Action<string> ReceiptValidationRawResponseReceivedEvent;

        public event Action<string> RestoreTransactionsFailedEvent;

        #endregion

        #region IInAppPurchaseManager

        /// <summary>
        /// Reports the plugin's own flag for whether in-app purchases are enabled on the device.
        /// </summary>
        public bool CanMakePayments()
        {
            return Singleton<PaymentManager>.Instance.IsInAppPurchasesEnabled;
        }

        /// <summary>
        /// These ids are added exactly as given. Unlike AddProducts, no bundle-identifier prefix is
        /// applied, so callers must pass full product ids.
        /// </summary>
        public void RequestProductData(string[] productIDs)
        {
            foreach (var itemID in productIDs)
            {
                Singleton<PaymentManager>.Instance.AddProductId(itemID);
            }

            Singleton<PaymentManager>.Instance.LoadStore();
        }


        /// <summary>
        /// Same as the string overload, but takes the ids from each product's Id.
        /// </summary>
        public void RequestProductData(List<IIapProduct> products)
        {
            foreach (var item in products)
            {
                Singleton<PaymentManager>.Instance.AddProductId(item.Id);
            }

            Singleton<PaymentManager>.Instance.LoadStore();
        }

        /// <summary>
        /// Loads the store with whatever ids are already registered, including the ones the
        /// constructor added.
        /// </summary>
        public void RequestProductData()
        {
            Singleton<PaymentManager>.Instance.LoadStore();
        }

        /// <summary>
        /// Only the product id goes to BuyProduct. The outcome comes back later through
        /// OnTransactionComplete, not as a return value.
        /// </summary>
        public void Purchase(IIapProduct product, int quantity = 1)
        {
            Singleton<PaymentManager>.Instance.BuyProduct(product.Id);
        }

        /// <summary>
        /// Restored purchases are reported through PaymentManager's callbacks, not returned by this
        /// call.
        /// </summary>
        public void RestoreCompletedTransactions()
        {
            Singleton<PaymentManager>.Instance.RestorePurchases();
        }

        public List<IStoreKitTransaction> GetAllSavedTransactions()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the live static list itself, so it stays empty until the first successful init,
        /// and every caller shares the same object.
        /// </summary>
        public List<IIapProduct> Products
        {
            get { return _products; }
        }

        /// <summary>
        /// Reads the plugin's loaded flag directly, separately from whether _products has been
        /// filled.
        /// </summary>
        public bool ProductsLoaded
        {
            get { return Singleton<PaymentManager>.Instance.IsStoreLoaded; }
        }

        /// <summary>
        /// Static, so the list is shared by all adapter instances and outlives Dispose.
        /// </summary>
        private static List<IIapProduct> _products = new List<IIapProduct>();

        public void ValidateReceipt(string receipt, bool isTest = true)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// The static events hold references to this instance's handlers. Without this, the adapter
        /// would stay reachable and keep reacting to store callbacks. Dispose does not clear
        /// _products.
        /// </summary>
        public void Dispose()
        {
            PaymentManager.OnStoreKitInitComplete -= OnStoreKitInitComplete;
            PaymentManager.OnTransactionComplete -= OnTransactionComplete;
        }
    }

    /// <summary>
    /// An immutable snapshot of one transaction: the setters are private, so the values stay as the
    /// constructor set them.
    /// </summary>
    public class InAppTransactionAdapter : IStoreKitTransaction
    {
        public string ProductID { get; private set; }
        public string TransactionId { get; private set; }
        public string Receipt { get; private set; }
        public int Quantity { get; private set; }

        public InAppTransactionAdapter(string productID, string transactionId, string receipt, int quantity)
        {
            ProductID = productID;
            TransactionId = transactionId;
            Receipt = receipt;
            Quantity = quantity;
        }
    }
}
