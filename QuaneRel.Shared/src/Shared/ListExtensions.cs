/*
 * LINQ-style helpers for sequences and lists. They cover null-tolerant emptiness and membership
 * tests, plus in-place removal by predicate that scans indexes from the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace QuaneRel.Shared
{
    public static class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }

        /// <summary>
        /// True for a null or empty sequence, or one holding value. Null items match only a null
        /// value; other items compare through item.Equals(value).
        /// </summary>
        public static bool EmptyOrNullOrContains<T>(this IEnumerable<T> list, T value)
        {
            if (list == null) return true;
            bool empty = true;
            foreach (T item in list)
            {
                if (item == null)
                {
                    if (value == null)
                        return true;
                }
                else if (item.Equals(value)) return true;
                // Reached only when the current item did not match.
                empty = false;
            }

            return empty;
        }

        /// <summary>
        /// Exact inverse of EmptyOrNullOrContains: true only for a non-null, non-empty sequence
        /// that lacks value.
        /// </summary>
        public static bool NotEmptyNotNullAndNotContains<T>(this IEnumerable<T> list, T value)
        {
            if (list == null) return false;
            bool empty = true;
            foreach (T item in list)
            {
                if (item == null)
                {
                    if (value == null)
                        return false;
                }
                else if (item.Equals(value)) return false;
                empty = false;
            }
            return !empty;
        }

        public static int RemoveWhere<T>(this IList<T> list, Predicate<T> predicate)
        {
            if (list == null) throw new ArgumentNullException("list");
            if (predicate == null) throw new ArgumentNullException("predicate");

            int c = list.Count;
            int count = 0;
            // Walks from the end so that RemoveAt never shifts indexes still to be visited; e.g.
            // removing index 3 of 5 leaves 0-2 in place.
            while (--c >= 0)
            {
                T item = list[c];
                if (predicate(item))
                {
                    list.RemoveAt(c);
                    count++;
                }
            }
            return count;
        }

        public static T GetAndRemoveFirstOrDefault<T>(this IList<T> list, Predicate<T> predicate, T @default = default(T))
        {
            if (list == null) throw new ArgumentNullException("list");
            if (predicate == null) throw new ArgumentNullException("predicate");

            int c = list.Count;
            while (--c >= 0)
            {
                T item = list[c];
                if (predicate(item))
                {
                    list.RemoveAt(c);
                    return item;
                }
            }
            return @default;
        }
    }
}
