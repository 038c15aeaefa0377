/*
 * Connects the network client using credentials stored in PlayerPrefs, follows client state
 * changes, and reports whether the app is ready. TryConnect tries a legacy key and then a base64
 * token. After that, InternalConnect subscribes to state changes and requests in-app product data.
 * TryConnectWithNewUser skips stored credentials. The state handler sets Info, logs, and raises
 * OnUserAlreadyExists or OnUserDisconnected. IsConnected is true only once the client is
 * authenticated and products have loaded. The injected SetInAppPurchaser must have run before any
 * connect call, because InternalConnect uses the purchaser.
 */
using System;
using QuaneRel.Client;
using Ninject;
using UniRx;
using UnityClient.Connection.Interfaces;
using UnityClient.Store.IAP.Classes;
using UnityEngine;

namespace UnityClient.Connection
{
    public class ConnectionManager : IConnectionManager, IDisposable
    {
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Stays false until the IsConnected getter recomputes it; the value is refreshed only when
        /// that getter is read.
        /// </summary>
        private ReactiveProperty<bool> _isConnected = new ReactiveProperty<bool>(false);

        private QuaneRelClient _client;
        private IInAppPurchaser _inAppPurchaser;

        [Inject]
        public ConnectionManager(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public string Info { get; set; }

        /// <summary>
        /// Ninject method injection runs after the constructor, wiring the purchaser and its two
        /// event handlers.
        /// </summary>
        [Inject]
        public void SetInAppPurchaser(IInAppPurchaser inAppPurchaser)
        {
            SimpleLogger.Logger.Log("Init in app purchaser");
            _inAppPurchaser = inAppPurchaser;
            _inAppPurchaser.ProductListReceivedEvent += purchaser_ProductListReceivedEvent;
            _inAppPurchaser.ProductListRequestFailedEvent += purchaser_PurchaseFailedEvent;
        }

        /// <summary>
        /// Raised when the product list request fails; completed transactions are restored before
        /// the failure is logged.
        /// </summary>
        private void purchaser_PurchaseFailedEvent(string obj)
        {
            _inAppPurchaser.RestoreCompletedTransactions();

            SimpleLogger.Logger.Log("Iap products haven't been loaded");
        }

        private void purchaser_ProductListReceivedEvent(System.Collections.Generic.List<Store.IIapProduct> products)
        {
            SimpleLogger.Logger.Log("Iap products loaded. Count = " + products.Count);
        }

        public event Action OnUserAlreadyExists;

        public event Action OnUserRegisterSuccessfull;

        public event Action OnUserDisconnected;

        private void client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
        {
            switch (e.Value)
            {
                case ClientState.ConnectingToMasterserver:
                    Info = "Connecting to server...";
                    SimpleLogger.Logger.Log(Info);
                    break;

                case ClientState.Disconnecting:
                    Info = "Disconnecting...";
                    SimpleLogger.Logger.Log("Disconnected cause " + _client.DisconnectedCause);
                    // Only this decline cause raises OnUserAlreadyExists; every other cause is
                    // only logged.
                    if (_client.DisconnectedCause ==
                        DisconnectCause.ClientConnectionRequestDeclinedByServerWhenClientExist)
                    {
                        if (OnUserAlreadyExists != null)
                        {
                            OnUserAlreadyExists();
                        }
                    }
                    break;

                // OnUserDisconnected fires on every transition into Disconnected, whatever the
                // cause.
                case ClientState.Disconnected:
                    Info = "Disconnected";
                    SimpleLogger.Logger.Log("Disconnected cause " + _client.DisconnectedCause);
                    if (OnUserDisconnected != null)
                    {
                       OnUserDisconnected ();
                    }
                    break;

                case ClientState.ConnectedToMaster:
                    Info = "Connected to server...";
                    SimpleLogger.Logger.Log(Info);
                    break;

                case ClientState.Authenticated:
                    Info = "Authenticated";
                    SimpleLogger.Logger.Log(Info);
                    break;

                case ClientState.Uninitialized:
                    Info = "Uninitialized";
                    SimpleLogger.Logger.Log(Info);
                    break;
            }

            // Every state, including ones without a case above, is logged here.
            SimpleLogger.Logger.Log("Connection state: " + e.Value);

        }

        public void Disconnect()
        {
            _networkManager.Client.Disconnect();
        }

        /// <summary>
        /// True when either stored credential is non-empty.
        /// </summary>
        public bool IsUserExists
        {
            get
            {
				return !string.IsNullOrEmpty(GetLegacyAuthKey()) || !string.IsNullOrEmpty(GetAuthToken());
            }
        }

        public void TryConnect()
        {
			var authKey = GetLegacyAuthKey();

			// When both credentials are stored, LegacyConnect and then ConnectWithExistingUser are
			// both called, in that order.
			if (!string.IsNullOrEmpty(authKey))
			{
				_networkManager.LegacyConnect(authKey);

				SimpleLogger.Logger.Log("Auth key used");
			}

			var base64Token = GetAuthToken();

			if (!string.IsNullOrEmpty(base64Token)) 
			{
				// Convert.FromBase64String throws FormatException if the stored string is not
				// valid base64.
				var token = Convert.FromBase64String (base64Token);

				_networkManager.ConnectWithExistingUser (token);
			}

            // Runs even when neither credential was found.
            InternalConnect();
        }

        public void TryConnectWithNewUser()
        {
            _networkManager.ConnectWithNewUser();

            InternalConnect();
        }

        public bool TryReconnect()
        {
            // This updates _client but does not subscribe the state handler to it.
            _client = _networkManager.Client;
            return _networkManager.Reconnect();
        }

		private string GetLegacyAuthKey()
		{
			return PlayerPrefs.GetString("QuaneRelId", string.Empty);
		}

		private string GetAuthToken()
		{
			return PlayerPrefs.GetString("authToken", string.Empty);
		}

        /// <summary>
        /// The handler is subscribed at most once per client, so repeated connects on the same
        /// client log and raise events only once.
        /// </summary>
        private void InternalConnect()
        {
            _client = _networkManager.Client;
            _client.OnStateChangedHandler -= client_OnStateChangedHandler;
            _client.OnStateChangedHandler += client_OnStateChangedHandler;

            // A new product request is made on every connect attempt.
            _inAppPurchaser.RequestProductData();
        }

        public ReactiveProperty<bool> IsConnected { get
        {
            // Before any connect or reconnect, returns the stored value (initially false) without
            // checking the purchaser.
            if (_client == null)
                return _isConnected;

            var iapProductsAreLoaded = _inAppPurchaser.ProductsLoaded;

            // UniRx ReactiveProperty notifies only when the value changes, so repeated reads with
            // the same result do not notify subscribers.
            _isConnected.Value = _client.State == ClientState.Authenticated && iapProductsAreLoaded;

            return _isConnected;
        } }

        public void Dispose()
        {
            // Unsubscribes only from the client currently stored in _client.
            if (_client != null)
            {
                _client.OnStateChangedHandler -= client_OnStateChangedHandler;
            }

            SimpleLogger.Logger.Log("Disopose");
        }
    }
}
