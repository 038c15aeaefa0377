/*
 * PurchaseClanName looks up the clan name product, remembers it as pending and starts its purchase
 * through the shared in-app adapter. The adapter's success and failure events reach every
 * subscriber, so each handler acts only when the product matches the pending one. A match raises
 * OnChangeSuccess or OnChangeFailed with PURCHASE_FAILED. When there is no product,
 * PRODUCT_NOT_FOUND is raised right away without any purchase.
 */
using System;
using UnityClient.Store.IAP;

namespace UnityClient.Store.Purchasers
{
    /// <summary>
    /// Buys the right to rename the player's clan; naming a new clan is free. The clan is renamed
    /// by the caller once the purchase has been confirmed.
    /// </summary>
    public class ClanNamePurchaser : IDisposable
    {
        public enum ChangeClanNameErrorCode
        {
            PRODUCT_NOT_FOUND,
            PURCHASE_FAILED
        }

        private readonly INetworkManager _networkManager;
        private readonly IInAppAdapter _iapAdapter;
        /// <summary>
        /// Null when nothing is pending; cleared on the first matching outcome, so a purchase is
        /// reported only once.
        /// </summary>
        private IIapProduct _pendingProduct;

        public event Action OnChangeSuccess;
        public event Action<ChangeClanNameErrorCode> OnChangeFailed;

        public ClanNamePurchaser(INetworkManager networkManager, IInAppAdapter iapAdapter)
        {
            _networkManager = networkManager;
            _iapAdapter = iapAdapter;
            // Subscribed here and removed only in Dispose, so an instance that is not disposed
            // keeps receiving adapter events.
            _iapAdapter.OnSuccessfullPurchase += iapAdapter_OnSuccessfullPurchase;
            _iapAdapter.OnPurchaseFailed += iapAdapter_OnPurchaseFailed;
        }

        public IIapProduct ClanNameProduct
        {
            // Looked up in the adapter's current list on each read; it is null until the adapter
            // has retrieved its products.
            get { return _iapAdapter.GetAllIapProducts().Find(p => p.ProductType == ProductType.CLAN_NAME); }
        }

        /// <summary>
        /// A player without a clan names the one he founds for free.
        /// </summary>
        public bool HasFreeClanName
        {
            // True whenever the player is not in a guild.
            get { return !_networkManager.Client.MasterService.GuildService.InGuild; }
        }

        public void PurchaseClanName(string name)
        {
            var product = ClanNameProduct;
            if (product == null)
            {
                SimpleLogger.Logger.Log("No clan name product for " + name);
                RaiseFailed(ChangeClanNameErrorCode.PRODUCT_NOT_FOUND);
                return;
            }
            _pendingProduct = product;
            _iapAdapter.Purchase(product.Id, 1);
        }

        public void Dispose()
        {
            _iapAdapter.OnSuccessfullPurchase -= iapAdapter_OnSuccessfullPurchase;
            _iapAdapter.OnPurchaseFailed -= iapAdapter_OnPurchaseFailed;
        }

        private void iapAdapter_OnSuccessfullPurchase(IIapProduct product, IStoreKitTransaction transaction)
        {
            // Events for other products, such as a nickname bought through the same adapter, are
            // ignored.
            if (_pendingProduct == null || product.Id != _pendingProduct.Id)
            {
                return;
            }
            _pendingProduct = null;
            if (OnChangeSuccess != null)
            {
                OnChangeSuccess();
            }
        }

        private void iapAdapter_OnPurchaseFailed(IIapProduct product)
        {
            if (_pendingProduct == null || product.Id != _pendingProduct.Id)
            {
                return;
            }
            // Cleared before raising, so a second failure event for the same purchase is ignored.
            _pendingProduct = null;
            RaiseFailed(ChangeClanNameErrorCode.PURCHASE_FAILED);
        }

        private void RaiseFailed(ChangeClanNameErrorCode code)
        {
            if (OnChangeFailed != null)
            {
                OnChangeFailed(code);
            }
        }
    }
}
