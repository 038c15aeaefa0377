/*
 * Keeps a count whose Value is true while the count is above zero and no preventer is registered.
 * Add and Remove change the count, and any active preventer forces Value to false. Each real
 * change of Value is reported through Changed. Remove and RemovePreventer ignore calls made at
 * zero.
 */
using System;
using QuaneRel.Shared;

namespace QuaneRel
{
    public class BooleanCounter
    {
        public int Counter { get { return _counter; } }
        
        public int Preventers { get; private set; }

        public void Add()
        {
            // Only the step from 0 to 1 can turn Value on, and only without preventers; later Adds
            // change just the count.
            if ((++_counter) == 1 && Preventers <= 0)
            {
                Value = true;
            }
        }

        public void Remove()
        {
            if (_counter == 0)
            {
                return;
            }
            if ((--_counter) == 0 && Preventers <= 0)
            {
                Value = false;
            }
        }

        public void AddPreventer()
        {
            if ((++Preventers) == 1)
                Value = false;
        }

        public void RemovePreventer()
        {
            if (Preventers == 0)
            {
                return;
            }
            // When the last preventer goes, Value follows the count again, e.g. a count of 2
            // restores true.
            if ((--Preventers) == 0)
                Value = Counter > 0;
        }

        /// <summary>
        /// Clears the count but keeps preventers; with a zero count it does nothing.
        /// </summary>
        public void Reset()
        {
            if (_counter == 0)
            {
                return;
            }
            _counter = 0;
            Value = false;
        }

        public event Shared.TypedEventHandler<BooleanCounter, Shared.EventArg<bool>> Changed;

        public bool Value
        {
            get { return _value; }
            // Equal values are skipped, so Changed fires only on real transitions.
            private set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                Changed.Raise(this, new Shared.EventArg<bool>(value));
            }
        }

        public static implicit operator bool(BooleanCounter v)
        {
            return v != null && v._value;
        }

        private int _counter;
        private bool _value;

        public BooleanCounter()
        {

        }

        public BooleanCounter(int counter)
        {
            if (counter < 0)
            {
                throw new ArgumentException("Should be >= 0", "counter");
            }
            _counter = counter;
            if (counter > 0)
            {
                Value = true;
            }
        }
    }
}
