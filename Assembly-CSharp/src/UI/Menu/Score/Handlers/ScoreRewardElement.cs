/*
 * Drives one animated reward counter on the score screen: an Animator step plays an intro, then
 * the bound value counts from a start number to an end number. Configure sets the range and the
 * step size, and SetAnimator attaches the Animator and its events dispatcher; both must run before
 * Start. Start sets the animator's step parameter. The dispatcher's start event makes the element
 * visible, and its finish event raises Started and MoveStarted, completing at once for instant or
 * empty ranges. Otherwise the owner calls Update once per frame until the value reaches the end,
 * which sets IsDone and raises MoveFinished.
 */
#region using directives

using System;
using EZData;
using SimpleLogger;
using UniRx;
using UnityEngine;

#endregion

namespace UI.Menu.Score.Handlers
{
    public class ScoreRewardElement
    {
        public ReactiveProperty<bool> IsDone = new ReactiveProperty<bool>( false );

        private readonly Property<int> _privateValueProperty = new Property<int>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly ISubject<bool> _started = new Subject<bool>();
        private readonly ISubject<bool> _moveStarted = new Subject<bool>();
        private readonly ISubject<bool> _moveFinished = new Subject<bool>();

        private float _value;
        private int _startValue;
        private int _endValue;
        private Property<int> _valueProperty;
        private bool _instant;
        private float _incrementPerFrame;
        private float _time;
        private Animator _animator;
        private ScoreAnimationState _animationState;
        private IDisposable _disposable = Disposable.Empty;
        private AnimationEventsDispatcher _dispatcher;

        public Property<int> ValueProperty
        {
            get { return _privateValueProperty; }
        }

        public int Value
        {
            get { return ValueProperty.GetValue(); }
            set { ValueProperty.SetValue(value); }
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public float IncrementTime
        {
            get { return _time; }
        }

        public ISubject<bool> Started
        {
            get { return _started; }
        }

        public ISubject<bool> MoveStarted
        {
            get { return _moveStarted; }
        }

        public ISubject<bool> MoveFinished
        {
            get { return _moveFinished; }
        }

        public void Configure(int startValue, int endValue, bool instant = false)
        {
            _startValue = startValue;
            _value = startValue;
            _endValue = endValue;
            _valueProperty = ValueProperty;
            _instant = instant;
            Visible = false;
            int delta = _endValue - _startValue;
            // The duration grows by 0.05 per unit counted, held between 0.05 and 0.5. With delta
            // 4, the time is 0.2 and the step works out to 1 per Update. With delta 100, the time
            // caps at 0.5 and the step is 10, so large rewards finish in about ten calls. With
            // delta 0, the step is 0.
            _time = Mathf.Clamp(delta * 0.05f, 0.05f, 0.5f);
            _incrementPerFrame = delta * 0.05f / _time;
        }

        public void SetAnimator(Animator animator, ScoreAnimationState state)
        {
            Logger.Log(state.ToString());
            _animator = animator;
            _animationState = state;
            _dispatcher = _animator.GetComponent<AnimationEventsDispatcher>();
        }

        public void Start()
        {
            IsDone.Value = false;
            // Each handler removes itself after it fires, so repeated Start calls do not stack
            // handlers on the dispatcher.
            _dispatcher.AnimationStart += SetVisible;
            _dispatcher.AnimationFinish += InternalStart;
            _animator.SetInteger("step", (int) _animationState);
        }

        private void SetVisible()
        {
            Visible = true;
            _dispatcher.AnimationStart -= SetVisible;
        }

        private void InternalStart()
        {
            _started.OnNext(true);
            _moveStarted.OnNext(true);

            // An empty range is treated as instant, so it completes when the intro ends instead of
            // waiting for Update calls that would add nothing.
            if (_endValue == _startValue)
            {
                _instant = true;
            }

            if (_instant)
            {
                IsDone.Value = true;
                _valueProperty.SetValue(_endValue);
                _moveFinished.OnNext(true);
                _disposable.Dispose();
            }

            _dispatcher.AnimationFinish -= InternalStart;
        }

        public void Update()
        {
            _value += _incrementPerFrame;
            // Adding 0.1 before truncating absorbs float drift, so an accumulated 2.9999 shows as
            // 3 rather than 2.
            int value = (int) (_value + 0.1);
            _valueProperty.SetValue(value);
            if (value >= _endValue)
            {
                _valueProperty.SetValue(_endValue);
                IsDone.Value = true;
                _moveFinished.OnNext(true);
                _disposable.Dispose();
            }
        }
    }
}
