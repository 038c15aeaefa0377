/*
 * Buys products by id and count, optionally noting where the purchase came from, and lists all
 * products or only the gem products.
 */
using System.Collections.Generic;

namespace UnityClient.Store.IAP
{
    public interface IInAppPurchase
    {
        void Purchase(string id, int count);
        void Purchase(string id, int count, InAppPurchaseStatistic.PurchaseLocation location);
        List<IIapProduct> GetAllIapProducts();
        List<IIapProduct> GetGemsProduct();
    }
}
