/*
 * Holds the amulets known to the client, tracks one selected amulet and buys it through an
 * injected VirtualPurchaser. The user's active amulet and its timing are read from the server
 * client's user entity. Callers add amulets, select one with SetCurrentAmulet, check CanPurchase
 * and then call Purchase. Every price, activity and duration property reads _currentAmulet, so a
 * selection must come first or they throw. Ninject calls SetPurchaser after construction, and
 * Dispose removes its two subscriptions. OnAmuletSelected fires on each selection and again after
 * each completed purchase.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Client;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Adapters;
using Ninject;
using SimpleLogger;
using UnityClient.Purchases;
using UnityClient.Purchases.Entities;

namespace UnityClient.Store
{
    public class AmuletStore : IAmuletStore, IDisposable
    {
        private readonly List<Amulet> _amulets = new List<Amulet>();
        private readonly QuaneRelClient _client;

        private Amulet _currentAmulet;

        public AmuletStore(INetworkManager networkManager)
        {
            _client = networkManager.Client;
        }

        public void AddAmulet(Amulet amulet)
        {
            Logger.Log("Add amulet " + amulet.Title);
            _amulets.Add(amulet);
        }

        /// <summary>
        /// Returns null when no added amulet has that entity Id.
        /// </summary>
        public Amulet GetAmuletById(int id)
        {
            return _amulets.Find(a => a.Entity.Id == id);
        }

        public void SetCurrentAmulet(Amulet amulet)
        {
            _currentAmulet = amulet;
            if (OnAmuletSelected != null)
                OnAmuletSelected(_currentAmulet);

            Logger.Log("Set current amulet " + _currentAmulet.Title);
        }

        public void Purchase()
        {
            Logger.Log("Try to purchase amulet " + _currentAmulet.Title);

            // The purchase result arrives later through the purchaser's OnPurchaseCompleted or
            // OnPurchaseFailed events, not through this call.
            _purchaser.Purchase<QuaneRel.Db.Model.Entities.Static.Amulet>(new AmuletAdapter(_currentAmulet.Entity));

            Logger.Log("Amulet" + _currentAmulet.Title + " purchased");
        }

        public bool CanPurchase
        {
            get
            {
                // A null CoinsPrice makes the amulet unbuyable. Otherwise coins are checked
                // against CoinsPrice and crystals against GoldPrice: with a coin price of 100, 150
                // coins, a gold price of 5 and 3 crystals, the result is false.
                var coinsPrice = _currentAmulet.Entity.CoinsPrice;
                return coinsPrice != null && _purchaser.CoinCount >= coinsPrice &&
                       _purchaser.CrystalCount >= _currentAmulet.Entity.GoldPrice;
            }
        }

        public bool CurrentAmuletIsActive
        {
            get
            {
                // True only when the user has an active amulet and its id equals the selected
                // amulet's entity Id.
                return UserHasActiveAmulet &&
                       _currentAmulet.Entity.Id == _client.User.DbEntity.ActiveAmuletId;
            }
        }

        private TimeSpan EntireDurationTime
        {
            get { return TimeSpan.FromMilliseconds(_currentAmulet.DurationInMilliseconds); }
        }

        public TimeSpan RemainDuration
        {
            get
            {
                if (!CurrentAmuletIsActive)
                    return TimeSpan.Zero;

                // Elapsed time since the amulet was set, measured on the server clock so that the
                // local clock does not matter.
                var deltaTimeSpan = _client.ServerUtcNow.Subtract(_client.User.DbEntity.AmuletSetAtTime);

                Logger.Log("entireDurationTime = " + EntireDurationTime);
                Logger.Log("_client.User.DbEntity.AmuletSetAtTime = " + _client.User.DbEntity.AmuletSetAtTime);
                Logger.Log("deltaTimeSpan = " + deltaTimeSpan);

                // The result goes negative once the elapsed time passes the duration: a 60-minute
                // amulet set 70 minutes ago gives minus 10 minutes.
                return EntireDurationTime - deltaTimeSpan;
            }
        }

        public bool UserHasActiveAmulet
        {
            get { return _client.User.DbEntity.ActiveAmuletId != null; }
        }

        public float RemainDurationTimeInPercent
        {
            get
            {
                var remainDuration = RemainDuration;
                // The fraction of the duration that is left: 15 of 60 minutes gives 0.25. The
                // value is 0 when the selected amulet is not active and negative once it has
                // expired.
                return (float) remainDuration.TotalMilliseconds/(float) EntireDurationTime.TotalMilliseconds;
            }
        }

        public event Action<Amulet> OnAmuletSelected;

        private VirtualPurchaser _purchaser;

        /// <summary>
        /// Ninject calls this method after construction, and the store holds no purchaser until it
        /// does.
        /// </summary>
        [Inject]
        public void SetPurchaser(VirtualPurchaser purchaser)
        {
            _purchaser = purchaser;
            _purchaser.OnPurchaseCompleted += purchaser_OnPurchaseCompleted;
            _purchaser.OnPurchaseFailed += purchaser_OnPurchaseFailed;
        }

        /// <summary>
        /// Raising OnAmuletSelected again lets listeners refresh the selected amulet's state after
        /// a purchase.
        /// </summary>
        private void purchaser_OnPurchaseCompleted(ITransaction transaction)
        {
            Logger.Log("Transaction failed");
            if (OnAmuletSelected != null)
                OnAmuletSelected(_currentAmulet);
        }

        private void purchaser_OnPurchaseFailed(ITransaction transaction)
        {
            Logger.Log("Purchase amulet failed ");
        }

        public void Dispose()
        {
            _purchaser.OnPurchaseCompleted -= purchaser_OnPurchaseCompleted;
            _purchaser.OnPurchaseFailed -= purchaser_OnPurchaseFailed;
        }
    }
}
