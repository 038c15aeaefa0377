/*
 * Adapts delegates to collection interfaces as read-only views. DelegatedEnumerable calls its
 * stored factory on every enumeration. DelegatedIndexedEnumerable turns a keyed factory into an
 * indexer returning such views. DelegatedIndexedReadonlyField exposes a lookup delegate as an
 * IList: indexing uses the delegate alone, but enumeration, counting, copying and searching need
 * the dictionary or list it was built from. Its mutators throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaneRel.Common
{
    public struct DelegatedEnumerable<T> : IEnumerable<T>
    {
        readonly Func<IEnumerator<T>> _internal;
        /// <summary>
        /// Binds the method group, not a single enumerator, so each enumeration gets a fresh
        /// enumerator from the source.
        /// </summary>
        public DelegatedEnumerable(IEnumerable<T> @internal) : this(@internal.GetEnumerator) { }
        public DelegatedEnumerable(Func<IEnumerator<T>> @internal) { this._internal = @internal; }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _internal();
        }
    }

    public class DelegatedIndexedEnumerable<I, T>
    {
        readonly Func<I, IEnumerator<T>> _internal;
        public DelegatedIndexedEnumerable(Func<I, IEnumerator<T>> @internal) { this._internal = @internal; }
        public IEnumerable<T> this[I index]
        {
            get
            {
                // The index is captured, and the factory runs only when the returned sequence is
                // enumerated, again on each enumeration.
                return new DelegatedEnumerable<T>(() => _internal(index));
            }
        }
    }

    public struct DelegatedIndexedReadonlyField<I, V> : IList<V>
    {
        readonly Func<I, V> _internal;
        public DelegatedIndexedReadonlyField(IDictionary<I, V> dictionary) : this((i) => dictionary[i])
        {
            _dictionary = dictionary;
        }

        public DelegatedIndexedReadonlyField(IList<V> list) : this((i) => list[(int)(object)i])
        {
            if (typeof(I) != typeof(int))
            {
                throw new ArgumentException("Key must be int for lists");
            }
            _list = list;
        }

        public DelegatedIndexedReadonlyField(Func<I, V> @internal)
        {
            // A struct constructor must assign every field, so the value is zeroed first, leaving
            // _dictionary and _list null in the delegate-only case.
            this = default(DelegatedIndexedReadonlyField<I, V>);
            if (@internal == null)
            {
                throw new ArgumentNullException("internal");
            }
            this._internal = @internal;
        }

        public V this[I index]
        {
            get { return _internal(index); }
        }

        public IEnumerator<V> GetEnumerator()
        {
            if (_dictionary != null)
            {
                return _dictionary.Values.GetEnumerator();
            }
            if (_list != null)
            {
                return _list.GetEnumerator();
            }
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(V item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Goes through GetEnumerator, so it throws NotSupportedException when neither backing
        /// collection is set.
        /// </summary>
        public bool Contains(V item)
        {
            return this.Any(v => EqualityComparer<V>.Default.Equals(v, item));
        }

        public void CopyTo(V[] array, int arrayIndex)
        {
            if (_dictionary != null)
            {
                _dictionary.Values.CopyTo(array, arrayIndex);
                return;
            }
            if (_list != null)
            {
                _list.CopyTo(array, arrayIndex);
                return;
            }
            throw new NotSupportedException();
        }

        public bool Remove(V item)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get
            {
                if (_dictionary != null)
                {
                    return _dictionary.Count;
                }
                if (_list != null)
                {
                    return _list.Count;
                }
                throw new NotSupportedException();
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int IndexOf(V item)
        {
            if (_dictionary != null)
            {
                // Positions follow the order in which Values enumerates, and the values are copied
                // to a new list on each call.
                return _dictionary.Values.ToList().IndexOf(item);
            }
            if (_list != null)
            {
                return _list.IndexOf(item);
            }
            throw new NotSupportedException();
        }

        public void Insert(int index, V item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        private readonly IDictionary<I, V> _dictionary;
        private readonly IList<V> _list;


        V IList<V>.this[int index]
        {
            get { return this[(I)(object)index]; }
            set { throw new NotSupportedException(); }
        }
    }
}
