using System;

namespace QuaneRel.Client {
    /// <summary>
    /// Used in events to notify about some value change
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs {
        public T Value { get; }

        public ValueChangedEventArgs(T value) {
            Value = value;
        }
    }

    /// <summary>
    /// Used in events to notify about some value change, has also previous value
    /// </summary>
    public class ValueChangedExEventArgs<T> : EventArgs {
        public T Value { get; }
        public T Prev { get; }

        public ValueChangedExEventArgs(T prev, T value) {
            Value = value;
            Prev = prev;
        }
    }
}
