/*
 * Keeps reactive copies of the signed-in user's coin and gold balances and announces which
 * currency changed. Every path ends in Refresh, which reads Coins and Gold from the client's user
 * entity, writes only values that differ and sends one notification per changed balance. Configure
 * attaches Refresh to the current client's events, first detaching from any earlier client;
 * Dispose detaches and ends the stream. Before a user entity exists, balances stay unchanged, zero
 * at first.
 */
using System;
using QuaneRel.Client;
using QuaneRel.InGame;
using UniRx;
using UnityClient;

namespace QuaneRel.UserInfo
{
    /// <summary>
    /// Follows the coins and gold of the signed-in user: the values are read from the user entity
    /// whenever the client reports a currency change or new user data.
    /// </summary>
    public class GameCurrency : IGameCurrency, IDisposable
    {
        private readonly INetworkManager _networkManager;
        private readonly ReactiveProperty<int> _soft = new ReactiveProperty<int>();
        private readonly ReactiveProperty<int> _hard = new ReactiveProperty<int>();
        /// <summary>
        /// Observers get Coin or Gold once for each refresh in which that balance differed.
        /// </summary>
        private readonly Subject<Currency> _changed = new Subject<Currency>();
        /// <summary>
        /// The client whose events are attached; null means none, which Unsubscribe checks.
        /// </summary>
        private QuaneRelClient _client;

        public GameCurrency(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            // With no user yet this does nothing; Configure reads the balances later.
            Refresh();
        }

        /// <summary>
        /// Read from the user entity on each access, so a balance changed without an event is
        /// seen too.
        /// </summary>
        public IReadOnlyReactiveProperty<int> Soft
        {
            get
            {
                Refresh();
                return _soft;
            }
        }

        public IReadOnlyReactiveProperty<int> Hard
        {
            get
            {
                Refresh();
                return _hard;
            }
        }

        public bool HasEnough(Currency currency, int amount)
        {
            Refresh();
            // Coin checks the soft balance and any other currency the hard one; 50 coins against
            // an amount of 50 counts as enough.
            return (currency == Currency.Coin ? _soft.Value : _hard.Value) >= amount;
        }

        public void Configure()
        {
            // A new client (after a reconnect) is followed instead of the old one.
            if (_client == _networkManager.Client)
            {
                Refresh();
                return;
            }
            // Old handlers come off first, and the early return above keeps one client from
            // getting them twice.
            Unsubscribe();
            _client = _networkManager.Client;
            _client.MasterService.CurrenciesService.CoinsChanged += OnCurrencyChanged;
            _client.MasterService.CurrenciesService.GoldChanged += OnCurrencyChanged;
            _client.OnUserDataUpdated += Refresh;
            Refresh();
        }

        public IDisposable Subscribe(IObserver<Currency> observer)
        {
            return _changed.Subscribe(observer);
        }

        public void Dispose()
        {
            Unsubscribe();
            _changed.Dispose();
        }

        /// <summary>
        /// The event's values go unused; the entity is reread so both balances update together.
        /// </summary>
        private void OnCurrencyChanged(object sender, ValueChangedEventArgs<int> e)
        {
            Refresh();
        }

        private void Refresh()
        {
            var client = _networkManager == null ? null : _networkManager.Client;
            if (client == null || client.User == null || client.User.DbEntity == null)
            {
                return;
            }
            var user = client.User.DbEntity;
            if (_soft.Value != user.Coins)
            {
                // Set before the notification, so an observer reading Soft sees the new balance.
                _soft.Value = user.Coins;
                _changed.OnNext(Currency.Coin);
            }
            if (_hard.Value != user.Gold)
            {
                _hard.Value = user.Gold;
                _changed.OnNext(Currency.Gold);
            }
        }

        private void Unsubscribe()
        {
            if (_client == null)
            {
                return;
            }
            _client.MasterService.CurrenciesService.CoinsChanged -= OnCurrencyChanged;
            _client.MasterService.CurrenciesService.GoldChanged -= OnCurrencyChanged;
            _client.OnUserDataUpdated -= Refresh;
            // Clearing lets a later Configure attach again, even to the same client.
            _client = null;
        }
    }
}
