/*
 * Holds Pair, an immutable two-value tuple with value equality, and LINQ-style extensions. Pairs
 * turns a sequence into a list of pairs by one of three strategies, DistinctBy keeps the first
 * element per key, SkipLast and SkipLastWhile drop elements from the end, and AddRange and ForEach
 * loop over a sequence. Most extensions reject null arguments with ArgumentNullException before
 * doing any work.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaTor.Toolbox
{
    public class Pair<T>
    {
        public T First { get; }
        public T Second { get; }

        public Pair(T first, T second)
        {
            First = first;
            Second = second;
        }

        public override bool Equals(object obj)
        {
            // Elements are compared with object.Equals, so two nulls match and order matters: (a,
            // b) differs from (b, a).
            return obj is Pair<T> pair &&
                   Equals(First, pair.First) &&
                   Equals(Second, pair.Second);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            // The different multipliers keep the hash order-sensitive. A null element adds
            // nothing, and ?. keeps Let, which rejects null, from being called on it.
            First?.Let(it => hash += 59 * it.GetHashCode());
            Second?.Let(it => hash += 61 * it.GetHashCode());
            return hash;
        }
    }

    public static class EnumerableUtils
    {
        public static List<Pair<T>> Pairs<T>(this IEnumerable<T> enumerable, PairingStrategy strategy)
        {
            Check.NotNull(enumerable, nameof(enumerable));
            // An existing list is indexed directly. Any other sequence is copied once, so it is
            // enumerated only a single time.
            var list = enumerable as IList<T> ?? enumerable.ToArray();
            // An empty input gives an empty list for every strategy. A single element can form no
            // pair and is rejected.
            if (list.Count == 1)
            {
                throw new ArgumentException("Enumerable must contain no elements or at least two");
            }

            var pairs = new List<Pair<T>>();
            switch (strategy)
            {
                // Splits the list into disjoint neighbouring pairs: [a, b, c, d] gives (a, b), (c,
                // d).
                case PairingStrategy.Sequential:
                    if (list.Count % 2 != 0)
                    {
                        throw new ArgumentException("Enumerable must contain an even number of elements");
                    }
                    for (var i = 0; i < list.Count - 1; i += 2)
                    {
                        pairs.Add(new Pair<T>(list[i], list[i + 1]));
                    }
                    break;
                // Overlapping neighbours, as along a path: [a, b, c, d] gives (a, b), (b, c), (c,
                // d).
                case PairingStrategy.Polyline:
                    for (var i = 0; i < list.Count - 1; i++)
                    {
                        pairs.Add(new Pair<T>(list[i], list[i + 1]));
                    }
                    break;
                // Every unordered pair once, n(n-1)/2 in all: [a, b, c, d] gives six pairs, from
                // (a, b) to (c, d).
                case PairingStrategy.Combinations:
                    for (var i = 0; i < list.Count - 1; i++)
                    {
                        for (var j = i + 1; j < list.Count; j++)
                        {
                            pairs.Add(new Pair<T>(list[i], list[j]));
                        }
                    }
                    break;
                default:
                    throw new ArgumentException($"Unknown {nameof(PairingStrategy)} {strategy}");
            }
            return pairs;
        }

        public static bool None<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }

        public static bool None<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            return !enumerable.Any(predicate);
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keyExtractor)
        {
            Check.NotNull(enumerable, nameof(enumerable));
            Check.NotNull(keyExtractor, nameof(keyExtractor));
            // GroupBy keeps groups in the order each key first appears, so the result holds the
            // first element seen for each key, in input order.
            return enumerable.GroupBy(keyExtractor).Select(it => it.First());
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keyExtractor,
            IEqualityComparer<TKey> comparer)
        {
            Check.NotNull(enumerable, nameof(enumerable));
            Check.NotNull(keyExtractor, nameof(keyExtractor));
            Check.NotNull(comparer, nameof(comparer));
            return enumerable.GroupBy(keyExtractor, comparer).Select(it => it.First());
        }

        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> enumerable, int count)
        {
            Check.NotNull(enumerable, nameof(enumerable));
            // Reversing buffers the whole sequence. [1, 2, 3] with count 1 yields [1, 2], and a
            // count at or above the length yields nothing.
            return enumerable.Reverse().Skip(count).Reverse();
        }

        public static IEnumerable<T> SkipLastWhile<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            Check.NotNull(enumerable, nameof(enumerable));
            Check.NotNull(predicate, nameof(predicate));
            // Drops trailing elements while the predicate holds: [1, 0, 2, 0, 0] with it == 0
            // yields [1, 0, 2].
            return enumerable.Reverse().SkipWhile(predicate).Reverse();
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> enumerable)
        {
            Check.NotNull(collection, nameof(collection));
            Check.NotNull(enumerable, nameof(enumerable));

            foreach (var element in enumerable)
            {
                collection.Add(element);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> block)
        {
            Check.NotNull(enumerable, nameof(enumerable));
            Check.NotNull(block, nameof(block));

            foreach (var element in enumerable)
            {
                block(element);
            }
        }
    }
}
