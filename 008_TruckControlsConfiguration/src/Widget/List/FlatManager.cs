/*
 * Keeps a process-wide static list of list-widget view models so that at most one control type
 * keeps a selection. Add wires each widget's NotifyAction to Notify. Notify clears SelectedItem on
 * every widget whose ControlType differs from the reported one. Clear unhooks all widgets and
 * empties the list.
 */
using System.Collections.Generic;

namespace Truck.Controls.Configuration.Widget.List
{
    public class FlatManager
    {
        private static readonly List<WidgetListViewModelBase> _widgetList = new List<WidgetListViewModelBase>();

        public static void Add(WidgetListViewModelBase widget)
        {
            widget.NotifyAction = Notify;
            _widgetList.Add(widget);
        }

        /// <summary>
        /// Widgets whose ControlType equals obj keep their selection, including the widget that
        /// reported.
        /// </summary>
        private static void Notify(string obj)
        {
            foreach (var item in _widgetList)
            {
                if (!obj.Equals(item.ControlType))
                {
                    item.SelectedItem = null;
                }
            }
        }

        public static void Clear()
        {
            _widgetList.ForEach(item =>
            {
                item.NotifyAction = null;
            });
            _widgetList.Clear();
        }
    }
}
