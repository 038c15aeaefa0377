// Stand-in for the engine's UnityEngine.Events: UnityEvent and UnityAction.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        /// <summary>
        /// Calls only listeners added in code; unlike Unity, there are no persistent listeners set
        /// in the inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
                listener();
        }
    }

    public abstract class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            _listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in _listeners.ToArray())
                listener(arg0);
        }
    }
}
