/*
 * Mirrors the Win32 SHFILEINFO layout, keeping fields in declaration order with both strings as
 * inline fixed-size buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace SecureBrowserUserControl
{
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
