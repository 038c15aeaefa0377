/*
 * Pool of notice contexts held in an available list and an in-use list. Get hands out the oldest
 * free context and sets itself as that context's Pool, so HandleRelease can call back into
 * Release.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Match.TextCallbacks {
    public class TextCallbackPool {
        private readonly List<ITextCallback> _available = new List<ITextCallback>();
        private readonly List<ITextCallback> _inUse = new List<ITextCallback>();

        public void Add(ITextCallback textCallback) {
            _available.Add(textCallback);
        }

        public T Get<T>() {
            if (_available.Count == 0)
            {
                // The error is only logged; the indexing below then throws for an empty list.
                Debug.LogError("no availables");
            }
            var textCallback = _available[0];
            textCallback.HandleGet();
            textCallback.Pool = this;
            _available.Remove(textCallback);
            _inUse.Add(textCallback);
            // The cast throws if the first free entry is not a T.
            return (T) textCallback;
        }

        public void Release(ITextCallback textCallback) {
            _inUse.Remove(textCallback);
            _available.Add(textCallback);
        }
    }
}
