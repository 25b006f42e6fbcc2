/*
 * Holds the constants, Win32 interop declarations and state of the main window's view model, plus
 * the work that runs after the window is shown. InitializeAfterShowAsync reads the gateway policy.
 * CreateApp builds a browser, file viewer or history view and wires browser events back here,
 * where load, title and close events update the toolbar, the history and the form auto-fill
 * workers. Browsing data is cleared or saved through the first initialized WebView2 found, and the
 * window is closed again once that work ends. User-data saves compare the server and held
 * timestamps first, and the Mars login ticket gates the SmartOn pass-data fetch, the logout and
 * the quick-access tiles.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Web.WebView2.Core;
using SecureBrowserUserControl;
using WpfCommonLib;
using FenvaNia.Properties;
using static WpfCommonLib.SSGPolicy;

namespace FenvaNia
{
    /// <summary>
    /// MainWindowViewModel：定数・P/Invoke 宣言・フィールド、表示後の初期化（ポリシー読み込み、SSG 設定・検索エンジン一覧）、
    /// タブの中身（ブラウザ・ビューワー・履歴）の生成とそのイベント、閲覧データの削除と終了時のクッキー処理、
    /// ユーザーデータの保存、MARS / SmartOn（チケット、フォーム認証情報、クイックアクセスのタイル）、連携アプリとメニューのイベントハンドラ
    /// </summary>
    public partial class MainWindowViewModel
    {
        #region 定数・列挙

        /// <summary>
        /// フォーム認証マスターパスワードの検証用平文（暗号化して credmgr.init に保存する）
        /// </summary>
        public const string FORM_AUTH_INIT_CONTENT = "FORM_AUTH_INIT_CONTENT";

        // ダウンロードボタンの状態（DownloadState）
        public const int DL_STATE_NORMAL = 0;
        public const int DL_STATE_PROGRESS = 1;
        public const int DL_STATE_COMPLETE = 2;

        // タイトルバーの接尾辞。WindowTitle は選択タブが無いとき先頭3文字（" - "）を落として使う
        private const string WINDOW_TITLE_PREFIX = " - SecureBrowser";

        // SSB2Pipe で届くログアウト要求
        private const string SSB2_EXPIRED = "EXPIRED";
        private const string SSB2_FORCEEXPIRED = "FORCEEXPIRED";
        private const string SSB2_RESTARTED = "RESTARTED";

        /// <summary>
        /// Standard Win32 message identifiers for key-up, system key-up, system key-down and system
        /// command, plus the SC_CLOSE value that arrives in WM_SYSCOMMAND's wParam.
        /// </summary>
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// ブックマークの種別
        /// </summary>
        public enum BookmarkKind
        {
            /// <summary>
            /// PRIVATE and BAR are passed to CreateServerBookmarkData when the personal tree and
            /// the bookmark bar are rebuilt from the user service data.
            /// </summary>
            COMMON,
            PRIVATE,
            BAR
        }

        /// <summary>
        /// ユーザーデータ更新の結果
        /// </summary>
        public enum UpdateError
        {
            /// <summary>
            /// NONE is the initial value of UpdateErrorKind; CheckSaveUserData assigns GET_ERROR
            /// and SERVER_NEW there.
            /// </summary>
            NONE,
            GET_ERROR,
            UPDATE_ERROR,
            SERVER_NEW
        }

        /// <summary>
        /// 管理ウィンドウの種別
        /// </summary>
        public enum ManagerKind
        {
            BOOKMARK,
            DOWNLOAD
        }

        /// <summary>
        /// 同じ exe のメインウィンドウ間で送り合うメッセージ（値は GrobalSettingInfo の WM_APP_*）
        /// </summary>
        private enum SSBProUserDataMsgs : uint
        {
            /// <summary>
            /// Each member takes its numeric value from GrobalSettingInfo, so these names always
            /// equal the constants defined there.
            /// </summary>
            WM_APP_SHARED_CHANGED = GrobalSettingInfo.WM_APP_SHARED_CHANGED,
            WM_APP_USERDATA_UPDATE = GrobalSettingInfo.WM_APP_USERDATA_UPDATE,
            WM_APP_LOCAL_BM_UPDATE = GrobalSettingInfo.WM_APP_LOCAL_BM_UPDATE,
            WM_APP_LOCAL_QA_UPDATE = GrobalSettingInfo.WM_APP_LOCAL_QA_UPDATE
        }

        /// <summary>
        /// Gives the local-bookmark-update value a second name; both enums resolve to the same
        /// uint, so a message sent under one name is received as the other.
        /// </summary>
        private enum InteropWindowMessage : uint
        {
            // ローカルブックマーク保存後、他のウィンドウに読み直させる
            WM_SSBP_REQUEST_RELOAD = SSBProUserDataMsgs.WM_APP_LOCAL_BM_UPDATE
        }

        private enum SSBAdminMsg : uint
        {
            /// <summary>
            /// Shares the common-bookmark-update value defined in GrobalSettingInfo.
            /// </summary>
            WM_APP_BKREFRESH = GrobalSettingInfo.WM_APP_COMMON_BM_UPDATE
        }

        private enum BrowserUIMsg : uint
        {
            /// <summary>
            /// Derived as an offset from GrobalSettingInfo.WM_APP rather than read from a shared
            /// constant.
            /// </summary>
            WM_SOCKET_CONNECTED = GrobalSettingInfo.WM_APP + 0x10
        }

        private enum SSBMsgs : uint
        {
            /// <summary>
            /// Standard Win32 WM_CLOSE identifier.
            /// </summary>
            WM_CLOSE = 0x0010
        }

        private enum HookProcType
        {
            /// <summary>
            /// Standard SetWindowsHookEx hook type that sees each message as it is taken from a
            /// thread's queue.
            /// </summary>
            WH_GETMESSAGE = 3
        }

        private enum INTERNETFEATURELIST
        {
            /// <summary>
            /// Feature identifier passed to CoInternetSetFeatureEnabled.
            /// </summary>
            FEATURE_SECURITYBAND = 9
        }

        private enum SET_FEATURE_ON
        {
            /// <summary>
            /// Flag that applies the feature setting to the current process only.
            /// </summary>
            SET_FEATURE_ON_PROCESS = 0x00000002
        }

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Hook callback shape that receives the message structure by reference, so the hook can
        /// read or change a message before it is dispatched.
        /// </summary>
        private delegate IntPtr GetMsgProc(int nCode, IntPtr wParam, ref System.Windows.Forms.Message lParam);
        private delegate void FileOpenDlgHook();

        #endregion

        #region P/Invoke

        /// <summary>
        /// Native entry point in ssbauth.dll. Strings are marshalled as UTF-16, the caller supplies
        /// the info buffer and its length in size, and needSize is passed by reference so the
        /// native side can write it.
        /// </summary>
        [DllImport("ssbauth.dll", CharSet = CharSet.Unicode)]
        private static extern uint ssbauth_getpolicyinfoonly(string server, uint port, uint flag, string certName,
            byte[] info, uint size, ref uint needSize, uint tlsVersion, string serialNo);

        /// <summary>
        /// marsPort and marsTls are passed by reference for the native call to fill; the U1
        /// attribute sends the bool as one byte instead of the four-byte Win32 BOOL.
        /// </summary>
        [DllImport("ssbauth.dll", CharSet = CharSet.Unicode)]
        private static extern uint ssbauth_getmarssetting(string server, ushort port, uint flag, string certName,
            string userId, string password, uint tlsVersion, string serialNo, ref ushort marsPort, [MarshalAs(UnmanagedType.U1)] ref bool marsTls);

        /// <summary>
        /// Typed with GetMsgProc for message hooks. The delegate passed in must stay referenced, as
        /// HookGetMessageProc does, for as long as the hook is installed, or the garbage collector
        /// can free it under the native hook.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, GetMsgProc lpfn, IntPtr hMod, uint dwThreadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Overload that matches GetMsgProc, so the message can be passed on by reference along the
        /// hook chain.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, ref System.Windows.Forms.Message lParam);
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        /// <summary>
        /// PostMessage queues the message and returns at once, unlike SendMessage above, which
        /// waits for the target window to handle it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        /// <summary>
        /// The IntPtr windowName overload lets callers pass IntPtr.Zero to match any title; the
        /// string overload below matches a title exactly.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, IntPtr windowName);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);
        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// With UnmanagedType.Error the HRESULT is returned as the int result, so failures do not
        /// become exceptions.
        /// </summary>
        [DllImport("urlmon.dll")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int CoInternetSetFeatureEnabled(INTERNETFEATURELIST feature, int dwFlags, bool fEnable);

        #endregion

        #region フィールド

        // バッキングフィールド
        private DragTabHeaderedItemViewModel _selectedItem;
        private FileZenAppViewModel _FileZenSApp = new FileZenAppViewModel();
        private bool _AllowPrint;
        private bool _AllowDownload;
        /// <summary>
        /// Holds one of DL_STATE_NORMAL, DL_STATE_PROGRESS or DL_STATE_COMPLETE.
        /// </summary>
        private int _DownloadState = DL_STATE_NORMAL;
        private bool _AllowPersonalBookmark;
        private bool _LaunchWordEnabled;
        private bool _LaunchExcelEnabled;
        private bool _LaunchPowerPointEnabled;
        private bool _IsReadonlyAddress;
        private bool _AllowUserData;
        private bool _AuthFormEnabled;
        private int _AuthFormStyle;
        private int _InstallMode;
        private bool _IsOverflowOpen;
        /// <summary>
        /// Bar and status-bar visibility start from the persisted user settings, which are read
        /// once when the view model is constructed.
        /// </summary>
        private bool _ShowBookmarkBar = Settings.Default.BookmarkBarEnabled;
        private bool _IsBrowserFullScreen;
        private bool _ShowStatusBar = Settings.Default.StatusBarEnabled;
        private bool _CanSSBPUsable;
        private DelegateCommand _SaveSupportInfoComand;
        private DelegateCommand _XButton1Command;
        private DelegateCommand _XButton2Command;
        private DelegateCommand _MenuSettingComand;
        private DelegateCommand _MenuVersionComand;
        private DelegateCommand _ZoomOutMenuClick;
        private DelegateCommand _ZoomInMenuClick;
        /// <summary>
        /// The same instance is handed to every HistoryViewViewModel that CreateApp builds, and
        /// DeleteAllCache empties it node by node under HistoryLockObj. Replacing the instance
        /// would leave open history tabs bound to the old collection.
        /// </summary>
        private ObservableCollection<TreeDataViewModel> _HistoryData = new ObservableCollection<TreeDataViewModel>();
        private ObservableCollection<TreeDataViewModel> _MarsAppData;
        private bool _MarsEnabled;
        private bool _SsgEnabled;
        private bool _IsSecureProxyLogin;
        private ObservableCollection<SSGConfig> _SsgConfigDataList;
        private bool _IsError;
        private bool _CanStop;
        private bool _CanReload;
        /// <summary>
        /// Toggled by the active browser's load events: collapsed while a page loads and visible
        /// again when it finishes.
        /// </summary>
        private Visibility _ReloadVisible = Visibility.Visible;
        private bool _IsOpenBackHistory;
        private bool _IsOpenForwordHistory;
        private bool _IsUseUserAuth;
        private bool _IsUseClientAuth;
        private uint _UseTlsVersion;
        private byte[] _SubjectKeyIdentifier;
        private bool _IsCertInfoOpend;

        // ポリシー・ユーザーデータ
        private string m_DefaultPolicyString = "";
        private SSGPrivatePolicy.Profile m_PrivatePolicyTemp = null;
        /// <summary>
        /// Read by FindSsoItem; a null list or a null item array counts as no portal sites.
        /// </summary>
        private PortalSite m_PortalList = null;
        /// <summary>
        /// The copy loaded from the user service. CheckSaveUserData compares its general.lastupdate
        /// with the freshly fetched m_UserDataTemp.
        /// </summary>
        private SSGUserData m_UserData = null;
        private SSGUserData m_UserDataTemp = null;
        /// <summary>
        /// Starts as a non-null, empty list.
        /// </summary>
        private QuickAccessDataListClass m_DefaultQaDataList = new QuickAccessDataListClass() { QuickAccessDataList = new List<QuickAccessDataViewModel>() };
        private TreeDataViewModel VirCommonBkData = null;
        /// <summary>
        /// Edit time passed to SaveUserData; vm_BookmarkChanged refreshes it with the milliseconds
        /// truncated.
        /// </summary>
        private DateTime EditUserDataTime = DateTime.Now;
        private DateTime? BookmarkUpdatedate = null;
        private bool flgIntegrate = false;
        private bool IsPolicyUpdateLogout = false;
        private bool IsSuccessUpdateUserDataDuringLogin = false;
        /// <summary>
        /// Records why the last save did not go through.
        /// </summary>
        private UpdateError UpdateErrorKind = UpdateError.NONE;
        private string MainSSGAddress = "";
        private string MainSSGPort = "";
        private string HistoryFilePath = "";
        private List<string> NavigateDomainList;

        // MARS / SmartOn
        private bool IsSmartOnAuthSuccess = false;
        /// <summary>
        /// Set only after a login response with a non-empty ticket code. While it is null,
        /// GetSmartOnPassData returns false and PostMarsLogout makes no service call.
        /// </summary>
        private SSGRestLoginResponse.Ticket m_MarsSmartOnTicket = null;

        // SSO
        private bool m_IsSSOExec = false;
        private bool m_IsHomeSSO = false;
        /// <summary>
        /// Auto-fill workers. Browser_WebpageLoaded starts one only when its IsBusy is false, so a
        /// page that loads while that worker runs gets no run of its own.
        /// </summary>
        private BackgroundWorker SsoWorker;
        private BackgroundWorker SsmWorker;
        private BackgroundWorker SsfWorker;

        // 起動 URL の受信（二重起動側から UDP で届く）
        private UdpClient m_UdpClient;
        private BackgroundWorker m_CheckLaunchUrlWorker;

        // ウィンドウメッセージ・フック
        private HwndSource m_WinSource;
        private HwndSourceHook m_WinSourceHook;
        /// <summary>
        /// Hook callbacks are held in fields so the delegates outlive the native hooks they are
        /// registered with.
        /// </summary>
        private HookProc HookMouseProc;
        private HookProc HookKeyboardProc;
        private HookProc HookDlgProc;
        private GetMsgProc HookGetMessageProc;
        private FileOpenDlgHook m_FileOpenDlgCallback;
        private bool _shortcutConsumedUntilKeyUp = false;
        private uint WM_USER_PARAM_OUTPUT = 0;
        private uint WM_USER_EXIT = 0;
        private uint WM_SSG_CHANGED = 0;
        private NamedPipeServerStream m_Npss;

        // 無操作監視
        private int NoInputTime = 0;
        private DispatcherTimer NoInputChecker;

        // タブ
        private BrowserControl MasterBrowser;
        private Dictionary<string, BrowserControl> DelayCloseBrowserList = new Dictionary<string, BrowserControl>();
        /// <summary>
        /// Uid of the placeholder tab shown at startup; null once that tab is removed or when there
        /// is none.
        /// </summary>
        private string _startupPlaceholderUid = null;
        private bool IsViewerErrorNotify = false;
        private bool IsCollectSysInfo = false;
        /// <summary>
        /// Lower-case with a leading dot, the form that Path.GetExtension(...).ToLower() produces.
        /// </summary>
        private List<string> OfficeExtList = new List<string>() { ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx" };

        // 子ウィンドウ
        private FileOpenDialogEx DlFileMgrWin;
        private AddBookmarkDialog AddBookmarkDlg;
        private AuthInputDialog FormAuthInputDlg;
        private AuthInputDialog AuthInputDlg;
        private PasswordInputDialog PasswordInputDlg;
        private FormAuthListWindow FormAuthListWin;
        private SSBProSettingDialog SettingDialog;
        private QuickAccessCustomizeDialog QuickAccessCustomizeDlg;
        private VersionInfoDialog VersionInfoDlg;
        private SelectUploadPlaceDialog SelectUploadPlaceDlg;
        private UploadFileSelectDialog UploadFileSelectDlg;

        #endregion

        #region プロパティ

        /// <summary>
        /// 終了時に順に閉じるブラウザタブ
        /// </summary>
        public ConcurrentQueue<DragTabHeaderedItemViewModel> ClosingWindowQueue { get; } = new ConcurrentQueue<DragTabHeaderedItemViewModel>();

        /// <summary>
        /// 起動後のポータル表示まで終わったか（終わるまでウィンドウは閉じない）
        /// </summary>
        public bool IsNavigatePortalCompleted { get; private set; }

        public ImageSource LoadingImage { get; set; }
        public ImageSource HistoryImage { get; set; }

        /// <summary>
        /// Looked up in the view's resources on every read. TryFindResource gives null for a
        /// missing key, and the cast throws if the resource has another type.
        /// </summary>
        private BitmapImage PrivateDirImage => (BitmapImage)View.TryFindResource("PrivateDirImage");
        private BitmapImage BookmarkBarImage => (BitmapImage)View.TryFindResource("BookmarkBarImage");

        #endregion

        #region 起動

        /// <summary>
        /// ウィンドウ表示後の初期化。ゲートウェイのポリシーを読み、画面の初期情報を設定する。
        /// </summary>
        /// <returns>0:成功、それ以外:ポリシー取得失敗</returns>
        public async Task<int> InitializeAfterShowAsync(TrayPluginWrapper.SecureGatewayInfo lastUsed)
        {
            // Let the shown window paint before the blocking policy calls.
            await Dispatcher.Yield(DispatcherPriority.Background);
            // Only a positive code stops start-up and is returned as is. Zero or a negative value
            // falls through to SetInitInfo, and the method then returns 0.
            int ret = ReadSsgPolicyFromWB(lastUsed);
            if (ret > 0)
            {
                return ret;
            }
            // Runs only after the policy read has not reported a failure.
            SetInitInfo();
            return 0;
        }

        /// <summary>
        /// 起動時に置いた仮タブを外す
        /// </summary>
        private void RemoveStartupPlaceholderTabIfNeeded()
        {
            // Null means the placeholder is already gone, so repeated calls do nothing.
            if (_startupPlaceholderUid == null)
            {
                return;
            }
            var item = Items.FirstOrDefault(p => p.uid == _startupPlaceholderUid);
            // Cleared before the removal, so the uid is forgotten even when the tab is no longer
            // in Items.
            _startupPlaceholderUid = null;
            if (item != null)
            {
                Items.Remove(item);
            }
        }

        /// <summary>
        /// SSG 設定ファイルを読む
        /// </summary>
        /// <returns>読めたら true</returns>
        private bool ReadSSGConfig()
        {
            try
            {
                // The whole file is deserialized before SsgConfigDataList is assigned, so a read
                // or parse failure leaves the previous list in place.
                var deserializer = new XmlSerializer(typeof(List<SSGConfig>));
                using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var list = (List<SSGConfig>)deserializer.Deserialize(fs);
                    // The collection is replaced as a whole rather than edited item by item.
                    SsgConfigDataList = new ObservableCollection<SSGConfig>(list);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 検索エンジン一覧ファイルを既定の内容で作る
        /// </summary>
        private void CreateSerchEngineFile(string path)
        {
            // Each Url holds a {0} slot where the query text goes.
            var list = new List<SearchEngineItem>()
            {
                new SearchEngineItem() { Name = "Google", Url = "https://www.google.com/search?q={0}" },
                new SearchEngineItem() { Name = "Bing", Url = "https://www.bing.com/search?q={0}" },
                new SearchEngineItem() { Name = "Yahoo! JAPAN", Url = "https://search.yahoo.co.jp/search?p={0}" }
            };
            try
            {
                // FileMode.Create truncates an existing file, so any list already at path is
                // overwritten with these three defaults.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    new XmlSerializer(typeof(List<SearchEngineItem>)).Serialize(fs, list);
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// 検索エンジン一覧ファイルを読む
        /// </summary>
        private void ReadSearchEngineFile(string path)
        {
            // The list is cleared first and filled only after the whole file deserializes, so a
            // missing or malformed file leaves it empty rather than half filled.
            GrobalInfo.SearchEngineList.Clear();
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var list = (List<SearchEngineItem>)new XmlSerializer(typeof(List<SearchEngineItem>)).Deserialize(fs);
                    foreach (var item in list)
                    {
                        GrobalInfo.SearchEngineList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// 二重起動側から送られる起動 URL を受け取り、ProgressChanged で開かせる
        /// </summary>
        private void m_CheckLaunchUrlWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            // Receive blocks until a datagram arrives, and the null check only runs between
            // datagrams. When the client is closed during a wait, the loop ends through the
            // exception path.
            while (m_UdpClient != null)
            {
                try
                {
                    IPEndPoint remote = null;
                    // remote receives the sender's endpoint, but only the payload is used.
                    byte[] data = m_UdpClient.Receive(ref remote);
                    // The payload is decoded as UTF-8 and passed as UserState, so the URL is
                    // opened by the ProgressChanged handler rather than on this worker thread.
                    worker.ReportProgress(0, Encoding.UTF8.GetString(data));
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    // Any receive failure ends the worker; nothing here restarts it.
                    return;
                }
            }
        }

        #endregion

        #region タブ・URL

        /// <summary>
        /// 新しいタブで URL を開く（別プロセスからの OPEN_NEWTAB）
        /// </summary>
        public void OpenUrlInNewTab(string url)
        {
            // A read-only address bar blocks URLs pushed from another process.
            if (GrobalInfo.IsReadonlyAddress)
            {
                logger.WriteInfoLog("Open url ignore because Addressbar is readonly.");
                return;
            }
            AddNewTabWindow(url, true);
        }

        /// <summary>
        /// 選択中のタブで URL を開く（別プロセスからの OPEN_SAMETAB）
        /// </summary>
        public void NavigateUrl(string url)
        {
            // Only a browser tab can navigate in place. A history or viewer tab, or no selected
            // tab, falls back to a new tab, and that path also applies the read-only check.
            if (ActiveAppHost != null && ActiveAppHost.AppTye == AppType.Browser)
            {
                ActiveAppHost.NavigateUrl(url);
            }
            else
            {
                OpenUrlInNewTab(url);
            }
        }

        /// <summary>
        /// タブの中身を作る
        /// </summary>
        private AppContainerBase CreateApp(AppType type, string url, bool isUserAct, IntPtr ownerHandle,
            List<Webview2Cookie> cookies = null, CoreWebView2Deferral deferral = null, CoreWebView2NewWindowRequestedEventArgs newWindowArgs = null)
        {
            AppContainerBase app;
            if (type == AppType.History)
            {
                // The history view reads the shared HistoryData. Its double-clicks come back
                // through HistoryView_HistoryDataClick, and its status text is routed the same way
                // as a browser's.
                var history = new HistoryViewControl();
                var vm = new HistoryViewViewModel(HistoryData);
                vm.HistoryDataClick += HistoryView_HistoryDataClick;
                vm.HistoryDataStatusTextChanged += (s, e) => OnRequestStatusTextChanged(e.StatusText);
                history.DataContext = vm;
                app = history;
            }
            else if (type == AppType.FileView)
            {
                // The extension is compared in lower case, so report.XDW and report.xdw are
                // handled alike.
                string ext = Path.GetExtension(url).ToLower();
                // The second constructor argument is false only for the three listed extensions
                // and true for every other file.
                var viewer = new FileViewerControl(url, !(ext == ".xdw" || ext == ".xct" || ext == ".xbd"));
                // Links opened from a viewer always go to a new, selected tab.
                viewer.OpenUrlEvent += (s, e) => AddNewTabWindow(e.PageUrl, true);
                app = viewer;
            }
            else
            {
                // Nine handlers are attached here and RemoveApp detaches the same nine, so a
                // handler added here needs a matching removal there.
                var browser = new BrowserControl(url, isUserAct, ownerHandle, cookies, deferral, newWindowArgs);
                browser.QuickAccessExec += browser_QuickAccessExec;
                browser.QuickAccessDropComplete += browser_QuickAccessDropComplete;
                browser.WebpageLoading += Browser_WebpageLoading;
                browser.WebpageLoaded += Browser_WebpageLoaded;
                browser.TitleChanged += Browser_TitleChanged;
                browser.StatusTextChanged += Browser_StatusTextChanged;
                browser.OpenNewTab += Browser_OpenNewTab;
                browser.OpenNewWindow += Browser_OpenNewWindow;
                browser.CloseRequested += Browser_CloseRequested;
                // ページの全画面表示（動画など）に合わせてウィンドウを全画面にする・戻す
                browser.InnerBrowser.CoreWebView2InitializationCompleted += (s, e) =>
                {
                    // The handler is attached only when CoreWebView2 was created; after a failed
                    // initialization, full-screen changes go unhandled.
                    if (e.IsSuccess)
                    {
                        browser.InnerBrowser.CoreWebView2.ContainsFullScreenElementChanged += (c, a) => ((SSBProMainWindow)View).SetFullScreen(((CoreWebView2)c).ContainsFullScreenElement);
                    }
                };
                app = browser;
            }
            // Every kind of content gets the main window as its parent window.
            app.ParentWindow = (Window)View;
            return app;
        }

        /// <summary>
        /// ブラウザタブの遷移開始
        /// </summary>
        private void Browser_WebpageLoading(object sender, WebpageLoadingEventArgs e)
        {
            // Events from a control that is no longer in Items are ignored.
            var tab = Items.FirstOrDefault(p => p.Content == sender);
            if (tab == null)
            {
                return;
            }
            // Every loading tab shows the loading icon; only the active tab also switches the
            // toolbar to the stop state and updates the address.
            tab.HeaderIcon = LoadingImage;
            if (sender == ActiveAppHost)
            {
                CanStop = true;
                CanReload = false;
                ReloadVisible = Visibility.Collapsed;
                OnRequestLocationChanged(e.PageUrl);
            }
        }

        /// <summary>
        /// ページのタイトル・ファビコンの変更（タブの見出し）
        /// </summary>
        private void Browser_TitleChanged(object sender, WebpageLoadedEventArgs e)
        {
            var tab = Items.FirstOrDefault(p => p.Content == sender);
            if (tab != null)
            {
                // An empty title falls back to the page URL, and a missing favicon to the default
                // icon.
                SetTabTitle(tab, string.IsNullOrEmpty(e.PageTitle) ? e.PageUrl : e.PageTitle);
                tab.HeaderIcon = e.Favicon ?? (ImageSource)DefaultFaviconImage;
            }
        }

        /// <summary>
        /// ブラウザタブの遷移完了
        /// </summary>
        private void Browser_WebpageLoaded(object sender, WebpageLoadedEventArgs e)
        {
            var browser = sender as BrowserControl;
            var tab = Items.FirstOrDefault(p => p.Content == sender);
            if (browser == null || tab == null)
            {
                return;
            }
            // Updates the tab heading first, then the toolbar when this browser is the active one.
            Browser_TitleChanged(sender, e);
            if (browser == ActiveAppHost)
            {
                CanStop = false;
                CanReload = true;
                ReloadVisible = Visibility.Visible;
                IsSecure = browser.IsSecure;
                IsTrustSite = browser.IsTrustSite;
                // These properties are raised by name so the bindings read them again for the page
                // now shown.
                OnPropertyChanged("CanBack");
                OnPropertyChanged("CanForward");
                OnPropertyChanged("CertInfoSiteName");
                OnPropertyChanged("CertInfoIssureName");
                OnRequestLocationChanged(e.PageUrl);
                OnRequestSecurityStateChanged(IsSecure, IsTrustSite);
            }
            // Only URLs that start with http, ignoring case, enter the history; any other URL is
            // checked for the quick-access page instead.
            if (e.PageUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                AddHistory(e.PageTitle, e.PageUrl);
            }
            // クイックアクセスのページは読み込むたびにタイルを並べ直す（ssbp: コマンドはタイルから来る）
            else if (BrowserControl.IsQuickAccessUrl(e.PageUrl))
            {
                SetQuickAccessItems(browser);
            }
            // Form auto-fill: the portal sites of the policy, SmartOn sites and the user's own sites.
            var sso = FindSsoItem(e.PageUrl);
            // The three auto-fill paths exclude one another and are tried in order. If a site
            // matches but SsoWorker is still busy, the chain moves on to the SSM and SSF checks
            // for the same URL.
            if (sso != null && !SsoWorker.IsBusy)
            {
                // The argument list is [browser, site], the shape SsoWorker_DoWork expects.
                SsoWorker.RunWorkerAsync(new List<object>() { browser, sso });
            }
            // Gateway apps that log in with the gateway account.
            else if (IsSsmLogin(e.PageUrl) && !SsmWorker.IsBusy)
            {
                SsmWorker.RunWorkerAsync(browser);
            }
            else if (IsSsfLogin(e.PageUrl) && !SsfWorker.IsBusy)
            {
                SsfWorker.RunWorkerAsync(browser);
            }
        }

        /// <summary>
        /// 自動入力（SSO）の対象サイト。ssourlcomptype 0 は URL の一致、それ以外は前方一致（大文字小文字を区別しない）。
        /// </summary>
        private PortalSite.Item FindSsoItem(string url)
        {
            // Null or empty URLs never match.
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            // A missing portal list is replaced by an empty array so the concatenation below still
            // works.
            var portal = (m_PortalList != null && m_PortalList.item != null) ? m_PortalList.item : new PortalSite.Item[0];
            // Policy portal sites are searched first, then SmartOn entries, then the user's own
            // list, and the first match wins. For example, an entry with ssourlcomptype 1 whose
            // URL ends in /login matches a loaded page at that address plus ?next=1. With
            // ssourlcomptype 0, the two strings must be equal apart from case.
            return portal.Concat(m_SmartOnList).Concat(m_SsoList)
                .FirstOrDefault(p => p != null && p.IsSSOEnable && !string.IsNullOrEmpty(p.URL)
                    && (p.ssourlcomptype == 0 ? string.Compare(p.URL, url, true) == 0 : url.StartsWith(p.URL, StringComparison.OrdinalIgnoreCase)));
        }

        private void Browser_StatusTextChanged(object sender, StatusTextChangedEventArgs e)
        {
            // Status text from background tabs is dropped.
            if (sender == ActiveAppHost)
            {
                OnRequestStatusTextChanged(e.StatusText);
            }
        }

        /// <summary>
        /// リンクのコンテキストメニュー「新しいタブで開く」。ページの新しいウィンドウ要求は、要求を保留したまま新しいタブで受ける。
        /// </summary>
        private void Browser_OpenNewTab(object sender, OpenNewTabEventArgs e)
        {
            // A page's new-window request carries a deferral and the WebView2 arguments. Passing
            // them on lets the new tab's browser complete that request instead of a separate
            // window opening.
            if (e.IsCreatedByNewWindowEvent)
            {
                CreateTabWindow(AppType.Browser, e.Url, e.IsActive, e.IsUserAction, null, e.Deferral, e.Args);
                ((SSBProMainWindow)View).ResizeTabWidth();
                return;
            }
            // Context-menu requests carry no deferral and take the normal new-tab path.
            AddNewTabWindow(e.Url, e.IsActive);
        }

        private void Browser_OpenNewWindow(object sender, WebpageLoadingEventArgs e)
        {
            RunNewWindowProccess(e.PageUrl);
        }

        /// <summary>
        /// タブを閉じる要求。ウィンドウ終了中（BROWSER_CLOSE_ALL_URL）はタブを外し、残りのタブも閉じてからウィンドウの Close をやり直す。
        /// </summary>
        private void Browser_CloseRequested(object sender, WebpageEventArgs e)
        {
            // Only content that is still a tab is handled.
            var app = sender as AppContainerBase;
            var tab = Items.FirstOrDefault(p => p.Content == sender);
            if (app == null || tab == null)
            {
                return;
            }
            // Set on every handled close request, before any of the branches below.
            app.PrepareClosing = true;
            if (e.PageUrl == BrowserControl.BROWSER_CLOSE_ALL_URL)
            {
                RemoveTabWindow(tab, false, true);
                // 残りのタブも順に閉じ、全部閉じたら確認をやり直さずに（IsFinal）ウィンドウを閉じ直す
                DragTabHeaderedItemViewModel next;
                // Queued tabs already removed from Items are skipped. The first one still present
                // is navigated to the close URL, and the method returns until that tab raises its
                // own close request. With B and C queued and B already gone, B is skipped and C is
                // navigated; C's own request then finds the queue empty and closes the window.
                while (ClosingWindowQueue.TryDequeue(out next))
                {
                    if (Items.Contains(next))
                    {
                        ((AppContainerBase)next.Content).NavigateUrlDirect(BrowserControl.BROWSER_CLOSE_ALL_URL);
                        return;
                    }
                }
                ((SSBProMainWindow)View).IsFinal = true;
                // Close is queued on the dispatcher rather than called inside the browser's event
                // handler.
                View.Dispatcher.BeginInvoke(new Action(() => ((Window)View).Close()));
            }
            else if (Items.Count == 1)
            {
                // Closing the last tab asks to close the whole window.
                OnRequestClose(false);
            }
            else
            {
                CloseTabitem(tab);
            }
        }

        /// <summary>
        /// 画面の再描画を待つ
        /// </summary>
        private static void DoEvents()
        {
            // The nested frame runs until the queued Background-priority callback clears Continue.
            // Higher-priority work such as rendering and input runs before that callback, so the
            // call returns once the screen has caught up.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// 履歴タブで選ばれた URL を開く
        /// </summary>
        private void HistoryView_HistoryDataClick(object sender, TreeItemDoubleClickEventArgs e)
        {
            // Folders and entries without a URL do nothing.
            if (e.SelItem == null || string.IsNullOrEmpty(e.SelItem.ItemUrl))
            {
                return;
            }
            if (e.IsOpenNewWindow)
            {
                RunNewWindowProccess(e.SelItem.ItemUrl);
            }
            else
            {
                AddNewTabWindow(e.SelItem.ItemUrl, true);
            }
        }

        /// <summary>
        /// タブの中身を閉じる
        /// </summary>
        /// <param name="isClose">false のときはダウンロード中のためブラウザを残す</param>
        private void RemoveApp(AppContainerBase app, bool isClose = true)
        {
            if (app == null)
            {
                return;
            }
            var browser = app as BrowserControl;
            // Only browsers have these handlers; other content is simply closed.
            if (browser != null)
            {
                browser.QuickAccessExec -= browser_QuickAccessExec;
                browser.QuickAccessDropComplete -= browser_QuickAccessDropComplete;
                browser.WebpageLoading -= Browser_WebpageLoading;
                browser.WebpageLoaded -= Browser_WebpageLoaded;
                browser.TitleChanged -= Browser_TitleChanged;
                browser.StatusTextChanged -= Browser_StatusTextChanged;
                browser.OpenNewTab -= Browser_OpenNewTab;
                browser.OpenNewWindow -= Browser_OpenNewWindow;
                browser.CloseRequested -= Browser_CloseRequested;
            }
            // isClose false is passed on to CloseApp for a download still in progress.
            app.CloseApp(isClose);
        }

        /// <summary>
        /// 表示倍率の拡大・縮小（10% 刻み、25%～500%）
        /// </summary>
        private void SetBrowserRatio(bool isZoomIn)
        {
            // Zoom applies only to a browser tab.
            var browser = ActiveAppHost as BrowserControl;
            if (browser == null)
            {
                return;
            }
            // zoomLockObj serializes the read, step and write of the ratio.
            lock (zoomLockObj)
            {
                // A PDF view starts from its own current zoom and leaves the shared ratio alone;
                // other pages start from GrobalInfo.BrowserZoomRatio and update it.
                double ratio = browser.IsPdfView() ? browser.GetBrowserZoomRatio() : GrobalInfo.BrowserZoomRatio;
                // Rounding to two decimals stops floating-point drift over repeated steps: 1.0
                // plus 0.1 becomes exactly 1.1 rather than a value like 1.1000000000000001.
                ratio = Math.Round(ratio + (isZoomIn ? 0.1 : -0.1), 2);
                // Clamped to 0.25–5.0. Zooming out from 0.3 gives 0.2, which is clamped to 0.25;
                // zooming in from 5.0 gives 5.1, which is clamped to 5.0.
                ratio = Math.Max(0.25, Math.Min(5.0, ratio));
                if (!browser.IsPdfView())
                {
                    GrobalInfo.BrowserZoomRatio = ratio;
                }
                browser.SetBrowserZoomRatio(ratio);
            }
            // Raised outside the lock so bound views read the new ratio.
            OnPropertyChanged("ZoomRatio");
        }

        #endregion

        #region 閲覧データ

        /// <summary>
        /// 閲覧データを消す（設定画面の「閲覧データの削除」、履歴一覧の全削除）
        /// </summary>
        public void DeleteAllCache(bool isHistory = true, bool isCookie = false, bool isProxyAuth = false)
        {
            // Clearing history removes both the file and the in-memory entries; the top-level
            // groups stay, with their child nodes emptied.
            if (isHistory)
            {
                DeleteHistoryFile();
                lock (HistoryLockObj)
                {
                    foreach (TreeDataViewModel item in HistoryData)
                    {
                        item.Nodes.Clear();
                    }
                }
            }
            // 閲覧履歴の選択はキャッシュも消す
            DeleteBrowserCache(isHistory, isCookie, isHistory);
            // Clearing proxy authentication empties the remembered credential list and the proxy
            // id and password in GrobalInfo.
            if (isProxyAuth)
            {
                m_AuthInfoList.Clear();
                GrobalInfo.ProxyId = "";
                GrobalInfo.ProxyPass = "";
            }
        }

        /// <summary>
        /// 履歴ファイルを消す
        /// </summary>
        public void DeleteHistoryFile()
        {
            // Holds HistoryLockObj so the file is not deleted while other code holding that lock
            // is using it.
            lock (HistoryLockObj)
            {
                try
                {
                    // A missing file is not an error; delete failures are only logged.
                    if (File.Exists(HistoryFilePath))
                    {
                        File.Delete(HistoryFilePath);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// ブラウザ（WebView2 のプロファイル）の閲覧履歴を消す
        /// </summary>
        public void DeleteBrowserHistory()
        {
            // Clears browsing history only; cache and cookies stay.
            DeleteBrowserCache(false, false, true);
        }

        /// <summary>
        /// WebView2 のプロファイルからキャッシュ・クッキー・閲覧履歴を消す
        /// </summary>
        /// <param name="isCache">キャッシュ</param>
        /// <param name="isCookie">クッキー（他のウィンドウと共有のため最後のウィンドウのみ）</param>
        /// <param name="isHistory">閲覧履歴</param>
        public Task DeleteBrowserCache(bool isCache, bool isCookie, bool isHistory)
        {
            // With no initialized WebView2 there is nothing to clear, so an already completed task
            // is returned.
            var core = GetBrowserCore();
            if (core == null)
            {
                return Task.CompletedTask;
            }
            // The flags are combined bit by bit. For example, isCache and isHistory true with
            // isCookie false gives DiskCache | CacheStorage | BrowsingHistory.
            var kinds = (CoreWebView2BrowsingDataKinds)0;
            if (isCache)
            {
                kinds |= CoreWebView2BrowsingDataKinds.DiskCache | CoreWebView2BrowsingDataKinds.CacheStorage;
            }
            if (isCookie)
            {
                kinds |= CoreWebView2BrowsingDataKinds.Cookies;
            }
            if (isHistory)
            {
                kinds |= CoreWebView2BrowsingDataKinds.BrowsingHistory;
            }
            // With all three flags false the profile is not called.
            if (kinds != 0)
            {
                return core.Profile.ClearBrowsingDataAsync(kinds);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// 閲覧データを残さない終了。クッキーを消し終わってからウィンドウを閉じ直す。
        /// </summary>
        public async void DeleteBrowserCookieAndClose(bool isCookie)
        {
            // async void, so the caller carries on at once; the window is closed here only after
            // the clear completes.
            await DeleteBrowserCache(false, isCookie, false);
            // The shared static flag is set before the close is queued.
            BrowserControl.BrowserCookieSaved = true;
            logger.WriteInfoLog("Browser cookie deleted.");
            View.Dispatcher.BeginInvoke(new Action(() => ((Window)View).Close()));
        }

        /// <summary>
        /// 初期化済みの WebView2（マスターブラウザ、なければ開いているタブ）。全タブが同じプロファイルを使う。
        /// </summary>
        private CoreWebView2 GetBrowserCore()
        {
            // MasterBrowser is tried first, then the tabs in order. A null MasterBrowser,
            // non-browser tabs and browsers whose CoreWebView2 is not yet created are skipped.
            return new[] { MasterBrowser }.Concat(Items.Select(p => p.Content as BrowserControl))
                .Where(p => p != null && p.InnerBrowser != null && p.InnerBrowser.CoreWebView2 != null)
                .Select(p => p.InnerBrowser.CoreWebView2).FirstOrDefault();
        }

        /// <summary>
        /// 閲覧データを残す終了。クッキーはプロファイルのブラウザプロセスが終わるときに書き出されるので、
        /// ブラウザを閉じて終了を待ってから（最大5秒）ウィンドウを閉じ直す。
        /// </summary>
        public async void SaveBrowserCookie(bool isClose)
        {
            var core = GetBrowserCore();
            if (core != null)
            {
                // Subscribed before the browsers are closed so the exit event cannot be missed.
                var exited = new TaskCompletionSource<bool>();
                core.Environment.BrowserProcessExited += (s, e) => exited.TrySetResult(true);
                // Every tab and the master browser are closed so the browser process can end, and
                // the reference is dropped so later lookups skip it.
                RemoveAllTabWindow();
                RemoveApp(MasterBrowser);
                MasterBrowser = null;
                // Waits for the exit or for 5000 ms, whichever comes first; the code goes on
                // either way.
                await Task.WhenAny(exited.Task, Task.Delay(5000));
            }
            // Set even when no WebView2 was initialized.
            BrowserControl.BrowserCookieSaved = true;
            logger.WriteInfoLog("Browser cookie saved.");
            // With isClose false, only the browsers are shut down and the window stays open.
            if (isClose)
            {
                ((Window)View).Close();
            }
        }

        #endregion

        #region ユーザーデータ

        /// <summary>
        /// 編集したユーザーデータをユーザーサービスに保存する
        /// </summary>
        /// <param name="isVersionCheck">保存前にサーバー側が新しくなっていないか確認する</param>
        /// <param name="isAsync">非同期で送る</param>
        /// <param name="isShowNotify">結果を通知表示する</param>
        /// <param name="sendNotify">他のウィンドウに更新を知らせる</param>
        private void CheckSaveUserData(bool isVersionCheck, bool isAsync, bool isShowNotify, bool sendNotify)
        {
            // With the user service off, nothing is sent and the save counts as successful.
            if (!GrobalInfo.UserInfoServiceEnabled)
            {
                IsUserDataUpdateSuccess = true;
                return;
            }
            // The version check needs the held copy's general section; without it the data is
            // saved unchecked.
            if (isVersionCheck && m_UserData?.general != null)
            {
                // The held timestamp is captured before the server copy is fetched.
                var held = m_UserData.general.lastupdate;
                // A failed fetch, or one that leaves m_UserDataTemp null, stops the save with
                // GET_ERROR.
                if (!GetUserData() || m_UserDataTemp == null)
                {
                    IsUserDataUpdateSuccess = false;
                    UpdateErrorKind = UpdateError.GET_ERROR;
                    if (isShowNotify)
                    {
                        ((SSBProMainWindow)View).ShowNotify(Resources.dlgUpdateError);
                    }
                    return;
                }
                DateTime serverTime, heldTime;
                // Only a server timestamp strictly later than the held one blocks the save. A held
                // time of 10:00 and a server time of 10:05 give SERVER_NEW; equal times, or either
                // string failing to parse, let the save go ahead.
                if (m_UserDataTemp.general != null && DateTime.TryParse(m_UserDataTemp.general.lastupdate, out serverTime)
                    && DateTime.TryParse(held, out heldTime) && serverTime > heldTime)
                {
                    // Another client saved after this one loaded: SaveUserdataRetry asks before overwriting.
                    IsUserDataUpdateSuccess = false;
                    UpdateErrorKind = UpdateError.SERVER_NEW;
                    return;
                }
            }
            // EditUserDataTime is passed as the edit time.
            SaveUserData(isAsync, EditUserDataTime, sendNotify);
            // The success notice is shown only for synchronous saves whose IsUserDataUpdateSuccess
            // is true; asynchronous saves show none here.
            if (isShowNotify && !isAsync && IsUserDataUpdateSuccess)
            {
                ((SSBProMainWindow)View).ShowNotify(Resources.dlgUpdateSuccess);
            }
        }

        /// <summary>
        /// ユーザーサービスから取り直したユーザーデータ（m_UserData）を画面に反映する
        /// </summary>
        private void SetLatestUserServiceData()
        {
            if (m_UserData == null)
            {
                return;
            }
            // The personal tree is rebuilt only when private bookmarks are allowed and the server
            // data contains them.
            if (GrobalInfo.AllowPrivateBookmark && m_UserData.personalbookmark != null)
            {
                var privateRoot = CreateServerBookmarkData(m_UserData.personalbookmark, BookmarkKind.PRIVATE);
                var barRoot = CreateServerBookmarkData(m_UserData.bookmarkbar, BookmarkKind.BAR);
                // An empty bar gets one disabled placeholder node, so the bar folder still shows
                // an entry.
                if (barRoot.Nodes.Count == 0)
                {
                    var emptyTreeData = new TreeDataViewModel(Resources.miEmpty);
                    emptyTreeData.IsEnabled = false;
                    barRoot.Nodes.Add(emptyTreeData);
                }
                // The bar folder becomes the first child of the personal root.
                privateRoot.Nodes.Insert(0, barRoot);
                // Afterwards the collection holds exactly one root.
                PersonalBookmarkData.Clear();
                PersonalBookmarkData.Add(privateRoot);
                SetPersonalBookmarkDataIcon();
                ((SSBProMainWindow)View).ResetBookmarkBarItem(barRoot);
            }
            // Quick access is taken from the server only when the new-tab page setting is 1 and
            // editing is allowed.
            if (GrobalInfo.PageNewTab == 1 && GrobalInfo.AllowEditQuickAccess
                && m_UserData.quickaccess != null && m_UserData.quickaccess.item != null)
            {
                QaDataList.QuickAccessDataList.Clear();
                // Null tiles are dropped. Tiles with an order come first in ascending order, and
                // tiles without one go last in their original order; orders 3, none, 1 come out as
                // 1, 3, none.
                var userItem = m_UserData.quickaccess.item.Where(p => p != null).OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
                SetPolicyQuickAccessData(userItem, QaDataList.QuickAccessDataList, true);
                // Rebuilds the quick-access view from the refilled list.
                CreateQuickAccess();
            }
        }

        /// <summary>
        /// 個人ブックマークからクイックアクセス用の ID を外す
        /// </summary>
        private void ClearPersonalbookmarkId(CommonBookmark.Item[] items)
        {
            if (items == null)
            {
                return;
            }
            // Depth-first: every item at every level has its id cleared, and the recursion stops
            // at a null child array.
            foreach (var item in items)
            {
                item.id = null;
                ClearPersonalbookmarkId(item.item);
            }
        }

        #endregion

        #region MARS / SmartOn

        /// <summary>
        /// MARS にログインし、チケットを受け取る
        /// </summary>
        /// <param name="isSession">true: ブラウザに渡すセッション（ログイン応答の Base64）を返す、false: アカウントを返す</param>
        /// <returns>失敗時は空文字</returns>
        private string PostMarsLoginData(bool isSession)
        {
            // State is reset first, so any early return leaves no ticket and the not-authenticated
            // flag.
            IsSmartOnAuthSuccess = false;
            m_MarsSmartOnTicket = null;
            m_MarsLoginJsonBase64String = "";
            // A port of 0 returns at once without contacting any service.
            if (GrobalInfo.m_MarsPort == 0)
            {
                return "";
            }
            try
            {
                var client = new SSGWebServiceClient(GrobalInfo.HostName, GrobalInfo.m_MarsPort, UseUserId, GrobalInfo.m_MarsIsTsl);
                // Logs in with GrobalInfo.Password2.
                var result = client.PostMarsLoginData(GrobalInfo.Password2, false);
                client.Dispose();
                // A failed call or an empty body is logged with its error code and message, and an
                // empty string is returned.
                if (!result.IsSucccess || result.Data == null)
                {
                    logger.WriteErrorLog("MARS login failed.[{0}:{1}]", result.ErrorCode, result.ErrorMessage);
                    return "";
                }
                SSGRestLoginResponse response;
                using (var stream = new MemoryStream(result.Data))
                {
                    // The body is JSON, read into SSGRestLoginResponse with
                    // DataContractJsonSerializer.
                    response = (SSGRestLoginResponse)new DataContractJsonSerializer(typeof(SSGRestLoginResponse)).ReadObject(stream);
                }
                // A response without a ticket code counts as a failure even when the call itself
                // succeeded.
                if (response == null || response.ticket == null || string.IsNullOrEmpty(response.ticket.code))
                {
                    logger.WriteErrorLog("MARS login: no ticket.");
                    return "";
                }
                m_MarsSmartOnTicket = response.ticket;
                // The raw response bytes are Base64-encoded, not the parsed object.
                m_MarsLoginJsonBase64String = Convert.ToBase64String(result.Data);
                IsSmartOnAuthSuccess = true;
                if (isSession)
                {
                    return m_MarsLoginJsonBase64String;
                }
                // The account from the response is preferred; when it is missing or empty, the
                // local UseUserId is returned.
                return (response.user != null && response.user.general != null && !string.IsNullOrEmpty(response.user.general.account))
                    ? response.user.general.account : UseUserId;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// MARS からログインしているユーザーのフォーム認証情報（SmartOn）を取得し、
        /// SmartOn ブックマークと SSO 対象に入れる
        /// </summary>
        private bool GetSmartOnPassData()
        {
            // Needs the ticket from PostMarsLoginData, so that login has to run first.
            if (m_MarsSmartOnTicket == null)
            {
                return false;
            }
            try
            {
                var client = new SSGWebServiceClient(GrobalInfo.HostName, GrobalInfo.m_MarsPort, UseUserId, GrobalInfo.m_MarsIsTsl);
                // The ticket code is sent unchanged as the Authorization header value.
                client.AddHeader("Authorization", m_MarsSmartOnTicket.code);
                var result = client.GetMarsSmartOnPassData(false);
                client.Dispose();
                if (!result.IsSucccess || result.Data == null)
                {
                    logger.WriteErrorLog("MARS pass data failed.[{0}:{1}]", result.ErrorCode, result.ErrorMessage);
                    return false;
                }
                SSGRestPassData passData;
                using (var stream = new MemoryStream(result.Data))
                {
                    passData = (SSGRestPassData)new DataContractJsonSerializer(typeof(SSGRestPassData)).ReadObject(stream);
                }
                // The previous SmartOn sites are cleared only after the fetch succeeds, so a
                // failed fetch keeps the old ones.
                m_SmartOnList.Clear();
                // The root folder uses the same QaBrowserAuthGUID as the browser-auth quick-access
                // tile.
                var root = new TreeDataViewModel(Resources.miBrowserAuth, "", true);
                root.ItemUid = GrobalInfo.QaBrowserAuthGUID;
                root.ItemIcon = DefaultDirImage;
                if (passData != null && passData.user != null && passData.user.pass != null && passData.user.pass.passEntry != null)
                {
                    // Only entries with a form section and a non-empty URL are used.
                    foreach (var entry in passData.user.pass.passEntry.Where(p => p.from_v1 != null && !string.IsNullOrEmpty(p.from_v1.url)))
                    {
                        var form = entry.from_v1;
                        var site = new PortalSite.Item();
                        site.URL = form.url;
                        // "tag@value", as the form-auth registration builds them: the pass data names the elements by id
                        site.ssoaccid = "id@" + form.element_account;
                        site.ssopwdid = "id@" + form.element_password;
                        // Without a button element, the form is submitted directly; otherwise the
                        // button is targeted as an input element by its id.
                        if (string.IsNullOrEmpty(form.element_button))
                        {
                            site.ssoformsubmit = true;
                        }
                        else
                        {
                            site.ssobtnenable = true;
                            site.ssobtntag = "input";
                            site.ssobtnid = "id@" + form.element_button;
                        }
                        // Prefix matching, so FindSsoItem matches any page whose URL starts with
                        // the registered one.
                        site.ssourlcomptype = 1;
                        site.IsSSOEnable = true;
                        site.IsSmartOn = true;
                        // The entered account and password travel with the site for the auto-fill.
                        site.SmartOnUserId = form.input_account;
                        site.SmartOnUserPass = form.input_password;
                        m_SmartOnList.Add(site);

                        // The bookmark node shows the form name, or the URL when the name is
                        // empty.
                        var node = new TreeDataViewModel(string.IsNullOrEmpty(form.name) ? form.url : form.name, form.url, false, false, false, true);
                        node.ItemUid = Guid.NewGuid().ToString();
                        node.Parent = root;
                        root.Nodes.Add(node);
                    }
                }
                // The root is added even when no entry qualified, and the method still returns
                // true then.
                SmartOnBookmarkData.Clear();
                SmartOnBookmarkData.Add(root);
                SetSmartonBookmarkDataIcon();
                return true;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// MARS からログアウトする
        /// </summary>
        private void PostMarsLogout()
        {
            // The logout call is made only when there is both a port and a ticket; the stored
            // session string is cleared in every case.
            if (GrobalInfo.m_MarsPort > 0 && m_MarsSmartOnTicket != null)
            {
                var client = new SSGWebServiceClient(GrobalInfo.HostName, GrobalInfo.m_MarsPort, UseUserId, GrobalInfo.m_MarsIsTsl);
                client.AddHeader("Authorization", m_MarsSmartOnTicket.code);
                client.PostMarsLogout(false);
                client.Dispose();
            }
            m_MarsLoginJsonBase64String = "";
        }

        /// <summary>
        /// SmartOn のクイックアクセスタイル (ssbp: コマンド)
        /// </summary>
        private QuickAccessDataViewModel NewSmartOnTile(string uid, string name, string imagePath, string imageKey, string command)
        {
            var tile = new QuickAccessDataViewModel();
            tile.Uid = uid;
            tile.Name = name;
            tile.ImagePath = imagePath;
            // The image is found by resource key on the view; ImagePath is stored alongside it.
            tile.ImageData = (BitmapImage)View.TryFindResource(imageKey);
            // The tile runs a page script call with the ssbp: command, such as
            // ClickItem('ssbp:brauth');.
            tile.Command = "ClickItem('" + command + "');";
            tile.IsBoomarkLink = false;
            tile.Visible = true;
            return tile;
        }

        /// <summary>
        /// SmartOn 認証の結果でクイックアクセスのブラウザ認証・代用コードのタイルを出し入れする
        /// </summary>
        private void SetSmartOnQaData(bool isSuccess)
        {
            IsSmartOnAuthSuccess = isSuccess;
            var list = QaDataList.QuickAccessDataList;
            var brAuth = list.FirstOrDefault(p => p.Uid == GrobalInfo.QaBrowserAuthGUID);
            var subCode = list.FirstOrDefault(p => p.Uid == GrobalInfo.QaSubcodeGUID);
            // The browser-auth tile needs both a successful login and at least one SmartOn
            // bookmark root, and it is removed on failure.
            if (isSuccess && SmartOnBookmarkData.Count > 0 && brAuth == null)
            {
                list.Add(NewSmartOnTile(GrobalInfo.QaBrowserAuthGUID, Resources.miBrowserAuth, "image/qa_smarton_256px.png", "QABrowserAuthImage", "ssbp:brauth"));
            }
            else if (!isSuccess && brAuth != null)
            {
                list.Remove(brAuth);
            }
            // The substitute-code tile is added only on success; a failure does not remove it
            // here.
            if (isSuccess && subCode == null)
            {
                list.Add(NewSmartOnTile(GrobalInfo.QaSubcodeGUID, Resources.miSubCode, "image/qa_smarton-code_256px.png", "QASubcodeImage", "ssbp:subcode"));
            }
            // The order is renumbered and the list saved on every call, even when no tile changed.
            ResetOrder();
            SaveQuickAccessData();
            OnPropertyChanged("SmartOnMenuVisibility");
        }

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// SSO 実行ワーカー（引数は [BrowserControl, PortalSite.Item]）
        /// </summary>
        private void SsoWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is expected as [BrowserControl, PortalSite.Item]; anything else does
            // nothing.
            var param = e.Argument as List<object>;
            var bc = (param != null && param.Count > 0) ? param[0] as BrowserControl : null;
            if (bc != null)
            {
                // SsoProc runs on the browser's UI thread through a blocking Invoke. The worker
                // therefore stays busy until it finishes, and Browser_WebpageLoaded cannot start a
                // second run in the meantime.
                bc.Dispatcher.Invoke(new Action(() =>
                {
                    // The whole argument list is passed on, not just the site.
                    SsoProc(e.Argument);
                }));
            }
        }

        /// <summary>
        /// ダウンロード一覧・ZIP 管理ウィンドウが閉じた
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            var win = sender as FileOpenDialogEx;
            if (win != null)
            {
                // The sort column, path and direction are copied back before the handler is
                // detached.
                DlWindowSortIndex = win.SortIndex;
                DlWindowSortPath = win.SortPath;
                DlWindowSortDirection = win.SortDirection;
                win.Closed -= win_Closed;
            }
            // Cleared even when the sender is some other window type.
            DlFileMgrWin = null;
            // 一覧で「開く」が選ばれたファイル（OpenExec が選んで閉じた）をビューアタブで開く
            var vm = win?.DataContext as DownloadedFileViewModel;
            // IsOpen is read from the closed window's view model.
            if (vm != null && vm.IsOpen)
            {
                ShowDownloadFile(vm.SelectedFile);
            }
        }

        /// <summary>
        /// ダウンロード一覧からブックマークが追加・変更された
        /// </summary>
        private void vm_BookmarkChanged(object sender, BookmarkDataChanedEventArgs e)
        {
            // Saved locally first; then the bookmark bar is redrawn from the bar folder inside the
            // personal root.
            SaveLocalBookmark();
            if (PersonalBookmarkData.Count > 0)
            {
                ((SSBProMainWindow)View).ResetBookmarkBarItem(PersonalBookmarkData[0].Nodes.FirstOrDefault(p => p.ItemUid == GrobalInfo.QaBarGUID));
            }
            if (GrobalInfo.UserInfoServiceEnabled)
            {
                // The milliseconds are truncated from the edit time.
                EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                // Saved with a version check, no notice, and notification of other windows;
                // e.IsSaveAsync selects synchronous or asynchronous sending.
                CheckSaveUserData(true, e.IsSaveAsync, false, true);
            }
        }

        /// <summary>
        /// 連携アプリ（セキュアデスクトップ）のメニュー・タイル
        /// </summary>
        private void SecureDesktopApp_AppClick(object sender, EventArgs e)
        {
            var args = e as SecureDesktopAppEventArgs;
            if (args != null && args.DataList != null && args.DataList.Count > 0)
            {
                // The client is started through the URI scheme it registers (ssg+splashtop).
                var server = args.DataList[0];
                string uri = string.Format("{0}://{1}:{2}", SecureDesktopApp.Scheme, server.Host, server.Port);
                // UseShellExecute lets the shell resolve the scheme to its registered handler.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// 連携アプリ（セキュアメール）のメニュー・タイル
        /// </summary>
        private void SecureMailApp_AppClick(object sender, EventArgs e)
        {
            var args = e as SecureMailAppEventArgs;
            if (args != null && args.DataList != null && args.DataList.Count > 0)
            {
                // Only the first entry's Host is opened, in a new selected tab.
                AddNewTabWindow(args.DataList[0].Host, true);
            }
        }

        /// <summary>
        /// 連携アプリ（セキュアファイル）のメニュー・タイル
        /// </summary>
        private void SecureFileApp_AppClick(object sender, EventArgs e)
        {
            var args = e as SecureFileAppEventArgs;
            if (args != null && args.DataList != null && args.DataList.Count > 0)
            {
                AddNewTabWindow(args.DataList[0].Host, true);
            }
        }

        /// <summary>
        /// ホーム（ポータル）を開く
        /// </summary>
        public void HomeButtonClick(object sender, RoutedEventArgs e)
        {
            // A browser tab is navigated in place when a portal URL is set. Otherwise a new tab is
            // opened with PortalUrl, even when it is empty.
            if (ActiveAppHost != null && ActiveAppHost.AppTye == AppType.Browser && !string.IsNullOrEmpty(PortalUrl))
            {
                ActiveAppHost.NavigateUrl(PortalUrl);
            }
            else
            {
                AddNewTabWindow(PortalUrl, true);
            }
        }

        /// <summary>
        /// 履歴タブを開く（開いていればそれを選ぶ）
        /// </summary>
        public void HistoryMenuClick(object sender, RoutedEventArgs e)
        {
            // Only one history tab is kept: an open one is selected and refreshed instead of
            // adding another.
            var history = Items.FirstOrDefault(p => p.Content is HistoryViewControl);
            if (history != null)
            {
                SelectedItem = history;
                ((HistoryViewControl)history.Content).GoRefresh();
                return;
            }
            // The history tab is created with the URL string history, selected and marked as a
            // user action.
            CreateTabWindow(AppType.History, "history", true, true);
            ((SSBProMainWindow)View).ResizeTabWidth();
        }

        /// <summary>
        /// ブックマークを新しいウィンドウで開く（ブックマークバーのコンテキストメニュー）
        /// </summary>
        public void BookMarkOpenNewWindowClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be a bookmark with a URL; folders are
            // ignored.
            var target = sender as FrameworkElement;
            var data = target?.DataContext as TreeDataViewModel;
            if (data != null && !data.IsDirectory && !string.IsNullOrEmpty(data.ItemUrl))
            {
                RunNewWindowProccess(data.ItemUrl);
            }
        }

        #endregion
    }
}
