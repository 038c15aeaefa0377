/*
 * Holds stamina settings and notifications for hero attacks. The Obsolete attribute is set with
 * error true, so any reference to the class fails to compile. It keeps a network manager, a stock
 * stamina value, a fixed strike cost and maximum of 100, a reactive flag for whether an attack is
 * affordable, and a subject plus an event for consumed stamina.
 */
using System;
using Ninject;
using UniRx;
using UnityEngine;

namespace UnityClient.Heroes
{
    [Obsolete("This class is obsolete. Don't use stamina", true)]
    public class StaminaHandler
    {
        private readonly INetworkManager _networkManager;

        private const float _staminaCostPerStrike = 100;

        private const float _maxStamina = 100f;

        /// <summary>
        /// Starts false, so ConsumeStaminaPerAttack returns at once until something sets the value
        /// to true.
        /// </summary>
        private readonly ReactiveProperty<bool> _enoughStaminaForAttack = new ReactiveProperty<bool>();

        public StaminaHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        private float _recoveryStaminaInSec;

        private int _stockStamina;

        public float RecoveryStaminaInSec
        {
            get { return _recoveryStaminaInSec; }
        }

        public ReactiveProperty<bool> EnoughStaminaForAttack
        {
            get { return _enoughStaminaForAttack; }
        }

        public float MaxStamina { get { return _maxStamina; } }

        private IDisposable _timerDisposable = Disposable.Empty;

        public void SetStockStamina(int stockStamina)
        {
            _stockStamina = stockStamina;
        }

        public float AddK { get; set; }

        /// <summary>
        /// This overload takes no value: it leaves _stockStamina as it is and only sets AddK to 1.
        /// </summary>
        public void SetStockStamina()
        {
            AddK = 1;
       }

        private Action<float> _onStaminaConsumed;

        /// <summary>
        /// The custom accessors add handlers to and remove them from the private _onStaminaConsumed
        /// delegate.
        /// </summary>
        public event Action<float> OnStaminaConsumed
        {
            add { _onStaminaConsumed += value; }
            remove { _onStaminaConsumed -= value; }
        }

        private readonly ISubject<float> _consumeStamina = new Subject<float>();

        public ISubject<float> ConsumeStamina
        {
            get { return _consumeStamina; }
        }

        public void ConsumeStaminaPerAttack()
        {
            if (!_enoughStaminaForAttack.Value) 
                return;
        }
    }
}
