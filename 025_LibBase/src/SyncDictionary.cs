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

        public object SyncRoot { get; } = new object();

        public TValue this[TKey key]
        {
            get { lock (SyncRoot) return _dictionary[key]; }
            set { lock (SyncRoot) _dictionary[key] = value; }
        }

        public int Count
        {
            get { lock (SyncRoot) return _dictionary.Count; }
        }

        public void Add(TKey key, TValue value)
        {
            lock (SyncRoot) _dictionary.Add(key, value);
        }

        public bool ContainsKey(TKey key)
        {
            lock (SyncRoot) return _dictionary.ContainsKey(key);
        }

        public void Clear()
        {
            lock (SyncRoot) _dictionary.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> copy;
            lock (SyncRoot) copy = new List<KeyValuePair<TKey, TValue>>(_dictionary);
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
