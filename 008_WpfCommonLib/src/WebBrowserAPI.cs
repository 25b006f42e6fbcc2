using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WpfCommonLib
{
    /// <summary>
    /// urlmon COM declarations used by the download callbacks, and the CBT hook structures used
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
        public enum CONST_VALUES : int
        {
            S_OK = 0,
            E_NOINTERFACE = unchecked((int)0x80004002),
        }

        public enum BINDSTATUS : uint
        {
            BINDSTATUS_FINDINGRESOURCE = 1,
            BINDSTATUS_CONNECTING = 2,
            BINDSTATUS_REDIRECTING = 3,
            BINDSTATUS_BEGINDOWNLOADDATA = 4,
            BINDSTATUS_DOWNLOADINGDATA = 5,
            BINDSTATUS_ENDDOWNLOADDATA = 6,
            BINDSTATUS_BEGINDOWNLOADCOMPONENTS = 7,
            BINDSTATUS_INSTALLINGCOMPONENTS = 8,
            BINDSTATUS_ENDDOWNLOADCOMPONENTS = 9,
            BINDSTATUS_USINGCACHEDCOPY = 10,
            BINDSTATUS_SENDINGREQUEST = 11,
            BINDSTATUS_CLASSIDAVAILABLE = 12,
            BINDSTATUS_MIMETYPEAVAILABLE = 13,
            BINDSTATUS_CACHEFILENAMEAVAILABLE = 14,
            BINDSTATUS_BEGINSYNCOPERATION = 15,
            BINDSTATUS_ENDSYNCOPERATION = 16,
            BINDSTATUS_BEGINUPLOADDATA = 17,
            BINDSTATUS_UPLOADINGDATA = 18,
            BINDSTATUS_ENDUPLOADDATA = 19,
            BINDSTATUS_PROTOCOLCLASSID = 20,
            BINDSTATUS_ENCODING = 21,
            BINDSTATUS_VERIFIEDMIMETYPEAVAILABLE = 22,
            BINDSTATUS_CLASSINSTALLLOCATION = 23,
            BINDSTATUS_DECODING = 24,
            BINDSTATUS_LOADINGMIMEHANDLER = 25,
            BINDSTATUS_CONTENTDISPOSITIONATTACH = 26,
            BINDSTATUS_FILTERREPORTMIMETYPE = 27,
            BINDSTATUS_CLSIDCANINSTANTIATE = 28,
            BINDSTATUS_IUNKNOWNAVAILABLE = 29,
            BINDSTATUS_DIRECTBIND = 30,
            BINDSTATUS_RAWMIMETYPE = 31,
            BINDSTATUS_PROXYDETECTING = 32,
            BINDSTATUS_ACCEPTRANGES = 33,
            BINDSTATUS_COOKIE_SENT = 34,
            BINDSTATUS_COMPACT_POLICY_RECEIVED = 35,
            BINDSTATUS_COOKIE_SUPPRESSED = 36,
            BINDSTATUS_COOKIE_STATE_UNKNOWN = 37,
            BINDSTATUS_COOKIE_STATE_ACCEPT = 38,
            BINDSTATUS_COOKIE_STATE_REJECT = 39,
            BINDSTATUS_COOKIE_STATE_PROMPT = 40,
            BINDSTATUS_COOKIE_STATE_LEASH = 41,
            BINDSTATUS_COOKIE_STATE_DOWNGRADE = 42,
            BINDSTATUS_POLICY_HREF = 43,
            BINDSTATUS_P3P_HEADER = 44,
            BINDSTATUS_SESSION_COOKIE_RECEIVED = 45,
            BINDSTATUS_PERSISTENT_COOKIE_RECEIVED = 46,
            BINDSTATUS_SESSION_COOKIES_ALLOWED = 47,
            BINDSTATUS_CACHECONTROL = 48,
            BINDSTATUS_CONTENTDISPOSITIONFILENAME = 49,
            BINDSTATUS_MIMETEXTPLAINMISMATCH = 50,
            BINDSTATUS_PUBLISHERAVAILABLE = 51,
            BINDSTATUS_DISPLAYNAMEAVAILABLE = 52,
            BINDSTATUS_SSLUX_NAVBLOCKED = 53,
            BINDSTATUS_SERVER_MIMETYPEAVAILABLE = 54,
            BINDSTATUS_SNIFFED_CLASSIDAVAILABLE = 55,
            BINDSTATUS_64BIT_PROGRESS = 56,
            // The SDK header names no such status; it takes the first value after urlmon's
            // reserved range (57-77), so it never matches a status urlmon reports.
            BINDSTATUS_ABORTING_DUE_TO_CONTENTLENGTH_LIMIT = 78,
            // Short name used by the download list for the state it sets itself.
            ENDDOWNLOADDATA = BINDSTATUS_ENDDOWNLOADDATA,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct BINDINFO
        {
            public uint cbSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szExtraInfo;
            public STGMEDIUM stgmedData;
            public uint grfBindInfoF;
            public uint dwBindVerb;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szCustomVerb;
            public uint cbstgmedData;
            public uint dwOptions;
            public uint dwOptionsFlags;
            public uint dwCodePage;
            public SECURITY_ATTRIBUTES securityAttributes;
            public Guid iid;
            public IntPtr pUnk;
            public uint dwReserved;
        }

        [ComImport, Guid("79EAC9C0-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IBinding
        {
            void Abort();
        }

        [ComImport, Guid("79EAC9C1-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IBindStatusCallback
        {
            [PreserveSig]
            int OnStartBinding(uint dwReserved, [MarshalAs(UnmanagedType.Interface)] IBinding pib);
            [PreserveSig]
            int GetPriority(out int pnPriority);
            [PreserveSig]
            int OnLowResource(uint reserved);
            [PreserveSig]
            int OnProgress(uint ulProgress, uint ulProgressMax, BINDSTATUS ulStatusCode, [MarshalAs(UnmanagedType.LPWStr)] string szStatusText);
            [PreserveSig]
            int OnStopBinding(uint hresult, [MarshalAs(UnmanagedType.LPWStr)] string szError);
            [PreserveSig]
            int GetBindInfo(ref uint grfBINDF, ref BINDINFO pbindinfo);
            [PreserveSig]
            int OnDataAvailable(uint grfBSCF, uint dwSize, ref FORMATETC pFormatetc, ref STGMEDIUM pStgmed);
            [PreserveSig]
            int OnObjectAvailable(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] object punk);
        }

        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IServiceProvider
        {
            [PreserveSig]
            int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
        }

        [ComImport, Guid("79EAC9D2-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IHttpNegotiate
        {
            [PreserveSig]
            int BeginningTransaction([MarshalAs(UnmanagedType.LPWStr)] string szURL, [MarshalAs(UnmanagedType.LPWStr)] string szHeaders, uint dwReserved, out IntPtr pszAdditionalHeaders);
            [PreserveSig]
            int OnResponse(uint dwResponseCode, [MarshalAs(UnmanagedType.LPWStr)] string szResponseHeaders, [MarshalAs(UnmanagedType.LPWStr)] string szRequestHeaders, out IntPtr pszAdditionalRequestHeaders);
        }

        [ComImport, Guid("79EAC9D0-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAuthenticate
        {
            [PreserveSig]
            int Authenticate(ref IntPtr phwnd, ref IntPtr pszUsername, ref IntPtr pszPassword);
        }

        /// <summary>
        /// IWinInetHttpInfo derives from IWinInetInfo, so QueryOption comes first in the vtable.
        /// </summary>
        [ComImport, Guid("79EAC9D8-BAFA-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IWinInetHttpInfo
        {
            [PreserveSig]
            int QueryOption(uint dwOption, IntPtr pBuffer, ref uint pcbBuf);
            [PreserveSig]
            int QueryInfo(uint dwOption, IntPtr pBuffer, ref uint pcbBuf, ref uint pdwFlags, ref uint pdwReserved);
        }
        #endregion
    }
}
