/*
 * Holds the product id, transaction id, receipt and quantity of one store transaction. The values
 * are set once at construction and can only be read afterwards.
 */
namespace KnigtSaga.IAP.Adapters.Android.Native
{
    using UnityClient.Store;
    using QuaneRel.Client.Purchases.Products;

    public class InAppTransactionAdapter : IStoreKitTransaction
    {
        public InAppTransactionAdapter(string productID, string transactionId, string receipt, int quantity)
        {
            ProductID = productID;
            TransactionId = transactionId;
            Receipt = receipt;
            Quantity = quantity;
        }

        /// <summary>
        /// Quantity comes from the product's Amount, which is zero for Android products built
        /// without static data and for every iOS product.
        /// </summary>
        public static InAppTransactionAdapter Create(IIapProduct product, string transactionId, string receipt)
        {
            return new InAppTransactionAdapter(product.Id, transactionId, receipt, product.Amount);
        }

        public string ProductID { get; private set; }

        public string TransactionId { get; private set; }

        public string Receipt { get; private set; }

        public int Quantity { get; private set; }
    }
}
