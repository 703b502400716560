/*
 * Mutable holder of a top position, an index and a height, the same three layout values MoveItem
 * tracks, with no behaviour of its own.
 */
using System;
using System.Windows;

namespace Lib.Drag
{
    public class EmptyItem
    {
        private double _top;
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }

        private int _index;
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        private double _actualHeight;
        public double ActualHeight
        {
            get { return _actualHeight; }
            set { _actualHeight = value; }
        }
    }
}
