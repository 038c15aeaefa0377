/*
 * Keeps the user's coin and gold balances in step with match results and with direct adjustments.
 * The constructor subscribes to the master service's match-results event, and each result becomes
 * a coin delta and a net gold delta. ChangeCurrencies applies each non-zero delta to the user's
 * entity and then raises the matching event, which carries the delta rather than the new balance.
 */
using System;
using System.Runtime;

using QuaneRel.Events.Master;

namespace QuaneRel.Client.Currencies
{
    public class CurrenciesService
    {
        private readonly QuaneRelClient _client;

        public event EventHandler<ValueChangedEventArgs<Int32>> CoinsChanged;
        public event EventHandler<ValueChangedEventArgs<Int32>> GoldChanged;

        public CurrenciesService(QuaneRelClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            this._client = client;

            this._client.MasterService.OnMatchResultsReceived += OnMatchResultsReceived;
        }

        private void OnMatchResultsReceived(MatchResults r)
        {
            Console.WriteLine($"$$$ OnMatchResultsReceived: CoinsGained {r.CoinsGained}, GoldGained {r.GoldGained}, GoldUsed {r.GoldUsed}");
            // Net gold is gained minus used, so 30 gained and 50 used passes -20.
            ChangeCurrencies(r.CoinsGained, r.GoldGained - r.GoldUsed);
        }

        public void ChangeCurrencies(Int32 coinsDiff, Int32 goldDiff = 0)
        {
            // A zero delta is skipped, so no event fires for a currency that did not change.
            if (coinsDiff != 0)
            {
                Console.WriteLine($"$$$ Coins change: {coinsDiff}, before coins {_client.User.DbEntity.Coins}");
                _client.User.DbEntity.ChangeCoins(coinsDiff, true);
                this.CoinsChanged?.Invoke(this, new ValueChangedEventArgs<Int32>(coinsDiff));
            }

            if (goldDiff != 0)
            {
                Console.WriteLine($"$$$ Gold change: {goldDiff}, before gold {_client.User.DbEntity.Gold}");
                _client.User.DbEntity.ChangeGold(goldDiff);
                this.GoldChanged?.Invoke(this, new ValueChangedEventArgs<Int32>(goldDiff));
            }
        }
    }
}
