using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.Base
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Sorts in place by moving items, so bindings see Move notifications rather than a reset.
        /// The sort is stable: items the comparer calls equal keep their order.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, IComparer<T> comparer)
        {
            var sorted = collection.OrderBy(item => item, comparer).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = IndexFrom(collection, sorted[i], i);
                if (oldIndex != i)
                    collection.Move(oldIndex, i);
            }
        }

        private static int IndexFrom<T>(ObservableCollection<T> collection, T item, int startIndex)
        {
            var equality = EqualityComparer<T>.Default;
            for (int i = startIndex; i < collection.Count; i++)
            {
                if (equality.Equals(collection[i], item))
                    return i;
            }
            return -1;
        }
    }
}
