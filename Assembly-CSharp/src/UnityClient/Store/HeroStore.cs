/*
 * Prices, affordability checks and Do all read the hero last passed to SetCurrentHero, so it must
 * be called first. Do sends the purchase of that hero's class to the master server and waits. The
 * hero is unlocked and OnHeroPurchased raised only from the completion callback, and only when the
 * result is true.
 */
using System;
using QuaneRel.Client.Purchases.Adapters;
using UnityClient.Heroes;

namespace UnityClient.Store
{
    /// <summary>
    /// Buys the current hero's class on the master server; the hero is unlocked only once the
    /// server has accepted the purchase.
    /// </summary>
    public class HeroStore : IHeroStore
    {
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Null until SetCurrentHero is called.
        /// </summary>
        private IdleHero _hero;

        public HeroStore(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public event Action<IdleHero> OnHeroPurchased;

        public int UnlockForCoinPrice
        {
            get { return _hero.Character.PublicInfo.Class.CoinsPrice; }
        }

        public int UnlockForGoldPrice
        {
            get { return _hero.Character.PublicInfo.Class.GoldPrice; }
        }

        public void SetCurrentHero(IdleHero hero)
        {
            _hero = hero;
        }

        public bool CanUnlockForCoins()
        {
            // Equal amounts count as affordable: 100 coins against a price of 100 gives true.
            return _networkManager.Client.User.DbEntity.Coins >= UnlockForCoinPrice;
        }

        public bool CanUnlockForGold()
        {
            return _networkManager.Client.User.DbEntity.Gold >= UnlockForGoldPrice;
        }

        public void Do()
        {
            // The hero is captured here, so the completion callback unlocks the hero chosen at
            // call time even if SetCurrentHero replaces _hero before the server answers.
            var hero = _hero;
            _networkManager.Client.MasterService.Purchase(new CharacterAdapter(hero.Character.PublicInfo.Class)).OnCompleted += transaction =>
            {
                // Anything other than true counts as a failure; the hero stays locked and no event
                // is raised.
                if (transaction.Result != true)
                {
                    SimpleLogger.Logger.Log("Hero purchase failed: " + hero.Name);
                    return;
                }
                hero.Unlock();
                if (OnHeroPurchased != null)
                {
                    OnHeroPurchased(hero);
                }
            };
        }

        public void Dispose()
        {
            // Drops every subscriber, so a later completion unlocks the hero but notifies no one.
            OnHeroPurchased = null;
        }
    }
}
