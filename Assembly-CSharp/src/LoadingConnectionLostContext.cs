using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Socials;
using Ninject;
using System;
using UniRx;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingConnectionLostContext : EZData.Context, IDestoyable
{

    public readonly EZData.VariableContext<BanPopup> BanPopupEzVariableContext = new EZData.VariableContext<BanPopup>(null);
    public readonly EZData.VariableContext<DialogPopup> DialogPopupEzVariableContext = new EZData.VariableContext<DialogPopup>(null);
    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();
    private readonly EZData.Property<bool> _privateReconnectBtnVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<bool> _privateReconnectBtnActiveProperty = new EZData.Property<bool>();
    private readonly EZData.Property<string> _privateDescriptionProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateStatusProperty = new EZData.Property<string>();
    private readonly GCManager _gcManager;

    private bool _stateChangedSubscribed;

    private IDisposable _animDisposable = Disposable.Empty;
    private IDisposable _checkInternetDisposable = Disposable.Empty;
    private IDisposable _checkInternetTimeoutDisposable = Disposable.Empty;

    public LoadingConnectionLostContext(GCManager gcManager)
    {
        _gcManager = gcManager;
        _gcManager.Init();
    }

    public EZData.Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set
        {
            _animDisposable.Dispose();

            if (value)
            {
                VisibleProperty.SetValue(true, false); // notify because of one property is monitored twice in view, so if animator is null we need at notify before assigning animator in setter  
                Animator.SetBool("out", false);
                Animator.SetBool("in", true);
            }
            else
            {
                Animator.SetBool("in", false);
                Animator.SetBool("out", true);

                // Wait until animation finished
                _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200))
                    .Subscribe(_ => { VisibleProperty.SetValue(false, false); });
            }
        }
    }

    public EZData.Property<Animator> AnimatorProperty
    {
        get { return _privateAnimatorProperty; }
    }

    public Animator Animator
    {
        get { return AnimatorProperty.GetValue(); }
        set { AnimatorProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> ReconnectBtnVisibleProperty
    {
        get { return _privateReconnectBtnVisibleProperty; }
    }

    public bool ReconnectBtnVisible
    {
        get { return ReconnectBtnVisibleProperty.GetValue(); }
        set { ReconnectBtnVisibleProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> ReconnectBtnActiveProperty
    {
        get { return _privateReconnectBtnActiveProperty; }
    }

    public bool ReconnectBtnActive
    {
        get { return ReconnectBtnActiveProperty.GetValue(); }
        set { ReconnectBtnActiveProperty.SetValue(value, false); }
    }

    public EZData.Property<string> DescriptionProperty
    {
        get { return _privateDescriptionProperty; }
    }

    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value, false); }
    }

    public EZData.Property<string> StatusProperty
    {
        get { return _privateStatusProperty; }
    }

    public string Status
    {
        get { return StatusProperty.GetValue(); }
        set { StatusProperty.SetValue(value, false); }
    }

    [Inject]
    public BanPopup BanPopup
    {
        get { return BanPopupEzVariableContext.Value; }
        set { BanPopupEzVariableContext.Value = value; }
    }

    [Inject]
    public DialogPopup DialogPopup
    {
        get { return DialogPopupEzVariableContext.Value; }
        set { DialogPopupEzVariableContext.Value = value; }
    }

    public bool Activated { private get; set; }

    public int DisconnectionAmount { get; private set; }

    private void client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
    {
        if (!Activated)
            return;

        if (e.Value == ClientState.Disconnected)
        {
            if (NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.Ban)
                BanPopup.Show(BanPopup.BanType.UserBan, false, false,
                    () => { Reconnect(); });
            else if (NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.InvalidAuthentication)
            {
                SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Error, "ClientState.Disconnected, DisconnectCause.InvalidAuthentication (E2303)", muteUnity: true);
                DialogPopup.Init(() =>
                {
                    var gcId = !_gcManager.Authenticated ? "Device id: " + SystemInfo.deviceUniqueIdentifier : _gcManager.GameCenterID;
                    var nickname = !_gcManager.Authenticated ? "Device name: " + SystemInfo.deviceName : _gcManager.UserName;
                    MailController.MailToSupport(gcId, nickname , "Account failure (E2303)", "Hello! \n Would you, please, help me to repair my account.");
                    return false;
                }, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CONNECTION_INVALID_AUTH"), true, Language.Get("SUPPORT"));
            }
            else if (NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.UserTemporarilyUnavailable)
            {
                SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Error, "ClientState.Disconnected, DisconnectCause.UserTemporarilyUnavailable", muteUnity: true);
                DialogPopup.Init(() =>
                {
                    var gcId = !_gcManager.Authenticated ? "Device id: " + SystemInfo.deviceUniqueIdentifier : _gcManager.GameCenterID;
                    var nickname = !_gcManager.Authenticated ? "Device name: " + SystemInfo.deviceName : _gcManager.UserName;
                    MailController.MailToSupport(gcId, nickname, "Account review is too long", "Hello! \n Would you, please, finish a review of my account.");
                    return false;
                }, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CONNECTION_ACCOUNT_REVIEW"), true, Language.Get("SUPPORT"));
            }
            else if (NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.InvalidAuthenticationVersion)
            {
                SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Warning, "ClientState.Disconnected, DisconnectCause.InvalidAuthenticationVersion (E2304)", muteUnity: true);
                DialogPopup.Init(() =>
                {
            #if UNITY_ANDROID
                    Application.OpenURL(FuseboxxManager.Instance.GetAppAndroidUrl());
            #else
                    Application.OpenURL(FuseboxxManager.Instance.GetAppIosUrl());
            #endif
                    return false;
                }, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CONNECTION_NOT_VALID_VERSION"), true, Language.Get("BTN_GET_UPDATE"));
            }
            else if (NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.DisconnectByServer ||
                     NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.DisconnectByServerUserLimit)
            {
                SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Warning, "ClientState.Disconnected, DisconnectCause.DisconnectByServer (E2301)", muteUnity: true);
                Description = Language.Get("CONNECTION_CANT_REACH_SRV") + " (E2301)\n" +
                              Language.Get("CONNECTION_CHECK_TRY_AGAIN");
            }
            else if (NetworkManager.Instance.Client.DisconnectedCause == DisconnectCause.TimeoutDisconnect)
            {
                SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Warning, "ClientState.Disconnected, DisconnectCause.TimeoutDisconnect (E2302)", muteUnity: true);
                Description = Language.Get("CONNECTION_DISCONNECTED_BY_TIMEOUT") + " " +
                              Language.Get("CONNECTION_CHECK_TRY_AGAIN");
            }
            else
            {
                SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Warning, "ClientState.Disconnected (E2305)", muteUnity: true);
                Description = Language.Get("CONNECTION_CANT_REACH_SRV");
            }

            LoadingManager.singleton.Context.SupportBtnVisible = true;
            
            Visible = true;
            ReconnectBtnVisible = ReconnectBtnActive = true;
            Status = Language.Get("CONNECTION_DISCONNECTED");
            _checkInternetTimeoutDisposable.Dispose();
        }
        else if (NetworkManager.Instance.IsInternetConnected.Value)
            Visible = false;
    }

    public bool CheckNetworkConnection
    {
        set
        {
            if (value)
            {
                NetworkManager.Instance.EnableCheckInternetConnection = true;
                _checkInternetDisposable = NetworkManager.Instance.IsInternetConnected
                    .Where((v) => !v)
                    .Subscribe(_ =>
                        {
                            SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Warning, "No internet connection  (E2306)", muteUnity: true);

                            if (!Visible)
                            {
                                Description = Language.Get("CONNECTION_CANT_REACH_SRV") + " (E2306)";
                                Status = Language.Get("CONNECTION_TRY_TO_RECONNECT");
                                ReconnectBtnActive = ReconnectBtnVisible = false;
                                Visible = true;
                                _checkInternetTimeoutDisposable.Dispose();
                                _checkInternetTimeoutDisposable = Observable.Timer(TimeSpan.FromSeconds(15))
                                .Subscribe(__ =>
                                {
                                    _checkInternetTimeoutDisposable.Dispose();
                                    SimpleLogger.Logger.Log<LoadingConnectionLostContext>(SimpleLogger.Logger.Level.Warning, "Check network connection is too long. Show disconnection popup by timeout (E2302)", muteUnity: true);
                                    Description = Language.Get("CONNECTION_DISCONNECTED_BY_TIMEOUT") + " " + Language.Get("CONNECTION_CHECK_TRY_AGAIN");
                                    Status = Language.Get("CONNECTION_DISCONNECTED");
                                    ReconnectBtnActive = ReconnectBtnVisible = true;
                                });
                            }
                        }
                    );

                NetworkManager.Instance.IsInternetConnected.SetValueAndForceNotify(true);
            }
            else
            {
                _checkInternetDisposable.Dispose();
                _checkInternetTimeoutDisposable.Dispose();
                NetworkManager.Instance.EnableCheckInternetConnection = false;
                if (NetworkManager.Instance.Client != null && NetworkManager.Instance.Client.State != ClientState.Disconnected)
                    Visible = false;
            }
        }
    }

    public bool CheckClientConnection
    {
        set
        {
            if (value)
            {
                if (!_stateChangedSubscribed)
                {
                    NetworkManager.Instance.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
                    NetworkManager.Instance.Client.OnStateChangedHandler += client_OnStateChangedHandler;
                    _stateChangedSubscribed = true;
                }
            }
            else // Unsubscribe
            {
                if (NetworkManager.Instance.Client != null)
                {
                    NetworkManager.Instance.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
                    _stateChangedSubscribed = false;
                }
            }
        }
    }

    public void Reconnect()
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Dialog_connectionlost, "reconnect");
        
        Visible = false;
        
        AudioManager.Instance.transform.parent = null;
        AudioManager.Instance.transform.position = Vector3.zero;
        AudioManager.Instance.transform.rotation = Quaternion.identity;
        AudioManager.Instance.StopPlayBackGroundMusic();
        AudioManager.Instance.StopPlayAmbSound();

        SceneManager.LoadScene("Intro");
    }

    public void Destroy()
    {
        CheckClientConnection = false;
        _animDisposable.Dispose();
        _checkInternetDisposable.Dispose();
        _checkInternetTimeoutDisposable.Dispose();
    }
}
