/*
 * Shows a charge indicator while a hero prepares an attack. SetOwner must be called first, since
 * it subscribes to the owner's attack, power and death streams. When preparation starts, the
 * indicator shows for a span derived from the class's maximum preparation time. Power rising above
 * chargeThreshold cancels that auto-hide, so the indicator stays up until an attack starts above
 * the threshold or the hero dies.
 */
namespace UI.Match.Hud
{
    using UnityClient.Unsorted;
    using UnityClient.Heroes.Models;
    using System;
    using EZData;
    using UniRx;

    public class HoldIndicatorContext : Context, IDestoyable
    {
        #region Constants
        private const int chargeThreshold = 10;
        #endregion

        #region Fields
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private IDisposable _visibleDisposable = Disposable.Empty;
        private Hero _owner;
        private TimeSpan _visibleSpan;
        private readonly Property<float> _privateCurrentAttackPowerProperty = new Property<float>();

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>(false);
        #endregion

        #region Init
        public void SetOwner(Hero owner)
        {
            _owner = owner;
            // AttackPreparationMaxTime is read as milliseconds; for example, 1000 gives 1000 ×
            // 0.001 × 10 × 0.07 = 0.7 s of visibility.
            _visibleSpan = TimeSpan.FromSeconds(_owner.Info.Character.Class.AttackPreparationMaxTime * 0.001f * chargeThreshold * 0.07f);
            _owner.AttackHandler.PreparingAttack.Where(v => v).Subscribe(_ => {
                Show();
            }).AddTo(_disposables);
            // Power changes during an attack are skipped, so the bar keeps its last value while
            // Attacking is true.
            _owner.AttackPowerHandler.CurrentPower.Where(v => !_owner.AttackHandler.Attacking.Value).Subscribe(ChangeAttack).AddTo(_disposables);
            _owner.AttackPowerHandler.CurrentPower.Where(v => v > chargeThreshold).Subscribe(_ => {
                _visibleDisposable.Dispose();
            });
            // An attack at or below the threshold leaves hiding to the timer started in Show.
            _owner.AttackHandler.Attacking.Where(v => v && _owner.AttackPowerHandler.CurrentPower.Value > chargeThreshold).Subscribe(_ => {
                Visible = false;
                _visibleDisposable.Dispose();
            }).AddTo(_disposables);
            _owner.IsDead.Where(v => v).Subscribe(_ => {
                Visible = false;
            }).AddTo(_disposables);
        }

        /// <summary>
        /// Disposes any earlier hide timer first, so only one is ever pending.
        /// </summary>
        private void Show()
        {
            CurrentAttackPower = 0;
            _visibleDisposable.Dispose();
            Visible = true;
            _visibleDisposable = Observable.Timer(_visibleSpan).Subscribe(_ => {
                Visible = false;
                _visibleDisposable.Dispose();
            });
        }

        /// <summary>
        /// Converts the power to a fraction of MaxPower; for example, 50 of a MaxPower of 100 gives
        /// 0.5.
        /// </summary>
        private void ChangeAttack(float power)
        {
            power /= _owner.AttackPowerHandler.MaxPower;
            CurrentAttackPower = power;
        }
        #endregion

        #region Properties

        public Property<float> CurrentAttackPowerProperty { get { return _privateCurrentAttackPowerProperty; } }

        public float CurrentAttackPower
        {
            get { return CurrentAttackPowerProperty.GetValue(); }
            set { CurrentAttackPowerProperty.SetValue(value); }
        }

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
        #endregion

        #region Public methods
        public void Destroy()
        {
            _disposables.Clear();
        }
        #endregion
    }
}
