/*
 * An IInAppPurchaser that answers every request at once, raising the matching event synchronously
 * inside the call. Product requests report the empty list and set ProductsLoaded, while purchase,
 * restore and receipt validation go to their failure events. The other events are declared for the
 * interface but never raised by this class.
 */
using System;
using System.Collections.Generic;
using KnigtSaga.IAP.Adapters.Android.Native;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;

namespace QuaneRel.Management.FakeStore
{
    /// <summary>
    /// Purchaser for a build without a platform store: it offers no products and nothing can be
    /// paid, so every purchase fails. Receipts are checked by the master server only.
    /// </summary>
    public class EmptyInAppPurchaser : IInAppPurchaser
    {
        /// <summary>
        /// Reason string handed to the restore and receipt validation failure events.
        /// </summary>
        private const string NoStore = "No platform store";

        /// <summary>
        /// Never filled, so Products and ProductListReceivedEvent always give this same empty list.
        /// </summary>
        private readonly List<IIapProduct> _products = new List<IIapProduct>();

        public event Action<List<IIapProduct>> ProductListReceivedEvent;
        public event Action<string> ProductListRequestFailedEvent;
        public event Action<IStoreKitTransaction> ProductPurchaseAwaitingConfirmationEvent;
        public event Action<IStoreKitTransaction> PurchaseSuccessfulEvent;
        public event Action<IStoreKitTransaction> PurchaseFailedEvent;
        public event Action<string> PurchaseCancelledEvent;
        public event Action<string> ReceiptValidationFailedEvent;
        public event Action<string> ReceiptValidationRawResponseReceivedEvent;
        public event Action<string> RestoreTransactionsFailedEvent;

        public bool CanMakePayments()
        {
            return false;
        }

        public List<IIapProduct> Products
        {
            get { return _products; }
        }

        /// <summary>
        /// True once a product list was asked for: the (empty) list is known at once.
        /// </summary>
        public bool ProductsLoaded { get; private set; }

        /// <summary>
        /// Both overloads ignore their argument and fall through to the parameterless request.
        /// </summary>
        public void RequestProductData(string[] productIDs)
        {
            RequestProductData();
        }

        public void RequestProductData(List<IIapProduct> products)
        {
            RequestProductData();
        }

        public void RequestProductData()
        {
            // Set before the event is raised, so a handler that reads ProductsLoaded already sees
            // true.
            ProductsLoaded = true;
            if (ProductListReceivedEvent != null)
            {
                ProductListReceivedEvent(_products);
            }
        }

        public void Purchase(IIapProduct product, int quantity = 1)
        {
            if (PurchaseFailedEvent != null)
            {
                // A null product yields an empty product id instead of throwing; the transaction
                // carries the requested quantity and null for the two other constructor arguments.
                PurchaseFailedEvent(new InAppTransactionAdapter(product == null ? string.Empty : product.Id, null, null, quantity));
            }
        }

        public void RestoreCompletedTransactions()
        {
            if (RestoreTransactionsFailedEvent != null)
            {
                RestoreTransactionsFailedEvent(NoStore);
            }
        }

        /// <summary>
        /// Returns a new empty list on each call, so a caller may modify it without affecting later
        /// calls.
        /// </summary>
        public List<IStoreKitTransaction> GetAllSavedTransactions()
        {
            return new List<IStoreKitTransaction>();
        }

        public void ValidateReceipt(string receipt, bool isTest = true)
        {
            if (ReceiptValidationFailedEvent != null)
            {
                ReceiptValidationFailedEvent(NoStore);
            }
        }
    }
}
