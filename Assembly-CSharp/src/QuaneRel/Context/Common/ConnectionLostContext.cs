/*
 * Drives a connection-lost popup from the reconnect manager's events. When the reconnect step
 * activates, the popup is queued with a resync message and a visible but inactive reconnect
 * button. If that step then disconnects, the text changes to a can't-reach message and the button
 * becomes active, and successful authentication closes the popup. When the disconnected step
 * activates, the message depends on the client's disconnect cause, and a ban swaps this popup for
 * the ban popup. Visible plays in and out animations around the bound visibility flag.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using UnityClient;
using Ninject;
using UnityClient.Connection.Reconnect;
using UniRx;
using UnityEngine;

namespace QuaneRel.Context.Common
{
    public class ConnectionLostContext : EZData.Context, IDisposable, IQueablePopup, IVisible
    {
        /// <summary>
        /// Cleared by ShowPopup and set again only by OnReconnected and the ban branch, just before
        /// they call ClosePopup; while it is false, ClosePopup leaves the popup queued.
        /// </summary>
        private bool _canClose = true;
        private readonly BanPopup _banPopup;

        public ConnectionLostContext(INetworkManager networkManager, ReconnectManager reconnectManager, ShadowPopup shadowPopup, BanPopup banPopup)
        {
            _networkManager = networkManager;
            _reconnectManager = reconnectManager;
            _banPopup = banPopup;

            shadowPopup.Register(this);
            _reconnectManager.ReconnectSuccessor.OnActivated += reconnectSuccessor_OnActivated;
            _reconnectManager.ReconnectSuccessor.OnDisconnected += reconnectSuccessor_OnDisconnected;
            _reconnectManager.OnAuthenticated += OnReconnected;


            _reconnectManager.DisconnectedSuccessor.OnActivated += disconnectedSuccessor_OnActivated;

            // The subscription goes into _disposables so that Dispose ends it along with the
            // others.
            _reconnectManager.ReconnectSuccessor.Attempts.Subscribe(UpdateAttempts).AddTo(_disposables);
        }

        private void UpdateAttempts(int attempts)
        {
        }


        private void reconnectSuccessor_OnActivated()
        {
            Description = Language.Get("RESYNCHING_WITH_SERVER", "localization");
            Status = Language.Get("CONNECTION_TRY_TO_RECONNECT", "localization");
            ReconnectBtnVisible = true;
            ReconnectBtnActive = false;
            ShowPopup();
            SimpleLogger.Logger.Log();
        }

        private void reconnectSuccessor_OnDisconnected()
        {
            Description = Language.Get("CONNECTION_CANT_REACH_SRV", "localization") + "\n" +
                           Language.Get("CONNECTION_CHECK_TRY_AGAIN", "localization");
            Status = Language.Get("CONNECTION_LOST", "localization").ToUpper();
            ReconnectBtnVisible = true;
            ReconnectBtnActive = true;
        }

        /// <summary>
        /// Resets the texts for the next reconnect and sets _canClose first, since ClosePopup
        /// removes the popup only when it is true.
        /// </summary>
        private void OnReconnected()
        {
            Description = String.Empty;
            Status = Language.Get("CONNECTION_TRY_TO_RECONNECT", "localization");
            ReconnectBtnVisible = true;
            ReconnectBtnActive = false;
            _canClose = true;
            ClosePopup();
        }


        /// <summary>
        /// Only the account-review cause queues the popup here; the generic cause updates texts and
        /// buttons without queuing it.
        /// </summary>
        private void disconnectedSuccessor_OnActivated()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Dialog_Resync, "no_action");
            if (_networkManager.Client.DisconnectedCause == QuaneRel.Client.DisconnectCause.UserTemporarilyUnavailable)
            {
                Description = Language.Get("CONNECTION_ACCOUNT_REVIEW", "localization");
                if (!Visible)
                {
                    ShowPopup();
                }
            }
            else if (_networkManager.Client.DisconnectedCause == QuaneRel.Client.DisconnectCause.Ban)
            {
                // Forces the popup out of the queue even while a show is pending, so only the ban
                // popup remains; that popup's callback runs Reconnect.
                if (Visible || !_canClose)
                {
                    _canClose = true;
                    ClosePopup();
                }

                _banPopup.Show(BanPopup.BanType.UserBan, false, false,
                        delegate() { Reconnect(); });
                // Returns early, so the status and button settings below are not applied in the
                // ban case.
                return;
            }
            else
            {
                Description = Language.Get("CONNECTION_CANT_REACH_SRV", "localization") + "\n" +
                                  Language.Get("CONNECTION_CHECK_TRY_AGAIN", "localization");
            }

            Status = Language.Get("CONNECTION_DISCONNECTED", "localization");
            ReconnectBtnVisible = true;
            ReconnectBtnActive = true;
        }

        /// <summary>
        /// Also passed to the ban popup as its callback.
        /// </summary>
        public void Reconnect()
        {
            SimpleLogger.Logger.Log<ConnectionLostContext>("Reconnect");
            
            _reconnectManager.DisconnectedSuccessor.Restart();
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Dialog_Resync, "reconnect");
        }

        #region Encapsultaion

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public bool Visible
        {
            get
            {
                return VisibleProperty.GetValue();
            }
            set
            {
                // Cancels any pending delayed hide first, so showing again within the 200 ms
                // fade-out is not undone by the old timer.
                _animDisposable.Dispose();
                if (value)
                {
                    // Animator must be set before Visible is assigned.
                    VisibleProperty.SetValue(true, false);
                    Animator.SetBool("out", false);
                    Animator.SetBool("in", true);
                }
                else
                {
                    Animator.SetBool("in", false);
                    Animator.SetBool("out", true);
                    // Hiding sets VisibleProperty to false only 200 ms later, after the out
                    // animation has had time to play, so bindings still see the popup as visible
                    // during it.
                    _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200)).Subscribe( _ =>
                    {
                        VisibleProperty.SetValue(false, false);
                    });
                }
            }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

        public Animator Animator
        {
            get
            {
                return AnimatorProperty.GetValue();
            }
            set
            {
                AnimatorProperty.SetValue(value, false);
            }
        }

        public Property<bool> ReconnectBtnVisibleProperty
        {
            get { return _privateReconnectBtnVisibleProperty; }
        }
        private readonly Property<bool> _privateReconnectBtnVisibleProperty = new Property<bool>();

        public bool ReconnectBtnVisible
        {
            get
            {
                return ReconnectBtnVisibleProperty.GetValue();
            }
            set
            {
                ReconnectBtnVisibleProperty.SetValue(value, false);
            }
        }

        public Property<bool> ReconnectBtnActiveProperty
        {
            get { return _privateReconnectBtnActiveProperty; }
        }
        private readonly Property<bool> _privateReconnectBtnActiveProperty = new Property<bool>();

        public bool ReconnectBtnActive
        {
            get
            {
                return ReconnectBtnActiveProperty.GetValue();
            }
            set
            {
                ReconnectBtnActiveProperty.SetValue(value, false);
            }
        }

        public Property<string> DescriptionProperty
        {
            get { return _privateDescriptionProperty; }
        }
        private readonly Property<string> _privateDescriptionProperty = new Property<string>();

        public string Description
        {
            get
            {
                return DescriptionProperty.GetValue();
            }
            set
            {
                DescriptionProperty.SetValue(value, false);
            }
        }


        public Property<string> StatusProperty
        {
            get { return _privateStatusProperty; }
        }
        private readonly Property<string> _privateStatusProperty = new Property<string>();

        public string Status
        {
            get
            {
                return StatusProperty.GetValue();
            }
            set
            {
                StatusProperty.SetValue(value, false);
            }
        }
        private IDisposable _animDisposable = Disposable.Empty;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly INetworkManager _networkManager;
        private readonly ReconnectManager _reconnectManager;
        #endregion

        /// <summary>
        /// Injected after construction; ShowPopup and ClosePopup need it to be set.
        /// </summary>
        [Inject]
        public PopupQueue PopupQueue { get; set; }

        /// <summary>
        /// Detaches every handler attached in the constructor and disposes the attempts
        /// subscription and any pending hide timer.
        /// </summary>
        public void Dispose()
        {
            _reconnectManager.ReconnectSuccessor.OnActivated -= reconnectSuccessor_OnActivated;
            _reconnectManager.ReconnectSuccessor.OnDisconnected -= reconnectSuccessor_OnDisconnected;
            _reconnectManager.OnAuthenticated -= OnReconnected;

            _reconnectManager.DisconnectedSuccessor.OnActivated -= disconnectedSuccessor_OnActivated;

            _disposables.Dispose();
            _animDisposable.Dispose();
        }

        public void ShowPopup()
        {
            _canClose = false;
            PopupQueue.AddToQueue(this, false);
        }

        public void ClosePopup()
        {
            if(_canClose)
            {
                PopupQueue.RemoveFromQueue(this);
            }
        }
    }
}
