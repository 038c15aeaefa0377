using System;
using Connection.UI;
using UniRx;
using UnityClient.Connection.Interfaces;
using UnityEngine;

namespace UnityClient.Connection
{
    /// <summary>
    /// Start-up connection: starts the Fuse session, lets the social login pick a new or a stored
    /// user, connects it, links the social account when asked, then raises OnAuthenticated. The
    /// lost-connection popup covers failures until Flush hands over to the menu.
    /// </summary>
    public class MasterConnectionHandler
    {
        /// <summary>
        /// The login starts without the Fuse session when it has not started within this time.
        /// </summary>
        private const float FUSE_WAIT_SECONDS = 5f;

        private readonly IConnectionManager _connectionManager;
        private readonly SocialPlatformUserController _socialController;
        private readonly MasterConnectionLostPopup _connectionLostPopup;

        private ConnectionSplashContext _splash;
        private IDisposable _updateDisposable = Disposable.Empty;
        private float _fuseDeadline;
        private bool _loginStarted;
        private bool _connecting;
        private bool _linkSocial;

        public MasterConnectionHandler(IConnectionManager connectionManager, SocialPlatformUserController socialController,
            MasterConnectionLostPopup connectionLostPopup)
        {
            _connectionManager = connectionManager;
            _socialController = socialController;
            _connectionLostPopup = connectionLostPopup;
        }

        public event Action OnAuthenticated;

        public void Configure(ConnectionSplashContext splash)
        {
            _splash = splash;
            _socialController.OnNewUserChosen = linkSocial => Connect(true, linkSocial);
            _socialController.OnOldUserChosen = (token, linkSocial) =>
            {
                // A restored account's token replaces the stored one before connecting.
                if (token != null)
                {
                    PlayerPrefs.SetString("authToken", token);
                    PlayerPrefs.Save();
                }
                Connect(false, linkSocial);
            };
            _socialController.OnSocialActionsEnd = LoadStoredData;
        }

        public void ConnectToFuseboxx()
        {
            _connectionLostPopup.Activated = true;
            _connectionLostPopup.CheckNetworkConnection = true;

            FuseboxxManager.Instance.StartSession();
            _fuseDeadline = Time.realtimeSinceStartup + FUSE_WAIT_SECONDS;
            _updateDisposable = Observable.EveryUpdate().Subscribe(_ => Update());
        }

        private void Update()
        {
            _socialController.Update();

            if (!_loginStarted)
            {
                if (FuseboxxManager.Instance.SessionStarted || Time.realtimeSinceStartup > _fuseDeadline)
                {
                    _loginStarted = true;
                    _socialController.InvokeLogin();
                }
                return;
            }

            if (_connecting)
            {
                _splash.Status = _connectionManager.Info;
                // Connected means authenticated with the store's products loaded.
                if (_connectionManager.IsConnected.Value)
                {
                    _connecting = false;
                    if (_linkSocial)
                    {
                        _socialController.LinkSocialPlatform();
                    }
                    else
                    {
                        LoadStoredData();
                    }
                }
            }
        }

        private void Connect(bool newUser, bool linkSocial)
        {
            _linkSocial = linkSocial;
            if (newUser)
            {
                _connectionManager.TryConnectWithNewUser();
            }
            else
            {
                _connectionManager.TryConnect();
            }
            _connectionLostPopup.CheckClientConnection = true;
            _connecting = true;
        }

        /// <summary>
        /// The player's analytics counters and tutorial progress, kept in the client storage (a new player's progress is
        /// stored at once), are read before the menu, whose header and panels count on them; the answers come in order.
        /// </summary>
        private void LoadStoredData()
        {
            CustomAnalyticsHandler.Instance.Configure(NetworkManager.Instance);
            var tutorialData = Tutorial.TutorialDataHandler.Instance;
            tutorialData.OnDataLoaded = tutorialData.OnDataSaved = () =>
            {
                tutorialData.OnDataLoaded = tutorialData.OnDataSaved = null;
                RaiseAuthenticated();
            };
            tutorialData.Load();
        }

        private void RaiseAuthenticated()
        {
            if (OnAuthenticated != null)
            {
                OnAuthenticated();
            }
        }

        /// <summary>
        /// Ends the start-up work: no more frame updates, and the start-up lost-connection popup
        /// gives way to the reconnect manager.
        /// </summary>
        public void Flush()
        {
            _updateDisposable.Dispose();
            _connectionLostPopup.CheckClientConnection = false;
            _connectionLostPopup.CheckNetworkConnection = false;
            _connectionLostPopup.Activated = false;
        }
    }
}
