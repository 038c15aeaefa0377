/*
 * An amulet shop. It holds amulets by id, lets one be set as current and bought, and reports
 * whether purchase is possible. It also reports whether the current amulet or any of the user's
 * amulets is active, and how much duration remains as a time span and as a percent.
 */
using System;

namespace UnityClient.Store
{
    public interface IAmuletStore : IDisposable
    {
        event Action<Purchases.Entities.Amulet> OnAmuletSelected;
        void AddAmulet(Purchases.Entities.Amulet amulet);
        Purchases.Entities.Amulet GetAmuletById(int id);
        void SetCurrentAmulet(Purchases.Entities.Amulet amulet);
        bool CanPurchase { get; }
        void Purchase();
        bool CurrentAmuletIsActive { get; }
        bool UserHasActiveAmulet { get; }
        TimeSpan RemainDuration { get; }
        float RemainDurationTimeInPercent { get; }
    }
}
