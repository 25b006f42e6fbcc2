using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using SOComUtils;

namespace SOComUtils
{
    /// <summary>
    /// Imports that read strings from a native string module (a resource DLL such as
    /// SORscModule.dll). Only Windows has them; elsewhere the calls throw and the callers fail soft.
    /// </summary>
    internal static class NativeMethods
    {
        internal const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        internal static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);
    }
}

namespace SOControlUI
{
    /// <summary>
    /// Loads the localized strings (ids in ResourceStringIds) from the native string module. A
    /// module that cannot be loaded leaves every string empty instead of throwing, because static
    /// initialisers create this handle.
    /// </summary>
    public class ResourceHandle
    {
        private IntPtr _module = IntPtr.Zero;

        public ResourceHandle(string dll = "SORscModule.dll")
        {
            try
            {
                _module = NativeMethods.LoadLibraryEx(dll, IntPtr.Zero, NativeMethods.LOAD_LIBRARY_AS_DATAFILE);
            }
            catch (Exception)
            {
                _module = IntPtr.Zero;
            }
        }

        public string GetStringResource(uint id)
        {
            if (_module == IntPtr.Zero)
                return string.Empty;
            try
            {
                StringBuilder buffer = new StringBuilder(4096);
                int length = NativeMethods.LoadString(_module, id, buffer, buffer.Capacity);
                return length > 0 ? buffer.ToString(0, length) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills a C-style format string from the module ("Page %d of %d") with args in order:
        /// %d %i %u %x %X %s %S %c %f with flags, width and precision, and %% for a percent sign.
        /// A conversion with no argument left stays as written.
        /// </summary>
        public string sprintf(string format, params object[] args)
        {
            int next = 0;
            return Regex.Replace(format ?? string.Empty,
                @"%([-+ 0#]*)(\d*)(?:\.(\d+))?(?:hh|h|ll|l|I64|L)?([diuxXsScf%])", m =>
                {
                    char conv = m.Groups[4].Value[0];
                    if (conv == '%')
                        return "%";
                    if (args == null || next >= args.Length)
                        return m.Value;
                    object arg = args[next++];
                    string flags = m.Groups[1].Value;
                    string prec = m.Groups[3].Value;
                    CultureInfo inv = CultureInfo.InvariantCulture;
                    string text;
                    switch (conv)
                    {
                        case 'd': case 'i': case 'u':
                            text = Convert.ToInt64(arg, inv).ToString(inv);
                            if (flags.Contains("+") && !text.StartsWith("-"))
                                text = "+" + text;
                            break;
                        case 'x': case 'X':
                            text = Convert.ToInt64(arg, inv).ToString(conv.ToString(), inv);
                            break;
                        case 'f':
                            text = Convert.ToDouble(arg, inv).ToString("F" + (prec.Length > 0 ? prec : "6"), inv);
                            break;
                        default: // s S c
                            text = Convert.ToString(arg, inv) ?? string.Empty;
                            if (prec.Length > 0 && conv != 'c' && text.Length > int.Parse(prec))
                                text = text.Substring(0, int.Parse(prec));
                            break;
                    }
                    int width = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 0;
                    if (flags.Contains("-"))
                        return text.PadRight(width);
                    return text.PadLeft(width, flags.Contains("0") && "sSc".IndexOf(conv) < 0 ? '0' : ' ');
                });
        }
    }
}
