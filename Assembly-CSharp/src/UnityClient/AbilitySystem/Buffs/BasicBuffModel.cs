/*
 * Holds the state of one buff on a hero and runs a client-side countdown that is used only for
 * display. Activate starts a UniRx timer and a per-frame update, unless the buff has no duration,
 * and then raises OnBuffActivated. Deactvate cancels both, forces DurationTimer to the full
 * duration and DurationProgress01 to 1, and raises OnBuffDectivated. Both subscriptions share one
 * CompositeDisposable, so clearing it stops the whole countdown.
 */
using QuaneRel.Db.Model.BuffSettings;
using UniRx;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs
{
    public class BasicBuffModel
    {
        public BasicBuffSettings SharedSettings;
        public Hero Owner;
        public bool IsActive;
        public Hero CurrentTarget;

        public EZData.Property<float> DurationTimer;
        public EZData.Property<float> DurationProgress01;

        public event System.Action OnBuffActivated;
        public event System.Action OnBuffDectivated;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public bool IsRooting;
        public bool IsStunning;
        public bool IsPermanently;
        public int SourceAbilityId;
        private bool _isOnUpdate;
        private float _duration;

        public BasicBuffModel(BasicBuffSettings buffSettings, Hero owner, int sourceAbilityId = 0)
        {
            SharedSettings = buffSettings;
            Owner = owner;
            IsRooting = false;
            IsStunning = false;
            // A missing Duration in the settings makes the buff permanent: no countdown runs and
            // _duration stays 0.
            IsPermanently = !buffSettings.Duration.HasValue;
            DurationTimer = new EZData.Property<float>(0f);
            DurationProgress01 = new EZData.Property<float>(0f);
            SourceAbilityId = sourceAbilityId;
            // Base is divided by 1000 to get seconds, the unit used by both the timer and
            // Time.deltaTime; for example, Base 5000 gives a 5 s countdown.
            _duration = IsPermanently ? 0 : buffSettings.Duration.Value.Base / 1000f;
        }

        public static BasicBuffModel Create(BasicBuffSettings buffSettings, Hero owner, int sourceAbilityId = 0)
        {
            return new BasicBuffModel(buffSettings, owner, sourceAbilityId);
        }

        /// <summary>
        /// Включает баф, начинает отсчет
        /// </summary>
        public void Activate()
        {
            if (!IsPermanently)
            {
                // Runs before IsActive is set, so the IsActive guard in StartDuration lets the
                // first activation through but ignores a repeated Activate while the buff is
                // already active.
                StartDuration();    
            }
            Debug.LogFormat("<color=green>[BasicBuffModel] Activate: {0}, duration: {1}</color>", SharedSettings.Name, _duration);            
            IsActive = true;
            if (OnBuffActivated != null)
            {
                OnBuffActivated();
            }
        }

        /// <summary>
        /// Выключает баф, сбрасывает таймер
        /// </summary>
        public void Deactvate()
        {
            IsActive = false;
            // Disposes the end-of-duration timer and the per-frame update if they are still
            // running.
            _disposables.Clear();
            SetDurationTimerToMaxValue();
            Debug.LogFormat("<color=green>[BasicBuffModel] Deactivate: {0}</color>",SharedSettings.Name);
            var handler = OnBuffDectivated;
            if (handler != null) handler();
        }

        /// <summary>
        /// Запускает таймер отсчета
        /// Ведет локальный отсчет через функции, исключительно для отображения на клиенте
        /// </summary>
        private void StartDuration()
        {
            if(IsActive) return;
                // Drops any leftover subscriptions before new ones are added.
                _disposables.Clear();

                _isOnUpdate = true;
                // Fires once after _duration seconds. It stops per-frame updates, clears both
                // subscriptions (itself included) and writes the final values even if the
                // accumulated frame time fell short.
                Observable.Timer(System.TimeSpan.FromSeconds(_duration))
                .Subscribe(x =>
                {
                    _isOnUpdate = false;
                    _disposables.Clear();
                    SetDurationTimerToMaxValue();
                }).AddTo(_disposables);

                // Ticks every frame but only advances the timer while _isOnUpdate is true;
                // UpdateDuration clears that flag once the timer reaches the duration.
                Observable.EveryUpdate()
                   .Where(comparison => _isOnUpdate)
                   .Subscribe(observer => UpdateDuration())
                   .AddTo(_disposables);
        }

        /// <summary>
        /// Когда отсчет полностью закончился, задает таймеру максимальное значение
        /// </summary>
        private void SetDurationTimerToMaxValue()
        {
            DurationTimer.SetValue(_duration, force: true);
            DurationProgress01.SetValue(1f, force: true);
        }

        /// <summary>
        /// Обновляает таймер и прогресс нормированный от 0 до 1
        /// </summary>
        private void UpdateDuration()
        {
            // Accumulates frame time and clamps it at _duration. For example, with _duration 5, a
            // timer at 4.98 and a 0.03 s frame give 5.01, which is clamped to 5 with progress 1,
            // and updates stop.
            float value = DurationTimer.GetValue();
            value += Time.deltaTime;
            if (value >= _duration)
            {
                value = _duration;
                _isOnUpdate = false;
            }
            DurationTimer.SetValue(value); // force false
            var progress = value / (float)_duration;
            DurationProgress01.SetValue(progress);
        }
    }
}
