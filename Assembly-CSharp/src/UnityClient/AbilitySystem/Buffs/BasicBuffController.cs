/*
 * Wraps a BasicBuffModel for one hero and ability, and republishes the model's activation,
 * deactivation and duration-timer changes as its own events. Activate hooks the controller to the
 * model before starting the model, so the model's activation event reaches Buff_OnActivate.
 * Deactivate drops the timer listeners first, then lets the model's deactivation event remove the
 * remaining hooks. IsBuff, SharedSettings, IsPermanently and SourceAbilityId read from the
 * settings or the model, while IsActive and Description are kept by the controller itself.
 */
using JetBrains.Annotations;
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs
{
    public class BasicBuffController : IBasicBuffController
    {
        private const string _DESCRIPTION_FORMAT = "{0}\n{1}";

        private readonly BasicBuffModel _basicBuffModel;
        /// <summary>
        /// Префаб анимаций стана, корневого обездвиживания и щита
        /// </summary>
        private UnityParticle _particle;
        /// <summary>
        /// Copied once from the settings' IsNegative in the constructor; IsBuff returns its
        /// inverse.
        /// </summary>
        private bool _isNegative;
        public bool IsBuff { get { return !_isNegative; } }
        public BasicBuffSettings SharedSettings { get { return _basicBuffModel.SharedSettings; } }

        public bool IsPermanently { get { return _basicBuffModel.IsPermanently; } }
        public int SourceAbilityId { get { return _basicBuffModel.SourceAbilityId; } }

        #region FakeBuffEvents
        public event System.Action OnStunActivate;
        public event System.Action OnRootEffectActivate;
        public event System.Action OnShieldActivate;
        public event System.Action OnSilenceActivate;
        #endregion

        public event System.Action Buff_OnActivate;
        public event System.Action Buff_OnDeactivate;
        public event System.Action<float> Buff_OnDurationTimerChanged;
        public event System.Action<float> Buff_OnDurationProgressChanged;

        /// <summary>
        /// Величина эффекта, для отображения в описании. Например, количество процентов атаки.
        /// </summary>
        private float _buffMagnitude;
        /// <summary>
        /// Set in the constructor from the settings' ApplyChance and not changed afterwards in this
        /// class.
        /// </summary>
        public float BuffMagnitude { get { return _buffMagnitude; } }

        /// <summary>
        /// Описание бафа, для отображения. Менять вручную.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Бафф активен?
        /// </summary>
        public bool IsActive { get; private set; }

        public static BasicBuffController Create(BasicBuffSettings sharedSettings, Hero owner, int sourceAbilityId = 0)
        {
            return new BasicBuffController(sharedSettings, owner, sourceAbilityId);
        }

        /// <summary>
        /// Builds the model through BasicBuffModel.Create; the model is held for the controller's
        /// whole life, and every later call goes through it.
        /// </summary>
        public BasicBuffController(BasicBuffSettings sharedSettings, Hero owner, int sourceAbilityId = 0)
        {
            _basicBuffModel = BasicBuffModel.Create(sharedSettings, owner, sourceAbilityId);

            _isNegative = _basicBuffModel.SharedSettings.IsNegative;
            _buffMagnitude = _basicBuffModel.SharedSettings.ApplyChance;
        }

        public void Configure()
        {
        }

        /// <summary>
        /// Активировать наложение
        /// </summary>
        public void Activate()
        {
            // Subscribed before the model is activated because the model raises its activation
            // event from inside its own Activate; subscribing afterwards would miss that event.
            _basicBuffModel.OnBuffActivated += Buff_OnActivateHandler;
            _basicBuffModel.OnBuffDectivated += Buff_OnDeactivateHandler;

            _basicBuffModel.Activate();
            // Timer listeners are attached after activation and relay each later value change to
            // Buff_OnDurationTimerChanged and Buff_OnDurationProgressChanged.
            _basicBuffModel.DurationTimer.OnValueChange += Buff_DurationValueChanged;
            _basicBuffModel.DurationProgress01.OnValueChange += Buff_DurationProgressValueChanged;
            
            IsActive = true;
        }

        /// <summary>
        /// Снять наложение
        /// </summary>
        public void Deactivate()
        {
            // Removed before the model deactivates, so the forced jump of timer and progress to
            // their maximum inside the model's Deactvate is not relayed to this controller's
            // listeners.
            _basicBuffModel.DurationTimer.OnValueChange -= Buff_DurationValueChanged;
            _basicBuffModel.DurationProgress01.OnValueChange -= Buff_DurationProgressValueChanged;
            
            // The model raises its deactivation event here, which runs Buff_OnDeactivateHandler
            // and unhooks the activation handlers attached in Activate.
            _basicBuffModel.Deactvate();

            IsActive = false;
        }

        protected void Buff_DurationValueChanged(float value)
        {
            if (Buff_OnDurationTimerChanged != null)
            {
                Buff_OnDurationTimerChanged(value);
            }
        }

        protected void Buff_DurationProgressValueChanged(float value)
        {
            if (Buff_OnDurationProgressChanged != null)
            {
                Buff_OnDurationProgressChanged(value);
            }
        }

        protected void Buff_OnActivateHandler()
        {
            if (Buff_OnActivate != null)
            {
                Buff_OnActivate();
            }
        }
        
        protected void Buff_OnDeactivateHandler()
        {
            // Unhooking here pairs with the subscriptions made in Activate, so a later Activate on
            // the same controller starts from a single set of handlers.
            _basicBuffModel.OnBuffActivated -= Buff_OnActivateHandler;
            _basicBuffModel.OnBuffDectivated -= Buff_OnDeactivateHandler;
            
            if (Buff_OnDeactivate != null)
            {
                Buff_OnDeactivate();
            }
        }
    }
}
