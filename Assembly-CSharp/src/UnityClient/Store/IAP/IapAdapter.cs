/*
 * Configure registers each SKU with the billing client and hooks its callbacks. Connect starts
 * billing, and the setup result moves the status to Connected or Disconnected. RetrieveProduct
 * builds the product list and sets ReadyToPurchase. A purchase then runs as a chain: Purchase sets
 * the Purchase status; the purchased callback asks the server to verify the receipt and then
 * consumes on the device; the consumed callback asks the server to consume and then restores
 * ReadyToPurchase and raises OnSuccessfullPurchase. A refusal at any step goes through Fail, which
 * resets the status and raises OnPurchaseFailed.
 */
using System;
using System.Collections.Generic;
using KnigtSaga.IAP;
using KnigtSaga.IAP.Adapters.Android.Native;
using Ninject;
using UniRx;
using UnityEngine;

namespace UnityClient.Store.IAP
{
    /// <summary>
    /// In-app purchases through the platform billing client. A payment counts only after the
    /// master server has verified its receipt; the product is then consumed on the device and on
    /// the server, and only then reported as a successful purchase.
    /// </summary>
    public class IapAdapter : IInAppAdapter, IDisposable
    {
        public enum IapStatus
        {
            Disconnected,
            Connected,
            ReadyToPurchase,
            Purchase
        }

        private readonly IKernel _kernel;
        /// <summary>
        /// Starts Disconnected; SetStatus writes it only when the value actually changes.
        /// </summary>
        private readonly ReactiveProperty<IapStatus> _status = new ReactiveProperty<IapStatus>(IapStatus.Disconnected);
        private readonly List<IIapProduct> _products = new List<IIapProduct>();
        /// <summary>
        /// Null before Configure and after Dispose; Fail reads it to choose which status to
        /// restore.
        /// </summary>
        private AndroidInAppPurchaseManager _client;
        private IapStaticData _staticData;

        public event Action<IapStatus> OnIapStatusChanged;
        public event Action<IIapProduct, IStoreKitTransaction> OnSuccessfullPurchase;
        public event Action<IIapProduct> OnPurchaseFailed;

        public IapAdapter(IKernel kernel)
        {
            _kernel = kernel;
        }

        public IReactiveProperty<IapStatus> Status
        {
            get { return _status; }
        }

        public void Configure(AndroidInAppPurchaseManager client, IapStaticData staticData)
        {
            // Detaches the handlers from any earlier client first, so configuring again leaves
            // only one subscription and each callback is handled once.
            Dispose();
            _client = client;
            _staticData = staticData;
            foreach (var product in _staticData.Products)
            {
                _client.AddProduct(GetSku(product));
            }
            _client.ActionBillingSetupFinished += client_ActionBillingSetupFinished;
            _client.ActionProductPurchased += client_ActionProductPurchased;
            _client.ActionProductConsumed += client_ActionProductConsumed;
        }

        public void Connect()
        {
            if (_client == null)
            {
                Debug.LogError("[IapAdapter] Connect: not configured");
                return;
            }
            _client.Connect();
        }

        /// <summary>
        /// Takes the products the billing client has loaded that the static data knows.
        /// </summary>
        public void RetrieveProduct()
        {
            // Cleared first, so repeated calls rebuild the list rather than add duplicates.
            _products.Clear();
            foreach (var template in _client.Inventory.Products)
            {
                // Loaded products are matched by their mapped SKU; any product without static data
                // is dropped.
                var data = _staticData.Products.Find(p => GetSku(p) == template.SKU);
                if (data != null)
                {
                    _products.Add(AndroidInAppProductAdapter.Create(template, data));
                }
            }
            Debug.LogFormat("[IapAdapter] RetrieveProduct: {0} products", _products.Count);
            // Set even when no product matched; Purchase then refuses every id.
            SetStatus(IapStatus.ReadyToPurchase);
        }

        public void Purchase(string id, int count)
        {
            var product = _products.Find(p => p.Id == id);
            // Only one purchase can run at a time: while the status is Purchase, a new request is
            // refused. OnPurchaseFailed is raised only when the id is known.
            if (product == null || _status.Value != IapStatus.ReadyToPurchase)
            {
                Debug.LogErrorFormat("[IapAdapter] Purchase: product {0} can't be bought now ({1})", id, _status.Value);
                if (product != null && OnPurchaseFailed != null)
                {
                    OnPurchaseFailed(product);
                }
                return;
            }
            // Stays in Purchase until Fail or the consume chain restores ReadyToPurchase.
            SetStatus(IapStatus.Purchase);
            _client.Purchase(product.Id);
        }

        public void Purchase(string id, int count, InAppPurchaseStatistic.PurchaseLocation location)
        {
            Debug.LogFormat("[IapAdapter] Purchase {0} from {1}", id, location);
            Purchase(id, count);
        }

        public List<IIapProduct> GetAllIapProducts()
        {
            // Returns the live list itself, so a later RetrieveProduct also changes what callers
            // hold.
            return _products;
        }

        public List<IIapProduct> GetGemsProduct()
        {
            return _products.FindAll(p => p.ProductType == ProductType.CRYSTAL);
        }

        public void Dispose()
        {
            if (_client == null)
            {
                return;
            }
            _client.ActionBillingSetupFinished -= client_ActionBillingSetupFinished;
            _client.ActionProductPurchased -= client_ActionProductPurchased;
            _client.ActionProductConsumed -= client_ActionProductConsumed;
            // After this, Connect logs an error and Fail restores Disconnected.
            _client = null;
        }

        private void client_ActionBillingSetupFinished(BillingResult result)
        {
            Debug.LogFormat("[IapAdapter] Billing setup: {0} {1}", result.IsSuccess, result.Message);
            SetStatus(result.IsSuccess ? IapStatus.Connected : IapStatus.Disconnected);
        }

        private void client_ActionProductPurchased(BillingResult result)
        {
            var purchase = result.Purchase;
            // A missing purchase leaves product null, so the next check fails early and never
            // reads purchase.State.
            var product = purchase == null ? null : _products.Find(p => p.Id == purchase.SKU);
            // A failed result, an unknown SKU or any state other than Purchased (a pending one,
            // for example) ends the purchase.
            if (!result.IsSuccess || product == null || purchase.State != GooglePurchaseState.Purchased)
            {
                Fail(product, result.Message);
                return;
            }
            // The receipt is checked by the server before the product is consumed on the device.
            Request(product, master => master.PurchaseIapVerify(GetServerId(product), purchase.OriginalJson), () => _client.Consume(purchase.SKU));
        }

        private void client_ActionProductConsumed(BillingResult result)
        {
            var purchase = result.Purchase;
            var product = purchase == null ? null : _products.Find(p => p.Id == purchase.SKU);
            if (!result.IsSuccess || product == null)
            {
                Fail(product, result.Message);
                return;
            }
            // The server consume request uses the order id; only when the server accepts it does
            // the purchase count as done.
            Request(product, master => master.PurchaseIapConsume(purchase.OrderId, GetServerId(product)), () =>
            {
                SetStatus(IapStatus.ReadyToPurchase);
                if (OnSuccessfullPurchase != null)
                {
                    // The reported transaction always has a quantity of 1.
                    OnSuccessfullPurchase(product, new InAppTransactionAdapter(purchase.SKU, purchase.OrderId, purchase.OriginalJson, 1));
                }
            });
        }

        /// <summary>
        /// Runs one server call for a purchase step. An exception while building the request fails
        /// at once; otherwise onSuccess runs only when the completed transaction's result is true.
        /// </summary>
        private void Request(IIapProduct product, Func<QuaneRel.Client.MasterService, QuaneRel.Client.Purchases.ITransaction> request, Action onSuccess)
        {
            QuaneRel.Client.Purchases.ITransaction transaction;
            try
            {
                // The network manager is resolved from the kernel on each call rather than stored.
                transaction = request(_kernel.Get<INetworkManager>().Client.MasterService);
            }
            catch (Exception e)
            {
                Fail(product, e.Message);
                return;
            }
            transaction.OnCompleted += t =>
            {
                if (t.Result == true)
                {
                    onSuccess();
                }
                else
                {
                    Fail(product, "refused by the server");
                }
            };
        }

        private void Fail(IIapProduct product, string reason)
        {
            Debug.LogErrorFormat("[IapAdapter] Purchase of {0} failed: {1}", product == null ? "?" : product.Id, reason);
            // Restores ReadyToPurchase so a new purchase can start, or Disconnected once there is
            // no client.
            SetStatus(_client == null ? IapStatus.Disconnected : IapStatus.ReadyToPurchase);
            if (product != null && OnPurchaseFailed != null)
            {
                OnPurchaseFailed(product);
            }
        }

        private void SetStatus(IapStatus status)
        {
            // A repeated status neither writes nor raises OnIapStatusChanged.
            if (_status.Value == status)
            {
                return;
            }
            _status.Value = status;
            if (OnIapStatusChanged != null)
            {
                OnIapStatusChanged(status);
            }
        }

        private string GetSku(IapProductStaticData product)
        {
            string sku;
            var ids = _staticData.AndroidProductIdAdapter;
            // With a map entry from "a" to "b", the SKU is "b"; with no map, or no entry, the
            // product id "a" itself.
            return ids != null && ids.TryGetValue(product.ProductId, out sku) ? sku : product.ProductId;
        }

        private string GetServerId(IIapProduct product)
        {
            var data = _staticData.Products.Find(p => GetSku(p) == product.Id);
            // Falls back to the device product id when no static entry matches or its server id is
            // empty.
            return data == null || string.IsNullOrEmpty(data.ServerProductId) ? product.Id : data.ServerProductId;
        }
    }
}
