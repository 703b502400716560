/*
 * Wraps a private Dictionary behind one lock object, so each single call is atomic but a sequence
 * such as ContainsKey then Add is not: another thread may act between the two calls.
 */
using System.Collections;
using System.Collections.Generic;

namespace Lib.Base
{
    /// <summary>
    /// A dictionary whose every call takes one lock; enumeration walks a copy taken under that lock,
    /// so other threads may change the dictionary meanwhile.
    /// </summary>
    public class SyncDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        private readonly object _syncRoot = new object();

        public TValue this[TKey key]
        {
            // A missing key throws KeyNotFoundException; the setter adds the key or replaces its
            // value.
            get { lock (_syncRoot) return _dictionary[key]; }
            set { lock (_syncRoot) _dictionary[key] = value; }
        }

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws ArgumentException, unlike the indexer setter, which replaces.
            lock (_syncRoot) _dictionary.Add(key, value);
        }

        public bool ContainsKey(TKey key)
        {
            lock (_syncRoot) return _dictionary.ContainsKey(key);
        }

        public void Clear()
        {
            lock (_syncRoot) _dictionary.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> copy;
            // Each enumeration copies every pair, and changes made after this copy are not seen.
            lock (_syncRoot) copy = new List<KeyValuePair<TKey, TValue>>(_dictionary);
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
