/*
 * Ends the process's WinINet browser session with one InternetSetOption call, so its session
 * cookies and cached logins are dropped; the result is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvaNia
{
    /// <summary>
    /// WinINetのプロキシ・セッション設定
    /// </summary>
    public static class BrowserProxySetting
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// ブラウザセッションを終了し、セッションクッキーと認証情報を破棄する
        /// </summary>
        public static void ClearSessionInfo()
        {
            // A null handle applies the option process-wide; this option takes no buffer, hence
            // zero pointer and length.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }
    }
}
