/*
 * Counts a bound integer, and optionally a float, from a start value to an end value over a number
 * of frames, then runs a finish callback and starts its Successor. SetData fixes the per-frame
 * step from Time.smoothDeltaTime at that moment. Start then either subscribes to the UniRx
 * every-update stream, which calls Update until the end is reached, or, when instant or when start
 * equals end, jumps straight to the end value.
 */
using System;
using UnityClient;
using UnityClient.Common;
using UniRx;
using EZData;
using UnityEngine;

namespace UI.Menu.Score.Successors
{
    public class ScoreRewardCounter : ISuccessor, IUpdatable
    {
        public ISuccessor Successor { get; set; }
        private Action _countStarted;
        private Action _countFinished;
        private float _value;
        private int _startValue;
        private int _endValue;

        private Property<int> _valueProperty;
        private Property<float>_floatValueProperty;

        private bool _instant;
        private IDisposable _disposable = Disposable.Empty;

        private float _incrementPerFrame;
        /// <summary>
        /// Set only by SetData. While it is false, Start takes the instant path and writes no
        /// values; it only runs the callbacks and the Successor.
        /// </summary>
        public bool isSetData;

        public void SetCountFinishedAction(Action countFinished)
        {
            _countFinished = countFinished;
        }

        public void SetData(
            int startValue,
            int endValue,
            Property<int> valueProperty,
            Action countStarted,
            Action countFinished,
            bool instant = false,
            Property<float> floatValueProperty = null,
            float time = 1f)
        {
            _startValue = startValue;
            _value = startValue;
            _endValue = endValue;
            _valueProperty = valueProperty;
            _floatValueProperty = floatValueProperty;
            _countFinished = countFinished;
            _countStarted = countStarted;
            _instant = instant;
            // Example: counting from 0 to 50 with smoothDeltaTime 0.02 and time 1 gives a step of
            // 1, so about 50 frames. The step is fixed here, so a later change in frame rate
            // changes how long the count takes.
            _incrementPerFrame = (_endValue - _startValue) * Time.smoothDeltaTime / time;

            SimpleLogger.Logger.Log("startValue = "+startValue+", endValue = "+endValue+", _instant = "+_instant, false);

            isSetData = true;
        }

        public void Start()
        {
            if (_countStarted != null)
            {
                _countStarted();
            }
            // Equal values skip the update stream and finish at once.
            if (_endValue == _startValue)
            {
                _instant = true;
            }
            if (!_instant && isSetData)
            {
                _disposable = Observable.EveryUpdate().Subscribe(_ =>
                {
                    Update();
                });
            }
            else
            {
                // On the instant path the finish callback runs before the end value is written.
                // Update does it the other way round and writes the value first.
                if (_countFinished != null)
                {
                    _countFinished();
                }

                if (isSetData)
                {
                    _valueProperty.SetValue(_endValue);
                    if (_floatValueProperty != null)
                    {
                        _floatValueProperty.SetValue(_endValue);
                    }
                }

                if (Successor != null)
                {
                    Successor.Start();
                }
            }
        }

        public void Update()
        {
            _value += _incrementPerFrame;
            if (_floatValueProperty != null)
            {
                _floatValueProperty.SetValue(_value);
            }

            // The added 0.1 absorbs float error from repeated additions, so 49.9999 counts as 50
            // rather than 49.
            var val = (int)(_value + 0.1);
            _valueProperty.SetValue(val);

            // The test is >=, so a count downward (end below start) meets it on the first frame
            // and snaps to the end value.
            if (val >= _endValue)
            {
                _valueProperty.SetValue(_endValue);
                if (_floatValueProperty != null)
                {
                    _floatValueProperty.SetValue(_endValue);
                }
                if (_countFinished != null)
                {
                    _countFinished();
                }
                if (Successor != null)
                {
                    Successor.Start();
                }
                // Ends the every-update subscription made in Start. When no subscription was made,
                // this disposes Disposable.Empty, which does nothing.
                _disposable.Dispose();
            }
        }
    }
}
