// Stand-in for NData (EZData) Property<T>: a bindable value that tells its listeners when it changes.
using System;
using System.Collections.Generic;

namespace EZData
{
    /// <summary>
    /// What a binding sees of a property, whatever its value type.
    /// </summary>
    public abstract class Property
    {
        public event NotifyPropertyChanged OnChange;

        /// <summary>
        /// Calls every change listener but the source binding, when one is given.
        /// </summary>
        protected void RaiseChange(IBinding source)
        {
            if (OnChange == null)
            {
                return;
            }
            foreach (NotifyPropertyChanged handler in OnChange.GetInvocationList())
            {
                if (source == null || !ReferenceEquals(handler.Target, source))
                {
                    handler();
                }
            }
        }
    }

    public class Property<T> : Property
    {
        private T _value;

        public event Action<T> OnValueChange;

        public Property()
        {
        }

        public Property(T value)
        {
            _value = value;
        }

        public T GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Listeners hear of a change of value; force makes them hear of an unchanged one too.
        /// rebroadcast false keeps the value from going back to the binding it came from (source);
        /// set from code, it has no source and every bound receiver hears it either way.
        /// raiseLocalValueChanged false skips the local value-changed event (OnValueChange) while
        /// the bound receivers (OnChange) still hear of the change.
        /// </summary>
        public void SetValue(T value, bool force = false, IBinding source = null, bool rebroadcast = true, bool raiseLocalValueChanged = true)
        {
            var changed = !EqualityComparer<T>.Default.Equals(_value, value);
            _value = value;
            if (!changed && !force)
            {
                return;
            }
            if (raiseLocalValueChanged && OnValueChange != null)
            {
                OnValueChange(value);
            }
            RaiseChange(rebroadcast ? null : source);
        }
    }
}
