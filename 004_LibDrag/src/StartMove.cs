/*
 * Decides when a mouse press has moved far enough to count as a drag. RefreshStartPoint records
 * the cursor position once, CanStartMove compares the current cursor with it against
 * StartDragDistance, and Clear resets the start point and both flags for the next press.
 */
using System;
using System.Windows;
using Lib.Base;
using Lib.Common;

namespace Lib.Drag
{
    public class StartMove
    {
        /// <summary>
        /// 开始拖动元素距离
        /// </summary>
        public const double StartDragDistance = 10;

        private bool _isInitMove;

        public bool IsInitMove
        {
            get { return _isInitMove; }
            set { _isInitMove = value; }
        }

        private bool _isMouseLeftButtonDown;

        public bool IsMouseLeftButtonDown
        {
            get { return _isMouseLeftButtonDown; }
            set { _isMouseLeftButtonDown = value; }
        }

        private Nullable<Point> _startPoint;

        public Nullable<Point> StartPoint
        {
            get { return _startPoint; }
            set { _startPoint = value; }
        }

        public void Clear()
        {
            IsInitMove = false;
            StartPoint = null;
            IsMouseLeftButtonDown = false;
        }

        public bool CanStartMove()
        {
            // Without a recorded start point no drag can begin, so RefreshStartPoint must run
            // first.
            if (StartPoint == null)
                return false;

            Point currPoint = Win32Api.Win32GetCursorPos();

            // From a start of (100, 100) to (106, 108) the distance is exactly 10, which meets the
            // limit and returns true.
            double distance = currPoint.DistanceFromPoint(StartPoint.Value);

            if (distance >= StartDragDistance)
                return true;

            return false;
        }

        public void RefreshStartPoint()
        {
            // The first recorded point is kept until Clear, so repeated calls during one press do
            // not move it.
            if (StartPoint != null)
                return;

            StartPoint = Win32Api.Win32GetCursorPos();
        }
    }
}
