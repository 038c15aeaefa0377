/*
 * A hero unlock shop that runs as a command. Given a current hero, it offers coin and gold unlock
 * prices with checks for each, and reports heroes that are bought.
 */
using UnityClient.Common;
using UnityClient.Heroes;
using System;

namespace UnityClient.Store
{
    public interface IHeroStore : ICommand, IDisposable
    {
        event Action<IdleHero> OnHeroPurchased;
        void SetCurrentHero(IdleHero hero);
        int UnlockForCoinPrice { get; }
        int UnlockForGoldPrice { get; }
        bool CanUnlockForCoins();
        bool CanUnlockForGold();
    }
}
