/*
 * Compares lists element by element, in order, with a supplied element comparer or
 * EqualityComparer<T>.Default. Two nulls are equal, while one null or differing counts are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneRel.Shared
{
    public class ListEqualityComparer<T> : IEqualityComparer<IList<T>>
    {
        private readonly IEqualityComparer<T> _elementComparer;

        public ListEqualityComparer(IEqualityComparer<T> elementComparer)
        {
            _elementComparer = elementComparer;
        }

        public ListEqualityComparer()
            : this(EqualityComparer<T>.Default)
        {
        }

        public bool Equals(IList<T> x, IList<T> y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            if (x.Count != y.Count)
            {
                return false;
            }
            for (int i = 0; i < x.Count; i++)
            {
                if (!_elementComparer.Equals(x[i], y[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(IList<T> obj)
        {
            if (obj == null || obj.Count == 0)
            {
                return 0;
            }
            // XOR of the element hashes ignores order, so equal lists always hash alike. Null and
            // empty lists both hash to 0.
            var result = _elementComparer.GetHashCode(obj[0]);
            for (int i = 1; i < obj.Count; i++)
            {
                result = result ^ _elementComparer.GetHashCode(obj[i]);
            }
            return result;
        }

        /// <summary>
        /// Shared instance using the default element comparer.
        /// </summary>
        public static readonly IEqualityComparer<IList<T>> Default = new ListEqualityComparer<T>();
    }
}
