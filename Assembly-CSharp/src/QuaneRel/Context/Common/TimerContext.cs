/*
 * Counts down a time span on the injected TimerFiber, which calls Repeate about once a second. Run
 * records the end moment. Each Repeate recomputes the remaining whole seconds from real time and
 * asks the derived class for display text when EnableStringReloading is on. Once the remainder
 * goes negative, it fires OnElapsed and then stops. StandardTimerContext renders the remainder as
 * a TimeSpan string.
 */
using System;
using Ninject;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using Uniject;

using EZData;

namespace QuaneRel.Context.Common
{
    public abstract class TimerContext : EZData.Context, IInvokeRepeatable, ITimer
    {
        private const float INTERVAL = 1.0f;
        private float _totalSeconds;
        private float _elapsedTime;
        public Property<string> AsStringProperty
        {
            get
            {
                return _privateAsStringProperty;
            }
        }
        private readonly Property<string> _privateAsStringProperty = new Property<string>();
        public string AsString
        {
            get
            {
                return AsStringProperty.GetValue();
            }
            protected set
            {
                AsStringProperty.SetValue(value, false);
            }
        }

        [Inject]
        public TimerFiber Fiber { get; set; }

        public bool EnableStringReloading { get; set; }

        public event Action OnElapsed = delegate { };
        public event Action<string> OnStringUpdated = delegate { };

        protected TimerContext() { }

        protected abstract void ReloadStringValue(float remainSeconds);

        public bool Activated { get; private set; }


        public void Run(TimeSpan span)
        {
            if (Activated)
            {
                Stop();
            }

            // Fractional seconds are dropped, so a span of 90.7 s counts down from 90.
            _totalSeconds = (int)span.TotalSeconds;
            // Holds the end moment on the real-time clock, which Time.timeScale does not affect.
            _elapsedTime = Time.realtimeSinceStartup + _totalSeconds;
            _remainSeconds = _totalSeconds;

            Fiber.AddInvokeRepeatable(this);
            // the fiber repeats once scheduled; the first timer run on it schedules it at the timers' interval
            if (Fiber.Interval != INTERVAL)
                Fiber.Schedule(INTERVAL, INTERVAL);

            Activated = true;
        }

        public void Stop()
        {
            _remainSeconds = 0;
            Fiber.RemoveRepeatable(this);
            Activated = false;
        }

        private float _remainSeconds;

        public float RemainSeconds
        {
            get { return _remainSeconds; }
        }

        public void Repeate()
        {
            if (_remainSeconds < 0)
                return;

            // don't use accurate values here
            _remainSeconds = Mathf.Round(_elapsedTime - Time.realtimeSinceStartup);

            if (EnableStringReloading && _remainSeconds >=0)
            {
                ReloadStringValue(_remainSeconds);
                if (OnStringUpdated != null)
                    OnStringUpdated(AsString);
            }

            if (_remainSeconds < 0)
            {
                // OnElapsed runs before Stop, so a Run called from an OnElapsed handler is stopped
                // again right away.
                if (OnElapsed != null)
                    OnElapsed();
                Stop();
            }
        }
    }

    public class StandardTimerContext : TimerContext
    {
        public StandardTimerContext() : base() { }

        protected override void ReloadStringValue(float remainSeconds)
        {
            // For example, 65 seconds becomes 00:01:05.
            AsString = TimeSpan.FromSeconds(remainSeconds).ToString();
        }
    }
}
