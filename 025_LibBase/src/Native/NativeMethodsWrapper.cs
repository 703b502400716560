using System;
using System.Runtime.InteropServices;

namespace Lib.Native
{
    /// <summary>
    /// user32 calls for the cursor and mouse.
    /// </summary>
    public static class NativeMethodsWrapper
    {
        /// <summary>
        /// Confines the cursor to the rectangle; returns non-zero on success.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ClipCursor(ref Rect rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref Win32Point point);

        [DllImport("user32.dll")]
        public static extern void mouse_event(int flags, int dx, int dy, int data, IntPtr extraInfo);
    }
}
