/*
 * Drives a popup that shows potion slots and restoration countdowns, and offers three ways to get
 * potions: gold, a rewarded ad, or buying slots. ReloadPotions is the hub. It reads max, current
 * and refill times from the client's balance data, resizes and recolours PotionSlots through
 * AllocateSlots and the FullPotions setter, sets IsFull, IsEmpty and CanWatchAd, and starts UniRx
 * timers that update the countdown strings and call ReloadPotions again when the next potion
 * arrives. The constructor, the gold purchase in Do and the ad reward in OnRewardedAdCompleted all
 * end in ReloadPotions. Showing and closing go through the injected PopupQueue and Animator
 * triggers, and ShadowPopup follows Visible.
 */
using System;
using EZData;
using UniRx;
using UnityClient;
using UnityEngine;
using Ninject;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Client.Purchases.Products;
using Assets.Scripts.Contexts.MenuContext.Popup;
using static MenuSound;
using QuaneRel.FuseboxxAds;
using FuseMisc;
using QuaneRel;
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using SimpleLogger;
using QuaneRel.InGame;
using Logger = SimpleLogger.Logger;

public class RefillPotionPopup : Context, IVisible, IDisposable, UnityClient.Common.ICommand, IQueablePopup
{
    /// <summary>
    /// Dependencies arrive through the constructor. FreeSlotPopup, DialogPopup,
    /// FrictionlessPurchasePopup and PopupQueue are property-injected, so Ninject fills them only
    /// after the constructor has run.
    /// </summary>
    public RefillPotionPopup(UnityClient.INetworkManager networkManager, AdManager adManager,ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        _adManager = adManager;

        // Registering hands this popup's VisibleProperty to the shared shadow, so the backdrop
        // shows while this popup is visible.
        shadowPopup.Register(this);

        CanBuySlots = true;
        // Price is read once here from static data. Refill compares the user's gold against it,
        // and it is passed on to the purchase popup and the refill event.
        Price = _networkManager.Client.StaticData.PotionGoldPrice;

        // Passing true marks the state as already full before the reload, so the first load never
        // takes the refill-animation branch.
        ReloadPotions(true);

        // The handler is attached before the check so it can receive the answer. Until an
        // energy-zone answer arrives, _adAvailable stays false and so does CanWatchAd.
        _adManager.AdAvailable += AdAvailability;
        _adManager.CheckZoneAvailable(AdZone.REWARDS_ENERGY);
    }

    private readonly IDisposable _applicationFocusDisposable = Disposable.Empty;
    private readonly UnityClient.INetworkManager _networkManager;

    /// <summary>
    /// These are per-second ticks and one-shot elapsed timers, one pair for the next potion and one
    /// for the full refill. Each starts as Disposable.Empty so DisposeTimers can run before any
    /// timer exists.
    /// </summary>
    private IDisposable _nextPotionRestorationTimerIntervalDisposable = Disposable.Empty;
    private IDisposable _allPotionsRestorationTimerIntervalDisposable = Disposable.Empty;
    private IDisposable _nextPotionRestorationTimerElapsedDisposable = Disposable.Empty;
    private IDisposable _allPotionsRestorationTimerElapsedDisposable = Disposable.Empty;
    /// <summary>
    /// Frame timer for the close animation; ClosePopup replaces it and its own callback disposes
    /// it.
    /// </summary>
    private IDisposable _closeTimerDisposable = Disposable.Empty;

    /// <summary>
    /// Scratch value for turning remaining seconds into a clock string, shared by both interval
    /// callbacks.
    /// </summary>
    private DateTime _dateTime;

    private readonly AdManager _adManager;
    /// <summary>
    /// Last availability answer for the energy zone. It is combined with IsFull and the reward
    /// service flag each time CanWatchAd is recomputed.
    /// </summary>
    private bool _adAvailable = false;
   
    
    [Inject]
    public FreeSlotPopup FreeSlotPopup { get; set; }
    [Inject]
    public DialogPopup DialogPopup { get; set; }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty => _privateVisibleProperty;

    public bool Visible
    {
        get => VisibleProperty.GetValue();
        set => VisibleProperty.SetValue(value);
    }

    /// <summary>
    /// When hidden, registers a dismiss UI event tagged full or not-full. When shown, registers an
    /// "energy" UI event and plays the popup sound. Dispose detaches it.
    /// </summary>
    private void visibleProperty_OnChange()
    {
        if (!Visible)
        {
            if (IsFull)
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Energy_state_full, "dismiss");
            else
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Energy_state_notfull, "dismiss");
        }
        else
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("energy");
            AudioManager.Instance.PlayUISound(MenuSound.UI.EnergyRingPopUp, SoundPriority.High);
        }
    }

    private readonly Property<string> _privateAnimationProperty = new Property<string>();
    public Property<string> AnimationProperty => _privateAnimationProperty;

    public string Animation
    {
        get => AnimationProperty.GetValue();
        set => AnimationProperty.SetValue(value);
    }

    private readonly Property<string> _privateNextPotionRestorationTimerProperty = new Property<string>();
    public Property<string> NextPotionRestorationTimerProperty => _privateNextPotionRestorationTimerProperty;

    public string NextPotionRestorationTimer
    {
        get => NextPotionRestorationTimerProperty.GetValue();
        set => NextPotionRestorationTimerProperty.SetValue(value);
    }

    private readonly Property<string> _privateAllPotionsRestorationTimerProperty = new Property<string>();
    public Property<string> AllPotionsRestorationTimerProperty => _privateAllPotionsRestorationTimerProperty;

    public string AllPotionsRestorationTimer
    {
        get => AllPotionsRestorationTimerProperty.GetValue();
        set => AllPotionsRestorationTimerProperty.SetValue(value);
    }

    private readonly Property<int> _privatePriceProperty = new Property<int>();
    public Property<int> PriceProperty => _privatePriceProperty;

    public int Price
    {
        get => PriceProperty.GetValue();
        set => PriceProperty.SetValue(value);
    }

    private readonly Property<int> _privateFullPotionsProperty = new Property<int>();
    public Property<int> FullPotionsProperty => _privateFullPotionsProperty;
    
    /// <summary>
    /// Last value that caused a slot redraw. It starts at 0, so the setter also redraws whenever
    /// the value is 0; otherwise a first value of 0 would not count as a change.
    /// </summary>
    private int _fullPotions;
    public int FullPotions
    {
        get => FullPotionsProperty.GetValue();
        set
        {
            // The bound property is updated on every set, even when no redraw follows.
            FullPotionsProperty.SetValue(value);

            if (_fullPotions != value || value == 0)
            {
                _fullPotions = value;
                DrawSlots();
            }
        }
    }

    private readonly Property<int> _privateMaxPotionsProperty = new Property<int>();
    public Property<int> MaxPotionsProperty => _privateMaxPotionsProperty;

    public int MaxPotions
    {
        get => MaxPotionsProperty.GetValue();
        set => MaxPotionsProperty.SetValue(value);
    }

    private readonly Property<bool> _privateIsFullProperty = new Property<bool>();
    public Property<bool> IsFullProperty => _privateIsFullProperty;

    /// <summary>
    /// ShowPopup and ClosePopup read this to choose between the "full." and plain animation
    /// triggers.
    /// </summary>
    public bool IsFull
    {
        get => IsFullProperty.GetValue();
        set => IsFullProperty.SetValue(value);
    }
    private readonly Property<bool> _privateIsEmptyProperty = new Property<bool>();
    public Property<bool> IsEmptyProperty => _privateIsEmptyProperty;

    public bool IsEmpty
    {
        get => IsEmptyProperty.GetValue();
        set => IsEmptyProperty.SetValue(value);
    }

    private readonly Property<string> _privateAdPotionsProperty = new Property<string>();
    public Property<string> AdPotionsProperty => _privateAdPotionsProperty;

    public string AdPotions
    {
        get => AdPotionsProperty.GetValue();
        set => AdPotionsProperty.SetValue(value);
    }

    private readonly Property<bool> _privateCanWatchAdProperty = new Property<bool>();
    public Property<bool> CanWatchAdProperty => _privateCanWatchAdProperty;

    public bool CanWatchAd
    {
        get => CanWatchAdProperty.GetValue();
        set => CanWatchAdProperty.SetValue(value);
    }

    private readonly Property<bool> _privateCanBuySlotsProperty = new Property<bool>();
    public Property<bool> CanBuySlotsProperty => _privateCanBuySlotsProperty;

    public bool CanBuySlots
    {
        get => CanBuySlotsProperty.GetValue();
        set => CanBuySlotsProperty.SetValue(value);
    }

    /// <summary>
    /// Slot contexts bound to the view. AllocateSlots keeps their count equal to MaxPotions, and
    /// DrawSlots colours the first FullPotions of them.
    /// </summary>
    private readonly Collection<PotionSlotContext> _privatePotionSlots = new Collection<PotionSlotContext>(true);
    public Collection<PotionSlotContext> PotionSlots => _privatePotionSlots;
    
    private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
    public Property<Animator> AnimatorProperty => _privateAnimatorProperty;

    /// <summary>
    /// ShowPopup, ClosePopup and the refill branch of ReloadPotions fire triggers on this animator,
    /// which is assigned from outside.
    /// </summary>
    public Animator Animator
    {
        get => AnimatorProperty.GetValue();
        set => AnimatorProperty.SetValue(value);
    }

    private void AdAvailability(AdZone adZone, bool adAvailable)
    {
        // Answers for other zones are ignored and leave the subscription in place.
        if (adZone != AdZone.REWARDS_ENERGY)
            return;

        Logger.Log("AdAvailability, adAvailable" + adAvailable + ", zone = " + adZone);

        _adAvailable = adAvailable;
        // The ad option needs potions that are not full, an available ad, and a reward service
        // that allows rewarded videos to count.
        CanWatchAd = !IsFull && _adAvailable && _networkManager.Client.MasterService.ExternalRewardService.CanCountRewardedVideo;
        var rewardedInfo = _adManager.GetRewardedInfoForZone(adZone);
        // The label is the localized format filled with the reward amount the ad manager reports
        // for this zone.
        AdPotions = string.Format(Language.Get("NRG_AD_TO_REFILL", "localization"), rewardedInfo.RewardAmount);

        // One-shot: later availability changes for this zone are not tracked here.
        _adManager.AdAvailable -= AdAvailability;
    }

    /// <summary>
    /// Stops both countdowns and both elapsed timers and blanks their labels; the close timer is
    /// separate and is left untouched.
    /// </summary>
    private void DisposeTimers()
    {
        _nextPotionRestorationTimerIntervalDisposable.Dispose();
        _allPotionsRestorationTimerIntervalDisposable.Dispose();
        _nextPotionRestorationTimerElapsedDisposable.Dispose();
        _allPotionsRestorationTimerElapsedDisposable.Dispose();
        NextPotionRestorationTimer = string.Empty;
        AllPotionsRestorationTimer = string.Empty;
    }

    /// <summary>
    /// Recomputes all potion state from the user and the server time. It is called at construction,
    /// when the next-potion timer elapses, and after a successful gold or ad refill.
    /// </summary>
    public void ReloadPotions(bool initialized = false)
    {
        Logger.Log("on user_PotionAmounUpdated");

        // The refill animation plays only when the state was not full before and is full now;
        // initialized forces "was full" so construction never animates.
        _isFullBeforeReload = initialized || IsFull;
        MaxPotions = _networkManager.Client.Balance.Potion.GetMaxPotions(_networkManager.Client.User, _networkManager.Client.ServerUtcNow);
        var remainNextPotionRestorationTimeInSec = _networkManager.Client.Balance.Potion.GetNextPotionRefillSeconds(_networkManager.Client.User, _networkManager.Client.ServerUtcNow);
        // A null next-refill time means nothing is restoring, so the amount is taken as
        // MaxPotions. That makes IsFull true below, so the later .Value reads are only reached
        // when a time exists.
        var currentPotionAmount =
            !remainNextPotionRestorationTimeInSec.HasValue
                ? MaxPotions
                : _networkManager.Client.Balance.Potion.GetPotions(_networkManager.Client.User, _networkManager.Client.ServerUtcNow);

        // Slots are resized before FullPotions is set, so DrawSlots colours the current set of
        // slots.
        AllocateSlots();

        Logger.Log<RefillPotionPopup>("ReloadPotions -> currentPotionAmount = " + currentPotionAmount + ", max potions = " + MaxPotions);
        if (currentPotionAmount > MaxPotions)
        {
            Debug.LogError("Energy: filled potions amount (" + currentPotionAmount + ") > stored potions amount (" + MaxPotions + ")");
        }
        // The clamp keeps the drawn count within 0..MaxPotions even when the error above is
        // logged; for example, 7 with a max of 5 draws 5.
        FullPotions = Mathf.Clamp(currentPotionAmount, 0, MaxPotions);
        IsEmpty = currentPotionAmount == 0;

        // refill
        if (!_isFullBeforeReload && currentPotionAmount == MaxPotions)
        {
            // On the not-full-to-full transition, "refill.in" plays and, after 18 frames, the
            // popup is marked full and the ad option hidden. Returning here starts no countdown
            // timers.
            Animator.SetTrigger("refill.in");
            Observable.TimerFrame(18).Subscribe(_ =>
            {
                IsFull = true;
                _isFullBeforeReload = true;
                CanWatchAd = false;
            });
            return;
        }

        // Records the current fullness for the next reload's transition check, then recomputes ad
        // availability.
        IsFull = currentPotionAmount == MaxPotions;
        _isFullBeforeReload = IsFull;
        Logger.Log("CanCountRewardedVideo = " + _networkManager.Client.MasterService.ExternalRewardService.CanCountRewardedVideo);
        CanWatchAd = !IsFull && _adAvailable && _networkManager.Client.MasterService.ExternalRewardService.CanCountRewardedVideo;

        // Full potions need no countdowns, so no timers are started.
        if (IsFull)
            return;

        var remainAllPotionsRestorationTimeInSec = _networkManager.Client.Balance.Potion.GetSecondsTillFullRefill(_networkManager.Client.User, _networkManager.Client.ServerUtcNow);

        IsEmpty = currentPotionAmount == 0;

        // Previous subscriptions are stopped first, so each reload runs at most one set of timers.
        DisposeTimers();
        // Interval emits 0, 1, 2 and so on, once per second. With 90 seconds remaining, the first
        // tick shows 01:30 and the label is cleared once countSec reaches 90.
        _nextPotionRestorationTimerIntervalDisposable = Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(countSec =>
                {
                    var diff = (int)remainNextPotionRestorationTimeInSec.Value - countSec;
                    if (diff <= 0)
                    {
                        _nextPotionRestorationTimerIntervalDisposable.Dispose();
                        NextPotionRestorationTimer = string.Empty;
                        return;
                    }

                    // DateTime.MinValue plus the seconds only serves for formatting: 125 seconds
                    // gives "02:05".
                    _dateTime = DateTime.MinValue.AddSeconds((int)remainNextPotionRestorationTimeInSec.Value - countSec);
                    NextPotionRestorationTimer = _dateTime.ToString("mm:ss");
                }
            );

        // When the next potion should exist, both countdowns stop and the state reloads.
        // ReloadPotions disposes the rest and starts a fresh set if the potions are still not
        // full.
        _nextPotionRestorationTimerElapsedDisposable = Observable.Timer(TimeSpan.FromSeconds(remainNextPotionRestorationTimeInSec.Value))
                .Subscribe(_ =>
                {
                    NextPotionRestorationTimer = string.Empty;
                    _allPotionsRestorationTimerIntervalDisposable.Dispose();
                    _nextPotionRestorationTimerIntervalDisposable.Dispose();

                    ReloadPotions();
                }
            );

        // Same pattern as above, for the full-refill countdown.
        _allPotionsRestorationTimerIntervalDisposable = Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(countSec =>
                {
                    var diff = remainAllPotionsRestorationTimeInSec - countSec;
                    if (diff <= 0)
                    {
                        _allPotionsRestorationTimerIntervalDisposable.Dispose();
                        AllPotionsRestorationTimer = string.Empty;
                        return;
                    }

                    _dateTime = DateTime.MinValue.AddSeconds(remainAllPotionsRestorationTimeInSec - countSec);
                    // Formatted with hours: 3725 seconds gives "01:02:05".
                    AllPotionsRestorationTimer = _dateTime.ToString("HH:mm:ss");
                }
            );

        // Only clears the labels and this countdown; the potion state itself is updated by the
        // next-potion timer's reload.
        _allPotionsRestorationTimerElapsedDisposable = Observable.Timer(TimeSpan.FromSeconds(remainAllPotionsRestorationTimeInSec))
                .Subscribe(_ =>
                {
                    NextPotionRestorationTimer = string.Empty;
                    AllPotionsRestorationTimer = string.Empty;
                    _allPotionsRestorationTimerIntervalDisposable.Dispose();
                    _allPotionsRestorationTimerElapsedDisposable.Dispose();
                }
            );
    }

    [Inject]
    public FrictionlessPurchasePopup FrictionlessPurchasePopup
    {
        get;
        set;
    }
    /// <summary>
    /// With less gold than Price, opens the purchase popup and passes this object as its command.
    /// Otherwise the purchase runs at once through Do and a refill_all event is registered.
    /// </summary>
    public void Refill()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
        Logger.Log("Try to refill potions");
        var userGold = _networkManager.Client.User.DbEntity.Gold;
        if (userGold < Price)
        {
            string content = Language.Get("REFILL_POTIONS_GOLD", "localization");
            string subContent = Language.Get("REFILL_POTIONS_GOLD_DESC", "localization");
            FrictionlessPurchasePopup.Show(content, subContent, this, QuaneRel.InGame.Currency.Gold,Price);
        }
        else
        {
            Do();
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Energy_state_notfull, "refill_all");
        }
    }

    /// <summary>
    /// ICommand entry point: requests the potion purchase from the server and handles the outcome
    /// when the transaction completes.
    /// </summary>
    public void Do()
    {
        var tr = _networkManager.Client.MasterService.Purchase(new PotionAdapter());
        tr.OnCompleted += transaction =>
                  {
                      // Only a true result counts as success; anything else takes the error path.
                      var result = transaction.Result == true;

                      if (result)
                      {
                          AudioManager.Instance.PlayUISound(MenuSound.UI.EnergyRefill, SoundPriority.High);
                          DisposeTimers();
                          // Set before reloading so the refill-animation branch is skipped, since
                          // the popup closes right afterwards.
                          _isFullBeforeReload = true;
                          ReloadPotions();

                          // Resets the counter that ClosePopup increments on each close while
                          // empty.
                          PlayerPrefs.SetInt("potiondialog_shown_since_last_spend_to_refill",0);
                          PlayerPrefs.Save();
                          ClosePopup();
                          FuseboxxManager.Instance.EventHadnler.RegisterEnergyRefillEvent(Price);
                      }
                      else
                      {
                          DialogPopup.Init();
                          // Failure shows a localized error with code E3401 and logs it; the
                          // potion state is not reloaded.
                          DialogPopup.Show(string.Format(Language.Get("COMMON_TRANSACTION_ERROR", "localization"), "(E3401)"), true);
                          Logger.Log<RefillPotionPopup>(SimpleLogger.Logger.Level.Error, "Refill potions failed (E3401)");
                      }
                  };
    }


    [Inject]
    public PopupQueue PopupQueue { get; set; }
    /// <summary>
    /// Opens the injected FreeSlotPopup; this popup's own state is not changed.
    /// </summary>
    public void BuySlots()
    {
        Logger.Log("Buy slots");
        FreeSlotPopup.ShowPopup();
    }

    /// <summary>
    /// Handlers are removed before being added, so repeated taps never attach them twice. Whichever
    /// of the three fires first for this zone or reward detaches all three.
    /// </summary>
    public void WatchAd()
    {
        Logger.Log("Watch Ad");
        _adManager.AdForbidden -= AdForbidden;
        _adManager.AdClosed -= AdClosed;
        _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;
        _adManager.AdForbidden += AdForbidden;
        _adManager.AdClosed += AdClosed;
        _adManager.OnRewardedAdCompleted += OnRewardedAdCompleted;
        _adManager.TryShowAdByZone(AdZone.REWARDS_ENERGY);
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Energy_state_notfull, "watch_ad");
    }

    /// <summary>
    /// Shows a localized "unavailable" dialog when the energy-zone ad cannot be shown.
    /// </summary>
    private void AdForbidden(AdZone zone)
    {
        if (zone != AdZone.REWARDS_ENERGY)
            return;

        Logger.Log("Ad Forbidden");
        _adManager.AdForbidden -= AdForbidden;
        _adManager.AdClosed -= AdClosed;
        _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;

        DialogPopup.Init();
        DialogPopup.Show(Language.Get("AD_PROMOTION_TEMPORARY_UNAVALIABLE", "localization"), true);
    }

    /// <summary>
    /// Closing without a reward just detaches the handlers.
    /// </summary>
    private void AdClosed(AdZone zone)
    {
        if (zone != AdZone.REWARDS_ENERGY)
            return;

        Logger.Log("Ad Closed");
        _adManager.AdForbidden -= AdForbidden;
        _adManager.AdClosed -= AdClosed;
        _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;
    }
    private void OnRewardedAdCompleted(RewardedInfo rewardedInfo)
    {
        // This handler filters by reward item rather than by zone; a non-energy reward leaves all
        // handlers attached.
        if (!rewardedInfo.RewardItem.Equals("Energy"))
        {
            Logger.Log("OnRewardedAdCompleted, Not energy");
            return;
        }

        Logger.Log("Ad OnRewardedAdCompleted, reward " + rewardedInfo.RewardAmount);
        _adManager.AdForbidden -= AdForbidden;
        _adManager.AdClosed -= AdClosed;
        _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;

        // Resets the ad-watch counter that ClosePopup increments.
        PlayerPrefs.SetInt("potiondialog_shown_since_last_watch_ad",0);
        PlayerPrefs.Save();

        // The server grants the reward amount. Only a result that is present and true disposes the
        // timers and reloads; a failure just logs.
        _networkManager.Client.MasterService.FuseRefillPotions(rewardedInfo.RewardAmount).OnReceived += res =>
        {
            if (res.HasResult && res.Result)
            {
                DisposeTimers();    
                ReloadPotions();
            }
            else
            {
                Debug.LogError("Couldn't refill potions");
            }
        };

    }

    /// <summary>
    /// Keeps PotionSlots.Count equal to MaxPotions, adding new empty slots at the end or removing
    /// them from the front. It then places slot i on a circle of radius 100.
    /// </summary>
    private void AllocateSlots()
    {
        for (int i = PotionSlots.Count; i < MaxPotions; i++)
        {
            PotionSlots.Add(new PotionSlotContext());
        }
        for (int i = PotionSlots.Count; i > MaxPotions; i--)
        {
            PotionSlots.Remove(0);
        }

        // step splits a full turn evenly. With 4 slots, step is π/2 and the positions are (0,100),
        // (100,0), (0,-100) and (-100,0), going clockwise from the top.
        float step = 2 * Mathf.PI / MaxPotions;
        float radius = 100.0f;
        for (int i = 0; i < MaxPotions; i++)
        {
            var potionSlot = PotionSlots.GetItem(i);
            potionSlot.Position = new Vector3(Mathf.Sin(i * step) * radius, Mathf.Cos(i * step) * radius, 0f);
        }
    }

    /// <summary>
    /// Slot i is filled when i &lt; FullPotions; with 3 of 5, slots 0-2 are filled and 3-4 are
    /// empty. The loop also stops at the collection's size.
    /// </summary>
    private void DrawSlots()
    {
        for (int i = 0, l = MaxPotions, full = FullPotions; i < l && i < PotionSlots.Count; i++)
        {
            var potionSlot = PotionSlots.GetItem(i);
            if (potionSlot != null)
            {
                potionSlot.SetFilled(i < full);
            }
        }
    }

    public void Show()
    {
        ShowPopup();
    }
    /// <summary>
    /// Queues the popup and plays the entry animation that matches IsFull.
    /// </summary>
    public void ShowPopup()
    {
        PopupQueue.AddToQueue(this);
        if (IsFull)
            Animator.SetTrigger("full.in");
        else
            Animator.SetTrigger("in");
    }
    /// <summary>
    /// Closing while empty increments two PlayerPrefs counters, which Do and OnRewardedAdCompleted
    /// reset to 0.
    /// </summary>
    public void ClosePopup()
    {
        if (IsEmpty){
            var counter = PlayerPrefs.GetInt("potiondialog_shown_since_last_spend_to_refill", 0);
            ++counter;
            PlayerPrefs.SetInt("potiondialog_shown_since_last_spend_to_refill",counter);
            counter = PlayerPrefs.GetInt("potiondialog_shown_since_last_watch_ad", 0);
            ++counter;
            PlayerPrefs.SetInt("potiondialog_shown_since_last_watch_ad",counter);
            PlayerPrefs.Save();
        }
        if (IsFull)
            Animator.SetTrigger("full.out");
        else
            Animator.SetTrigger("out");
        
        // Queue removal waits 5 frames after the out trigger. All five triggers are then reset so
        // a stale one cannot fire on the next show.
        _closeTimerDisposable = Observable
            .TimerFrame(5)
            .Subscribe(_ =>
            {
                PopupQueue.RemoveFromQueue(this);
                Animator.ResetTrigger("full.in");
                Animator.ResetTrigger("full.out");
                Animator.ResetTrigger("in");
                Animator.ResetTrigger("out");
                Animator.ResetTrigger("refill.in");
                _closeTimerDisposable.Dispose();
            });
    }

    /// <summary>
    /// Detaches the Visible handler and stops the timer subscriptions and the close timer.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= visibleProperty_OnChange;
        _applicationFocusDisposable.Dispose();
        DisposeTimers();
        _closeTimerDisposable.Dispose();
    }

    /// <summary>
    /// Whether the last reload ended full. ReloadPotions and Do set it, and the refill-animation
    /// branch compares against it.
    /// </summary>
    private bool _isFullBeforeReload;
}
