/*
 * Supplies the main window's menu, toolbar and status bindings, and runs the menu commands behind
 * them. Most properties wrap a backing field and raise PropertyChanged when set. Others are
 * recomputed on every read from ActiveAppHost, SelectedItem, m_AppList or GrobalInfo, and no code
 * here raises a notification for them except DisableDownload. Commands are created on first access
 * and then reused. The support-information command passes CreateSupportInfo_DoWork,
 * CreateSupportInfo_ProgressChanged and CreateSupportInfo_RunWorkerCompleted to a
 * ProgressDialogViewModel. DoWork sets IsCollectSysInfo and CollectSysInfoProcId so that
 * vm_CancelEvent can stop the msinfo32 step.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using WpfCommonLib;
using SecureBrowserUserControl;
using FenvaNia.Properties;
using System.Windows.Automation;
using System.Windows.Automation.Peers;


namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// 証明書情報
        /// </summary>
        public string CertInfoIssureName
        {
            get
            {
                // With no active host the binding gets an empty string rather than null.
                if (ActiveAppHost == null)
                    return "";
                return ActiveAppHost.CertInfoIssureName;
            }
            set
            {
                ActiveAppHost.CertInfoIssureName = value;
                OnPropertyChanged("CertInfoIssureName");
            }
        }

        /// <summary>
        /// アプリメニューの表示/非表示
        /// </summary>
        public Visibility AppMenuVisibility
        {
            get
            {
                // The menu is shown as soon as any one application in m_AppList is Visible. A null
                // list, an empty list, or a list where every entry is hidden gives Collapsed.
                if (m_AppList == null || m_AppList.Count == 0)
                {
                    return Visibility.Collapsed;
                }
                foreach (OriginalApplicationViewModelBase app in m_AppList)
                {
                    if (app.Visible == Visibility.Visible)
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// SMART ONメニューの表示/非表示
        /// </summary>
        public Visibility SmartOnMenuVisibility
        {
            get
            {
                // The menu appears only when the configured port is positive. Zero or a negative
                // value hides it.
                if (GrobalInfo.m_MarsPort > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #region[メニュー情報]

        #region[Baseアプリ情報]

        /// <summary>
        /// サブコード表示可不可
        /// </summary>
        public Visibility SubcodeVisibility
        {
            get
            {
                return _SubcodeVisibility;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // triggers no binding update.
                if (_SubcodeVisibility != value)
                {
                    _SubcodeVisibility = value;
                    OnPropertyChanged("SubcodeVisibility");
                }
            }
        }

        /// <summary>
        /// Auth認証エラー表示
        /// </summary>
        public Visibility AuthFailedVisibility
        {
            get
            {
                return _AuthFailedVisibility;
            }
            set
            {
                if (_AuthFailedVisibility != value)
                {
                    _AuthFailedVisibility = value;
                    OnPropertyChanged("AuthFailedVisibility");
                }
            }
        }


        /// <summary>
        /// セキュアデスクトップアプリ情報
        /// </summary>
        public SecureDesktopAppViewModel SecureDesktopApp
        {
            get
            {
                return _SecureDesktopApp;
            }
            set
            {
                if (_SecureDesktopApp != null)
                {
                    _SecureDesktopApp = value;
                    OnPropertyChanged("SecureDesktopApp");
                }
            }
        }

        /// <summary>
        /// セキュアメールアプリ情報
        /// </summary>
        public SecureMailAppViewModel SecureMailApp
        {
            get
            {
                return _SecureMailApp;
            }
            set
            {
                if (_SecureMailApp != null)
                {
                    _SecureMailApp = value;
                    OnPropertyChanged("SecureMailApp");
                }
            }
        }

        /// <summary>
        /// セキュアファイルアプリ情報
        /// </summary>
        public SecureFileAppViewModel SecureFileApp
        {
            get
            {
                return _SecureFileApp;
            }
            set
            {
                if (_SecureFileApp != null)
                {
                    _SecureFileApp = value;
                    OnPropertyChanged("SecureFileApp");
                }
            }
        }
        /// <summary>
        /// FileZenファイルアプリ情報
        /// </summary>
        public FileZenAppViewModel FileZenApp
        {
            get
            {
                return _FileZenApp;
            }
            set
            {
                if (_FileZenApp != null)
                {
                    _FileZenApp = value;
                    OnPropertyChanged("FileZenApp");
                }
            }
        }
        /// <summary>
        /// FileZenSファイルアプリ情報
        /// </summary>
        public FileZenAppViewModel FileZenSApp
        {
            get
            {
                return _FileZenSApp;
            }
            set
            {
                if (_FileZenSApp != null)
                {
                    _FileZenSApp = value;
                    OnPropertyChanged("FileZenSApp");
                }
            }
        }
        #endregion
        #endregion[メニュー情報]

        /// <summary>
        /// デスクトップアプリの印刷許可/不許可（true:アプリ表示）
        /// </summary>
        public bool AllowPrint
        {
            get
            {
                return _AllowPrint;
            }
            set
            {
                // Unlike the guarded setters above, this setter raises PropertyChanged on every
                // assignment, even when the value is unchanged.
                _AllowPrint = value;
                OnPropertyChanged("AllowPrint");
            }
        }

        //20150512 ダウンロード管理
        /// <summary>
        /// 添付ファイルの保存ボタンの表示有無
        /// </summary>
        public bool AllowDownload
        {
            get
            {
                return _AllowDownload;
            }
            set
            {
                _AllowDownload = value;
                OnPropertyChanged("AllowDownload");
                // DisableDownload has no backing field and is derived from _AllowDownload. It must
                // therefore be notified here, or bindings to it would keep the old value.
                OnPropertyChanged("DisableDownload");
            }
        }

        /// <summary>
        /// 添付ファイルの保存ボタンの無効有無
        /// </summary>
        public bool DisableDownload
        {
            get
            {
                // Always the inverse of AllowDownload. It exists so views can bind a disabled
                // state directly, without a converter.
                return (!_AllowDownload);
            }
        }

        /// <summary>
        /// 添付ファイル保存ボタンの制御アイテム
        /// </summary>
        public int DownloadState
        {
            get
            {
                return _DownloadState;
            }
            set
            {
                // The integer is stored as given. Nothing here checks its range.
                if (_DownloadState != value) { 
                    _DownloadState = value;
                    OnPropertyChanged("DownloadState");
                }
            }
        }

        /// <summary>
        /// デスクトップアプリのブックマーク編集許可/不許可（true:アプリ表示・編集項目表示）
        /// </summary>
        public bool AllowPersonalBookmark
        {
            get
            {
                return _AllowPersonalBookmark;
            }
            set
            {
               // Raises PropertyChanged on every assignment, including unchanged values.
               _AllowPersonalBookmark = value;
                OnPropertyChanged("AllowPersonalBookmark");
            }
        }

        /// <summary>
        /// 新規Wordファイルの作成許可/不許可（true:新規Wordファイル作成可能）
        /// </summary>
        public bool LaunchWordEnabled
        {
            get
            {
                return _LaunchWordEnabled;
            }
            set
            {
                _LaunchWordEnabled = value;
                OnPropertyChanged("LaunchWordEnabled");
            }
        }
        /// <summary>
        /// 新規Excelファイルの作成許可/不許可（true:新規Excelファイル作成可能）
        /// </summary>
        public bool LaunchExcelEnabled
        {
            get
            {
                return _LaunchExcelEnabled;
            }
            set
            {
                _LaunchExcelEnabled = value;
                OnPropertyChanged("LaunchExcelEnabled");
            }
        }
        /// <summary>
        /// 新規PowerPointファイルの作成許可/不許可（true:新規PowerPointファイル作成可能）
        /// </summary>
        public bool LaunchPowerPointEnabled
        {
            get
            {
                return _LaunchPowerPointEnabled;
            }
            set
            {
                _LaunchPowerPointEnabled = value;
                OnPropertyChanged("LaunchPowerPointEnabled");
            }
        }

        /// <summary>
        /// 印刷可能性（true:印刷可能）
        /// </summary>
        public bool EnablePrint
        {
            get {
                // Web hosts can always print. A file viewer decides through its own IsPrintEnable.
                // Every other host type, and no host at all, gives false.
                if  (ActiveAppHost != null)
                {
                    if (ActiveAppHost.AppTye == AppType.web)
                    {
                        return true;
                        }
                    else if (ActiveAppHost.AppTye == AppType.file_viewer)
                    {
                        // The cast depends on every host whose AppTye is file_viewer being a
                        // FileViewerControl.
                        return ((FileViewerControl)ActiveAppHost).IsPrintEnable();
                    }
                }
                return false;
            }
        }

        /// <summary>
        ///検索可能（true:検索可能）
        /// </summary>
        public bool EnableSearch    //only Web_Browser.
        {
            get
            {
                // Only web hosts allow search. Any other type, or a null host, returns false.
                if (ActiveAppHost != null)
                {
                    if (ActiveAppHost.AppTye == AppType.web)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// デバッグ可能(true:デバッグ可能).
        /// </summary>
        public bool DebugEnable {
            get
            {
                // Read straight from the client settings on each access. There is no setter or
                // notification here.
                return  GrobalInfo.IsTraceMode;
            }
        }


        /// <summary>
        /// ブラウザのアドレスがユーザによる編集可不可(false:通常どおり編集可)
        /// </summary>
        public bool IsReadonlyAddress
        {
            get
            {
                return _IsReadonlyAddress;
            }
            set
            {
                // Raises PropertyChanged on every assignment, including unchanged values.
                _IsReadonlyAddress = value;
                OnPropertyChanged("IsReadonlyAddress");
            }
        }


        /// <summary>
        /// ブックマークやファイル共有、メール共有機能を使用可不可
        /// </summary>
        public bool AllowUserData
        {
            get
            {
                return _AllowUserData;
            }
            set
            {
                _AllowUserData = value;
                OnPropertyChanged("AllowUserData");
            }
        }


        /// <summary>
        /// 認証フォームを使用可不可
        /// </summary>
        public bool AuthFormEnabled
        {
            get
            {
                return _AuthFormEnabled;
            }
            set
            {
                _AuthFormEnabled = value;
                OnPropertyChanged("AuthFormEnabled");
            }
        }

        /// <summary>
        /// 画面表示形式
        /// </summary>
        public int AuthFormStyle
        {
            get
            {
                return _AuthFormStyle;
            }
            set
            {
                // The guard means a value equal to the current one raises no notification.
                // SetAuthFormStyle depends on this when it reassigns 1 or 2.
                if (_AuthFormStyle != value)
                {
                    _AuthFormStyle = value;
                    OnPropertyChanged("AuthFormStyle");
                }
            }
        }


        /// <summary>
        /// 起動時のモード
        /// </summary>
        public int InstallMode
        {
            get
            {
                return _InstallMode;
            }
            set
            {
                _InstallMode = value;
                OnPropertyChanged("InstallMode");
            }
        }

        /// <summary>
        /// 倍率を％で返します．倍率変更可能なAppHostがアクティブでない場合は単純に100%を返します
        /// </summary>
        public string ZoomRatio
        {
            get
            {
                // Only BrowserControl hosts have a zoom level. Any other host, or no host, returns
                // the fixed "100%".
                if (ActiveAppHost is BrowserControl)
                {
                    if (((BrowserControl)ActiveAppHost).IsPdfView())
                    {
                        // For a PDF view the ratio comes from the control itself. Otherwise it
                        // comes from the shared GrobalInfo.BrowserZoomRatio value.
                        double ratio = ((BrowserControl)ActiveAppHost).GetBrowserZoomRatio();
                        Decimal Val1 = (Decimal)(ratio);
                        // The ratio is rounded to two decimals away from zero, then scaled. For
                        // example, 1.256 rounds to 1.26, which becomes 126.00, so the result is
                        // "126%". A value of 0.125 becomes 0.13, so the result is "13%".
                        Decimal Val2 = (Math.Round(Val1, (2), MidpointRounding.AwayFromZero) * 100);
                        return ((int)(Val2)).ToString() + "%";
                    }
                    else
                    {
                        // Converting to Decimal before rounding keeps the two-decimal midpoint
                        // rule exact, which double rounding would not guarantee.
                        Decimal Val1 = (Decimal)GrobalInfo.BrowserZoomRatio;
                        Decimal Val2 = (Math.Round(Val1, (2), MidpointRounding.AwayFromZero) * 100);
                        return ((int)(Val2)).ToString() + "%";
                    }
                }

                // Fallback for every case without a zoomable browser host.
                return "100%";
            }
        }


        /// <summary>
        /// メニュードロワーの表示状態
        /// </summary>
        public bool IsOverflowOpen
        {
            get
            {
                return _IsOverflowOpen;
            }
            set
            {
                if(_IsOverflowOpen != value)
                {
                    // While a bookmark-bar drag is active, only opening is accepted. A request to
                    // close (false) is ignored until IsBookBarDrag is cleared. Outside a drag,
                    // both directions pass.
                    if(!IsBookBarDrag  || value)
                    {
                        _IsOverflowOpen = value;
                        OnPropertyChanged("IsOverflowOpen");
                    }
                }
            }
        }

        /// <summary>
        /// クライアント設定情報
        /// </summary>
        public GrobalSettingInfo GrobalInfo { get; set; } = null;


        /// <summary>
        /// サーバー変更中
        /// </summary>
        public bool IsUserDataUpdateSuccess {
            get
            {
                return _IsUserDataUpdateSuccess;
            }
            set
            {
                _IsUserDataUpdateSuccess = value;
                OnPropertyChanged("IsUserDataUpdateSuccess");
            }
        }

        /// <summary>
        /// 認証フォームの表示スタイルを設定します
        /// </summary>
        private void SetAuthFormStyle()
        {
            // A style of 0 is never changed here. Any other value becomes 1 when there is no
            // active host or it has no SsoData, and 2 when SSO data is present.
            if (AuthFormStyle != 0)
            {
                if((ActiveAppHost == null) || (ActiveAppHost.SsoData == null))
                    AuthFormStyle = 1;
                else
                    AuthFormStyle = 2;

            }
        }

        /// <summary>
        /// ブラウザ上部のブックマークバーを表示するか
        /// </summary>
        public bool ShowBookmarkBar
        {
            get {
                return _ShowBookmarkBar;
            }
            set {
                _ShowBookmarkBar = value;
                OnPropertyChanged(nameof(ShowBookmarkBar));
                // Every assignment writes the user setting and saves it immediately, so the choice
                // persists across restarts, at the cost of one settings write per set.
                Properties.Settings.Default.BookmarkBarEnabled = value;
                Properties.Settings.Default.Save();
            }
        }


        /// <summary>
        /// ブラウザをフルスクリーン表示か
        /// </summary>
        public bool IsBrowserFullScreen
        {
            get
            {
                return _IsBrowserFullScreen;
            }
            set
            {
                _IsBrowserFullScreen = value;
                OnPropertyChanged(nameof(IsBrowserFullScreen));
            }
        }


        public bool ShowStatusBar
        {
            get {
                return _ShowStatusBar;
            }
            set {
                _ShowStatusBar = value;
                OnPropertyChanged(nameof(ShowStatusBar));
                // Persisted the same way as ShowBookmarkBar: the value is stored and saved on
                // every assignment.
                Properties.Settings.Default.StatusBarEnabled = value;
                Properties.Settings.Default.Save();
            }
        }

        // ブックマークバーのドラッグ中か
        public bool IsBookBarDrag { get; set; }

        /// <summary>
        /// ウィンドウタイトル
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if (SelectedItem != null)
                {
                    // With a selected tab, its header text comes first and WINDOW_TITLE_PREFIX is
                    // appended. A null Header adds nothing before the prefix.
                    return SelectedItem.Header?.ToString() + WINDOW_TITLE_PREFIX;
                }
                else
                {
                    // With no selected tab, the first three characters of WINDOW_TITLE_PREFIX are
                    // dropped. The prefix must therefore be at least three characters long, or
                    // Substring throws.
                    return WINDOW_TITLE_PREFIX.Substring(3);
                }
            }
        }

        /// <summary>
        /// SSBPの使用可否
        /// </summary>
        public bool CanSSBPUsable
        {
            get
            {
                return _CanSSBPUsable;
            }
            set
            {
                _CanSSBPUsable = value;
                OnPropertyChanged("CanSSBPUsable");
            }
        }


        #region[コマンド]

        public DelegateCommand SaveSupportInfoComand
        {
            get
            {
                // The ?? assignment creates the command on first access and returns that same
                // instance afterwards, so bindings always see one object.
                return _SaveSupportInfoComand ?? (_SaveSupportInfoComand = new DelegateCommand(
                    SaveSupportInfoComandExec));
            }
        }


        public DelegateCommand XButton1Command
        {
            get
            {
                return _XButton1Command ?? (_XButton1Command = new DelegateCommand(
                    XButton1CommandExec));
            }
        }


        public DelegateCommand XButton2Command
        {
            get
            {
                return _XButton2Command ?? (_XButton2Command = new DelegateCommand(
                    XButton2CommandExec));
            }
        }

        /// <summary>
        /// 設定画面表示
        /// </summary>
        public DelegateCommand MenuSettingComand
        {
            get
            {
                return _MenuSettingComand ?? (_MenuSettingComand =
                        new DelegateCommand(MenuSettingComandExec));
            }
        }

        public DelegateCommand MenuVersionComand
        {
            get
            {
                return _MenuVersionComand ?? (_MenuVersionComand =
                        new DelegateCommand(MenuVersionExec));
            }
        }

        /// <summary>
        /// 縮小表示
        /// </summary>
        public DelegateCommand ZoomOutMenuClick
        {
            get
            {
                return _ZoomOutMenuClick ?? (_ZoomOutMenuClick =
                        new DelegateCommand(ZoomOutComandExec));
            }
        }
        /// <summary>
        /// 拡大表示
        /// </summary>
        public DelegateCommand ZoomInMenuClick
        {
            get
            {
                return _ZoomInMenuClick ?? (_ZoomInMenuClick =
                        new DelegateCommand(ZoomInComandExec));
            }
        }

        #endregion[コマンド]

        #region[コマンド実行メソッド]

        private void SaveSupportInfoComandExec()
        {

            // Collection stops when any msinfo32 process is already running. vm_CancelEvent kills
            // every process with that name, so an instance the user opened would be closed too.
            Process[] ps = Process.GetProcessesByName("msinfo32");
            if (ps != null && ps.Length > 0)
            {
                MessageBox.Show((Window)View, Resources.dlgSysInfoWinOpen,
                    Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

            sfd.AutoUpgradeEnabled = true;
            // The folder name is a fixed prefix plus a 14-digit local timestamp. It is used both
            // as the suggested zip name and as the temp working folder name, so two runs in the
            // same second share a folder.
            string tempdirname = "ssbp_diag_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            sfd.FileName = tempdirname + ".zip";

            sfd.AddExtension = true;
            sfd.DefaultExt = "zip";
            sfd.RestoreDirectory = true;
            sfd.Filter = Resources.ciKind + "(*.zip)|*.zip";
            sfd.FilterIndex = 0;
            sfd.Title = Resources.ciTitle;

            try
            {
                // The Windows Forms dialog is opened without an owner. Only an OK result starts
                // collection; any other result does nothing.
                System.Windows.Forms.DialogResult result = sfd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    ProgressDialog pd = new ProgressDialog();
                    pd.Owner = (Window)View;

                    // Wires the three BackgroundWorker handlers into the progress dialog's view
                    // model, which runs them once Start is called.
                    ProgressDialogViewModel vm = new ProgressDialogViewModel(pd, Resources.ciTitle,
                            CreateSupportInfo_DoWork, CreateSupportInfo_ProgressChanged,
                            CreateSupportInfo_RunWorkerCompleted);
                    vm.CancelMessage = Resources.ciCancel;
                    // The cancel event is handled here so that a running msinfo32 can be killed.
                    // Cancelling otherwise only takes effect at the next CancellationPending check
                    // in DoWork.
                    vm.CancelEvent += vm_CancelEvent;
                    pd.DataContext = vm;

                    // The argument order is a contract with CreateSupportInfo_DoWork, which reads
                    // index 0 as the zip path, 1 as the folder name and 2 as the view model.
                    List<object> args = new List<object>();
                    args.Add(sfd.FileName);
                    args.Add(tempdirname);
                    args.Add(vm);
                    vm.Start(args);

                    // Modal dialog. This call blocks until the dialog closes, which DoWork
                    // triggers through vm.Close, or until the user closes it.
                    pd.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Catches only failures while setting up or showing the dialogs. Exceptions thrown
                // inside DoWork are reported through RunWorkerCompleted instead.
                logger.WriteErrorLog("{0}{1}", Resources.dlgMakeInfoError, ex.Message);
            }
        }

        private void CreateSupportInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the BackgroundWorker running this method. ReportProgress and
            // CancellationPending are used on it between steps.
            BackgroundWorker worker = sender as BackgroundWorker;
            List<object> args = e.Argument as List<object>;

            string zipFileName = args[0].ToString();
            string tempdirname = args[1].ToString();

            ProgressDialogViewModel vm = args[2] as ProgressDialogViewModel;

            // A 150 ms pause follows each step so that each progress message stays on screen long
            // enough to read.
            int sleep = 150;

            logger.WriteInfoLog("Create App Infomation.[{0}]", zipFileName);

            // The progress values are step codes, not percentages.
            // CreateSupportInfo_ProgressChanged maps each code to a message.
            worker.ReportProgress(0, vm);
            // This first check happens before the temp folder exists, so unlike later checks it
            // has nothing to delete.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            System.Threading.Thread.Sleep(sleep);


            string tempdirpath = Path.Combine(Path.GetTempPath(), tempdirname);

            // A leftover folder with the same name is removed recursively, so the archive holds
            // only files from this run.
            if (Directory.Exists(tempdirpath))
                Directory.Delete(tempdirpath, true);

            Directory.CreateDirectory(tempdirpath);

            // The log is flushed before the copy so the archive includes the latest entries.
            logger.FlushLog();

            worker.ReportProgress(1, vm);

            // The whole log directory is copied under a subfolder named by the LogDir setting.
            SysUtil.CopyDirectory(GrobalInfo.LogDirPath, Path.Combine(tempdirpath, Properties.Settings.Default.LogDir));
            logger.WriteInfoLog("Copy to Log dir.");

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tempdirpath, true);
                return;
            }
            System.Threading.Thread.Sleep(sleep);

            worker.ReportProgress(2, vm);

            // The settings file is named after the application title inside the application
            // folder. Both it and the SSG config are copied only if present; a missing file is
            // skipped silently.
            string settingFile = Path.Combine(GrobalInfo.AppFilePath, GrobalInfo.AppTitle + ".settings");

            if (File.Exists(settingFile))
            {
                File.Copy(settingFile, Path.Combine(tempdirpath, GrobalInfo.AppTitle + ".settings"));
            }

            if (File.Exists(GrobalInfo.SSGConfigDataPath))
            {
                File.Copy(GrobalInfo.SSGConfigDataPath, Path.Combine(tempdirpath, Properties.Settings.Default.SSGConfigFileName));
            }
            logger.WriteInfoLog("Copy to Setting File.");

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tempdirpath, true);
                return;
            }
            System.Threading.Thread.Sleep(sleep);

            // Step 3 writes appver.txt, which holds client, application, browser engine, .NET and
            // registry details.
            worker.ReportProgress(3, vm);

            //アプリケーション情報
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute title =
                Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;

            Version version = asm.GetName().Version;

            // Encoding.Default writes in the system's ANSI code page, not UTF-8.
            using (StreamWriter writer =
                new StreamWriter(System.IO.Path.Combine(tempdirpath, "appver.txt"), false, System.Text.Encoding.Default))
            {
                writer.WriteLine("[Client Info]");
                writer.WriteLine("System time: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteLine("IP address: " + GrobalInfo.ClientIp);
                writer.WriteLine("");

                writer.WriteLine("[Application Info]");
                writer.WriteLine(title.Title);
                writer.WriteLine(string.Format("version : {0}", version.ToString()));

                //embrowser version
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                {
                    try
                    {
                        writer.WriteLine("");
                        writer.WriteLine("[Internet Explorer Info]");
                        // svcVersion is preferred and the plain Version value is the fallback. A
                        // Version line is written only when both a version and Build are
                        // non-empty. A missing key throws inside the try and is recorded as a
                        // failure line instead.
                        string versionString = (string)key.GetValue("svcVersion");
                        if (String.IsNullOrEmpty(versionString))
                            versionString = (string)key.GetValue("Version");

                        string buildString = (string)key.GetValue("Build");

                        if (!String.IsNullOrEmpty(versionString) && !String.IsNullOrEmpty(buildString))
                            writer.WriteLine("Version " + versionString + "  ( Build : " + buildString + " )");
                    }
                    catch(Exception exc)
                    {
                        // This overload treats the first argument as a format string, so {0} is
                        // replaced by the exception message.
                        writer.WriteLine("Get IInternet Explorer Version Failed.[{0}]", exc.Message);
                    }
                }


                #region [.NET Framework info]
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                {
                    try
                    {
                        writer.WriteLine("");
                        writer.WriteLine("[.NET Framework Info]");

                        // Only subkeys starting with "v" are version entries. Other subkeys under
                        // NDP are skipped.
                        foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                        {
                            if (versionKeyName.StartsWith("v"))
                            {
                                RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                                string name = (string)versionKey.GetValue("Version", "");
                                string sp = versionKey.GetValue("SP", "").ToString();
                                string install = versionKey.GetValue("Install", "").ToString();
                                // A version with no Install value is written by name alone. An
                                // installed version with a service pack also gets " SP" and the
                                // number. An installed version without a service pack writes
                                // nothing at this level.
                                if (install == "")
                                {
                                    writer.WriteLine("Version " + name);
                                }
                                else if (sp != "" && install == "1")
                                {
                                    writer.WriteLine("Version " + name + " SP" + sp);
                                }

                                // When a version key carries no Version value of its own, its
                                // subkeys are listed instead, each with its own Version, SP and
                                // Install values.
                                if (name == "")
                                {
                                    foreach (string subKeyName in versionKey.GetSubKeyNames())
                                    {
                                        RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                                        name = (string)subKey.GetValue("Version", "");
                                        if (name != "")
                                        {
                                            sp = subKey.GetValue("SP", "").ToString();
                                        }
                                        install = subKey.GetValue("Install", "").ToString();
                                        if (install == "")
                                        {
                                            writer.WriteLine(versionKeyName + "  " + name);
                                        }
                                        else if (sp != "" && install == "1")
                                        {
                                            // PadRight(8) lines up the subkey names. For example,
                                            // "Full" becomes "Full" followed by four spaces, then
                                            // the version.
                                            writer.WriteLine("  " + subKeyName.PadRight(8, ' ') + name + " SP" + sp);
                                        }
                                        else if (install == "1")
                                        {
                                            writer.WriteLine("  " + subKeyName.PadRight(8, ' ') + name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        writer.WriteLine("Get .NET Framework Version Failed.[{0}]", exc.Message);
                    }
                    #endregion[.NET Framework info]

                    //regedit
                    try
                    {
                        writer.WriteLine("");
                        writer.WriteLine("[Registry Info]");

                        // Each FeatureControl subkey is a feature. Only values named exactly
                        // GrobalInfo.AppName are written, as "feature : value". A missing key is
                        // skipped.
                        using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl",
                            RegistryKeyPermissionCheck.Default))
                        {
                            if (readKey != null)
                            {
                                string[] names = readKey.GetSubKeyNames();

                                foreach (string name in names)
                                {
                                    using (RegistryKey subKey = readKey.OpenSubKey(name))
                                    {
                                        if (subKey != null)
                                        {
                                            string[] valueNames = subKey.GetValueNames();

                                            foreach (string valueName in valueNames)
                                            {
                                                if (valueName == GrobalInfo.AppName)
                                                {
                                                    string value = subKey.GetValue(valueName).ToString();
                                                    writer.WriteLine(string.Format("{0} : {1}", name, value));
                                                }
                                            }

                                            subKey.Close();
                                        }
                                    }
                                }

                                readKey.Close();
                            }
                        }

                        // The remaining three keys are dumped in full as "name : value". One try
                        // covers all four reads, so a failure in any of them stops the rest and
                        // writes a single failure line.
                        using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(@"Software\Talvora Systems\SecureBrowser\User Shell Folders",
                            RegistryKeyPermissionCheck.Default))
                        {
                            if (readKey != null)
                            {
                                string[] valueNames = readKey.GetValueNames();

                                foreach (string valueName in valueNames)
                                {
                                    string value = readKey.GetValue(valueName).ToString();
                                    writer.WriteLine(string.Format("{0} : {1}", valueName, value));
                                }

                                readKey.Close();
                            }
                        }

                        using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Explorer\Main",
                            RegistryKeyPermissionCheck.Default))
                        {
                            if (readKey != null)
                            {
                                string[] valueNames = readKey.GetValueNames();

                                foreach (string valueName in valueNames)
                                {
                                    string value = readKey.GetValue(valueName).ToString();
                                    writer.WriteLine(string.Format("{0} : {1}", valueName, value));
                                }

                                readKey.Close();
                            }
                        }

                        // Zone 3 is the Internet zone in the browser security zones, so this dumps
                        // that zone's settings under the application's own key.
                        using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Settings\Zones\3",
                            RegistryKeyPermissionCheck.Default))
                        {
                            if (readKey != null)
                            {
                                string[] valueNames = readKey.GetValueNames();

                                foreach (string valueName in valueNames)
                                {
                                    string value = readKey.GetValue(valueName).ToString();
                                    writer.WriteLine(string.Format("{0} : {1}", valueName, value));
                                }

                                readKey.Close();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        writer.WriteLine("Get Registry Failed.[{0}]", exc.Message);
                    }
                }
            }
            logger.WriteInfoLog("Get App version.");
            // From here on, a cancel deletes the partly filled temp folder before returning.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tempdirpath, true);
                return;
            }

            System.Threading.Thread.Sleep(sleep);

            worker.ReportProgress(4, vm);

            // These two fields are shared with vm_CancelEvent, which runs on another thread. The
            // handler acts only while the flag is set and the id is positive.
            IsCollectSysInfo = true;

            //msinfo32でシステム情報を取得
            Process process = new Process();
            // msinfo32 is started through the command interpreter named by ComSpec, with /c, so
            // the process tracked here is the interpreter, not msinfo32 itself.
            process.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // /nfo writes the system report to sysinfo.nfo in the temp folder. The path is quoted
            // because the temp path may contain spaces.
            process.StartInfo.Arguments = string.Format(@"/c msinfo32 /nfo ""{0}""", Path.Combine(tempdirpath, "sysinfo.nfo"));
            process.Start();

            // The id is recorded before waiting so a cancel during the wait can find and kill this
            // process.
            CollectSysInfoProcId = process.Id;

            // The worker blocks here until the command interpreter exits, either normally or
            // because vm_CancelEvent killed it.
            process.WaitForExit();
            process.Close();

            // Resetting both fields stops a later cancel from trying to kill a process id that may
            // since have been reused.
            IsCollectSysInfo = false;
            CollectSysInfoProcId = -1;

            logger.WriteInfoLog("Output SystemInfo.");
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tempdirpath, true);
                return;
            }
            System.Threading.Thread.Sleep(sleep);

            // The event-log step reports code 6 and the archive step reports 5, so the codes do
            // not follow the order the steps run in.
            worker.ReportProgress(6, vm);

            //エラーイベント
            using (System.IO.StreamWriter writer =
                    new StreamWriter(System.IO.Path.Combine(tempdirpath, "error_event_log.txt"), false, System.Text.Encoding.Default))
            {
                // Every failure while reading the event log is swallowed, so error_event_log.txt
                // may be empty or partial without any error being reported.
                try
                {
                    string logName = "Application";
                    string machineName = ".";

                    // Reads the local Application log, where "." means this machine. Only Error
                    // entries whose message contains the fixed name are written, each with its
                    // raised and written times.
                    if (System.Diagnostics.EventLog.Exists(logName, machineName))
                    {
                        System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog(logName, machineName);

                        foreach (System.Diagnostics.EventLogEntry entry in eventLog.Entries)
                        {
                            if ((entry.EntryType == System.Diagnostics.EventLogEntryType.Error)
                                    && (entry.Message.Contains("SecureBrowser")))
                            {
                                writer.WriteLine("[Event raise :" + entry.TimeGenerated.ToString("yyyy/MM/dd HH:mm:ss"));
                                writer.WriteLine("[Event written :" + entry.TimeWritten.ToString("yyyy/MM/dd HH:mm:ss"));
                                writer.WriteLine(entry.Message);
                                writer.WriteLine("");
                            }
                        }

                        eventLog.Close();
                    }

                    writer.Flush();
                    writer.Close();
                }
                catch
                {
                    //何もしない
                }
            }

            logger.WriteInfoLog("Output ErrorEventLog.");
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tempdirpath, true);
                return;
            }
            System.Threading.Thread.Sleep(sleep);

            // Step 5 builds the archive from everything gathered in the temp folder.
            worker.ReportProgress(5, vm);

            // ZipFile.CreateFromDirectory throws if zipFileName already exists, so a file the user
            // chose to overwrite in the save dialog is deleted first. Any exception thrown here
            // reaches CreateSupportInfo_RunWorkerCompleted as e.Error.
            if (File.Exists(zipFileName))
                File.Delete(zipFileName);
            System.IO.Compression.ZipFile.CreateFromDirectory(tempdirpath, zipFileName);
            logger.WriteInfoLog("Create Archive.");

            // The temp folder is removed only after the zip is written. A failure in archiving
            // leaves it in place.
            Directory.Delete(tempdirpath, true);

            System.Threading.Thread.Sleep(sleep);
            // Closing through the view model ends the modal ShowDialog in
            // SaveSupportInfoComandExec.
            vm.Close();

        }

        private void CreateSupportInfo_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The view model travels as UserState because DoWork passes it to every ReportProgress
            // call.
            ProgressDialogViewModel vm = e.UserState as ProgressDialogViewModel;

            string text = "";

            // Codes 0 to 6 each map to a resource message. Any other value leaves the text empty,
            // which clears the dialog message.
            if (e.ProgressPercentage == 0)
            {
                text = Resources.ciStartMes;
            }
            else if (e.ProgressPercentage == 1)
            {
                text = Resources.ciCopyLogMes;
            }
            else if (e.ProgressPercentage == 2)
            {
                text = Resources.ciCopySettingMes;
            }
            else if (e.ProgressPercentage == 3)
            {
                text = Resources.ciGetAppVersionMes;
            }
            else if (e.ProgressPercentage == 4)
            {
                text = Resources.ciGetSysInfoMes;
            }
            else if (e.ProgressPercentage == 5)
            {
                text = Resources.ciArchiveMes;
            }else if(e.ProgressPercentage == 6)
            {
                text = Resources.ciGetErrorLog;
            }
            vm.MessageText = text;

        }

        private void CreateSupportInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // A cancelled run returns early after informing the user. It is logged through the
            // error log.
            if (e.Cancelled)
            {
                MessageBox.Show((Window)View, Resources.dlgMakeInfoCancel, Resources.dlgComTitle, 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                logger.WriteErrorLog("Cancel to create App info.");
                return;
            }
            else if (e.Error != null)
            {
                // An exception thrown in DoWork arrives here as e.Error. The user sees a generic
                // message, and the exception text is logged.
                MessageBox.Show((Window)View, Resources.dlgMakeInfoError, Resources.dlgComTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                logger.WriteErrorLog("Error to create App Info.{0}", e.Error.Message);
            }
            else
            {
                // Reached only when DoWork returned without cancelling and without an exception.
                MessageBox.Show((Window)View, Resources.dlgMakeInfoComplete,
                        Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                logger.WriteInfoLog("App Info Create complete.");
            }
        }


        void vm_CancelEvent(object sender, EventArgs e)
        {
            // Does anything only during the msinfo32 step. In other steps a cancel just sets the
            // pending flag, which DoWork checks between steps.
            if (IsCollectSysInfo && CollectSysInfoProcId > 0)
            {
                Process proc = Process.GetProcessById(CollectSysInfoProcId);
                if (proc != null && (!proc.HasExited))
                {
                    // Every msinfo32 process on the machine is killed, not only the one started by
                    // DoWork, because the tracked process is its command-interpreter parent.
                    Process[] ps = Process.GetProcessesByName("msinfo32");
                    if (ps != null && ps.Length > 0)
                    {
                        foreach (Process p in ps)
                        {
                            // Each kill is wrapped in its own try so that one process that has
                            // already exited or is denied access does not stop the rest.
                            try
                            {
                                p.Kill();
                            }
                            catch
                            {
                                //何もしない。
                            }
                        }
                    }
                    // The command interpreter is killed last, which lets WaitForExit in DoWork
                    // return.
                    proc.Kill();
                }
            }
        }


        /// <summary>
        /// 前に戻る.
        /// </summary>
        private void XButton1CommandExec()
        {
            // Navigates the active host back one page, only when a tab is selected.
            if (SelectedItem != null)
            {
                ActiveAppHost.GoBack();
            }
        }


        /// <summary>
        /// 次に進む.
        /// </summary>
        private void XButton2CommandExec()
        {
            if (SelectedItem != null)
            {

                // Same guard as XButton1CommandExec, but navigates the active host forward.
                ActiveAppHost.GoForward();
            }
        }

        /// <summary>
        /// 設定ダイアログオープン
        /// </summary>
        private void MenuSettingComandExec()
        {
            logger.WriteInfoLog("Setting from Menu.");//メニューから設定起動
            // An existing dialog instance is reused. Otherwise a new one is created, and its view
            // model is rebuilt on every open from the current SSG config list and application
            // list.
            if (SettingDialog == null)
            {
                SettingDialog = new SSBProSettingDialog();
            }
            SettingDialogViewModel vm = new SettingDialogViewModel(SsgConfigDataList);
            vm.View = SettingDialog;
            vm.AppList = m_AppList;

            if (MasterBrowser != null)
            {
                // The runtime version is passed only when a master browser exists. Otherwise the
                // dialog keeps its own default.
                vm.Webview2RTVersion = MasterBrowser.Webview2RTVersion; ;
            }

            SettingDialog.DataContext = vm;
            SettingDialog.Owner = (Window)View;
            // Modal. Execution resumes only after the dialog closes.
            SettingDialog.ShowDialog();
            if (SettingDialog != null)
            {
                bool? result = SettingDialog.WindowResult;
                // Only an explicit false result reloads the SSG config file. A true or null result
                // keeps the current in-memory data.
                if (result == false)
                {
                    ReadSSGConfig();// SSG設定ファイルを読み込みます
                }
            }
            // A closed WPF window cannot be shown again, so the reference is cleared and the next
            // open creates a new dialog.
            SettingDialog = null;//Dialogオブジェクト削除
        }

        private void MenuVersionExec()
        {
            // A new dialog is created on each open and released afterwards, for the same reason as
            // the settings dialog.
            VersionInfoDlg = new VersionInfoDialog();
            VersionInfoDlg.Owner = (Window)View;
            if (MasterBrowser != null)
            {
                VersionInfoDlg.Webview2RTVersion = MasterBrowser.Webview2RTVersion; ;
            }
            VersionInfoDlg.ShowDialog();

            VersionInfoDlg = null;//Dialogオブジェクト削除

        }

        /// <summary>
        /// ブラウザ縮小メソッド
        /// </summary>
        private void ZoomOutComandExec()
        {
            logger.WriteInfoLog("Click ZoomOut.");
            // false selects a zoom-out step. SetBrowserRatio applies it, and ZoomRatio reports the
            // resulting percentage.
            SetBrowserRatio(false);
        }

        /// <summary>
        /// ブラウザ拡大メソッド
        /// </summary>
        private void ZoomInComandExec()
        {
            logger.WriteInfoLog("Click ZoomIn.");
            // true selects a zoom-in step through the same SetBrowserRatio path as
            // ZoomOutComandExec.
            SetBrowserRatio(true);
        }

        /// <summary>
        /// 前に戻る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PrevButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Event-handler form of XButton1CommandExec, with the same selected-tab guard before
            // navigating back.
            if (SelectedItem != null)
            {
                ActiveAppHost.GoBack();
            }
        }

        #endregion[コマンド実行メソッド]
    }
}
