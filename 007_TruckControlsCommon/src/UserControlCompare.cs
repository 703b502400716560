/*
 * Both comparers cast each control's Tag to CommonData, as WidgetHelper.GetWidget sets it. A Tag
 * of another type throws InvalidCastException, and a null Tag throws NullReferenceException.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System;
using Truck.Model.Configuration;

namespace Truck.Controls.Common
{
    public class UserControlCompare : IComparer<UserControl>
    {
        public int Compare(UserControl x, UserControl y)
        {
            // y comes before x, so device-type names sort in descending ordinal order; for
            // example, "XT" sorts ahead of "PC".
            return String.Compare(((CommonData)y.Tag).CustomDeviceType.ToString(), ((CommonData)x.Tag).CustomDeviceType.ToString(), StringComparison.Ordinal);
        }
    }
    public class UserControlOrderIDCompare : IComparer<UserControl>
    {
        public int Compare(UserControl x, UserControl y)
        {
            // Ascending by OrderID, with the lower ID first.
            return ((CommonData)x.Tag).OrderID.CompareTo(((CommonData)y.Tag).OrderID);
        }
    }
}
