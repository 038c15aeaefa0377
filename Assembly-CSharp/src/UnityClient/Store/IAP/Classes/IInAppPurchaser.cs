/*
 * The platform in-app purchase layer. It checks whether payments are possible, loads product data
 * and buys products. It restores and lists saved transactions and validates receipts. Each outcome
 * is reported through events that carry product lists, transactions or message strings.
 */
using QuaneRel.Db.Model;
using System.Collections.Generic;

namespace UnityClient.Store.IAP.Classes
{
    public interface IInAppPurchaser
    {
        event System.Action<List<IIapProduct>> ProductListReceivedEvent;
        event System.Action<string> ProductListRequestFailedEvent;
        event System.Action<IStoreKitTransaction> ProductPurchaseAwaitingConfirmationEvent;
        event System.Action<IStoreKitTransaction> PurchaseSuccessfulEvent;
        event System.Action<IStoreKitTransaction> PurchaseFailedEvent;
        event System.Action<string> PurchaseCancelledEvent;
        event System.Action<string> ReceiptValidationFailedEvent;
        event System.Action<string> ReceiptValidationRawResponseReceivedEvent;
        event System.Action<string> RestoreTransactionsFailedEvent;

        bool CanMakePayments();

        List<IIapProduct> Products { get; }
        /// <summary>
        /// Loads products by id; the other two overloads take no argument or a list of existing
        /// products.
        /// </summary>
        void RequestProductData(string[] productIDs);
        void RequestProductData();
        void RequestProductData(List<IIapProduct> products);
        void Purchase(IIapProduct product, int quantity = 1);
        void RestoreCompletedTransactions();
        List<IStoreKitTransaction> GetAllSavedTransactions();
        /// <summary>
        /// Receipts are validated in test mode unless false is passed for isTest.
        /// </summary>
        void ValidateReceipt(string receipt, bool isTest = true);

        bool ProductsLoaded { get; }
    }
}
