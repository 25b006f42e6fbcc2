#define STA_THREAD
#define FOR_MARS_HTTPS
#define UseClientParam_1
#define ADDCOUNTER_18090
#define TMP_NAVIGATE


using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using WpfCommonLib;
using System.Linq;
using System.Net.Sockets;

using System.Net;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;
using Dragablz;
using SecureBrowserUserControl;
using System.Windows.Forms;
using System.Collections;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;

namespace FenvaNia
{
    // ViewModel
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        nint MouseHookID = System.IntPtr.Zero;
        nint KeyboardHookID = System.IntPtr.Zero;
        nint DlgHookID = System.IntPtr.Zero;
        nint GetMsgHookID = System.IntPtr.Zero;
        private int ZoomRate = 100;
        object zoomLockObj = new object();
        private nint hFileDlAlert = System.IntPtr.Zero;
        private int CollectSysInfoProcId = -1;
        private object tabLockObj = new object();
        Logger logger = Logger.Instance;
        private List<string> UnTrustedSiteList = new List<string>();
        private List<string> IgnoreFileList = new List<string>() {
                "container.dat",
                "index.dat",
                "counters.dat",
                "desktop.ini"
            };


        private List<OriginalApplicationViewModelBase> m_AppList = new List<OriginalApplicationViewModelBase>();
        private int BackupSelectedIndex = -1;
        private List<string> ViewerAllowExtList = new List<string>();

        #region "Download"
        private ObservableCollection<DownloadItemViewModel> m_DownloadItemList = new ObservableCollection<DownloadItemViewModel>();
        private List<DownloadManager> m_DownloadManagerList = new List<DownloadManager>();


        //並びは0から順に、ファイル名,サイズ,日時,ローカルPath
        private int DlWindowSortIndex = 1;
        private string DlWindowSortPath = "SortUpdateDate";
        private ListSortDirection? DlWindowSortDirection = ListSortDirection.Descending;

        private DownloadManager _DlManager = new DownloadManager();
        #endregion

        #region タブ管理
        //タブリスト
        private ObservableCollection<DragTabHeaderedItemViewModel> _items = new ObservableCollection<DragTabHeaderedItemViewModel>();

#if IE_ENGINE
        //タブごとのAppWindow
        Dictionary<DragTabHeaderedItemViewModel, AppWindow> AppWindows = new Dictionary<DragTabHeaderedItemViewModel, AppWindow>();

        // アプリ起動DockPanel, WindowHandle
        Dictionary<System.Windows.Controls.DockPanel, nint> AppPanels = new Dictionary<System.Windows.Controls.DockPanel, nint>();

        // アプリ起動DockPanel, AppWindow
        Dictionary<System.Windows.Controls.DockPanel, AppWindow> AppPanelContents = new Dictionary<System.Windows.Controls.DockPanel, AppWindow>();
#endif

        //セキュアSSONを持つ
        List<SSGPolicy.PortalSite.Item> m_SsoList = new List<SSGPolicy.PortalSite.Item>();

#if IE_ENGINE
        List<AppWindow> DelayCloseWindowList = new List<AppWindow>();
#endif

        object DelayCloseWindowLock = new object();
        #endregion

        public MainWindowViewModel(WpfCommonLib.WindowBase win)
        {
            View = win;

            ViewerAllowExtList.Add(".doc");
            ViewerAllowExtList.Add(".docx");
            ViewerAllowExtList.Add(".xls");
            ViewerAllowExtList.Add(".xlsx");
            ViewerAllowExtList.Add(".ppt");
            ViewerAllowExtList.Add(".pptx");
            ViewerAllowExtList.Add(".pdf");

            ViewerAllowExtList.Add(".png");
            ViewerAllowExtList.Add(".gif");
            ViewerAllowExtList.Add(".jpeg");
            ViewerAllowExtList.Add(".jpg");
            ViewerAllowExtList.Add(".bmp");

            ViewerAllowExtList.Add(".html");
            ViewerAllowExtList.Add(".htm");
            ViewerAllowExtList.Add(".shtml");
            ViewerAllowExtList.Add(".phtml");
            ViewerAllowExtList.Add(".xml");
            ViewerAllowExtList.Add(".zip");

            ViewerAllowExtList.Add(".txt");
            ViewerAllowExtList.Add(".csv");
            ViewerAllowExtList.Add(".log");
            ViewerAllowExtList.Add(".wmf");
            ViewerAllowExtList.Add(".emf");
            ViewerAllowExtList.Add(".jps");
            ViewerAllowExtList.Add(".jpe");
            ViewerAllowExtList.Add(".tif");
            ViewerAllowExtList.Add(".tiff");
            ViewerAllowExtList.Add(".xct");
            ViewerAllowExtList.Add(".xbd");
            ViewerAllowExtList.Add(".xdw");

            // Word/Excel/PowerPoint の起動メニュー：インストールされている（App Paths に登録がある）ものだけ有効
            Func<string, string> appPath = exe => { string path = ""; BST.Utils.RegGetAppPath(exe, ref path); return path; };
            WordPath = appPath("WINWORD.EXE");
            ExcelPath = appPath("EXCEL.EXE");
            PowerPointPath = appPath("POWERPNT.EXE");
            LaunchWordEnabled = File.Exists(WordPath);
            LaunchExcelEnabled = File.Exists(ExcelPath);
            LaunchPowerPointEnabled = File.Exists(PowerPointPath);

            HookMouseProc = HookMouseCallback;
            HookKeyboardProc = HookKeyboardCallback;
            HookDlgProc = HookDlgCallback;
            HookGetMessageProc = HookGetMessageCallback;
            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;

            SsoWorker = new BackgroundWorker();
            SsoWorker.DoWork += new DoWorkEventHandler(SsoWorker_DoWork);
            SsmWorker = new BackgroundWorker();
            SsmWorker.DoWork += new DoWorkEventHandler(SsmWorker_DoWork);
            SsfWorker = new BackgroundWorker();
            SsfWorker.DoWork += new DoWorkEventHandler(SsfWorker_DoWork);

            var uIPAddress = "127.0.0.1";
            var iPAddress = IPAddress.Parse(uIPAddress);
            var uPort = 51924;
            var ep = new IPEndPoint(iPAddress, uPort);
            try
            {
                m_UdpClient = new UdpClient(ep);
            }
            catch (SocketException ex)
            {
                // Each new window is a process of its own; only the first one can take the port.
                logger.WriteWarnLog(ex.Message);
            }


#if STA_THREAD
            m_CheckLaunchUrlWorker = new BackgroundWorker();
            m_CheckLaunchUrlWorker.DoWork += new DoWorkEventHandler(m_CheckLaunchUrlWorker_DoWork);
            m_CheckLaunchUrlWorker.ProgressChanged += new ProgressChangedEventHandler(m_CheckLaunchUrlWorker_ProgressChanged);
            m_CheckLaunchUrlWorker.WorkerReportsProgress = true;
            m_CheckLaunchUrlWorker.RunWorkerAsync();
#endif
            GrobalInfo = GrobalSettingInfo.GetInstance();
            // SSB2Pipe（ログアウト要求・URL）の受信
            System.Threading.Tasks.Task.Run(() => StartNpss());
            NavigateDomainList = new List<string>();

            GrobalInfo.ComatibleSiteList = FenvaNia.Properties.Settings.Default.CompatiSiteList;

            //メモリにhistoryデータを保持しているため、常に起動時にはない前提
            string tmpHistoryPath = Path.Combine(GrobalInfo.AppFilePath, FenvaNia.Properties.Settings.Default.HistoryFileDummy);
            if (File.Exists(tmpHistoryPath))
            {
                logger.WriteInfoLog("Delete {0}", FenvaNia.Properties.Settings.Default.HistoryFileDummy);
                try
                {
                    File.Delete(tmpHistoryPath);
                }
                catch (Exception exp)
                {
                    logger.WriteErrorLog(exp.Message);
                    logger.WriteErrorLog(exp.StackTrace);
                }
            }

            SsgEnabled = FenvaNia.Properties.Settings.Default.UseSecureProxy;
            _MarsAppData = CreateMarsData();

            QaDataList = new QuickAccessDataListClass();
            QaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();

            GrobalInfo.QaHomeGUID = FenvaNia.Properties.Settings.Default.QaHomeGUID;
            GrobalInfo.QaCmBkGUID = FenvaNia.Properties.Settings.Default.QaCmBkGUID;
            GrobalInfo.QaPsBkGUID = FenvaNia.Properties.Settings.Default.QaPsBkGUID;
            GrobalInfo.QaDlGUID = FenvaNia.Properties.Settings.Default.QaDlGUID;
            GrobalInfo.QaSsdGUID = FenvaNia.Properties.Settings.Default.QaSsdGUID;
            GrobalInfo.QaSsfGUID = FenvaNia.Properties.Settings.Default.QaSsfGUID;
            GrobalInfo.QaSsmGUID = FenvaNia.Properties.Settings.Default.QaSsmGUID;
            GrobalInfo.QaBrowserAuthGUID = FenvaNia.Properties.Settings.Default.QaBrowserAuthGUID;
            GrobalInfo.QaSubcodeGUID = FenvaNia.Properties.Settings.Default.QaSubcodeGUID;

            string tmpFilePath = Path.Combine(GrobalInfo.AppFilePath, FenvaNia.Properties.Settings.Default.SerchEngineListFile);
            if (!File.Exists(tmpFilePath))
            {
                CreateSerchEngineFile(tmpFilePath);
            }


            ReadSearchEngineFile(tmpFilePath);
            if (GrobalInfo.SearchEngineSelectedIndex > GrobalInfo.SearchEngineList.Count - 1)
            {
                GrobalInfo.SearchEngineSelectedIndex = 0;
                FenvaNia.Properties.Settings.Default.SerchEngineSelectedIndex = 0;
                FenvaNia.Properties.Settings.Default.Save();
            }

            if (!ReadSSGConfig())
            {
                if (Directory.Exists(GrobalInfo.SsgDirPath))
                {
                    DirectoryInfo dir = new DirectoryInfo(GrobalInfo.SsgDirPath);
                    if (dir != null)
                    {
                        foreach (DirectoryInfo di in dir.GetDirectories())
                        {
                            SysUtil.DeleteDirectory(di.FullName);
                        }
                    }
                }
                ReadSSGConfig();
            }
            if (_SsgConfigDataList == null)
            {
                _SsgConfigDataList = new ObservableCollection<SSGConfig>();
            }

            LoadingImage = new System.Windows.Media.ImageSourceConverter().ConvertFrom(string.Format("pack://application:,,,/{0}", "Resources/loading.gif")) as System.Windows.Media.ImageSource;
            HistoryImage = new System.Windows.Media.ImageSourceConverter().ConvertFrom(string.Format("pack://application:,,,/{0}", "Resources/history.png")) as System.Windows.Media.ImageSource;

            DefaultFaviconImage = (System.Windows.Media.Imaging.BitmapImage)View.TryFindResource("DafaultBookmarkImage");
            DefaultFaviconImage.Freeze();

            DefaultDirImage = (System.Windows.Media.Imaging.BitmapImage)View.TryFindResource("DafaultDirImage");
            DefaultDirImage.Freeze();

            _DlManager = new DownloadManager();
            _DlManager.DownloadDirPath = GrobalInfo.DownloadDir;
            _DlManager.DownloadItemCreataed += new EventHandler<DownloadItemEventArgs>(_DlManager_DownloadItemCreataed);
            _DlManager.DownloadItemFinished += new EventHandler<DownloadItemEventArgs>(_DlManager_DownloadItemFinished);
            _DlManager.DownloadItemCanceled += new EventHandler<DownloadItemEventArgs>(_DlManager_DownloadItemCanceled);

            // ダミーIDの生成
            string strMyId = GrobalInfo.AppTitle + System.DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);
            GrobalInfo.Dummy = new string(strMyId.Shuffle().ToArray());
        }


        ~MainWindowViewModel()
        {
            if (m_WinSource != null)
            {
                m_WinSource.RemoveHook(m_WinSourceHook);
                m_WinSourceHook = null;
                m_WinSource = null;
            }
        }

        private bool isPressCtrl
        {
            get
            {
                if (ActiveAppHost == null || ActiveAppHost.AppTye != AppType.Browser)
                {
                    return false;
                }
                return ((BrowserControl)ActiveAppHost).isPressCtrl;
            }
            set
            {
                if (ActiveAppHost == null || ActiveAppHost.AppTye != AppType.Browser)
                {
                    return;
                }
                ((BrowserControl)ActiveAppHost).isPressCtrl = value;
            }
        }



        public string PortalUrl
        {
            get { return GrobalInfo.PortalSite; }
            set
            {
                if (GrobalInfo.PortalSite != value)
                {
                    GrobalInfo.PortalSite = value;
                    OnPropertyChanged("PortalUrl");
                }
            }
        }

        public string PortalSiteHost
        {
            get
            {
                Uri uri = null;
                if (!string.IsNullOrEmpty(PortalUrl) && Uri.TryCreate(PortalUrl, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri)
                {
                    return uri.Host;
                }
                return "";
            }
        }

        public string SsoUrl { get; set; }

        public bool MarsEnabled
        {
            get { return _MarsEnabled; }
            set
            {
                if (_MarsEnabled != value)
                {
                    _MarsEnabled = value;
                    OnPropertyChanged("MarsEnabled");
                }
            }
        }

        public bool SsgEnabled
        {
            get { return _SsgEnabled; }
            set
            {
                if (_SsgEnabled != value)
                {
                    _SsgEnabled = value;
                    OnPropertyChanged("SsgEnabled");
                }
            }
        }




        private ObservableCollection<TreeDataViewModel> _CommonBookmarkData = new ObservableCollection<TreeDataViewModel>();
        private ObservableCollection<TreeDataViewModel> _PersonalBookmarkData = new ObservableCollection<TreeDataViewModel>();


        public ObservableCollection<TreeDataViewModel> BookmarkDataNodes { get { if (_CommonBookmarkData.Count == 0) return null; return _CommonBookmarkData[0].Nodes; } }


        public ObservableCollection<TreeDataViewModel> CommonBookmarkData
        {
            get { return _CommonBookmarkData; }
            set
            {
                _CommonBookmarkData = value;
                OnPropertyChanged("CommonBookmarkData");
                OnPropertyChanged("BookmarkDataNodes");
            }
        }
        public ObservableCollection<TreeDataViewModel> PersonalBookmarkData
        {
            get { return _PersonalBookmarkData; }
            set
            {
                _PersonalBookmarkData = value;
                OnPropertyChanged("PersonalBookmarkData");
            }
        }

        private ObservableCollection<TreeDataViewModel> _SmartOnBookmarkData = new ObservableCollection<TreeDataViewModel>();
        public ObservableCollection<TreeDataViewModel> SmartOnBookmarkData
        {
            get { return _SmartOnBookmarkData; }
            set
            {
                _SmartOnBookmarkData = value;
                OnPropertyChanged("SmartOnBookmarkData");
            }
        }

        //history
        public ObservableCollection<TreeDataViewModel> HistoryData
        {
            get { return _HistoryData; }
            set
            {
                _HistoryData = value;
                OnPropertyChanged("HistoryData");
            }
        }

        //mars
        public ObservableCollection<TreeDataViewModel> MarsAppData
        {
            get { return _MarsAppData; }
            set
            {
                _MarsAppData = value;
                OnPropertyChanged("MarsAppData");
            }
        }

        //ssobrowserauth
        private List<AuthInfo> m_AuthInfoList = new List<AuthInfo>();

        private string m_MarsLoginJsonBase64String = "";

        private List<SSGPolicy.PortalSite.Item> m_SmartOnList = new List<SSGPolicy.PortalSite.Item>();

        //SecureProxy
        public bool IsSecureProxyLogin
        {
            get { return _IsSecureProxyLogin; }
            set
            {
                if (_IsSecureProxyLogin != value)
                {
                    _IsSecureProxyLogin = value;
                    OnPropertyChanged("IsSecureProxyLogin");
                }
            }
        }
        //ssgconfig
        public ObservableCollection<SSGConfig> SsgConfigDataList
        {
            get { return _SsgConfigDataList; }
            set
            {
                _SsgConfigDataList = value;
                OnPropertyChanged("SsgConfigDataList");
            }
        }
        // Proxyの認証情報
        private string ProxyId = "";
        private string ProxyPass = "";


        public bool IsError
        {
            get
            {
                return _IsError;
            }
            set
            {
                if (_IsError != value)
                {
                    _IsError = value;
                    OnPropertyChanged("IsError");
                }
            }
        }


        public string LocationText { get; set; } //Location only Read
        public bool CanBack {
            get
            {
                if (ActiveAppHost == null)
                {
                    return false;
                }

                return ActiveAppHost.GetCanBack();
            } 
        }

        public bool CanForward{
            get
            {
                if (ActiveAppHost == null)
                {
                    return false;
                }
                return ActiveAppHost.GetCanForward();
            }
        }
        public bool CanStop
        {
            get
            {
                return _CanStop;
            }
            set
            {
                _CanStop = value;
                OnPropertyChanged("CanStop");
            }
        }
        public bool CanReload
        {
            get
            {
                return _CanReload;
            }
            set
            {
                _CanReload = value;
                OnPropertyChanged("CanReload");
            }
        }

        public System.Windows.Visibility ReloadVisible
        {
            get
            {
                return _ReloadVisible;
            }
            set
            {
                _ReloadVisible = value;
                OnPropertyChanged("ReloadVisible");
            }
        }
        public bool CanGoHome
        {
            get
            {
                if (ActiveAppHost == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }

        private bool _IsSearch = true;
        public bool IsSearch
        {
            get
            {
                return _IsSearch;
            }
            set
            {
                _IsSearch = value;
                OnPropertyChanged("IsSearch");
            }
        }

        public bool? IsTrustSite
        {
            get
            {
                if (ActiveAppHost == null)
                {
                    return null;
                }

                return ActiveAppHost.IsTrustSite;
            }
            set
            {

                bool? tmp = ActiveAppHost.IsTrustSite;
                if (tmp != value)
                {
                    ActiveAppHost.IsTrustSite = value;
                    OnPropertyChanged("IsTrustSite");
                }
                OnRequestSecurityStateChanged(this.IsSecure, this.IsTrustSite);

            }
        }

        public bool IsSecure
        {
            get
            {
                if (ActiveAppHost == null)
                {
                    return false;
                }

                return ActiveAppHost.IsSecure;
            }
            set
            {
                ActiveAppHost.IsSecure = value;
                OnPropertyChanged("IsSecure");
            }
        }


        //Prev
        private ObservableCollection<TreeDataViewModel> _PrevSourceData = new ObservableCollection<TreeDataViewModel>();
        public ObservableCollection<TreeDataViewModel> PrevSourceData
        {
            get
            {
                return _PrevSourceData;
            }
            set
            {
                if (_PrevSourceData != value)
                {
                    _PrevSourceData = value;
                    OnPropertyChanged("PrevSourceData");
                }
            }
        }


        //Forword
        private ObservableCollection<TreeDataViewModel> _ForwordSourceData = new ObservableCollection<TreeDataViewModel>();
        public ObservableCollection<TreeDataViewModel> ForwordSourceData
        {
            get
            {
                return _ForwordSourceData;
            }
            set
            {
                if (_ForwordSourceData != value)
                {
                    _ForwordSourceData = value;
                    OnPropertyChanged("ForwordSourceData");
                }
            }
        }


        //Opend
        public bool IsOpenBackHistory
        {
            get
            {
                return _IsOpenBackHistory;
            }
            set
            {
                _IsOpenBackHistory = value;
                OnPropertyChanged("IsOpenBackHistory");
            }
        }

        public bool IsOpenForwordHistory
        {
            get
            {
                return _IsOpenForwordHistory;
            }
            set
            {
                _IsOpenForwordHistory = value;
                OnPropertyChanged("IsOpenForwordHistory");
            }


        }

        public bool IsAddressEnable {
            get {
                if (GrobalInfo.IsReadonlyAddress)
                {
                    return false;
                }

                if (ActiveAppHost == null)
                {
                    return false;
                }

                if (ActiveAppHost.AppTye != AppType.Browser)
                {
                    return false;
                }

                return true;
            }
            
        }
        //Server
        private string _ServerAddress = "";
        public string ServerAddress
        {
            get
            {
                return _ServerAddress;
            }
            set
            {
                if (_ServerAddress != value)
                {
                    _ServerAddress = value;
                    OnPropertyChanged("ServerAddress");
                }
            }
        }

        private string _ServerPort = "";
        public string ServerPort
        {
            get
            {
                return _ServerPort;
            }
            set
            {
                if (_ServerPort != value)
                {
                    _ServerPort = value;
                    OnPropertyChanged("ServerPort");
                }
            }
        }
        private string _ServerAlias = "";
        public string ServerAlias
        {
            get
            {
                return _ServerAlias;
            }
            set
            {
                if (_ServerAlias != value)
                {
                    _ServerAlias = value;
                    OnPropertyChanged("ServerAlias");
                }
            }
        }



        //UserAuth
        public bool IsUseUserAuth
        {
            get
            {

                return _IsUseUserAuth;
            }

            set
            {
                _IsUseUserAuth = value;
                OnPropertyChanged("IsUseUserAuth");
                OnPropertyChanged("IsUseAuth");
                OnPropertyChanged("SepaVisible");
            }
        }

        //ClientAuth

        public bool IsUseClientAuth
        {
            get
            {
                return _IsUseClientAuth;
            }

            set
            {
                _IsUseClientAuth = value;
                OnPropertyChanged("IsUseClientAuth");
                OnPropertyChanged("IsUseAuth");
                OnPropertyChanged("SepaVisible");
            }
        }

        public uint UseTlsVersion
        {
            get
            {
                return _UseTlsVersion;
            }

            set
            {
                if (_UseTlsVersion != value)
                {
                    _UseTlsVersion = value;
                    OnPropertyChanged("UseTlsVersion");
                }
            } 
        }

        public bool IsUseAuth
        {
            get
            {
                if (GrobalInfo.IsUseProxy)
                {
                    return false;
                }
                return IsUseClientAuth || IsUseUserAuth;
            }
        }

        public Visibility SepaVisible
        {
            get
            {
                if (IsUseAuth)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }

            }
        }

        private string _UseUserId = "";
        public string UseUserId
        {
            get
            {
                return _UseUserId;
            }
            set
            {
                if (_UseUserId != value)
                {
                    _UseUserId = value;
                    OnPropertyChanged("UseUserId");
                }
            }
        }

        private string _ClientCertName = "";
        public string ClientCertName
        {
            get
            {
                return _ClientCertName;
            }
            set
            {
                if (_ClientCertName != value)
                {
                    _ClientCertName = value;
                    OnPropertyChanged("ClientCertName");
                }
            }
        }
        private string _ExpireDate = "";
        public string ExpireDate
        {
            get
            {
                return _ExpireDate;
            }
            set
            {
                if (_ExpireDate != value)
                {
                    _ExpireDate = value;
                    OnPropertyChanged("ExpireDate");
                }
            }
        }

        private string _SerialNo = "";
        public string SerialNo
        {
            get
            {
                return _SerialNo.ToUpper();
            }
            set
            {
                if (_SerialNo != value)
                {
                    _SerialNo = value;
                    OnPropertyChanged("SerialNo");
                }
            }
        }

        public byte[] SubjectKeyIdentifier
        {
            get
            {
                return _SubjectKeyIdentifier;
            }
            set
            {
                if (_SubjectKeyIdentifier != value)
                {
                    _SubjectKeyIdentifier = value;
                    OnPropertyChanged("SubjectKeyIdentifier");
                }
            }
        }


        public bool IsCertInfoOpend
        {
            get
            {
                return _IsCertInfoOpend;
            }
            set
            {
                if (_IsCertInfoOpend != value)
                {
                    _IsCertInfoOpend = value;
                    OnPropertyChanged("IsCertInfoOpend");
                }
            }
        }
        public string CertInfoSiteName
        {
            get
            {
                if (ActiveAppHost == null)
                {
                    return "";
                }

                return ActiveAppHost.CertInfoSiteName;
            }
            set
            {
                ActiveAppHost.CertInfoSiteName = value;
                OnPropertyChanged("CertInfoSiteName");
            }
        }





        private System.Windows.Visibility _SubcodeVisibility = System.Windows.Visibility.Collapsed;

        private System.Windows.Visibility _AuthFailedVisibility = System.Windows.Visibility.Collapsed;

        private SecureDesktopAppViewModel _SecureDesktopApp = new SecureDesktopAppViewModel();
        private SecureMailAppViewModel _SecureMailApp = new SecureMailAppViewModel();

        private SecureFileAppViewModel _SecureFileApp = new SecureFileAppViewModel();

        private FileZenAppViewModel _FileZenApp = new FileZenAppViewModel();





        private Stack<string> QaBackStack = new Stack<string>();

        private string WordPath = "";

        private string ExcelPath = "";

        private string PowerPointPath = "";



        private List<CustomUserdataVisible> CustomUserdataVisibleList = new List<CustomUserdataVisible>();

        private uint TlsVerson = 2u;
        private string tmpHostName = "";
        private bool _IsUserDataUpdateSuccess = true;
        private bool isFirst = true;
        private object HistoryLockObj = new object();
        private bool IsLocationBackup = true;
        private object GetFaviconObj = new object();
        private nint IEServerHandle = System.IntPtr.Zero;
    }
}
