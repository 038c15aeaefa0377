/*
 * Buys a platform in-app product sized to cover a currency shortfall and, once the store reports a
 * finished purchase, runs the command set by Configure. Configure must come before Purchase so a
 * product is chosen, and Reset drops the command so later store completions run nothing. Store
 * handlers are attached in the constructor and detached only in Dispose.
 */
using System;
using QuaneRel.InGame;
using QuaneRel.UserInfo;
using SimpleLogger;
using UnityClient.Common;

namespace UnityClient.Store.Purchasers
{
    public class FrictionlessPurchaser : IDisposable
    {
        private readonly INetworkManager _networkManager;
        private readonly IGameCurrency _gameCurrency;
        private readonly IStore _store;

        private IIapProduct _product;
        private Currency _currency;

        private ICommand _command;

        public FrictionlessPurchaser(INetworkManager networkManager, IGameCurrency gameCurrency, IStore store)
        {
            _networkManager = networkManager;
            _gameCurrency = gameCurrency;
            _store = store;

            _store.OnPurchaseFinished += store_OnPurchaseFinished;
            _store.OnPurchaseFailed += store_OnPurchaseFailed;
        }

        private void store_OnPurchaseFinished(IIapProduct product)
        {
            // Runs on any finished purchase, not only the product chosen here, as long as a
            // command is set.
            if (_command != null)
                _command.Do();
        }

        private void store_OnPurchaseFailed(IStoreKitTransaction tr)
        {
            Logger.Log("IAP purchase failed on apple store");
        }

        public IIapProduct CurrentProduct
        {
            get { return _product; }
        }

        public Currency Currency
        {
            get { return _currency; }
        }

        /// <summary>
        /// Replaces any earlier command and product; the product may be null when nothing covers
        /// the amount.
        /// </summary>
        public void Configure(ICommand command, Currency currency, int amount)
        {
            _command = command;
            _currency = currency;
            _product = GetIapProduct(currency, amount);
        }

        public void Purchase()
        {
            if (_product != null)
                _store.Purchase(_product, 1);
            else
                Logger.Log(Logger.Level.Error, "product = null");
        }

        public IIapProduct GetIapProduct(Currency currency, float requiredAmount)
        {
            Logger.Log("requiredAmount = " + requiredAmount);
            // Any currency other than Coin and Gold keeps UNKNOWN and a balance of 0.
            var productType = ProductType.UNKNOWN;
            var currentBalance = 0;
            if (currency == Currency.Coin)
            {
                productType = ProductType.COIN;
                currentBalance = _gameCurrency.Soft.Value;
            }
            else if (currency == Currency.Gold)
            {
                productType = ProductType.CRYSTAL;
                currentBalance = _gameCurrency.Hard.Value;
            }

            Logger.Log("_store.Products != null = " + (_store.Products != null));
            IIapProduct result = null;
            foreach (var p in _store.Products)
            {
                if (p.ProductType != productType)
                    continue;
                var currencyAmount = 0;
                // The currency amount a product grants comes from this lookup by product id;
                // products without a positive amount are skipped.
                FuseboxxManager.Instance.GetCurrencyAmountForIaps().TryGetValue(p.Id, out currencyAmount);
                if (currencyAmount <= 0)
                    continue;
                // Only the shortfall must be covered, e.g. required 250 with balance 100 accepts
                // products granting 150 or more; if the balance already covers it, every listed
                // product qualifies.
                if (currencyAmount >= (requiredAmount - currentBalance))
                {
                    if (result == null)
                        result = p;
                    if (result != null)
                    {
                        // Among qualifying products the lowest store price wins; null is returned
                        // when none qualifies.
                        if (p.Price < result.Price)
                            result = p;
                    }
                }
            }

            return result;
        }

        public void Reset()
        {
			_command = null;
        }

        public void Dispose()
        {
            _store.OnPurchaseFinished -= store_OnPurchaseFinished;
            _store.OnPurchaseFailed -= store_OnPurchaseFailed;
        }
    }
}
