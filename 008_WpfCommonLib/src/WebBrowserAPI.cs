using System;
using System.Runtime.InteropServices;

namespace WpfCommonLib
{
    /// <summary>
    /// urlmon download states used by the download list, and the CBT hook structures used
    /// to watch dialog creation.
    /// </summary>
    public static class WebBrowserAPI
    {
        #region CBT hook
        public const int HCBT_CREATEWND = 3;

        [StructLayout(LayoutKind.Sequential)]
        public class CBT_CREATEWND
        {
            public IntPtr lpcs;
            public IntPtr hwndInsertAfter;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class CREATESTRUCT
        {
            public IntPtr lpCreateParams;
            public IntPtr hInstance;
            public IntPtr hMenu;
            public IntPtr hwndParent;
            public int cy;
            public int cx;
            public int y;
            public int x;
            public int style;
            public IntPtr lpszName;
            public IntPtr lpszClass;
            public int dwExStyle;
        }
        #endregion

        #region urlmon
        public enum BINDSTATUS : uint
        {
            BINDSTATUS_BEGINDOWNLOADDATA = 4,
            BINDSTATUS_ENDDOWNLOADDATA = 6,
            // Short name used by the download list for the state it sets itself.
            ENDDOWNLOADDATA = BINDSTATUS_ENDDOWNLOADDATA,
        }
        #endregion
    }
}
