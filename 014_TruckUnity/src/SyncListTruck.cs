/*
 * Adds lock-taking versions of common LINQ operators to SyncList, each holding SyncRoot while it
 * runs. Because they are instance methods, they take precedence over the Enumerable extensions
 * whenever code calls these names on a SyncListTruck. Operators that produce a value, such as Any,
 * All, FirstOrDefault and ToList, finish reading the list inside the lock. Where, Select, Take,
 * Skip and their While forms only build a deferred query under the lock; the items are read later,
 * when the caller iterates, after the lock is released.
 */
using Lib.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Truck.Unity
{
    [Serializable]
    public class SyncListTruck<T> : SyncList<T>
    {
        public bool Any(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                // Enumerable is called by name because a plain this.Any(predicate) would bind to
                // this method again and recurse.
                return Enumerable.Any(this, predicate);
            }
        }

        public bool Any()
        {
            lock (SyncRoot)
            {
                return Enumerable.Any(this);
            }
        }

        public bool All(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.All(this, predicate);
            }
        }

        public T FirstOrDefault(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.FirstOrDefault(this, predicate);
            }
        }

        public T FirstOrDefault()
        {
            lock (SyncRoot)
            {
                return Enumerable.FirstOrDefault(this);
            }
        }

        public IEnumerable<T> Where(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                // Returns a deferred query; use ToList on this class when the items must be read
                // under the lock.
                return Enumerable.Where(this, predicate);
            }
        }

        public IEnumerable<T> Where(Func<T, int, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.Where(this, predicate);
            }
        }

        public IEnumerable<TResult> Select<TResult>(Func<T, TResult> selector)
        {
            lock (SyncRoot)
            {
                return Enumerable.Select(this, selector);
            }
        }

        public IEnumerable<TResult> Select<TResult>(Func<T, int, TResult> selector)
        {
            lock (SyncRoot)
            {
                return Enumerable.Select(this, selector);
            }
        }

        public IEnumerable<T> Take(int count)
        {
            lock (SyncRoot)
            {
                return Enumerable.Take(this, count);
            }
        }

        public IEnumerable<T> TakeWhile(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.TakeWhile(this, predicate);
            }
        }

        public IEnumerable<T> TakeWhile(Func<T, int, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.TakeWhile(this, predicate);
            }
        }

        public IEnumerable<T> Skip(int count)
        {
            lock (SyncRoot)
            {
                return Enumerable.Skip(this, count);
            }
        }

        public IEnumerable<T> SkipWhile(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.SkipWhile(this, predicate);
            }
        }

        public IEnumerable<T> SkipWhile(Func<T, int, bool> predicate)
        {
            lock (SyncRoot)
            {
                return Enumerable.SkipWhile(this, predicate);
            }
        }

        public List<T> ToList()
        {
            lock (SyncRoot)
            {
                // Copies the items into a new List while holding the lock, giving a snapshot that
                // later changes to this list do not affect.
                return Enumerable.ToList(this);
            }
        }
    }
}
