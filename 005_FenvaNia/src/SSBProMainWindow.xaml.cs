/*
 * Code-behind for the main browser window, wiring its WPF controls to a view model that raises
 * requests for focus, address, status text and security state changes. OnDataContextChanged
 * subscribes to those requests, and each handler updates the address box, the status tooltip or
 * the padlock colour. Several keyboard and focus actions run through short-lived BackgroundWorkers
 * that sleep briefly and then act in RunWorkerCompleted on the UI thread. Popups for download
 * progress and saved user data close themselves after five seconds through DispatcherTimers. The
 * window's size and placement are restored in SourceInitialized and saved in Closing, and on some
 * OS versions the window frame is extended with DWM glass.
 */
using Microsoft.Win32;
using SecureBrowserUserControl;
using FenvaNia.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using WpfCommonLib;
using System.ComponentModel;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Web;
using System.Windows.Media.Effects;
namespace FenvaNia
{
    /// <summary>
    /// SSBProMainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SSBProMainWindow : WindowBase
    {
        /// <summary>
        /// Extends the DWM frame into the client area by the given margins; a negative HRESULT
        /// return means the call failed, and the callers then fall back to an opaque brush.
        /// </summary>
        [DllImport("DwmApi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

        /// <summary>
        /// Returns the window that currently has the foreground, so status text is shown only while
        /// this window is the foreground window.
        /// </summary>
        [DllImportAttribute("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// When true, winProMain_Closing skips the close confirmation and the retry of the user
        /// data save, and goes straight to saving settings and tearing down the view model.
        /// </summary>
        public bool IsFinal;
        /// <summary>
        /// Set elsewhere when a tab's close button is used; InitialTabablzControl_MouseLeave
        /// consumes it to resize the tabs once and then clears it.
        /// </summary>
        public bool IsTabBtnClose;
        /// <summary>
        /// Guards winProMain_Activated, so SetSSDApp is only called once initialisation has set
        /// this flag.
        /// </summary>
        public bool IsInit;
        /// <summary>
        /// Shared by the menu and bookmark submenu handlers: the IME state is saved here when
        /// either submenu opens and written back when it closes.
        /// </summary>
        public InputMethodState BackupImeState         { get; set; }

        private bool _imeFlag = false;

        /// <summary>
        /// Shared settings instance that supplies the trace mode flag, the quick access folder path
        /// and the OS version used throughout this window.
        /// </summary>
        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        private Logger logger = Logger.Instance;

        /// <summary>
        /// Identifier passed with every download notification text to
        /// popFileNameReader.RaiseNotificationEvent.
        /// </summary>
        private string DLNotifyGUID = "9B35D31E - 6CC4 - 442D - 87D3 - EEC4EC3E6B7E";

        /// <summary>
        /// One reused worker that delays the address box caret reset after a location change;
        /// RequestLocationChanged starts it only when it is not already busy.
        /// </summary>
        private BackgroundWorker m_AddresSetter = new BackgroundWorker();

        public SSBProMainWindow()
        {
            // InitializeComponent must come first, because every handler below touches the named
            // XAML elements it creates.
            InitializeComponent();

            // Registers this window as the application's main window, which the DWM fallback code
            // later uses to reach its Background.
            Application.Current.MainWindow = this;

            Window window = Window.GetWindow(spViewArea);
            if (window != null)
            {
                // A tooltip popup does not follow its owner window on its own, so the offset is
                // nudged by one and set back; the change forces the popup to recompute its
                // position after every window move.
                window.LocationChanged += delegate (object sender, EventArgs args)
                {
                    double offset = ttStatusText.HorizontalOffset;
                    ttStatusText.HorizontalOffset = offset + 1;  
                    ttStatusText.HorizontalOffset = offset;
                };
            }

            // View model events are hooked as soon as a DataContext is assigned, so the window
            // must get its DataContext for any of the request handlers to run.
            DataContextChanged += OnDataContextChanged;

            // Both handlers are attached once here; every later RunWorkerAsync call reuses them.
            m_AddresSetter.DoWork += new DoWorkEventHandler(m_AddresSetter_DoWork);
            m_AddresSetter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_AddresSetter_RunWorkerCompleted);

            if (GrobalInfo.IsTraceMode)
                this.Title += " (Debug)";
        }

        /// <summary>
        /// Runs on the UI thread after the delay in m_AddresSetter_DoWork and puts the caret at the
        /// start of the address text, so a long URL shows its beginning instead of its end.
        /// </summary>
        void m_AddresSetter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            txtAddress.CaretPosition = txtAddress.Document.ContentStart;
            txtAddress.ScrollToHome();
            txtAddress.UpdateLayout();
        }

        /// <summary>
        /// Waits about 100 ms in total (10 passes of 10 ms, i running 0 to 90 in steps of 10),
        /// calling DoEvents on each pass, before the completion handler moves the caret.
        /// </summary>
        void m_AddresSetter_DoWork(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < 100; i += 10)
            {
                DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Subscribes to each request event that the new DataContext supports; a view model may
        /// implement any subset of the four interfaces, and each one is tested on its own.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is IRequestControlFocusViewModel)
            {
                ((IRequestControlFocusViewModel)e.NewValue).RequestControlFocus += SSBProMainWindow_RequestControlFocus;
            }

            if (e.NewValue is IRequestLocationChangedViewModel)
            {
                ((IRequestLocationChangedViewModel)e.NewValue).RequestLocationChanged += SSBProMainWindow_RequestLocationChanged;
            }

            if (e.NewValue is IRequestStatusTextChangedViewModel)
            {
                ((IRequestStatusTextChangedViewModel)e.NewValue).RequestStatusTextChanged += SSBProMainWindow_RequestStatusTextChanged;
            }
            if (e.NewValue is IRequestSecurityStateChangeViewModel)
            {
                ((IRequestSecurityStateChangeViewModel)e.NewValue).RequestSecurityStateChanged += SSBProMainWindow_RequestSecurityStateChanged;
            }
        }

        /// <summary>
        /// Switches between full screen and normal mode: full screen removes the border, maximises,
        /// stays topmost and collapses the 30-pixel toolbar row, and the normal branch puts all
        /// four back.
        /// </summary>
        public void SetFullScreen(bool isFull)
        {
            if (isFull)
            {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.Topmost = true;
                // Row 0 holds the toolbar; its height is set to 0 here and to 30 in the normal
                // branch.
                gdMain.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                gdToolBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.WindowState = WindowState.Normal;
                this.Topmost = false;
                gdMain.RowDefinitions[0].Height = new GridLength(30, GridUnitType.Pixel);
                gdToolBar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows or hides the link status tooltip at the bottom of the view area. Text is shown
        /// only when the window is not topmost (so not in full screen), has a handle, is the
        /// foreground window and the text is not empty; any other case closes the tooltip.
        /// </summary>
        void SSBProMainWindow_RequestStatusTextChanged(object sender, RequestStatusTextChangedEventArgs e)
        {
            IntPtr handle = GetForegroundWindow();
            // GetForegroundWindow is compared with this window's own handle so that status text
            // from a background window never pops up over other applications.
            if (!this.Topmost && this.WindowHandle != IntPtr.Zero && !string.IsNullOrEmpty(e.StatusText) && handle == this.WindowHandle)
            {
                MainWindowViewModel vm = sender as MainWindowViewModel;
                if (vm != null)
                {
                    Uri uriResult = null;
                    // A status text that is an absolute URI pointing into the quick access folder
                    // is hidden, and the tooltip text is cleared as well.
                    if (Uri.TryCreate(e.StatusText, UriKind.RelativeOrAbsolute, out uriResult) && uriResult.IsAbsoluteUri)
                    {
                        try
                        {
                            // GetFullPath normalises the local path before the Contains test
                            // against QuickAccessDirPath; any exception from parsing or
                            // normalising is swallowed, and the checks below still run.
                            string decPath = System.IO.Path.GetFullPath(uriResult.LocalPath);
                            if (!string.IsNullOrEmpty(decPath) && decPath.Contains(GrobalInfo.QuickAccessDirPath))
                            {
                                ttStatusText.IsOpen = false;
                                tbStatusText.Text = "";
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // On a page that is itself inside the quick access folder, the placeholder
                    // link text javascript:void(0) is also suppressed instead of being shown.
                    var browserControl = vm.ActiveAppHost as BrowserControl;
                    if (browserControl != null && !string.IsNullOrEmpty(browserControl.PageUrl))
                    {
                        uriResult = null;
                        if (Uri.TryCreate(browserControl.PageUrl, UriKind.RelativeOrAbsolute, out uriResult) && uriResult.IsAbsoluteUri)
                        {
                            try
                            {
                                string decPagePath = System.IO.Path.GetFullPath(uriResult.LocalPath);
                                if (!string.IsNullOrEmpty(decPagePath) && decPagePath.Contains(GrobalInfo.QuickAccessDirPath) && (e.StatusText == "javascript:void(0)"))
                                {
                                    ttStatusText.IsOpen = false;
                                    tbStatusText.Text = "";
                                    return;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // These fixed completion messages, and any text that mentions about:blank, close
                // the tooltip instead of showing it.
                if (e.StatusText == "完了"                 ||
                    e.StatusText == "ページが表示されました" ||
                    e.StatusText == "Done"                 ||
                    e.StatusText.Contains("about:blank")
                    )
                {
                    ttStatusText.IsOpen = false;
                }
                else
                {
                    // The tooltip may use at most nine tenths of the view area's width; for
                    // example, an 800-pixel area gives a MaxWidth of 720.
                    double maxWidth = spViewArea.ActualWidth - (spViewArea.ActualWidth / 10);
                    if(maxWidth < 0)
                        maxWidth = spViewArea.ActualWidth;
                    // A vertical offset of -20 places the tooltip 20 pixels above its normal
                    // position.
                    ttStatusText.VerticalOffset = -20;
                    ttStatusText.MaxWidth = maxWidth;
                    tbStatusText.Text = e.StatusText;
                    ttStatusText.IsOpen = true;
                }
            }
            else
            {
                ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// Brings focus back to the window and, when the address box is the requested target,
        /// defers the rest to a worker so that the focus change happens after a short delay.
        /// </summary>
        void SSBProMainWindow_RequestControlFocus(object sender, RequestControlFocusEventArgs e)
        {
            this.Focus();

            if (e.FocusedControlType == typeof(CustomAddressTextbox))
            {
                // A new worker is created for each request, and the target type is passed through
                // as the argument and returned as the result.
                BackgroundWorker fcWorker = new BackgroundWorker();
                fcWorker.DoWork += new DoWorkEventHandler(fcWorker_DoWork);
                fcWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fcWorker_RunWorkerCompleted);
                fcWorker.RunWorkerAsync(e.FocusedControlType);
            }
        }

        /// <summary>
        /// Copies the requested control type to the result so that fcWorker_RunWorkerCompleted can
        /// check it on the UI thread.
        /// </summary>
        void fcWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = e.Argument;

            // SelectAllTextメソッド実行と同時にフォーカスをローカライズエンジンに奪われる(Flashの場合)ので、50ms待ってから実行
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// If the address box already has keyboard focus its text is selected in full; otherwise it
        /// only receives keyboard focus on this call.
        /// </summary>
        void fcWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((Type)e.Result == typeof(CustomAddressTextbox))
            {
                if (txtAddress.IsKeyboardFocusWithin || txtAddress.IsFocused)
                {
                    txtAddress.SelectAllText();
                }
                else
                {
                    Keyboard.Focus(txtAddress);
                }
            }
        }

        /// <summary>
        /// Updates the address box when the browser reports a new location. Newlines are removed
        /// before the comparison, so the box is only rewritten when its visible text actually
        /// differs from e.Location.
        /// </summary>
        void SSBProMainWindow_RequestLocationChanged(object sender, RequestLocationChangedEventArgs e)
        {
            TextRange tr = new TextRange(txtAddress.Document.ContentStart, txtAddress.Document.ContentEnd);
            if (tr != null)
            {
                string strLocation = tr.Text.Replace("\r", "").Replace("\n", "");
                if (strLocation != e.Location)
                {
                    string displayUrl = "";
                    // Percent-escapes are decoded with the encoding SysUtil.GetEnc returns for the
                    // location; if decoding throws, displayUrl stays empty and the raw location is
                    // shown instead.
                    try
                    {
                        Encoding enc = SysUtil.GetEnc(e.Location);
                        displayUrl = HttpUtility.UrlDecode(e.Location, enc);
                    }
                    catch
                    {
                    }

                    if (string.IsNullOrEmpty(displayUrl))
                    {
                        tr.Text = e.Location;
                    }
                    else
                    {
                        if (displayUrl.StartsWith("file://"))
                        {
                            Uri uriResult = null;
                            if (Uri.TryCreate(displayUrl, UriKind.RelativeOrAbsolute, out uriResult))
                            {
                                // If GetFullPath throws here, nothing in this method catches it.
                                string decPath = System.IO.Path.GetFullPath(uriResult.LocalPath);
                                if (!string.IsNullOrEmpty(decPath) && decPath.Contains(GrobalInfo.QuickAccessDirPath))
                                {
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

                        tr.Text = displayUrl;
                    }

                    // The caret reset runs through the shared worker; if a reset is already
                    // pending, this change relies on that one.
                    if (!m_AddresSetter.IsBusy)
                        m_AddresSetter.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Lets the base class apply the requested window state, then copies the requested visual
        /// effect onto the window.
        /// </summary>
        protected override void OnRequestWindowState(object sender, RequestWindowStateEventArgs e)
        {
            base.OnRequestWindowState(sender, e);
            Effect = e.Effect;
        }

        /// <summary>
        /// Colours the address box according to whether the view model reports the current site as
        /// trusted.
        /// </summary>
        protected void SSBProMainWindow_RequestSecurityStateChanged(object sender, RequestSecurityStateChangedEventArgs e)
        {
            txtAddress.SetHttpsColor(e.IsTrustSite);
        }

        /// <summary>
        /// Handles closing: hides both notification popups, asks for confirmation unless IsFinal is
        /// set, retries a failed user data save, then saves the window geometry and shuts down the
        /// view model's receiver, hook and proxy settings in that order.
        /// </summary>
        private void winProMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            logger.WriteInfoLog("winProMain_Closing:{0}", IsFinal.ToString());
            popDownloadNotify.IsOpen = false;
            popSaveUserDataNotify.IsOpen = false;

            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            // Without a MainWindowViewModel the close is allowed to go ahead, and no settings are
            // saved.
            if (vm == null)
                return;

            if (IsFinal == false)
            {
                // Any answer other than OK cancels the close.
                MessageBoxResult res = MessageBox.Show(this, Properties.Resources.dlgCloseComfirm, Properties.Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                if (res != MessageBoxResult.OK)
                {
                    e.Cancel = true;
                    return;
                }

                // A failed earlier save is retried here; a Cancel from the retry keeps the window
                // open.
                if (!vm.IsUserDataUpdateSuccess)
                {
                    res = vm.SaveUserdataRetry();
                    if (res == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // A zero size (for example, a window that was never laid out) falls back to the
            // default of 924 by 668 pixels, which matches the defaults in
            // winProMain_SourceInitialized.
            if (this.ActualHeight > 0)
                Settings.Default.WindowHeight = this.ActualHeight;
            else
                Settings.Default.WindowHeight = 668;

            if (this.ActualWidth > 0)
                Settings.Default.WindowWidth = this.ActualWidth;
            else
                Settings.Default.WindowWidth = 924;

            // The placement string saved here is what winProMain_SourceInitialized prefers over
            // the separate width and height on the next start.
            Settings.Default.WindowPlace = WindowPlacement.GetWindowPosition(this);
            Settings.Default.Save();

            // View model teardown comes last, after the settings have been written.
            vm.StopUdpRecv();
            vm.RemoveHook();
            vm.RemoveSecureProxyInfo();
        }

        /// <summary>
        /// True while either the main menu or the bookmark menu has its submenu open.
        /// </summary>
        public bool IsMenuOpen()
        {
            return miMenu.IsSubmenuOpen || miBookmark.IsSubmenuOpen;
        }

        /// <summary>
        /// Closes the access information popup and the status tooltip if they are open.
        /// </summary>
        public void CloseAccessInfo()
        {
            if (popAccessInfo.IsOpen)
            {
                popAccessInfo.IsOpen = false;
            }

            if (ttStatusText.IsOpen)
            {
                ttStatusText.IsOpen = false;
            }

        }

        /// <summary>
        /// Shows the download started popup only while the window is visible, and hides it when the
        /// window is minimised. Names longer than 50 characters are cut to 50 plus an ellipsis, so
        /// a 60-character name becomes 53 characters.
        /// </summary>
        public void ShowDownloadStartNotify(string name)
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    popDownloadNotify.Visibility = Visibility.Hidden;
                }

                if (name.Length > 50)
                {
                    name = name.Substring(0, 50) + "...";
                }

                // The open file button is collapsed for a started download; Timer_Tick2 relies on
                // this to tell a start notice, which it closes, from a finished notice, which it
                // keeps open.
                popFileOpen.Visibility = Visibility.Collapsed;
                popFileName.Text = string.Format(Properties.Resources.msgDlStart, name);
                popDownloadNotify.StaysOpen = true;
                popDownloadNotify.IsOpen = true;

                popFileNameReader.RaiseNotificationEvent(popFileName.Text, DLNotifyGUID);

                // Each call starts its own five-second timer that runs Timer_Tick2 once and stops
                // itself.
                DispatcherTimer _timer = new DispatcherTimer();
                _timer.Interval = new TimeSpan(0, 0, 5);
                _timer.Tick += Timer_Tick2;
                _timer.Start();
            }
            else
            {
                popDownloadNotify.IsOpen = false;
            }
        }

        /// <summary>
        /// Shows the download finished popup with the item stored in the popup's Tag for
        /// OpenDlFile. The open button appears only when showOpen is true, and in that case the
        /// popup does not time out.
        /// </summary>
        public void ShowDownloadCompleteNotify(DownloadItemViewModel item, bool showOpen)
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    popDownloadNotify.Visibility = Visibility.Hidden;
                }

                if (showOpen)
                {
                    popFileOpen.Visibility = Visibility.Visible;
                }
                else
                {
                    popFileOpen.Visibility = Visibility.Collapsed;
                }

                // The same 50-character limit as for the start notice applies to the file name.
                string name = item.FileName;
                if (name.Length > 50)
                {
                    name = name.Substring(0, 50) + "...";
                }

                popFileName.Text = string.Format(Properties.Resources.msgDlEnd, name);
                popDownloadNotify.StaysOpen = true;
                popDownloadNotify.Tag = item;
                popDownloadNotify.IsOpen = true;

                popFileNameReader.RaiseNotificationEvent(popFileName.Text, DLNotifyGUID);
            }
            else
            {
                popDownloadNotify.IsOpen = false;
            }
        }

        public void CloseDownloadCompleteNotify()
        {
            popDownloadNotify.IsOpen = false;
        }

        public void ClosePopUpWindow()
        {
            popDownloadNotify.IsOpen = false;
            popSaveUserDataNotify.IsOpen = false;
        }

        private void popClose_Click(object sender, RoutedEventArgs e)
        {
            popDownloadNotify.IsOpen = false;
        }

        private void popFileOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenDlFile();
        }

        /// <summary>
        /// Keyboard path to open the downloaded file; it only acts while the finished popup is open
        /// with its open button visible.
        /// </summary>
        public void OpenDlFileFromKey()
        {
            if (popFileOpen.Visibility == Visibility.Visible && popDownloadNotify.IsOpen)
            {
                OpenDlFile();
            }
        }

        /// <summary>
        /// Closes the popup first, then asks the view model to show the item saved in the popup's
        /// Tag by ShowDownloadCompleteNotify.
        /// </summary>
        private void OpenDlFile()
        {
            popDownloadNotify.IsOpen = false;

            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                DownloadItemViewModel item = popDownloadNotify.Tag as DownloadItemViewModel;
                vm.ShowDownloadFile(item);
            }
        }

        public bool GetDownloadPopOpenState()
        {
            return popDownloadNotify.IsOpen;
        }

        public bool GetSubmenuOpenState()
        {
            return miMenu.IsSubmenuOpen || miBookmark.IsSubmenuOpen;
        }

        /// <summary>
        /// Handles the keyboard shortcuts: B and M open the bookmark or main menu, D, F, H and S
        /// click the download, personal bookmark, home and SSO edit buttons, and O opens the
        /// downloaded file. Each action runs after a 100 ms worker delay; any other key does
        /// nothing.
        /// </summary>
        public void OpenMenuFromKey(global::System.Windows.Forms.Keys key)
        {
            if (key == System.Windows.Forms.Keys.B || key == System.Windows.Forms.Keys.M)
            {
                MenuItem menu = null;
                Button btnMenu = null;
                object argment = null;
                // The menu case passes the button and the menu item as a two-element list, in that
                // order, which Bkmi_RunWorkerCompleted unpacks by index.
                List<object> args = new List<object> { };
                if (key == System.Windows.Forms.Keys.B)
                {
                    btnMenu = btnBookmark;
                    menu = miBookmark;
                }
                else
                {
                    btnMenu = this.btnMenu;
                    menu = miMenu;
                }
               
                args.Add(btnMenu);
                args.Add(menu);
                argment = args;
                var worker = new BackgroundWorker();
                worker.DoWork += Bkmi_DoWork;
                worker.RunWorkerCompleted += Bkmi_RunWorkerCompleted;
                worker.RunWorkerAsync(argment);
            }
            else if (key == System.Windows.Forms.Keys.D || key == System.Windows.Forms.Keys.F || key == System.Windows.Forms.Keys.H || key == System.Windows.Forms.Keys.S)
            {
                object argment = null;
                if (key == System.Windows.Forms.Keys.D)
                {
                    argment = btnDownload;
                }
                else if(key == System.Windows.Forms.Keys.F)
                {
                    argment = btnPersonalBookmark;
                }
                else if(key == System.Windows.Forms.Keys.H)
                {
                    argment = btnHome;
                }
                else
                {
                    argment = btnSsoEdit;
                }
                var worker = new BackgroundWorker();
                worker.DoWork += Bk_DoWork;
                worker.RunWorkerCompleted += Bk_RunWorkerCompleted;
                worker.RunWorkerAsync(argment);
            }
            else if (key == System.Windows.Forms.Keys.O)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += BkDlFile_DoWork;
                worker.RunWorkerCompleted += BkDlFile_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// After the delay this uses the same guard as the key path, so O does nothing unless the
        /// finished popup shows its open button.
        /// </summary>
        void BkDlFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OpenDlFileFromKey();
        }

        /// <summary>
        /// Focuses the toolbar button, opens the menu through its automation peer's Invoke, then
        /// focuses the first child item so the arrow keys work at once.
        /// </summary>
        void Bkmi_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<object> argemnt = e.Result as List<object>;
            if (argemnt != null && argemnt.Count > 1)
            {
                Button btnMenu = argemnt[0] as Button;
                MenuItem menu = argemnt[1] as MenuItem;
                if (btnMenu != null && menu != null)
                {
                    btnMenu.Focus();
                    IInvokeProvider miInvoker = new MenuItemAutomationPeer(menu);
                    miInvoker.Invoke();
                }
                MenuItem child_menu = menu.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (child_menu != null)
                {
                    child_menu.Focus();
                }
            }
        }

        /// <summary>
        /// Only delays; the completion handler needs no argument.
        /// </summary>
        void BkDlFile_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Waits 100 ms and hands the button and menu list through to Bkmi_RunWorkerCompleted.
        /// </summary>
        void Bkmi_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            e.Result = e.Argument;
        }

        /// <summary>
        /// Clicks the button that Bk_DoWork passed through; a result that is not a Button is
        /// ignored.
        /// </summary>
        void Bk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Button btn = e.Result as Button;
            if (btn != null)
            {
                btn.PerformClick();
            }
        }

        void Bk_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            e.Result = e.Argument;
        }

        /// <summary>
        /// Toggles the main menu's submenu and switches its popup animation to a fade. When it
        /// opens, focus moves to the menu and then to the access info item; when it closes, mouse
        /// capture on the menu bar is released.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            miMenu.IsSubmenuOpen = !miMenu.IsSubmenuOpen;
            // アニメーションをフェードに
            Popup pop = miMenu.Template.FindName("PART_Popup", miMenu) as Popup;
            if (pop != null)
                pop.PopupAnimation = PopupAnimation.Fade;
            if (miMenu.IsSubmenuOpen)
            {
                miMenu.Focus();
                miAccessInfo.Focus();
            }
            else
            {
                mMenu.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Before the bookmark menu opens, the view model's SetSSDApp(true) is called; the menu is
        /// then toggled, and the first bookmark item gets focus when it opens.
        /// </summary>
        private void btnBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (!miBookmark.IsSubmenuOpen)
            {
                MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                if (vm != null)
                {
                    vm.SetSSDApp(true);
                }
            }
            miBookmark.IsSubmenuOpen = !miBookmark.IsSubmenuOpen;
            // アニメーションをフェードに
            Popup pop = miMenu.Template.FindName("PART_Popup", miBookmark) as Popup;
            if (pop != null)
                pop.PopupAnimation = PopupAnimation.Fade;
            if (miBookmark.IsSubmenuOpen)
            {
                miBookmark.Focus();
                MenuItem child_menu = miBookmark.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (child_menu != null)
                {
                    child_menu.Focus();
                }
            }
            else
            {
                mBook.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// True while keyboard focus is anywhere inside the address box.
        /// </summary>
        internal bool GetAddresbarFocus()
        {
            return txtAddress.IsKeyboardFocusWithin;
        }

        /// <summary>
        /// Hides the status tooltip when the pointer leaves the window, but only while a web
        /// browser tab is active.
        /// </summary>
        private void winProMain_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.ActiveAppHost != null && vm.ActiveAppHost.AppTye == AppType.WebBrowser)
            {
                ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// Same rule as MouseLeave: the status tooltip is hidden when the window loses activation
        /// with a browser tab active.
        /// </summary>
        private void winProMain_Deactivated(object sender, EventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.ActiveAppHost != null && vm.ActiveAppHost.AppTye == AppType.WebBrowser)
            {
                ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// Each activation after initialisation, while the window is visible, calls SetSSDApp(true)
        /// on the view model.
        /// </summary>
        private void winProMain_Activated(object sender, EventArgs e)
        {
            if (IsInit && this.Visibility == Visibility.Visible)
            {
                MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                if (vm != null)
                {
                    if (GrobalInfo.IsTraceMode)
                    {
                        logger.WriteInfoLog("winProMain_Activated SetSSDApp");
                    }
                    vm.SetSSDApp(true);
                }
            }
        }
        /// <summary>
        /// Positions the main menu popup and turns the IME off while the menu is open;
        /// BackupImeState keeps the previous state for miMenu_SubmenuClosed.
        /// </summary>
        private void miMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            object MenuDropAlignment = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
            {
                MenuDropAlignment = key.GetValue("MenuDropAlignment");
            }

            Popup pop = miMenu.Template.FindName("PART_Popup", miMenu) as Popup;
            if (pop != null)
            {
                // Placement is deferred to Loaded priority so that the popup child has been
                // measured and ActualWidth is valid. Horizontal offset is the menu item's height
                // minus the popup width, so with a 30-pixel item and a 200-pixel popup it is -170,
                // shifting the popup left.
                pop.Dispatcher.BeginInvoke(new Action(() =>
                {
                    double padding = 0;
                    if (pop.Child != null)
                    {
                        FrameworkElement ele = pop.Child as FrameworkElement;
                        if (ele != null)
                            padding = ele.ActualWidth;

                        pop.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                        pop.PlacementTarget = miMenu;
                        // Ten pixels less than the toolbar height, measured from the menu item.
                        pop.VerticalOffset = this.gdToolBar.ActualHeight - 10;
                        pop.HorizontalOffset = miMenu.ActualHeight - padding;
                    }

                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            // Saved before switching off so that the close handler can restore it.
            BackupImeState = InputMethod.Current.ImeState;
            InputMethod.Current.ImeState = InputMethodState.Off;
        }

        /// <summary>
        /// Restores the IME state saved when the submenu opened.
        /// </summary>
        private void miMenu_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            InputMethod.Current.ImeState = BackupImeState;
        }

        /// <summary>
        /// Same positioning and IME handling as miMenu_SubmenuOpened, applied to the bookmark menu
        /// popup.
        /// </summary>
        private void miBookmark_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            object MenuDropAlignment = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
            {
                MenuDropAlignment = key.GetValue("MenuDropAlignment");
            }

            Popup pop = miBookmark.Template.FindName("PART_Popup", miBookmark) as Popup;
            if (pop != null)
            {
                // The offset again uses the measured popup width after layout; for example, a
                // 28-pixel item with a 250-pixel popup gives -222.
                pop.Dispatcher.BeginInvoke(new Action(() =>
                {
                    double padding = 0;
                    if (pop.Child != null)
                    {
                        FrameworkElement ele = pop.Child as FrameworkElement;
                        if (ele != null)
                            padding += ele.ActualWidth;

                        pop.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                        pop.PlacementTarget = miBookmark;
                        pop.VerticalOffset = this.gdToolBar.ActualHeight - 10;
                        pop.HorizontalOffset = miBookmark.ActualHeight - padding;
                    }

                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            BackupImeState = InputMethod.Current.ImeState;
            InputMethod.Current.ImeState = InputMethodState.Off;
        }

        /// <summary>
        /// Restores the IME state saved when the bookmark submenu opened.
        /// </summary>
        private void miBookmark_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            InputMethod.Current.ImeState = BackupImeState;
        }

        /// <summary>
        /// Anchors the access info popup to the toolbar and toggles it open or closed.
        /// </summary>
        private void miAccessInfo_Click(object sender, RoutedEventArgs e)
        {
            popAccessInfo.PlacementTarget = gdToolBar;
            popAccessInfo.IsOpen = !popAccessInfo.IsOpen;
        }

        /// <summary>
        /// Aligns the access info popup with the toolbar's right side: the offset is the toolbar
        /// width minus the popup width minus 10, so a 900-pixel toolbar and a 300-pixel popup give
        /// 590.
        /// </summary>
        private void popAccessInfo_Opened(object sender, EventArgs e)
        {
            object MenuDropAlignment = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
            {
                MenuDropAlignment = key.GetValue("MenuDropAlignment");
            }
            popAccessInfo.Dispatcher.BeginInvoke(new Action(() =>
            {
                double padding = 10;
                if (popAccessInfo.Child != null)
                {
                    FrameworkElement ele = popAccessInfo.Child as FrameworkElement;
                    if (ele != null)
                        padding += ele.ActualWidth;
                }
                popAccessInfo.HorizontalOffset = gdToolBar.ActualWidth - padding;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void popCertInfo_Opened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that exits as soon as a Background-priority callback
        /// runs, so pending higher-priority work on that dispatcher is processed first.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Clearing Continue makes Dispatcher.PushFrame return for the frame pushed in DoEvents.
        /// </summary>
        private object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// Native MARGINS layout for DwmExtendFrameIntoClientArea; the field order must match the
        /// native struct because the layout is sequential.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        /// <summary>
        /// On load, binds the title area and the three app menu items to parts of the view model,
        /// extends the glass frame on OS versions up to 8, and forces menus to drop left-aligned.
        /// Any exception falls back to the opaque ControlBrush background.
        /// </summary>
        private void winProMain_Loaded(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("winProMain_Loaded");
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            try
            {
                if (vm != null)
                {
                    //タイトルのバインド
                    this.spApp.DataContext = vm;
                    this.miSsd.DataContext = vm.SecureDesktopApp;
                    this.miSsm.DataContext = vm.SecureMailApp;
                    this.miSsf.DataContext = vm.SecureFileApp;
                }

                if (this.GrobalInfo.OsVersion <= 8)
                {
                    // Glass needs a transparent WPF background and a transparent composition
                    // target; otherwise the extended frame is painted over.
                    this.Background = Brushes.Transparent;

                    // テーマ変更イベントリスナー登録
                    SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

                    IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
                    HwndSource mainWindowSrc = System.Windows.Interop.HwndSource.FromHwnd(mainWindowPtr);
                    mainWindowSrc.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);
                    // Margins are in device pixels, scaled from 96 DPI by the horizontal DPI: at
                    // 144 DPI the scale is 1.5, so 5 becomes 8 and 35 becomes 52 through
                    // Convert.ToInt32's round-half-to-even.
                    System.Drawing.Graphics gp = System.Drawing.Graphics.FromHwnd(mainWindowPtr);
                    float dx = gp.DpiX;
                    float dy = gp.DpiY;
                    MARGINS margin = new MARGINS();
                    margin.cxLeftWidth = Convert.ToInt32(5 * (dx / 96.0f));
                    margin.cxRightWidth = Convert.ToInt32(5 * (dx / 96.0f));
                    margin.cyTopHeight = Convert.ToInt32(35 * (dx / 96.0f));
                    margin.cyBottomHeight = Convert.ToInt32(5 * (dx / 96.0f));
                    int compEnable = DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref margin);
                    if (compEnable < 0)
                    {
                        Application.Current.MainWindow.Background = (Brush)this.Resources["ControlBrush"];
                    }
                }

                // When the system setting drops menus to the right, the cached private static
                // field in SystemParameters is overwritten through reflection so WPF lays menus
                // out left to right; if the field is missing, the exception goes to the catch
                // below.
                if (SystemParameters.MenuDropAlignment)
                {
                    //位置する方向を左から右を強制
                    Type t = typeof(SystemParameters);
                    FieldInfo field = t.GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
                    field.SetValue(null, false);
                    var inten = SystemParameters.MenuDropAlignment;                   
                }
            }
            catch
            {
                Application.Current.MainWindow.Background = (Brush)this.Resources["ControlBrush"];
            }
        }

        /// <summary>
        /// Redoes the glass setup after a visual style change, with the same DPI-scaled margins and
        /// ControlBrush fallback as winProMain_Loaded; other preference categories are ignored.
        /// </summary>
        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.VisualStyle)
            {
                /*
                 * Windowsにログオフ/ログオンを伴うテーマ変更を実施した際にSystemEvents_UserPreferenceChangedが呼ばれる
                 * テーマ変更を行った直後に以下の処理を行うと失敗する為(システムのテーマと半透明の同期が行えない)、ロジック止める
                 * EventLog調査するとWindowsLogonが3回呼ばれるが、
                 * ・1回目:Start wizardの達成
                 *          1回目で呼ばれる処理では以下の処理を行わなくても動作に大きな影響は無い
                 * ・2回目:不明。ただし1回目の初期化処理が完了していない模様。
                 *          下記の処理が失敗する為、テーマの切り替えを実施しても半透明にならない
                 * ・3回目:初期化ファイル読み込み完了
                 *          テーマの切り替えを実施すると半透明で動作するがSystemDropShadowChrome(*1)が効かなくなる
                 * 
                 *          *1)WPFアプリケーションのウィンドウ空間で、アプリケーションのウィンドウ空間の外のシャドウを表示する機能を提供するSystemDropShadowChromeクラス
                 */
                System.Threading.Thread.Sleep(1000);

                Application.Current.MainWindow.Background = Brushes.Transparent;
                // 背景を完全に透明にしないと別のアプリ(IE,Chrome)の最小化最大化に影響有り
                // 背景透明な状態にするには、↓の処理とAppXAMLのAppTheme要素に対するBackgroundプロパティを透明化

                // Aero GLOWの利用
                IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
                System.Windows.Interop.HwndSource mainWindowSrc = HwndSource.FromHwnd(mainWindowPtr);
                mainWindowSrc.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

                System.Drawing.Graphics gp = System.Drawing.Graphics.FromHwnd(mainWindowPtr);
                float dx = gp.DpiX;
                float dy = gp.DpiY;
                MARGINS margin = new MARGINS();
                margin.cxLeftWidth = Convert.ToInt32(5 * (dx / 96.0f));
                margin.cxRightWidth = Convert.ToInt32(5 * (dx / 96.0f));
                margin.cyTopHeight = Convert.ToInt32(35 * (dx / 96.0f));
                margin.cyBottomHeight = Convert.ToInt32(5 * (dx / 96.0f));

                int compEnable = DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref margin);
                if (compEnable < 0)
                {
                    Application.Current.MainWindow.Background = (Brush)this.Resources["ControlBrush"];
                }
            }
        }

        /// <summary>
        /// Removes the theme listener added in winProMain_Loaded, under the same OS version
        /// condition.
        /// </summary>
        private void winProMain_Closed(object sender, EventArgs e)
        {
            if (this.GrobalInfo.OsVersion <= 8)
                // テーマ変更イベントリスナー解除
                SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        /// <summary>
        /// Suppresses the context menu for bookmark tree entries that are directories, so only
        /// items (files or links) get the open in new tab and copy URL actions.
        /// </summary>
        private void TextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb != null)
            {
                if (tb.Parent != null)
                {
                    Grid grid = tb.Parent as Grid;
                    if (grid != null)
                    {
                        if (grid.DataContext != null)
                        {
                            TreeDataViewModel data = grid.DataContext as TreeDataViewModel;
                            if (data != null)
                            {
                                if (data.IsDirectory)
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the context menu open in new tab action to the view model.
        /// </summary>
        private void ctxmiOpenNewTab_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                vm.BookMarkOpenNewTabClick(sender, e);
            }
        }

        /// <summary>
        /// Forwards the copy URL action to the view model.
        /// </summary>
        private void ctxmiCopyUrl_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                vm.BookMarkCopyUrlClick(sender, e);
            }
        }

        /// <summary>
        /// Forwards key releases in the bookmark list to the view model.
        /// </summary>
        private void Bookmark_KeyUp(object sender, KeyEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                vm.BookMarkKeyUp(sender, e);
            }
        }

        private void ctxCut_Click(object sender, RoutedEventArgs e)
        {
            txtAddress.Cut();
        }

        private void ctxCopy_Click(object sender, RoutedEventArgs e)
        {
            txtAddress.Copy();
        }

        /// <summary>
        /// Pastes the clipboard text into the address box as a single line: the clipboard is
        /// briefly replaced with a copy that has CR and LF removed, pasted, and then set back to
        /// the original text. Clipboard failures are logged and the paste is skipped.
        /// </summary>
        private void ctxPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string temp = Clipboard.GetText();

                if (!string.IsNullOrEmpty(temp))
                {
                    string original = temp;
                    string previewData = temp.Replace("\r", "").Replace("\n", "");
                    Clipboard.SetDataObject(previewData);
                    txtAddress.Paste();
                    Clipboard.SetDataObject(original);
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// Enables the context menu items for the current state: a read-only box disables paste and
        /// cut, paste needs clipboard text, and cut and copy need a non-empty selection. A
        /// COMException while reading the clipboard leaves temp null, which disables paste.
        /// </summary>
        private void txtAddress_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            string temp = null;
            try
            {
                temp = Clipboard.GetText();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            TextSelection ts = txtAddress.Selection;
            if (txtAddress.IsReadOnly)
            {
                ctxPaste.IsEnabled = false;
                ctxCut.IsEnabled = false;
            }
            else
            {
                ctxPaste.IsEnabled = !string.IsNullOrEmpty(temp);
                ctxCut.IsEnabled = (ts != null) && !string.IsNullOrEmpty(ts.Text);
            }
            ctxCopy.IsEnabled = (ts != null) && !string.IsNullOrEmpty(ts.Text);
        }

        /// <summary>
        /// Popups are separate windows and do not minimise with the owner, so open notification
        /// popups are hidden on minimise and made visible again on any other state.
        /// </summary>
        private void winProMain_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                if (popDownloadNotify.IsOpen)
                {
                    popDownloadNotify.Visibility = Visibility.Hidden;
                }

                if (popSaveUserDataNotify.IsOpen)
                {
                    popSaveUserDataNotify.Visibility = Visibility.Hidden;
                }
            }
            else if (this.WindowState != WindowState.Minimized)
            {
                if (popDownloadNotify.IsOpen)
                {
                    popDownloadNotify.Visibility = Visibility.Visible;
                }

                if (popSaveUserDataNotify.IsOpen)
                {
                    popSaveUserDataNotify.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Shows a message in the user data popup, closing any current one first, and hides it
        /// while minimised. A new five-second timer closes it through Timer_Tick.
        /// </summary>
        public void ShowNotify(string msg)
        {
            if (popSaveUserDataNotify.IsOpen)
            {
                popSaveUserDataNotify.IsOpen = false;
                popSaveUserDataNotify.StaysOpen = false;
            }

            if (this.WindowState == WindowState.Minimized)
            {
                popSaveUserDataNotify.Visibility = Visibility.Hidden;
            }

            popMessage.Text = msg;
            popSaveUserDataNotify.StaysOpen = true;
            popSaveUserDataNotify.IsOpen = true;

            DispatcherTimer _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 5);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        /// <summary>
        /// Stops its own timer so it fires once, then closes the popup and clears the message.
        /// </summary>
        private void Timer_Tick(Object sender, EventArgs e)
        {
            DispatcherTimer t = sender as DispatcherTimer;
            t.Stop();
            popSaveUserDataNotify.IsOpen = false;
            popMessage.Text = "";
            popSaveUserDataNotify.StaysOpen = false;
        }

        /// <summary>
        /// Closes the download popup only while the open button is hidden, so a start notice times
        /// out but a finished notice that offers to open the file stays until the user closes it.
        /// </summary>
        private void Timer_Tick2(Object sender, EventArgs e)
        {
            DispatcherTimer t = sender as DispatcherTimer;
            t.Stop();
            if (popFileOpen.Visibility != Visibility.Visible)
            {
                popDownloadNotify.IsOpen = false;
                popDownloadNotify.StaysOpen = false;
            } 
        }

        private void Balloon_OkButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
        }

        private void popCloseSaveUserDataNotify_Click(object sender, RoutedEventArgs e)
        {
            popSaveUserDataNotify.IsOpen = false;
        }

        /// <summary>
        /// Tab moves focus into the finished download popup's open button while that popup is open
        /// with the button visible.
        /// </summary>
        private void winProMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if (popFileOpen.Visibility == Visibility.Visible && popDownloadNotify.IsOpen)
                {
                    txtAddress.Focus();
                    popFileOpen.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Tab from the open button hands focus back to the active app host, queued on that host's
        /// dispatcher.
        /// </summary>
        private void popFileOpen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                if (vm != null)
                {
                    vm.ActiveAppHost.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        vm.ActiveAppHost.SetFocus();
                    }));
                }
            }
        }

        /// <summary>
        /// Restores the saved window placement, or the saved width and height with defaults of 924
        /// by 668, before the window is shown. The window handle exists at this point, so the view
        /// model's message hook is installed here too.
        /// </summary>
        private void winProMain_SourceInitialized(object sender, EventArgs e)
        {
            logger.WriteInfoLog("winProMain_SourceInitialized");

            if (!string.IsNullOrEmpty(Settings.Default.WindowPlace))
            {
                WindowPlacement.SetWindowPosition(Settings.Default.WindowPlace, this);
            }
            else
            {
                if (Settings.Default.WindowHeight > 0)
                    this.Height = Settings.Default.WindowHeight;
                else
                    this.Height = 668;

                if (Settings.Default.WindowWidth > 0)
                    this.Width = Settings.Default.WindowWidth;
                else
                    this.Width = 924;
            }

            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                vm.SetWindowMessageHook();
            }
            else
            {
                logger.WriteInfoLog("vm is null");
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeTabWidth();
        }

        /// <summary>
        /// Gives every tab header the same width: the control width minus 66, minus 36 per tab,
        /// divided by the tab count, clamped to 20 to 150. With a width of 1000 and 4 tabs,
        /// (1000-66-144)/4 = 197.5 becomes 150; with 20 tabs, 214/20 = 10.7 becomes 20.
        /// </summary>
        public void ResizeTabWidth()
        {
            List<StackPanel> list = InitialTabablzControl.Descendants<StackPanel>().Where(p => p.Name == "PART_HeaderStackPanel").ToList();

            if (list != null && list.Count > 0)
            {
                int c = list.Count;
                double initWidth = InitialTabablzControl.ActualWidth - 66 - (36 * c);
                double baseWidth = initWidth / c;

                if (baseWidth > 150)
                {
                    baseWidth = 150;
                }
                if (baseWidth < 20)
                {
                    baseWidth = 20;
                }

                foreach (StackPanel sp in list)
                {
                    sp.Width = baseWidth;
                }
            }
        }

        /// <summary>
        /// The tab header that received a middle button press; it is cleared on release or once the
        /// pointer moves beyond the drag distance.
        /// </summary>
        object MiddleMouseDownSender;
        /// <summary>
        /// Window-relative position of the middle button press, used to detect a drag.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Records which tab header got a middle button press, so the release can be matched to the
        /// same header.
        /// </summary>
        private void PART_Thumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
                MiddleMouseDownSender = sender;
        }

        /// <summary>
        /// Middle click on a tab header closes that tab through the view model, or closes the whole
        /// window when it is the only tab. Press and release must be on the same header without a
        /// drag, and the finally block clears the pending press in every case.
        /// </summary>
        private void PART_Thumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Middle && e.MiddleButton == MouseButtonState.Released && sender == MiddleMouseDownSender)
                {
                    if (InitialTabablzControl.Items.Count == 1)
                    {
                        this.Close();
                    }
                    else
                    {
                        MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                        if (vm != null)
                        {
                            DragTabHeaderedItemViewModel mvm = ((Thumb)sender).DataContext as DragTabHeaderedItemViewModel;

                            if (mvm != null)
                            {
                                vm.CloseTabitem(mvm, true);
                            }
                        }
                    }
                }
            }
            finally
            {
                MiddleMouseDownSender = null;
            }
        }

        /// <summary>
        /// Preview fires before MouseDown, so the start point is known before the sender is
        /// recorded.
        /// </summary>
        private void PART_Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
                startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Moving further than the system's minimum drag distance with the middle button down
        /// cancels the pending close; for example, with a 4-pixel minimum, a 5-pixel move cancels
        /// it.
        /// </summary>
        private void PART_Thumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                Point mouseDevPos = e.GetPosition(null);
                Vector diff = startPoint - mouseDevPos;
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                    ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance
                   )
                {
                    MiddleMouseDownSender = null;
                }
            }
        }

        /// <summary>
        /// Tab resizing after a close button is deferred until the pointer leaves the tab strip,
        /// and then runs once.
        /// </summary>
        private void InitialTabablzControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsTabBtnClose)
            {
                ResizeTabWidth();
                IsTabBtnClose = false;
            }
        }
    }
}
