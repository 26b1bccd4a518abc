/*
 * Keeps key-to-value entries in a dictionary and offers lookups that differ in what happens on a
 * miss: throw, return default, return a given fallback, store a given value, or compute one with
 * ValueProvider. Every read goes through the virtual TryGet and every write through the virtual
 * SetAndGet, so a subclass that overrides those two changes the behaviour of all GetOr* helpers.
 * Keys are null-checked on each access, so a null key raises ArgumentNullException here.
 */
using System;
using System.Collections.Generic;

namespace TaldaTor.Toolbox
{
    public class Cache<TKey, TValue>
    {
        private IDictionary<TKey, TValue> data;

        /// <summary>
        /// Callers outside the class can only set it. Provide is the only reader and throws
        /// InvalidOperationException when it is unset, so UpdateAndGet and GetOrUpdate need it
        /// assigned first.
        /// </summary>
        public Func<TKey, TValue> ValueProvider { private get; set; }

        public IEnumerable<TKey> Keys => data.Keys;

        public IEnumerable<TValue> Values => data.Values;

        public Cache(IEqualityComparer<TKey> keyComparer = null)
        {
            data = keyComparer == null
                ? new Dictionary<TKey, TValue>()
                : new Dictionary<TKey, TValue>(keyComparer);
        }

        public Cache(IDictionary<TKey, TValue> dictionary)
        {
            // The given dictionary is used as is and not copied, so changes made through it
            // elsewhere show up in the cache and the other way round.
            data = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }

        public virtual bool Contains(TKey key)
        {
            Check.NotNull(key, nameof(key));
            return data.ContainsKey(key);
        }

        public virtual void Remove(TKey key)
        {
            Check.NotNull(key, nameof(key));
            data.Remove(key);
        }

        public virtual void Clear()
        {
            data.Clear();
        }

        private TValue Provide(TKey key)
        {
            if (ValueProvider == null)
            {
                throw new InvalidOperationException("You must specify a ValueProvider for cache auto-populating");
            }
            return ValueProvider.Invoke(key);
        }

        public virtual bool TryGet(TKey key, out TValue value)
        {
            Check.NotNull(key, nameof(key));
            return data.TryGetValue(key, out value);
        }

        public TValue GetOrThrow(TKey key)
        {
            if (TryGet(key, out var value))
            {
                return value;
            }
            throw new KeyNotFoundException();
        }

        public TValue GetOrDefault(TKey key)
        {
            // On a miss TryGet leaves value at default(TValue), so a miss and a stored default
            // look the same to the caller.
            TryGet(key, out var value);
            return value;
        }

        public TValue GetOrElse(TKey key, TValue value)
        {
            return TryGet(key, out var res) ? res : value;
        }

        public TValue GetOrSet(TKey key, TValue value)
        {
            return TryGet(key, out var res) ? res : SetAndGet(key, value);
        }

        public TValue GetOrUpdate(TKey key)
        {
            // The provider runs only on a miss, and its result is stored, so later calls for the
            // same key return it without calling the provider again.
            return TryGet(key, out var res) ? res : UpdateAndGet(key);
        }

        public virtual TValue SetAndGet(TKey key, TValue value)
        {
            Check.NotNull(key, nameof(key));
            data[key] = value;
            return value;
        }

        public TValue UpdateAndGet(TKey key)
        {
            return SetAndGet(key, Provide(key));
        }
    }
}
