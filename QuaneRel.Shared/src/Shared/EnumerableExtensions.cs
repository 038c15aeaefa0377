namespace QuaneRel.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Random is not thread-safe, so each thread creates its own instance on first use. A field
        /// initializer here would run on one thread only.
        /// </summary>
        [ThreadStatic]
        private static Random _rnd;

        public static IEnumerable<T> OrderByPriorityLeft<T>(this IEnumerable<T> enumerable, Predicate<T> first,
            Predicate<T> second)
        {
            var arr = enumerable.ToArray();
            // Elements before the first second-only element keep their place. In the tail, OrderBy
            // is stable and moves first-only elements ahead: [A1,B2,C,D1] gives [A1,D1,B2,C].
            var indexOf = arr.IndexOf(x => second(x) && !first(x));
            if (indexOf == -1 || indexOf == arr.Length - 1)
                return arr;
            return arr.Take(indexOf)
                      .Concat(arr.Skip(indexOf)
                                 .OrderBy(x => (first(x) && !second(x)) ? 0 : 1));
        }

        public static IEnumerable<T> ReorderOneBAfterLastA<T>(this IEnumerable<T> enumerable, Predicate<T> a,
            Predicate<T> b)
        {
            // Reversing and swapping the predicates moves the last b-match to just after the last
            // a-match.
            return enumerable.Reverse()
                             .ReorderOneABeforeFirstB(b, a).Reverse();
        }

        public static IEnumerable<T> ReorderOneABeforeFirstB<T>(this IEnumerable<T> enumerable, Predicate<T> a,
            Predicate<T> b)
        {
            var arr = enumerable.ToArray();
            var indexB = arr.IndexOf(b);
            if (indexB == -1)
                return arr;
            var indexA = arr.IndexOf(a);
            if (indexA == -1)
                return arr;
            // If the first b also matches a, indexA equals indexB and nothing moves.
            if (indexA <= indexB)
                return arr;
            // Moves the first a-match from after the first b to just before it: [b,x,a] gives
            // [a,b,x].
            var first = arr.Take(indexB).ConcatElement(arr[indexA]);
            var second = arr.Skip(indexB).Take(indexA - indexB);
            var third = arr.Skip(indexA + 1);
            return first.Concat(second.Concat(third));
        }

        public static IEnumerable<T> ConcatElementIfNotDefault<T>(this IEnumerable<T> source, T el)
        {
            // For value types this also drops 0, false and other zero values.
            if (Equals(el, default(T)))
                return source;
            return source.Concat(new[] { el });
        }

        public static IEnumerable<T> ConcatElement<T>(this IEnumerable<T> source, T el)
        {
            return source.Concat(new[] { el });
        }

        public static IEnumerable<T> ConcatElementBefore<T>(this IEnumerable<T> source, T el)
        {
            return new[] { el }.Concat(source);
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            var rnd = _rnd ?? (_rnd = new Random());
            var buffer = source.ToArray();

            for (var i = buffer.Length - 1; i >= 0; i--)
            {
                var randomIndex = rnd.Next(i + 1);

                // yield return avoids the need to create a temporary buffer, and does not modify the original collection
                yield return buffer[randomIndex];

                // This is the key line in this algorithm - replace the used value so that it is not reused, and decrease array size.
                buffer[randomIndex] = buffer[i];
            }
        }

        public static IEnumerable<T> TakePercent<T>(this IEnumerable<T> source, float percent01)
        {
            var arr = source.ToArray();
            // The count is truncated, so 10 items at 0.25 take 2. SkipPercent with the same value
            // skips exactly those.
            return arr.Take((int)(arr.Length * percent01));
        }

        public static IEnumerable<T> SkipPercent<T>(this IEnumerable<T> source, float percent01)
        {
            var arr = source.ToArray();
            return arr.Skip((int)(arr.Length * percent01));
        }

        public static int ReferenceIndexOf<T>(this IEnumerable<T> list, T element)
            where T : class
        {
            var i = 0;
            foreach (var e in list)
            {
                // With the class constraint, == compares references and ignores any overloaded
                // equality.
                if (e == element)
                    return i;
                i++;
            }
            return -1;
        }

        public static int IndexOf<T>(this IEnumerable<T> list, Predicate<T> func, int start = 0)
        {
            // The returned index counts the skipped elements, so it is a position in the whole
            // sequence.
            var index = start;
            foreach (var t in list.Skip(start))
            {
                if (func(t))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Pick a random item by seeking random index. Fast.
        /// </summary>
        public static T PeekRandom<T>(this IEnumerable<T> list, bool allowDefault = true)
        {
            return list.PeekRandom(e => true, allowDefault);
        }

        /// <summary>
        /// Pick a random item by seeking random index, perform retries. Fast.
        /// If may were not found, and allowDefault was set to false - falls back to
        /// Linq search and throws InvalidOperation exception.
        /// </summary>
        public static T PeekRandom<T>(this IEnumerable<T> list, Predicate<T> func, bool allowDefault = true)
        {
            var arr = list as IList<T> ?? list.ToArray();
            if (arr.Count == 0)
            {
                if (!allowDefault)
                    throw new InvalidOperationException();
                return default(T);
            }
            var rnd = _rnd ?? (_rnd = new Random());
            var idx = 0;
            do
            {
                var i = rnd.Next(0, arr.Count);
                var el = arr[i];
                if (func(el))
                    return el;
                idx++;
            } while (idx < arr.Count * 3);
            if (!allowDefault)
                return arr.First(el => func(el));
            return arr.FirstOrDefault(el => func(el));
        }

        /// <summary>
        /// Pick a random item by evaluating chance of each element. Slow (O(N)) and unpredictable 
        /// (doesn't preserve distribution).
        /// </summary>
        public static T PeekRandom<T>(this IEnumerable<T> list, Func<T, float> chanceGetter, bool allowDefault = true)
        {
            return list.PeekRandom(chanceGetter, x => true, allowDefault);
        }

        /// <summary>
        /// Pick a random item by evaluating chance of each element. Slow (O(N)) and unpredictable 
        /// (doesn't preserve distribution).
        /// </summary>
        public static T PeekRandom<T>(this IEnumerable<T> list, Func<T, float> chanceGetter,
            Predicate<T> func, bool allowDefault = true)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            if (chanceGetter == null)
                throw new ArgumentNullException("chanceGetter");
            if (func == null)
                throw new ArgumentNullException("func");
            // Elements that fail func still count toward total. If r lands past the matching
            // weights, the last matching element with a positive chance is kept. Weights [1,3]
            // with both matching return the first when r <= 1, otherwise the second.
            var arr = list as IList<T> ?? list.ToArray();
            var rnd = _rnd ?? (_rnd = new Random());
            var total = arr.Sum(chanceGetter);
            var el = default(T);
            var valid = false;
            var r = rnd.NextDouble() * total;
            var cs = 0f;
            foreach (var e in arr)
            {
                var chance = chanceGetter(e);
                // Zero or negative chances can never be picked and add nothing to the running sum.
                if (chance < float.Epsilon)
                    continue;
                if (func(e))
                {
                    el = e;
                    valid = true;

                    cs += chance;
                    if (cs >= r)
                        break;
                }
            }
            if (!valid && !allowDefault)
                throw new InvalidOperationException();
            return el;
        }

        /// <summary>
        /// Enumerates all input.
        /// </summary>
        public static void Enumerate<T>(this IEnumerable<T> enumerable)
        {
            foreach (var _ in enumerable)
            {
            }
        }

        /// <summary>
        /// Splits enumerable into a batches of equal size.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitBy<T>(this IEnumerable<T> enumerable, int partSize)
        {
            return enumerable
                .Select((x, i) => new
                {
                    Index = i,
                    El = x
                })
                .GroupBy(x => x.Index / partSize)
                .Select(x => x.Select(xx => xx.El));
        }

        /// <summary> Version of .AddRange() which returns number of added elements. </summary>
        public static int AddRange<T>(this HashSet<T> set, IEnumerable<T> enumerable)
        {
            // Count enumerates the whole input. Items already present, or repeated in the input,
            // are not counted.
            return enumerable.Count(set.Add);
        }

        /// <summary> Get value from kvp or return default value if key does not exist. </summary>
        public static T GetValueOrDefault<K, T>(this IDictionary<K, T> d, K key, T defaultValue = default(T))
        {
            T el;
            if (!d.TryGetValue(key, out el))
                return defaultValue;
            return el;
        }

        /// <summary> Get value or add element via specified fetcher if key does not exist. </summary>
        public static T GetOrAddThreadUnsafe<K, T>(this IDictionary<K, T> d, K key, Func<T> defaultValue)
        {
            T el;
            if (d.TryGetValue(key, out el))
                return el;
            var val = defaultValue();
            // The factory runs only on a miss. If it adds the same key itself, Add throws.
            d.Add(key, val);
            return val;
        }

        /// <summary>
        /// Enumerates data until predicate is true, includes the element where predicate has passed. 
        /// Version of si.TakeWhile() which doesn't skips the last element.
        /// </summary>
        public static IEnumerable<T> TakeUntilAndLast<T>(this IEnumerable<T> data, Func<T, bool> predicate)
        {
            foreach (var e in data)
            {
                // The element is yielded before the test, so the matching element is included and
                // later ones are never tested.
                yield return e;
                if (predicate(e))
                    break;
            }
        }

        /// <summary>
        /// Enumerates all possible permutations of collection order. 
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetAllPermutations<T>(this IEnumerable<T> enumerable)
        {
            // Indexes on the stack, read bottom to top, form the current ordering, and each pass
            // steps to the next one in lexicographic index order. For 3 items: [0,1,2], then pop 2
            // (nothing higher is free) and pop 1, move it to 2 and refill the smallest free index,
            // giving [0,2,1]. Equal items still count as distinct, so n items always give n!
            // orderings, and an empty input gives one empty ordering.
            var stack = new Stack<int>();
            var arr = enumerable.ToArray();
            for (var i = 0; i < arr.Length; i++)
                stack.Push(i);
            yield return arr;
            while (true)
            {
                int index;
                if (stack.Count <= 0)
                    break;
                var recover = 0;
                var success = false;
                while (stack.Count > 0)
                {
                    index = stack.Pop();
                    do
                        index += 1;
                    while (index < arr.Length && stack.Contains(index));
                    if (index < arr.Length)
                    {
                        stack.Push(index);
                        success = true;
                        break;
                    }
                    recover++;
                }
                if (!success)
                    break;
                // Every popped slot that could not advance is refilled with the smallest index not
                // yet on the stack, which keeps the tail ascending.
                for (var ii = 0; ii < recover; ii++)
                    stack.Push(Enumerable.Range(0, arr.Length).First(x => !stack.Contains(x)));
                yield return stack.Reverse().Select(xx => arr[xx]).ToArray();
            }
        }
    }
}
