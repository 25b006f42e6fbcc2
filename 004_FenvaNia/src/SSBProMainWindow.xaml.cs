/*
 * Drives the main browser window by subscribing to requests raised by whatever view model becomes
 * its DataContext and turning them into changes on the address bar, the status tooltip and the
 * security colouring, while most button and menu clicks are relayed back to MainWindowViewModel.
 * Window geometry is restored in SourceInitialized from GrobalInfo.InitPos or saved settings and
 * written back during Closing, which cancels itself on each pass while the view model closes tabs
 * and saves or deletes cookies, then closes the window again. Download and message notifications
 * share two popups whose text, Tag and five-second timers are set by the Show methods and checked
 * by the keyboard shortcut handlers. Short BackgroundWorker sleeps defer focus changes and menu
 * opening until rendering has caught up. Bookmark bar items are reordered by drag and drop, with
 * PreviewMouseMove, QueryContinueDrag and DragOver sharing the drag fields and adorners declared
 * in that region.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dragablz;
using SecureBrowserUserControl;
using WpfCommonLib;
using FenvaNia.Properties;
using System.Windows.Interop;
using Microsoft.Win32;
using Microsoft.Windows.Themes;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using Drawing = System.Drawing;
using System.Windows.Shapes;
using System.Security.Permissions;

namespace FenvaNia
{
    /// <summary>
    /// SSBProMainWindow.xaml の説明
    /// </summary>
    public partial class SSBProMainWindow : WindowBase, IComponentConnector, IStyleConnector
    {
        //http://www.pinvoke.net/default.aspx/dwmapi.DwmExtendFrameIntoClientArea
        [DllImport("DwmApi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);
        /// <summary>
        /// Passed by reference to DwmExtendFrameIntoClientArea; sequential layout keeps the four
        /// ints in the order the native call reads them. The Loaded and theme-change handlers fill
        /// them in device pixels, scaled from 96 DPI.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            public int cxLeftWidth;      // width of left border that retains its size
            public int cxRightWidth;     // width of right border that retains its size
            public int cyTopHeight;      // height of top border that retains its size
            public int cyBottomHeight;   // height of bottom border that retains its size
        };

        /// <summary>
        /// すべてのウィンドウを閉じて処理を終了する場合true
        /// </summary>
        public bool IsFinal = false;
        /// <summary>
        /// すべてのウィンドウを強制終了する場合はtrue
        /// </summary>
        public bool IsForceShutdoun = false;
        /// <summary>
        /// タブの×ボタンから呼び出された場合
        /// </summary>
        public bool IsTabBtnClose = false;
        /// <summary>
        /// Shared settings singleton. Its QuickAccessDirPath, OsVersion, InitPos and permission
        /// flags decide what the address bar may show, whether the DWM frame is extended, and which
        /// shortcut keys do anything.
        /// </summary>
        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// Looked up by name inside the toolbar template in ContentRendered, so it is null until
        /// the window has first rendered; MouseWatcher_Tick checks for null before using it to open
        /// the overflow panel during a drag.
        /// </summary>
        private ToggleButton OverflowButton = null;
        /// <summary>
        /// Found by name in the toolbar template together with OverflowButton once content has
        /// rendered.
        /// </summary>
        private Popup OverflowPopup = null;

        /// <summary>
        /// Activated reacts only when this is true and the window is visible, calling
        /// SetSSDApp(true) on the view model.
        /// </summary>
        public bool IsInit = false;

        /// <summary>
        /// Holds the IME state captured when either submenu opens, so the matching SubmenuClosed
        /// handler can restore it after input was switched off; both menus share this one slot.
        /// </summary>
        public InputMethodState BackupImeState
        {
            get;
            set;
        }
        private bool _imeFlag = false;
        /// <summary>
        /// Overrides WindowBase to hand out dpMain as this window's root panel.
        /// </summary>
        public override FrameworkElement GetPanel()
        {
            return dpMain;
        }
        private Logger logger = Logger.Instance;

        /// <summary>
        /// Used by the status text handler so the tooltip only opens while this window is the
        /// foreground window.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Single reusable worker: after the address text is replaced it waits briefly and then
        /// moves the caret and scroll position back to the start. Its handlers are attached once in
        /// the constructor and IsBusy is checked before each start, so overlapping location changes
        /// never run it twice at once.
        /// </summary>
        private BackgroundWorker m_AddresSetter = new BackgroundWorker();

        /// <summary>
        /// ダウンロード通知の音声読み上げ用ID
        /// </summary>
        private string DLNotifyGUID = "9B35D31E - 6CC4 - 442D - 87D3 - EEC4EC3E6B7E";

        /// <summary>
        /// Makes this window the application's main window and subscribes to DataContextChanged,
        /// which is where all view-model requests get hooked up. The address worker's handlers are
        /// attached here once so every later RunWorkerAsync reuses them.
        /// </summary>
        public SSBProMainWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.

            System.Windows.Application.Current.MainWindow = this;

            this.DataContextChanged += OnDataContextChanged;

            m_AddresSetter.DoWork += new System.ComponentModel.DoWorkEventHandler(m_AddresSetter_DoWork);
            m_AddresSetter.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(m_AddresSetter_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on the UI thread after the delay in DoWork, by which time the new address text has
        /// been laid out; it moves the caret to the document start and scrolls home so a long
        /// address shows its beginning instead of its end.
        /// </summary>
        private void m_AddresSetter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.txtAddress.CaretPosition = this.txtAddress.Document.ContentStart;
            this.txtAddress.ScrollToHome();
            this.txtAddress.UpdateLayout();
        }

        /// <summary>
        /// Loops ten times (i = 0, 10, 20 … 90), each time calling DoEvents and sleeping 10 ms,
        /// which gives a delay of roughly 100 ms before the completed handler runs.
        /// </summary>
        private void m_AddresSetter_DoWork(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < 100; i = i + 10)
            {
                DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Checks the new DataContext against each of the four request interfaces independently, so
        /// a single view model implementing all of them gets all four handlers. Values that
        /// implement none of them are ignored without error.
        /// </summary>
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var control = e.NewValue as IRequestControlFocusViewModel;
            if (control != null)
            {
                control.RequestControlFocus += SSBProMainWindow_RequestControlFocus;
            }

            var location = e.NewValue as IRequestLocationChangedViewModel;
            if (location != null)
            {
                location.RequestLocationChanged += SSBProMainWindow_RequestLocationChanged;
            }

            var staText = e.NewValue as IRequestStatusTextChangedViewModel;
            if (staText != null)
            {
                staText.RequestStatusTextChanged += SSBProMainWindow_RequestStatusTextChanged;
            }

            var stateChang = e.NewValue as IRequestSecurityStateChangeViewModel;
            if (stateChang != null)
            {
                stateChang.RequestSecurityStateChanged += SSBProMainWindow_RequestSecurityStateChanged;
            }
        }

        /// <summary>
        /// Shows the requested status text in the ttStatusText tooltip. It opens only when the
        /// window is not Topmost, has a handle, is the foreground window and the text is non-empty;
        /// otherwise it closes. Absolute URIs pointing inside GrobalInfo.QuickAccessDirPath are
        /// hidden, and so is 'javascript:void(0)' while the current page itself lies in that
        /// folder.
        /// </summary>
        private void SSBProMainWindow_RequestStatusTextChanged(object sender, RequestStatusTextChangedEventArgs e)
        {
            IntPtr forwindow = GetForegroundWindow();

            if (this.Topmost == false
                && this.WindowHandle != System.IntPtr.Zero
                && string.IsNullOrEmpty(e.StatusText) == false
                && forwindow == this.WindowHandle)
            {
                MainWindowViewModel vm = sender as MainWindowViewModel;
                if (vm != null)
                {
                    Uri path;
                    // Relative text skips this check. For an absolute URI the local path is
                    // normalised with GetFullPath and compared by substring against the data
                    // folder; a match closes the tooltip and clears its text. Exceptions from path
                    // conversion are swallowed, so unusual URIs fall through to the normal
                    // display.
                    if (Uri.TryCreate(e.StatusText, UriKind.RelativeOrAbsolute, out path)
                       && path.IsAbsoluteUri)
                    {
                        try
                        {
                            string localPath = System.IO.Path.GetFullPath(path.LocalPath);
                            if (!string.IsNullOrEmpty(localPath)
                                && localPath.Contains(GrobalInfo.QuickAccessDirPath))
                            {//データフォルダへのアクセスは閉じる
                                this.ttStatusText.IsOpen = false;
                                this.tbStatusText.Text = "";
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Second check based on the active tab's page URL rather than the status text:
                    // when that page lies in the data folder, a status of exactly
                    // 'javascript:void(0)' is suppressed, while any other status still falls
                    // through to the display below.
                    BrowserControl control = vm.ActiveAppHost as BrowserControl;
                    if (control != null && string.IsNullOrEmpty(control.PageUrl) == false)
                    {
                        path = null;
                        //URI変換
                        if (Uri.TryCreate(control.PageUrl, UriKind.RelativeOrAbsolute, out path)
                           && path.IsAbsoluteUri)
                        {
                            try
                            {
                                string localPath = System.IO.Path.GetFullPath(path.LocalPath);
                                if (!string.IsNullOrEmpty(localPath)
                                    && localPath.Contains(GrobalInfo.QuickAccessDirPath)
                                    && e.StatusText == "javascript:void(0)")
                                {//データフォルダ内＋JavaScriptは閉じる
                                    this.ttStatusText.IsOpen = false;
                                    this.tbStatusText.Text = "";
                                    return;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // The fixed statuses listed here, and any text containing about:blank, close the
                // tooltip instead of showing it.
                if (e.StatusText != "完了"
                    && e.StatusText != "ページが表示されました"
                    && e.StatusText != "Done"
                    && !e.StatusText.Contains("about:blank"))
                {
                    // Caps the tooltip at 90% of the view area: an ActualWidth of 1000 gives 1000
                    // - 100 = 900. The result is negative only if ActualWidth itself is negative,
                    // in which case the raw width is used.
                    double maxwidth = this.spViewArea.ActualWidth - (this.spViewArea.ActualWidth / 10);
                    if (maxwidth < 0)
                    {
                        maxwidth = this.spViewArea.ActualWidth;
                    }
                    this.ttStatusText.MaxWidth = maxwidth;
                    this.tbStatusText.Text = e.StatusText;
                    this.ttStatusText.IsOpen = true;
                }
                else
                {
                    this.ttStatusText.IsOpen = false;
                }
            }
            else
            {
                this.ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// Focuses the window first; only for the address box is further work deferred through a
        /// worker that sleeps 50 ms so the focus change has settled. Any other control type gets
        /// window focus only.
        /// </summary>
        private void SSBProMainWindow_RequestControlFocus(object sender, RequestControlFocusEventArgs e)
        {
            this.Focus();

            if (e.FocusedControlType == typeof(CustomAddressTextbox))
            {
                BackgroundWorker fcWorker = new BackgroundWorker();
                fcWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.fcWorker_DoWork);
                fcWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.fcWorker_RunWorkerCompleted);
                fcWorker.RunWorkerAsync(e.FocusedControlType);
            }
        }

        /// <summary>
        /// Passes the requested control type through to the completed handler unchanged after a 50
        /// ms wait.
        /// </summary>
        private void fcWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = e.Argument;
            Thread.Sleep(50);
        }

        /// <summary>
        /// If focus is already inside the address box, all of its text is selected; otherwise
        /// keyboard focus is moved into it without selecting, so a second request then selects the
        /// text.
        /// </summary>
        private void fcWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((Type)e.Result == typeof(CustomAddressTextbox))
            {
                if (this.txtAddress.IsKeyboardFocusWithin || this.txtAddress.IsFocused)
                {//配下にフォーカスある場合のみ全選択
                    this.txtAddress.SelectAllText();
                }
                else
                {//配下にフォーカスあるように制御
                    Keyboard.Focus(this.txtAddress);
                }
            }
        }

        /// <summary>
        /// Writes a new location into the address box. The location is URL-decoded with the
        /// encoding SysUtil.GetEnc picks, then compared with the box's current text so an unchanged
        /// address is not rewritten and the caret is left alone. Decoded file URLs are shortened to
        /// a file name, and any change restarts the scroll-to-start worker.
        /// </summary>
        private void SSBProMainWindow_RequestLocationChanged(object sender, RequestLocationChangedEventArgs e)
        {
            var textRange = new TextRange(this.txtAddress.Document.ContentStart, this.txtAddress.Document.ContentEnd);
            if (textRange != null)
            {
                string displayUrl = "";
                try
                {
                    // Only locations without percent-encoded reserved characters are decoded. If
                    // the location contains any of them, displayUrl stays empty and the address bar
                    // shows the raw location unchanged.
                    if (!Regex.IsMatch(e.Location, "%3A|%2F|%3F|%23|%5B|%5D|%40|%26|%21|%24|%26|%27|%28|%29|%2A|%2B|%2C|%3B|%3D"))
                    {
                        // If GetEnc or UrlDecode throws, the empty catch below leaves displayUrl
                        // empty, so the raw location is shown instead.
                        Encoding enc = SysUtil.GetEnc(e.Location);
                        displayUrl = HttpUtility.UrlDecode(e.Location, enc);
                    }
                }
                catch
                {
                }

                string strLocation = textRange.Text.Replace("\r", "").Replace("\n", "");
                if (string.Compare(string.IsNullOrEmpty(displayUrl) ? e.Location : displayUrl, strLocation, false) == 0)
                {//同じなら終わり
                    return;
                }
                if (string.IsNullOrEmpty(displayUrl))
                {
                    //ローカルファイルでなければ、
                    textRange.Text = e.Location;
                }
                else
                {
                    if (displayUrl.StartsWith("file://"))
                    {
                        //エクスプローラ上はファイル名のみ表示しておく
                        try
                        {
                            Uri path;
                            if (Uri.TryCreate(displayUrl, UriKind.RelativeOrAbsolute, out path))
                            {
                                string localPath = System.IO.Path.GetFullPath(path.LocalPath);
                                if (!string.IsNullOrEmpty(localPath)
                                    && localPath.Contains(GrobalInfo.QuickAccessDirPath))
                                {//データフォルダネットワークパスへのアクセスは表示しない
                                    displayUrl = "";
                                }
                                else
                                {
                                    displayUrl = System.IO.Path.GetFileName(displayUrl);
                                }
                            }
                            else
                            {
                                displayUrl = System.IO.Path.GetFileName(displayUrl);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.WriteWarnLog(displayUrl);
                            logger.WriteWarnLog(ex.Message);
                            logger.WriteWarnLog(ex.StackTrace);
                            displayUrl = displayUrl.Replace("file://", "");
                        }
                    }
                    textRange.Text = displayUrl;
                }
                // The reset worker is started only when idle; if another location arrives while it
                // is still waiting, the running pass still scrolls the newest text to its start
                // when it finishes.
                if (!this.m_AddresSetter.IsBusy)
                {
                    this.m_AddresSetter.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Applies the effect carried by the request after the base handling; e.Effect must be null
        /// or an Effect for the cast to succeed.
        /// </summary>
        protected override void OnRequestWindowState(object sender, RequestWindowStateEventArgs e)
        {
            base.OnRequestWindowState(sender, e);
            this.Effect = (Effect)e.Effect;
        }

        /// <summary>
        /// Colours the address box according to whether the view model reports the current site as
        /// trusted.
        /// </summary>
        protected void SSBProMainWindow_RequestSecurityStateChanged(object sender, RequestSecurityStateChangedEventArgs e)
        {
            this.txtAddress.SetHttpsColor(e.IsTrustSite);
        }

        /// <summary>
        /// Binds the application strip and the three app menu items to their view models, then, for
        /// OsVersion 8 or lower, extends the DWM frame into the client area and forces menus to
        /// drop to the left. Any exception in these steps falls back to the opaque ControlBrush
        /// background.
        /// </summary>
        private void winProMain_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            try
            {
                if (viewModel != null)
                {
                    this.spApp.DataContext = viewModel;
                    this.miSsd.DataContext = viewModel.SecureDesktopApp;
                    this.miSsm.DataContext = viewModel.SecureMailApp;
                    this.miSsf.DataContext = viewModel.SecureFileApp;
                }
                //透明にしてDWMに再描画４隅が角ばってしまう対策
                if (GrobalInfo.OsVersion <= 8)
                {
                    // A transparent WPF background together with a fully transparent composition
                    // background lets the extended DWM frame show through the client area.
                    this.Background = Brushes.Transparent;
                    //OSのテーマ変更感知
                    SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
                    // The window handle already exists when Loaded fires, so the interop handle
                    // and HwndSource obtained here are valid.
                    IntPtr handle = new WindowInteropHelper(this).Handle;
                    HwndSource mainWindowSrc = HwndSource.FromHwnd(handle);
                    mainWindowSrc.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

                    //ウィンドウのハンドルからGraphicsオブジェクトを取得
                    Drawing.Graphics g = Drawing.Graphics.FromHwnd(handle);
                    //DPIを算出
                    float dpix = g.DpiX;
                    float dpiy = g.DpiY;
                    // Margins are 5 units on the sides and bottom and 35 at the top, scaled by
                    // DpiX (used for all four). At 144 DPI the factor is 1.5, giving 7.5 and 52.5;
                    // Convert.ToInt32 rounds halves to even, so the margins become 8, 8, 52 and 8.
                    MARGINS mg = new MARGINS();
                    //取得したDPIをもとに上下左右を修正
                    mg.cxLeftWidth = Convert.ToInt32(5 * (dpix / 96));
                    mg.cxRightWidth = Convert.ToInt32(5 * (dpix / 96));
                    mg.cyTopHeight = Convert.ToInt32(35 * (dpix / 96));
                    mg.cyBottomHeight = Convert.ToInt32(5 * (dpix / 96));

                    // A negative HRESULT means the frame could not be extended, so the main window
                    // falls back to the opaque ControlBrush.
                    int hr = DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref mg);
                    if (hr < 0)
                    {
                        Application.Current.MainWindow.Background = (Brush)this.Resources["ControlBrush"];
                    }
                }

                //左表示を強制する。
                bool isRightMenu = SystemParameters.MenuDropAlignment;
                // When the system drops menus to the right, the private static field behind
                // SystemParameters.MenuDropAlignment is set to false by reflection, so WPF menus
                // in this process open to the left; the value is read back afterwards. If GetField
                // finds no such field, SetValue throws and the catch below applies the
                // ControlBrush fallback.
                if (isRightMenu)
                {
                    Type theType = typeof(SystemParameters);
                    FieldInfo fld = theType.GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
                    fld.SetValue(null, false);
                    isRightMenu = SystemParameters.MenuDropAlignment;
                }
                
            }
            catch
            {
                //それ以外
                Application.Current.MainWindow.Background = (Brush)this.Resources["ControlBrush"];
            }
            logger.WriteInfoLog("winProMain_Loaded");
        }

        /// <summary>
        /// Restores geometry before the window is shown, in priority order: GrobalInfo.InitPos,
        /// then a saved WindowPlace string, then saved width and height with defaults. The view
        /// model then installs its window message hook, and activation is requested both directly
        /// and once the dispatcher is idle.
        /// </summary>
        private void winProMain_SourceInitialized(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(GrobalInfo.InitPos))
            {
                // InitPos is 'top,left,width,height'; each part is applied by position and
                // unparsable parts are skipped, e.g. '10,x,800' sets Top 10 and Width 800 and
                // leaves Left and Height unchanged. Parts beyond the fourth are ignored.
                string[] initPosParts = GrobalInfo.InitPos.Split(',');
                for (int i = 0; i < initPosParts.Length; i++)
                {
                    int val = 0;
                    if (int.TryParse(initPosParts[i], out val))
                    {
                        switch (i)
                        {
                            case 0://top
                                this.Top = val;
                                break;

                            case 1://left
                                this.Left = val;
                                break;

                            case 2://width
                                this.Width = val;
                                break;

                            case 3://height
                                this.Height = val;
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(Settings.Default.WindowPlace))
            {
                // Used only when InitPos is empty; the string is the one
                // WindowPlacement.GetWindowPosition produced in Closing.
                WindowPlacement.SetWindowPosition(Settings.Default.WindowPlace, this);
            }
            else
            {
                //値が不正な場合は既定値で上書き
                if (Settings.Default.WindowHeight > 0)
                {
                    // A saved height is used only when positive; zero or negative falls back to
                    // 668, and the width likewise to 924, the same defaults Closing stores when
                    // the actual size is zero.
                    this.Height = Settings.Default.WindowHeight;
                }
                else
                {
                    this.Height = 668;
                }

                if (Settings.Default.WindowWidth > 0)
                {
                    this.Width = Settings.Default.WindowWidth;
                }
                else
                {
                    this.Width = 924;
                }
            }
            

            var vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                // When no MainWindowViewModel is set yet, the hook is not installed and only a log
                // entry is written.
                vm.SetWindowMessageHook();
            }
            else
            {
                logger.WriteInfoLog("vm is null");
            }

            // Activation is requested three ways: WPF Activate, SysUtil.ActiveWindow on the
            // handle, and, at ApplicationIdle priority once queued startup work has run, a raw
            // message 0x86 with wParam 1 followed by SetWindowPos with zero position and size and
            // the combined flags.
            this.Activate();
            SysUtil.ActiveWindow(this.WindowHandle);
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(
                () =>
                {
                    try
                    {//アクティベートをOSに明示
                        // Errors from these native calls are ignored; activation here is best
                        // effort.
                        NativeMethods.SendMessage(this.WindowHandle, 0x86, new IntPtr(1), IntPtr.Zero);
                        NativeMethods.SetWindowPos(this.WindowHandle, IntPtr.Zero
                                , 0, 0, 0, 0
                                , 0x0001 | 0x0002 | 0x0004 | 0x0020 | 0x0200);
                    }
                    catch
                    {
                        //無視
                    }
                    return;
                }));
            logger.WriteInfoLog("winProMain_SourceInitialized");
        }

        /// <summary>
        /// The toolbar's template parts exist only after rendering, so the overflow button and
        /// popup are looked up here. MouseWatcher is also created here, so the drag handlers that
        /// start and stop it rely on content having rendered; its 500 ms tick opens the overflow
        /// panel while a bookmark is held over the overflow button.
        /// </summary>
        private void winProMain_ContentRendered(object sender, EventArgs e)
        {
            OverflowButton = SysUtil.FindChild<ToggleButton>(this.toolBar, "OverflowButton");
            OverflowPopup = SysUtil.FindChild<Popup>(this.toolBar, "OverflowPopup");
            MouseWatcher = new DispatcherTimer();
            MouseWatcher.Interval = new TimeSpan(0, 0, 0, 0, 500);
            MouseWatcher.Tick += new EventHandler(MouseWatcher_Tick);
            logger.WriteInfoLog("winProMain_ContentRendered");
        }
        /// <summary>
        /// Reapplies the glass setup after a visual style change: it blocks the handler's thread
        /// for one second, then repeats the same transparent backgrounds and DPI-scaled margins as
        /// Loaded, falling back to ControlBrush on a negative HRESULT. Other preference categories
        /// are ignored.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.VisualStyle)
            {
                Thread.Sleep(1000);

                Application.Current.MainWindow.Background = Brushes.Transparent;
                IntPtr handle = new WindowInteropHelper(this).Handle;
                HwndSource mainWindowSrc = HwndSource.FromHwnd(handle);
                mainWindowSrc.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

                //ウィンドウのハンドルからGraphicsオブジェクトを取得
                Drawing.Graphics g = Drawing.Graphics.FromHwnd(handle);
                //DPIを算出
                float dpix = g.DpiX;
                float dpiy = g.DpiY;
                MARGINS mg = new MARGINS();

                //取得したDPIをもとに上下左右を修正
                mg.cxLeftWidth = Convert.ToInt32(5 * (dpix / 96));
                mg.cxRightWidth = Convert.ToInt32(5 * (dpix / 96));
                mg.cyTopHeight = Convert.ToInt32(35 * (dpix / 96));
                mg.cyBottomHeight = Convert.ToInt32(5 * (dpix / 96));

                int hr = DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref mg);
                if (hr < 0)
                {
                    Application.Current.MainWindow.Background = (Brush)this.Resources["ControlBrush"];
                }
            }
        }

        /// <summary>
        /// Staged close. It is refused outright until portal navigation has completed. For a user
        /// close it then may ask for confirmation on the last window, retries saving user data,
        /// hands tabs to the view model one at a time, and finally saves settings and deletes or
        /// saves cookies, cancelling on each of these steps; the window is closed again once that
        /// work is done. Teardown of hook, proxy info and Npss happens only when
        /// BrowserControl.BrowserCookieSaved is already true.
        /// </summary>
        private void winProMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            logger.WriteInfoLog("winProMain_Closing:{0}", IsFinal.ToString());
            this.popDownloadNotify.IsOpen = false;
            this.popSaveUserDataNotify.IsOpen = false;

            var viewModel = this.DataContext as MainWindowViewModel;
            // Also covers a missing view model, which lets the rest of this method use viewModel
            // without further null checks.
            if (viewModel == null || !viewModel.IsNavigatePortalCompleted)
            {
                e.Cancel = true;
                return;
            }

            App app = Application.Current as App;
            // EnterCloseOrder is called only for user-initiated closes; final and forced closes
            // skip it. Every cancel path further down releases it again with ExitCloseOrder except
            // the tab hand-off.
            if (!IsFinal && !IsForceShutdoun)
            {
                //Ctrl + Shift + Q後、２回目の閉じるを抑制
                if (app != null)
                {
                    app.EnterCloseOrder();
                }
            }

            if (!BrowserControl.BrowserCookieSaved)
            {//クッキー保存処理中なら終わっている可能性がある。
                // Fewer than two target main windows means this is the last one: only then is
                // confirmation offered, and the same test is passed to the cookie deletion below.
                var wins = SysUtil.GetTargetMainWindows(true);
                //最終ウィンドウで閉じる場合（タスクエンド以外）
                if ((!IsFinal) && (!this.IsForceShutdoun))
                {
                    MessageBoxResult result = MessageBoxResult.OK;
                    if (wins.Count < 2)
                    {
                        // TryEnterCloseConfirm gates the dialog; when it returns false no dialog
                        // is shown, result stays OK and the close continues.
                        bool isTryConfirm = app == null ? false : app.TryEnterCloseConfirm();
                        if (isTryConfirm)
                        {
                            result = MessageBox.Show(this
                                             , Properties.Resources.dlgCloseComfirm
                                             , Properties.Resources.dlgComTitle
                                             , MessageBoxButton.OKCancel
                                             , MessageBoxImage.Asterisk);
                            // Cancelling releases both the confirm state and the close order so
                            // that a later close attempt starts from the beginning.
                            if (result != MessageBoxResult.OK)
                            {//キャンセルなら終わり
                                logger.WriteInfoLog("Close cancel.[button]");
                                e.Cancel = true;
                                if (app != null)
                                {
                                    app.ExitCloseConfirm();
                                    app.ExitCloseOrder();//問合せを完了
                                }
                                return;
                            }
                        }
                    }

                    //履歴が残っていなければ
                    if (!viewModel.IsUserDataUpdateSuccess)
                    {
                        //保存処理
                        result = viewModel.SaveUserdataRetry();
                        // SaveUserdataRetry runs only when the last user-data update failed; a
                        // Cancel from it stops the close, any other result lets it continue.
                        if (result == MessageBoxResult.Cancel)
                        {//キャンセルなら終わり
                            logger.WriteInfoLog("Close cancel.[button2]");
                            e.Cancel = true;
                            if (app != null)
                            {
                                app.ExitCloseConfirm();
                                app.ExitCloseOrder();//問合せを完了
                            }
                            return;
                        }
                    }

                    // Tabs are closed one at a time. This pass sends the first tab of the queue to
                    // the close-all URL and cancels this close; the view model sends the rest in
                    // turn and, once the queue is empty, closes again with IsFinal set, so the
                    // code goes on to save settings without asking again.
                    if (viewModel.Items.Count > 0)
                    {
                        // SetClosingWindowQueue fills ClosingWindowQueue from the tabs; if the
                        // dequeue then finds nothing, control falls through to the settings step
                        // below.
                        viewModel.SetClosingWindowQueue();
                        DragTabHeaderedItemViewModel vm;
                        //次のタブの終業処理
                        if (viewModel.ClosingWindowQueue.TryDequeue(out vm))
                        {
                            e.Cancel = true;
                            // Only web-browser tabs are navigated to the close-all URL; a dequeued
                            // tab of another type still cancels this pass without being navigated.
                            AppContainerBase cnt = vm.Content as AppContainerBase;
                            if (cnt != null && cnt.AppTye == SecureBrowserUserControl.AppType.WebBrowser)
                            {
                                cnt.NavigateUrlDirect(BrowserControl.BROWSER_CLOSE_ALL_URL);
                            }
                            logger.WriteInfoLog("Close cancel.[tab close pripare]");
                            if (app != null) { app.ExitCloseConfirm(); }
                            return;
                        }
                    }
                    // Reached when no tab was left to hand off: the confirm state is released
                    // while the close order stays entered.
                    if (app != null) { app.ExitCloseConfirm(); }
                }

                // A forced shutdown skips saving settings and cookies and goes straight to the
                // teardown below.
                if (!this.IsForceShutdoun)
                {
                    // A zero actual size, for example a window that was never laid out, stores the
                    // defaults 668 and 924, so the next SourceInitialized still gets usable
                    // values.
                    if (ActualHeight > 0)
                    {
                        Settings.Default.WindowHeight = ActualHeight;
                    }
                    else
                    {
                        Settings.Default.WindowHeight = 668;
                    }

                    if (ActualWidth > 0)
                    {
                        Settings.Default.WindowWidth = ActualWidth;
                    }
                    else
                    {
                        Settings.Default.WindowWidth = 924;
                    }
                    Settings.Default.PreUserAgent = GrobalInfo.DefaultUserAgent;
                    Settings.Default.WindowPlace = WindowPlacement.GetWindowPosition(this);
                    Settings.Default.BrowserZoomRatio = GrobalInfo.BrowserZoomRatio;
                    // The bookmark bar preference is written only when private bookmarks are
                    // allowed; otherwise the stored value is left as it was.
                    if (GrobalInfo.AllowPrivateBookmark)
                    {
                        Settings.Default.BookmarkBarEnabled = viewModel.ShowBookmarkBar;
                    }
                    Settings.Default.StatusBarEnabled = viewModel.ShowStatusBar;
                    Settings.Default.Save();

                    // Both branches cancel this close. When browsing data must not be kept,
                    // history is deleted and the view model deletes cookies and then closes the
                    // window again; otherwise cookies are saved. The teardown below is reached
                    // only on a pass where BrowserCookieSaved is already true.
                    if (!GrobalInfo.AllowSaveBrowsingData)
                    {
                        //履歴削除Flagが未チェック時は履歴削除
                        viewModel.DeleteHistoryFile();
                        //クッキー削除（消し終わってから閉じ直す）
                        ((MainWindowViewModel)this.DataContext).DeleteBrowserCookieAndClose(wins.Count<2);
                        logger.WriteInfoLog("Close cancel.[delete browser cookie]");
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        ((MainWindowViewModel)this.DataContext).SaveBrowserCookie(true);
                        logger.WriteInfoLog("Close cancel.[save browser cookie]");
                        e.Cancel = true;
                        return;
                    }
                }
            }
            ((MainWindowViewModel)this.DataContext).RemoveHook();
            ((MainWindowViewModel)this.DataContext).RemoveSecureProxyInfo();
            ((MainWindowViewModel)this.DataContext).StopNpss();
        }

        /// <summary>
        /// Detaches the static SystemEvents handler under the same OsVersion condition it was
        /// attached with; a static event keeps its subscribers reachable, so the window would
        /// otherwise stay referenced after closing.
        /// </summary>
        private void winProMain_Closed(object sender, EventArgs e)
        {
            if (GrobalInfo.OsVersion <= 8)
            {
                SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            }
        }

        /// <summary>
        /// True while either the main menu or the bookmark menu has its submenu open; gives the
        /// same result as GetSubmenuOpenState.
        /// </summary>
        public bool IsMenuOpen()
        {
            return (this.miMenu.IsSubmenuOpen || this.miBookmark.IsSubmenuOpen);
        }

        /// <summary>
        /// Only the main menu is closed; the bookmark menu is left as it is.
        /// </summary>
        public void CloseMenu()
        {
            //メニューが開いている情報を初期化
            this.miMenu.IsSubmenuOpen = false;
        }

        /// <summary>
        /// Closes the access-info popup and the status tooltip; properties already false are not
        /// written again.
        /// </summary>
        public void CloseAccessInfo()
        {
            if (this.popAccessInfo.IsOpen)
            {
                this.popAccessInfo.IsOpen = false;
            }
            if (this.ttStatusText.IsOpen)
            {
                this.ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// ダウンロードを通知
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isCancel"></param>
        public void ShowDownloadStartNotify(string name, bool isCancel = false)
        {
            // Notices are shown only on a visible window; for a hidden window the popup is closed
            // instead. When minimized the popup is opened but hidden, and StateChanged makes it
            // visible again on restore.
            if (this.Visibility == Visibility.Visible)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.popDownloadNotify.Visibility = Visibility.Hidden;
                }
                // Names longer than 50 characters are cut to their first 50 plus '...', so a
                // 60-character name becomes 53 characters.
                if (name.Length > 50) //50を超えた場合は３点リーダーを表示する
                {
                    name = name.Substring(0, 50) + "...";
                }
                // Start and cancel notices carry no file actions, so all three action buttons are
                // collapsed.
                popFileOpen.Visibility = Visibility.Collapsed;
                popFileUpload.Visibility = Visibility.Collapsed;
                popFileOpenApp.Visibility = Visibility.Collapsed;
                var txt = string.Format(Properties.Resources.msgDlStart, name);
                if (isCancel)
                {
                    txt = string.Format(Properties.Resources.msgDlCancel, name);
                }
                this.popFileName.Text = txt;
                this.popDownloadNotify.StaysOpen = true;
                this.popDownloadNotify.IsOpen = true;
                popFileNameReader.RaiseNotificationEvent(this.popFileName.Text, DLNotifyGUID);//音声読み上げ

                // Each call creates its own five-second timer; Timer_Tick2 stops it and closes the
                // popup unless a completion notice has made the Open button visible in the
                // meantime.
                var timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 5);
                timer.Tick += new EventHandler(Timer_Tick2);
                timer.Start();
            }
            else
            {
                this.popDownloadNotify.IsOpen = false;
            }
        }

        /// <summary>
        /// Same flow as the download-start notice, but with a fixed print-to-file message and no
        /// file name to shorten.
        /// </summary>
        public void ShowPrintFileNotify(string filename)
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.popDownloadNotify.Visibility = Visibility.Hidden;
                }
                popFileOpen.Visibility = Visibility.Collapsed;
                popFileUpload.Visibility = Visibility.Collapsed;
                popFileOpenApp.Visibility = Visibility.Collapsed;
                this.popFileName.Text = Properties.Resources.msgPrint2File;
                this.popDownloadNotify.StaysOpen = true;
                this.popDownloadNotify.IsOpen = true;
                popFileNameReader.RaiseNotificationEvent(this.popFileName.Text, DLNotifyGUID);//音声読み上げ

                var timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 5);
                timer.Tick += new EventHandler(Timer_Tick2);
                timer.Start();
            }
            else
            {
                this.popDownloadNotify.IsOpen = false;
            }
        }

        /// <summary>
        /// ダウンロード終了を通知
        /// </summary>
        /// <param name="item"></param>
        public void ShowDownloadCompleteNotify(DownloadItemViewModel item, bool showOpen, bool showUpload)
        {
            // Unlike the start notice this starts no timer, so the popup stays until a button, a
            // shortcut, CloseDownloadCompleteNotify or ClosePopUpWindow closes it. The item is
            // stored in the popup's Tag for the open and upload actions.
            if (this.Visibility == Visibility.Visible)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.popDownloadNotify.Visibility = Visibility.Hidden;
                }
                if (showOpen)
                {
                    popFileOpen.Visibility = Visibility.Visible;
                    popFileOpen.Content = Properties.Resources.btnOpen;
                    popFileOpenApp.Visibility = Visibility.Visible;
                }
                else
                {
                    popFileOpen.Visibility = Visibility.Collapsed;
                    popFileOpenApp.Visibility = Visibility.Collapsed;
                }

                if (showUpload)
                {
                    if (!string.IsNullOrEmpty(GrobalInfo.FileZenSMenuLabel))
                    {
                        this.tbPopFileUpload.Text = GrobalInfo.FileZenSMenuLabel;
                    }
                    // Strips an access-key suffix starting with '(_', e.g. 'Upload(_U)' becomes
                    // 'Upload'; the cut is made at the first '(' in the label.
                    if (this.tbPopFileUpload.Text.Contains("(_"))
                    {
                        var txt = this.tbPopFileUpload.Text;
                        this.tbPopFileUpload.Text = txt.Substring(0, txt.IndexOf("("));
                    }
                    this.tipPopFileUpload.Text = this.tbPopFileUpload.Text;
                    popFileUpload.Visibility = Visibility.Visible;
                }
                else
                {
                    popFileUpload.Visibility = Visibility.Collapsed;
                }

                string fileName = item.FileName;
                if (fileName.Length > 50) //50を超えた場合は３点リーダーを表示する
                {
                    fileName = fileName.Substring(0, 50) + "...";
                }
                this.popFileName.Text = string.Format(Properties.Resources.msgDlEnd, fileName);
                this.popDownloadNotify.StaysOpen = true;
                this.popDownloadNotify.Tag = item;
                // Only the completion notice sets this offset; the start and print notices leave
                // it at whatever value it last had.
                this.popDownloadNotify.VerticalOffset = -25;
                this.popDownloadNotify.IsOpen = true;
                popFileNameReader.RaiseNotificationEvent(this.popFileName.Text, DLNotifyGUID);//音声読み上げ

            }
            else
            {
                this.popDownloadNotify.IsOpen = false;
            }
        }

        public void CloseDownloadCompleteNotify()
        {
            this.popDownloadNotify.IsOpen = false;
        }

        /// <summary>
        /// Closes both notification popups; unlike the timer handlers it does not reset StaysOpen.
        /// </summary>
        public void ClosePopUpWindow()
        {
            //ダウンロード通知を閉じる
            this.popDownloadNotify.IsOpen = false;
            //保存された旨の通知
            this.popSaveUserDataNotify.IsOpen = false;//Popup生成済みならこれでOK
        }

        private void popClose_Click(object sender, RoutedEventArgs e)
        {
            this.popDownloadNotify.IsOpen = false;
        }

        private void popFileOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenDlFile();
        }

        private void popFileOpenApp_Click(object sender, RoutedEventArgs e)
        {
            OpenDlFileApp();
        }

        private void popFileUpload_Click(object sender, RoutedEventArgs e)
        {
            UploadDlFile();
        }

        /// <summary>
        /// キーボードショートカットでダウンロードファイルを開く
        /// </summary>
        public void OpenDlFileFromKey()
        {
            // The Open button's visibility serves as the sign that a completion notice is showing,
            // so this shortcut does nothing over start, cancel or print notices.
            if (popFileOpen.Visibility == Visibility.Visible && this.popDownloadNotify.IsOpen == true)
            {
                OpenDlFile();
            }
        }

        /// <summary>
        /// キーボードショートカットでダウンロードファイルを開く
        /// </summary>
        public void OpenDlFileAppFromKey()
        {
            // Guarded the same way as OpenDlFileFromKey, by the Open button being visible on an
            // open notice.
            if (popFileOpen.Visibility == Visibility.Visible && this.popDownloadNotify.IsOpen == true)
            {
                OpenDlFileApp();
            }
        }

        /// <summary>
        /// キーボードショートカットでダウンロードファイルをアップロードする
        /// </summary>
        public void UploadDlFileFromKey()
        {
            // Guarded by the Open button's visibility like the other two shortcuts, not by the
            // upload button.
            if (popFileOpen.Visibility == Visibility.Visible && this.popDownloadNotify.IsOpen == true)
            {
                UploadDlFile();
            }
        }

        /// <summary>
        /// Closes the notice first, then passes the item kept in the popup's Tag to the view model;
        /// nothing happens beyond closing when no MainWindowViewModel is set.
        /// </summary>
        private void OpenDlFile()
        {
            this.popDownloadNotify.IsOpen = false;
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                DownloadItemViewModel item = this.popDownloadNotify.Tag as DownloadItemViewModel;
                viewModel.ShowDownloadFile(item);
            }
        }

        private void OpenDlFileApp()
        {
            this.popDownloadNotify.IsOpen = false;
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                DownloadItemViewModel item = this.popDownloadNotify.Tag as DownloadItemViewModel;
                viewModel.RunDownloadFile(item);
            }
        }

        public void UploadDlFile()
        {
            this.popDownloadNotify.IsOpen = false;
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                DownloadItemViewModel item = this.popDownloadNotify.Tag as DownloadItemViewModel;
                viewModel.UploadDownloadFile(item);
            }
        }

        #region "メニュー"

        public bool GetDownloadPopOpenState()
        {
            return this.popDownloadNotify.IsOpen;
        }

        public bool GetSubmenuOpenState()
        {
            return (this.miMenu.IsSubmenuOpen || this.miBookmark.IsSubmenuOpen);
        }

        /// <summary>
        /// Names the four toolbar buttons that GetButton can return.
        /// </summary>
        public enum ButtonType
        {
            Home
            , SSO
            , AddBm
            , Download
        }

        /// <summary>
        /// Returns the button as object; any value outside the four names returns null.
        /// </summary>
        public object GetButton(ButtonType btn)
        {
            switch (btn)
            {
                case ButtonType.Download:
                    return this.btnDownload;

                case ButtonType.AddBm:
                    return this.btnPersonalBookmark;

                case ButtonType.Home:
                    return this.btnHome;

                case ButtonType.SSO:
                    return this.btnSsoEdit;

                default:
                    return null;
            }
        }

        /// <summary>
        /// キーボードでメニューを開く
        /// </summary>
        public void OpenMenuFromKey(System.Windows.Forms.Keys key)
        {
            // Maps shortcut keys to actions: B and M open the bookmark or main menu, D, F, H and S
            // click toolbar buttons, and O, A and U act on the download notice. Each action is
            // deferred by a BackgroundWorker that sleeps 100 ms so rendering can finish before
            // focus moves or a click is raised; the completed handlers run back on the UI thread.
            // Other keys are ignored.
            if (key == System.Windows.Forms.Keys.B || key == System.Windows.Forms.Keys.M)
            {
                //非同期戻り処理時の引数のため、初期化処理が必要
                MenuItem target = null;
                Button focus = null;
                object result = null;
                //メニューを開いた状態を設定
                var res = new List<object>();

                if (key == System.Windows.Forms.Keys.B)
                {
                    focus = this.btnBookmark;
                    target = this.miBookmark;
                }
                else
                {
                    focus = this.btnMenu;
                    target = this.miMenu;
                }
                // The button to focus and the menu to open travel as a two-element list, button
                // first, which Bkmi_RunWorkerCompleted unpacks by position.
                res.Add(focus);
                res.Add(target);

                //描画優先のためwaitをかける
                result = res;
                BackgroundWorker bkworker = new BackgroundWorker();
                bkworker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Bkmi_DoWork);
                bkworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Bkmi_RunWorkerCompleted);
                bkworker.RunWorkerAsync(result);
            }
            else if (key == System.Windows.Forms.Keys.D
                || key == System.Windows.Forms.Keys.F
                || key == System.Windows.Forms.Keys.H
                || key == System.Windows.Forms.Keys.S
                )
            {
                object result = null;
                if (key == System.Windows.Forms.Keys.D)
                {
                    result = this.btnDownload;
                }
                else if (key == System.Windows.Forms.Keys.F)
                {
                    // F does nothing unless private bookmarks are allowed, and S needs both the
                    // auth form and the user-info service; when a feature is off the key has no
                    // effect and no worker starts.
                    if (!this.GrobalInfo.AllowPrivateBookmark)
                    {
                        return;
                    }
                    result = this.btnPersonalBookmark;
                }
                else if (key == System.Windows.Forms.Keys.H)
                {
                    result = this.btnHome;
                }
                else
                {
                    if (!GrobalInfo.AllowAuthForm || !GrobalInfo.UserInfoServiceEnabled)
                    {
                        return;
                    }
                    result = this.btnSsoEdit;
                }

                //描画優先のためwaitをかける
                BackgroundWorker bkworker = new BackgroundWorker();
                bkworker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Bk_DoWork);
                bkworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Bk_RunWorkerCompleted);
                bkworker.RunWorkerAsync(result);
            }
            else if (key == System.Windows.Forms.Keys.O)
            {
                BackgroundWorker bkworker = new BackgroundWorker();
                bkworker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BkDlFile_DoWork);
                bkworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BkDlFile_RunWorkerCompleted);
                bkworker.RunWorkerAsync();
            }
            else if (key == System.Windows.Forms.Keys.A)
            {
                BackgroundWorker bkworker = new BackgroundWorker();
                bkworker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BkDlFileApp_DoWork);
                bkworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BkDlFileApp_RunWorkerCompleted);
                bkworker.RunWorkerAsync();
            }
            else if (GrobalInfo.FileZenSEnabled 
                    && key == System.Windows.Forms.Keys.U)
            {
                // U reuses Bk_DoWork with no argument, so its result is null; the completed
                // handler ignores it and calls UploadDlFileFromKey, which applies the notice
                // guard.
                BackgroundWorker bkworker = new BackgroundWorker();
                bkworker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Bk_DoWork);
                bkworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BkUlFile_RunWorkerCompleted);
                bkworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// These completed handlers run after the 100 ms wait and go through the FromKey methods,
        /// so the completion notice must still be open with its Open button visible at that moment.
        /// </summary>
        private void BkDlFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OpenDlFileFromKey();
        }

        private void BkDlFileApp_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OpenDlFileAppFromKey();
        }

        private void BkUlFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UploadDlFileFromKey();
        }

        /// <summary>
        /// Focuses the menu's toolbar button, opens the menu through its automation peer's Invoke
        /// as a click would, and then focuses the first generated item so keyboard navigation
        /// starts inside the menu.
        /// </summary>
        private void Bkmi_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<object> args = e.Result as List<object>;
            if (args != null && args.Count > 1)
            {
                Button button = args[0] as Button;
                MenuItem target = args[1] as MenuItem;

                if (button != null && target != null)
                {
                    button.Focus();
                    IInvokeProvider invokeProv = new MenuItemAutomationPeer(target);
                    invokeProv.Invoke();
                }


                MenuItem item = target.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
        }

        private void BkDlFile_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
        }

        private void BkDlFileApp_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Echoes the argument as the result after 100 ms; Bk_DoWork does the same for the button
        /// shortcuts.
        /// </summary>
        private void Bkmi_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            e.Result = e.Argument;
        }

        /// <summary>
        /// Raises a click on the button carried in the result; a null or non-Button result does
        /// nothing.
        /// </summary>
        private void Bk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Button button = e.Result as Button;
            if (button != null)
            {
                button.PerformClick();
            }
        }

        private void Bk_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            e.Result = e.Argument;
        }

        #endregion "メニュー"

        #region メニューボタンイベント

        /// <summary>
        /// Toggles the main menu from its toolbar button and sets its popup to fade. On open, focus
        /// goes to the menu and then to the access-info item; on close, the menu releases mouse
        /// capture so the next click reaches other controls.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            this.miMenu.IsSubmenuOpen = !miMenu.IsSubmenuOpen;

            Popup pop = this.miMenu.Template.FindName("PART_Popup", this.miMenu) as Popup;
            if (pop != null)
            {
                pop.PopupAnimation = PopupAnimation.Fade;
            }
            if (this.miMenu.IsSubmenuOpen)
            {
                this.miMenu.Focus();
                //何も選択されない状態
                this.miAccessInfo.Focus();
            }
            else
            {
                this.mMenu.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// SetSSDApp(true) is called before the bookmark menu opens; the toggle then opens or
        /// closes it and, on open, focuses its first item.
        /// </summary>
        private void btnBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (this.miBookmark.IsSubmenuOpen == false)
            {
                var viewModel = this.DataContext as MainWindowViewModel;
                if (viewModel != null)
                {
                    viewModel.SetSSDApp(true);//表示
                }
            }

            this.miBookmark.IsSubmenuOpen = !this.miBookmark.IsSubmenuOpen;

            Popup pop = this.miBookmark.Template.FindName("PART_Popup", this.miBookmark) as Popup;
            if (pop != null)
            {
                pop.PopupAnimation = PopupAnimation.Fade;
            }
            if (this.miBookmark.IsSubmenuOpen)
            {
                this.miBookmark.Focus();
                var item = this.miBookmark.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
            else
            {
                this.mBook.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// True when keyboard focus is in the address box or any element inside it; KeyDown uses it
        /// to decide whether Enter navigates.
        /// </summary>
        internal bool GetAddresbarFocus()
        {
            return this.txtAddress.IsKeyboardFocusWithin;
        }

        #endregion メニューボタンイベント

        #region ウィンドウイベント

        /// <summary>
        /// Leaving the window hides the status tooltip for web tabs. While the left button is held,
        /// the drag popup is placed 20 units right of and below the last position, e.g. a cursor at
        /// (300, 40) gives offsets (320, 60).
        /// </summary>
        private void winProMain_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.ActiveAppHost != null && vm.ActiveAppHost.AppTye == AppType.WebBrowser)
            {
                this.ttStatusText.IsOpen = false;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point rltPos = e.GetPosition(this);
                popDragitem.HorizontalOffset = rltPos.X + 20;
                popDragitem.VerticalOffset = rltPos.Y + 20;
                return;
            }
        }

        /// <summary>
        /// Losing activation hides the status tooltip, but only while the active tab is a web
        /// browser.
        /// </summary>
        private void winProMain_Deactivated(object sender, EventArgs e)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.ActiveAppHost != null && vm.ActiveAppHost.AppTye == AppType.WebBrowser)
            {
                this.ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// Re-activation of a visible, initialised window refreshes the app state with
        /// SetSSDApp(true), the case where a Closing pass was cancelled and the window came back;
        /// every activation then lets the view model move focus back to the tab.
        /// </summary>
        private void winProMain_Activated(object sender, EventArgs e)
        {
            if (IsInit && this.Visibility == Visibility.Visible)
            {//Closeイベントで中断して再度開いた
                var vm = this.DataContext as MainWindowViewModel;
                if (vm != null)
                {
                    if (GrobalInfo.IsTraceMode)
                    {
                        logger.WriteInfoLog("winProMain_Activated SetSSDApp");
                    }
                    vm.SetSSDApp(true);
                }
            }
            ViewModel?.MainViewActivated(sender, e);//再アクティブ時はタブにフォーカス
        }

        #endregion ウィンドウイベント

        #region "Popupのフォーカス制御"

        /// <summary>
        /// Repositions the popup at Loaded priority, once its child's ActualWidth is known: it is
        /// placed relative to the menu item, shifted down by the toolbar height minus 10 and
        /// horizontally by the item height minus the child width, so it opens leftwards from the
        /// button. A 200-wide popup under a 30-high item gets a horizontal offset of 30 - 200 =
        /// -170.
        /// </summary>
        private void miMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            //レジストリキーを確認、取得
            //レジストリのキーを開く
            object ret = null;
            using (RegistryKey regKeyAppRoot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey))
            {
                //指定した値を取得
                ret = regKeyAppRoot.GetValue("MenuDropAlignment");
            }
            //マウス下に表示した後描画
            Popup pop = miMenu.Template.FindName("PART_Popup", this.miMenu) as Popup;

            //メニューの配置方向
            if (pop != null)
            {
                pop.Dispatcher.BeginInvoke((Action)(() =>
                {
                    double width = 0;
                    if (pop.Child != null)
                    {
                        FrameworkElement childelm = pop.Child as FrameworkElement;
                        if (childelm != null)
                        {
                            width = childelm.ActualWidth;
                        }
                        pop.Placement = PlacementMode.Relative;
                        pop.PlacementTarget = this.miMenu;
                        pop.VerticalOffset = this.gdToolBar.ActualHeight - 10;
                        pop.HorizontalOffset = this.miMenu.ActualHeight - width;
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            //アルファベット入力可にする
            this.BackupImeState = InputMethod.Current.ImeState;
            // The prior IME state is saved to BackupImeState before input is switched off, and
            // SubmenuClosed restores it, so every open must be matched by a close.
            InputMethod.Current.ImeState = InputMethodState.Off;
        }

        /// <summary>
        /// Restores whatever state was saved when a submenu last opened; both menus share
        /// BackupImeState.
        /// </summary>
        private void miMenu_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            //元に戻す
            InputMethod.Current.ImeState = this.BackupImeState;
        }

        /// <summary>
        /// Same deferred placement as the main menu popup, anchored to the bookmark item, and the
        /// same IME save-and-switch-off.
        /// </summary>
        private void miBookmark_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            //マウス下に表示した後描画
            Popup pop = miBookmark.Template.FindName("PART_Popup", this.miBookmark) as Popup;
            if (pop != null)
            {
                pop.Dispatcher.BeginInvoke((Action)(() =>
                {
                    double width = 0;
                    if (pop.Child != null)
                    {
                        FrameworkElement childelm = pop.Child as FrameworkElement;
                        if (childelm != null)
                        {
                            width += childelm.ActualWidth;
                        }
                        pop.Placement = PlacementMode.Relative;
                        pop.PlacementTarget = this.miBookmark;
                        pop.VerticalOffset = this.gdToolBar.ActualHeight - 10;
                        pop.HorizontalOffset = this.miBookmark.ActualHeight - width;

                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            //アルファベット入力可にする
            this.BackupImeState = InputMethod.Current.ImeState;
            InputMethod.Current.ImeState = InputMethodState.Off;
        }

        private void miBookmark_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            //元に戻す
            InputMethod.Current.ImeState = this.BackupImeState;
        }

        #endregion "Popupのフォーカス制御"

        #region "アクセス情報表示"

        /// <summary>
        /// Anchors the access-info popup to the toolbar grid and toggles it; its Opened handler
        /// then right-aligns it.
        /// </summary>
        private void miAccessInfo_Click(object sender, RoutedEventArgs e)
        {
            this.popAccessInfo.PlacementTarget = this.gdToolBar;
            this.popAccessInfo.IsOpen = !this.popAccessInfo.IsOpen;
        }

        /// <summary>
        /// After layout the popup is shifted so its right edge sits 10 units in from the toolbar's
        /// right: offset = toolbar width - (10 + child width), e.g. 1000 - (10 + 300) = 690.
        /// </summary>
        private void popAccessInfo_Opened(object sender, EventArgs e)
        {
            //レジストリ確認
            object ret = null;
            using (RegistryKey regKeyAppRoot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey))
            {
                ret = regKeyAppRoot.GetValue("MenuDropAlignment");
            }
            //位置の再計算
            popAccessInfo.Dispatcher.BeginInvoke((Action)(() =>
            {
                double width = 10;
                if (popAccessInfo.Child != null)
                {
                    FrameworkElement childelm = popAccessInfo.Child as FrameworkElement;
                    if (childelm != null)
                    {
                        width = width + childelm.ActualWidth;
                    }
                }
                popAccessInfo.HorizontalOffset = this.gdToolBar.ActualWidth - width;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void popCertInfo_Opened(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrames at Background priority; since
        /// that priority is below normal work, everything already queued above it runs before the
        /// frame ends and the call returns.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the nested frame pushed by DoEvents; the argument must be that DispatcherFrame.
        /// </summary>
        private object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        #region "ブックマーク/Drap&Drop"

        /// <summary>
        /// A right-click on a folder's text is marked handled so folders get no context menu; the
        /// item is found through the DataContext of the text block's parent Grid, and any other
        /// parent type leaves the menu alone.
        /// </summary>
        private void TextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            //文字のみ開く場合は、抑制する
            var target = sender as TextBlock;
            if (target != null && target.Parent != null)
            {
                var parent = target.Parent as Grid;
                if (parent != null && parent.DataContext != null)
                {
                    var item = parent.DataContext as TreeDataViewModel;
                    if (item != null)
                    {
                        if (item.IsDirectory)
                        {//フォルダなら抑制
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The bookmark context-menu and key handlers forward the original sender and args to the
        /// view model unchanged; nothing happens without a MainWindowViewModel.
        /// </summary>
        private void ctxmiOpenNewTab_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.BookMarkOpenNewTabClick(sender, e);
            }
        }

        private void ctxmiOpenNewWindow_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.BookMarkOpenNewWindowClick(sender, e);
            }
        }

        private void ctxmiCopyUrl_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.BookMarkCopyUrlClick(sender, e);
            }
        }

        private void Bookmark_KeyUp(object sender, KeyEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.BookMarkKeyUp(sender, e);
            }
        }


        #endregion ブックマーク/Drap&Drop

        #region アドレスバー/右クリックメニュー

        private void ctxCut_Click(object sender, RoutedEventArgs e)
        {
            this.txtAddress.Cut();
        }

        private void ctxCopy_Click(object sender, RoutedEventArgs e)
        {
            this.txtAddress.Copy();
        }

        /// <summary>
        /// Paste goes through PasteExec; failures are logged as errors and the menu action simply
        /// does nothing.
        /// </summary>
        private void ctxPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.txtAddress.PasteExec();
            }
            catch(Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// Suppresses the menu when the hit test under the mouse finds an Image, Border or Grid,
        /// i.e. chrome around the text. Otherwise Paste is enabled only for an editable box with
        /// clipboard text, Cut only for an editable box with a selection, and Copy whenever text is
        /// selected.
        /// </summary>
        private void txtAddress_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            // マウスポインタが指している位置に可視のコントロールがあるかどうかを判定
            Point p = Mouse.GetPosition(this);
            HitTestResult ht = VisualTreeHelper.HitTest(this, p);

            if (ht != null)
            {
                if (ht.VisualHit is System.Windows.Controls.Image 
                    || ht.VisualHit is Border 
                    || ht.VisualHit is Grid)
                {
                    //例：ブランクスペースをクリックすると、その上はGridコントロールと判定
                    e.Handled = true;
                    return;
                }

            }
            string txt = null;
            try
            { 
                // The clipboard is read through SysUtil.TryGetTextFromClipboad with 5 as its
                // argument; a failure is logged and leaves txt null, which disables Paste.
                txt = SysUtil.TryGetTextFromClipboad(5);
            }
            catch(Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
            TextSelection sel = this.txtAddress.Selection;
            if (this.txtAddress.IsReadOnly == true)
            {//読み取り専用
                this.ctxPaste.IsEnabled = false;
                this.ctxCut.IsEnabled = false;
            }
            else
            {//取扱可能
                this.ctxPaste.IsEnabled = (!string.IsNullOrEmpty(txt));
                this.ctxCut.IsEnabled = (sel != null && !string.IsNullOrEmpty(sel.Text));
            }
            this.ctxCopy.IsEnabled = (sel != null && !string.IsNullOrEmpty(sel.Text));
        }

        #endregion アドレスバー/右クリックメニュー

        #region メッセージ/ダウンロード通知のウィンドウイベント


        /// <summary>
        /// An already open message is closed first so the new text starts a fresh popup. When
        /// minimized the popup is opened hidden, and StateChanged shows it again on restore. Each
        /// call starts its own five-second timer, and each timer closes the popup and clears the
        /// text when it fires.
        /// </summary>
        public void ShowNotify(string msg)
        {
            if (this.popSaveUserDataNotify.IsOpen)
            {
                this.popSaveUserDataNotify.IsOpen = false;
                this.popSaveUserDataNotify.StaysOpen = false;
            }
            //アプリケーションが最小化されている場合は表示しない
            //Popupが表示できない現象あり
            if (this.WindowState == WindowState.Minimized)
            {
                this.popSaveUserDataNotify.Visibility = Visibility.Hidden;
            }
            this.popMessage.Text = msg;
            this.popSaveUserDataNotify.StaysOpen = true;
            this.popSaveUserDataNotify.IsOpen = true;

            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Stops the one-shot timer, closes the message popup and clears its text and StaysOpen.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            this.popSaveUserDataNotify.IsOpen = false;
            this.popMessage.Text = "";
            this.popSaveUserDataNotify.StaysOpen = false;
        }

        /// <summary>
        /// Closes the download popup only while the Open button is hidden, so a completion notice
        /// that replaced a start notice within five seconds stays open.
        /// </summary>
        private void Timer_Tick2(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            if (popFileOpen.Visibility != Visibility.Visible)
            {
                this.popDownloadNotify.IsOpen = false;
                this.popDownloadNotify.StaysOpen = false;
            }
        }


        /// <summary>
        /// Closes the save notification once it has been acknowledged.
        /// </summary>
        private void Balloon_OkButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            this.popSaveUserDataNotify.IsOpen = false;//確認したので通知を閉じる
        }

        private void popCloseSaveUserDataNotify_Click(object sender, RoutedEventArgs e)
        {
            this.popSaveUserDataNotify.IsOpen = false;
        }

        #endregion メッセージ/ダウンロード通知のウィンドウイベント

        /// <summary>
        /// Tab while a completion notice is open moves focus, through the address box, onto the
        /// notice's Open button and stops normal tab navigation. Enter while focus is inside the
        /// editable address box navigates to its text.
        /// </summary>
        private void winProMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {//Tab移動
                if (popFileOpen.Visibility == Visibility.Visible && this.popDownloadNotify.IsOpen == true)
                {//ダウンロード通知が開いている
                    //アドレスバーが選ばれていれば該当に飛ばす
                    this.txtAddress.Focus();

                    //ダウンロード情報ポップアップにTab移動できるよう制御
                    popFileOpen.Focus();
                    e.Handled = true;
                    return;
                }
            }
            if (e.Key == Key.Enter && GetAddresbarFocus() && !this.txtAddress.IsReadOnly)
            {//アドレスバーで確定：入力されたURLへ遷移
                ViewModel?.NavigateUrl(this.txtAddress.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tab from the Open button returns focus to the active tab's content, queued on that
        /// host's dispatcher; the key is not marked handled.
        /// </summary>
        private void popFileOpen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {//Tab移動
                var viewModel = this.DataContext as MainWindowViewModel;
                if (viewModel != null)
                {
                    viewModel.ActiveAppHost.Dispatcher.BeginInvoke((Action)(() =>
                    {

                        viewModel.ActiveAppHost.SetFocus();
                    }));
                }
            }
        }

        /// <summary>
        /// Recomputes tab header widths for the new size and closes the bookmark overflow panel if
        /// it is open.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeTabWidth();

            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.IsOverflowOpen)
            {
                vm.IsOverflowOpen = false;
            }
        }

        /// <summary>
        /// Popups are separate windows that do not minimize with their owner, so open notifications
        /// are hidden on minimize and shown again on restore; IsOpen stays true throughout so they
        /// can come back. Any state change also closes the overflow panel.
        /// </summary>
        private void winProMain_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {//最小化
                if (this.popDownloadNotify.IsOpen)
                {//WPFと同様の動きをさせる
                    this.popDownloadNotify.Visibility = Visibility.Hidden;
                }

                if (this.popSaveUserDataNotify.IsOpen)
                {
                    this.popSaveUserDataNotify.Visibility = Visibility.Hidden;
                }

            }
            else if (this.WindowState != WindowState.Minimized) //==WindowState.Maximized || Normal
            {//非最小化
                if (this.popDownloadNotify.IsOpen)
                {//通知再表示
                    this.popDownloadNotify.Visibility = Visibility.Visible;
                }

                if (this.popSaveUserDataNotify.IsOpen)
                {
                    this.popSaveUserDataNotify.Visibility = Visibility.Visible;
                }

            }

            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.IsOverflowOpen)
            {
                vm.IsOverflowOpen = false;
            }
        }

        #region タブのサイズ変更
        /// <summary>
        /// Shares the tab strip width among the tab headers found by the name
        /// PART_HeaderStackPanel: 66 units are reserved at the left and 36 per tab, the rest is
        /// split evenly and clamped to 20–150. For an 800-wide control with 5 tabs, (800 - 66) -
        /// 180 = 554 and 554 / 5 = 110.8 each; with 2 tabs, 662 / 2 = 331 is clamped to 150.
        /// </summary>
        public void ResizeTabWidth()
        {
            var result = this.InitialTabablzControl.Descendants<StackPanel>()
                                                    .Where(p => p.Name == "PART_HeaderStackPanel").ToList();
            if (result != null && result.Count > 0)
            {
                int cnt = result.Count;
                double tabLimitLeft = 66;
                double tabAreaWidth = (this.InitialTabablzControl.ActualWidth - tabLimitLeft) - (36 * cnt);
                double tabWidth = tabAreaWidth / cnt;
                if (tabWidth > 150) { tabWidth = 150; }
                if (tabWidth < 20) { tabWidth = 20; }
                foreach (StackPanel p in result)
                {
                    p.Width = tabWidth;
                }
            }
        }

        #region ×ボタンにマウスカーソルを当てたまま停止しない対応

        /// <summary>
        /// thumbに格納されたsenderを記憶しておく
        /// </summary>
        private object MiddleMouseDownSender = null;

        /// <summary>
        /// 中ボタン押下開始位置
        /// </summary>
        private Point startPoint;

        /// <summary>
        /// Remembers which tab thumb received a middle-button press; MouseUp closes that tab only
        /// if the release happens on the same thumb and no drag intervened.
        /// </summary>
        private void PART_Thumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                MiddleMouseDownSender = sender;
            }
        }

        /// <summary>
        /// ×ボタンのリリースイベント
        /// システムとしてマウスが動いて停止しないため、クリックに変化がない場合は、thumbの制御で××ボタンを押下したように処理する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_Thumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A middle click on the only remaining tab closes the whole window through Closing;
            // otherwise the thumb's tab view model is closed. The remembered sender is cleared in
            // finally, so one press can close at most one tab.
            try
            {
                if (e.ChangedButton == MouseButton.Middle
                    && e.MiddleButton == MouseButtonState.Released
                    && sender == MiddleMouseDownSender)
                {
                    if (this.InitialTabablzControl.Items.Count == 1)
                    {
                        this.Close();
                        return;
                    }

                    var viewModel = this.DataContext as MainWindowViewModel;
                    if (viewModel != null)
                    {
                        //vmに対応するタブアイテムを閉じる
                        var sourceItem = (((Thumb)sender).DataContext) as DragTabHeaderedItemViewModel;
                        if (sourceItem != null)
                        {
                            viewModel.CloseTabitem(sourceItem, true);
                        }
                    }
                }
            }
            finally
            {
                MiddleMouseDownSender = null;
            }
        }


        //固定タブかつオーバー時ドラッグの抑制（ドロップ時だけ抑制だとボタン同士の場合位置がずれてくるので、抑制）
        private void PART_Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records where the middle button went down, relative to the root, for the
            // drag-distance check in MouseMove.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                startPoint = e.GetPosition(null);
            }
        }

        /// <summary>
        /// Moving further than the system drag distance with the middle button down forgets the
        /// pressed thumb, so the release no longer closes the tab. With a 4-unit minimum, for
        /// example, a 5-unit horizontal move cancels the close.
        /// </summary>
        private void PART_Thumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(null);
                Vector diff = startPoint - mousePos;

                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    //ドラッグでのクローズを抑制
                    MiddleMouseDownSender = null;
                }
            }
        }

        #endregion ×ボタンにマウスカーソルを当てたまま停止しない対応

        //最後に×ボタンを押して、カーソルが遷移したままWindow_PreviewMouseDownが通過しない場合対応
        private void InitialTabablzControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Deferred width recalculation after a close-button close: it runs once when the mouse
            // leaves the tab strip and then clears the flag.
            if (this.IsTabBtnClose)
            {
                ResizeTabWidth();
                this.IsTabBtnClose = false;
            }
        }

        #endregion タブのサイズ変更

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("");
        }

        /// <summary>
        /// Marks the mouse-down handled so it does not route on from this text block.
        /// </summary>
        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #region "ブックマーク制御"

        /// <summary>
        /// Each enabled bookmark becomes its own Menu with a one-item source, styled as MenuStyle
        /// and appended to the toolbar. Disabled items are ignored. One Menu per bookmark is what
        /// GetMenuItemIndex and RemoveBookmarkBarItem rely on when they work by toolbar position.
        /// </summary>
        public void SetBookmarkBarItem(TreeDataViewModel item)
        {
            if (!item.IsEnabled)
            {
                //無効の場合は制御しない
                return;
            }
            //新規ブックマークをメニューバーに設定する
            Menu menu = new Menu();
            menu.ItemsSource = new ObservableCollection<TreeDataViewModel>() { item };
            menu.Style = FindResource("MenuStyle") as Style;
            this.toolBar.Items.Add(menu);
        }

        public void RemoveBookmarkBarItem(TreeDataViewModel item)
        {
            if (!item.IsEnabled)
            {
                //無効の場合は制御しない
                return;
            }
            //ブックマークバーと削除情報を比較し一致したものを削除する
            for (int i = this.toolBar.Items.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift the indexes still to be visited;
                // every Menu containing the item is removed, duplicates included.
                Menu menu = this.toolBar.Items[i] as Menu;
                if (menu != null && menu.Items.Contains(item))
                {
                    this.toolBar.Items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds the bar from the direct children of bookBar; a null bar leaves it empty.
        /// Disabled children are skipped, the same rule SetBookmarkBarItem uses.
        /// </summary>
        public void ResetBookmarkBarItem(TreeDataViewModel bookBar)
        {
            this.toolBar.Items.Clear();
            if (bookBar != null)
            {
                foreach (TreeDataViewModel item in bookBar.Nodes)
                {
                    if (item.IsEnabled)
                    {
                        //新規ブックマークをメニューバーに設定する
                        Menu menu = new Menu();
                        menu.ItemsSource = new ObservableCollection<TreeDataViewModel>() { item };
                        menu.Style = FindResource("MenuStyle") as Style;
                        this.toolBar.Items.Add(menu);
                    }
                }
            }
        }

        //http://codezine.jp/article/detail/176?p=3
        #region ドラッグ＆ドロップ

        private const int DROP_NORMAL = 0;
        /// <summary>
        /// DropState codes: DROP_FRONT inserts the dragged item before the hovered one and
        /// DROP_BACK after it; -1 marks a drag cancelled with Escape.
        /// </summary>
        private const int DROP_FRONT = 1;
        private const int DROP_BACK = 2;
        private const int DROP_DIR = 3;

        /// <summary>
        /// Adorner layer currently holding the ghost; it changes when the ghost is rebuilt for the
        /// bar or the overflow panel.
        /// </summary>
        private AdornerLayer mainLayer;
        private MenuItem dragItem;
        /// <summary>
        /// Toolbar position of the dragged item's Menu, or -1 when there is none; compared with the
        /// hovered index to skip drops that would change nothing.
        /// </summary>
        private int dragItemIndex = -1;
        private Point dragStartPos;
        /// <summary>
        /// True when the drag started on an item inside the overflow panel.
        /// </summary>
        private bool IsDragItemInPanel;
        /// <summary>
        /// True while the ghost has been rebuilt for the other container (bar or overflow panel)
        /// than the one the drag started in.
        /// </summary>
        private bool IsChangeGhost;
        private DragAdorner dragGhost;
        /// <summary>
        /// Last hovered item with a usable drop side; DragOver clears it again when the hover would
        /// not move anything, so the drop step skips it.
        /// </summary>
        private MenuItem dragEnterItem;
        private Point dragEnterItemPt;
        /// <summary>
        /// Panel of the overflow popup, used to position the ghost after it has switched there.
        /// </summary>
        private UIElement popUpParent;
        private AdornerLayer LineAdornerLayer;
        private LineAdorner LineAdorner;
        private AdornerLayer RectAdornerLayer;
        private RectangleAdorner RectAdorner;
        /// <summary>
        /// Half-second timer started while a bookmark is dragged over the overflow button and
        /// stopped on DragLeave.
        /// </summary>
        private DispatcherTimer MouseWatcher;
        /// <summary>
        /// Set by DragOver to the side where the item would land and read once DoDragDrop returns.
        /// </summary>
        private int DropState;

        /// <summary>
        /// Records the pressed item, its bar position and whether it lies in the overflow panel
        /// before any drag starts; the start point is relative to the item itself.
        /// </summary>
        private void MenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragItem = sender as MenuItem;
            this.dragItemIndex = GetMenuItemIndex(this.dragItem);
            this.IsDragItemInPanel = ToolBarHelper.GetIsInOverflowPanel(this.dragItem);
            if (this.dragItem != null)
            {
                var target = this.dragItem.DataContext as TreeDataViewModel;
                if (target != null)
                {
                    //ドラッグ開始位置とドラッグ終了位置まで一定以上の距離があるかチェックするため、ドラッグ開始位置を覚えておく
                    //ドラッグ開始位置 → MenuItemの左上 すると、範囲チェックは画面左上から見たMenuItemの左上からの範囲になる
                    dragStartPos = e.GetPosition(this.dragItem);
                }
            }
        }

        /// <summary>
        /// Starts a drag once the mouse moves beyond the system drag distance with the left button
        /// held on the same item that was pressed. Only enabled bookmarks that either have no
        /// parent or whose parent's uid equals GrobalInfo.QaBarGUID can be dragged; the drag runs
        /// synchronously and its result is applied afterwards.
        /// </summary>
        private void MenuItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var menuItem = sender as MenuItem;

            //メニューバーアイテムを移動
            if (e.LeftButton == MouseButtonState.Pressed && this.dragGhost == null && this.dragItem == menuItem)
            {
                var target = this.dragItem.DataContext as TreeDataViewModel;
                if (target != null)
                {
                    if (!target.IsEnabled || (target.Parent != null && target.Parent.ItemUid != GrobalInfo.QaBarGUID))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                Point position = e.GetPosition(menuItem);
                if (SystemParameters.MinimumHorizontalDragDistance < Math.Abs(position.X - dragStartPos.X)
                    || SystemParameters.MinimumVerticalDragDistance < Math.Abs(position.Y - dragStartPos.Y))
                {
                    //アイテムをドロップできるように設定
                    this.toolBar.AllowDrop = true;

                    //ドラッグ中に半透明でだぶって表示するオブジェクトを作成
                    // AdornerLayer にドラッグ中に写しこむ画像として半透明オブジェクトを追加する
                    var source = e.OriginalSource as FrameworkElement;
                    // The ghost lives on the adorner layer of the nearest Panel above the pressed
                    // element; without such a panel no drag starts.
                    var panel = (source != null) ? source.FindParent<Panel>() : null;
                    if (panel == null)
                    {
                        return;
                    }
                    mainLayer = AdornerLayer.GetAdornerLayer(panel);
                    // The ghost's anchor is 5 units from the left edge and at half the item
                    // height, e.g. (5, 12) for a 24-high item.
                    this.dragGhost = new DragAdorner(panel, this.dragItem, new Point(5,this.dragItem.ActualHeight / 2));

                    mainLayer.Add(this.dragGhost);

                    //ドロップ処理実行
                    //ドラッグを開始します。 ここのthis.dragItemは引き渡すデータです。
                    var viewModel = this.DataContext as MainWindowViewModel;
                    // IsBookBarDrag tells QueryContinueDrag, DragOver and the overflow button
                    // handlers that a bookmark drag is running; it is cleared after DoDragDrop
                    // returns.
                    viewModel.IsBookBarDrag = true;
                    DragDrop.DoDragDrop(this.dragItem, this.dragItem, DragDropEffects.Move);

                    // DoDragDrop blocks until the drop ends, so by this point DragOver has already
                    // set dragEnterItem and DropState. A DropState of -1 means Escape cancelled
                    // the drag, and dropping an item onto itself is skipped. Only DROP_FRONT
                    // (line before the target) is passed as true; DROP_BACK means after the target.
                    if (this.DropState >= 0 && this.dragItem != null && this.dragEnterItem != null && this.dragItem != this.dragEnterItem)
                    {
                        viewModel.DropBookmarkData(this.dragItem.DataContext as TreeDataViewModel, this.dragEnterItem.DataContext as TreeDataViewModel, this.DropState == DROP_FRONT);
                    }
                    viewModel.IsBookBarDrag = false;
                    // If the last hover target is on the bar rather than in the overflow panel,
                    // the overflow panel is closed.
                    if (this.dragEnterItem != null)
                    {
                        bool isInPanel = ToolBarHelper.GetIsInOverflowPanel(this.dragEnterItem);
                        if (!isInPanel)
                        {
                            viewModel.IsOverflowOpen = false;
                        }
                    }
                    // Every drag field and both indicator adorners are reset whatever the outcome,
                    // so the next press starts from scratch.
                    mainLayer.Remove(this.dragGhost);
                    this.dragGhost = null;
                    this.dragItem = null;
                    this.dragItemIndex = -1;
                    this.IsDragItemInPanel = false;
                    this.IsChangeGhost = false;
                    this.dragEnterItem = null;
                    this.dragEnterItemPt = new Point();
                    if (this.LineAdornerLayer != null)
                    {
                        this.LineAdornerLayer.Remove(this.LineAdorner);
                        this.LineAdorner = null;
                        this.LineAdornerLayer = null;
                    }
                    if (this.RectAdornerLayer != null)
                    {
                        this.RectAdornerLayer.Remove(this.RectAdorner);
                        this.RectAdorner = null;
                        this.RectAdornerLayer = null;
                    }
                    this.toolBar.AllowDrop = false; //ドロップ禁止に戻す
                }
            }
        }

        /// <summary>
        /// FrameworkElementからのキャプチャ
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public RenderTargetBitmap RenderBitmap(FrameworkElement element)
        {
            // Renders the element at 96 DPI into a bitmap of its actual size, truncated to whole
            // pixels, by painting a VisualBrush of it onto a DrawingVisual, so the capture starts
            // at the element's own origin wherever it sits in the window.
            double nLeft = 0.0f;
            double nTop = 0.0f;
            int nWidth = (int)element.ActualWidth;
            int nHeight = (int)element.ActualHeight;
            const double dpiX = 96;
            const double dpiY = 96;
            PixelFormat _pixFormat = PixelFormats.Default;

            VisualBrush vb = new VisualBrush(element);
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();
            dc.DrawRectangle(vb, null, new Rect(nLeft, nTop, nWidth, nHeight));
            dc.Close();

            RenderTargetBitmap rtb = new RenderTargetBitmap(nWidth, nHeight, dpiX, dpiY, _pixFormat);
            rtb.Render(dv);

            return rtb;
        }

        /// <summary>
        /// Escape sets DropState to -1 and cancels the drag. During a bookmark drag each query
        /// moves the ghost to the cursor relative to the ghost's panel: the panel under the drag
        /// source while unchanged, and after a switch the menu button's panel when the drag began
        /// in the overflow, otherwise the popup panel. A cursor at (400, 60) with the panel at
        /// (100, 50) gives offsets (300, 10).
        /// </summary>
        private void MenuItem_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                this.DropState = -1;
                e.Action = DragAction.Cancel;
            }
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel == null || !viewModel.IsBookBarDrag)
            {
                return;
            }
            if (this.dragGhost != null)
            {
                if (!this.IsChangeGhost)
                {
                    var target = e.OriginalSource as FrameworkElement;
                    var panel = (target != null) ? target.FindParent<Panel>() : null;
                    //ドラッグ情報が変化しないと更新できないため、マウスポインタの位置取得
                    Point p = CursorInfo.GetNowPosition(this);
                    //Windowの左上の位置を取得する
                    Point pWindow = this.PointFromScreen(panel.PointToScreen(new Point(0, 0)));
                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                    this.dragGhost.TopOffset = p.Y - pWindow.Y;
                }
                else if (this.IsDragItemInPanel)
                {
                    //ドラッグ要素が隠れたメニューにあるときはメニュー基準で位置を合わせる
                    var target = this.miMenu;
                    var panel = (target != null) ? target.FindParent<Panel>() : null;
                    Point p = CursorInfo.GetNowPosition(this);
                    //Windowの左上の位置を取得する
                    Point pWindow = this.PointFromScreen(panel.PointToScreen(new Point(0, 0)));
                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                    this.dragGhost.TopOffset = p.Y - pWindow.Y;
                }
                else
                {
                    //隠れたパネルへ移動したときはパネル基準で位置を合わせる
                    var target = this.popUpParent;
                    var panel = (target != null) ? target.FindParent<Panel>() : null;
                    Point p = CursorInfo.GetNowPosition(this);
                    //Windowの左上の位置を取得する
                    Point pWindow = this.PointFromScreen(panel.PointToScreen(new Point(0, 0)));
                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                    this.dragGhost.TopOffset = p.Y - pWindow.Y;
                }
            }
        }

        /// <summary>
        /// For each hovered bookmark other than the dragged one it records the drop target,
        /// rebuilds the ghost when the pointer crosses between the bar and the overflow panel,
        /// skips drops that would leave the order unchanged, and draws a line on the side where the
        /// item would land while setting DropState. The event is marked handled in every case.
        /// </summary>
        private void MenuItem_DragOver(object sender, DragEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel == null || !viewModel.IsBookBarDrag)
            {
                return;
            }
            var target = sender as MenuItem;
            if (target != null)
            {
                if (target != this.dragItem)
                {
                    var checkTarget = target.DataContext as TreeDataViewModel;
                    if (checkTarget != null)
                    {
                        this.dragEnterItem = null;
                        this.dragEnterItemPt = new Point();
                        this.dragEnterItem = target;
                        // The hovered item's top-left corner in window coordinates.
                        this.dragEnterItemPt = this.PointFromScreen(this.dragEnterItem.PointToScreen(new Point(0, 0)));
                        int dragEnterIndex = this.GetMenuItemIndex(this.dragEnterItem);
                        var enterItem = this.dragEnterItem.DataContext as TreeDataViewModel;

                        var pDragEnter = e.GetPosition(target);
                        var isInOverflow = ToolBarHelper.GetIsInOverflowPanel(this.dragEnterItem);
                        var target2 = dragEnterItem as FrameworkElement;
                        var panel = (target2 != null) ? target2.FindParent<Panel>() : null;
                        Point p = CursorInfo.GetNowPosition(this);
                        Point pWindow = this.PointFromScreen(panel.PointToScreen(new Point(0, 0)));
                        if (this.IsDragItemInPanel == false)//ドラッグ要素がツールバーにあるとき
                        {//隠れたパネルに移動したか判定
                         // （ドラッグ要素が隠れていない図式　＆　移動先要素が隠れているなら画像変更）
                            if (isInOverflow == true)
                            {
                                // Dragging from the bar into the overflow: the ghost moves to the
                                // popup panel's adorner layer, is rebuilt over that panel and gets
                                // the dragged item's picture again; IsChangeGhost ensures this
                                // happens once per crossing.
                                if (this.IsChangeGhost == false)
                                {
                                    this.mainLayer.Remove(this.dragGhost);//ゴーストだけ消して、再生成する
                                    this.dragGhost = null;
                                    var o = dragEnterItem as FrameworkElement;
                                    var par = (o != null) ? target2.FindParent<Panel>() : null;
                                    this.mainLayer = AdornerLayer.GetAdornerLayer(par);
                                    this.popUpParent = par;
                                    this.dragGhost = new DragAdorner(par, par, new Point(5, par.ActualHeight / 2));

                                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                                    this.dragGhost.TopOffset = p.Y - pWindow.Y;
                                    //画像をドラッグ前のに変える
                                    this.dragGhost.ChangeVisualBrush(this.dragItem);
                                    this.mainLayer.Add(this.dragGhost);
                                    this.IsChangeGhost = true;
                                }
                            }
                            else
                            {
                                // Back from the overflow onto the bar: the ghost returns to the
                                // dragged item's own panel, built with the overload that takes
                                // 0.5, and the switch flag is cleared.
                                if (this.IsChangeGhost == true)
                                {

                                    this.mainLayer.Remove(this.dragGhost);//ゴーストだけ消して、再生成する
                                    this.dragGhost = null;
                                    var o = dragItem as FrameworkElement;
                                    var par = (o != null) ? o.FindParent<Panel>() : null;
                                    this.mainLayer = AdornerLayer.GetAdornerLayer(par);
                                    this.dragGhost = new DragAdorner(par
                                                        , this.dragItem, 0.5, new Point(5, this.dragItem.ActualHeight / 2));
                                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                                    this.dragGhost.TopOffset = p.Y - pWindow.Y;

                                    this.mainLayer.Add(this.dragGhost);
                                    this.IsChangeGhost = false;
                                }
                            }
                        }
                        else//ドラッグ項目がパネル上にあるとき
                        {
                            if (isInOverflow == false)//ツールバーに移動したなら画像戻す
                            {//描画上はMenuBar上での移動と同じに見えるので、処理はしない。

                                // A drag that started in the overflow panel now over the bar: the
                                // ghost is rebuilt on the hovered item's panel with the main menu
                                // item as its base, then given the dragged item's picture.
                                if (this.IsChangeGhost == false)
                                {
                                    this.mainLayer.Remove(this.dragGhost);//ゴーストだけ消して、再生成する
                                    this.dragGhost = null;
                                    var o = dragEnterItem as FrameworkElement;
                                    var par = (o != null) ? o.FindParent<Panel>() : null;
                                    this.mainLayer = AdornerLayer.GetAdornerLayer(par);
                                    this.dragGhost = new DragAdorner(par
                                                        , this.miMenu, new Point(5, this.miMenu.ActualHeight / 2));

                                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                                    this.dragGhost.TopOffset = p.Y - pWindow.Y;
                                    //画像をドラッグ前のに変える
                                    this.dragGhost.ChangeVisualBrush(this.dragItem);
                                    this.mainLayer.Add(this.dragGhost);
                                    this.IsChangeGhost = true;
                                }
                            }
                            else
                            {
                                // Back into the overflow panel: the ghost returns to the dragged
                                // item's panel and the switch flag is cleared.
                                if (this.IsChangeGhost == true)
                                {

                                    this.mainLayer.Remove(this.dragGhost);//ゴーストだけ消して、再生成する
                                    this.dragGhost = null;
                                    var o = dragItem as FrameworkElement;
                                    var par = (o != null) ? o.FindParent<Panel>() : null;
                                    this.mainLayer = AdornerLayer.GetAdornerLayer(par);
                                    this.dragGhost = new DragAdorner(par
                                                        , this.dragItem, new Point(5, this.dragItem.ActualHeight / 2));
                                    this.dragGhost.LeftOffset = p.X - pWindow.X;
                                    this.dragGhost.TopOffset = p.Y - pWindow.Y;
                                    this.mainLayer.Add(this.dragGhost);
                                    this.IsChangeGhost = false;
                                }
                            }

                        }
                        #region メニューバーの移動
                        //ドロップ禁止ラインを削除
                        if (this.LineAdornerLayer != null)
                        {
                            // Any indicator from the previous DragOver is removed before a new one
                            // is decided, so at most one line shows at a time.
                            this.LineAdornerLayer.Remove(this.LineAdorner);
                            this.LineAdorner = null;
                            this.LineAdornerLayer = null;
                        }
                        if (this.RectAdornerLayer != null)
                        {
                            this.RectAdornerLayer.Remove(this.RectAdorner);
                            this.RectAdorner = null;
                            this.RectAdornerLayer = null;
                        }

                        // Hovering the half of a neighbour that touches the dragged item would
                        // drop it where it already is. On the bar the right half of the item one
                        // index lower and the left half of the item one index higher are ignored;
                        // in the overflow the same test uses Y. Dragging item 3 over item 2 at X
                        // 40 of a 60-wide item: 40 > 30, so no line and no target.
                        if ((this.dragItemIndex >= 0))
                        {
                            if (isInOverflow == false)//dragEnteItemがpanelに存在するか
                            {//目標要素が存在しなければ処理は行わない
                                if (this.dragItemIndex - dragEnterIndex == 1)
                                {//移動前要素の1つ前がターゲットであれば
                                    if (pDragEnter.X > this.dragEnterItem.ActualWidth / 2)
                                    {//なにもしない
                                        this.dragEnterItem = null;
                                        this.dragEnterItemPt = new Point();
                                        return;
                                    }

                                }
                                else if (dragEnterIndex - this.dragItemIndex == 1)
                                {//移動前要素の1つ後ろがターゲットであれば
                                    if (pDragEnter.X <= this.dragEnterItem.ActualWidth / 2)
                                    {//なにもしない
                                        this.dragEnterItem = null;
                                        this.dragEnterItemPt = new Point();
                                        return;
                                    }
                                }
                            }
                            else
                            {//目標要素が存在しなければ処理は行わない
                                if (this.dragItemIndex - dragEnterIndex == 1)
                                {//移動前要素の1つ前がターゲットであれば
                                    if (pDragEnter.Y > this.dragEnterItem.ActualHeight / 2)
                                    {//なにもしない
                                        this.dragEnterItem = null;
                                        this.dragEnterItemPt = new Point();
                                        return;
                                    }

                                }
                                else if (dragEnterIndex - this.dragItemIndex == 1)
                                {//移動前要素の1つ後ろがターゲットであれば
                                    if (pDragEnter.Y <= this.dragEnterItem.ActualHeight / 2)
                                    {//なにもしない
                                        this.dragEnterItem = null;
                                        this.dragEnterItemPt = new Point();
                                        return;
                                    }
                                }
                            }
                        }
                        //y座標の高さで線の開始点終了点判定
                        LineAdornerLayer = AdornerLayer.GetAdornerLayer(panel);
                        // The indicator is drawn on the hovered item's panel layer, 2 units thick,
                        // in a fixed colour.
                        LineAdorner = new LineAdorner(target)
                        {
                            AllowDrop = true
                            ,
                            Color = new SolidColorBrush(Color.FromArgb(255, 44, 165, 221))
                            ,Thickness = 2
                        };
                        // DROP_BACK places the item after the target and DROP_FRONT before it. On
                        // the bar the split is by X, giving a vertical indicator line at the right
                        // or left edge. In the overflow panel the split is by Y, giving a
                        // horizontal line at the bottom or top edge.
                        if (isInOverflow == false)
                        {
                            // A 100-wide item hovered at X 70: 70 > 50, so the line is drawn at X
                            // 102, just past the right edge, and the drop goes after it.
                            if (pDragEnter.X > dragEnterItem.ActualWidth / 2)
                            {
                                LineAdorner.StartPt = new Point(target.ActualWidth + 2, 2);
                                LineAdorner.EndPt = new Point(target.ActualWidth + 2, target.ActualHeight);
                                DropState = DROP_BACK;
                            }
                            else
                            {
                                LineAdorner.StartPt = new Point(2, 2);
                                LineAdorner.EndPt = new Point(2, target.ActualHeight);
                                DropState = DROP_FRONT;
                            }
                        }
                        else
                        {
                            // A 24-high row hovered at Y 10: 10 <= 12, so the line runs along the
                            // top edge and the drop goes before it.
                            if (pDragEnter.Y > dragEnterItem.ActualHeight / 2)
                            {
                                LineAdorner.StartPt = new Point(0, target.ActualHeight);
                                LineAdorner.EndPt = new Point(target.ActualWidth, target.ActualHeight);
                                DropState = DROP_BACK;
                            }
                            else
                            {
                                LineAdorner.StartPt = new Point(0, 0);
                                LineAdorner.EndPt = new Point(target.ActualWidth, 0);
                                DropState = DROP_FRONT;
                            }
                        }
                        LineAdornerLayer.Add(LineAdorner);
                        #endregion メニューバーの移動
                        e.Handled = true;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Leaving a bookmark stops the overflow timer so it cannot open the panel after the
        /// pointer has moved on.
        /// </summary>
        private void MenuItem_DragLeave(object sender, DragEventArgs e)
        {
            MouseWatcher.Stop();
        }

        /// <summary>
        /// Fires after half a second over the overflow button: a closed overflow panel is opened by
        /// checking the button and the timer stops; if the panel is already open the timer keeps
        /// running until a DragLeave stops it.
        /// </summary>
        private void MouseWatcher_Tick(object sender, EventArgs e)
        {
            if (OverflowButton != null)
            {
                if (OverflowButton.IsChecked == false)
                {
                    OverflowButton.IsChecked = true;
                    MouseWatcher.Stop();
                }
            }
        }

        private void toolBar_Drop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Finds the Menu above the item and returns its position in toolBar.Items, or -1 when the
        /// item is not under a toolbar Menu; the third bookmark Menu on the bar returns 2.
        /// </summary>
        private int GetMenuItemIndex(MenuItem mi)
        {
            int index = -1;

            var menu = mi.FindParent<System.Windows.Controls.Menu>();
            if (menu != null)
            {
                for (int i = 0; i < this.toolBar.Items.Count; i++)
                {
                    if (this.toolBar.Items[i] == menu)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// 表示地点のずれ修正用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OverflowButton_DragEnter(object sender, DragEventArgs e)
        {
            // Starts the half-second watcher only during a bookmark drag, so a brief hover over
            // the overflow button opens nothing.
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel.IsBookBarDrag)
            {
                MouseWatcher.Start();
            }
        }

        /// <summary>
        /// 表示地点のずれ修正用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OverflowButton_DragLeave(object sender, DragEventArgs e)
        {
            // Stops the watcher when a bookmark drag leaves the button before it fires.
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel.IsBookBarDrag)
            {
                MouseWatcher.Stop();
            }
        }

        #endregion ドラッグ＆ドロップ

        #endregion "ブックマーク制御"

        /// <summary>
        /// Returns the size of the tabContent presenter when both its dimensions are positive,
        /// otherwise the whole window's size, for example before the tab content has been laid out.
        /// </summary>
        public System.Windows.Size GetTabContentSize()
        {
            System.Windows.Size tabsize = new System.Windows.Size(this.ActualWidth, this.ActualHeight);
            var cnt = SysUtil.FindChild<ContentControl>(this.InitialTabablzControl, "tabContent");
            if (cnt != null && cnt.ActualWidth > 0 && cnt.ActualHeight > 0)
            {
                tabsize.Width = cnt.ActualWidth;
                tabsize.Height = cnt.ActualHeight;
            }
            return tabsize;
        }

        #region "全画面対応"

        // フルスクリーン状態を保持するフラグ
        private bool _isBrowserFullScreen = false;

        // フルスクリーン解除時に元に戻すための値を退避する領域
        private WindowStyle _backupWindowStyle;

        /// <summary>
        /// Saved on entering full screen and restored on leaving, together with the style, resize
        /// mode and the two margins.
        /// </summary>
        private WindowState _backupWindowState;

        private bool _backupTopmost;

        private ResizeMode _backupResizeMode;

        private Thickness _backupTabMargin;

        private Thickness _backupTopChromeMargin;

        /// <summary>
        /// Repeated calls in the same direction return at once, so the backups are never
        /// overwritten with full-screen values. Full screen is a borderless, non-resizable
        /// maximized window with zero margins and hidden tab headers; leaving restores the saved
        /// values and tells the view model. Without a MainWindowViewModel nothing changes.
        /// </summary>
        public void SetFullScreen(bool isFull)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if(vm == null) { return; }

            if (isFull)
            {
                if (_isBrowserFullScreen)
                    return;

                _isBrowserFullScreen = true;
                // 現在の状態をバックアップしておく
                _backupWindowStyle = WindowStyle;
                _backupWindowState = WindowState;
                _backupResizeMode = ResizeMode;
                _backupTabMargin = this.InitialTabablzControl.Margin;
                _backupTopChromeMargin = dpTopChrome.Margin;

                // 全画面化する
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                //フルスクリーンはうまく動かない
                WindowState = WindowState.Maximized;

                // 表示要素の位置調整
                this.dpTopChrome.Margin = new Thickness(0);
                this.InitialTabablzControl.Margin = new Thickness(0);

                this.InitialTabablzControl.IsHeaderPanelVisible = false;

                vm.IsBrowserFullScreen = true;
            }
            else
            {
                if (!_isBrowserFullScreen)
                    return;

                _isBrowserFullScreen = false;
                // バックアップから元に戻す
                this.dpTopChrome.Margin = _backupTopChromeMargin;
                this.InitialTabablzControl.Margin = _backupTabMargin;
                this.InitialTabablzControl.IsHeaderPanelVisible = true;
                // Style and resize mode are restored before the saved state, the same order used
                // on entry.
                WindowStyle = _backupWindowStyle;
                ResizeMode = _backupResizeMode;
                WindowState = _backupWindowState;
                vm.IsBrowserFullScreen = false;
            }
        }

        #endregion 全画面対応

        #region ビューモデルのイベントハンドラへの中継（XAMLから）

        /// <summary>
        /// Null when DataContext is not a MainWindowViewModel; every relay below then does nothing
        /// because of the null-conditional call.
        /// </summary>
        private MainWindowViewModel ViewModel => this.DataContext as MainWindowViewModel;

        /// <summary>
        /// XAML handlers that pass sender and args unchanged to the view model method of the same
        /// name.
        /// </summary>
        private void PrevButtonClick(object sender, RoutedEventArgs e) => ViewModel?.PrevButtonClick(sender, e);
        private void HomeButtonClick(object sender, RoutedEventArgs e) => ViewModel?.HomeButtonClick(sender, e);
        private void SecureIconClick(object sender, RoutedEventArgs e) => ViewModel?.SecureIconClick(sender, e);
        private void EscapeKeyDown(object sender, RoutedEventArgs e) => ViewModel?.EscapeKeyDown(sender, e);
        private void ShowCertClick(object sender, RoutedEventArgs e) => ViewModel?.ShowCertClick(sender, e);
        private void AddBookmarkClick(object sender, RoutedEventArgs e) => ViewModel?.AddBookmarkClick(sender, e);
        private void SsoEditClick(object sender, RoutedEventArgs e) => ViewModel?.SsoEditClick(sender, e);
        private void DownloadMenuClick(object sender, RoutedEventArgs e) => ViewModel?.DownloadMenuClick(sender, e);
        private void HistoryMenuClick(object sender, RoutedEventArgs e) => ViewModel?.HistoryMenuClick(sender, e);
        private void SavePageMenuClick(object sender, RoutedEventArgs e) => ViewModel?.SavePageMenuClick(sender, e);
        private void BookmarkMgrClick(object sender, RoutedEventArgs e) => ViewModel?.BookmarkMgrClick(sender, e);
        private void BookmarkImportClick(object sender, RoutedEventArgs e) => ViewModel?.BookmarkImportClick(sender, e);
        private void CommonBkRefreshClick(object sender, RoutedEventArgs e) => ViewModel?.CommonBkRefreshClick(sender, e);
        private void SmartOnRefreshClick(object sender, RoutedEventArgs e) => ViewModel?.SmartOnRefreshClick(sender, e);
        private void SubCodeMenuClick(object sender, RoutedEventArgs e) => ViewModel?.SubCodeMenuClick(sender, e);
        private void LaunchWordMenuClick(object sender, RoutedEventArgs e) => ViewModel?.LaunchWordMenuClick(sender, e);
        private void LaunchExcelMenuClick(object sender, RoutedEventArgs e) => ViewModel?.LaunchExcelMenuClick(sender, e);
        private void LaunchPowerPointMenuClick(object sender, RoutedEventArgs e) => ViewModel?.LaunchPowerPointMenuClick(sender, e);
        private void BookMarkClick(object sender, MouseButtonEventArgs e) => ViewModel?.BookMarkClick(sender, e);

        /// <summary>
        /// アプリメニュー（miSsd/miSsm/miSsf）：DataContextのアプリ情報のメニュー処理
        /// </summary>
        private void AppMenuClick(object sender, RoutedEventArgs e) => ((sender as FrameworkElement)?.DataContext as OriginalApplicationViewModelBase)?.AppMenuClick(sender, e);

        #endregion
    }
}
