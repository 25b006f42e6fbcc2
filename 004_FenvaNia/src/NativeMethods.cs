/*
 * Declares P/Invoke signatures for two user32 window functions. SetWindowPos records the Win32
 * last error, so callers can read it with Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvaNia
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
