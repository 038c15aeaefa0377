/*
 * Runs the daily return bonus popup. It picks the bonus record for the day, asks the server to
 * collect it when the popup becomes visible, and feeds the outcome to CollectedPopup. DoShow
 * blocks input, holds header stats and sends the request under a 4-second timeout. Whichever
 * arrives first, reply or timeout, leaves _closeDelayDisposable null so the other does nothing.
 * After CollectedPopup reports collecting and closing, OnCollectFinished either closes at once or
 * shows a due-date chest for up to 15 seconds. _closeDelayDisposable is the single timer slot
 * shared by these steps and by Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using QuaneRel.Client;
using static QuaneRel.Client.MasterService;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Utils;
using Ninject;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;


namespace QuaneRel.Context
{
    public class DailyReturnBonusContext : EZData.Context, IVisible, IQueablePopup, System.IDisposable
    {
        /// <summary>
        /// Index into the static bonus list and the day shown; it is fixed for the lifetime of the
        /// instance.
        /// </summary>
        private readonly int _internalDay;
        private readonly INetworkManager _networkManager;

        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
        private readonly EZData.Property<bool> _privateDueDateVisibleProperty = new EZData.Property<bool>();
        private readonly EZData.Property<bool> _privateBodyVisibleProperty = new EZData.Property<bool>();
        private readonly EZData.Property<int> _privateCurrentDayProperty = new EZData.Property<int>();
        private readonly EZData.Property<int> _privateDaysLeftProperty = new EZData.Property<int>();
        private readonly EZData.Property<string> _privateDueTimeProperty = new EZData.Property<string>();
        private readonly EZData.Property<Animator> _privateCaptionAnimatorProperty = new EZData.Property<Animator>();
        private readonly EZData.Property<Animator> _privateDueChestAnimatorProperty = new EZData.Property<Animator>();

        [Inject]
        public CollectedPopup CollectedPopup { get; set; }

        [Inject]
        public HeaderContext Header { get; set; }

        [Inject]
        public SocialBarContext SocialBarContext { get; set; }

        [Inject]
        public WindowsHandler WindowsHandler { get; set; }

        public DailyBonus Info { get; private set; }

        public bool Collected { get; private set; }

        /// <summary>
        /// Holds whichever timer is pending: the 4-second collect timeout from DoShow or the
        /// 15-second due-chest timer from OnCollectFinished. Null means none is running, and the
        /// reply handler reads null as the timeout having already fired.
        /// </summary>
        private System.IDisposable _closeDelayDisposable;

        public DailyReturnBonusContext(INetworkManager networkManager, ShadowPopup shadowPopup)
        {
            SimpleLogger.Logger.Log("DRB: Constructor START");
            _networkManager = networkManager;
            shadowPopup.Register(this);
            // A positive static BonusDayNumber means a bonus is waiting. Otherwise the user's last
            // bonus day is used, and a value still at or below zero is logged as an error and set
            // to 0. Example: BonusDayNumber -1 and LastDailyBonusDay 4 give day 4.
            _internalDay = NetworkManager.BonusDayNumber;
            SimpleLogger.Logger.Log("DRB: Internal Day = " + _internalDay);
            if (_internalDay <= 0)
            {
                _internalDay = _networkManager.Client.User.DbEntity.LastDailyBonusDay;
                SimpleLogger.Logger.Log("DRB: Internal Day = last active day = " + _internalDay);
                if (_internalDay <= 0)
                {
                    Debug.LogError("DRB: Internal Day =  " + _internalDay);
                    _internalDay = 0;
                }
            }
            // Collected comes from the static number, not from _internalDay, so the fallback day
            // above still counts as collected. DoShow sets the number to -1 after a successful
            // collect, so instances built afterwards start collected.
            Collected = NetworkManager.BonusDayNumber <= 0;
            SimpleLogger.Logger.Log("DRB: Collected = " + Collected);
            var DailyBonuses = _networkManager.Client.StaticData.DailyBonuses.ToArray();
            // The record is indexed directly by day number. With 5 records, day 3 uses element 3
            // and day 5 is out of range. An out-of-range or null entry is replaced by a generated
            // record.
            if (_internalDay < DailyBonuses.Length && DailyBonuses[_internalDay] != null)
            {
                Info = DailyBonuses[_internalDay];
            }
            else
            {
                Info = FakeBonus(_internalDay);
                if (_internalDay >= DailyBonuses.Length)
                {
                    SimpleLogger.Logger.Log("Daily bonus with internal index #" + _internalDay + " is out of the received range. Fake is generated");
                }
                else
                {
                    SimpleLogger.Logger.Log("Daily bonus with internal index #" + _internalDay + " is missed (null). Fake is generated");
                }
            }
            CurrentDay = _internalDay;
            // Example: CurrentDay 2 gives DaysLeft 5, and day 0 gives 7; a day above 7 would go
            // negative.
            DaysLeft = 7 - CurrentDay;

            VisibleProperty.OnChange += visibleProperty_OnChange;
            SimpleLogger.Logger.Log("DRB: Constructor FINISH");
        }

        private void visibleProperty_OnChange()
        {
            if (Visible)
            {
                DoShow();
            }
        }

        private DailyBonus FakeBonus(int day)
        {
            SimpleLogger.Logger.Log("DRB: Faking bonus " + day);
            DailyBonus result = new DailyBonus();
            result.Day = day;
            // Days divisible by 7, including day 0, get a chest holding a single coin reward.
            // Other days get a plain coin amount and no gold. Example: days 7 and 0 take the chest
            // branch, day 3 takes the coins branch.
            if ((day % 7) != 0)
            {
                result.Coins = 999999;
                result.Gold = 0;
            }
            else
            {
                result.ChestContent = new Iesi.Collections.Generic.HashedSet<DailyBonusChestContent>();
                var chestContent = new DailyBonusChestContent();
                chestContent.Reward = new Reward();
                chestContent.Reward.Coins = 999999;
                result.ChestContent.Add(chestContent);
            }
            return result;
        }

        public bool TryAutoShow()
        {
            SimpleLogger.Logger.Log("DRB: TryAutoShow");
            // Auto-show needs a non-empty nickname, a hidden social bar, the main window in front
            // and an uncollected bonus. Otherwise it returns false and queues nothing.
            if (!String.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname) && !SocialBarContext.Visible && WindowsHandler.Current.Type == WindowType.Main && !Collected)
            {
                ShowPopup();
                return true;
            }
            SimpleLogger.Logger.Log("DRB: not allowed to show");
            return false;
        }

        private void DoShow()
        {
            // Input is switched off through the current EventSystem until the reply or the timeout
            // arrives. A missing EventSystem is tolerated at every step.
            var es = EventSystem.current;
            if (es != null)
            {
                es.enabled = false;
            }
            CollectedPopup.Close();
            DueDateVisible = BodyVisible = false;
            // Header stats are held for manual update and released in UpdateHeaderOnCollected.
            // Balances are captured before the request so the reply can work out what was added.
            Header.ManualStatUpdate = true;
            int coinsBeforeCollect = _networkManager.Client.User.DbEntity.Coins, gemsBeforeCollect = _networkManager.Client.User.DbEntity.Gold;

            if (_closeDelayDisposable != null)
            {
                _closeDelayDisposable.Dispose();
            }
            // If the server has not answered within 4 seconds, the popup leaves the queue without
            // showing a result. Nulling the field makes a late reply return at once.
            _closeDelayDisposable = Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                if (es != null)
                {
                    es.enabled = true;
                }
                UpdateHeaderOnCollected();
                PopupQueue.RemoveFromQueue(this);
                if (_closeDelayDisposable != null)
                {
                    _closeDelayDisposable.Dispose();
                }
                _closeDelayDisposable = null;
                SimpleLogger.Logger.Log("DRB: collect cancelled - long server response");
            });

            SimpleLogger.Logger.Log("DRB: DoShow -> query collect");
            _networkManager.Client.MasterService.CollectDailyBonus().OnReceived += (res) =>
            {
                // Null means the timeout already ran and dismissed the popup, so a late reply is
                // dropped.
                if (_closeDelayDisposable == null) return;

                if (es != null)
                {
                    es.enabled = true;
                }
                _closeDelayDisposable.Dispose();
                _closeDelayDisposable = null;

                if (res.HasResult)
                {
                    SimpleLogger.Logger.Log("DRB: collect bonus approved");
                    NetworkManager.BonusDayNumber = -1;
                    // The amounts shown are the change in the user's balances since the request,
                    // read when the reply arrives. Example: 100 coins before and 250 now shows +
                    // 150. A change of zero or less adds no item.
                    var addCoins = _networkManager.Client.User.DbEntity.Coins - coinsBeforeCollect;
                    var addCrystals= _networkManager.Client.User.DbEntity.Gold - gemsBeforeCollect;
                    // Chest days show steel chest items and play the chest sounds. Other days show
                    // plain currency items with their base sprites.
                    if (Info.ChestContent != null && !Info.ChestContent.IsEmpty)
                    {
                        SimpleLogger.Logger.Log("DRB: received chest: c="+addCoins+" g="+addCrystals);
                        if (addCoins > 0)
                        {
                            CollectedPopup.AddItem(
                                new CollectedItemInfo(
                                    CollectedPopup.ChestType.Steel,
                                    CollectedPopup.Item.Gold,
                                    "+ "+addCoins));
                        }
                        if (addCrystals > 0)
                        {
                            CollectedPopup.AddItem(
                                new CollectedItemInfo(
                                    CollectedPopup.ChestType.Steel,
                                    CollectedPopup.Item.Crystals,
                                    "+ "+addCrystals));
                        }
                        AudioManager.Instance.PlayUISound(MenuSound.UI.BonusChestAppearJinjle, SoundPriority.Low);
                        AudioManager.Instance.PlayUISoundsList(
                            new List<MenuSound.UI>()
                            {
                                MenuSound.UI.BonusChestAppear,
                                MenuSound.UI.BonusChestMove,
                            }, SoundPriority.High
                        );
                    }
                    else
                    {
                        SimpleLogger.Logger.Log("DRB: received simple: c="+addCoins+" g="+addCrystals);
                        if (addCoins > 0)
                        {
                            CollectedPopup.AddItem(
                                new CollectedItemInfo(
                                    CollectedPopup.Item.Gold,
                                    RewardParser.GetSpriteBase(CollectedPopup.Item.Gold),
                                    "+ "+addCoins));
                        }
                        if (addCrystals > 0)
                        {
                            CollectedPopup.AddItem(
                                new CollectedItemInfo(
                                    CollectedPopup.Item.Crystals,
                                    RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals),
                                    "+ "+addCrystals));
                        }
                    }
                }
                else
                {
                    SimpleLogger.Logger.Log("DRB: collect bonus NOT approved");
                    // A refused collect still opens CollectedPopup, with one placeholder item
                    // instead of rewards.
                    CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Slot, "bonus_red-button", "undefined"));
                }
                // Reached for both outcomes. The caption animates in, the body shows, and both
                // CollectedPopup handlers are attached before the popup is shown.
                CaptionAnimator.SetBool("out", false);
                CaptionAnimator.SetBool("in", true);
                BodyVisible = true;
                DueDateVisible = false;
                CollectedPopup.OnClose += UpdateHeaderOnCollected;
                CollectedPopup.OnCollect += OnCollecting;
                CollectedPopup.Show();
            };
        }

        /// <summary>
        /// Handles CollectedPopup's collect event once: it detaches itself, animates the caption
        /// out and marks the bonus collected. The close that follows is routed to
        /// OnCollectFinished.
        /// </summary>
        private void OnCollecting()
        {
            SimpleLogger.Logger.Log("DRB: Collect bonus, internal index #" + _internalDay);
            CollectedPopup.OnCollect -= OnCollecting;
            CaptionAnimator.SetBool("in", false);
            CaptionAnimator.SetBool("out", true);
            BodyVisible = false;
            Collected = true;
            CollectedPopup.OnClose += OnCollectFinished;
        }

        private void OnCollectFinished()
        {
            CollectedPopup.OnClose -= OnCollectFinished;
            // The due chest shows only on day 6 when at least 24 hours remain before the cycle
            // ends. A missing end time falls back to server now, which gives zero hours and closes
            // the popup. Example: 30 hours left on day 6 shows the chest, while 10 hours left
            // closes.
            if (CurrentDay != 6 ||
                _networkManager.Client.User.DbEntity.DailyBonusCycleEndAt.GetValueOrDefault(_networkManager.Client.ServerUtcNow).Subtract(_networkManager.Client.ServerUtcNow).TotalHours < 24.0)
            {
                ClosePopup();
                return;
            }

            DueDateVisible = true;
            DueTime = "1 " + Language.Get("DAILY_DAY");
            DueChestAnimator.SetBool("out", false);
            DueChestAnimator.SetBool("in", true);
            if (_closeDelayDisposable != null)
            {
                _closeDelayDisposable.Dispose();
            }
            // The due chest stays up for 15 seconds unless ClosePopup is called first.
            _closeDelayDisposable = Observable.Timer(TimeSpan.FromSeconds(15)).Subscribe(_ =>
            {
                ClosePopup();
            });
        }

        /// <summary>
        /// Subscribed to CollectedPopup.OnClose and also called from the timeout. It detaches
        /// itself, copies the current balances into the header and ends the manual stat hold set in
        /// DoShow.
        /// </summary>
        private void UpdateHeaderOnCollected()
        {
            CollectedPopup.OnClose -= UpdateHeaderOnCollected;
            Header.Coins = _networkManager.Client.User.DbEntity.Coins;
            Header.Crystals = _networkManager.Client.User.DbEntity.Gold;
            Header.ManualStatUpdate = false;
        }

        [Inject]
        public PopupQueue PopupQueue { get; set; }

        public void ShowPopup()
        {
            SimpleLogger.Logger.Log("DRB: ShowPopup");
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            SimpleLogger.Logger.Log("DRB: ClosePopup");
            // While both this popup and CollectedPopup are visible, closing means collecting. An
            // uncollected bonus goes to CollectedPopup.Collect and nothing leaves the queue yet;
            // an already collected one does nothing here. Otherwise the popup leaves the queue,
            // and a shown due chest has its timer cancelled and animates out.
            if (Visible && CollectedPopup.Visible)
            {
                if (!Collected)
                {
                    CollectedPopup.Collect();
                }
            }
            else
            {
                PopupQueue.RemoveFromQueue(this);
                if (DueDateVisible)
                {
                    // выключаем таймер и начинаем затенять фасад просмотра награды
                    if (_closeDelayDisposable != null)
                    {
                        _closeDelayDisposable.Dispose();
                    }
                    _closeDelayDisposable = null;
                    DueChestAnimator.SetBool("in", false);
                    DueChestAnimator.SetBool("out", true);
                }
            }
        }

        public void Dispose()
        {
            // Dropping the visibility handler and any pending timer keeps neither callback running
            // against a disposed popup.
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            if (_closeDelayDisposable != null)
            {
                _closeDelayDisposable.Dispose();
            }
            _closeDelayDisposable = null;
        }

        public EZData.Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public EZData.Property<bool> DueDateVisibleProperty
        {
            get { return _privateDueDateVisibleProperty; }
        }

        public bool DueDateVisible
        {
            get { return DueDateVisibleProperty.GetValue(); }
            set { DueDateVisibleProperty.SetValue(value); }
        }

        public EZData.Property<bool> BodyVisibleProperty
        {
            get { return _privateBodyVisibleProperty; }
        }

        public bool BodyVisible
        {
            get { return BodyVisibleProperty.GetValue(); }
            set { BodyVisibleProperty.SetValue(value); }
        }

        public EZData.Property<int> CurrentDayProperty
        {
            get { return _privateCurrentDayProperty; }
        }

        public int CurrentDay
        {
            get { return CurrentDayProperty.GetValue(); }
            set { CurrentDayProperty.SetValue(value); }
        }

        public EZData.Property<int> DaysLeftProperty
        {
            get { return _privateDaysLeftProperty; }
        }

        public int DaysLeft
        {
            get { return DaysLeftProperty.GetValue(); }
            set { DaysLeftProperty.SetValue(value); }
        }

        public EZData.Property<string> DueTimeProperty
        {
            get { return _privateDueTimeProperty; }
        }

        public string DueTime
        {
            get { return DueTimeProperty.GetValue(); }
            set { DueTimeProperty.SetValue(value); }
        }

        public EZData.Property<Animator> CaptionAnimatorProperty
        {
            get { return _privateCaptionAnimatorProperty; }
        }

        public Animator CaptionAnimator
        {
            get { return CaptionAnimatorProperty.GetValue(); }
            set { CaptionAnimatorProperty.SetValue(value); }
        }

        public EZData.Property<Animator> DueChestAnimatorProperty
        {
            get { return _privateDueChestAnimatorProperty; }
        }

        public Animator DueChestAnimator
        {
            get { return DueChestAnimatorProperty.GetValue(); }
            set { DueChestAnimatorProperty.SetValue(value); }
        }
    }
}
