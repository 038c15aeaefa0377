// Stand-in for NData (EZData) VariableContext<T>: a slot holding a child context that bindings follow.
namespace EZData
{
    public interface IVariableContext
    {
        object Value { get; }
        event VariableContextChangeDelegate OnChange;
    }

    public class VariableContext<T> : IVariableContext
    {
        private T _value;

        public event VariableContextChangeDelegate OnChange;

        public VariableContext()
        {
        }

        public VariableContext(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (OnChange != null)
                {
                    OnChange();
                }
            }
        }

        object IVariableContext.Value
        {
            get { return _value; }
        }
    }
}
