/*
 * Plays the reward sequence for an opened chest as a queued popup. Show clears the previous run,
 * converts the chest's world position to a screen fraction and queues the popup. When Visible
 * turns true, OnShow starts a coin flight if any coin reward is positive and, for talent cards,
 * launches one ChestItemFlyContext per card every 0.4 s. The first card to land triggers the
 * talent zoom and the last one closes the popup 15 frames later; with no talent cards it closes
 * after 25 frames. Self-removing handlers on two internal events chain these steps, and
 * StopAndClear resets them along with the launch interval and the coin zoom timer.
 */
using System;
using System.Linq;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.Client;
using QuaneRel.Chests;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuaneRel.InGame;
using UnityClient;
using Assets.Scripts.Contexts.MenuContext;

namespace QuaneRel.Chests
{
    public class ChestRewardAnimationContext : EZData.Context, IDisposable, IQueablePopup, IVisible
    {
        #region Binded properties
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
      	private readonly Property<Transform> _privateCoinFlyTransformProperty = new Property<Transform>();
      	private readonly Property<Animator> _privateCoinFlyAnimatorProperty = new Property<Animator>();
      	private readonly Property<Animator> _privateCoinLongFlyAnimatorProperty = new Property<Animator>();
      	private readonly Property<bool> _privateCoinLongFlyProperty = new Property<bool>();
      	private readonly Property<Transform> _privateTalentTargetProperty = new Property<Transform>();
      	private readonly Property<Transform> _privateCoinTargetProperty = new Property<Transform>();
      	private readonly Property<Animator> _privateTalentTargetAnimatorProperty = new Property<Animator>();
      	private readonly Property<Animator> _privateCoinTargetAnimatorProperty = new Property<Animator>();
      	private readonly Collection<ChestItemFlyContext> _privateCardItems = new Collection<ChestItemFlyContext>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
      	public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false);} }
      	public Property<Transform> CoinFlyTransformProperty { get { return _privateCoinFlyTransformProperty; } }
      	public Transform CoinFlyTransform { get { return CoinFlyTransformProperty.GetValue(); } set { CoinFlyTransformProperty.SetValue(value, false);} }
      	public Property<Animator> CoinFlyAnimatorProperty { get { return _privateCoinFlyAnimatorProperty; } }
      	public Animator CoinFlyAnimator { get { return CoinFlyAnimatorProperty.GetValue(); } set { CoinFlyAnimatorProperty.SetValue(value, false);} }
      	public Property<Animator> CoinLongFlyAnimatorProperty { get { return _privateCoinLongFlyAnimatorProperty; } }
      	public Animator CoinLongFlyAnimator { get { return CoinLongFlyAnimatorProperty.GetValue(); } set { CoinLongFlyAnimatorProperty.SetValue(value, false);} }
      	public Property<bool> CoinLongFlyProperty { get { return _privateCoinLongFlyProperty; } }
      	public bool CoinLongFly { get { return CoinLongFlyProperty.GetValue(); } set { CoinLongFlyProperty.SetValue(value, false);} }
      	public Property<Transform> TalentTargetProperty { get { return _privateTalentTargetProperty; } }
      	public Transform TalentTarget { get { return TalentTargetProperty.GetValue(); } set { TalentTargetProperty.SetValue(value, false);} }
      	public Property<Transform> CoinTargetProperty { get { return _privateCoinTargetProperty; } }
      	public Transform CoinTarget { get { return CoinTargetProperty.GetValue(); } set { CoinTargetProperty.SetValue(value, false);} }
      	public Property<Animator> TalentTargetAnimatorProperty { get { return _privateTalentTargetAnimatorProperty; } }
      	public Animator TalentTargetAnimator { get { return TalentTargetAnimatorProperty.GetValue(); } set { TalentTargetAnimatorProperty.SetValue(value, false);} }
      	public Property<Animator> CoinTargetAnimatorProperty { get { return _privateCoinTargetAnimatorProperty; } }
      	public Animator CoinTargetAnimator { get { return CoinTargetAnimatorProperty.GetValue(); } set { CoinTargetAnimatorProperty.SetValue(value, false);} }
      	#endregion
      	
      	public Collection<ChestItemFlyContext> CardItems { get { return _privateCardItems; } }
      	

        #region Dependencies

        readonly ChestManager _chestManager;

        /// <summary>
        /// Pending timer for the coin zoom; it starts as Disposable.Empty so it can be disposed
        /// before any timer exists.
        /// </summary>
        IDisposable _scheduledCoinZoomEffect = Disposable.Empty;
        /// <summary>
        /// Subscription to the 0.4 s interval that launches card flights; _playing is true while a
        /// batch is in progress.
        /// </summary>
        IDisposable _playingDisposable = Disposable.Empty;

        Vector2 _chestPosition;
        ChestContentContext _chestContent;

        bool _playing;

        /// <summary>
        /// OnFirstItemPlayed fires when the first card of a batch lands and OnItemsPlayed when the
        /// last one does; handlers remove themselves so they act once.
        /// </summary>
        Action OnItemsPlayed;
        Action OnFirstItemPlayed;

        #endregion

        #region Constructor
        public ChestRewardAnimationContext(ChestManager chestManager)
        {
            _chestManager = chestManager;

            // OnShow runs on every change of Visible and ignores changes to false.
            VisibleProperty.OnChange += OnShow;
        }
        #endregion

        #region Interface

        public void Show(ChestContentContext chestContent, Vector3 chestPosition)
        {
            StopAndClear();

            _chestContent = chestContent;

            // The world position goes through the menu camera to pixels, then is divided by screen
            // size into the 0..1 anchor fraction that ChestItemFlyContext.Play expects; on
            // 1920x1080 a point at (960, 270) becomes (0.5, 0.25).
            var position = global::MenuCamera.Instance.GetComponent<Camera>().WorldToScreenPoint(chestPosition);
            _chestPosition = new Vector2(position.x / Screen.width, position.y / Screen.height);

            // Queued rather than shown directly; the animation work starts in OnShow once Visible
            // turns true.
            ShowPopup();
        }

        void OnShow()
        {
            if (!Visible)
            {
                return;
            }

            if (_chestContent.TalentCards.Count > 0)
            {
                PlayTalentAnimation(_chestContent.TalentCards);
                // These handlers are added after PlayTalentAnimation because its StopAndClear
                // removes them; the first landing triggers the talent zoom and the last schedules
                // the close.
                OnFirstItemPlayed += PlayZoomEffect_Talent;
                OnItemsPlayed += ScheduledClose;
            }
            else
            {
                // Without talent cards there is no card chain to wait for, so the popup closes
                // after 25 frames.
                Observable.TimerFrame(25, FrameCountType.Update)
                .Subscribe(_ =>
                {
                    Close();
                });
            }

            // Runs last because the StopAndClear inside PlayTalentAnimation disposes the coin zoom
            // timer that this call sets up.
            PlayCurrencyAnimation(_chestContent.CurrencyRewards);
        }

        /// <summary>
        /// Swaps itself for ScheduledClose: it launches one currency card per reward, and that
        /// batch's first landing triggers the coin zoom.
        /// </summary>
        void ScheduledCurrencyCardAnim()
        {
            OnItemsPlayed -= ScheduledCurrencyCardAnim;

            PlayCurrencyCardAnimation(_chestContent.CurrencyRewards);
            OnItemsPlayed += ScheduledClose;

            OnFirstItemPlayed += PlayZoomEffect_Coin;
        }

        void ScheduledClose()
        {
            OnItemsPlayed -= ScheduledClose;

            // Waits 15 frames after the last card lands before closing.
            Observable.TimerFrame(15, FrameCountType.Update)
            .Subscribe(_ =>
            {
                Close();
            });
        }

        #endregion

        #region Private methods

        void PlayTalentAnimation(Collection<TalentCardRewardContext> talentCards)
        {
            StopAndClear();
            for (int t = 0, max = talentCards.Count; t < max; t++)
            {
                var talentCard = talentCards.GetItem(t);
                // An amount of 10 or more sets ThreeCards and 50 or more also sets FiveCards, so
                // 60 sets both and 5 sets neither.
                var context = new ChestItemFlyContext { Talent = true, Icon = talentCard.Icon, ThreeCards = (talentCard.Amount >= 10), FiveCards = (talentCard.Amount >= 50) };
                // Each item gets its target before PlayItems, since the flight reads it 14 frames
                // after Play.
                context.SetTarget(TalentTarget.position);
                CardItems.Add(context);
            }

            PlayItems();
        }

        void PlayCurrencyAnimation(Collection<CurrencyRewardContext> currencyRewards)
        {
            // Only coin rewards with a positive amount start the coin flight; other currencies are
            // left out here.
            var hasGold = currencyRewards.Items.Any(source => source.Currency == Currency.Coin && source.Amount > 0);
            if (!hasGold)
            {
                return;
            }

            var canvasRT = CoinFlyTransform.GetComponent<RectTransform>();
            canvasRT.anchorMax = canvasRT.anchorMin = _chestPosition;
            canvasRT.anchoredPosition = Vector2.zero;

            // Turns the coin effect toward the coin target, using the backward direction of the
            // target's parent as up.
            CoinFlyTransform.LookAt(CoinTarget, -CoinTarget.parent.transform.forward);

            var localPos = CoinTarget.InverseTransformPoint(CoinFlyTransform.position);
            // Distance in the target's local space sets size and path: 560 gives scale 1, and 700
            // gives 1.25 and, being over 670, the long-flight animator.
            CoinFlyTransform.localScale = Vector3.one * (localPos.magnitude / 560);
            if (localPos.magnitude > 670)
                CoinLongFly = true;
            else
                CoinLongFly = false;

            if (CoinLongFly)
                CoinLongFlyAnimator.SetTrigger("flyup");
            else
                CoinFlyAnimator.SetTrigger("flyup");

            _scheduledCoinZoomEffect.Dispose();
            // The coin zoom fires after 40 frames unless PlayZoomEffect_Coin runs first through a
            // card landing, which disposes this timer.
            _scheduledCoinZoomEffect = Observable.TimerFrame(40, FrameCountType.Update)
                .Subscribe(_ =>
                {
                    PlayZoomEffect_Coin();
                });
        }

        void PlayCurrencyCardAnimation(Collection<CurrencyRewardContext> currencyRewards)
        {
            StopAndClear();

            for (int t = 0, max = currencyRewards.Count; t < max; t++)
            {
                var currencyReward = currencyRewards.GetItem(t);
                var context = new ChestItemFlyContext { Currency = true };
                context.SetTarget(CoinTarget.position);
                CardItems.Add(context);
            }

            PlayItems();
        }

        void PlayItems()
        {
            // Returns while a batch is running; _playing is cleared when the last card lands or by
            // StopAndClear.
            if (_playing)
            {
                return;
            }
            // Index of the next card, captured by the interval callback and advanced once per
            // tick.
            var i = 0;

            _playing = true;
            _playingDisposable.Dispose();
            // One card launches every 0.4 s: with three cards they leave at 0.4, 0.8 and 1.2 s,
            // and the interval is disposed after the third.
            _playingDisposable = Observable.Interval(TimeSpan.FromSeconds(0.4))
                .Subscribe(_ =>
                {
                    if (CardItems.Count <= i)
                    {
                        return;
                    }

                    CardItems.GetItem(i).Play(_chestPosition);

                    ++i;

                    if (i == 1)
                    {
                        // Hooked right after the first Play; the item lands only after its
                        // 14-frame jump and its flight, so the handler is in place in time.
                        CardItems.GetItem(0).OnPlayed += () =>
                        {
                            if (OnFirstItemPlayed != null) OnFirstItemPlayed();
                        };
                    }
                    // With one card, item 0 gets both the first-landed and the last-landed
                    // handler.
                    if (i == CardItems.Count)
                    {
                        _playingDisposable.Dispose();
                        if (i - 1 >= 0)
                            CardItems.GetItem(i - 1).OnPlayed += () =>
                            {
                                _playing = false;
                                if (OnItemsPlayed != null) OnItemsPlayed();
                            };
                        else
                        {
                            _playing = false;
                            if (OnItemsPlayed != null) OnItemsPlayed();
                        }
                    }
                });
        }

        void PlayZoomEffect_Talent()
        {
            // Self-removal makes the zoom a one-shot per landing chain.
            OnFirstItemPlayed -= PlayZoomEffect_Talent;

            TalentTargetAnimator.SetTrigger("play");
        }

        void PlayZoomEffect_Coin()
        {
            // Cancels the 40-frame fallback so the zoom triggers once, whichever path reaches it
            // first.
            _scheduledCoinZoomEffect.Dispose();
            OnFirstItemPlayed -= PlayZoomEffect_Coin;

            CoinTargetAnimator.SetTrigger("play");
        }

        /// <summary>
        /// Resets all batch state: stops the launch interval, drops the fly items, detaches every
        /// internal handler (removing one that is not attached does nothing) and cancels the coin
        /// zoom timer. Show, PlayTalentAnimation, PlayCurrencyCardAnimation, Close and Dispose
        /// start with it.
        /// </summary>
        void StopAndClear()
        {
            _playingDisposable.Dispose();
            _playing = false;
            CardItems.Clear();

            OnItemsPlayed -= ScheduledCurrencyCardAnim;
            OnItemsPlayed -= ScheduledClose;
            OnFirstItemPlayed -= PlayZoomEffect_Talent;
            OnFirstItemPlayed -= PlayZoomEffect_Coin;
            _scheduledCoinZoomEffect.Dispose();
        }
        #endregion

        #region IQueablePopup implementation

        /// <summary>
        /// Supplied by Ninject property injection; ShowPopup and ClosePopup need it to be set.
        /// </summary>
        [Ninject.Inject]
        public PopupQueue PopupQueue { get; set; }

        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this, false);
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }
        #endregion

        public void Close()
        {
            // StopAndClear runs first so the launch interval and the pending zoom timer stop along
            // with the popup.
            StopAndClear();

            ClosePopup();
        }

        #region IDisposable implementation

        void IDisposable.Dispose()
        {
            StopAndClear();
            // Unhooks OnShow from the Visible property that the constructor subscribed it to.
            VisibleProperty.OnChange -= OnShow;
        }
        #endregion
    }
}
