/*
 * Subclasses a native window handle so that its window procedure can drop one registered message
 * before it is processed. The constructors register the WM_HTML_GETOBJECT message name to get its
 * numeric ID and attach to the given handle. WndProc then discards that message whenever the
 * global setting AllowHtmlGetObject is false and passes every other message on unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// IEのウィンドウメッセージを受信する為のクラス
    /// </summary>
    [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
    public class NativeWindowListener : NativeWindow {
        /// <summary>
        /// 受信対象のWindowメッセージID
        /// </summary>
        private uint msgGetObject;

        /// <summary>
        /// 受けとるWindowメッセージの名称
        /// </summary>
        private const string WM_HTML_GETOBJECT = "WM_HTML_GETOBJECT";

        /// <summary>
        /// RegisterWindowMessage returns the same ID for the same string to every caller in the
        /// session, so the ID must be looked up at run time rather than stored as a constant.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// WebBrowserExインスタンス
        /// </summary>
        WebBrowserEx m_Browser;

        #region Window Message定義
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_CHAR = 0x0102;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_SYSCHAR = 0x0106;

        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_RBUTTONDBLCLK = 0x0206;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MBUTTONUP = 0x0208;
        private const int WM_MBUTTONDBLCLK = 0x0209;
        private const int WM_MOUSEWHEEL = 0x020A;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="handle">フックするウィンドウのハンドル</param>
        /// <param name="br">WebBrowserExのインスタンス</param>
        public NativeWindowListener(IntPtr handle, WebBrowserEx br) {
            // The handle is attached last, so msgGetObject is already set before WndProc can
            // receive the first message.
            m_Browser = br;
            this.msgGetObject = RegisterWindowMessage(WM_HTML_GETOBJECT);
            this.AssignHandle(handle);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="handle">フックするウィンドウのハンドル</param>
        public NativeWindowListener(IntPtr handle)
        {
            // Same as the other constructor, but the browser reference stays unset.
            this.msgGetObject = RegisterWindowMessage(WM_HTML_GETOBJECT);
            this.AssignHandle(handle);
        }
        
        /// <summary>
        /// ウィンドウプロシージャをフックして、受信メッセージを取得する
        /// </summary>
        /// <param name="m">受信メッセージ情報</param>
        [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
        protected override void WndProc(ref Message m) {
            //メッセージによって後の処理を分岐
            // (今回の機能で受信するメッセージは WM_HTML_GETOBJECT)
            
            if (!WpfCommonLib.GrobalSettingInfo.GetInstance().AllowHtmlGetObject && m.Msg == msgGetObject)
            {
                // Returning without calling base.WndProc means the window never sees the request,
                // so no document object is handed out for it.
                return;
            }
            base.WndProc(ref m);
        }
    }
}
