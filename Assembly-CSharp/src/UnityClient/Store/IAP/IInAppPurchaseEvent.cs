/*
 * Events for a successful purchase, carrying the product and transaction, and for a failed one.
 */
using System;

namespace UnityClient.Store.IAP
{
    public interface IInAppPurchaseEvent
    {
        event Action<IIapProduct, IStoreKitTransaction> OnSuccessfullPurchase;
        event Action<IIapProduct> OnPurchaseFailed;
    }
}
