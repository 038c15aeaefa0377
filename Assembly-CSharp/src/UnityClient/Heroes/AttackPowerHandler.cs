using UniRx;
using UnityEngine;

namespace UnityClient.Heroes
{
    /// <summary>
    /// Attack power of a hero. Once configured, the power builds up every frame from 0 to MaxPower
    /// over the charge time; Reset drains it and it builds up again.
    /// </summary>
    public class AttackPowerHandler
    {
        private float _chargeTime;
        private System.IDisposable _chargeDisposable = Disposable.Empty;

        public readonly ReactiveProperty<float> CurrentPower = new ReactiveProperty<float>();

        public AttackPowerHandler()
        {
            AdditionalChargeTimeAdd = 1f;
        }

        public float MaxPower { get; private set; }

        /// <summary>
        /// Factor on the charge time set by buffs; 1 leaves it unchanged.
        /// </summary>
        public float AdditionalChargeTimeAdd { get; set; }

        /// <summary>
        /// Power as a fraction of MaxPower, 0 to 1.
        /// </summary>
        public float ChargeProgress
        {
            get { return MaxPower > 0 ? Mathf.Clamp01(CurrentPower.Value / MaxPower) : 0f; }
        }

        /// <summary>
        /// chargeTime is in seconds; a time of 0 or less gives full power at once.
        /// </summary>
        public void Configure(float maxPower, float chargeTime)
        {
            MaxPower = maxPower;
            _chargeTime = chargeTime;
            _chargeDisposable.Dispose();
            _chargeDisposable = Observable.EveryUpdate()
                .Where(_ => CurrentPower.Value < MaxPower)
                .Subscribe(_ => Charge(Time.deltaTime));
        }

        public void Reset()
        {
            CurrentPower.Value = 0;
        }

        private void Charge(float deltaTime)
        {
            var chargeTime = _chargeTime * AdditionalChargeTimeAdd;
            var power = chargeTime > 0 ? CurrentPower.Value + MaxPower * deltaTime / chargeTime : MaxPower;
            CurrentPower.Value = Mathf.Min(power, MaxPower);
        }
    }
}
