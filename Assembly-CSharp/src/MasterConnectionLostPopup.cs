/*
 * Drives the bound fields of a connection-lost popup: description, status text, reconnect button
 * state and an animated visibility flag. Two sources feed it. One is the network client's
 * state-change event, which CheckClientConnection subscribes to or detaches. The other is the
 * network manager's internet-connectivity stream, which CheckNetworkConnection watches together
 * with a 15-second timeout. The state handler does nothing unless Activated is true. On a
 * disconnect, some causes hand off to the ban popup or the dialog popup and return. All other
 * causes fill in the description and enable the reconnect button. Reconnect reloads the Intro
 * scene, and Destroy releases all subscriptions and timers.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.Client;
using QuaneRel.Shared;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuaneRel.Socials;
using DisconnectCause = QuaneRel.Client.DisconnectCause;
using Logger = SimpleLogger.Logger;

public class MasterConnectionLostPopup : Context
{
    readonly INetworkManager _networkManager;

    readonly GCManager _gcManager;
    readonly DialogPopup _dialogPopup;
    readonly BanPopup _banPopup;

    bool _stateChangedSubscribed;

    public MasterConnectionLostPopup(INetworkManager _networkManager, GCManager _gcManager,
        DialogPopup _dialogPopup, BanPopup _banPopup)
    {
        this._networkManager = _networkManager;
        this._gcManager = _gcManager;
        this._dialogPopup = _dialogPopup;
        this._banPopup = _banPopup;

        _gcManager.Init();
    }


    //This means, that we lost connection to master server
    public Property<bool> VisibleProperty { get; } = new Property<bool>();

    /// <summary>
    /// Animator must be assigned before this is set, because both branches call SetBool on it.
    /// </summary>
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set
        {
            // Cancels any pending hide timer first, so an earlier hide cannot set VisibleProperty
            // to false after a later show.
            _animDisposable.Dispose();
            if (value)
            {
                VisibleProperty.SetValue(true);
                Animator.SetBool("out", false);
                Animator.SetBool("in", true);
            }
            else
            {
                Animator.SetBool("in", false);
                Animator.SetBool("out", true);
                // VisibleProperty goes false only 200 ms after the "out" animation starts, which
                // keeps the view active while it plays out. Showing sets it true at once.
                _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200)).Subscribe(_ => { VisibleProperty.SetValue(false); });
            }
        }
    }

    /// <summary>
    /// Holds the pending hide timer. It starts as Disposable.Empty so Dispose can always be called
    /// without a null check.
    /// </summary>
    System.IDisposable _animDisposable = Disposable.Empty;

    public Property<Animator> AnimatorProperty { get; } = new Property<Animator>();

    public Animator Animator
    {
        get { return AnimatorProperty.GetValue(); }
        set { AnimatorProperty.SetValue(value); }
    }

    public Property<bool> ReconnectBtnVisibleProperty { get; } = new Property<bool>();

    public bool ReconnectBtnVisible
    {
        get { return ReconnectBtnVisibleProperty.GetValue(); }
        set { ReconnectBtnVisibleProperty.SetValue(value); }
    }

    public Property<bool> ReconnectBtnActiveProperty { get; } = new Property<bool>();

    public bool ReconnectBtnActive
    {
        get { return ReconnectBtnActiveProperty.GetValue(); }
        set { ReconnectBtnActiveProperty.SetValue(value); }
    }


    public Property<string> DescriptionProperty { get; } = new Property<string>();

    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value); }
    }

    public Property<string> StatusProperty { get; } = new Property<string>();

    public string Status
    {
        get { return StatusProperty.GetValue(); }
        set { StatusProperty.SetValue(value); }
    }



    /// <summary>
    /// Gate for the state handler. The value can be set from outside but not read.
    /// </summary>
    public bool Activated { private get; set; }

    public int DisconnectionAmount { get; private set; }


    /// <summary>
    /// Runs on every client state change while subscribed, but acts only on the Disconnected state.
    /// Each branch below checks DisconnectedCause in turn, and the first match wins.
    /// </summary>
    void client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
    {
        // Events that arrive before activation are dropped, not held for later.
        if (!Activated)
        {
            return;
        }

        //We lost connection with master server, show notification
        if (e.Value == ClientState.Disconnected)
        {
            // A ban skips the description and button setup and hands control to the ban popup. Its
            // callback calls Reconnect, which reloads the Intro scene.
            if (_networkManager.Client.DisconnectedCause == DisconnectCause.Ban)
            {
                _banPopup.Show(BanPopup.BanType.UserBan, false, false, () =>
                {
                    Reconnect();
                });
                return;
            }

            if (_networkManager.Client.DisconnectedCause == DisconnectCause.InvalidAuthentication)
            {
                Logger.Log<LoadingConnectionLostContext>(Logger.Level.Error,
                    "ClientState.Disconnected, DisconnectCause.InvalidAuthentication (E2303)", true);
                // The support button opens a mail to support. It uses the Game Center ID and user
                // name when authenticated and falls back to the device identifier and device name
                // otherwise.
                _dialogPopup.Init(() =>
                {
                    string gcid = _gcManager.Authenticated ? _gcManager.GameCenterID : "Device id: " + SystemInfo.deviceUniqueIdentifier;
                    string userName = _gcManager.Authenticated ? _gcManager.UserName : "Device name: " + SystemInfo.deviceName;
                    MailController.MailToSupport(gcid, userName, "Account failure (E2303)", "Hello! \n Would you, please, help me to repair my account.");
                    return false;
                },  DialogPopup.ButtonColor.BLUE);
                _dialogPopup.Show("ERROR",
                    Language.Get("CONNECTION_INVALID_AUTH", "localization"), true,
                    Language.Get("SUPPORT", "localization"), null, false, false);
                return;
            }

            // Same support-mail flow as invalid authentication, with a different subject and body
            // and no error code in the log.
            if (_networkManager.Client.DisconnectedCause == DisconnectCause.UserTemporarilyUnavailable)
            {
                Logger.Log<LoadingConnectionLostContext>(Logger.Level.Error,
                    "ClientState.Disconnected, DisconnectCause.UserTemporarilyUnavailable", true);

                _dialogPopup.Init(() =>
                {
                    string gcid = _gcManager.Authenticated ? _gcManager.GameCenterID : "Device id: " + SystemInfo.deviceUniqueIdentifier;
                    string userName = _gcManager.Authenticated ? _gcManager.UserName : "Device name: " + SystemInfo.deviceName;
                    MailController.MailToSupport(gcid, userName, "Account review is too long", "Hello! \n Would you, please, finish a review of my account.");
                    return false;
                }, DialogPopup.ButtonColor.BLUE);
                _dialogPopup.Show("ERROR",
                    Language.Get("CONNECTION_ACCOUNT_REVIEW", "localization"), true,
                    Language.Get("SUPPORT", "localization"), null, false, false);
                return;
            }

            if (_networkManager.Client.DisconnectedCause == DisconnectCause.InvalidAuthenticationVersion)
            {
                Logger.Log<LoadingConnectionLostContext>(Logger.Level.Warning,
                    "ClientState.Disconnected, DisconnectCause.InvalidAuthenticationVersion (E2304)",
                    true);
                // The dialog button opens the URL from GetAppIosUrl.
                _dialogPopup.Init(() =>
                {
                    Application.OpenURL(FuseboxxManager.Instance.GetAppIosUrl());
                    return false;
                },  DialogPopup.ButtonColor.BLUE);
                _dialogPopup.Show("ERROR",
                    Language.Get("CONNECTION_NOT_VALID_VERSION", "localization"), true,
                    Language.Get("BTN_GET_UPDATE", "localization"), null, false, false);
                return;
            }

            // Both causes get the same E2301 text, although the log message names only
            // DisconnectByServer.
            if (_networkManager.Client.DisconnectedCause == DisconnectCause.DisconnectByServer
                ||
                _networkManager.Client.DisconnectedCause == DisconnectCause.ExceptionOnConnect)
            {
                Logger.Log<LoadingConnectionLostContext>(Logger.Level.Warning,
                    "ClientState.Disconnected, DisconnectCause.DisconnectByServer (E2301)", true);
                Description = Language.Get("CONNECTION_CANT_REACH_SRV", "localization") + " (E2301)\n" +
                              Language.Get("CONNECTION_CHECK_TRY_AGAIN", "localization");
            }
            else if (_networkManager.Client.DisconnectedCause == DisconnectCause.TimeoutDisconnect)
            {
                Logger.Log<LoadingConnectionLostContext>(Logger.Level.Warning,
                    "ClientState.Disconnected, DisconnectCause.TimeoutDisconnect (E2302)", true);
                Description = Language.Get("CONNECTION_DISCONNECTED_BY_TIMEOUT", "localization") + " " +
                              Language.Get("CONNECTION_CHECK_TRY_AGAIN", "localization");
            }
            else
            {
                // Any cause not matched above ends here with the plain unreachable-server text.
                Logger.Log<LoadingConnectionLostContext>(Logger.Level.Warning, "ClientState.Disconnected (E2305)", 
                                                         true);
                Description = Language.Get("CONNECTION_CANT_REACH_SRV", "localization");
            }

            // Reached by every disconnect cause that did not return early. Each one ends with the
            // reconnect button shown and active and the status set to disconnected.
            bool reconnectButtonState = true;
            ReconnectBtnActive = reconnectButtonState;
            ReconnectBtnVisible = reconnectButtonState;
            Status = Language.Get("CONNECTION_DISCONNECTED", "localization");

            // Cancels a pending internet-check timeout so it cannot later overwrite the
            // description set here with the timeout text.
            _checkInternetTimeoutDisposable.Dispose();
        }
    }

    /// <summary>
    /// Subscription to the connectivity stream, created when CheckNetworkConnection is enabled.
    /// </summary>
    System.IDisposable _checkInternetDisposable = Disposable.Empty;
    /// <summary>
    /// The 15-second timer started when internet loss is first seen. It is shared with the state
    /// handler, which cancels it.
    /// </summary>
    System.IDisposable _checkInternetTimeoutDisposable = Disposable.Empty;

    /// <summary>
    /// Write-only switch. True enables connectivity checks in the network manager and reacts to
    /// each "not connected" value. False disposes the subscription and timer and disables the
    /// checks.
    /// </summary>
    public bool CheckNetworkConnection
    {
        set
        {
            if (value)
            {
                //Enable check internet connection 
                _networkManager.EnableCheckInternetConnection = true;

                //Now check internet connection
                _checkInternetDisposable = _networkManager.IsInternetConnected
                                                          .Where(v => !v)
                                                          .Subscribe(_ =>
                                                          {
                                                                  Logger.Log<LoadingConnectionLostContext>(Logger.Level.Warning,
                                                                                                           "No internet connection  (E2306)", true);
                                                                  // Text is rewritten only while the popup is hidden.
                                                                  // If it is already visible, the loss is only logged.
                                                                  if (!Visible)
                                                                  {
                                                                      //Show popup with description
                                                                      Description = Language.Get("CONNECTION_CANT_REACH_SRV", "localization") + " (E2306)";
                                                                      Status = Language.Get("CONNECTION_TRY_TO_RECONNECT", "localization");

                                                                      bool reconnectButtonState = false;
                                                                      ReconnectBtnActive = reconnectButtonState;
                                                                      // While connectivity is being rechecked, the
                                                                      // reconnect button is hidden and inactive.
                                                                      ReconnectBtnVisible = reconnectButtonState;

                                                                      //Start check time, if we got longer connection loss - show disconnect popup
                                                                      _checkInternetTimeoutDisposable.Dispose();
                                                                      // Each new "not connected" value restarts the
                                                                      // window. For example, values at 0 s and 10 s make
                                                                      // the timer fire at 25 s, not at 15 s.
                                                                      _checkInternetTimeoutDisposable = Observable.Timer(TimeSpan.FromSeconds(15))
                                                                                                                  .Subscribe(__ =>
                                                                                                                  {
                                                                                                                      // Disposes its own handle first, so later disposals
                                                                                                                      // from the state handler or Destroy have nothing
                                                                                                                      // left to cancel.
                                                                                                                      _checkInternetTimeoutDisposable.Dispose();
                                                                                                                      Logger.Log<LoadingConnectionLostContext>(Logger.Level.Warning,
                                                                                                                               "Check network connection is too long. Show disconnection popup by timeout (E2302)", 
                                                                                                                               true);
                                                                                                                      Description = Language.Get("CONNECTION_DISCONNECTED_BY_TIMEOUT","localization") 
                                                                                                                            + " " + 
                                                                                                                            Language.Get("CONNECTION_CHECK_TRY_AGAIN","localization");
                                                                                                                      Status = Language.Get("CONNECTION_DISCONNECTED","localization");

                                                                                                                      bool reconnectButtonStateInsider = true;
                                                                                                                      ReconnectBtnActive = reconnectButtonStateInsider;
                                                                                                                      ReconnectBtnVisible = reconnectButtonStateInsider;
                                                                                                                  });
                                                                  }
                                                          });
                // Pushes true and notifies even if the value is already true. The Where filter
                // drops true for this subscription, so it does not trigger the no-connection path
                // here.
                _networkManager.IsInternetConnected.SetValueAndForceNotify(true);
            }
            else
            {
                _checkInternetDisposable.Dispose();
                _checkInternetTimeoutDisposable.Dispose();
                _networkManager.EnableCheckInternetConnection = false;
            }
        }
    }

    public bool CheckClientConnection
    {
        set
        {
            if (value)
            {
                // The flag prevents a second subscription, and the -= before += also removes any
                // earlier registration of the same handler. A duplicate would run the handler
                // twice and open two popups.
                if (!_stateChangedSubscribed) //unsubscribe before subscribe - don't need 2 pop-up
                {
                    _networkManager.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
                    _networkManager.Client.OnStateChangedHandler += client_OnStateChangedHandler;
                    _stateChangedSubscribed = true;
                }
            }
            else
            {
                // Enabling reads Client without a null check, so Client must exist when this is
                // set to true. Disabling skips everything when Client is null.
                if (_networkManager.Client != null)
                {
                    _networkManager.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
                    _stateChangedSubscribed = false;
                }
            }
        }
    }

    
    /// <summary>
    /// Logs a UI event, detaches AudioManager to the scene root at the origin with no rotation,
    /// stops background music and ambient sound, then loads the Intro scene.
    /// </summary>
    public void Reconnect()
    {
        
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Dialog_connectionlost, "reconnect");

        AudioManager.Instance.transform.parent = null;
        AudioManager.Instance.transform.position = Vector3.zero;
        AudioManager.Instance.transform.rotation = Quaternion.identity;

        AudioManager.Instance.StopPlayBackGroundMusic();
        AudioManager.Instance.StopPlayAmbSound();

        SceneManager.LoadScene("Intro");
    }


    /// <summary>
    /// Unsubscribes the state handler and disposes the hide timer, connectivity subscription and
    /// timeout. Disposing subscriptions that are already disposed or empty does nothing.
    /// </summary>
    public void Destroy()
    {
        CheckClientConnection = false;
        _animDisposable.Dispose();
        _checkInternetDisposable.Dispose();
        _checkInternetTimeoutDisposable.Dispose();
    }
}
