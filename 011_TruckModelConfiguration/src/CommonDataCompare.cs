/*
 * Orders device records by the ordinal name of CustomDeviceType, descending because y is compared
 * to x, which gives XT, TB, PC, MPC.
 */
using System;
using System.Collections.Generic;

namespace Truck.Model.Configuration
{
    public class CommonDataCompare : IComparer<CommonData>
    {
        public int Compare(CommonData x, CommonData y)
        {
            return string.Compare(y.CustomDeviceType.ToString(), x.CustomDeviceType.ToString(), StringComparison.Ordinal);
        }
    }
}
