using System;
using System.Collections.Generic;

namespace QuaneRel.Common
{
    public static class ExtremumExtensions
    {
        /// <summary>
        /// The first element with the greatest key, or default when the sequence is empty.
        /// </summary>
        public static T MaxByOrDefault<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            return ExtremumOrDefault(source, key, 1);
        }

        /// <summary>
        /// The first element with the least key, or default when the sequence is empty.
        /// </summary>
        public static T MinByOrDefault<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            return ExtremumOrDefault(source, key, -1);
        }

        private static T ExtremumOrDefault<T, TKey>(IEnumerable<T> source, Func<T, TKey> key, int sign)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            var comparer = Comparer<TKey>.Default;
            var result = default(T);
            var resultKey = default(TKey);
            var any = false;
            foreach (var item in source)
            {
                var itemKey = key(item);
                if (!any || sign * comparer.Compare(itemKey, resultKey) > 0)
                {
                    result = item;
                    resultKey = itemKey;
                    any = true;
                }
            }
            return result;
        }
    }
}
