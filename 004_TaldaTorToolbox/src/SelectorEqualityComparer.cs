/*
 * Compares values by a key drawn from each one, using the given key comparer or the default one.
 * For example, selecting a string's length makes "ab" and "cd" equal.
 */
using System;
using System.Collections.Generic;

namespace TaldaTor.Toolbox
{
    public class SelectorEqualityComparer<TIn, TOut> : IEqualityComparer<TIn>
    {
        private Func<TIn, TOut> keySelector;
        private IEqualityComparer<TOut> keyComparer;

        public SelectorEqualityComparer(Func<TIn, TOut> keySelector, IEqualityComparer<TOut> keyComparer = null)
        {
            this.keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
            this.keyComparer = keyComparer ?? EqualityComparer<TOut>.Default;
        }

        public bool Equals(TIn x, TIn y)
        {
            return keyComparer.Equals(keySelector(x), keySelector(y));
        }

        public int GetHashCode(TIn obj)
        {
            // Hashes the same selected key that Equals compares, so the comparer can be used for
            // dictionaries and GroupBy.
            return keyComparer.GetHashCode(keySelector(obj));
        }
    }
}
