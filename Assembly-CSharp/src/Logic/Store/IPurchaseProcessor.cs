using System;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;

namespace Logic.Store
{
    /// <summary>
    /// Runs one purchase flow (coins, a store package or a chest opening) and tells its
    /// subscribers how each step ended.
    /// </summary>
    public interface IPurchaseProcessor : IObservable<PurchaseProcess>, IDisposable
    {
        /// <summary>
        /// Makes sure the player can pay price coins, buying coins when short.
        /// </summary>
        void Buy(int price);

        void Buy(StorePackageCombined package);

        /// <summary>
        /// Makes sure the player can pay the gems to open the chest, buying gems when short.
        /// </summary>
        void OpenChest(UserChest chest);
    }
}
