/*
 * Shows a ban notice for an account or chat ban through the popup queue, with a countdown and an
 * automatic close. Show reads the expiry through GetBanTime, builds the description text, starts a
 * one-second countdown and queues the popup. StartCloseTimer runs when visibility changes or the
 * game resumes, and it schedules the close once the time runs out; chat bans are also polled every
 * five seconds. The popup can leave the queue only after _canClose is set, by the caller or by one
 * of these timers, and the timeout callback runs only when _leftTime is zero or below.
 */
using EZData;
using QuaneRel.Socials;
using Ninject;
using System;
using UniRx;
using UnityClient;
using UnityEngine;
using QuaneRel.Utils;
using SA.Common.Pattern;
using Assets.Scripts.Contexts.MenuContext.Popup;

public class BanPopup : EZData.Context, IQueablePopup, IDisposable, IVisible
{
    public enum BanType
    {
        UserBan,
        ChatBan
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    private readonly Property<bool> _privateBtnOkVisibleProperty = new Property<bool>();
    private readonly Property<string> _privateMainBtnTextProperty = new Property<string>();
    private readonly Property<string> _privateDescriptionProperty = new Property<string>();

    private readonly GCManager _gcManager;
    private readonly IDisposable _applicationFocusDisposable = Disposable.Empty;
    private IDisposable _timerDisposable = Disposable.Empty;
    private IDisposable _closeDisposable = Disposable.Empty;
    private IDisposable _checkDisposable = Disposable.Empty;

    private INetworkManager NetworkManager { get { return global::NetworkManager.Instance; } }

    /// <summary>
    /// Show treats a null result as a ban that never ends, and DateTime.MaxValue counts as forever
    /// too because its year is past 2100. With no network client, or for a chat ban with no user,
    /// the result is MaxValue.
    /// </summary>
    private DateTime? GetBanTime(BanType banType)
    {
        if (NetworkManager == null || NetworkManager.Client == null)
            return DateTime.MaxValue;
        if (banType == BanType.UserBan)
        {
            // A null BanExpiration is returned as it is; otherwise 180 seconds are added, so an
            // expiry of 12:00:00 makes the popup count down to 12:03:00.
            var alreadyBaned = NetworkManager.Client.BanExpiration;
            if (alreadyBaned == null)
            {
                return NetworkManager.Client.BanExpiration;
            }
            return NetworkManager.Client.BanExpiration.Value.AddSeconds(180);

        }

        if (banType == BanType.ChatBan && NetworkManager.Client.User != null)
        {
            return NetworkManager.Client.User.DbEntity.LobbyGlobalChatBannedUntil;
        }

        return DateTime.MaxValue;
    }

    public BanPopup(ShadowPopup shadowPopup, GCManager gcManager)
    {
        _gcManager = gcManager;
        if (shadowPopup != null)
        {
            shadowPopup.Register(this);
        }

        VisibleProperty.OnChange += StartCloseTimer;
    }

    private BanType _banType;
    private DateTime? _banEndTime;
    private TimeoutDelegate _timeoutCallback;
    private string _description;
    private bool _forever;
    private double _leftTime;
    private bool _canClose;
    public delegate void TimeoutDelegate();

    public void Show(BanType banType, bool canClose, bool okButton, TimeoutDelegate timeoutCallback = null)
    {
        _banType = banType;
        _banEndTime = GetBanTime(banType);
        // Example: an expiry in year 9999, or a null expiry, sets _forever, which keeps
        // StartCountdown and the close timer from starting.
        _forever = _banEndTime == null || _banEndTime.Value.Year > 2100;
        _timeoutCallback = timeoutCallback;
        _canClose = canClose;
        BtnOkVisible = okButton;
        // With no OK button the main button reads as support, and OnMainButton opens the mail form
        // instead of closing.
        MainBtnText = !okButton ? Language.Get("SUPPORT") : Language.Get("DIALOG_OK");
        _description = banType == BanType.UserBan ? Language.Get("BAN_USER_DESCR") : Language.Get("BAN_CHAT_DESCR");
        _description += "\n\n" + (_forever ? Language.Get("BAN_IS_FOREVER") : Language.Get("BAN_IS_TEMP"));
        _description += "\n\n" + string.Format(Language.Get("ASK_SUPPORT"), PlayerPrefs.GetInt("userID", 0));
        // The assembled text is formatted once more, so a remaining {0} placeholder shows "..."
        // until StartCountdown puts the remaining time there.
        Description = string.Format(_description, "...");
        // Removing the handler before adding it keeps a single subscription when Show runs again
        // or after the constructor has already added it; the same holds for OnGamePause below.
        VisibleProperty.OnChange -= StartCloseTimer;
        VisibleProperty.OnChange += StartCloseTimer;
        StartCountdown();
        ShowPopup();
        NetworkManager.OnGamePause -= OnGamePause;
        NetworkManager.OnGamePause += OnGamePause;
    }

    private void OnGamePause(bool pause)
    {
        if (!pause)
        {
            StartCountdown();
            StartCloseTimer();
        }
    }

    private void StartCountdown()
    {
        _timerDisposable.Dispose();
        if (_forever || NetworkManager == null)
        {
            return;
        }
        // The remaining time is taken once from server time and then lowered by one each second;
        // OnGamePause calls this again on resume, so the count is resynced after a pause. Example:
        // an end 90 seconds after ServerUtcNow shows 90 seconds, then 89, and so on.
        _leftTime = _banEndTime.Value.Subtract(NetworkManager.Client.ServerUtcNow).TotalSeconds;
        Description = string.Format(_description, TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime)));
        _timerDisposable = Observable.Interval(TimeSpan.FromSeconds(1))
            .Subscribe(_ =>
            {
                _leftTime -= 1.0d;
                // While hidden, ticks still lower _leftTime; only the text update is skipped.
                if (Visible)
                {
                    Description = string.Format(_description, TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime)));
                }
            });
    }

    private void StartCloseTimer()
    {
        _checkDisposable.Dispose();
        // For a chat ban the popup closes as soon as GetBanTime returns null, which happens once
        // the user's chat-ban time is cleared; _leftTime is set below zero so the timeout callback
        // also runs.
        if (_banType == BanType.ChatBan)
        {
            _checkDisposable = Observable.Interval(TimeSpan.FromSeconds(5))
                .Where(b => GetBanTime(_banType) == null)
                .Subscribe(_ =>
                {
                    _leftTime = -10;
                    _canClose = true;
                    ClosePopup();
                });
        }

        _closeDisposable.Dispose();
        if (_forever)
        {
            return;
        }
        // A ban that is already over gives a zero delay. After the delay _leftTime is set below
        // zero and a further two-second timer enables closing; that inner timer replaces
        // _closeDisposable, so disposing it later cancels the pending close.
        _closeDisposable = Observable.Timer(TimeSpan.FromSeconds(_leftTime > 0 ? _leftTime : 0))
            .Subscribe(_ =>
            {
                _leftTime = -10;
                _closeDisposable = Observable.Timer(TimeSpan.FromSeconds(2))
                .Subscribe(__ =>
                {
                    _canClose = true;
                    ClosePopup();
                });
            });
    }

    public void OnMainButton()
    {
        if (BtnOkVisible)
        {
            ClosePopup();
        }
        else
        {
            OnSupport();
        }
    }

    public void OnSupport()
    {
        // The nickname comes from the user's database entity, else from the GC id text when
        // _gcManager reports authenticated, else it stays empty.
        string nick = string.Empty;
        if (NetworkManager.Client.User == null || NetworkManager.Client.User.DbEntity == null)
        {
            if (_gcManager != null)
            {
                nick = !_gcManager.Authenticated ? string.Empty : "GC id: " + _gcManager.GameCenterID;
            }
        }
        else
        {
            nick = NetworkManager.Client.User.DbEntity.Nickname;
        }

        InternalSupport(nick);
    }

    protected void InternalSupport(string nickname)
    {
        var version = Application.version;
        string email = "support@publisher.example";
        // The mail subject carries the nickname and Application.version, and the body ends with
        // the nickname.
        string subject = "Heroes Rage Problem - " + nickname + " - " + version;
        string body = "*insert problem here*<br><br><br>Thanks, " + nickname + ".";
        Singleton<IOSSocialManager>.Instance.SendMail(subject, body, email);
    }

    [Inject]
	public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// A ban popup shown while another ban popup is current goes in through AddFirst; every other
    /// case appends it with AddToQueue.
    /// </summary>
    public void ShowPopup()
    {
        if (PopupQueue.CurrentPopup is BanPopup)
        {
            PopupQueue.AddFirst(this);
        }
        else
        {
            PopupQueue.AddToQueue(this);
        }
    }

    public void ClosePopup()
    {
        // Without _canClose the call does nothing, so a popup shown with canClose false stays
        // until a timer sets the flag.
        if (_canClose)
        {
            _closeDisposable.Dispose();
            _checkDisposable.Dispose();
            VisibleProperty.OnChange -= StartCloseTimer;
            NetworkManager.OnGamePause -= OnGamePause;
            PopupQueue.RemoveFromQueue(this);
            // Closing by hand before the time runs out skips the callback, because _leftTime is
            // still positive.
            if (_timeoutCallback != null && _leftTime <= 0)
            {
                _timeoutCallback();
            }
        }
    }

    public void Dispose()
    {
        // Releases handlers and timers but leaves the queue alone and never invokes the timeout
        // callback.
        VisibleProperty.OnChange -= StartCloseTimer;
        NetworkManager.OnGamePause -= OnGamePause;
        _applicationFocusDisposable.Dispose();
        _timerDisposable.Dispose();
        _closeDisposable.Dispose();
        _checkDisposable.Dispose();
    }

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public Property<bool> BtnOkVisibleProperty
    {
        get { return _privateBtnOkVisibleProperty; }
    }

    public bool BtnOkVisible
    {
        get { return BtnOkVisibleProperty.GetValue(); }
        set { BtnOkVisibleProperty.SetValue(value, false); }
    }

    public Property<string> MainBtnTextProperty
    {
        get { return _privateMainBtnTextProperty; }
    }

    public string MainBtnText
    {
        get { return MainBtnTextProperty.GetValue(); }
        set { MainBtnTextProperty.SetValue(value, false); }
    }

    public Property<string> DescriptionProperty
    {
        get { return _privateDescriptionProperty; }
    }

    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value, false); }
    }
}
