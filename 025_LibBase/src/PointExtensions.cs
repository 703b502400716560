using System.Windows;

namespace Lib.Base
{
    public static class PointExtensions
    {
        /// <summary>
        /// Straight-line distance between the two points.
        /// </summary>
        public static double DistanceFromPoint(this Point point, Point other)
        {
            return (point - other).Length;
        }
    }
}
