/*
 * Animates one character stat bar from its value before the match to its value after it, measured
 * against the new maximum. SetData shows the old value. If the stat grew, Start runs UniRx
 * every-update subscriptions that raise a shadow value over 0.9 seconds, refresh the bar and hold
 * the effect alpha at 1. When the target is reached they stop the progress-bar loop sound, fade
 * the effect and set IsDone, which observers use to move on. If the stat did not grow, IsDone is
 * set at once.
 */
using System;
using System.Linq;
using QuaneRel.Common.GameBalance;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using UniRx;

namespace UI.Menu.Score.Successors
{

    public class SpecContextUserUpHandler : ISuccessor, IUpdatable
    {
        private SpecContext _spec;
        private float _prevCap;
        private float _currentCap;
        private float _prevMaxCap;
        private float _nextMaxCap;
        private float _delta;

        private float _vfxAlphaVal;
        private bool _currentCapUpdated;
        private bool _maxCapUpdated;
        private readonly ReactiveProperty<float> _uiCurrentCap = new ReactiveProperty<float>();
        private readonly ReactiveProperty<float> _uiMaxCap = new ReactiveProperty<float>();

        public ReactiveProperty<bool> IsDone = new ReactiveProperty<bool>(false);

        private readonly CompositeDisposable _disaposable = new CompositeDisposable();

        public void SetData(SpecContext spec, float prevCap, float currentCap, float prevMaxCap, float nextMaxCap)
        {
            _spec = spec;
            _prevCap = prevCap;
            _prevMaxCap = prevMaxCap;
            _currentCap = currentCap;
            _nextMaxCap = nextMaxCap;
            _delta = _currentCap - _prevCap;
            // Example: prevCap 30 with nextMaxCap 120 gives 25 percent.
            _spec.Value = _prevCap * 100f / _nextMaxCap;
            _spec.MaxAmountBold = false;
            _uiCurrentCap.Value = _prevCap;
            
            SimpleLogger.Logger.Log("prevValue = "+prevCap+", curValue = "+currentCap+", prevCap = "+prevMaxCap+", cap = "+nextMaxCap, false);
        }

        public void Start()
        {
            const float time = 0.9f;
            // The bar rises at constant speed. Example: going from 30 to 42 gives about 13.3 per
            // second, so with a maximum of 120 the bar climbs from 25 to 35 in about 0.9 s.
            var _currentCapSpeed = (_currentCap - _prevCap) / time;
            _currentCapUpdated = _currentCap > _prevCap;

            if (_currentCapUpdated)
            {
                Observable.EveryUpdate()
                    .Where(x => _uiCurrentCap.Value < _currentCap)
                    .Subscribe(_ =>
                {
                    _uiCurrentCap.Value += _currentCapSpeed * Time.deltaTime;
                }).AddTo(_disaposable);

                Observable.EveryUpdate().Subscribe(_ =>
                {
                    _spec.Value = Mathf.RoundToInt((_uiCurrentCap.Value * 100) / _nextMaxCap);
                    _vfxAlphaVal = (_currentCap - _uiCurrentCap.Value) / _delta;
                    _spec.VfxAlphaValue = 1;
                }).AddTo(_disaposable);

                // Clear disposes all three subscriptions, this one included. DisableVfx then adds
                // a new subscription to the same CompositeDisposable, which stays usable after
                // Clear.
                Observable.EveryUpdate().Where(x => _uiCurrentCap.Value >= _currentCap).Subscribe(_ =>
                {
                    AudioManager.Instance.StopLoopSound(MenuSound.UI.LevelUpProgressBarLoop);
                    _disaposable.Clear();
                    DisableVfx();
                }).AddTo(_disaposable);
            }
            else
            {
                IsDone.Value = true;
                AudioManager.Instance.StopLoopSound(MenuSound.UI.LevelUpProgressBarLoop);
            }

            SimpleLogger.Logger.Log();
        }

        private void DisableVfx()
        {
            // IsDone is set on the first fade frame, so listeners move on while the effect is
            // still fading. At 7 per second, an alpha of 1 reaches 0 in about 0.14 s.
            Observable.EveryUpdate().Where(x => _spec.VfxAlphaValue >= 0).Subscribe(_ =>
            {
                if (!IsDone.Value)
                {
                    IsDone.Value = true;
                }

                _spec.VfxAlphaValue -= Time.deltaTime * 7;
                if (_spec.VfxAlphaValue <= 0)
                {
                    _spec.VfxAlphaValue = 0;
                    _disaposable.Clear();
                }
            }).AddTo(_disaposable);
        }
        
        public void Update()
        {
        }

        public ISuccessor Successor { get; set; }
    }
}
