/*
 * Animates one spec value counting up from its starting value to a new cap. It writes the rounded
 * number into a SpecContext every frame and raises IsDone when the cap is reached.
 */
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using System;

namespace UI.Menu.Score.Successors
{
    public class SpecContextCharacterUpHandler : ISuccessor
    {
        private SpecContext _spec;
        private float _currentCap;
        private float _prevMaxCap;
        private float _nextMaxCap;
        private readonly ReactiveProperty<float> _uiCurrentCap = new ReactiveProperty<float>();
        public ReactiveProperty<bool> IsDone = new ReactiveProperty<bool>(false);
        private readonly CompositeDisposable _disaposable = new CompositeDisposable();
        /// <summary>
        /// Shows the starting state. Value is the start as a percentage of the new cap: a value of
        /// 45 with a cap of 60 gives 75. MaxAmount is the rounded start, 45.
        /// </summary>
        public void SetData(SpecContext spec, float value, float prevMaxCap, float nextMaxCap)
        {
            _spec = spec;
            _currentCap = value;
            _prevMaxCap = prevMaxCap;
            _nextMaxCap = nextMaxCap;
            _uiCurrentCap.Value = _currentCap;

            Logger.Log("spec = " + spec + ", value = " + value + ", prevCap = " + prevMaxCap + ", nextCap = " + nextMaxCap);
            _spec.Value = Mathf.RoundToInt((_currentCap*100)/_nextMaxCap);
            _spec.MaxAmount = Mathf.RoundToInt(_currentCap);
            _spec.MaxAmountBold = false;
        }

        public void Start()
        {
            const float time = 0.9f;
            // The per-frame step is fixed from this frame's deltaTime. Going from 45 to 60 with a
            // deltaTime of 0.02 gives 15*0.02/0.9, about 0.33 per frame, or roughly 45 frames. The
            // 0.9 seconds holds only while the frame time stays steady.
            float _capSpeed = ((_nextMaxCap - _uiCurrentCap.Value) * Time.deltaTime) / time;
            _spec.MaxAmountBold = true;

            AudioManager.Instance.PlayLoopUISound(MenuSound.UI.LevelUpNumberScroll);
            // This counting subscription runs only while the value is below the cap, adding one
            // step per frame and showing the rounded value.
            Observable.EveryUpdate().Where(x => _uiCurrentCap.Value < _nextMaxCap).Subscribe(_ =>
            {
                _uiCurrentCap.Value += _capSpeed;
                _spec.MaxAmount = Mathf.RoundToInt(_uiCurrentCap.Value);
            }).AddTo(_disaposable);
            // This finishing subscription writes the exact rounded cap, replacing any overshoot
            // from the last step. It raises IsDone, stops the loop sound and clears both
            // subscriptions, so it fires once. If the start is already at or above the cap, it
            // runs on the first frame.
            Observable.EveryUpdate().Where(x => _uiCurrentCap.Value >= _nextMaxCap).Subscribe(_ =>
            {
                _spec.MaxAmount = Mathf.RoundToInt(_nextMaxCap);
                IsDone.Value = true;
                _spec.MaxAmountBold = false;
                AudioManager.Instance.StopLoopSound(MenuSound.UI.LevelUpNumberScroll);
                Logger.Log("SpecContextCharacterUpHandler -> IsDONE in Update");
                _disaposable.Clear();
            }).AddTo(_disaposable);
        }

        public void Update()
        {
           
        }
        public ISuccessor Successor { get; set; }
    }
}
