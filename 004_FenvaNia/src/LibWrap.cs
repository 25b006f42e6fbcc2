/*
 * Holds the notification header struct and user32 signatures used by the file-dialog hook.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvaNia
{
    /// <summary>
    /// ファイルダイアログのフックで使うWin32 API
    /// </summary>
    public static class LibWrap
    {
        /// <summary>
        /// Sequential layout matches the native NMHDR; pointer-sized fields keep it right in 32-
        /// and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public UIntPtr idFrom;
            public uint code;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);

        /// <summary>
        /// This overload marshals lParam as a Unicode string pointer; the one above passes a
        /// number.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, string lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);
    }
}
