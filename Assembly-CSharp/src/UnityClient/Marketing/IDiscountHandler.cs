/*
 * Holds the current discount offer, lets it be accepted or cancelled, and signals when it is
 * shown.
 */
using QuaneRel.Events.Master;
using System;

namespace UnityClient.Marketing
{
    public interface IDiscountHandler : IDisposable
    {
        event Action OnDiscountShowed;
        DiscountEvent CurrentDiscount { get; }

        void AcceptDiscount();
        void CancelDiscount();
    }
}
