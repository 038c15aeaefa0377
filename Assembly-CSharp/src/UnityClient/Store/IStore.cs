/*
 * A storefront for in-app products. It loads products by id and buys them, with a quantity that
 * defaults to 1. It holds currency and VIP point amounts per string key for each product, along
 * with extra currency. It picks the cheapest and most expensive coin and crystal packs, and has
 * events for a purchase starting, finishing and failing.
 */
using QuaneRel.Client.Purchases.Products;
using System;
using System.Collections.Generic;
namespace UnityClient.Store
{
    public interface IStore
    {
         event Action<IIapProduct> OnPurchaseFinished;

         event Action<IStoreKitTransaction> OnPurchaseFailed;

         event Action OnPurchaseStarted;

         void LoadProducts(string[] productIDs);

         List<IIapProduct> Products { get; }

         void Purchase(IIapProduct product, int quantity = 1);

         void SetCurrencyAmountForIaps(Dictionary<string, int> currencies);

         void SetVipPointsForIaps(Dictionary<string, int> points);

         int GetCurrencyAmount(IIapProduct product);

         float GetExtraCurrency(IIapProduct product);

         int GetVipPoints(IIapProduct product);

         IIapProduct CheapestCoinPack { get; }

         IIapProduct ExpensiveCoinPack { get; }

         IIapProduct CheapestCrystalPack { get; }

         IIapProduct ExpensiveCrystalPack { get; }
    }
}
