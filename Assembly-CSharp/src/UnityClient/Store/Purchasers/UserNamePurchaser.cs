/*
 * PurchaseNameAndCountry first asks the master server to reserve the name and country. A non-Ok
 * answer is mapped to an error code. An Ok answer succeeds at once when a free change was
 * available. Otherwise the nickname product is bought through the shared in-app adapter, with the
 * name and country held as pending. The adapter's events are filtered by the pending product;
 * success writes the name and country to the local user entity. Initialize must run after the
 * adapter has products, or a paid change fails.
 */
using System;
using QuaneRel.Client;
using UnityClient.Store.IAP;

namespace UnityClient.Store.Purchasers
{
    /// <summary>
    /// Changes the player's nickname and country: the server reserves the pair, and unless the
    /// player still has a free change, the nickname product is bought to confirm it.
    /// </summary>
    public class UserNamePurchaser : IDisposable
    {
        public enum ChangeNickCountyErrorCode
        {
            FAILED,
            NICKNAME_EXISTS,
            WRONG_COUNTRY_CODE,
            WRONG_NICKNAME
        }

        /// <summary>
        /// The server's answer to a reservation of a nickname another player has.
        /// </summary>
        private const short NicknameTaken = 1;

        private readonly INetworkManager _networkManager;
        private readonly IInAppAdapter _iapAdapter;
        /// <summary>
        /// Null when no paid change is pending; cleared on the first matching outcome.
        /// </summary>
        private IIapProduct _pendingProduct;
        /// <summary>
        /// Kept with _pendingCountry until the purchase succeeds, because the local user is updated
        /// only then.
        /// </summary>
        private string _pendingName;
        private string _pendingCountry;

        public event Action OnUserRegisterSuccessfull;
        public event Action<ChangeNickCountyErrorCode> OnRegisterFailed;

        public UserNamePurchaser(INetworkManager networkManager, IInAppAdapter iapAdapter)
        {
            _networkManager = networkManager;
            _iapAdapter = iapAdapter;
            _iapAdapter.OnSuccessfullPurchase += iapAdapter_OnSuccessfullPurchase;
            _iapAdapter.OnPurchaseFailed += iapAdapter_OnPurchaseFailed;
        }

        public bool HasFreeNickname
        {
            get { return _networkManager.Client.User.DbEntity.HasFreeNicknameChange; }
        }

        /// <summary>
        /// Set only by Initialize; while it is null every paid change ends with FAILED.
        /// </summary>
        public IIapProduct NickameProduct { get; private set; }

        public void Initialize()
        {
            NickameProduct = _iapAdapter.GetAllIapProducts().Find(p => p.ProductType == ProductType.NAME);
        }

        public void PurchaseNameAndCountry(string name, string country)
        {
            // Read before the request is sent, so the reply is judged by the flag as it stood when
            // the change was asked for.
            var isFree = HasFreeNickname;
            _networkManager.Client.MasterService.ReserveChangeNickname(name, country).OnReceived += result =>
            {
                var code = result.Result;
                // Any code other than Ok ends here, and no purchase is started.
                if (code != ErrorCode.Ok)
                {
                    RaiseFailed(ToErrorCode(code));
                    return;
                }
                // A free change is already applied; a paid one waits for the nickname product.
                if (isFree)
                {
                    RaiseSuccess();
                    return;
                }
                if (NickameProduct == null)
                {
                    // The reservation was accepted, but with no product the change is still
                    // reported as failed.
                    RaiseFailed(ChangeNickCountyErrorCode.FAILED);
                    return;
                }
                _pendingProduct = NickameProduct;
                _pendingName = name;
                _pendingCountry = country;
                // If the adapter refuses the purchase, its OnPurchaseFailed matches the pending
                // product and raises FAILED.
                _iapAdapter.Purchase(NickameProduct.Id, 1);
            };
        }

        public void Dispose()
        {
            _iapAdapter.OnSuccessfullPurchase -= iapAdapter_OnSuccessfullPurchase;
            _iapAdapter.OnPurchaseFailed -= iapAdapter_OnPurchaseFailed;
        }

        private void iapAdapter_OnSuccessfullPurchase(IIapProduct product, IStoreKitTransaction transaction)
        {
            // Events for other products, such as a clan name bought through the same adapter, are
            // ignored.
            if (_pendingProduct == null || product.Id != _pendingProduct.Id)
            {
                return;
            }
            _pendingProduct = null;
            var user = _networkManager.Client.User.DbEntity;
            // Only paid changes are written locally here; a free change returns through
            // RaiseSuccess without touching the entity.
            user.Nickname = _pendingName;
            user.Country = _pendingCountry;
            RaiseSuccess();
        }

        private void iapAdapter_OnPurchaseFailed(IIapProduct product)
        {
            if (_pendingProduct == null || product.Id != _pendingProduct.Id)
            {
                return;
            }
            _pendingProduct = null;
            RaiseFailed(ChangeNickCountyErrorCode.FAILED);
        }

        /// <summary>
        /// Maps the server's reservation codes to this class's codes; any code not listed here
        /// becomes FAILED.
        /// </summary>
        private static ChangeNickCountyErrorCode ToErrorCode(short code)
        {
            switch (code)
            {
                case ErrorCode.InvalidAuthenticationRegistrationCountry:
                    return ChangeNickCountyErrorCode.WRONG_COUNTRY_CODE;
                // The operation error code is cast to short so it can be compared with the reply's
                // code.
                case (short)QuaneRel.Operations.ErrorCode.OperationInvalid:
                    return ChangeNickCountyErrorCode.WRONG_NICKNAME;
                case NicknameTaken:
                    return ChangeNickCountyErrorCode.NICKNAME_EXISTS;
                default:
                    return ChangeNickCountyErrorCode.FAILED;
            }
        }

        private void RaiseSuccess()
        {
            if (OnUserRegisterSuccessfull != null)
            {
                OnUserRegisterSuccessfull();
            }
        }

        private void RaiseFailed(ChangeNickCountyErrorCode code)
        {
            if (OnRegisterFailed != null)
            {
                OnRegisterFailed(code);
            }
        }
    }
}
