using System;
using System.Collections.Generic;
using System.Linq;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;

namespace QuaneRel.Management.FakeStore
{
    /// <summary>
    /// The store front over the bound in-app purchaser: its products, their currency and VIP
    /// amounts, and its purchase events. A finished purchase here is only the platform's answer;
    /// the goods come from the master server once it has checked the receipt.
    /// </summary>
    public class FakeStore : IStore, IDisposable
    {
        private readonly IInAppPurchaser _purchaser;
        private Dictionary<string, int> _currencies;
        private Dictionary<string, int> _vipPoints;

        public event Action<IIapProduct> OnPurchaseFinished;
        public event Action<IStoreKitTransaction> OnPurchaseFailed;
        public event Action OnPurchaseStarted;

        public FakeStore(IInAppPurchaser purchaser)
        {
            _purchaser = purchaser;
            _purchaser.PurchaseSuccessfulEvent += purchaser_PurchaseSuccessfulEvent;
            _purchaser.PurchaseFailedEvent += purchaser_PurchaseFailedEvent;
        }

        public List<IIapProduct> Products
        {
            get { return _purchaser.Products; }
        }

        public void LoadProducts(string[] productIDs)
        {
            _purchaser.RequestProductData(productIDs);
        }

        public void Purchase(IIapProduct product, int quantity = 1)
        {
            if (OnPurchaseStarted != null)
            {
                OnPurchaseStarted();
            }
            _purchaser.Purchase(product, quantity);
        }

        public void SetCurrencyAmountForIaps(Dictionary<string, int> currencies)
        {
            _currencies = currencies;
        }

        public void SetVipPointsForIaps(Dictionary<string, int> points)
        {
            _vipPoints = points;
        }

        /// <summary>
        /// Until amounts are set, those of the remote configuration are used.
        /// </summary>
        public int GetCurrencyAmount(IIapProduct product)
        {
            return Find(_currencies ?? FuseboxxManager.Instance.GetCurrencyAmountForIaps(), product);
        }

        public int GetVipPoints(IIapProduct product)
        {
            return Find(_vipPoints ?? FuseboxxManager.Instance.GetVipPointsForIaps(), product);
        }

        /// <summary>
        /// The bonus of a pack, in percent, against the currency per price of the cheapest pack of
        /// its kind: 0 for that pack, 20 for a pack that gives a fifth more for the money.
        /// </summary>
        public float GetExtraCurrency(IIapProduct product)
        {
            var cheapest = Cheapest(product.ProductType);
            if (cheapest == null || cheapest.Price <= 0 || product.Price <= 0)
            {
                return 0f;
            }
            var baseRate = GetCurrencyAmount(cheapest) / cheapest.Price;
            if (baseRate <= 0)
            {
                return 0f;
            }
            var rate = GetCurrencyAmount(product) / product.Price;
            return (float)Math.Round((rate / baseRate - 1f) * 100f);
        }

        public IIapProduct CheapestCoinPack
        {
            get { return Cheapest(ProductType.COIN); }
        }

        public IIapProduct ExpensiveCoinPack
        {
            get { return Expensive(ProductType.COIN); }
        }

        public IIapProduct CheapestCrystalPack
        {
            get { return Cheapest(ProductType.CRYSTAL); }
        }

        public IIapProduct ExpensiveCrystalPack
        {
            get { return Expensive(ProductType.CRYSTAL); }
        }

        public void Dispose()
        {
            _purchaser.PurchaseSuccessfulEvent -= purchaser_PurchaseSuccessfulEvent;
            _purchaser.PurchaseFailedEvent -= purchaser_PurchaseFailedEvent;
        }

        private IIapProduct Cheapest(ProductType type)
        {
            return Products.Where(p => p.ProductType == type).OrderBy(p => p.Price).FirstOrDefault();
        }

        private IIapProduct Expensive(ProductType type)
        {
            return Products.Where(p => p.ProductType == type).OrderByDescending(p => p.Price).FirstOrDefault();
        }

        private static int Find(Dictionary<string, int> amounts, IIapProduct product)
        {
            int amount;
            return product != null && amounts != null && amounts.TryGetValue(product.Id, out amount) ? amount : 0;
        }

        private void purchaser_PurchaseSuccessfulEvent(IStoreKitTransaction transaction)
        {
            if (OnPurchaseFinished != null)
            {
                OnPurchaseFinished(Products.FirstOrDefault(p => p.Id == transaction.ProductID));
            }
        }

        private void purchaser_PurchaseFailedEvent(IStoreKitTransaction transaction)
        {
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed(transaction);
            }
        }
    }
}
