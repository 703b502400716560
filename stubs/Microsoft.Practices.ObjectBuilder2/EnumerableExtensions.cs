// Stand-in for Microsoft.Practices.ObjectBuilder2.EnumerableExtensions of Unity 2-4 (dropped from
// Unity 5, which the project uses): ForEach over any sequence, as TruckManager calls it.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item in order.
        /// </summary>
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (var item in sequence)
            {
                action(item);
            }
        }
    }
}
