// Stand-in for Stan's Assets (iOS and Android Native): its in-app stores answer unpaid (no store,
// every purchase fails), Game Center answers not signed in, notifications are kept as scheduled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public static class Singleton<T> where T : new()
    {
        private static readonly T _instance = new T();

        public static T Instance
        {
            get { return _instance; }
        }
    }
}

namespace SA.Common.Models
{
    public class Error
    {
        public Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }
    }

    public class Result
    {
        public Result()
        {
        }

        public Result(Error error)
        {
            Error = error;
        }

        public Error Error { get; private set; }

        public bool IsSucceeded
        {
            get { return Error == null; }
        }

        public bool IsFailed
        {
            get { return Error != null; }
        }
    }
}

namespace SA.Common.Util
{
    /// <summary>
    /// Ids for local notifications, counting on from the last one given, across runs.
    /// </summary>
    public static class IdFactory
    {
        private const string Key = "SA.Common.Util.IdFactory";

        public static int NextId
        {
            get
            {
                var id = PlayerPrefs.GetInt(Key, 0) + 1;
                PlayerPrefs.SetInt(Key, id);
                return id;
            }
        }
    }
}

namespace SA.IOSNative.StoreKit
{
    using SA.Common.Models;

    public enum PurchaseState
    {
        Purchased,
        Failed,
        Deferred
    }

    public class Product
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public float Price { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class PurchaseResult : Result
    {
        public PurchaseResult(string productIdentifier, Error error) : base(error)
        {
            ProductIdentifier = productIdentifier;
        }

        public string ProductIdentifier { get; private set; }
        public string TransactionIdentifier { get; private set; }
        public string Receipt { get; private set; }

        /// <summary>
        /// This stub gives only Purchased or Failed, never Deferred, and TransactionIdentifier and
        /// Receipt stay null. Real StoreKit can also defer a purchase that awaits approval.
        /// </summary>
        public PurchaseState State
        {
            get { return IsSucceeded ? PurchaseState.Purchased : PurchaseState.Failed; }
        }
    }

    /// <summary>
    /// There is no App Store here: the store never loads and every purchase fails.
    /// </summary>
    public class PaymentManager
    {
        private const int StoreUnavailable = 1;

        private readonly List<string> _productIds = new List<string>();
        private readonly List<Product> _products = new List<Product>();

        public static event Action<Result> OnStoreKitInitComplete;
        public static event Action<PurchaseResult> OnTransactionComplete;

        /// <summary>
        /// This is fixed at false here, while the real plugin reports whether the device allows
        /// in-app purchases.
        /// </summary>
        public bool IsInAppPurchasesEnabled
        {
            get { return false; }
        }

        public bool IsStoreLoaded
        {
            get { return false; }
        }

        public List<Product> Products
        {
            get { return _products; }
        }

        public void AddProductId(string productId)
        {
            if (!_productIds.Contains(productId))
            {
                _productIds.Add(productId);
            }
        }

        /// <summary>
        /// The load fails at once with code 1 and the added product ids go unused, so Products
        /// stays empty. The real plugin asks the App Store for those products.
        /// </summary>
        public void LoadStore()
        {
            if (OnStoreKitInitComplete != null)
            {
                OnStoreKitInitComplete(new Result(new Error(StoreUnavailable, "The store is not available")));
            }
        }

        public void BuyProduct(string productId)
        {
            if (OnTransactionComplete != null)
            {
                OnTransactionComplete(new PurchaseResult(productId, new Error(StoreUnavailable, "The store is not available")));
            }
        }

        /// <summary>
        /// Nothing was ever bought, so there is nothing to restore.
        /// </summary>
        public void RestorePurchases()
        {
        }
    }
}
