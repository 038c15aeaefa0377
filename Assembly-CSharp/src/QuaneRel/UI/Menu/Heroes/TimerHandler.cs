/*
 * Holds one remaining-seconds count shared by a set of string properties. Start replaces any
 * running countdown, and a one-second interval then lowers the count and writes the formatted time
 * to every property. The interval disposes itself when the count reaches zero. Clear and Destroy
 * stop it, and Destroy also forgets the properties.
 */
using System;
using System.Collections.Generic;
using EZData;
using QuaneRel.Utils;
using UniRx;

namespace QuaneRel.UI.Menu.Heroes
{
    /// <summary>
    /// One countdown shown in every added text property, updated each second until it reaches
    /// zero.
    /// </summary>
    public abstract class TimerHandler
    {
        private readonly List<Property<string>> _properties = new List<Property<string>>();
        /// <summary>
        /// Starts as an empty disposable so Start and Clear can dispose it without a null check.
        /// </summary>
        private IDisposable _timer = Disposable.Empty;
        private double _leftSeconds;

        /// <summary>
        /// A property added while the countdown runs shows the current value at once.
        /// </summary>
        public void AddProperty(Property<string> property)
        {
            if (_properties.Contains(property))
            {
                return;
            }
            _properties.Add(property);
            // With no countdown running, the new property keeps its current text.
            if (_leftSeconds > 0)
            {
                property.SetValue(Text);
            }
        }

        public void RemoveProperty(Property<string> property)
        {
            _properties.Remove(property);
        }

        public void Start(TimeSpan remainTime)
        {
            _timer.Dispose();
            // Only whole seconds count: 90.7 seconds starts at 90, and a negative span starts at
            // 0, which the first tick then stops.
            _leftSeconds = Math.Max(0, Math.Floor(remainTime.TotalSeconds));
            Show();
            _timer = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                _leftSeconds = Math.Max(0, _leftSeconds - 1);
                Show();
                if (_leftSeconds <= 0)
                {
                    _timer.Dispose();
                }
            });
        }

        /// <summary>
        /// Stops the countdown; clearText also empties the shown texts.
        /// </summary>
        public void Clear(bool clearText)
        {
            _timer.Dispose();
            _leftSeconds = 0;
            if (clearText)
            {
                foreach (var property in _properties)
                {
                    property.SetValue(string.Empty);
                }
            }
        }

        public void Destroy()
        {
            Clear(false);
            _properties.Clear();
        }

        private string Text
        {
            get { return TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftSeconds)); }
        }

        private void Show()
        {
            // Iterates over a copy, so a SetValue handler that adds or removes properties does not
            // break the loop.
            foreach (var property in _properties.ToArray())
            {
                property.SetValue(Text);
            }
        }
    }
}
