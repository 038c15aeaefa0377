/*
 * An in-app purchase adapter that combines purchasing and purchase events with a reactive status.
 */
using QuaneRel.Client.Purchases;

namespace UnityClient.Store.IAP
{
    public interface IInAppAdapter : IInAppPurchase, IInAppPurchaseEvent
    {
        UniRx.IReactiveProperty<IapAdapter.IapStatus> Status { get; }
    }
}
