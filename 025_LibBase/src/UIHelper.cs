using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Lib.Base
{
    public static class UIHelper
    {
        /// <summary>
        /// Walks up from the element, the element itself first, to the first T; gives null if a
        /// TStop is met before any T.
        /// </summary>
        public static T FindParentControlIncludingMe<T, TStop>(DependencyObject element)
            where T : DependencyObject
            where TStop : DependencyObject
        {
            for (var current = element; current != null; current = GetParent(current))
            {
                if (current is T found)
                    return found;
                if (current is TStop)
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Walks up from the element, the element itself first, to the first T, or null.
        /// </summary>
        public static T FindParentControlIncludingMe<T>(DependencyObject element)
            where T : DependencyObject
        {
            return (T)FindParentControlIncludingMe(element, typeof(T));
        }

        /// <summary>
        /// Walks up from the element, the element itself first, to the first instance of the type,
        /// or null.
        /// </summary>
        public static DependencyObject FindParentControlIncludingMe(DependencyObject element, Type type)
        {
            for (var current = element; current != null; current = GetParent(current))
            {
                if (type.IsInstanceOfType(current))
                    return current;
            }
            return null;
        }

        /// <summary>
        /// Visual parent for visuals; logical parent for content elements such as a Run.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
                return VisualTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
