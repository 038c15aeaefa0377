/*
 * Moves a float Property from a start value to an end value, one fixed step per Unity frame via
 * UniRx EveryUpdate. It reports start, finish and each change of the whole-number part through
 * subjects. SetData must come before Start, otherwise Start finishes at once. On finish it starts
 * Successor, so counters can be chained one after another.
 */
using EZData;
using UI.Menu.Score;
using UniRx;
using UnityClient.Common;
using UnityEngine;

namespace UI.Menu.DailyChallenges
{
    public class ChallengeCounter : ISuccessor, IUpdatable
    {
        private float _value;
        private int _startValue;
        private int _endValue;
        private Property<float> _valueProperty;
        private float _incrementPerFrame;
        public bool isSetData;
        private int _prevValue;

        private readonly ISubject<bool> _moveStarted = new Subject<bool>();
        private readonly ISubject<bool> _moveFinished = new Subject<bool>();
        private readonly ISubject<int> _valueIntUpdated = new Subject<int>();

        /// <summary>
        /// Starts as Disposable.Empty so the field is never null before a subscription exists.
        /// </summary>
        private System.IDisposable _disposable = Disposable.Empty;

        public ChallengeCounter()
        {
        }

        public ISubject<bool> MoveStarted
        {
            get { return _moveStarted; }
        }

        public ISubject<bool> MoveFinished
        {
            get { return _moveFinished; }
        }

        public ISubject<int> ValueIntUpdated
        {
            get { return _valueIntUpdated; }
        }
        #region Implementation of ISuccessor

        public ISuccessor Successor { get; set; }

        #endregion

        public void SetData(int startValue, int endValue, Property<float> valueProperty, float time = .75f)
        {
            _startValue = startValue;
            _value = startValue;
            _endValue = endValue;
            _valueProperty = valueProperty;
            // The step is fixed from Time.smoothDeltaTime at this moment: going from 0 to 30 over
            // 0.75 s at 1/60 s gives 30 × 0.0167 / 0.75 ≈ 0.67 per frame, about 45 frames; a later
            // change in frame rate changes the real duration.
            _incrementPerFrame = (_endValue - _startValue) * Time.smoothDeltaTime / time;
            isSetData = true;
        }

        public void Start()
        {
            _moveStarted.OnNext(true);
            // When the values are equal or no data was set, there is no animation: finish is
            // reported and Successor started at once, and the property is written only if data
            // exists.
            var equalsValue = _endValue == _startValue;
            _prevValue = _startValue;

            if (!equalsValue && isSetData)
                _disposable = Observable.EveryUpdate().Subscribe(_ => Update());
            else
            {
                _moveFinished.OnNext(true);
                if (isSetData)
                    _valueProperty.SetValue(_endValue, false);
                if (Successor != null)
                    Successor.Start();
            }
        }

        public void Update()
        {
            _value += _incrementPerFrame;
            _valueProperty.SetValue(_value, false);
            var intValue = Mathf.FloorToInt(_value);

            // Fires only when the floor changes: with a step of 0.67 from 0, frame one gives 0 (no
            // event) and frame two gives 1.33, which emits 1.
            if (_prevValue != intValue)
                _valueIntUpdated.OnNext(intValue);

            _prevValue = intValue;

            //This for fix missing last frame
            if (_incrementPerFrame >= 0 ? _value >= _endValue : _value <= _endValue)
            {
                _valueProperty.SetValue(_endValue, false);
                _moveFinished.OnNext(true);
                if (Successor != null)
                    Successor.Start();
                // Ends the per-frame subscription so Update is not called again.
                _disposable.Dispose();
            }
        }
    }
}
