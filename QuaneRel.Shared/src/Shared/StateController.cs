/*
 * Tracks one current state, calling HandleStateExited on the old one, then HandleStateEntered on
 * the new one; reassigning the same reference does nothing.
 */
namespace QuaneRel.Shared
{
    public class StateController<T> where T : class, IState
    {
        private T _state;

        public T State
        {
            get { return _state; }
            set
            {
                if (value == _state) return;
                // ReSharper disable PossibleNullReferenceException
                _state?.HandleStateExited();
                _state = value;
                value?.HandleStateEntered();
                // ReSharper restore PossibleNullReferenceException
            }
        }

        public static implicit operator T(StateController<T> v)
        {
            return v.State;
        }

        /// <summary>
        /// The setter runs here, so a non-null initial state gets entered.
        /// </summary>
        public StateController(T state = null)
        {
            State = state;
        }
    }
}
