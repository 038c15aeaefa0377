/*
 * Runs the pot bonus widget. It decides whether pot coins can be claimed today, animates the shown
 * amount from a value remembered in PlayerPrefs toward the server value, and counts down to the
 * next claim day. Initialize sets the labels, starts the countdown and hooks Show to
 * OnForgottenPotChecked. Show therefore first runs when CheckForgottenPot raises that event or, on
 * its dialog path, when the collected popup closes. DoCollect asks the server to collect, then
 * resets stored values and restarts the countdown, and OnCollected reruns Show. PlayerPrefs keys
 * built from the user id carry the last shown value and the last restored day between sessions.
 */
using System;
using UnityEngine;
using QuaneRel;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using Ninject.Parameters;
using SimpleLogger;
using Tutorial;
using UI.Menu.Score;
using UnityClient;
using UniRx;
using Random = UnityEngine.Random;

public class PotBonusContext : EZData.Context, IDisposable, Ninject.IInitializable{
    private readonly INetworkManager _networkManager;
       
    /// <summary>
    /// Ninject fills these properties after the constructor runs, so the constructor must not touch
    /// them.
    /// </summary>
    [Ninject.Inject]  public CollectedPopup CollectedPopup { get; set; }
    [Ninject.Inject]  public DialogPopup DialogPopup { get; set; }
    [Ninject.Inject]  public TutorialDataHandler TutorialDataHandler { get; set; }
    [Ninject.Inject]  public PopupQueue PopupQueue { get; set; }
    [Ninject.Inject]  public ScoreContext ScoreContext { get; set; }
    [Ninject.Inject]  public HeaderContext HeaderContext { get; set; }

    /// <summary>
    /// True when match results exist at Initialize. CheckForgottenPot then treats claimable
    /// collectible coins as forgotten and collects them without the pot UI.
    /// </summary>
    private bool _emulateForgotten;
    /// <summary>
    /// Upper bound for a forgotten-pot payout. It holds the user's coin balance at construction and
    /// is replaced by the collectible amount in emulate mode.
    /// </summary>
    private int _forgottenMaxCoins;
    /// <summary>
    /// Target of the count animation: the server PotBonusCoins read in SetupAnimation.
    /// </summary>
    private int _curReward;
    /// <summary>
    /// Amount RewardValue moves per 75 ms tick, always at least 1.
    /// </summary>
    private int _animStep;
    /// <summary>
    /// Decides whether the count plays the add or the burn state, and in which direction an
    /// unchanged value just shows.
    /// </summary>
    private bool _burnt;
    /// <summary>
    /// Seconds left until the start of the next claim day; it is decremented once per tick.
    /// </summary>
    private double _leftTime;    
    
    private IDisposable _applicationFocusDisposable = Disposable.Empty;
    /// <summary>
    /// Seconds before the animation starts polling. It is 2 at startup and set to 0 after a
    /// collection so the refreshed pot appears at once.
    /// </summary>
    private float _startupShowDelay = 2;
    
    public event Action OnShown;
    public event Action OnForgottenPotChecked;
    /// <summary>
    /// Holds whichever stage of the animation chain is live. Each stage disposes it and stores the
    /// next, so one Dispose cancels the whole chain.
    /// </summary>
    private IDisposable _animDisposable = Disposable.Empty;
    /// <summary>
    /// Holds only the current one-second countdown subscription.
    /// </summary>
    private CompositeDisposable _timerDisposable = new CompositeDisposable();

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<int> _privateRewardValueProperty = new EZData.Property<int>();
    private readonly EZData.Property<bool> _privateCanBeCollectedProperty = new EZData.Property<bool>();
    private readonly EZData.Property<string> _privateRewardTimeProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateBurnPeriodProperty = new EZData.Property<string>();
    private readonly EZData.Property<int> _privateBurnKProperty = new EZData.Property<int>();
    private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();
    private readonly EZData.Property<bool> _privateEffectAddProperty = new EZData.Property<bool>();
    private readonly EZData.Property<bool> _privateEffectBurnProperty = new EZData.Property<bool>();
    private readonly EZData.Property<bool> _privateEffectInProperty = new EZData.Property<bool>();
    private readonly EZData.Property<bool> _privateEffectIdleProperty = new EZData.Property<bool>();
    
    public PotBonusContext(INetworkManager networkManager)
    {
        _networkManager = networkManager;
        Visible = true;
        // Captured once here, so later balance changes do not move the forgotten-pot cap outside
        // emulate mode.
        _forgottenMaxCoins = _networkManager.Client.User.DbEntity.Coins;
    }

    public void Initialize()
    {        
        _emulateForgotten = EntitiesRepository.Instance.MatchResults != null;
        BurnPeriod = string.Format(Language.Get("POT_HOURS_OFFLINE"), _networkManager.Client.StaticData.PotBonusBurnPeriodHours);

        // Converts the burn factor to a percent, e.g. 0.25 becomes 25.
        BurnK = Mathf.RoundToInt(_networkManager.Client.StaticData.PotBonusBurnK * 100);
        StartTimer();  
        // Show removes itself on its first run, so this subscription fires Show at most once.
        OnForgottenPotChecked += Show;
    }
        
    private void Show()
    {
        // Removing itself here also keeps the direct call from OnCollected from running Show again
        // when the event is raised afterwards.
        OnForgottenPotChecked -= Show;
        
        // Collectible only on the configured weekday by server UTC and only while collectible
        // coins are above 0.
        CanBeCollected = _networkManager.Client.User.DbEntity.PotBonusCollectibleCoins > 0 && _networkManager.Client.StaticData.PotBonusClaimDayOfWeek == (int)_networkManager.Client.ServerUtcNow.DayOfWeek;

        // With tutorials unfinished or coins claimable, the pot just appears with a fixed amount
        // and no counting.
        if (!TutorialDataHandler.AllTutorialCompleted || CanBeCollected)
        {
            RewardValue = !CanBeCollected ? _networkManager.Client.User.DbEntity.PotBonusCoins : _networkManager.Client.User.DbEntity.PotBonusCollectibleCoins;
            StartAnimation(true);
        }
        else
        {
            SetupAnimation();
            // justShow is true when nothing moved in the expected direction. For example, not
            // burnt with stored 300 and server 300 just shows, while server 500 counts up; burnt
            // with stored 500 and server 500 just shows, while server 300 counts down.
            StartAnimation(_burnt ? _curReward >= RewardValue : _curReward <= RewardValue);
        }

        // Stores the server value so the next Show counts from here.
        PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastPotBonusValue", _networkManager.Client.User.DbEntity.PotBonusCoins);
        PlayerPrefs.Save();
    }

    public static int CalcForgottenPot(INetworkManager _networkManager, TutorialDataHandler TutorialDataHandler)
    {        
        // Nothing is restored while tutorials are unfinished.
        if (!TutorialDataHandler.AllTutorialCompleted)
        {
            return 0;
        }

        var ct = _networkManager.Client.ServerUtcNow;
        DateTime lt = _networkManager.Client.User.DbEntity.PotBonusLastTakeAt;
        // Stored as year*10000 + month*100 + day. The default 10101 decodes below to year 1, month
        // 1, day 1, so a user with no record counts as restored long ago.
        int lastRestoredDay = PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Id + "lastRestoredPotDay", 10101);
        bool bonusDayIsToday = NetworkManager.BonusDayNumber > 0;
        int lastPotBonusValue = PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Id + "lastPotBonusValue", 0);

        // Applicable only when a last shown value is stored, the pot was taken today by server UTC
        // (DayDifference clamps later times to 0 too), and no restore is recorded for today or
        // later.
        bool isApplicable = lastPotBonusValue > 0 && DayDifference(ct, lt) == 0 && DayDifference(ct, new DateTime(lastRestoredDay / 10000, lastRestoredDay % 10000 / 100, lastRestoredDay % 100)) > 0;
        if (isApplicable)
        {
            // Even then coins are returned only when NetworkManager.BonusDayNumber is positive;
            // the amount is the stored last value.
            return bonusDayIsToday ? lastPotBonusValue : 0;
        }

        return 0;
    }
    
    public void CheckForgottenPot(){
        var val = 0;
        if (!_emulateForgotten)
        {
            // Normal mode restores the value remembered from the previous session.
            val = CalcForgottenPot(_networkManager, TutorialDataHandler);
        }
        else if (_networkManager.Client.StaticData.PotBonusClaimDayOfWeek == (int)_networkManager.Client.ServerUtcNow.DayOfWeek
                 && _networkManager.Client.User.DbEntity.PotBonusCollectibleCoins > 0
                 && TutorialDataHandler.AllTutorialCompleted)
        {
            // Emulate mode offers the whole collectible amount and lifts the cap to match it.
            _forgottenMaxCoins = _networkManager.Client.User.DbEntity.PotBonusCollectibleCoins;
            val = _networkManager.Client.User.DbEntity.PotBonusCollectibleCoins;
        }
            


        if (val > 0)
        {
            DateTime ct = _networkManager.Client.ServerUtcNow;
            // Caps the payout. With a stored value of 800 and a balance of 500 at construction,
            // 500 is offered.
            val = Mathf.Min(_forgottenMaxCoins, val);
            // With val positive above, only a cap of zero lands here. The day is still marked
            // restored so the check does not repeat today.
            if (val == 0)
            {
                PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastRestoredPotDay", (ct.Year * 100 + ct.Month) * 100 + ct.Day);
                PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastPotBonusValue", 0);
                PlayerPrefs.Save();
                if (OnForgottenPotChecked != null)
                {
                    OnForgottenPotChecked();
                }
            }
            else
            {
                // Set before the dialog; OnCollected clears it after writing the new coin count.
                HeaderContext.ManualStatUpdate = true;
                // In emulate mode the server collect is sent right away without the pot UI, and
                // the dialog below then shows the amount.
                if(_emulateForgotten) DoCollect(false);
                // The delegate records today as restored, clears the stored value and shows the
                // collected popup, whose closing calls OnCollected.
                DialogPopup.Init(delegate
                {
                    // ct was read when the check ran, so the recorded day is the check's day even
                    // if the delegate runs later.
                    PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastRestoredPotDay", (ct.Year * 100 + ct.Month) * 100 + ct.Day);
                    PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastPotBonusValue", 0);
                    PlayerPrefs.Save();
                    CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold, string.Empty, "+" + val));
                    CollectedPopup.OnClose += OnCollected;
                    CollectedPopup.Show(false);
                    return true;
                }, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(string.Format(Language.Get("POT_DONT_FORGET_BONUSES_COINS"), _networkManager.Client.User.DbEntity.Nickname), true, Language.Get("POT_COLLECT"));
            }
        }
        else if (OnForgottenPotChecked != null)
        {
            // Nothing to restore, so the event is raised at once and Show can run.
            OnForgottenPotChecked();
        }
    }
        
    private static int DayDifference(DateTime x, DateTime y)
    {
        // Floors the days from y's midnight to x. If x is 1.5 days after that midnight the result
        // is 1; if x is before it, the negative value is clamped to 0.
        var difference = Mathf.FloorToInt((float)(x.Subtract(new DateTime(y.Year, y.Month, y.Day)).TotalDays));
        return difference > 0 ? difference : 0;
    }

    private void DoCollect(bool useUI)
    {
        if (useUI) HeaderContext.ManualStatUpdate = true;

        // Read before the request and written back after success, so the local PotBonusCoins ends
        // up equal to its value when the request was sent.
        var _buggedCoins = _networkManager.Client.User.DbEntity.PotBonusCoins;

        _networkManager.Client.MasterService.CollectPotBonus().OnReceived += res =>
        {
            if (res.HasResult && res.Result)
            {
                LocalNotificationManager.Instance.CancelPotBonusReadyForCollectNotification();
                    
                DateTime ct = _networkManager.Client.ServerUtcNow;

                // Marks today restored and clears the stored value, so CalcForgottenPot returns 0
                // until Show stores a new value.
                PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastRestoredPotDay", (ct.Year * 100 + ct.Month) * 100 + ct.Day);
                PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "lastPotBonusValue", 0);
                PlayerPrefs.Save();

                _networkManager.Client.User.DbEntity.PotBonusCoins = _buggedCoins;
                _networkManager.Client.User.DbEntity.PotBonusCollectibleCoins = 0;
                // Runs after collectible coins reach 0, so StartTimer schedules the ready
                // notification again.
                StartTimer();

                if (useUI)
                {
                    // Switches the pot to its out state and clears all four effect flags before
                    // the popup lists the amount.
                    Animator.SetBool("in", false);
                    Animator.SetBool("out", true);

                    EffectBurn = EffectAdd = EffectIdle = EffectIn = false;

                    CollectedPopup.OnClose += OnCollected;
                    // After Show took the collectible branch, RewardValue holds
                    // PotBonusCollectibleCoins.
                    CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold, string.Empty, "+ " + RewardValue));
                    CollectedPopup.Show(false);
                }
            } else {
                // On failure or an empty result nothing is reset, and only ManualStatUpdate is
                // cleared.
                HeaderContext.ManualStatUpdate = false;
            }
        };            
    }

    public void Collect()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Main_Menu, "message_potbonus_dismiss");
        DoCollect(true);
    }
 
    private void OnCollected()
    {
        // Read before Show recomputes CanBeCollected. It is false when Show has not yet found the
        // pot collectible, as on the dialog path, which still owes the OnForgottenPotChecked
        // signal.
        var dispatch = !CanBeCollected;
        HeaderContext.Coins = _networkManager.Client.User.DbEntity.Coins;
        HeaderContext.ManualStatUpdate = false;
        // Zero delay lets the refreshed pot appear without the startup wait.
        _startupShowDelay = 0;
        Show();
        if (dispatch && OnForgottenPotChecked != null)
        {
            OnForgottenPotChecked();
        }
    }

    private void SetupAnimation()
    {
        // Burnt once at least PotBonusBurnPeriodHours have passed since the burn timer started.
        _burnt = (_networkManager.Client.ServerUtcNow - _networkManager.Client.User.DbEntity.PotBonusBurnTimerStartAt).TotalHours >= _networkManager.Client.StaticData.PotBonusBurnPeriodHours;   
        _curReward = _networkManager.Client.User.DbEntity.PotBonusCoins;
        RewardValue = PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Id + "lastPotBonusValue", 0);
        // The step is 1 for gaps up to 20, otherwise 5% of the gap truncated. For example, 300 to
        // 500 gives a step of 10, so about 20 ticks of 75 ms.
        _animStep = Mathf.Abs(_curReward - RewardValue) <= 20 ? 1 : (int)(0.05f * Mathf.Abs(_curReward - RewardValue));
    }

    private void StartAnimation(bool justShow = false)
    {   
        // Cancels any running chain so a second call restarts from the delay instead of running
        // two animations.
        _animDisposable.Dispose();
        _animDisposable = Observable.Timer(TimeSpan.FromSeconds(_startupShowDelay)).Subscribe(
            t1 =>
            {
                _animDisposable.Dispose();
                _animDisposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe( _ =>{
                    // Retries every second while the collected popup, a tutorial tip, a current
                    // queued popup or the score screen is visible.
                    if (CollectedPopup.Visible || TutorialTip.Instance.Visible || PopupQueue.CurrentPopup != null || ScoreContext.Visible) return;

                    Animator.SetBool("out", false);
                    Animator.SetBool("in", true);
                    
                    // Both branches dispose the polling interval, so the pot enters only once per
                    // StartAnimation.
                    if (!justShow)
                    {
                        _animDisposable.Dispose();
                        _animDisposable = Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(t2 =>
                        {
                            // Not burnt plays the add state; burnt plays the burn state.
                            if (!_burnt)
                            {
                                Animator.SetBool("add", true);
                                EffectAdd = true;
                            }
                            else
                            {
                                Animator.SetBool("burn", true);
                                EffectBurn = true;
                            }
                            
                            // Resolved once here. MainVisible is checked again when the count
                            // ends, so the finishing sound also depends on the main window.
                            var _windowsHandler = (WindowsHandlerContext)MenuViewModel.Instance.Kernel.Get<IWindowsHandlerContext>();
                            
                            if(_windowsHandler.MainVisible)
                            {
                                AudioManager.Instance.PlayLoopUISound(MenuSound.UI.PotShakeLoop);
                                AudioManager.Instance.PlayLoopUISound(MenuSound.UI.CoinCount);
                            }
                            
                            _animDisposable.Dispose();
                            _animDisposable = Observable.Interval(TimeSpan.FromMilliseconds(75)).Subscribe(t3 =>
                            {
                                // Moves without overshoot. For example, 300 toward 500 by 10
                                // reaches 500 on tick 20, and a burnt 500 toward 300 counts down
                                // the same way.
                                RewardValue = (int) Mathf.MoveTowards(RewardValue, _curReward, _animStep);
                                if (RewardValue == _curReward)
                                {
                                    AudioManager.Instance.StopLoopSound(MenuSound.UI.PotShakeLoop);
                                    AudioManager.Instance.StopLoopSound(MenuSound.UI.CoinCount);
                                    if (_windowsHandler.MainVisible) {
                                        AudioManager.Instance.PlayUISound(MenuSound.UI.CollectPotBonusCoins, SoundPriority.High);
                                    }
                                    
                                    // Final stage: it stops the tick, shows the idle effect and
                                    // raises OnShown.
                                    _animDisposable.Dispose();
                                    EffectIdle = true;
                                    if (OnShown != null) OnShown();
                                }
                            });
                        });
                    }
                    else
                    {
                        _animDisposable.Dispose();
                        // The just-show path ends at once with the in effect, leaving RewardValue
                        // as Show set it.
                        EffectIn = true;
                        if (OnShown != null) OnShown();
                    }
                    
                });
            }
        );
    }

    private void StartTimer()
    {
        // Drops any earlier ticking subscription so only one countdown runs.
        _timerDisposable.Clear();
        // Days until the claim weekday, with today's claim day counted as 7. For example, Monday
        // (1) with claim Wednesday (3) gives 2, Wednesday gives 7, and Saturday (6) with claim
        // Sunday (0) gives 1.
        var _span = _networkManager.Client.StaticData.PotBonusClaimDayOfWeek > (int)_networkManager.Client.ServerUtcNow.DayOfWeek
            ? _networkManager.Client.StaticData.PotBonusClaimDayOfWeek - (int)_networkManager.Client.ServerUtcNow.DayOfWeek
            : 7 - (int)_networkManager.Client.ServerUtcNow.DayOfWeek + _networkManager.Client.StaticData.PotBonusClaimDayOfWeek;

        var _addDays = _span;

        // Seconds until that day starts by server UTC. For example, 2 days minus a time of day of
        // 10 hours leaves 38 hours.
        _leftTime = (TimeSpan.FromDays(_addDays) - _networkManager.Client.ServerUtcNow.TimeOfDay).TotalSeconds;

        SimpleLogger.Logger.Log("_span = " + TimeSpan.FromSeconds(_leftTime) + ", PotBonusClaimDayOfWeek " + _networkManager.Client.StaticData.PotBonusClaimDayOfWeek + ", add days = " + _addDays
                    + ", TimeOfDay = " + _networkManager.Client.ServerUtcNow.TimeOfDay);

        if(_leftTime <= 0)  return;
            
        SimpleLogger.Logger.Log("next pot bonus in " + TimeSpan.FromSeconds(_leftTime) + ", CanBeCollected" + CanBeCollected);

        // The ready notification is scheduled only while nothing is waiting to be collected.
        if(_networkManager.Client.User.DbEntity.PotBonusCollectibleCoins == 0)
            LocalNotificationManager.Instance.RegisterPotBonusReadyForCollect(TimeSpan.FromSeconds(_leftTime));
        RewardTime = QuaneRel.Utils.TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime));
        Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                _leftTime--;
                RewardTime = QuaneRel.Utils.TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime));
                // Below 1 second the countdown recomputes from the clock, which on the claim day
                // targets the following week.
                if (_leftTime < 1)
                {
                    _timerDisposable.Clear();
                    StartTimer();
                }             
            }
        ).AddTo(_timerDisposable);
    }

    
    public void Dispose()
    {
        // Stops the countdown and whichever animation stage is running.
        _timerDisposable.Dispose();
        _animDisposable.Dispose();
        _applicationFocusDisposable.Dispose();
    }

    /// <summary>
    /// Each pair exposes the EZData property object and a plain accessor that reads and writes
    /// through it. All setters pass false as SetValue's second argument.
    /// </summary>
    public EZData.Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public EZData.Property<int> RewardValueProperty
    {
        get { return _privateRewardValueProperty; }
    }

    /// <summary>
    /// Counted up or down by StartAnimation every 75 ms; Show sets its starting value.
    /// </summary>
    public int RewardValue
    {
        get { return RewardValueProperty.GetValue(); }
        set { RewardValueProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> CanBeCollectedProperty
    {
        get { return _privateCanBeCollectedProperty; }
    }

    /// <summary>
    /// Set only by Show, from collectible coins and the server weekday.
    /// </summary>
    public bool CanBeCollected
    {
        get { return CanBeCollectedProperty.GetValue(); }
        set { CanBeCollectedProperty.SetValue(value, false); }
    }

    public EZData.Property<string> RewardTimeProperty
    {
        get { return _privateRewardTimeProperty; }
    }

    /// <summary>
    /// Countdown text, rewritten on every StartTimer tick.
    /// </summary>
    public string RewardTime
    {
        get { return RewardTimeProperty.GetValue(); }
        set { RewardTimeProperty.SetValue(value, false); }
    }

    public EZData.Property<string> BurnPeriodProperty
    {
        get { return _privateBurnPeriodProperty; }
    }

    /// <summary>
    /// Set once in Initialize from localized text and the burn period hours.
    /// </summary>
    public string BurnPeriod
    {
        get { return BurnPeriodProperty.GetValue(); }
        set { BurnPeriodProperty.SetValue(value, false); }
    }

    public EZData.Property<int> BurnKProperty
    {
        get { return _privateBurnKProperty; }
    }

    /// <summary>
    /// Percent form of PotBonusBurnK, set in Initialize.
    /// </summary>
    public int BurnK
    {
        get { return BurnKProperty.GetValue(); }
        set { BurnKProperty.SetValue(value, false); }
    }

    public EZData.Property<Animator> AnimatorProperty
    {
        get { return _privateAnimatorProperty; }
    }

    /// <summary>
    /// Read by StartAnimation and DoCollect to switch the in, out, add and burn states; nothing in
    /// this class assigns it.
    /// </summary>
    public Animator Animator
    {
        get { return AnimatorProperty.GetValue(); }
        set { AnimatorProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> EffectAddProperty
    {
        get { return _privateEffectAddProperty; }
    }

    /// <summary>
    /// The four effect flags are raised by the animation stages and cleared together in DoCollect
    /// after a UI collection.
    /// </summary>
    public bool EffectAdd
    {
        get { return EffectAddProperty.GetValue(); }
        set { EffectAddProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> EffectBurnProperty
    {
        get { return _privateEffectBurnProperty; }
    }

    public bool EffectBurn
    {
        get { return EffectBurnProperty.GetValue(); }
        set { EffectBurnProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> EffectInProperty
    {
        get { return _privateEffectInProperty; }
    }

    public bool EffectIn
    {
        get { return EffectInProperty.GetValue(); }
        set { EffectInProperty.SetValue(value, false); }
    }

    public EZData.Property<bool> EffectIdleProperty
    {
        get { return _privateEffectIdleProperty; }
    }

    /// <summary>
    /// Raised when the count reaches its target, just before OnShown.
    /// </summary>
    public bool EffectIdle
    {
        get { return EffectIdleProperty.GetValue(); }
        set { EffectIdleProperty.SetValue(value, false); }
    }
}
