namespace Truck.Controls.Configuration.RightPanel
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Win32 region helpers and visual tree searches. Region coordinates are device pixels, not WPF
    /// units.
    /// </summary>
    public static class VisualHelper
    {

        /// <summary>
        /// 设置MessageWindow的形状
        /// </summary>
        /// <param name="hWnd">句柄</param>
        /// <param name="hRgn">区域</param>
        /// <param name="bRedraw">是否重绘</param>
        /// <returns></returns>
        [DllImport("User32.dll", SetLastError = true)]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        /// <summary>
        /// 创建矩形区域
        /// </summary>
        /// <param name="nLeftRect">
        /// The x-coordinate, in device units, of the upper-left corner of the region.
        /// </param>
        /// <param name="nTopRect">
        ///  The y-coordinate, in device units, of the upper-left corner of the region.
        /// </param>
        /// <param name="nRightRect">
        /// The x-coordinate, in device units, of the lower-right corner of the region.
        /// </param>
        /// <param name="nBottomRect">
        /// The y-coordinate, in device units, of the lower-right corner of the region.
        /// </param>
        /// <returns>返回矩形区域</returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgn(
            int nLeftRect, // x-coordinate of upper-left corner
            int nTopRect, // y-coordinate of upper-left corner
            int nRightRect, // x-coordinate of lower-right corner
            int nBottomRect); // y-coordinate of lower-right corner

        /// <summary>
        /// 判斷元素
        /// </summary>
        /// <param name="predicate">斷言</param>
        /// <param name="visual">需要判断的元素</param>
        /// <typeparam name="T">需要判断的类型约束</typeparam>
        /// <returns>是否符合条件</returns>
        private static bool IsFind<T>(Predicate<T> predicate, DependencyObject visual) where T : DependencyObject
        {
            // A null predicate matches on type alone.
            if (predicate == null)
            {
                return visual is T;
            }

            return visual is T && predicate((T)visual);
        }

        /// <summary>
        /// 获取符合条件的子元素
        /// </summary>
        /// <param name="obj">父元素</param>
        /// <param name="name">元素名称</param>
        /// <typeparam name="T">元素类型约束</typeparam>
        /// <returns>符合条件的元素集合</returns>
        public static List<T> GetChildObjects<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            // The search is depth first: a match is added before its own descendants.
            List<T> childList = new List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    // A null or empty name matches every element of type T.
                    if (((T)child).Name == name || string.IsNullOrEmpty(name))
                    {
                        childList.Add((T)child);
                    }
                }

                childList.AddRange(GetChildObjects<T>(child, name));
            }

            return childList;
        }

        /// <summary>
        /// 查找所有满足条件的元素
        /// </summary>
        /// <param name="that">从此元素开始查找</param>
        /// <param name="predicate">斷言</param>
        /// <param name="depth">查找深度</param>
        /// <typeparam name="T">需要查找的类型约束</typeparam>
        /// <returns>满足条件的元素集合</returns>
        public static List<T> FindInVisualTree<T>(this DependencyObject that, Predicate<T> predicate = null, int depth = 0) where T : DependencyObject
        {
            // Results come in depth-first pre-order, so a parent always precedes its children. An
            // element with no visual children yields an empty list.
            var resultCollection = new List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(that) - 1; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(that, i);

                if (IsFind(predicate, child))
                {
                    resultCollection.Add((T)child);
                }

                resultCollection.AddRange(FindInVisualTree<T>(child, predicate, depth + 1));
            }

            return resultCollection;
        }
    }
}
