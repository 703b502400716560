using System;
using System.Runtime.InteropServices;

namespace Truck.Unity
{
    /// <summary>
    /// user32 calls of the main program.
    /// </summary>
    internal static class Win32Native
    {
        /// <summary>
        /// hWndInsertAfter takes the HWND_* values (-1 topmost, -2 not topmost), widened to a
        /// handle.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int uFlags)
        {
            return SetWindowPos(hWnd, new IntPtr(hWndInsertAfter), x, y, cx, cy, (uint)uFlags);
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
