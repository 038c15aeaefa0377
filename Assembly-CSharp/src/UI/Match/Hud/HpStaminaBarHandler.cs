/*
 * Bindable view model for a hero's HUD bars. SetOwner subscribes to the hero's Hp and attack power
 * streams and to its respawn event, and the handlers write float and bool values that the UI reads
 * through the *Property accessors. Health uses two bars: the current fraction, and a trailing
 * "dec" bar that starts at the old fraction and drains every frame until it falls below the new
 * one. Attack power shows a partial bar while charging and a full bar at the maximum. Destroy
 * releases all subscriptions together.
 */
using System;
using EZData;
using UniRx;
using UnityEngine;
using UnityClient;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;

namespace UI.Match.Hud
{
    public class HpStaminaBarHandler : Context, IDestoyable
    {
        private Hero _owner;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Handle for the current per-frame drain of the trailing health bar. It starts as
        /// Disposable.Empty so the first ChangeHp can dispose it without a check.
        /// </summary>
        private IDisposable _hpDisposable = Disposable.Empty;

        /// <summary>
        /// Health and stamina start full at 1; the other values start at their type defaults, 0 or
        /// false.
        /// </summary>
        private readonly Property<float> _privateHealthProgressProperty = new Property<float>(1f);
        private readonly Property<float> _privateHealthProgressDecProperty = new Property<float>();
        private readonly Property<bool> _privateHealthProgressDecVisibleProperty = new Property<bool>();
        private readonly Property<float> _privateStaminaProperty = new Property<float>(1f);
        private readonly Property<bool> _privateStaminaDecVisibleProperty = new Property<bool>();
        private readonly Property<float> _privateStaminaDecProperty = new Property<float>();
        private readonly Property<bool> _privateStaminaVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateAttackPowerDecVisibleProperty = new Property<bool>();
        private readonly Property<float> _privateAttackPowerDecProperty = new Property<float>();
        private readonly Property<bool> _privateAttackPowerVisibleProperty = new Property<bool>();

        public HpStaminaBarHandler()
        {
        }

        /// <summary>
        /// Must be called before the bars update. Every stream subscription is added to
        /// _disposables; the respawn event handler is not, so Destroy removes it separately.
        /// </summary>
        public void SetOwner(Hero owner)
        {
            _owner = owner;
            _owner.OnRespawned += owner_Respawned;

            _owner.Hp.Subscribe(ChangeHp).AddTo(_disposables);

            // Reaching exactly 0 hp resets the owner's attack power handler.
            _owner.Hp.Where(hp => hp == 0).Subscribe(_=> { _owner.AttackPowerHandler.Reset(); }).AddTo(_disposables);

			_owner.AttackPowerHandler.CurrentPower.Where(p => p == 0).Subscribe(_ =>
				{
					AttackPowerDecVisible = false;
					AttackPowerVisible = false;
				}).AddTo(_disposables);


			// MaxPower is read on every emission. The three filters put each power value into
			// exactly one range: 0, between 0 and the maximum, or the maximum and above. Negative
			// values match none of them.
			_owner.AttackPowerHandler.CurrentPower.Where(p => p > 0 && p < _owner.AttackPowerHandler.MaxPower).Subscribe(ChangeAttack).AddTo(_disposables);

			_owner.AttackPowerHandler.CurrentPower.Where(p => p >= _owner.AttackPowerHandler.MaxPower).Subscribe(_ =>
				{
					AttackPowerDecVisible = false;
					AttackPowerVisible = true;
				}).AddTo(_disposables);
        }

        /// <summary>
        /// On respawn the trailing stamina bar is hidden and the main stamina bar is shown.
        /// </summary>
        private void owner_Respawned()
        {
            StaminaDecVisible = false;
            StaminaVisible = true;
        }

        private void ChangeHp(int hp)
        {
            // The trailing bar starts from the previous, already clamped, fraction, which is
            // captured before the new fraction is written.
            HealthProgressDec = HealthProgress;
            // For example, with InitialHP 1000 and hp dropping from 800 to 500, HealthProgressDec
            // becomes 0.8 and HealthProgress 0.5, so the trailing bar is shown.
            HealthProgress = hp/(float) _owner.InitialHP;

            HealthProgressDecVisible = HealthProgress < HealthProgressDec;
            HealthProgressDec = Mathf.Clamp(HealthProgressDec, 0f, 1f);
            // A living hero keeps at least a 0.05 sliver, so 10 hp of 1000 shows 0.05. Only hp of
            // zero or less empties the bar.
            HealthProgress = hp <= 0 ? 0f : Mathf.Clamp(HealthProgress, 0.05f, 1f);

            // Stops the previous drain so only one runs at a time, even when hits arrive faster
            // than a drain finishes.
            _hpDisposable.Dispose();
            // Drains one full bar per second of frame time. Going from 0.8 to below 0.5 takes
            // about 0.3 s, after which the trailing bar hides and the subscription disposes
            // itself. When hp rises the filter never passes, so the subscription stays idle until
            // the next ChangeHp or Destroy.
            _hpDisposable = Observable.EveryUpdate().Where(x => HealthProgressDecVisible && HealthProgress < HealthProgressDec).Subscribe(_ =>
                                                                                              {
                                                                                                  HealthProgressDec -= Time.deltaTime;
                                                                                                  HealthProgressDec = Mathf.Clamp(HealthProgressDec, 0f, 1f);
                                                                                                  if (HealthProgress > HealthProgressDec)
                                                                                                  {
                                                                                                      HealthProgressDecVisible = false;
                                                                                                      _hpDisposable.Dispose();
                                                                                                  }
                                                                                              });
        }

        public Property<float> HealthProgressProperty { get { return _privateHealthProgressProperty; } }

        public float HealthProgress
        {
            get { return HealthProgressProperty.GetValue(); }
            set { HealthProgressProperty.SetValue(value); }
        }

        public Property<float> HealthProgressDecProperty { get { return _privateHealthProgressDecProperty; } }

        public float HealthProgressDec
        {
            get { return HealthProgressDecProperty.GetValue(); }
            set { HealthProgressDecProperty.SetValue(value); }
        }

        public Property<bool> HealthProgressDecVisibleProperty { get { return _privateHealthProgressDecVisibleProperty; } }

        public bool HealthProgressDecVisible
        {
            get { return HealthProgressDecVisibleProperty.GetValue(); }
            set { HealthProgressDecVisibleProperty.SetValue(value); }
        }

        public Property<float> StaminaProperty { get { return _privateStaminaProperty; } }

        public float Stamina
        {
            get { return StaminaProperty.GetValue(); }
            set { StaminaProperty.SetValue(value); }
        }

        public Property<bool> StaminaDecVisibleProperty { get { return _privateStaminaDecVisibleProperty; } }

        public bool StaminaDecVisible
        {
            get { return StaminaDecVisibleProperty.GetValue(); }
            set { StaminaDecVisibleProperty.SetValue(value); }
        }

        public Property<float> StaminaDecProperty { get { return _privateStaminaDecProperty; } }

        public float StaminaDec
        {
            get { return StaminaDecProperty.GetValue(); }
            set { StaminaDecProperty.SetValue(value); }
        }

        public Property<bool> StaminaVisibleProperty { get { return _privateStaminaVisibleProperty; } }

        public bool StaminaVisible
        {
            get { return StaminaVisibleProperty.GetValue(); }
            set { StaminaVisibleProperty.SetValue(value); }
        }

        public Property<bool> AttackPowerDecVisibleProperty { get { return _privateAttackPowerDecVisibleProperty; } }

        public bool AttackPowerDecVisible
        {
            get { return AttackPowerDecVisibleProperty.GetValue(); }
            set { AttackPowerDecVisibleProperty.SetValue(value); }
        }

        public Property<float> AttackPowerDecProperty { get { return _privateAttackPowerDecProperty; } }

        public float AttackPowerDec
        {
            get { return AttackPowerDecProperty.GetValue(); }
            set { AttackPowerDecProperty.SetValue(value); }
        }

        public Property<bool> AttackPowerVisibleProperty { get { return _privateAttackPowerVisibleProperty; } }

        public bool AttackPowerVisible
        {
            get { return AttackPowerVisibleProperty.GetValue(); }
            set { AttackPowerVisibleProperty.SetValue(value); }
        }

        private void ChangeAttack(float power)
        {
            // Converts the power to a 0..1 fraction; for example, 30 of MaxPower 120 gives 0.25.
            power /= _owner.AttackPowerHandler.MaxPower;
            AttackPowerDec =  power;
			AttackPowerDecVisible = true;
        }

        public void Destroy()
        {
            if (_owner != null)
            {
                _owner.OnRespawned -= owner_Respawned;
            }
            // Clear disposes every stored subscription and leaves the composite usable.
            _disposables.Clear();
            _hpDisposable.Dispose();
        }
    }
}
