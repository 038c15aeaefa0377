/*
 * Memoizes a factory function per key: the first read of a key calls it and stores the result, and
 * later reads return the stored value.
 */
using System;
using System.Collections.Generic;

namespace QuaneRel.Shared
{
    public class Cache<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _initFunc;
        private readonly Dictionary<TKey, TValue> _cache = new Dictionary<TKey, TValue>();

        public Cache(Func<TKey, TValue> initFunc)
        {
            if (initFunc == null) throw new ArgumentNullException("initFunc");

            _initFunc = initFunc;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (_cache.TryGetValue(key, out value)) return value;
                // If the factory throws, nothing is stored, so the next read retries.
                return _cache[key] = _initFunc(key);
            }
        }
    }
}
