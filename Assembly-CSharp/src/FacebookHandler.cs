/*
 * Runs the Facebook sign-in, account linking, connection bonus and screenshot sharing flows for
 * the game client. Login shows a confirmation popup. On confirm the plugin login starts, and the
 * plugin's finished callback polls every 20 frames until the network client is authenticated. It
 * then links the Facebook id to the server account and waits for the connection bonus. Each flow
 * ends through OnBonusAfterLogin or OnLoginCancelled, and the constructor hooks private handlers
 * onto both that run a deferred share or drop it. ShareScreen can start a login with publish
 * rights first; DoShare then lowers anti-aliasing, captures the screen and posts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Shared;
using QuaneRel.Socials;
using QuaneRel.Utils;
using Ninject;
using SimpleLogger;
using UniRx;
using UnityEngine;
using UnityClient;
using EZData;

public class FacebookHandler : IDisposable
{
    /// <summary>
    /// Raised once the server accepts the Facebook id link, before the first-login check runs.
    /// </summary>
    public Action OnSetFacebook;
    /// <summary>
    /// Raised with true only after the bonus dialog has been closed, and with false when a flow
    /// ends without showing it; the constructor adds OnLoginFlowSuccess, so every raise also clears
    /// WaitingBonusNow and hides the loading bar.
    /// </summary>
    public Action<bool> OnBonusAfterLogin;
    public Action OnLoginCancelled;
    /// <summary>
    /// Set to true when SetFacebook sends the link request and cleared by OnLoginFlowSuccess.
    /// </summary>
    public bool WaitingBonusNow { get; private set; }

    [Inject]
    public DialogPopup DialogPopup { get; set; }

    [Inject]
    public FBLoginPopup FBLoginPopup { get; set; }

    [Inject]
    public CollectedPopup CollectedPopup { get; set; }

    [Inject]
    public AccountManagement AccountManagement { get; set; }

    [Inject]
    public LoadingBarContext LoadingBar { get; set; }

    private readonly INetworkManager _networkManager;
    private readonly FacebookService _facebookService;
    private readonly GCManager _gcManager;

    /// <summary>
    /// Permission mode for the next plugin login; Login overwrites it on every call.
    /// </summary>
    private bool _fbLoginReadOnly = true;
    private bool _fbLoginReadLike;
    /// <summary>
    /// Set when SignInPressed pauses network updates; OnPluginLogin turns updates back on only when
    /// this is set.
    /// </summary>
    private bool _networkDisabled;
    private bool _gotFBBonus;
    /// <summary>
    /// Set by ShareScreen when a login with publish rights must happen first, so OnLoginFlowSuccess
    /// knows to call DoShare afterwards.
    /// </summary>
    private bool _shareAfterLogin;
    private ShareDelegate _shareCallback;
    /// <summary>
    /// Holds the current 20-frame connection poll; it starts as Disposable.Empty so it can be
    /// disposed before the first poll is assigned.
    /// </summary>
    private IDisposable _checkConnectDisposable = Disposable.Empty;
    /// <summary>
    /// Holds the 4-second bonus fallback timer; Clear cancels it and leaves the container reusable,
    /// while Dispose is only called on teardown.
    /// </summary>
    private CompositeDisposable _headerCtrlDisposable = new CompositeDisposable();
    /// <summary>
    /// Computed at sign-in and used to pick the bonus dialog text.
    /// </summary>
    private bool _noArcher = true;
    private IDisposable _shareDisposable = Disposable.Empty;
    /// <summary>
    /// Anti-aliasing level saved by DoShare and restored once the capture coroutine ends.
    /// </summary>
    private int _aaliasing;

    public FacebookHandler(INetworkManager networkManager, FacebookService facebookService, GCManager gcManager)
    {
        this._networkManager = networkManager;
        this._facebookService = facebookService;
        this._gcManager = gcManager;

        // Plugin login and logout results drive the whole flow, so these handlers are removed
        // again in Dispose.
        _facebookService.OnLoginFinished += OnPluginLogin;
        _facebookService.OnLogoutFinished += OnPluginLogout;
        OnBonusAfterLogin += OnLoginFlowSuccess;
        OnLoginCancelled += OnLoginFlowCancelled;
    }

    private void OnLoginFlowSuccess(bool gotBonus)
    {
        WaitingBonusNow = false;
        LoadingBar.SetLoading(false);
        if (_shareAfterLogin)
        {
            _shareAfterLogin = false;
            DoShare();
        }
    }

    private void OnLoginFlowCancelled()
    {
        _shareAfterLogin = false;
        _shareCallback = null;
    }

    /// <summary>
    /// Syncs with the plugin's state at startup: a live session takes the same path as a fresh
    /// login, otherwise the server link is reset and the flow ends with no bonus.
    /// </summary>
    public void LaunchHandler()
    {
        if (_facebookService.IsLoggedIn)
            OnPluginLogin(true);
        else
        {
            OnPluginLogout();
            if (OnBonusAfterLogin != null)
                OnBonusAfterLogin(false);
        }

    }

    public void SetFacebook()
    {
        if (!_facebookService.UserId.HasValue)
        {
            Logger.Log("Can't set facebook: fb sdk plugin error: user id == NULL");
            return;
        }
        Logger.Log("Set non-verified FB id from the plugin value");

        // Make sure we're not trying to change the verified FB account id
        if ((_networkManager.Client.User.DbEntity.FacebookIdVerified ?? 0) == 0
            && (_networkManager.Client.User.DbEntity.FacebookId ?? 0) != _facebookService.UserId.Value)
        {
            bool first_login = !PlayerPrefs.HasKey(_networkManager.Client.User.DbEntity.Id + "_fb_never_login");
            // Set before the request is sent; only OnLoginFlowSuccess clears it.
            WaitingBonusNow = true;
            _networkManager.Client.MasterService.SetFacebook(_facebookService.UserId.Value, new long[0])
                .OnReceived += res =>
                {
                    if (!res.HasResult || !res.Result)
                    {
                        Logger.Log(Logger.Level.Error, "SetFacebook id " + _facebookService.UserId.Value + " failed (E1401)");
                        return;
                    }

                    ("SetFacebook: result, " + _facebookService.UserId.Value).Log();
                    if (OnSetFacebook != null)
                        OnSetFacebook();
                    // The FIRST_FB_LOGIN key in server storage marks the first link for the
                    // account, so tracking and the achievement run only when it is missing; a
                    // missing result or a null dictionary skips all of it.
                    _networkManager.Client.MasterService.ClientStorageService.RetrieveAll(new string[] { "FIRST_FB_LOGIN" }).OnReceived += data =>
                    {
                        if (data.HasResult && data.Result != null && !data.Result.ContainsKey("FIRST_FB_LOGIN"))
                        {
                            // FuseboxxManager track
                            FuseboxxManager.Instance.EventHadnler.RegisterLoginToFB(_networkManager.Client.User.DbEntity);

                            // GameCircle acievement
                            _gcManager.SubmitAchievement(Application.bundleIdentifier + ".facebookloggedin", 100, true);

                            // The value is a single zero byte; only whether the key exists is
                            // checked.
                            Dictionary<string, byte[]> storage = new Dictionary<string, byte[]>()
                            {
                                {"FIRST_FB_LOGIN", new byte[1]}
                            };
                            _networkManager.Client.MasterService.ClientStorageService.StoreAll(storage);
                        }
                    };
                };
        }
    }

    private void SetFBOff()
    {
        Logger.Log("Set FB id to default");

        // Make sure we're not trying to change the verified FB account id
        if ((_networkManager.Client.User.DbEntity.FacebookIdVerified ?? 0) == 0
            && _networkManager.Client.User.DbEntity.FacebookId != null)
        {
            _networkManager.Client.MasterService.ResetFacebook()
                .OnReceived += res =>
                {
                    if (!res.HasResult || !res.Result)
                    {
                        Logger.Log(Logger.Level.Error, "set facebook OFF failed (E1402)");
                        return;
                    }

                };
        }
    }

    public void Login(bool readOnly, bool readLike = false)
    {
        Logger.Log("Login, readonly rights: " + readOnly);
        // Removing before adding keeps exactly one subscription across repeated Login calls; the
        // popup close handler below uses the same pattern.
        _networkManager.Client.MasterService.OnReceivedFacebookConnectionBonus -= OnReceivedFacebookConnectionBonus;
        _networkManager.Client.MasterService.OnReceivedFacebookConnectionBonus += OnReceivedFacebookConnectionBonus;
        _fbLoginReadOnly = readOnly;
        _fbLoginReadLike = readLike;
        FBLoginPopup.OnClose -= FBLoginPopup_OnClose;
        FBLoginPopup.OnClose += FBLoginPopup_OnClose;
        FBLoginPopup.ShowPopup();
    }

    void FBLoginPopup_OnClose(bool result)
    {
        // Unsubscribes first so a later close of the shared popup does not re-enter this flow.
        FBLoginPopup.OnClose -= FBLoginPopup_OnClose;
        if (result)
            SignInPressed();
        else
            CancelLoginPressed();
    }

    bool SignInPressed()
    {
        // True when no character has the Archer class id.
        _noArcher = _networkManager.Client.User.DbEntity.Characters.FirstOrDefault(res => res.PublicInfo.ClassId == (int)CharacterType.Archer) == null;

        // Network updates are paused while the plugin login runs; OnPluginLogin turns them back
        // on.
        _networkDisabled = true;
        NetworkManager.Instance.EnableUpdate = false;
        LoadingBar.SetLoading(true);
        _facebookService.Login(_fbLoginReadOnly, _fbLoginReadLike);
        return true;
    }

    bool CancelLoginPressed()
    {
        if (OnLoginCancelled != null)
            OnLoginCancelled();
        return true;
    }

    private void OnPluginLogin(bool success)
    {
        Logger.Log("OnFBLogin");
        if (_networkDisabled)
            NetworkManager.Instance.EnableUpdate = true;
        if (success)
        {
             _checkConnectDisposable.Dispose();
            // Polls every 20 frames until the client is back in Authenticated state, since linking needs a
            // live connection after the plugin returns. The old poll is disposed first so two
            // never run at once.
            _checkConnectDisposable = UniRx.Observable.IntervalFrame(20, UniRx.FrameCountType.Update).Subscribe(_ =>
             {
                 // The poll disposes its own subscription on success, so ApplyFBAfterLogin runs
                 // once per login.
                 if (_networkManager.Client != null && _networkManager.Client.State == ClientState.Authenticated)
                 {
                     this.Log("Connection OK");
                     _checkConnectDisposable.Dispose();
                     LoadingBar.SetLoading(false);
                     ApplyFBAfterLogin();
                 }
             });
        }
        else
        {
            // A failed plugin login ends the flow through the same cancellation path as the
            // popup's cancel button.
            LoadingBar.SetLoading(false);
            if (OnLoginCancelled != null)
                OnLoginCancelled();
        }
    }

    private void OnPluginLogout()
    {
        Logger.Log("OnFBLogout");
        _checkConnectDisposable.Dispose();
        // The Where filter skips frames with no client; once the client is authenticated the
        // server link is reset once and polling stops.
        _checkConnectDisposable = UniRx.Observable.IntervalFrame(20, UniRx.FrameCountType.Update).Where(ok => _networkManager.Client != null).Subscribe(_ =>
        {
            if (_networkManager.Client.State == ClientState.Authenticated)
            {
                this.Log("Connection OK");
                _checkConnectDisposable.Dispose();
                SetFBOff();
            }
        });
    }

    private void ApplyFBAfterLogin()
    {
        LoadingBar.SetLoading(true);
        SetFacebook();
        // When the reward is still pending, the server's bonus event is given 4 seconds;
        // OnReceivedFacebookConnectionBonus clears this timer, so false is raised only if the
        // event does not come in time.
        if (!_networkManager.Client.User.DbEntity.FbConnectionRewardReceived)
        {
            _headerCtrlDisposable.Clear();
            UniRx.Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                SetHeaderAutomatic();
                _headerCtrlDisposable.Clear();
                if (OnBonusAfterLogin != null)
                    OnBonusAfterLogin(false);
            }).AddTo(_headerCtrlDisposable);
        }
        else
        {
            if (OnBonusAfterLogin != null)
                OnBonusAfterLogin(false);
        }
    }

    private void OnReceivedFacebookConnectionBonus(QuaneRelClient sender, EventArgs args)
    {
        Logger.Log("OnReceivedFacebookConnectionBonus");
        Logger.Log("FB bonus is scheduled to show");
        // Cancels the 4-second fallback, so the flow ends through the dialog close with true
        // instead of false.
        _headerCtrlDisposable.Clear();
        ShowFBBonus();
    }

    private void ShowFBBonus()
    {
        Logger.Log("ShowFBBonus");
        LoadingBar.SetLoading(false);
        DialogPopup.Init(() =>
        {
            int goldBonus = _networkManager.Client.StaticData.FacebookConnectionGoldBonus;
            var cpsItems = new CollectedItemInfo(CollectedPopup.Item.Crystals,
                RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals), "+ " + goldBonus);

            // Subscribed inside the dialog's init callback; OnFBBonusCollected removes it again
            // when the dialog hides.
            DialogPopup.VisibleProperty.OnChange += OnFBBonusCollected;
            return true;
        }, DialogPopup.ButtonColor.GREEN);

        DialogPopup.Show(Language.Get("SUCCESS", "localization"),
            Language.Get("FB_YOU_HAVE_SIGNED", "localization") + "\n" +
            (!_noArcher
                ? Language.Get("FB_INSPIRE_SMALL_GIFT", "localization")
                : Language.Get("FB_INSPIRE_FEW_GEMS", "localization")) + "\n" +
            (!_noArcher ? string.Empty : Language.Get("FB_ARCHER_UNLOCKED", "localization")), true,
            "REWARD_COLLECT");
    }

    private void OnFBBonusCollected()
    {
        // The handler fires on every visibility change, so it waits for the hide, then
        // unsubscribes so true is raised only once.
        if (DialogPopup.Visible)
            return;
        DialogPopup.VisibleProperty.OnChange -= OnFBBonusCollected;
        if (OnBonusAfterLogin != null)
            OnBonusAfterLogin(true);
    }

    private void SetHeaderAutomatic()
    {
    }

    /// <summary>
    /// Opens the game's Facebook page in the external browser.
    /// </summary>
    public void Like()
    {
        Application.OpenURL("https://www.facebook.com/examplegamepage");
    }

    public delegate void ShareDelegate(bool result);

    public void ShareScreen(ShareDelegate callback = null)
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Match_results, "share");

        // The callback is stored and kept across a login, and is invoked and cleared when the post
        // completes.
        _shareCallback = callback;
        if (!_facebookService.IsLoggedIn || !_facebookService.CanPublish)
        {
            this.Log("Login to FB to share");
            // Logs in with publish rights (readOnly false); OnLoginFlowSuccess sees this flag and
            // calls DoShare once the flow ends.
            _shareAfterLogin = true;
            Login(false);
            return;
        }

        DoShare();
    }

    private void DoShare()
    {
        // Checked again because a finished login may still lack publish rights; in that case it
        // returns without posting and without calling the callback.
        if (!_facebookService.IsLoggedIn || !_facebookService.CanPublish)
        {
            this.Log(String.Format("Halt fb share: login {0}, post-rights {1}", _facebookService.IsLoggedIn, _facebookService.CanPublish));
            return;
        }

        this.Log("Do fb share: preparing the screen...");
        _aaliasing = QualitySettings.antiAliasing;
        // Anti-aliasing is turned off, then the capture waits two Update frames so at least one
        // frame renders with the new setting.
        QualitySettings.antiAliasing = 0;
        Observable.TimerFrame(2, FrameCountType.Update).Subscribe(_ =>
        {
            // Any earlier share coroutine is disposed before a new one starts.
            _shareDisposable.Dispose();
            _shareDisposable =
                Observable.FromCoroutine(() => _DoShare(), false)
                    .Subscribe(__ =>
                    {
                        // With publishEveryYield false, FromCoroutine emits once when the
                        // coroutine ends, which is when the saved anti-aliasing level is put back.
                        _shareDisposable.Dispose();
                        QualitySettings.antiAliasing = _aaliasing;
                    });
        });
    }

    private IEnumerator _DoShare()
    {
        // ReadPixels reads the current render target, so the capture waits until rendering for
        // this frame has finished.
        yield return new WaitForEndOfFrame();
        this.Log("Encode a picture to share");
        var width = Screen.width;
        var height = Screen.height;
        // RGB24 with no mipmaps: a screen-sized image without alpha.
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);

        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        this.LoadingBar.SetLoading(true);
        LoadingBar.Info = "Sharing...";
        tex.Apply();
        byte[] screenshot = tex.EncodeToPNG();
        var wwwForm = new WWWForm();
        // Time.time makes each file name differ, for example "Match results_12.5.png".
        var picName = "Match results_" + Time.time + ".png";
        wwwForm.AddBinaryData("image", screenshot, picName);
        wwwForm.AddField("name", "Hey guys! Check out my battle results!");

        this.Log("Post a screenshot");

        // Posts the PNG and its caption as a photo of the signed-in user through the Graph API.
        Facebook.Unity.FB.API("me/photos", Facebook.Unity.HttpMethod.POST, resp =>
        {
            this.Log(String.Format("Screen share result: error {0}, cancelled {1}",
            !string.IsNullOrEmpty(resp.Error) ? resp.Error : "FALSE", resp.Cancelled));
            this.LoadingBar.SetLoading(false);

            // An error shows a red dialog and success shows a green one; a cancelled post shows no
            // dialog.
            if (!string.IsNullOrEmpty(resp.Error))
            {
                DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                DialogPopup.Show(Language.Get("ERROR", "localization"), Language.Get("FB_SHARING_ERROR", "localization"));
            }
            else if (!resp.Cancelled)
            {
                DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                DialogPopup.Show(Language.Get("SUCCESS", "localization"), Language.Get("FB_SHARING_SUCCESS", "localization"));
            }

            // Reports true only when there was no error and no cancel, then clears the callback so
            // it runs once.
            if (_shareCallback != null)
                _shareCallback(string.IsNullOrEmpty(resp.Error) && !resp.Cancelled);
            this._shareCallback = null;
        }, wwwForm);
    }

    /// <summary>
    /// Detaches the plugin and server handlers and stops the pending poll, bonus timer and share
    /// coroutine.
    /// </summary>
    public void Dispose()
    {
        _facebookService.OnLoginFinished -= OnPluginLogin;
        _facebookService.OnLogoutFinished -= OnPluginLogout;
        _networkManager.Client.MasterService.OnReceivedFacebookConnectionBonus -= OnReceivedFacebookConnectionBonus;
        _headerCtrlDisposable.Dispose();
        _checkConnectDisposable.Dispose();
        _shareDisposable.Dispose();
    }
}
