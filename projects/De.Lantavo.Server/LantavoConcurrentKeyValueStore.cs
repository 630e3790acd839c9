/*
 * Provides a thread-safe key/value cache over a ConcurrentDictionary. Store inserts a value or
 * overwrites the existing one. The read methods return arrays or lists built from a snapshot of
 * the entries, not live views. A missing key gives default(TValue) rather than an exception.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using De.DorraRo;

    public class LantavoConcurrentKeyValueStore<TKey, TValue> : ILantavoCacheStore<TKey, TValue>
    {
        private ConcurrentDictionary<TKey, TValue> _store;

        public bool IsEmpty
        {
            get
            {
                return _store.Count == 0;
            }
        }

        public LantavoConcurrentKeyValueStore()
        {
            _store = new ConcurrentDictionary<TKey, TValue>();
        }

        public void Store(TKey key, TValue data)
        {
            // The update delegate ignores the old value and returns data, so storing under an
            // existing key replaces its value.
            _store.AddOrUpdate(key, data, (k, v) => v = data);
        }

        public IEnumerable<TValue> TakeMany(Func<TValue, bool> predicate)
        {
            IList<TValue> values = new List<TValue>();

            foreach (KeyValuePair<TKey, TValue> entry in _store)
            {
                values.Add(entry.Value);
            }

            // The predicate runs over the copied values, so writes made after the copy are not
            // seen by this call.
            return values.Where(predicate).ToArray();
        }

        public TValue Take(TKey key)
        {
            TValue value;
            value = default(TValue);
            // When the key is absent, TryGetValue leaves value at default(TValue), which is null
            // for reference types. That is what the caller gets back.
            _store.TryGetValue(key, out value);

            return value;
        }

        public IEnumerable<TValue> TakeAll()
        {
            var result = new List<TValue>();

            foreach (var entry in _store)
            {
                // A stored value that is itself an IEnumerable<TValue> is flattened into the
                // result, so one key can add several items.
                if (entry.Value is IEnumerable<TValue>)
                {
                    result.AddRange((IEnumerable<TValue>)entry.Value);
                }
                else
                {
                    result.Add(entry.Value);
                }
            }

            return result;
        }

        public void Clear()
        {
            _store.Clear();
        }

        public IEnumerable<TKey> Keys()
        {
            return _store.Keys;
        }

        public IEnumerable<TValue> Take(params TKey[] keys)
        {
            // Each entry is tested against every requested key. Keys that are not present are
            // skipped, and the result follows the dictionary's enumeration order, not the order of
            // keys.
            return _store.Where(current => keys.Contains(current.Key)).Select(current => current.Value).ToArray();
        }
    }
}
