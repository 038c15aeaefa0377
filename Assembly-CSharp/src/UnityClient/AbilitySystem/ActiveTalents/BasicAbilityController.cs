/*
 * Drives an active talent's HUD state: Use moves Ready to Casting and starts one timer for casting
 * plus active time, after which StartCooldown either returns to Ready at once or enters InCooldown
 * and counts down every frame, raising the seconds left and the fraction left. Every timer and
 * frame subscription is held in _disposables, which is cleared when the cooldown starts, when it
 * ends and in Destroy. Mana cost and cooldown come from the active level matching the
 * UserAbility's upgrade level.
 */
using System;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UniRx;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.ActiveTalents
{
    /// <summary>
    /// Active talent of a hero as the HUD sees it: Ready, then Casting for its casting and active
    /// time, then InCooldown until its cooldown has run out.
    /// </summary>
    public class BasicAbilityController
    {
        private readonly BasicAbilitySettings _settings;
        private readonly Hero _owner;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Seconds of cooldown left; only meaningful while State is InCooldown.
        /// </summary>
        private float _cooldownLeft;

        public event Action<AbilityState> OnAbilityStateChangedEvent;
        public event Action<float> OnCooldownTimerChangedEvent;
        public event Action<float> OnCooldownTimerProgressChangedEvent;

        public static BasicAbilityController Create(UserAbility ability, BasicAbilitySettings settings, Hero owner)
        {
            return new BasicAbilityController(ability, settings, owner);
        }

        public BasicAbilityController(UserAbility ability, BasicAbilitySettings settings, Hero owner)
        {
            Ability = ability;
            _settings = settings;
            _owner = owner;
            // Set directly, so no state-changed event is raised for the initial Ready.
            State = AbilityState.Ready;
        }

        public UserAbility Ability { get; private set; }

        public BasicAbilitySettings Settings
        {
            get { return _settings; }
        }

        public string Name
        {
            get { return _settings.DbEntity.Name; }
        }

        public AbilityState State { get; private set; }

        public bool IsInCooldown
        {
            get { return State == AbilityState.InCooldown; }
        }

        public bool IsAbilityReadyToUse
        {
            get { return State == AbilityState.Ready; }
        }

        /// <summary>
        /// Mana cost of the talent's upgrade level; 0 when the talent has no such active level.
        /// </summary>
        public int ManaCost
        {
            get
            {
                var level = ActiveLevel;
                return level != null ? level.ManaCost : 0;
            }
        }

        private AbilityActiveLevel ActiveLevel
        {
            // May be null; ManaCost then reports 0 and StartCooldown treats the cooldown as 0.
            get { return _settings.DbEntity.TryGetLevelActive(Ability.UpgradeLevel); }
        }

        /// <summary>
        /// Times in the settings are milliseconds. A talent that is not ready is not used again.
        /// </summary>
        public void Use()
        {
            // Calls during Casting or InCooldown are ignored, so one use cannot overlap another.
            if (State != AbilityState.Ready)
            {
                return;
            }

            SimpleLogger.Logger.Log<BasicAbilityController>("Use -> " + Name + ", owner " + _owner.PlayerName);
            SetState(AbilityState.Casting);

            // Example: CastingTime.Base 500 and ActivatedTime.Base 1500 give 0.5 + 1.5 = 2 s until
            // the cooldown starts; without ActivatedTime it is 0.5 s.
            var castingTime = _settings.CastingTime.Base * 0.001f;
            var activatedTime = _settings.ActivatedTime.HasValue ? _settings.ActivatedTime.Value.Base * 0.001f : 0f;
            Observable.Timer(TimeSpan.FromSeconds(castingTime + activatedTime))
                .Subscribe(_ => StartCooldown())
                .AddTo(_disposables);
        }

        private void StartCooldown()
        {
            // Disposes the finished casting timer, which is the subscription this method runs
            // from.
            _disposables.Clear();
            var level = ActiveLevel;
            // A Cooldown of 3000 ms gives 3 s; zero, negative or no active level goes straight to
            // Ready without any cooldown events.
            var cooldown = level != null ? level.Cooldown * 0.001f : 0f;
            if (cooldown <= 0f)
            {
                SetState(AbilityState.Ready);
                return;
            }

            _cooldownLeft = cooldown;
            SetState(AbilityState.InCooldown);
            Observable.EveryUpdate().Subscribe(_ =>
            {
                // The clamp makes the last frame report exactly 0 seconds and progress 0; e.g.
                // cooldown 3 s and deltaTime 0.5 give 2.5 s left and progress 0.833.
                _cooldownLeft = Mathf.Max(0f, _cooldownLeft - Time.deltaTime);
                RaiseFloat(OnCooldownTimerChangedEvent, _cooldownLeft);
                // Counts down from 1 to 0 over the cooldown.
                RaiseFloat(OnCooldownTimerProgressChangedEvent, _cooldownLeft / cooldown);
                if (_cooldownLeft <= 0f)
                {
                    // Cleared before raising Ready, so a handler that calls Use at once adds its
                    // new timer after the clear and keeps it.
                    _disposables.Clear();
                    SetState(AbilityState.Ready);
                }
            }).AddTo(_disposables);
        }

        public void Destroy()
        {
            // Stops any pending timer or countdown but leaves State as it is and raises no event.
            _disposables.Clear();
        }

        private void SetState(AbilityState state)
        {
            // State is set before the event, so handlers reading State, IsInCooldown or
            // IsAbilityReadyToUse see the new value.
            State = state;
            if (OnAbilityStateChangedEvent != null)
            {
                OnAbilityStateChangedEvent(state);
            }
        }

        private static void RaiseFloat(Action<float> handler, float value)
        {
            if (handler != null)
            {
                handler(value);
            }
        }
    }
}
