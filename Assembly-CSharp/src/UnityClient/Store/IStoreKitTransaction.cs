/*
 * One purchase transaction: product id, transaction id, receipt and quantity.
 */
namespace UnityClient.Store
{
    public interface IStoreKitTransaction
    {
        string ProductID { get; }
        string TransactionId { get; }
        string Receipt { get;}
        int Quantity { get;  }
    }
}
