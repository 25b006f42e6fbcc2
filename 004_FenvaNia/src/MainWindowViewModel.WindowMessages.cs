/*
 * Routes Win32 messages, Windows hooks and a named-pipe channel into actions on this view model
 * and its window. WndProc handles custom window messages: the four data-update messages are
 * deferred through UpdateDataNotify, and the others write the merged policy as JSON, reload the
 * server host and policy, or start a delayed shutdown. In that shutdown a BackgroundWorker sleeps
 * and its completion handler calls OnRequestClose. The hook callbacks reset the idle counter
 * NoInputTime, block or close particular dialogs as they are created, and turn Alt+letter
 * keystrokes into menu commands. StartNpss serves one pipe connection at a time and reads one
 * Unicode message per connection; that message either starts the same shutdown sequence or opens a
 * URL in a new tab on the UI thread. The OnRequest* helpers raise the view model's events only
 * when a handler is attached.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using Dragablz;
using System.Diagnostics;
using System.Windows.Threading;
using FormsApp = System.Windows.Forms.Application;
using WpfApp = System.Windows.Application;
using System.Linq;
using FenvaNia.Properties;

using WpfCommonLib;
using SecureBrowserUserControl;
using Application = System.Windows.Application;
using Message = System.Windows.Forms.Message;
using System.Runtime.Serialization.Json;
using System.Text;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region メソッド

        /// <summary>
        /// タブタイトル設定
        /// </summary>
        /// <param name="tab">タブ</param>
        /// <param name="title">タイトル</param>
        private void SetTabTitle(DragTabHeaderedItemViewModel tab, string title)
        {
            // A null tab is ignored.
            if (tab != null)
            {
                tab.Header = title;
                // Only the selected tab's header feeds the window title, so a change to any other
                // tab raises no WindowTitle notification.
                if (tab.IsSelected)
                {
                    OnPropertyChanged("WindowTitle");
                }
            }
        }

        /// <summary>
        /// Viewモデルのタブ要求状態変更イベントを起動
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected void OnRequestTabStateChange(RequestTabStateChangeEventArgs e)
        {
            // The null check means raising with no subscriber does nothing instead of throwing
            // NullReferenceException; every other raiser here follows the same pattern.
            if (RequestTabStateChange != null)
                RequestTabStateChange(this, e);
        }

        /// <summary>
        /// Builds arguments from the state, activation flag and URL, then sets AppType on them
        /// before raising, so a handler can tell which kind of host the request is for.
        /// </summary>
        protected void OnRequestTabStateChange(RequestTabState st,bool isAct, string url, AppType app)
        {
            if (RequestTabStateChange != null)
            {
                RequestTabStateChangeEventArgs e = new RequestTabStateChangeEventArgs(st, isAct, url);
                e.AppType = app;
                RequestTabStateChange(this, e);
            }
        }

        /// <summary>
        /// Used for tab icon and title updates; IsIconChange is set after construction so the
        /// handler knows whether to replace the icon or only the title.
        /// </summary>
        protected void OnRequestTabStateChange(RequestTabState st, int no,ImageSource icon, string title, bool isIconChange)
        {
            if (RequestTabStateChange != null)
            {
                RequestTabStateChangeEventArgs e = new RequestTabStateChangeEventArgs(st, no,icon, title);
                e.IsIconChange = isIconChange;
                RequestTabStateChange(this, e);
            }
        }

        /// <summary>
        /// The shortest form, carrying only the state and a tab number.
        /// </summary>
        protected void OnRequestTabStateChange(RequestTabState st, int no)
        {
            if (RequestTabStateChange != null)
            {
                RequestTabStateChange(this, new RequestTabStateChangeEventArgs(st,no));
            }
        }

        /// <summary>
        /// Same as the two-argument form, but the flag is copied into IsActive.
        /// </summary>
        protected void OnRequestTabStateChange(RequestTabState st, int no,bool flag)
        {
            if (RequestTabStateChange != null)
            {
                RequestTabStateChangeEventArgs e = new RequestTabStateChangeEventArgs(st,no);
                e.IsActive = flag;
                RequestTabStateChange(this, e); 
            }
        }

        /// <summary>
        /// Viewモデルのフォーカス変更イベントを起動
        /// </summary>
        /// <param name="type">イベント引数</param>
        protected void OnRequestControlFocus(Type type)
        {
            // The argument is a Type, which lets the view decide which kind of control should take
            // focus.
            if (RequestControlFocus != null)
                RequestControlFocus(this, new RequestControlFocusEventArgs(type));
        }

        /// <summary>
        /// Viewモデルのロケーション変更イベントを起動
        /// </summary>
        /// <param name="url">イベント引数</param>
        protected void OnRequestLocationChanged(string url)
        {
            // The arguments are only built when someone is listening, which saves the encoding
            // lookup otherwise.
            if (RequestLocationChanged != null)
            {
                RequestLocationChangedEventArgs e = new RequestLocationChangedEventArgs(url);
                // The page encoding is attached only for AppType.Windows hosts, and the cast
                // relies on such hosts being BrowserControl instances.
                if(ActiveAppHost.AppTye == AppType.Windows)
                {
                    e.Encode = ((BrowserControl)ActiveAppHost).GetPageEncoding();
                }
                RequestLocationChanged(this, e);
            }
        }

        /// <summary>
        /// Viewモデルのステータステキスト変更イベントを起動
        /// </summary>
        /// <param name="text">イベント引数</param>
        protected void OnRequestStatusTextChanged(string text)
        {
            if (RequestStatusTextChanged != null)
                RequestStatusTextChanged(this, new RequestStatusTextChangedEventArgs(text));
        }

        /// <summary>
        /// Viewモデルのセキュリティ状態変更イベントを起動
        /// </summary>
        /// <param name="isSecure">イベント引数</param>
        protected void OnRequestSecurityStateChanged(bool isSecure, bool? isTrust)
        {
            // Both a subscriber and a BrowserControl as the active host are required; for any
            // other host type the security state change is dropped silently.
            if (RequestSecurityStateChanged != null)
            {
                var app = ActiveAppHost as BrowserControl;
                if (app != null)
                {
                    RequestSecurityStateChanged(this, new RequestSecurityStateChangedEventArgs(isSecure, isTrust));
                }
            }
        }

        /// <summary>
        /// Viewモデルの存在確認タイマ起動要求イベントを起動
        /// </summary>
        protected void OnBackGroundTimerStart(bool isStop)
        {
            // isStop is passed through unchanged in BackgroudLogoutTimerEventArgs.
            if (BackGroundTimerStart != null)
                BackGroundTimerStart(this, new BackgroudLogoutTimerEventArgs(isStop));
        }

        /// <summary>
        /// A zero GetMsgHookID means no hook is installed, so repeated calls install the
        /// WH_GETMESSAGE hook only once.
        /// </summary>
        public void CreateHook()
        {
            if (GetMsgHookID == System.IntPtr.Zero)
            {
                // The hook is scoped to the current thread's id, so it sees only messages
                // retrieved by this thread; CreateHook must therefore run on the thread whose
                // messages are to be watched.
                uint id = GetCurrentThreadId();
                GetMsgHookID = SetWindowsHookEx((int)HookProcType.WH_GETMESSAGE, HookGetMessageProc, System.IntPtr.Zero, id);
            }
        }

        /// <summary>
        /// Unhooks and resets the handle to zero, which allows a later CreateHook call to install
        /// the hook again.
        /// </summary>
        public void RemoveHook()
        {
            if (GetMsgHookID != System.IntPtr.Zero)
            {
                UnhookWindowsHookEx(GetMsgHookID);
                GetMsgHookID = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// CBT hook callback that runs before windows are created. With HCBT_CREATEWND, wParam is
        /// the new window's handle, and lParam points to CBT_CREATEWND, whose lpcs points to
        /// CREATESTRUCT. Returning a nonzero value here prevents the window from being created, and
        /// any other path passes the call on to the next hook. The check only runs while the main
        /// view is visible.
        /// </summary>
        private IntPtr HookDlgCallback(int nCode, System.IntPtr wParam, System.IntPtr lParam)
        {
            //ダイアログ表示前イベント
            if (nCode >= 0 && (Visibility)View.Visibility == Visibility.Visible)
            {
                try
                {
                    if (nCode == WebBrowserAPI.HCBT_CREATEWND)
                    {
                        // A zero window handle means there is no window to inspect or close.
                        if (wParam != System.IntPtr.Zero)
                        {
                            WebBrowserAPI.CBT_CREATEWND cbtw = new WebBrowserAPI.CBT_CREATEWND();
                            Marshal.PtrToStructure(lParam, cbtw);
                            if (cbtw != null && cbtw.lpcs != System.IntPtr.Zero)
                            {
                                WebBrowserAPI.CREATESTRUCT cst = new WebBrowserAPI.CREATESTRUCT();
                                Marshal.PtrToStructure(cbtw.lpcs, cst);
                                if (cst != null && cst.lpszName != System.IntPtr.Zero)
                                {
                                    // lpszName is read as a zero-terminated byte string. For
                                    // example, the bytes 'O','p','e','n',0 stop with cnt at 4 and
                                    // give a 4-byte array.
                                    using (MemoryStream mem = new MemoryStream())
                                    {
                                        int cnt = 0;
                                        try
                                        {
                                            while (true)
                                            {
                                                byte b = Marshal.ReadByte(cst.lpszName, cnt);
                                                if (b == 0) { break; }
                                                mem.WriteByte(b);
                                                cnt++;
                                            }
                                            // The bytes are decoded as Shift_JIS. ASCII bytes
                                            // decode unchanged in it, so the English titles
                                            // compare correctly after ToLower.
                                            string windowTitle = Encoding.GetEncoding("Shift_JIS").GetString(mem.ToArray(), 0, (int)mem.Length);
                                            if (!String.IsNullOrEmpty(windowTitle))
                                            {
                                                // The Japanese title or "open" (in any case) marks
                                                // the file-open dialog.
                                                if (windowTitle == "ファイルを開く" || windowTitle.ToLower() == "open")
                                                {
                                                    // Creation is blocked only when isPressCtrl is set,
                                                    // and the flag is cleared so it affects just one
                                                    // dialog.
                                                    if (isPressCtrl)
                                                    {
                                                        isPressCtrl = false;
                                                        //select.exe/open.exe起動抑止(Ctrl+Oショートカットキー以外の場合）
                                                        return new System.IntPtr(1);
                                                    }
                                                }
                                                // Any of the three home-page dialog titles triggers
                                                // this.
                                                if (windowTitle == "ホーム ページを追加および変更します" || windowTitle == "ホーム ページの追加と変更" || windowTitle.ToLower() == "add or change home page")
                                                {
                                                    // SC_CLOSE is sent to the window being created, and
                                                    // returning 1 also cancels its creation, so the
                                                    // dialog never appears.
                                                    SendMessage(wParam, WM_SYSCOMMAND, SC_CLOSE, 0);
                                                    return new System.IntPtr(1);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Read or decode errors are logged and the hook
                                            // carries on; the outer catch does the same for
                                            // marshaling errors.
                                            logger.WriteErrorLog("HookDlgCallback:{0}", ex.Message);
                                        }
                                        finally
                                        {
                                            mem.Close();
                                        }
                                    }

                                    Marshal.DestroyStructure(cbtw.lpcs, typeof(WebBrowserAPI.CREATESTRUCT));
                                }
                                Marshal.DestroyStructure(lParam, typeof(WebBrowserAPI.CBT_CREATEWND));
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    logger.WriteErrorLog("HookDlgCallback:{0}", e.Message);
                }
            }

            // Every path that doesn't return early, including when the view is hidden or nCode is
            // negative, hands the call to the next hook.
            return CallNextHookEx(DlgHookID, nCode, wParam, lParam);
        }
        /// <summary>
        /// WH_GETMESSAGE callback. It can rewrite the message in place because lParam is passed by
        /// ref.
        /// </summary>
        private IntPtr HookGetMessageCallback(int nCode, System.IntPtr wParam, ref System.Windows.Forms.Message lParam)
        {
            if (nCode >= 0)
            {
                try
                {
                    // Any key-up ends the "consumed" state, so the next Alt+letter press is acted
                    // on again.
                    if (lParam.Msg == WM_KEYUP || lParam.Msg == WM_SYSKEYUP)
                    {
                        _shortcutConsumedUntilKeyUp = false;
                    }
                    // Alt+キー：メニュー・ボタン・ダウンロード通知の操作（キーを離すまで1回だけ）
                    else if (lParam.Msg == WM_SYSKEYDOWN && View.IsActive && "BMDFHSOAU".IndexOf((char)lParam.WParam.ToInt32()) >= 0)
                    {
                        // Auto-repeat sends more key-downs while the key is held; the flag lets
                        // only the first one open the menu until the key-up clears it.
                        if (!_shortcutConsumedUntilKeyUp)
                        {
                            _shortcutConsumedUntilKeyUp = true;
                            ((SSBProMainWindow)View).OpenMenuFromKey((System.Windows.Forms.Keys)lParam.WParam.ToInt32());
                        }
                        // Every matching key-down, repeats included, is turned into WM_NULL, so
                        // the window never processes the Alt+letter itself.
                        lParam.Msg = 0; // WM_NULL：ウィンドウには渡さない
                    }
                }
                catch (Exception )
                {
                    // On an exception the call returns 1 without calling the next hook.
                    return new System.IntPtr(1);
                }
            }

            // Passes the possibly rewritten message on to the next hook.
            return CallNextHookEx(GetMsgHookID, nCode, wParam, ref lParam);
        }

        /// <summary>
        /// Any mouse hook call resets the idle counter, whatever nCode is, before being passed on.
        /// </summary>
        private IntPtr HookMouseCallback(int nCode, System.IntPtr wParam, System.IntPtr lParam)
        {
            //マウス操作があったので無操作タイマカウントを抑止
            NoInputTime = 0;
            return CallNextHookEx(MouseHookID, nCode, wParam, lParam);
        }

        /// <summary>
        /// Works like the mouse hook: any keyboard event resets NoInputTime.
        /// </summary>
        private IntPtr HookKeyboardCallback(int nCode, System.IntPtr wParam, System.IntPtr lParam)
        {
            //キーボード操作があったので無操作タイマカウントを抑止
            NoInputTime = 0;
            return CallNextHookEx(KeyboardHookID, nCode, wParam, lParam);
        }

        private void FileOpenDlgProc()
        {
        }

        /// <summary>
        /// This is async void, so WndProc returns at once. After a 500 ms delay, the work runs on
        /// the application dispatcher's UI thread. Each message gets its own delayed update, so two
        /// notifications in quick succession refresh twice.
        /// </summary>
        private async void UpdateDataNotify(int msg)
        {
            await Task.Delay(500);//500ms後に更新を行う
            await WpfApp.Current.Dispatcher.InvokeAsync(() =>
            {
                if (msg == (int)SSBProUserDataMsgs.WM_APP_SHARED_CHANGED) //CommonNodeUpdateNotification
                {
                    logger.WriteInfoLog("recieve WM_APP_SHARED_CHANGED");
                    // Shared data changes only refresh the form authentication state, passing
                    // false.
                    RefreshFormAuthState(false);                    
                }
                else if (msg == (int)SSBProUserDataMsgs.WM_APP_LOCAL_BM_UPDATE) //BookmarkFileUpdateNotification
                {
                    logger.WriteInfoLog("recieve WM_APP_LOCAL_BM_UPDATE");
                    // Rebuilds the personal bookmark collection so it holds exactly one root node.
                    // That makes index 0 on the next line valid.
                    var node = CreateLoalBookmarkData();
                    PersonalBookmarkData.Clear();
                    PersonalBookmarkData.Add(node);
                    // ql is null when the root has no node with the quick access bar uid; it is
                    // passed to ResetBookmarkBarItem as it is.
                    var ql = PersonalBookmarkData[0].Nodes.FirstOrDefault(p => p.ItemUid == GrobalInfo.QaBarGUID);
                    ((SSBProMainWindow)View).ResetBookmarkBarItem(ql);
                }
                else if (msg == (int)SSBProUserDataMsgs.WM_APP_USERDATA_UPDATE) //GetUserData
                {
                    logger.WriteInfoLog("recieve WM_APP_USERDATA_UPDATE");
                    // Skipped entirely when the user service is disabled. When GetUserData returns
                    // true, the data it fetched into m_UserDataTemp becomes current, then the
                    // service data and the authentication state are refreshed.
                    if (GrobalInfo.UserInfoServiceEnabled)
                    {
                        //ユーザサービスが有効な時、ユーザサービス情報を更新する。
                        //ユーザ情報を取得できた時又は、未取得時/ユーザ情報に変更があったとき
                        if(GetUserData())
                        {
                            m_UserData = m_UserDataTemp;
                            SetLatestUserServiceData();
                            RefreshFormAuthState(true);
                        }
                    }                 
                }
                else if (msg == (int)SSBProUserDataMsgs.WM_APP_LOCAL_QA_UPDATE) //QuickAccessFileUpdateNotification
                {
                    logger.WriteInfoLog("recieve WM_APP_LOCAL_QA_UPDATE");
                    // The quick access file is read before any tab is refreshed, so reloaded pages
                    // see the new content.
                    ReadQuickAccessFile();

                    //QAリダイレクトページが開いていたら強制更新する
                    foreach (DragTabHeaderedItemViewModel tab in this.Items)
                    {
                        // Only AppType.Windows hosts are checked; the cast to BrowserControl
                        // relies on those hosts being browsers.
                        var control = tab.Content as AppContainerBase;
                        if (control != null && control.AppTye == AppType.Windows)
                        {
                            var bs = control as BrowserControl;
                            // A tab is refreshed when its local path contains the quick access
                            // directory path, so pages that aren't redirect pages there are left
                            // alone.
                            if(bs.InnerBrowser.Source != null && !string.IsNullOrEmpty(bs.InnerBrowser.Source.LocalPath) && bs.InnerBrowser.Source.LocalPath.Contains(GrobalInfo.QuickAccessDirPath))
                            {
                                control.GoRefresh();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Window procedure hook. Setting handled to true stops WPF from passing the message on,
        /// and the result is always zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)SSBProUserDataMsgs.WM_APP_SHARED_CHANGED)
            {
                // The four user-data notifications are all deferred through UpdateDataNotify and
                // marked handled.
                UpdateDataNotify(msg);
                handled = true;
            }
            else if (msg == (int)SSBProUserDataMsgs.WM_APP_LOCAL_BM_UPDATE)
            {
                UpdateDataNotify(msg);
                handled = true;
            }
            else if (msg == (int)SSBProUserDataMsgs.WM_APP_LOCAL_QA_UPDATE)
            {
                UpdateDataNotify(msg);
                handled = true;
            }
            else if (msg == (int)SSBProUserDataMsgs.WM_APP_USERDATA_UPDATE)
            {
                UpdateDataNotify(msg);
                handled = true;
            }
            //ブラウザ側への通知
            else if (msg == (int)SSBAdminMsg.WM_APP_BKREFRESH)
            {
                //共有プロファイルの更新通知
                //共通ブックマークの更新通知
                //共通ブックマークExの更新通知
                //EUC_Transの更新通知
                CommonBkRefresh(false);
                // After the common bookmark refresh, the message is marked handled.
                handled = true;
            }
            else if (msg == (int)BrowserUIMsg.WM_SOCKET_CONNECTED)
            {
                // The socket notice is only written to the console and is not marked handled.
                System.Console.WriteLine("Browser socket accepted.");
            }
            else if (msg == (int)WM_USER_PARAM_OUTPUT && msg > 0)
            {
                logger.WriteInfoLog("WM_USER_PARAM_OUTPUT");
                // Without an output path, nothing is written and an error is logged.
                string path = TrayPluginWrapper.GetSSBPParamOutputPath();
                if (!String.IsNullOrEmpty(path))
                {
                    logger.WriteInfoLog("output path:{0}",path);
                    // Builds the policy to export. general and apiinfo always come from the
                    // default policy. Each other section comes from the private policy when it is
                    // non-null, and otherwise from the default.
                    var pol = new SSGPolicy();
                    if(m_PrivatePolicy != null)
                    {
                        pol.general = m_DefaultPolicy.general;
                        pol.apiinfo = m_DefaultPolicy.apiinfo;

                        if(m_PrivatePolicy.application != null)
                        {
                            pol.application = m_PrivatePolicy.application;
                        }
                        else
                        {
                            pol.application = m_DefaultPolicy.application;
                        }

                        if (m_PrivatePolicy.commonbookmark != null)
                        {
                            pol.commonbookmark = m_PrivatePolicy.commonbookmark;
                        }
                        else
                        {
                            pol.commonbookmark = m_DefaultPolicy.commonbookmark;
                        }

                        // commonpolicy comes from the private policy, but its four ssg entries are
                        // then taken from the default policy.
                        if (m_PrivatePolicy.commonpolicy != null)
                        {
                            pol.commonpolicy = m_PrivatePolicy.commonpolicy;
                            pol.commonpolicy.ssg.ssg1 = m_DefaultPolicy.commonpolicy.ssg.ssg1;
                            pol.commonpolicy.ssg.ssg2 = m_DefaultPolicy.commonpolicy.ssg.ssg2;
                            pol.commonpolicy.ssg.ssg3 = m_DefaultPolicy.commonpolicy.ssg.ssg3;
                            pol.commonpolicy.ssg.ssg4 = m_DefaultPolicy.commonpolicy.ssg.ssg4;
                        }
                        else
                        {
                            pol.commonpolicy = m_DefaultPolicy.commonpolicy;
                        }

                        if (m_PrivatePolicy.portalsite != null)
                        {
                            pol.portalsite = m_PrivatePolicy.portalsite;
                        }
                        else
                        {
                            pol.portalsite = m_DefaultPolicy.portalsite;
                        }

                        if (m_PrivatePolicy.quickaccess != null)
                        {
                            pol.quickaccess = m_PrivatePolicy.quickaccess;
                        }
                        else
                        {
                            pol.quickaccess = m_DefaultPolicy.quickaccess;
                        }
                    }
                    else
                    {
                        // With no private policy, the default policy object is exported as it is.
                        pol = m_DefaultPolicy;
                    }
                    try
                    {
                        //SSGClientのポリシーはUTF-8エンコード必須。
                        using (var ms = new MemoryStream())
                        {
                            // The JSON is serialized to memory first, then written with
                            // UTF8Encoding(false), which omits the byte order mark. The file is
                            // overwritten because append is false.
                            var serializer = new DataContractJsonSerializer(typeof(SSGPolicy));
                            serializer.WriteObject(ms, pol);
                            string json = Encoding.UTF8.GetString(ms.ToArray());
                            var utf8nobom = new UTF8Encoding(false);
                            using (StreamWriter sw = new StreamWriter(path, false, utf8nobom))
                            {
                                sw.Write(json);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Serialization or write errors are logged along with the stack trace and
                        // are not rethrown.
                        logger.WriteErrorLog(e.Message);
                        logger.WriteErrorLog(e.StackTrace);
                    }
                }
                else
                {
                    logger.WriteErrorLog("output path is empty.");
                }
                logger.FlushLog();
            }
            else if (msg == (int)WM_USER_EXIT && msg > 0)
            {
                logger.WriteInfoLog("WM_USER_EXIT");
                // IsFinal marks a shutdown already in progress, so a second exit message only logs
                // and doesn't start another close.
                if(((SSBProMainWindow)View).IsFinal)
                {
                    logger.WriteInfoLog("now closing.");
                }
                else
                {
                    //モーダルダイアログを操作不可にして閉じる
                    CloseModalWindows();
                    ((SSBProMainWindow)View).IsFinal = true;
                    // The worker sleeps 500 ms on a pool thread. Its completion handler,
                    // Bg_RunWorkerCompleted, then calls OnRequestClose(true), after the modal
                    // windows have been closed.
                    var bg = new BackgroundWorker();
                    bg.DoWork += new DoWorkEventHandler(Bg_DoWork);
                    bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bg_RunWorkerCompleted);
                    bg.RunWorkerAsync();
                }
                logger.FlushLog();
            }
            else if (msg == (int)WM_SSG_CHANGED && msg > 0)
            {
                logger.WriteInfoLog("WM_SSG_CHANGED");
                string host = "";
                ushort port = 0;
                // A result above zero counts as failure. Zero or less is taken as success, and
                // host and port are then stored.
                int ret = TrayPluginWrapper.LoadTunneledSSG(out host, out port);
                if (ret > 0)
                {
                    logger.WriteErrorLog("LoadTunneledSSG failed.[{0}]",ret.ToString());
                }
                else
                {
                    ServerAddress = host;
                    ServerPort = port.ToString();

                    // The policy buffer starts at 1 MiB, which is 1,048,576 bytes.
                    uint init_sz = 1024 * 1024;
                    
                    byte[] buffer = new byte[init_sz];
                    int rt = 0;
                    uint pc = 0;
                    // The loop retries only on BUFFER_SHORT, each time resizing to needSize + 1.
                    // rt counts the resizes, and the loop stops at the top once rt exceeds 1. So
                    // there are at most two calls: if both report short, pc stays BUFFER_SHORT and
                    // the failure branch logs it.
                    while (true)
                    {
                        uint needSize = 0;
                        if (rt > 1)
                        {
                            break;
                        }

                        logger.WriteInfoLog("Get SSG Policy.{0}:{1}:{2}:{3}", ServerAddress, ServerPort, ClientCertName, SerialNo);
                        // The port stored as a string is parsed back to uint, and the serial
                        // number is sent in lower case.
                        pc = ssbauth_getpolicyinfoonly(ServerAddress, uint.Parse(ServerPort), 0
                            , ClientCertName, buffer, init_sz, ref needSize, TlsVerson, SerialNo.ToLower());
                        if (pc == (uint)TrayPluginWrapper.SSBERR.SSBAUTH_ERR_BUFFER_SHORT)
                        {
                            logger.WriteWarnLog("INFO buffer is short.[{0}][{1}]", init_sz.ToString(), needSize.ToString());
                            init_sz = needSize + 1;
                            buffer = new byte[init_sz];
                            rt = rt + 1;
                        }
                        else
                        {
                            break;
                        }
                    } 
                    // An untrusted root server result is treated as success, so the returned
                    // policy is still used.
                    if (pc == (uint)TrayPluginWrapper.SSBERR.SSBAUTH_ERR_UNTRUSTED_ROOT_SRV)
                    {
                        //set default trusted ssg.
                        logger.WriteInfoLog("Result SSBAUTH_UNTRUSTED_ROOT_SRV");
                        pc = (uint)TrayPluginWrapper.SSBERR.ERROR_SUCCESS;
                    }
                    if (pc != (uint)TrayPluginWrapper.SSBERR.ERROR_SUCCESS)
                    {
                        logger.WriteErrorLog("Default policy get failed.[{0}]", pc.ToString("X"));
                    }
                    else
                    {
                        //policyが取得できた場合
                        //ホスト名をハッシュから文字列へ変更
                        if (buffer != null && buffer[0] != 0x0)
                        {
                            string policy = DecodeUTF8(buffer);
                            if (!String.IsNullOrEmpty(policy))
                            {
                                // Anything after the last closing brace is cut off. For example,
                                // "{\"a\":1}xx" has its last '}' at index 6, so Substring(0, 7)
                                // keeps "{\"a\":1}".
                                if (!policy.EndsWith("}"))
                                {
                                    policy = policy.Substring(0, policy.LastIndexOf("}") + 1);
                                }
                                var serializer = new DataContractJsonSerializer(typeof(SSGPolicy));
                                using (MemoryStream msD = new MemoryStream(Encoding.UTF8.GetBytes(policy)))
                                {
                                    var pobj = (SSGPolicy)serializer.ReadObject(msD);

                                    if (pobj != null && pobj.general != null)
                                    {
                                        // Only general.hostname is taken from the policy; it goes
                                        // into GrobalInfo.HostName when general is present.
                                        GrobalInfo.HostName = pobj.general.hostname;
                                        logger.WriteInfoLog("Set host name.[{0}]", GrobalInfo.HostName);
                                    }
                                }
                            }
                        }
                    }
                }
                logger.FlushLog();
            }
            else if (msg == (int)SSBMsgs.WM_CLOSE && msg > 0)
            {
                // While IsViewerErrorNotify is set, WM_CLOSE is swallowed. A 100 ms worker then
                // clears the flag, so only close requests within that window are ignored;
                // otherwise the close goes through.
                if (IsViewerErrorNotify)
                {
                    handled = true;
                    var bg = new BackgroundWorker();
                    bg.DoWork += new DoWorkEventHandler(Wk_DoWork);
                    bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Wk_RunWorkerCompleted);
                    bg.RunWorkerAsync();
                }
                logger.WriteInfoLog("WM_CLOSE");
            }
            // Every branch returns zero; only handled tells WPF whether the message was consumed.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Asks whether to cancel the restore. It returns false when the user answers Yes and true
        /// for No, so true means go ahead with the restore.
        /// </summary>
        private bool BeforeRestoreFromMinimized()
        {
            MessageBoxResult result2 = MessageBox.Show(View, "Cancel Restore ?", Resources.dlgComTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return (result2 == MessageBoxResult.Yes) ? false : true;
        }

        private void Wk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the 100 ms wait and re-enables normal WM_CLOSE handling.
            IsViewerErrorNotify = false;
        }

        private void Wk_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);
        }

        private void Bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This runs after Bg_DoWork's 500 ms sleep and starts the actual close; the exit
            // message and the pipe expiry path both use it.
            OnRequestClose(true);
        }

        private void Bg_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(500);
        }

        /// <summary>
        /// The URL arrives in UserState. It is written to the log only in trace mode, and is
        /// ignored when the address bar is read-only.
        /// </summary>
        private void m_CheckLaunchUrlWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            string url = e.UserState.ToString();
            if (!String.IsNullOrEmpty(url))
            {
                if (GrobalInfo.IsTraceMode)
                {
                    logger.WriteInfoLog("Custom Uri Scheme Recieved.[{0}]", url);
                }
                else
                {
                    logger.WriteInfoLog("Custom Uri Scheme Recieved.");
                }
                if (!GrobalInfo.IsReadonlyAddress)
                {
                    // When the view is visible, the window is activated and the URL opens in a new
                    // tab. Otherwise it is stored in GrobalInfo.LaunchUrl, to be used later.
                    if (View != null && (Visibility)View.Visibility == Visibility.Visible)
                    {
                        WpfCommonLib.SysUtil.ActiveWindow(View.WindowHandle);
                        var item = CreateTabWindow(AppType.Windows, url, true, true, null);
                        ((SSBProMainWindow)View).ResizeTabWidth();
                        ((AppContainerBase)item.Content).NavigateUrl(url);
                    }
                    else
                    {
                        GrobalInfo.LaunchUrl = url;
                    }
                }
                else
                {
                    logger.WriteInfoLog("Custom Uri Scheme ignore because Addressbar is readonly.");
                }
            }
        }

        /// <summary>
        /// Disconnects only a connected pipe, always disposes it, then sets the field to null.
        /// StartNpss logs a NullReferenceException on that field as the pipe having been disposed,
        /// and stops.
        /// </summary>
        public void StopNpss()
        {
            if (m_Npss != null)
            {
                if (m_Npss.IsConnected)
                {
                    m_Npss.Disconnect();
                }
                m_Npss.Dispose();
                m_Npss = null;
                logger.WriteInfoLog("namedpipe stop");
            }
        }

        /// <summary>
        /// Pipe server loop. The pipe name adds the current process id, so each process listens on
        /// its own pipe, and maxNumberOfServerInstances of 1 allows one client at a time. A new
        /// server stream is created for each connection.
        /// </summary>
        private void StartNpss()
        {
            logger.WriteInfoLog("namedpipe start");
            string pipename = string.Format("{0}-{1}", "SSB2Pipe-3D9943B9-9D93-4F26-BBF3-B5E6176E9410", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            while (true)
            {
                m_Npss = new NamedPipeServerStream(pipename, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    // The wait on AsyncWaitHandle blocks the calling thread until a client
                    // connects or the wait is cut short.
                    var ar = m_Npss.BeginWaitForConnection((_) => { }, null);
                    var res = ar.AsyncWaitHandle.WaitOne();
                    m_Npss.EndWaitForConnection(ar);
                }
                catch (System.IO.IOException ex)
                {
                    // IOException, ObjectDisposedException, AbandonedMutexException and
                    // NullReferenceException all end the loop for good, so no further connections
                    // are accepted.
                    logger.WriteErrorLog("namedpipe ended waiting connection: connection closed: " + ex.Message);
                    break;
                }
                catch (ObjectDisposedException ex)
                {
                    logger.WriteErrorLog("namedpipe ended waiting connection: pipe closed: " + ex.Message);
                    break;
                }
                catch (System.Threading.AbandonedMutexException ex)
                {
                    logger.WriteErrorLog("namedpipe ended waiting connection: pipe breaked: " + ex.Message);
                    break;
                }
                catch (NullReferenceException)
                {
                    logger.WriteErrorLog("namedpipe ended waiting connection: pipe disposed");
                    break;
                }
                catch (System.InvalidOperationException ex)
                {
                    //これを握り潰さないと、ユーザプロファイル取得ダイアログ表示中に「ブラウザを閉じる」を押しても、セッションが失効しない。
                    logger.WriteErrorLog("_ServerStream ended waiting connection: invalid: " + ex.Message);
                    // InvalidOperationException doesn't stop the loop; it goes round again with a
                    // fresh pipe.
                    continue;
                }

                // If no client is connected after the wait, the stream is disposed and the loop
                // waits again.
                if (!m_Npss.IsConnected)
                {
                    logger.WriteErrorLog("namedpipe client not connected");
                    m_Npss.Dispose();
                }
                else
                {
                    try
                    {
                        // Reads until Read returns 0 or the client disconnects. So each connection
                        // carries one message, which ends when the client closes its end.
                        // Encoding.Unicode (UTF-16LE) matches the encoding
                        // SendMessageToSandboxMain writes with.
                        StringBuilder strbuilder = new StringBuilder(1024);
                        string msg = "";

                        logger.WriteInfoLog("namedpipe client connected");
                        using (var streamReader = new StreamReader(m_Npss, Encoding.Unicode))
                        {
                            while (m_Npss.IsConnected)
                            {
                                char[] readBuff = new char[1024];
                                int readSize = streamReader.Read(readBuff, 0, readBuff.Length);
                                if (readSize == 0)
                                {
                                    //終端に達した場合はループを抜ける
                                    break;
                                }
                                // new string takes all 1024 chars of the buffer, so the substring
                                // keeps only the readSize chars actually read. For example, a
                                // 10-char read keeps 10 of the 1024.
                                string strValue = new string(readBuff);
                                strValue = strValue.Substring(0, readSize);
                                strbuilder.Append(strValue);
                            }
                            msg = strbuilder.ToString();
                        }

                        if (!String.IsNullOrEmpty(msg))
                        {
                            // && binds tighter than ||. So EXPIRED or FORCEEXPIRED trigger logout
                            // only when InstallMode isn't 1, while RESTARTED always does. All
                            // comparisons ignore case.
                            if ((String.Compare(msg, SSB2_EXPIRED, true) == 0 || String.Compare(msg, SSB2_FORCEEXPIRED, true) == 0) && GrobalInfo.InstallMode != 1 || String.Compare(msg, SSB2_RESTARTED, true) == 0)
                            {
                                //無操作ログアウト　無操作時間ログアウト
                                string message = "";
                                // For FORCEEXPIRED the message stays empty, and no message box is
                                // shown for it below.
                                if (String.Compare(msg, SSB2_EXPIRED, true) == 0)
                                {
                                    logger.WriteInfoLog("Expired Recieved.");
                                    message = Resources.msgLogout2;
                                }
                                else if(String.Compare(msg, SSB2_RESTARTED, true) == 0)
                                {
                                    logger.WriteInfoLog("ServiceRestarted Recieved.");
                                    message = Resources.msgLogout5;
                                }
                                // If a shutdown is already under way, this notification only
                                // writes a log entry.
                                if (((SSBProMainWindow)View).IsFinal)
                                {
                                    logger.WriteInfoLog("now closing.");
                                }
                                else
                                {
                                    ((DispatcherObject)View).Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if (String.Compare(msg, SSB2_FORCEEXPIRED, true) != 0)
                                        {
                                            //サービス強制停止時の通知抑止
                                            MessageBox.Show(View, message, Resources.dlgComTitle,
                                                MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                        //モーダルダイアログを操作不可にして閉じる
                                        CloseModalWindows();
                                        ((SSBProMainWindow)View).IsFinal = true;
                                        var bg = new BackgroundWorker();
                                        bg.DoWork += new DoWorkEventHandler(Bg_DoWork);
                                        bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bg_RunWorkerCompleted);
                                        bg.RunWorkerAsync();
                                    }));
                                }
                                // The log is flushed whether or not a shutdown was posted.
                                logger.FlushLog();
                            }
                            else
                            {
                                // Any other text is treated as a URL, but it is logged only in
                                // trace mode.
                                if (GrobalInfo.IsTraceMode)
                                {
                                    logger.WriteInfoLog("Custom Uri Scheme Recieved.[{0}]", msg);
                                }
                                else
                                {
                                    logger.WriteInfoLog("Custom Uri Scheme Recieved.");
                                }
                                // Visibility is read through a synchronous Dispatcher.Invoke
                                // because View belongs to the UI thread. When the view isn't
                                // visible, the URL is dropped; unlike the ProgressChanged path, it
                                // isn't stored in LaunchUrl.
                                if (View != null && ((DispatcherObject)View).Dispatcher.Invoke(() => (Visibility)View.Visibility) == Visibility.Visible)
                                {
                                    ((DispatcherObject)View).Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        WpfCommonLib.SysUtil.ActiveWindow(View.WindowHandle);
                                        if (msg.StartsWith("ssg+") || msg.StartsWith("http://") || msg.StartsWith("https://"))
                                        {
                                            //開いているWebブラウザがReadonlyかチェックする
                                            //Readonlyならば処理しない
                                            //ssg+を除く。
                                            if (msg.StartsWith("ssg+"))
                                            {
                                                msg = msg.Substring(4);
                                            }
                                            if (!GrobalInfo.IsReadonlyAddress)
                                            {
                                                // The tab is created, tab widths are recalculated,
                                                // and then the host navigates to the URL.
                                                var item = CreateTabWindow(AppType.Windows, msg, true, true, null);
                                                ((SSBProMainWindow)View).ResizeTabWidth();
                                                ((AppContainerBase)item.Content).NavigateUrl(msg);
                                            }
                                            else
                                            {
                                                logger.WriteInfoLog("Custom Uri Scheme ignore because Addressbar is readonly.");
                                            }
                                        }

                                    }));
                                }
                            }
                        }
                    }
                    catch (ArgumentNullException ex)
                    {
                        // The more specific argument exceptions are caught before
                        // ArgumentException because they derive from it. Every catch here logs the
                        // error and lets the loop go on to the next connection.
                        logger.WriteErrorLog("namedpipe argument null exception : " + ex.Message);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        logger.WriteErrorLog("namedpipe argument outofrange exception : " + ex.Message);
                    }
                    catch (ArgumentException ex)
                    {
                        logger.WriteErrorLog("namedpipe argument exception : " + ex.Message);
                    }
                    catch (IOException ex)
                    {
                        logger.WriteErrorLog("namedpipe read io exception : " + ex.Message);
                    }
                    catch (System.Exception ex)
                    {
                        logger.WriteErrorLog("namedpipe exception : " + ex.Message);
                    }
                    finally
                    {
                        // The server stream is disposed after every connection attempt, even a
                        // failed one; the next loop iteration then creates a new one.
                        if (m_Npss != null)
                        {
                            try
                            {
                                m_Npss.Dispose();
                            }
                            catch (System.Exception ex)
                            {
                                logger.WriteErrorLog("namedpipe Dispose exception : " + ex.Message);
                            }
                        }
                    }
                } //END IF CONNECTCHECK
            } //END WHILE (TRUE)
            // Reached only after one of the breaking exceptions ends the wait loop.
            logger.WriteInfoLog("namedpipe closed");
        }

        public void StopNoInputTimer()
        {
            // The timer is stopped only if it exists and is running, so calling this more than
            // once does no harm.
            if(NoInputChecker != null && NoInputChecker.IsEnabled)
            {
                NoInputChecker.Stop();
            }
        }

        private void LaunchProgram(string path)
        {
            Process p = new Process();
            // With UseShellExecute false, the path is started as an executable directly; no shell
            // file association is used to open it.
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.FileName = path;
            p.Start();
        }

        /// <summary>
        /// Sends one UTF-16 message to the named local pipe. The connect has a 3000 ms timeout.
        /// WaitForPipeDrain waits until the reader has consumed the bytes, and disposing the client
        /// closes the pipe, which marks the end of the message for a reader that reads to end. Any
        /// failure, including a timeout, is logged and not rethrown.
        /// </summary>
        private void SendMessageToSandboxMain(string pipe, string message)
        {
            logger.WriteInfoLog("Send message to SandboxMain:{0}", message);

            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipe, PipeDirection.InOut))
                {
                    byte[] buff = Encoding.Unicode.GetBytes(message);
                    pipeClient.Connect(3000);
                    pipeClient.Write(buff, 0, buff.Length);
                    pipeClient.WaitForPipeDrain();
                }
            }
            catch (Exception e)
            {
                logger.WriteErrorLog(e.Message);
                logger.WriteErrorLog(e.StackTrace);
            }
        }

        /// <summary>
        /// Adds a placeholder tab only when Items exists and is empty, so calling this again once
        /// there is any tab does nothing.
        /// </summary>
        public void AddStartupPlaceholderTabIfNeeded()
        {
            if (this.Items == null)
                return;

            if (this.Items.Count > 0)
                return;

            var dragItem = new DragTabHeaderedItemViewModel();
            dragItem.IsSelected = true;
            dragItem.uid = Guid.NewGuid().ToString();
            // The tab is already marked selected, so SetTabTitle also raises WindowTitle before
            // the tab is added.
            SetTabTitle(dragItem, Resources.tabDefault);

            var host = new AppContainerBase();
            // The host gets the same uid as its tab, which links the two. IsCreateNonActive is set
            // on it as well.
            host.AppTye = AppType.Placeholder;
            host.IsCreateNonActive = true;
            host.uid = dragItem.uid;

            dragItem.Content = host;
            this.Items.Add(dragItem);
            // The placeholder's uid is remembered in _startupPlaceholderUid so this tab can be
            // identified again later.
            _startupPlaceholderUid = dragItem.uid;

            // The selection is set only after the tab has been added, so SelectedItem refers to an
            // item that is in Items.
            this.SelectedItem = dragItem;
        }

        #endregion
    }
}
