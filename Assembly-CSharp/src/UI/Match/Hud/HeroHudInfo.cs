/*
 * Keeps a bindable HUD view of one hero. SetHero copies the hero's current health, mana, regen,
 * team and class. It then subscribes to the hero's reactive values so the Property fields follow
 * later changes, and it collects those subscriptions in _disposables, which Destroy clears. A
 * death starts a revive countdown that waits 2000 ms and then updates RemainReviveTime once a
 * second, where -1 means no countdown; a respawn cancels it. Flag events and the king stream drive
 * HasFlag, IsKing and HasFlagOrKing.
 */
namespace UI.Match.Hud
{
    using UnityClient.Heroes;
    using UnityClient.Heroes.Models;

    using System;
    using EZData;
    using UniRx;
    using UnityEngine;

    public class HeroHudInfo : Context
    {
        #region Fields
        /// <summary>
        /// SetHero sets this field, and Reset and the respawn handler read it, so SetHero must be
        /// called first.
        /// </summary>
        private Hero _hero;

        /// <summary>
        /// Delay in milliseconds from a death to the start of the countdown. Hero_OnDied subtracts
        /// the same two seconds from ReviveTime.
        /// </summary>
        private const float _timerWaitTimeInMillisec = 2000f;
        /// <summary>
        /// Holds every subscription made by SetHero. Clear in Destroy disposes them all and leaves
        /// the collection reusable.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Both timer handles start as Disposable.Empty, so disposing them before any death does
        /// nothing.
        /// </summary>
        private IDisposable _reviveTimerDisposable = Disposable.Empty;
        private IDisposable _reviveTimerDelayDisposable = Disposable.Empty;
        /// <summary>
        /// Starts at -1, the value that means no countdown is running.
        /// </summary>
        private readonly Property<int> _privateRemainReviveTimeProperty = new Property<int>(-1);

        private readonly Property<string> _privateClassIconProperty = new Property<string>();

        private readonly Property<float> _privateCurrentHealthProgressProperty = new Property<float>();

        private readonly Property<int> _privateCurrentHealthProperty = new Property<int>();

        private readonly Property<int> _privateMaxHealthProperty = new Property<int>();

        private readonly Property<float> _privateCurrentManaProgressProperty = new Property<float>();

        private readonly Property<bool> _privateFriendlyProperty = new Property<bool>();

        private readonly Property<int> _privateCurrentManaProperty = new Property<int>();

        private readonly Property<int> _privateCurrentManaRegenProperty = new Property<int>();

        private readonly Property<int> _privateMaxManaProperty = new Property<int>();

        private readonly Property<bool> _privateHasFriendlyFlagProperty = new Property<bool>();

        private readonly Property<bool> _privateHasOpponentFlagProperty = new Property<bool>();

        private readonly Property<byte> _privateTeamIdProperty = new Property<byte>();

        private readonly Property<bool> _privateHasFlagProperty = new Property<bool>();

        private readonly Property<Color> _privateFlagColorProperty = new Property<Color>();

        private readonly Property<bool> _privateIsKingProperty = new Property<bool>();

        private readonly Property<bool> _privateHasFlagOrKingProperty = new Property<bool>();
        #endregion

        #region Init
        /// <summary>
        /// Revive time in milliseconds, converted to seconds in Hero_OnDied. Set it before the hero
        /// dies.
        /// </summary>
        public int ReviveTime { private get; set; }

        /// <summary>
        /// Pushes the current values first and then subscribes, so the HUD is correct before any
        /// change arrives. Call Destroy before reusing this instance for another hero, because each
        /// call adds subscriptions.
        /// </summary>
        public void SetHero(Hero hero)
        {
            _hero = hero;
            SetHp(_hero.Hp.Value, _hero.MaxHp);

            // MaxHp is read afresh on each health change rather than observed. A change to the
            // maximum alone therefore reaches the HUD only with the next health change.
            _hero.Hp.Subscribe(v =>
            {
                SetHp(v, _hero.MaxHp);
            }).AddTo(_disposables);

            SetMana(_hero.ManaCurrent.Value, _hero.MaxMana.Value);
            CurrentManaRegen = hero.ManaRegen.Value;
            TeamId = hero.TeamId;
            // Each mana stream pairs its new value with the other stream's current Value, so
            // current and max stay consistent whichever one changes.
            _hero.MaxMana.Subscribe(v =>
            {
                SetMana(_hero.ManaCurrent.Value, v);
            }).AddTo(_disposables);

            _hero.ManaCurrent.Subscribe(v =>
            {
                SetMana(v, _hero.MaxMana.Value);
            }).AddTo(_disposables);

            _hero.ManaRegen.Subscribe(v =>
            {
                CurrentManaRegen = v;
            }).AddTo(_disposables);

            // A respawn arrives as a plain event, while a death comes from the IsDead stream. Only
            // true IsDead values reach Hero_OnDied, so coming back to life is handled only by
            // Hero_OnRespawned.
            _hero.OnRespawned += Hero_OnRespawned;
            _hero.IsDead.Where(v => v).Subscribe(Hero_OnDied).AddTo(_disposables);
            // The icon key is the class id formatted as text.
            ClassIcon = _hero.Info.Character.Class.Id.ToString();
            _hero.FlagHandler.FlagEvent.Subscribe(OnFlagEvent).AddTo(_disposables);
            _hero.King.Subscribe(SetKing).AddTo(_disposables);
        }

        /// <summary>
        /// HasFlagOrKing is overwritten with the king state rather than combined with HasFlag, so
        /// losing the king state clears it even while a flag is held.
        /// </summary>
        private void SetKing(bool isKing)
        {
            IsKing = isKing;
            HasFlagOrKing = isKing;
        }

        /// <summary>
        /// PickUp sets both flag properties, and Drop and Capture clear both. Any other event
        /// clears HasFlag only and leaves HasFlagOrKing, which may reflect the king state.
        /// </summary>
        private void OnFlagEvent(FlagInfoEvent e)
        {
            FlagHeroEvent flagEvent = e.FlagHeroEvent;
            switch (flagEvent)
            {
                case FlagHeroEvent.PickUp:
                    HasFlagOrKing = true;
                    HasFlag = true;
                    break;
                case FlagHeroEvent.Drop:
                    HasFlagOrKing = false;
                    HasFlag = false;
                    break;
                case FlagHeroEvent.Capture:
                    HasFlagOrKing = false;
                    HasFlag = false;
                    break;
                default:
                    HasFlag = false;
                    break;
            }
        }

        /// <summary>
        /// Progress is current divided by max in float; for example, 30 of 120 gives 0.25. A max of
        /// 0 gives infinity or NaN instead of throwing.
        /// </summary>
        private void SetHp(int currentHp, int maxXp)
        {
            CurrentHealth = currentHp;
            MaxHealth = maxXp;
            CurrentHealthProgress = (float)currentHp / maxXp;
        }

        /// <summary>
        /// Same ratio as SetHp, applied to mana; for example, 50 of 200 gives 0.25.
        /// </summary>
        private void SetMana(int currentMana, int maxMana)
        {
            CurrentMana = currentMana;
            MaxMana = maxMana;
            CurrentManaProgress = (float)currentMana / maxMana;
        }
        
        /// <summary>
        /// Restores MaxHealth from the hero, stops both the pending delay and the running interval,
        /// and hides the countdown.
        /// </summary>
        private void Hero_OnRespawned()
        {
            MaxHealth = _hero.MaxHp;
            _reviveTimerDisposable.Dispose();
            _reviveTimerDelayDisposable.Dispose();
            RemainReviveTime = -1;
        }

        /// <summary>
        /// Trace with ReviveTime 10000: initialTime is 10 - 2 = 8. After the 2000 ms delay, the
        /// interval ticks each second with t = 0, 1, 2 and so on. t = 0 shows 7, t = 6 shows 1, and
        /// t = 7 gives 0, which is shown as -1. So the first value appears 3 s after death, and -1
        /// appears at 10 s. The interval keeps ticking until a respawn or Destroy disposes it.
        /// </summary>
        private void Hero_OnDied(bool val)
        {
            int remainTime;
            int initialTime = Mathf.RoundToInt(ReviveTime*0.001f - 2);
            _reviveTimerDelayDisposable = Observable.Timer(TimeSpan.FromMilliseconds(_timerWaitTimeInMillisec))
                .Subscribe(_ => {
                    // The interval handle is stored so that Hero_OnRespawned or Destroy can stop
                    // it.
                    _reviveTimerDisposable = Observable.Interval(TimeSpan.FromMilliseconds(1000)).Subscribe(t => {
                        remainTime = initialTime - Mathf.RoundToInt(t) - 1;
                        RemainReviveTime = remainTime <= 0 ? -1 : remainTime;
                    });
                    // Releases the finished delay; this handle is reassigned only at the next
                    // death.
                    _reviveTimerDelayDisposable.Dispose();
                });
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Countdown in whole seconds, or -1 when none is running.
        /// </summary>
        public Property<int> RemainReviveTimeProperty { get { return _privateRemainReviveTimeProperty; } }
        
        public int RemainReviveTime
        {
            get { return RemainReviveTimeProperty.GetValue(); }
            set { RemainReviveTimeProperty.SetValue(value); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Stops the revive timers, disposes every SetHero subscription, and clears the flag and
        /// king display.
        /// </summary>
        public void Destroy()
        {
            _reviveTimerDisposable.Dispose();
            _reviveTimerDelayDisposable.Dispose();
            _disposables.Clear();
            HasFlag = false;
            IsKing = false;
        }

        /// <summary>
        /// Clears the king state and sets MaxHealth from InitialHP, leaving current health and mana
        /// as they are.
        /// </summary>
        public void Reset()
        {
            SetKing(false);
            MaxHealth = _hero.InitialHP;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The accessors below follow the same pattern: a Property&lt;T&gt; exposed for EZData
        /// binding, plus a plain getter and setter that go through GetValue and SetValue.
        /// </summary>
        public Property<string> ClassIconProperty { get { return _privateClassIconProperty; } }

        public string ClassIcon
        {
            get { return ClassIconProperty.GetValue(); }
            set { ClassIconProperty.SetValue(value); }
        }

        public Property<float> CurrentHealthProgressProperty { get { return _privateCurrentHealthProgressProperty; } }

        public float CurrentHealthProgress
        {
            get { return CurrentHealthProgressProperty.GetValue(); }
            set { CurrentHealthProgressProperty.SetValue(value); }
        }

        public Property<int> CurrentHealthProperty { get { return _privateCurrentHealthProperty; } }

        public int CurrentHealth
        {
            get { return CurrentHealthProperty.GetValue(); }
            set { CurrentHealthProperty.SetValue(value); }
        }

        public Property<int> MaxHealthProperty { get { return _privateMaxHealthProperty; } }

        public int MaxHealth
        {
            get { return MaxHealthProperty.GetValue(); }
            set { MaxHealthProperty.SetValue(value); }
        }

        public Property<float> CurrentManaProgressProperty { get { return _privateCurrentManaProgressProperty; } }

        public float CurrentManaProgress
        {
            get { return CurrentManaProgressProperty.GetValue(); }
            set { CurrentManaProgressProperty.SetValue(value); }
        }

        public Property<bool> FriendlyProperty { get { return _privateFriendlyProperty; } }

        public bool Friendly
        {
            get { return FriendlyProperty.GetValue(); }
            set { FriendlyProperty.SetValue(value); }
        }

        public Property<int> CurrentManaProperty { get { return _privateCurrentManaProperty; } }

        public int CurrentMana
        {
            get { return CurrentManaProperty.GetValue(); }
            set { CurrentManaProperty.SetValue(value); }
        }

        public Property<int> CurrentManaRegenProperty { get { return _privateCurrentManaRegenProperty; } }

        public int CurrentManaRegen
        {
            get { return CurrentManaRegenProperty.GetValue(); }
            set { CurrentManaRegenProperty.SetValue(value); }
        }

        public Property<int> MaxManaProperty { get { return _privateMaxManaProperty; } }

        public int MaxMana
        {
            get { return MaxManaProperty.GetValue(); }
            set { MaxManaProperty.SetValue(value); }
        }

        public Property<bool> HasFriendlyFlagProperty { get { return _privateHasFriendlyFlagProperty; } }

        public bool HasFriendlyFlag
        {
            get { return HasFriendlyFlagProperty.GetValue(); }
            set { HasFriendlyFlagProperty.SetValue(value); }
        }

        public Property<bool> HasOpponentFlagProperty { get { return _privateHasOpponentFlagProperty; } }

        public bool HasOpponentFlag
        {
            get { return HasOpponentFlagProperty.GetValue(); }
            set { HasOpponentFlagProperty.SetValue(value); }
        }

        public Property<byte> TeamIdProperty { get { return _privateTeamIdProperty; } }

        public byte TeamId
        {
            get { return TeamIdProperty.GetValue(); }
            set { TeamIdProperty.SetValue(value); }
        }

        public Property<bool> HasFlagProperty { get { return _privateHasFlagProperty; } }

        public bool HasFlag
        {
            get { return HasFlagProperty.GetValue(); }
            set { HasFlagProperty.SetValue(value); }
        }

        public Property<Color> FlagColorProperty { get { return _privateFlagColorProperty; } }

        public Color FlagColor
        {
            get { return FlagColorProperty.GetValue(); }
            set { FlagColorProperty.SetValue(value); }
        }

        public Property<bool> IsKingProperty { get { return _privateIsKingProperty; } }

        public bool IsKing
        {
            get { return IsKingProperty.GetValue(); }
            set { IsKingProperty.SetValue(value); }
        }

        public Property<bool> HasFlagOrKingProperty { get { return _privateHasFlagOrKingProperty; } }

        public bool HasFlagOrKing
        {
            get { return HasFlagOrKingProperty.GetValue(); }
            set { HasFlagOrKingProperty.SetValue(value); }
        }
        #endregion
    }
}
