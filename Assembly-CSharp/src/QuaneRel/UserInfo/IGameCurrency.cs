using System;
using QuaneRel.InGame;
using UniRx;

namespace QuaneRel.UserInfo
{
    /// <summary>
    /// The player's balances; as an observable it tells which currency changed.
    /// </summary>
    public interface IGameCurrency : IObservable<Currency>
    {
        /// <summary>
        /// Coins.
        /// </summary>
        IReadOnlyReactiveProperty<int> Soft { get; }

        /// <summary>
        /// Gold (gems).
        /// </summary>
        IReadOnlyReactiveProperty<int> Hard { get; }

        bool HasEnough(Currency currency, int amount);

        /// <summary>
        /// Starts following the balance changes of the signed-in user.
        /// </summary>
        void Configure();
    }
}
