// ReSharper disable InconsistentNaming
using System.Runtime.InteropServices;

namespace WpfCommonLib
{
    /// <summary>
    /// Backed by uint to match the native unsigned flag values.
    /// </summary>
    public enum ADDURL_FLAG : uint
    {
        ADDURL_ADDTOHISTORYANDCACHE = 0,
        ADDURL_ADDTOCACHE = 1
    }

    public enum STATURLFLAGS : uint
    {
        STATURLFLAG_ISCACHED = 0x00000001,
        STATURLFLAG_ISTOPLEVEL = 0x00000002
    }

    public enum STATURL_QUERYFLAGS : uint
    {
        /// <summary>
        /// Query flags use bits 16 to 19, so they never overlap the STATURLFLAGS bits 0 and 1.
        /// </summary>
        STATURL_QUERYFLAG_ISCACHED = 0x00010000,
        STATURL_QUERYFLAG_NOURL = 0x00020000,
        STATURL_QUERYFLAG_NOTITLE = 0x00040000,
        STATURL_QUERYFLAG_TOPLEVEL = 0x00080000
    }

    /// <summary>
    /// One entry of the URL history (IUrlHistoryStg), as the native side lays it out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct STATURL
    {
        /// <summary>
        /// Byte size of the struct, which Marshal.SizeOf on this sequential layout reports.
        /// </summary>
        public uint cbSize;
        /// <summary>
        /// Marshalled as a pointer to a null-terminated UTF-16 string, not as an inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwcsUrl;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwcsTitle;
        /// <summary>
        /// Each FILETIME counts 100-nanosecond intervals, split into low and high 32-bit halves.
        /// </summary>
        public FILETIME ftLastVisited;
        public FILETIME ftLastUpdated;
        public FILETIME ftExpires;
        public STATURLFLAGS dwFlags;
    }

    /// <summary>
    /// Data4 is a managed array reference, not eight inline bytes.
    /// </summary>
    public struct UUID
    {
        public int Data1;
        public short Data2;
        public short Data3;
        public byte[] Data4;
    }
}
