/*
 * Thin helpers over native cursor calls: confining the cursor to a rectangle, reading its position
 * as a WPF Point, and sending a left click where the cursor currently is.
 */
using Lib.Native;
using System.Windows;

namespace Lib.Common
{
    public static class Win32Api
    {
        public static int ClipCursor(int x1, int y1, int x2, int y2)
        {
            var rect = new Lib.Native.Rect();

            // -1 stands for a screen edge: ClipCursor(-1, -1, -1, -1) clips to 0, 0,
            // VirtualScreenWidth, VirtualScreenHeight.
            if (x1 == -1)
                x1 = 0;
            if (y1 == -1)
                y1 = 0;

            if (x2 == -1)
                x2 = (int)SystemParameters.VirtualScreenWidth;
            if (y2 == -1)
                y2 = (int)SystemParameters.VirtualScreenHeight;

            rect.Left = x1;
            rect.Top = y1;
            rect.Right = x2;
            rect.Bottom = y2;

            return NativeMethodsWrapper.ClipCursor(ref rect);
        }


        public static Point Win32GetCursorPos()
        {
            var win32Point = new Win32Point();
            NativeMethodsWrapper.GetCursorPos(ref win32Point);
            return new Point(win32Point.X, win32Point.Y);
        }

        public static void MouseLeftDownAndUp()
        {
            var pt = Win32GetCursorPos();
            // A down event followed immediately by an up event produces one left click.
            NativeMethodsWrapper.mouse_event(NativeMethodsParameters.MOUSEEVENTF_LEFTDOWN, (int)pt.X, (int)pt.Y, 0, (System.IntPtr)0);
            NativeMethodsWrapper.mouse_event(NativeMethodsParameters.MOUSEEVENTF_LEFTUP, (int)pt.X, (int)pt.Y, 0, (System.IntPtr)0);
        }


    }
}
