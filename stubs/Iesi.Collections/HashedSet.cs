// Stand-in for Iesi.Collections' HashedSet<T> (3.x), implementing the project's own copy of its ISet<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Iesi.Collections.Generic
{
    /// <summary>
    /// Set over a hash table; the set operations return new sets and leave both operands unchanged.
    /// </summary>
    [Serializable]
    public class HashedSet<T> : ISet<T>
    {
        private readonly HashSet<T> _items;

        public HashedSet()
        {
            _items = new HashSet<T>();
        }

        public HashedSet(ICollection<T> initialValues)
        {
            _items = new HashSet<T>(initialValues);
        }

        public int Count { get { return _items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsEmpty { get { return _items.Count == 0; } }

        public bool Add(T o) { return _items.Add(o); }
        void ICollection<T>.Add(T item) { _items.Add(item); }
        public bool Remove(T item) { return _items.Remove(item); }
        public bool Contains(T item) { return _items.Contains(item); }
        public void Clear() { _items.Clear(); }
        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
        public object Clone() { return new HashedSet<T>(this); }

        public bool ContainsAll(ICollection<T> c) { return c.All(_items.Contains); }

        /// <summary>
        /// True when the set changed.
        /// </summary>
        public bool AddAll(ICollection<T> c) { return Change(s => s.UnionWith(c)); }
        public bool RemoveAll(ICollection<T> c) { return Change(s => s.ExceptWith(c)); }
        public bool RetainAll(ICollection<T> c) { return Change(s => s.IntersectWith(c)); }

        public ISet<T> Union(ISet<T> a) { return Combine(a, (s, o) => s.UnionWith(o)); }
        public ISet<T> Intersect(ISet<T> a) { return Combine(a, (s, o) => s.IntersectWith(o)); }
        public ISet<T> Minus(ISet<T> a) { return Combine(a, (s, o) => s.ExceptWith(o)); }
        public ISet<T> ExclusiveOr(ISet<T> a) { return Combine(a, (s, o) => s.SymmetricExceptWith(o)); }

        private bool Change(Action<HashSet<T>> change)
        {
            // each change only adds or only removes, so a changed set has a changed count
            var count = _items.Count;
            change(_items);
            return count != _items.Count;
        }

        private ISet<T> Combine(ISet<T> other, Action<HashSet<T>, IEnumerable<T>> operation)
        {
            var result = new HashedSet<T>(this);
            operation(result._items, other ?? Enumerable.Empty<T>());
            return result;
        }
    }
}
