/*
 * A record of one purchase: the product id, whether it came from the store or the frictionless
 * flow, and the adapter status.
 */
using QuaneRel.Db.Model;

namespace UnityClient.Store.IAP
{
    public struct InAppPurchaseStatistic
    {
        public enum PurchaseLocation
        {
            STORE,
            FRICTIONLESS
        }

        public string ProductId;
        public PurchaseLocation Location;
        public IapAdapter.IapStatus Status;
    }
}
