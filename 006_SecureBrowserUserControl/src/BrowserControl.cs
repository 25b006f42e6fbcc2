/*
 * Hosts one WebView2 inside a tab and turns its events into the tab-level events and state the
 * host window uses: URL, title, favicon, back/forward/stop flags, and security and certificate
 * details. Construction only queues the first URL. An async initialization then awaits the
 * process-wide shared environment, wires the CoreWebView2 handlers and applies cookies. It
 * finishes by either handing the core to a pending new-window request or navigating to the queued
 * URL. A tab is closed by navigating to one of the about:blank close URLs so the page's
 * beforeunload runs, and completing that navigation raises CloseRequested. Permission prompts,
 * basic authentication, the link context menu and download hand-off are handled here as well.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using WpfCommonLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// ブラウザタブ：WebView2 を内包するタブの中身
    /// The host creates it, subscribes its events, adds it to a tab and navigates it with
    /// NavigateUrl. All tabs of the process share one WebView2 environment built from the common
    /// settings (data folder, proxy, HTTP/2, extra arguments). Downloads go to DownloadManager.
    /// </summary>
    public class BrowserControl : AppContainerBase
    {
        /// <summary>
        /// タブを閉じる前に遷移するURL。遷移でページの beforeunload を通し、完了したら
        /// CloseRequested を発生させる（遷移がキャンセルされた場合は閉じない）。
        /// </summary>
        public const string BROWSER_CLOSE_URL = "about:blank?ssbclose";

        /// <summary>
        /// ウィンドウを閉じる際に各タブを遷移させるURL（扱いは BROWSER_CLOSE_URL と同じ）
        /// </summary>
        public const string BROWSER_CLOSE_ALL_URL = "about:blank?ssbcloseall";

        /// <summary>
        /// 終了時のクッキー保存が済んだかどうか（保存処理がセットする）
        /// </summary>
        public static bool BrowserCookieSaved { get; set; }

        /// <summary>
        /// One environment task shared by every tab, created by the first call to
        /// GetEnvironmentAsync. Later tabs await the same task, so the settings read at that moment
        /// apply to all tabs of the process.
        /// </summary>
        private static Task<CoreWebView2Environment> s_Environment;
        /// <summary>
        /// Created on first need and reused afterwards; it stays null while no WebView2 data folder
        /// is configured.
        /// </summary>
        private static PermissionDatabase s_PermissionDb;

        private WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;

        /// <summary>
        /// Exposed to page script as the host object named external. Its calls come back through
        /// QuickAccessExecRaised and QuickAccessDropCompleteRaised.
        /// </summary>
        private ScriptInterface m_ScriptInterface;
        /// <summary>
        /// Held only until initialization writes the cookies into the cookie manager, then set to
        /// null.
        /// </summary>
        private List<Webview2Cookie> m_Cookies;
        /// <summary>
        /// Set from construction until initialization either attaches this tab's core to the
        /// opener's request or gives up. Completing the deferral releases the opener's window.open
        /// call.
        /// </summary>
        private CoreWebView2Deferral m_NewWindowDeferral;
        private CoreWebView2NewWindowRequestedEventArgs m_NewWindowArgs;
        /// <summary>
        /// The latest URL requested before the core exists. Each earlier request is overwritten,
        /// and initialization navigates to it once.
        /// </summary>
        private string m_PendingUrl;
        /// <summary>
        /// Non-null from the moment a close URL is requested until the closing navigation finishes,
        /// fails or is replaced by another navigation. While it is set, source, title and favicon
        /// updates are not passed to the host, so the tab does not show the blank page.
        /// </summary>
        private string m_ClosingUrl;
        /// <summary>
        /// Together with the id below, this identifies which NavigationCompleted belongs to the
        /// closing navigation, since other navigations may complete in between.
        /// </summary>
        private bool m_IsClosingNavigation;
        private ulong m_ClosingNavigationId;
        private string m_PageEncoding = "";
        private string m_ContentType = "";
        private BitmapImage m_Favicon;
        private X509Certificate2 m_Certificate;
        /// <summary>
        /// Set when a certificate error is reported and cleared at each NavigationStarting. It is
        /// read when the navigation completes to decide IsTrustSite.
        /// </summary>
        private bool m_CertError;
        private ContextMenu m_ContextMenu;
        private IntPtr m_OwnerHandle;
        /// <summary>
        /// True when the latest mouse press in the page was the middle button, as posted by the
        /// injected document script.
        /// </summary>
        private bool m_MiddleClicked;

        /// <summary>
        /// 内包する WebView2 コントロール
        /// </summary>
        public WebView2 InnerBrowser { get; private set; }

        /// <summary>
        /// 表示中のページのURL
        /// </summary>
        public string PageUrl { get; private set; }

        /// <summary>
        /// 表示中のページのタイトル
        /// </summary>
        public string PageTitle { get; private set; }

        /// <summary>
        /// ページ内で Ctrl+O が押されたか（ファイルを開くダイアログの抑止に使われる）
        /// </summary>
        public bool isPressCtrl { get; set; }

        /// <summary>
        /// ページの新しいウィンドウ要求で開かれたタブかどうか
        /// </summary>
        public bool IsCreatedByNewWindowEvent { get; private set; }

        /// <summary>
        /// インストールされている WebView2 ランタイムのバージョン（未インストール時は空）
        /// </summary>
        public string Webview2RTVersion
        {
            get
            {
                try
                {
                    // This call throws WebView2RuntimeNotFoundException when no runtime is
                    // installed, and that case is turned into an empty string.
                    return CoreWebView2Environment.GetAvailableBrowserVersionString();
                }
                catch (WebView2RuntimeNotFoundException)
                {
                    return "";
                }
            }
        }

        /// <summary>クイックアクセスのアイテムが押された（ScriptInterface.ClickItem）</summary>
        public event EventHandler<QuickAccessExecEventArgs> QuickAccessExec;
        /// <summary>クイックアクセスの並べ替えが終わった（ScriptInterface.DropComplete）</summary>
        public event EventHandler<QuickAccessDropCompleteEventArgs> QuickAccessDropComplete;
        /// <summary>トップレベルの遷移が始まった</summary>
        public event EventHandler<WebpageLoadingEventArgs> WebpageLoading;
        /// <summary>トップレベルの遷移が終わった</summary>
        public event EventHandler<WebpageLoadedEventArgs> WebpageLoaded;
        /// <summary>ページのタイトルかファビコンが変わった（タブの表示の更新）</summary>
        public event EventHandler<WebpageLoadedEventArgs> TitleChanged;
        /// <summary>ステータスバーの文字列が変わった</summary>
        public event EventHandler<StatusTextChangedEventArgs> StatusTextChanged;
        /// <summary>
        /// コンテキストメニューで新しいタブで開くが選ばれた。ページの新しいウィンドウ要求も
        /// IsCreatedByNewWindowEvent、Args、Deferral 付きでここに来る（受け手は新しいタブに Args と Deferral を渡す）。
        /// </summary>
        public event EventHandler<OpenNewTabEventArgs> OpenNewTab;
        /// <summary>新しいウィンドウで開く要求（PageUrl が開くURL）</summary>
        public event EventHandler<WebpageLoadingEventArgs> OpenNewWindow;
        /// <summary>
        /// タブを閉じる要求。PageUrl は閉じるURL（BROWSER_CLOSE_URL / BROWSER_CLOSE_ALL_URL）かページの
        /// URL。IsDlClose はダウンロードだけの空白タブ、IsProcessFailed はブラウザプロセスの終了。
        /// </summary>
        public event EventHandler<WebpageEventArgs> CloseRequested;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="url">最初に開くURL（about:blank と新規ウィンドウ要求の時は開かない）</param>
        /// <param name="isUserAct">ユーザー操作で開いたタブか（他の種類のタブと同じ呼び出しの形）</param>
        /// <param name="ownerHandle">ダイアログの親ウィンドウ</param>
        /// <param name="cookies">最初の遷移の前にセットするクッキー</param>
        /// <param name="deferral">新規ウィンドウ要求の遅延（このタブが新しいウィンドウになる）</param>
        /// <param name="newWindowArgs">新規ウィンドウ要求の引数</param>
        public BrowserControl(string url, bool isUserAct, IntPtr ownerHandle, List<Webview2Cookie> cookies = null, CoreWebView2Deferral deferral = null, CoreWebView2NewWindowRequestedEventArgs newWindowArgs = null)
        {
            this.AppTye = AppType.APP_BROWSER;
            this.PageUrl = "";
            this.PageTitle = "";
            this.m_OwnerHandle = ownerHandle;
            this.m_Cookies = cookies;
            this.m_NewWindowDeferral = deferral;
            this.m_NewWindowArgs = newWindowArgs;
            // A non-null newWindowArgs marks this tab as the target of a page's new-window
            // request. Such a tab is never navigated by URL; InitializeBrowser attaches its core
            // to the request instead.
            this.IsCreatedByNewWindowEvent = newWindowArgs != null;
            this.m_ScriptInterface = new ScriptInterface(this);

            InnerBrowser = new WebView2();
            InnerBrowser.PreviewKeyDown += InnerBrowser_PreviewKeyDown;
            this.Content = InnerBrowser;

            // CoreWebView2 does not exist yet, so NavigateUrl only normalizes the URL and parks it
            // in m_PendingUrl. A close URL instead raises CloseRequested at once.
            if (newWindowArgs == null && !string.IsNullOrEmpty(url) && url != "about:blank")
            {
                // 初期化後に開く（初期化前の NavigateUrl はこれを置き換える）
                NavigateUrl(url);
            }
            // This async void call runs synchronously up to its first await and then returns. The
            // rest continues on the UI thread once the environment and the control are ready.
            InitializeBrowser();
        }

        #region 初期化

        /// <summary>
        /// 共有の WebView2 環境。最初のタブの生成時に共通設定から作る。
        /// </summary>
        private static Task<CoreWebView2Environment> GetEnvironmentAsync()
        {
            // The environment is built only once, so proxy or argument settings changed later have
            // no effect on tabs in this process.
            if (s_Environment == null)
            {
                var info = GrobalSettingInfo.GetInstance();
                var args = new List<string>();
                if (info.IsUseProxy && !string.IsNullOrEmpty(info.ProxyString))
                {
                    args.Add("--proxy-server=" + info.ProxyString);
                }
                if (!info.Http2Enabled)
                {
                    args.Add("--disable-http2");
                }
                if (info.IsWinIntegAuthEnabled)
                {
                    // 統合Windows認証を使うサーバーを無しにする（設定の「統合Windows認証を使わない」）
                    args.Add("--auth-server-allowlist=_");
                }
                if (info.AdditionalBrowserArgList != null)
                {
                    // Blank entries are dropped so that joining with spaces does not produce empty
                    // arguments.
                    args.AddRange(info.AdditionalBrowserArgList.Where(p => !string.IsNullOrWhiteSpace(p)));
                }
                // Example: with proxy string host:8080 and HTTP/2 disabled, the argument line is
                // "--proxy-server=host:8080 --disable-http2".
                var options = new CoreWebView2EnvironmentOptions(string.Join(" ", args));
                // An empty path becomes null so WebView2 uses its default user data folder. The
                // null first argument selects the installed runtime.
                string dataDir = string.IsNullOrEmpty(info.Webview2DirPath) ? null : info.Webview2DirPath;
                s_Environment = CoreWebView2Environment.CreateAsync(null, dataDir, options);
            }
            return s_Environment;
        }

        /// <summary>
        /// WebView2 を初期化する。コントロールが表示されるまで完了しない。
        /// </summary>
        private async void InitializeBrowser()
        {
            try
            {
                var env = await GetEnvironmentAsync();
                await InnerBrowser.EnsureCoreWebView2Async(env);
            }
            catch (Exception ex)
            {
                // On failure nothing below runs: no handlers, no cookies and no pending
                // navigation, so the tab stays empty.
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                // 新しいウィンドウ要求は既定の動作に戻す
                m_NewWindowDeferral?.Complete();
                m_NewWindowDeferral = null;
                return;
            }

            var core = InnerBrowser.CoreWebView2;
            if (core == null)
            {
                return;
            }
            core.Settings.AreDevToolsEnabled = GrobalInfo.DevToolEnabled;
            // The built-in status bubble is turned off because the status text is forwarded to the
            // host through StatusTextChanged.
            core.Settings.IsStatusBarEnabled = false;
            if (!string.IsNullOrEmpty(GrobalInfo.DefaultUserAgent))
            {
                core.Settings.UserAgent = GrobalInfo.DefaultUserAgent;
            }

            // CloseApp removes each of these handlers again. DownloadStarting stays attached when
            // a tab is closed without being disposed.
            core.NavigationStarting += CoreWebView2_NavigationStarting;
            core.NavigationCompleted += CoreWebView2_NavigationCompleted;
            core.SourceChanged += CoreWebView2_SourceChanged;
            core.HistoryChanged += CoreWebView2_HistoryChanged;
            core.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            core.FaviconChanged += CoreWebView2_FaviconChanged;
            core.StatusBarTextChanged += CoreWebView2_StatusBarTextChanged;
            core.NewWindowRequested += CoreWebView2_NewWindowRequested;
            core.WindowCloseRequested += CoreWebView2_WindowCloseRequested;
            core.DownloadStarting += CoreWebView2_DownloadStarting;
            core.ContextMenuRequested += CoreWebView2_ContextMenuRequested;
            core.PermissionRequested += CoreWebView2_PermissionRequested;
            core.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
            core.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested;
            core.ProcessFailed += CoreWebView2_ProcessFailed;
            core.WebMessageReceived += CoreWebView2_WebMessageReceived;

            // クイックアクセスのページから window.external.ClickItem / DropComplete を呼べるようにする
            core.AddHostObjectToScript("external", m_ScriptInterface);
            try
            {
                // Runs in every new document. When host objects are allowed, it replaces
                // window.external with the synchronous host-object proxy. A capture-phase
                // mousedown listener also posts 'ssb:mousedown' plus the button number, which
                // WebMessageReceived uses to detect middle clicks.
                await core.AddScriptToExecuteOnDocumentCreatedAsync(
                    "try { if (chrome.webview.hostObjects) { window.external = chrome.webview.hostObjects.sync.external; } } catch (e) { } "
                    + "document.addEventListener('mousedown', function (e) { chrome.webview.postMessage('ssb:mousedown' + e.button); }, true);");
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
            }

            // Cookies are added before the pending navigation below, so the first request already
            // carries them. Entries without an absolute URL or a name are skipped, and a null
            // value becomes empty text.
            if (m_Cookies != null)
            {
                foreach (var cookie in m_Cookies)
                {
                    if (cookie.Url == null || !cookie.Url.IsAbsoluteUri || string.IsNullOrEmpty(cookie.Name))
                    {
                        continue;
                    }
                    var item = core.CookieManager.CreateCookie(cookie.Name, cookie.Value ?? "", cookie.Host, cookie.Path);
                    core.CookieManager.AddOrUpdateCookie(item);
                }
                m_Cookies = null;
            }

            if (m_NewWindowArgs != null)
            {
                // 新しいウィンドウ要求：要求元のページにこのタブを新しいウィンドウとして渡す
                m_NewWindowArgs.NewWindow = core;
                // NewWindow is set before the deferral is completed, so the opener's request
                // resolves to this core. m_PendingUrl is not used for such tabs.
                m_NewWindowArgs = null;
                m_NewWindowDeferral?.Complete();
                m_NewWindowDeferral = null;
            }
            else if (!string.IsNullOrEmpty(m_PendingUrl))
            {
                // The queued URL is taken and cleared so it is navigated to only once.
                var url = m_PendingUrl;
                m_PendingUrl = null;
                NavigateUrlDirect(url);
            }
        }

        #endregion

        #region 遷移

        /// <summary>
        /// URLを正規化して遷移する。スキームが無い場合は http、ローカルパスは file URL にする。
        /// </summary>
        public override void NavigateUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            url = url.Trim();
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) && !Uri.TryCreate("http://" + url, UriKind.Absolute, out uri))
            {
                // URLでない文字列は選択中の検索エンジンで検索する
                int index = GrobalInfo.SearchEngineSelectedIndex;
                // Text that parses in neither form is searched with the selected engine. An
                // out-of-range engine index only logs a warning and navigates nowhere.
                if (index < 0 || index >= GrobalInfo.SearchEngineList.Count)
                {
                    logger.WriteWarnLog("invalid url.[{0}]", url);
                    return;
                }
                // The escaped text fills the engine's format placeholder {0}; for example, "a b"
                // is inserted as a%20b.
                uri = new Uri(string.Format(GrobalInfo.SearchEngineList[index].Url, Uri.EscapeDataString(url)));
            }
            this.BackupUrlText = uri.AbsoluteUri;
            NavigateUrlDirect(uri.AbsoluteUri);
        }

        /// <summary>
        /// 指定URLにそのまま遷移する。初期化前は初期化後まで待つ。
        /// 閉じるURLは、初期化されていなければ（一度も表示されていないタブ）その場で閉じる要求にする。
        /// </summary>
        public override void NavigateUrlDirect(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // The close URL is recorded before navigating so NavigationStarting can recognize the
            // matching about: navigation as the closing one.
            bool isClose = IsCloseUrl(url);
            if (isClose)
            {
                m_ClosingUrl = url;
            }
            var core = InnerBrowser != null ? InnerBrowser.CoreWebView2 : null;
            // Without a core no page has been loaded and no beforeunload can run, so a close
            // request closes the tab at once. Any other URL replaces the queued one.
            if (core == null)
            {
                if (isClose)
                {
                    RaiseClose(new WebpageEventArgs(url, this.MappingTabNo));
                }
                else
                {
                    m_PendingUrl = url;
                }
                return;
            }
            try
            {
                core.Navigate(url);
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                // If navigating throws, a close request still raises CloseRequested, so a failed
                // navigation never keeps the tab open.
                if (isClose)
                {
                    RaiseClose(new WebpageEventArgs(url, this.MappingTabNo));
                }
            }
        }

        private static bool IsCloseUrl(string url)
        {
            return url == BROWSER_CLOSE_URL || url == BROWSER_CLOSE_ALL_URL;
        }

        public override string GetLocationUrl()
        {
            return this.PageUrl ?? "";
        }

        public override void GoBack()
        {
            if (GetCanBack())
            {
                InnerBrowser.CoreWebView2.GoBack();
            }
        }

        public override void GoForward()
        {
            if (GetCanForward())
            {
                InnerBrowser.CoreWebView2.GoForward();
            }
        }

        public override void GoRefresh()
        {
            InnerBrowser.CoreWebView2?.Reload();
        }

        public override void GoStop()
        {
            InnerBrowser.CoreWebView2?.Stop();
            // CanStop is cleared at once rather than waiting for NavigationCompleted.
            this.CanStop = false;
        }

        public override void XButton1Click()
        {
            GoBack();
        }

        public override void XButton2Click()
        {
            GoForward();
        }

        public override bool GetCanBack()
        {
            // Returns false until initialization has produced a core, so GoBack and GoForward do
            // nothing on an uninitialized tab.
            return InnerBrowser != null && InnerBrowser.CoreWebView2 != null && InnerBrowser.CoreWebView2.CanGoBack;
        }

        public override bool GetCanForward()
        {
            return InnerBrowser != null && InnerBrowser.CoreWebView2 != null && InnerBrowser.CoreWebView2.CanGoForward;
        }

        public override void SetFocus()
        {
            InnerBrowser?.Focus();
        }

        /// <summary>
        /// タブを閉じる。isDipose が false の時（ダウンロード中）は WebView2 を残し、呼び出し側が後で破棄する。
        /// </summary>
        public override void CloseApp(bool isDipose = true)
        {
            CloseContextMenu();
            if (InnerBrowser == null)
            {
                return;
            }
            var core = InnerBrowser.CoreWebView2;
            if (core != null)
            {
                core.NavigationStarting -= CoreWebView2_NavigationStarting;
                core.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                core.SourceChanged -= CoreWebView2_SourceChanged;
                core.HistoryChanged -= CoreWebView2_HistoryChanged;
                core.DocumentTitleChanged -= CoreWebView2_DocumentTitleChanged;
                core.FaviconChanged -= CoreWebView2_FaviconChanged;
                core.StatusBarTextChanged -= CoreWebView2_StatusBarTextChanged;
                core.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                core.WindowCloseRequested -= CoreWebView2_WindowCloseRequested;
                core.ContextMenuRequested -= CoreWebView2_ContextMenuRequested;
                core.PermissionRequested -= CoreWebView2_PermissionRequested;
                core.ServerCertificateErrorDetected -= CoreWebView2_ServerCertificateErrorDetected;
                core.BasicAuthenticationRequested -= CoreWebView2_BasicAuthenticationRequested;
                core.ProcessFailed -= CoreWebView2_ProcessFailed;
                core.WebMessageReceived -= CoreWebView2_WebMessageReceived;
            }
            // When the tab is not disposed, DownloadStarting stays attached, so the kept WebView2
            // still hands new downloads to DownloadManager.
            if (isDipose)
            {
                if (core != null)
                {
                    core.DownloadStarting -= CoreWebView2_DownloadStarting;
                }
                m_ScriptInterface.Dispose();
                InnerBrowser.Dispose();
            }
        }

        #endregion

        #region ページ情報

        /// <summary>
        /// 表示中のページの文字コード（document.characterSet、読み込み完了時に取得）
        /// </summary>
        public string GetPageEncoding()
        {
            return m_PageEncoding;
        }

        /// <summary>
        /// PDFを表示しているかどうか
        /// </summary>
        public bool IsPdfView()
        {
            if (string.Equals(m_ContentType, "application/pdf", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            Uri uri;
            return Uri.TryCreate(this.PageUrl, UriKind.Absolute, out uri)
                && string.Equals(Path.GetExtension(uri.AbsolutePath), ".pdf", StringComparison.OrdinalIgnoreCase);
        }

        public double GetBrowserZoomRatio()
        {
            return InnerBrowser.ZoomFactor;
        }

        /// <summary>
        /// Zero and negative ratios are ignored; a ratio of 1.0 is 100%.
        /// </summary>
        public void SetBrowserZoomRatio(double ratio)
        {
            if (ratio > 0)
            {
                InnerBrowser.ZoomFactor = ratio;
            }
        }

        /// <summary>
        /// スクリプトを実行し、結果を JSON 文字列で返す（文字列の結果は引用符付き）。
        /// 配列の各要素は順に実行される一つのスクリプトとして扱う。
        /// </summary>
        public async Task<string> InvokScript(string[] args)
        {
            var core = InnerBrowser != null ? InnerBrowser.CoreWebView2 : null;
            if (core == null || args == null || args.Length == 0)
            {
                // Returns empty text, not JSON, when there is no core, no script or an error.
                return "";
            }
            try
            {
                // The parts are joined with a semicolon and a newline, and the value of the last
                // statement is returned. For example, ["a=1", "a+1"] runs a=1; then a+1 and yields
                // 2.
                return await core.ExecuteScriptAsync(string.Join(";\n", args));
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 非表示のタブを休止する（表示中のタブは休止できない）
        /// </summary>
        public async Task SuspendAsync()
        {
            var core = InnerBrowser != null ? InnerBrowser.CoreWebView2 : null;
            // WebView2 does not suspend a visible control, so visible tabs and tabs already
            // suspended are skipped without calling it.
            if (core == null || core.IsSuspended || InnerBrowser.IsVisible)
            {
                return;
            }
            try
            {
                await core.TrySuspendAsync();
            }
            catch (Exception ex)
            {
                logger.WriteWarnLog(ex.Message);
            }
        }

        public void Resume()
        {
            var core = InnerBrowser != null ? InnerBrowser.CoreWebView2 : null;
            if (core != null && core.IsSuspended)
            {
                core.Resume();
            }
        }

        /// <summary>
        /// 閲覧履歴（戻る／進む）を消去する
        /// </summary>
        public async void DeleteAllBrowserHistory()
        {
            var core = InnerBrowser != null ? InnerBrowser.CoreWebView2 : null;
            if (core == null)
            {
                return;
            }
            try
            {
                // The DevTools command Page.resetNavigationHistory empties the back/forward list
                // of this WebView2.
                await core.CallDevToolsProtocolMethodAsync("Page.resetNavigationHistory", "{}");
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
            }
            // The flags are read again even after a failed command, so the toolbar matches
            // whatever history remains.
            this.CanBack = GetCanBack();
            this.CanForward = GetCanForward();
        }

        /// <summary>
        /// ダウンロードのためだけに開かれた空白タブ（新規ウィンドウ要求で開かれ、ページを表示していない）を閉じる
        /// </summary>
        public void CheckBlankClose()
        {
            // PrepareClosing also keeps a second call from queueing another close.
            if (!this.IsCreatedByNewWindowEvent || this.PrepareClosing)
            {
                return;
            }
            // A new-window tab whose URL is still empty or about:blank has never shown a page.
            if (string.IsNullOrEmpty(this.PageUrl) || this.PageUrl == "about:blank")
            {
                var e = new WebpageEventArgs(this.PageUrl, this.MappingTabNo);
                e.IsDlClose = true;
                // ダウンロード開始の通知が終わってから閉じる
                this.PrepareClosing = true;
                // PrepareClosing is set before the close is queued, so calls made in the meantime
                // already see the tab as closing.
                Dispatcher.BeginInvoke(new Action(() => RaiseClose(e)));
            }
        }

        /// <summary>
        /// 表示中のページのサーバー証明書を表示する
        /// </summary>
        public void ShowCertificateDialog()
        {
            if (m_Certificate == null)
            {
                return;
            }
            // Passing m_OwnerHandle parents the certificate dialog to the owner window.
            X509Certificate2UI.DisplayCertificate(m_Certificate, m_OwnerHandle);
        }

        #endregion

        #region コンテキストメニュー

        public void CloseContextMenu()
        {
            if (m_ContextMenu != null && m_ContextMenu.IsOpen)
            {
                m_ContextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// リンクは独自メニュー（新しいタブ／ウィンドウで開く、URLのコピー）、それ以外は既定のメニュー
        /// </summary>
        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            var target = e.ContextMenuTarget;
            // Without a link, Handled stays false and WebView2 shows its own default menu.
            if (!target.HasLinkUri)
            {
                return;
            }
            string link = target.LinkUri;
            e.Handled = true;
            // A menu still open from an earlier right-click is closed before m_ContextMenu is
            // replaced.
            CloseContextMenu();

            var menu = new ContextMenu();
            AddMenuItem(menu, Properties.Resources.ctxOpenNewTab, () => OnOpenNewTab(new OpenNewTabEventArgs(AppType.Browser, link, true, true)));
            AddMenuItem(menu, Properties.Resources.ctxOpenInNewWindow, () => OnOpenNewWindow(new WebpageLoadingEventArgs(link, this.MappingTabNo)));
            AddMenuItem(menu, Properties.Resources.ctxCopyUrl, () => SysUtil.TrySetObjectToClipboad(link));

            // e.Location は WebView2 の左上からの物理ピクセル
            var dpi = VisualTreeHelper.GetDpi(this);
            menu.PlacementTarget = InnerBrowser;
            menu.Placement = PlacementMode.Relative;
            // Example: at 150% scaling (DpiScaleX 1.5), a click 300 physical pixels from the left
            // edge is placed 200 device-independent units from it.
            menu.HorizontalOffset = e.Location.X / dpi.DpiScaleX;
            menu.VerticalOffset = e.Location.Y / dpi.DpiScaleY;
            m_ContextMenu = menu;
            menu.IsOpen = true;
        }

        private static void AddMenuItem(ContextMenu menu, string header, Action action)
        {
            var item = new MenuItem();
            item.Header = header;
            // Each item's lambda captures its own action, so every handler keeps the link from
            // this request.
            item.Click += (s, e) => action();
            menu.Items.Add(item);
        }

        #endregion

        #region WebView2 のイベント

        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            CloseContextMenu();
            // While a close is pending, an about: navigation is treated as the closing one and its
            // id is recorded. Nothing else runs for it, so the host gets no loading event for the
            // blank page.
            if (m_ClosingUrl != null)
            {
                if (e.Uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
                {
                    m_IsClosingNavigation = true;
                    m_ClosingNavigationId = e.NavigationId;
                    return;
                }
                // 閉じる前に別の遷移が始まった
                m_ClosingUrl = null;
            }
            // Host-object access is reset on every top-level navigation, so leaving the
            // quick-access page removes ScriptInterface from the next page.
            var core = InnerBrowser.CoreWebView2;

            // クイックアクセスのページだけが ScriptInterface を呼べる
            core.Settings.AreHostObjectsAllowed = IsQuickAccessUrl(e.Uri);

            // URL別のユーザーエージェント（前方一致）
            string ua = GrobalInfo.DefaultUserAgent;
            if (GrobalInfo.UaChangeList != null)
            {
                // The first entry whose key is a prefix of the URL wins. A matching key is never
                // empty, so a non-null Key marks a match; otherwise the default agent is kept.
                var change = GrobalInfo.UaChangeList.FirstOrDefault(p => !string.IsNullOrEmpty(p.Key) && e.Uri.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase));
                if (change.Key != null)
                {
                    ua = change.Value;
                }
            }
            if (!string.IsNullOrEmpty(ua))
            {
                // The setting is written only when it differs. The header makes this very request
                // carry the chosen agent, while the setting covers the page's later requests.
                if (core.Settings.UserAgent != ua)
                {
                    core.Settings.UserAgent = ua;
                }
                e.RequestHeaders.SetHeader("User-Agent", ua);
            }

            // Cleared per navigation so that an earlier certificate error does not mark the new
            // page as untrusted.
            m_CertError = false;
            this.CanStop = true;
            OnWebpageLoading(new WebpageLoadingEventArgs(e.Uri, this.MappingTabNo));
        }

        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The closing navigation ends here. Success means beforeunload allowed leaving the
            // page, so the tab is closed. No loading state or page info is updated for this
            // navigation.
            if (m_IsClosingNavigation && e.NavigationId == m_ClosingNavigationId)
            {
                m_IsClosingNavigation = false;
                if (e.IsSuccess)
                {
                    RaiseClose(new WebpageEventArgs(m_ClosingUrl, this.MappingTabNo));
                }
                else
                {
                    // beforeunload で閉じるのがキャンセルされた
                    m_ClosingUrl = null;
                }
                return;
            }

            var core = InnerBrowser.CoreWebView2;
            this.CanStop = false;
            this.CanBack = core.CanGoBack;
            this.CanForward = core.CanGoForward;
            this.PageUrl = core.Source;
            this.PageTitle = core.DocumentTitle;

            Uri uri;
            // IsSecure needs both an https URL and a successful load. IsTrustSite is null for
            // pages that are not secure, and false when a certificate error was reported during
            // this navigation.
            bool isHttps = Uri.TryCreate(this.PageUrl, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps;
            this.IsSecure = isHttps && e.IsSuccess;
            this.IsTrustSite = this.IsSecure ? !m_CertError : (bool?)null;
            // Certificate and page info are awaited before WebpageLoaded is raised, so handlers
            // read values for the new page.
            await UpdateCertificateAsync(core, this.IsSecure ? uri : null);
            await UpdatePageInfoAsync(core, e.IsSuccess);

            var args = new WebpageLoadedEventArgs(this.PageTitle, this.PageUrl, m_Favicon, this.MappingTabNo, true);
            // uri is null when PageUrl is not an absolute URL.
            args.EventFireUrl = uri;
            OnWebpageLoaded(args);
        }

        /// <summary>
        /// 文字コード、文書の種類、フォーム認証の要素（SsoData）を読み込み完了時に取得する
        /// </summary>
        private async Task UpdatePageInfoAsync(CoreWebView2 core, bool isSuccess)
        {
            // Values are cleared first, so a failed load or a failed script leaves them empty
            // rather than showing the previous page's values.
            m_PageEncoding = "";
            m_ContentType = "";
            this.SsoData = null;
            if (!isSuccess)
            {
                return;
            }
            try
            {
                // ExecuteScriptAsync returns JSON, so the two-element array decodes straight to
                // string[].
                var info = JsonText.FromJson<string[]>(await core.ExecuteScriptAsync("[document.characterSet, document.contentType]"));
                if (info != null && info.Length == 2)
                {
                    m_PageEncoding = info[0] ?? "";
                    m_ContentType = info[1] ?? "";
                }
                // Prefixing '' turns the function's result into a string, so the returned JSON is
                // a quoted string. It is decoded once to get the text, and non-empty text is
                // decoded again as SSOData.
                var form = JsonText.FromJson<string>(await core.ExecuteScriptAsync("'' + (function(){" + WpfCommonLib.Script.GET_FORM_HAS_PASS_SCRIPT + "})()"));
                if (!string.IsNullOrEmpty(form))
                {
                    this.SsoData = JsonText.FromJson<SSOData>(form);
                }
            }
            catch (Exception ex)
            {
                logger.WriteWarnLog(ex.Message);
            }
        }

        /// <summary>
        /// HTTPS のページのサーバー証明書を DevTools から取得し、証明書情報を更新する
        /// </summary>
        private async Task UpdateCertificateAsync(CoreWebView2 core, Uri uri)
        {
            m_Certificate = null;
            this.CertInfoSiteName = "";
            this.CertInfoIssureName = "";
            if (uri == null)
            {
                return;
            }
            try
            {
                string origin = uri.GetLeftPart(UriPartial.Authority);
                var res = JsonText.FromJson<CertificateResponse>(await core.CallDevToolsProtocolMethodAsync("Network.getCertificate", "{\"origin\":" + JsonText.ToJson(origin) + "}"));
                if (res != null && res.TableNames != null && res.TableNames.Length > 0)
                {
                    // The first base64 entry of tableNames is decoded from DER into the
                    // certificate kept for the dialog. The subject and issuer simple names come
                    // from GetNameInfo with false and true.
                    m_Certificate = new X509Certificate2(Convert.FromBase64String(res.TableNames[0]));
                    this.CertInfoSiteName = m_Certificate.GetNameInfo(X509NameType.SimpleName, false);
                    this.CertInfoIssureName = m_Certificate.GetNameInfo(X509NameType.SimpleName, true);
                }
            }
            catch (Exception ex)
            {
                logger.WriteWarnLog(ex.Message);
            }
        }

        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            // Same-document changes such as fragment or history updates arrive here rather than
            // through NavigationCompleted; this keeps PageUrl current.
            if (m_ClosingUrl != null)
            {
                return;
            }
            this.PageUrl = InnerBrowser.CoreWebView2.Source;
        }

        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
            this.CanBack = GetCanBack();
            this.CanForward = GetCanForward();
        }

        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {
            if (m_ClosingUrl != null)
            {
                return;
            }
            this.PageTitle = InnerBrowser.CoreWebView2.DocumentTitle;
            OnTitleChanged(new WebpageLoadedEventArgs(this.PageTitle, this.PageUrl, m_Favicon, this.MappingTabNo, true));
        }

        private async void CoreWebView2_FaviconChanged(object sender, object e)
        {
            var core = InnerBrowser.CoreWebView2;
            BitmapImage image = null;
            try
            {
                // With no FaviconUri, the image stays null, so m_Favicon is reset and the previous
                // icon is not reused.
                if (!string.IsNullOrEmpty(core.FaviconUri))
                {
                    using (var stream = await core.GetFaviconAsync(CoreWebView2FaviconImageFormat.Png))
                    {
                        if (stream != null && stream.Length > 0)
                        {
                            image = new BitmapImage();
                            image.BeginInit();
                            // OnLoad reads the whole stream during EndInit, so the using block may
                            // dispose the stream afterwards. Freeze makes the image immutable and
                            // usable from other threads.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.StreamSource = stream;
                            image.EndInit();
                            image.Freeze();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteWarnLog(ex.Message);
                image = null;
            }
            m_Favicon = image;
            // m_Favicon is updated even while closing, but the tab display is not refreshed then.
            if (m_ClosingUrl == null)
            {
                OnTitleChanged(new WebpageLoadedEventArgs(this.PageTitle, this.PageUrl, m_Favicon, this.MappingTabNo, true));
            }
        }

        private void CoreWebView2_StatusBarTextChanged(object sender, object e)
        {
            OnStatusTextChanged(new StatusTextChangedEventArgs(InnerBrowser.CoreWebView2.StatusBarText, this.MappingTabNo));
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // 中クリックのリンクは設定（MouseMiddleClickOpenActive）に従って前面か背面のタブで開く
            var args = new OpenNewTabEventArgs(AppType.Browser, e.Uri, !m_MiddleClicked || GrobalInfo.MouseMiddleClickOpenActive, e.IsUserInitiated);
            // m_MiddleClicked holds the button of the latest mousedown the page posted. A request
            // made without a new click therefore uses whatever button was pressed last.
            args.IsCreatedByNewWindowEvent = true;
            // 受け手がいなければこのタブで開く
            args.ShowSameBrowser = OpenNewTab == null;
            // Setting Handled without assigning NewWindow stops WebView2 from opening its own
            // popup, and the URL opens in this tab instead.
            if (args.ShowSameBrowser)
            {
                e.Handled = true;
                NavigateUrlDirect(e.Uri);
                return;
            }
            args.Args = e;
            // The deferral keeps the opener waiting until the new tab's InitializeBrowser sets
            // NewWindow and completes it. If initialization fails, the deferral is completed
            // without a window.
            args.Deferral = e.GetDeferral();
            OnOpenNewTab(args);
        }

        /// <summary>
        /// ページで押されたマウスボタン（ドキュメント作成時のスクリプトが送る）。中ボタンなら次の新しいウィンドウ要求は中クリック。
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // DOM button 1 is the middle button. Any other button or message sets the flag back to
            // false.
            m_MiddleClicked = e.TryGetWebMessageAsString() == "ssb:mousedown1";
        }

        private void CoreWebView2_WindowCloseRequested(object sender, object e)
        {
            // Raised when page script calls window.close(). The tab closes with its current URL,
            // without the about:blank closing navigation.
            RaiseClose(new WebpageEventArgs(this.PageUrl, this.MappingTabNo));
        }

        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            DownloadManager.StartDownload(this, e);
        }

        /// <summary>
        /// カメラ・マイク等の許可要求。ページごとの回答を保存し、未回答なら確認する。
        /// </summary>
        private void CoreWebView2_PermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            string kindText = GetPermissionText(e.PermissionKind);
            if (kindText == null)
            {
                // 対応しない種類は既定の動作
                return;
            }
            var db = GetPermissionDatabase();
            var state = CoreWebView2PermissionState.Default;
            try
            {
                if (db != null)
                {
                    state = db.GetPermission(e.Uri, e.PermissionKind);
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
            }
            // A stored Allow or Deny is applied without asking. Default means there is no stored
            // answer yet or no database.
            if (state != CoreWebView2PermissionState.Default)
            {
                e.State = state;
                return;
            }

            // The deferral lets this handler return while the prompt runs later on the dispatcher.
            // The finally block completes it even if the dialog or saving throws.
            var deferral = e.GetDeferral();
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    Uri uri;
                    string origin = (Uri.TryCreate(e.Uri, UriKind.Absolute, out uri) && !uri.IsFile) ? uri.Host : Properties.Resources.permissionRequestThisFile;
                    var result = MessageBox.Show(Window.GetWindow(this), string.Format(Properties.Resources.permissionRequest, origin, kindText),
                        Properties.Resources.dlgComTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    e.State = result == MessageBoxResult.Yes ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny;
                    if (db != null)
                    {
                        // The answer is stored with the page URI and kind, and the GetPermission
                        // lookup above consults it for later requests.
                        db.SetPermission(e.Uri, e.PermissionKind, e.State);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                }
                finally
                {
                    deferral.Complete();
                }
            });
        }

        private static string GetPermissionText(CoreWebView2PermissionKind kind)
        {
            switch (kind)
            {
                case CoreWebView2PermissionKind.Microphone: return Properties.Resources.permissionRequestMicrophone;
                case CoreWebView2PermissionKind.Camera: return Properties.Resources.permissionRequestCamera;
                case CoreWebView2PermissionKind.Geolocation: return Properties.Resources.permissionRequestGeolocation;
                case CoreWebView2PermissionKind.Notifications: return Properties.Resources.permissionRequestNotifications;
                case CoreWebView2PermissionKind.OtherSensors: return Properties.Resources.permissionRequestOtherSensors;
                case CoreWebView2PermissionKind.ClipboardRead: return Properties.Resources.permissionRequestClipboardRead;
                default: return null;
            }
        }

        private static PermissionDatabase GetPermissionDatabase()
        {
            if (s_PermissionDb == null)
            {
                string dir = GrobalSettingInfo.GetInstance().Webview2DirPath;
                // Without a data folder no database is created and nothing is cached. The check
                // repeats on each request, and every prompt's answer goes unsaved.
                if (string.IsNullOrEmpty(dir))
                {
                    return null;
                }
                s_PermissionDb = new PermissionDatabase(Path.Combine(dir, "Permissions.db"));
            }
            return s_PermissionDb;
        }

        /// <summary>
        /// 証明書エラー：既定のエラーページのまま。利用者が続行して表示されたページは信頼しないサイトとする。
        /// </summary>
        private void CoreWebView2_ServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            logger.WriteWarnLog("Certificate error.[{0}][{1}]", e.ErrorStatus.ToString(), e.RequestUri);
            // Only the flag changes here; NavigationCompleted turns it into IsTrustSite false for
            // the page.
            m_CertError = true;
        }

        /// <summary>
        /// Basic 認証（プロキシを含む）：ユーザーIDとパスワードを入力させる
        /// </summary>
        private void CoreWebView2_BasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {
            // The deferral plus InvokeAsync lets the modal dialog run after the event returns. The
            // request waits until the finally block completes the deferral.
            var deferral = e.GetDeferral();
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    var dlg = new AuthInputDialog(false);
                    dlg.Owner = Window.GetWindow(this);
                    dlg.WindowStartupLocation = dlg.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                    dlg.SetUrl(e.Uri);
                    dlg.ShowDialog();
                    if (dlg.WindowResult == true)
                    {
                        e.Response.UserName = dlg.UserId;
                        e.Response.Password = dlg.Password;
                    }
                    else
                    {
                        // Closing the dialog without OK cancels authentication rather than sending
                        // empty credentials.
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    e.Cancel = true;
                }
                finally
                {
                    deferral.Complete();
                }
            });
        }

        /// <summary>
        /// ブラウザプロセスが終了した場合はタブを閉じる要求
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            logger.WriteErrorLog("ProcessFailed.[{0}]", e.ProcessFailedKind.ToString());
            // Only the exit of the browser process closes the tab; other failure kinds are only
            // logged.
            if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited)
            {
                var args = new WebpageEventArgs(this.PageUrl, this.MappingTabNo);
                args.IsProcessFailed = true;
                RaiseClose(args);
            }
        }

        private void InnerBrowser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifier test is exact, so Ctrl+Shift+O does not count. The flag is only set
            // here and is never reset in this class.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.O)
            {
                isPressCtrl = true;
            }
        }

        #endregion

        #region ScriptInterface から

        public void QuickAccessExecRaised(string url)
        {
            QuickAccessExec?.Invoke(this, new QuickAccessExecEventArgs(url));
        }

        public void QuickAccessDropCompleteRaised(int st, int ed)
        {
            QuickAccessDropComplete?.Invoke(this, new QuickAccessDropCompleteEventArgs(st, ed));
        }

        /// <summary>
        /// クイックアクセスのページ（QuickAccessDirPath の下のファイル）か
        /// </summary>
        public static bool IsQuickAccessUrl(string url)
        {
            Uri uri;
            string dir = GrobalSettingInfo.GetInstance().QuickAccessDirPath;
            return !string.IsNullOrEmpty(dir) && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile
                && uri.LocalPath.StartsWith(dir, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region イベント発生

        private void RaiseClose(WebpageEventArgs e)
        {
            // PrepareClosing is set before the handlers run, so CheckBlankClose and the handlers
            // already see the tab as closing.
            this.PrepareClosing = true;
            CloseRequested?.Invoke(this, e);
        }

        protected virtual void OnWebpageLoading(WebpageLoadingEventArgs e)
        {
            WebpageLoading?.Invoke(this, e);
        }

        protected virtual void OnWebpageLoaded(WebpageLoadedEventArgs e)
        {
            WebpageLoaded?.Invoke(this, e);
        }

        protected virtual void OnTitleChanged(WebpageLoadedEventArgs e)
        {
            TitleChanged?.Invoke(this, e);
        }

        protected virtual void OnStatusTextChanged(StatusTextChangedEventArgs e)
        {
            StatusTextChanged?.Invoke(this, e);
        }

        protected virtual void OnOpenNewTab(OpenNewTabEventArgs e)
        {
            OpenNewTab?.Invoke(this, e);
        }

        protected virtual void OnOpenNewWindow(WebpageLoadingEventArgs e)
        {
            OpenNewWindow?.Invoke(this, e);
        }

        #endregion

        #region JSON

        /// <summary>
        /// DevTools の Network.getCertificate の結果（DER をBase64にした証明書の並び）
        /// </summary>
        [DataContract]
        private class CertificateResponse
        {
            /// <summary>
            /// Maps the JSON member tableNames onto TableNames when the DevTools reply is decoded.
            /// </summary>
            [DataMember(Name = "tableNames")]
            public string[] TableNames { get; set; }
        }

        #endregion
    }
}
