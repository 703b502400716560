using System;
using System.Collections;
using System.Collections.Generic;

namespace Lib.Base
{
    /// <summary>
    /// Holds its items through weak references, so being listed here keeps nothing alive.
    /// Enumeration yields null for an item that has been collected; ClearDead drops those.
    /// </summary>
    public class WeakList<T> : IEnumerable<T> where T : class
    {
        private readonly List<WeakReference<T>> _items = new List<WeakReference<T>>();

        public void Add(T item)
        {
            _items.Add(new WeakReference<T>(item));
        }

        public void ClearDead()
        {
            _items.RemoveAll(reference => !reference.TryGetTarget(out _));
        }

        /// <summary>
        /// Returns the first live item that matches, or null.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            foreach (var reference in _items)
            {
                if (reference.TryGetTarget(out var item) && match(item))
                    return item;
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var reference in _items.ToArray())
            {
                reference.TryGetTarget(out var item);
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
