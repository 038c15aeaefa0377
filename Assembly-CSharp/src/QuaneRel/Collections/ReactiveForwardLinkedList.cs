/*
 * Steps forward through a fixed array of states and pushes each newly reached state to
 * subscribers; ToHead restarts at the first state.
 */
using JetBrains.Annotations;
using System;
using UniRx;

namespace QuaneRel.Collections
{
    public class ReactiveForwardLinkedList<T> : IReactiveForwardLinkedList<T>
    {
        private uint _index;
        private readonly T[] _states;
        private readonly Subject<T> _subject;

        public ReactiveForwardLinkedList([NotNull] params T[] states)
        {
            // An empty array is rejected as well, which keeps Value and HasValue valid from the
            // start.
            if (states == null || states.Length == 0)
            {
                throw new ArgumentNullException("states");
            }

            _states = states;
            _subject = new Subject<T>();
        }

        public T Value { get { return _states[_index]; } }
        public bool HasValue { get { return true; } }
        /// <summary>
        /// _index is always clamped below Length, so this reads true while a state follows the current one.
        /// </summary>
        public bool HasNext { get { return _index + 1 < _states.Length; } }

        public IDisposable Subscribe(System.IObserver<T> observer)
        {
            // Subscribers get no current value, only the states reached by later ToHead or Next
            // calls.
            return _subject.Subscribe(observer);
        }

        public void ToHead()
        {
            _index = 0;
            _subject.OnNext(_states[_index]);
        }

        public void Next()
        {
            // Example: with 3 states at index 2, Next raises the index to 3, clamps it back to 2
            // and emits nothing.
            if ((_index += 1) >= _states.Length)
            {
                _index = (uint)(_states.Length - 1);
            }
            else
            {
                _subject.OnNext(_states[_index]);
            }
        }
    }
}
