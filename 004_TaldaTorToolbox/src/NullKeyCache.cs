/*
 * Extends Cache so that a null key can hold a value. The null entry lives in two fields of its own
 * beside the dictionary, and each overridden member sends null keys there and other keys to the
 * base. Because the base GetOr* helpers go through the overridden TryGet and SetAndGet, they also
 * accept null, and GetOrUpdate then passes null to ValueProvider.
 */
using System.Collections.Generic;

namespace TaldaTor.Toolbox
{
    public class NullKeyCache<TKey, TValue> : Cache<TKey, TValue>
        where TKey : class
    {
        /// <summary>
        /// A separate flag is needed because a stored default(TValue) must still count as present.
        /// </summary>
        private bool nullValuePresent;
        /// <summary>
        /// Kept outside the dictionary, so the base Keys and Values do not include it.
        /// </summary>
        private TValue nullValue;

        public NullKeyCache(IEqualityComparer<TKey> keyComparer = null)
            : base(keyComparer)
        {
            // Noop
        }

        public NullKeyCache(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
            // Noop
        }

        public override bool Contains(TKey key)
        {
            return key == null ? nullValuePresent : base.Contains(key);
        }

        public override bool TryGet(TKey key, out TValue value)
        {
            if (key == null)
            {
                if (nullValuePresent)
                {
                    value = nullValue;
                    return true;
                }
                else
                {
                    value = default;
                    return false;
                }
            }
            return base.TryGet(key, out value);
        }

        public override TValue SetAndGet(TKey key, TValue value)
        {
            if (key == null)
            {
                nullValuePresent = true;
                nullValue = value;
                return value;
            }
            return base.SetAndGet(key, value);
        }

        public override void Remove(TKey key)
        {
            if (key == null)
            {
                nullValuePresent = false;
                nullValue = default;
            }
            else
            {
                base.Remove(key);
            }
        }

        public override void Clear()
        {
            // Resets the null entry first, because base.Clear empties only the dictionary.
            Remove(null);
            base.Clear();
        }
    }
}
