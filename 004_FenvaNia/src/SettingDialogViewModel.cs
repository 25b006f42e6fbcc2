/*
 * Backs the settings dialog. It holds editable gateway server entries, client-authentication
 * certificates, the search-engine choice and browser option flags, and makes them permanent only
 * when OK is chosen. Adding, editing and deleting servers change the shared SsgConfigList in
 * memory and queue folder renames and deletions in EditSsgDictionary and DeleteSsgDirList. OkProc
 * applies those folder changes first, then writes the list to XML and saves the flags to
 * application settings and to the GrobalSettingInfo singleton. Cancel, Escape or any close without
 * OK clears the queues and reloads the list from disk into the same collection. The
 * support-information button runs CreateSupportInfo_DoWork on a background worker behind a
 * progress dialog; it gathers logs, registry values and system reports into a temporary folder and
 * zips that folder to the chosen file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

using WpfCommonLib;
using SecureBrowserUserControl;


namespace FenvaNia
{
    /// <summary>
    /// View model bound to the settings window. View, OnPropertyChanged and OnRequestClose come
    /// from ViewModelBase, and View is cast to Window wherever a child dialog needs an owner or a
    /// message box needs a parent.
    /// </summary>
    public class SettingDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// 独自構成パスのリスト
        /// </summary>
        private List<string> DeleteSsgDirList = new List<string>();
        /// <summary>
        /// 独自構成パス 編集リスト（黙示的に修正されたパスを明示的に操作するための定義）
        /// </summary>
        private Dictionary<string,string> EditSsgDictionary = new Dictionary<string,string>();

        /// <summary>
        /// Bound proxy host text. The setter raises a notification only when the text really
        /// changes, so a binding that writes back the same value does not trigger another update.
        /// </summary>
        public string SecureProxyAddress
        {
            get { return _SecureProxyAddress; }
            set
            {
                if (_SecureProxyAddress != value)
                {
                    _SecureProxyAddress = value;
                    OnPropertyChanged("SecureProxyAddress");
                }
            }
        }

        /// <summary>
        /// Proxy port kept as text. Its backing field starts from the DefaultSecureProxyPort
        /// application setting rather than empty.
        /// </summary>
        public string SecureProxyPort
        {
            get { return _SecureProxyPort; }
            set
            {
                if (_SecureProxyPort != value)
                {
                    _SecureProxyPort = value;
                    OnPropertyChanged("SecureProxyPort");
                }
            }
        }

        /// <summary>
        /// Compatibility site list. The constructor loads it from the CompatiSiteList setting,
        /// CompatiClick replaces it with whatever the compatibility dialog hands back, and only
        /// SaveSettings writes it to the settings again.
        /// </summary>
        private StringCollection ViewSiteList;

        /// <summary>
        /// Set to true only while the msinfo32 step of CreateSupportInfo_DoWork waits on its
        /// process. vm_CancelEvent reads it on the UI thread, together with CollectSysInfoProcId,
        /// to decide whether there is a running report process to kill.
        /// </summary>
        private bool IsCollectSysInfo;

        /// <summary>
        /// Client-authentication certificates from the current user's personal store, filled by
        /// ReadCertStore. SetCert chooses SelectedCert from this list by matching the selected
        /// server's stored certificate name and serial number.
        /// </summary>
        public ObservableCollection<CustomX509Certificate> CertList
        {
            get { return _CertList; }
            set
            {
                if (_CertList != value)
                {
                    _CertList = value;
                    OnPropertyChanged("CertList");
                }
            }

        }

        /// <summary>
        /// 選択している証明書
        /// </summary>
        public CustomX509Certificate SelectedCert
        {
            get
            {
                return _SelectedCert;
            }
            set
            {
                if (_SelectedCert != value)
                {
                    _SelectedCert = value;

                    OnPropertyChanged("SelectedCert");
                    // ExpireDate and SerialNo are computed from SelectedCert with no fields of
                    // their own, so their notifications must be raised here; otherwise the detail
                    // labels keep showing the previous certificate.
                    OnPropertyChanged("ExpireDate");
                    OnPropertyChanged("SerialNo");
                }
            }
        }

        /// <summary>
        /// Assigned from Ginfo.SearchEngineList in the constructor. SelectedSearchItemIndex indexes
        /// into this list, and SaveSettings persists only that index, not the list itself.
        /// </summary>
        public ObservableCollection<SearchEngineItem> SearchEngineList
        {
            get { return _SearchEngineList; }
            set
            {
                if (_SearchEngineList != value)
                {
                    _SearchEngineList = value;
                    OnPropertyChanged("SearchEngineList");
                }
            }
        }

        public int SelectedSearchItemIndex
        {
            get { return _SelectedSearchItemIndex; }
            set
            {
                if (_SelectedSearchItemIndex != value)
                {
                    _SelectedSearchItemIndex = value;
                    OnPropertyChanged("SelectedSearchItemIndex");
                }
            }
        }

        /// <summary>
        /// Plain notifying flag; the setter fires only when the value changes.
        /// </summary>
        public bool IsClientAuth
        {
            get
            {
                return _IsClientAuth;
            }
            set
            {
                if (_IsClientAuth != value)
                {
                    _IsClientAuth = value;
                    OnPropertyChanged("IsClientAuth");
                }
            }
        }

        /// <summary>
        /// Notifying flag like IsClientAuth, except that its backing field starts as true.
        /// </summary>
        public bool IsUserAuth
        {
            get
            {
                return _IsUserAuth;
            }
            set
            {
                if (_IsUserAuth != value)
                {
                    _IsUserAuth = value;
                    OnPropertyChanged("IsUserAuth");
                }
            }
        }

        /// <summary>
        /// True when Ginfo.IsUseProxy is false. It is read-only and nothing in this class raises a
        /// notification for it, so bindings see the proxy mode as it was when they first read it.
        /// </summary>
        public bool IsLoginSecureGateway
        {
            get { return !(Ginfo.IsUseProxy); }
        }

        /// <summary>
        /// The collection the constructor received, held by reference. Unlike the other setters,
        /// this one notifies even when the same instance is assigned again. ServerAddClick,
        /// ServerDelClick and ReadSSGConfig all change the collection in place rather than
        /// replacing it.
        /// </summary>
        public ObservableCollection<SSGConfig> SsgConfigList
        {
            get { return _SsgConfigList; }
            set
            {
                _SsgConfigList = value;
               OnPropertyChanged("SsgConfigList");
            }
        }

        /// <summary>
        /// The currently selected server entry. Selecting a new entry raises every derived
        /// property, because they all read through SsgConfigData and have no storage of their own.
        /// It then calls SetCert so that the certificate choice follows the new entry's stored
        /// certificate.
        /// </summary>
        public SSGConfig SsgConfigData
        {
            get { return _SsgConfigData; }
            set
            {
                if (_SsgConfigData != value)
                {
                    _SsgConfigData = value;

                    OnPropertyChanged("SsgConfigData");
                    OnPropertyChanged("IsSelectedData");
                    OnPropertyChanged("ServerAddress");
                    OnPropertyChanged("ServerPort");
                    OnPropertyChanged("ServerAlias");
                    OnPropertyChanged("IsUseUserAuth");
                    OnPropertyChanged("IsStoreUserId");
                    OnPropertyChanged("IsUseClientAuth");
                    OnPropertyChanged("UseUserId");
                    OnPropertyChanged("ClientCertName");
                    OnPropertyChanged("IsUseAuth");
                    OnPropertyChanged("SepaVisible");
                    OnPropertyChanged("IsAuthClearVisible");

                    SetCert();
                }
            }
        }

        /// <summary>
        /// False while no server entry is selected, for example when the constructor received a
        /// null or empty list.
        /// </summary>
        public bool IsSelectedData
        {
            get
            {
                return (SsgConfigData != null) ? true: false;
            }
        }

        /// <summary>
        /// The getter reads the selected entry and returns an empty string when nothing is
        /// selected. The setter writes through SsgConfigList[SsgConfigData.Index], so it relies on
        /// each entry's Index matching its position in the list. ServerAddClick keeps that true for
        /// new entries, and SetSsgConfigListIndex restores it after a delete. With no selection,
        /// the setter silently ignores the value.
        /// </summary>
        public string ServerAddress
        {
            get
            {
                if (SsgConfigData == null)
                    return "";
                else
                    return (SsgConfigData.ServerAddress);
            }
            set
            {
                if(SsgConfigData != null)
                {
                    if(SsgConfigList[SsgConfigData.Index].ServerAddress != value)
                    {
                        SsgConfigList[SsgConfigData.Index].ServerAddress = value;
                        OnPropertyChanged("ServerAddress");
                    }
                }
            }
        }

        /// <summary>
        /// Same read and write-through pattern as ServerAddress. It depends on the same rule that
        /// Index equals the entry's position in SsgConfigList.
        /// </summary>
        public string ServerPort
        {
            get
            {
                if (SsgConfigData == null)
                    return "";
                else
                    return (SsgConfigData.ServerPort);
            }
            set
            {
                if (SsgConfigData != null)
                {
                    if (SsgConfigList[SsgConfigData.Index].ServerPort != value)
                    {
                        SsgConfigList[SsgConfigData.Index].ServerPort = value;
                        OnPropertyChanged("ServerPort");
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern again, for the alias. Note that the folder migration tied to alias changes
        /// is handled in ServerEditClick, not in this setter.
        /// </summary>
        public string ServerAlias
        {
            get
            {
                if (SsgConfigData == null)
                    return "";
                else
                    return (SsgConfigData.ServerAlias);
            }
            set
            {
                if (SsgConfigData != null)
                {
                    if (SsgConfigList[SsgConfigData.Index].ServerAlias != value)
                    {
                        SsgConfigList[SsgConfigData.Index].ServerAlias = value;
                        OnPropertyChanged("ServerAlias");
                    }
                }
            }
        }

        /// <summary>
        /// Read-only mirror of the entry's IsUserAuth flag, false without a selection. Like the
        /// other mirrors below, it is re-notified only by the SsgConfigData setter and by
        /// ClearAuthInfo.
        /// </summary>
        public bool IsUseUserAuth
        {
            get
            {
                if (SsgConfigData == null)
                    return false;
                else
                    return SsgConfigData.IsUserAuth;
            }
        }

        /// <summary>
        /// Mirror of the entry's IsClientCertAuth flag, false without a selection.
        /// </summary>
        public bool IsUseClientAuth
        {
            get
            {
                if (SsgConfigData == null)
                    return false;
                else
                    return SsgConfigData.IsClientCertAuth;
            }
        }

        /// <summary>
        /// True when the selected entry has either client-certificate authentication or a stored
        /// user ID. SepaVisible and IsAuthClearVisible apply the same test, so they change
        /// together.
        /// </summary>
        public bool IsUseAuth
        {
            get
            {
                if (SsgConfigData == null)
                    return false;
                else
                    return SsgConfigData.IsClientCertAuth || SsgConfigData.IsStoreUserId;
            }
        }

        /// <summary>
        /// Gives the IsUseAuth condition as a Visibility: Visible when either kind of stored
        /// authentication is present, and Collapsed otherwise, including when nothing is selected.
        /// </summary>
        public Visibility SepaVisible
        {
            get
            {
                if (SsgConfigData == null)
                    return Visibility.Collapsed;
                else
                {
                    if (SsgConfigData.IsClientCertAuth || SsgConfigData.IsStoreUserId)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Follows the IsUseAuth condition but is also always false in proxy mode. ServerEditClick
        /// checks it to decide whether an accepted edit wipes the entry's stored credentials.
        /// </summary>
        public bool IsAuthClearVisible
        {
            get
            {
                if (Ginfo.IsUseProxy)
                    return false;
                if (SsgConfigData == null)
                    return false;
                else
                    return SsgConfigData.IsClientCertAuth || SsgConfigData.IsStoreUserId;
            }
        }

        /// <summary>
        /// The user ID stored on the selected entry, shown read-only; empty when nothing is
        /// selected.
        /// </summary>
        public string UseUserId
        {
            get
            {
                if (SsgConfigData == null)
                    return "";
                else
                    return (SsgConfigData.StoreUserId);
            }
        }
        /// <summary>
        /// The certificate name stored on the selected entry; SetCert matches it against CertList
        /// together with ClientCertSerialNo.
        /// </summary>
        public string ClientCertName
        {
            get
            {
                if (SsgConfigData == null)
                    return "";
                else
                    return (SsgConfigData.ClientCertName);
            }
        }

        /// <summary>
        /// Uses a four-digit year and a zero-padded 24-hour time. NotAfter is returned in local
        /// time, so the shown expiry follows the machine's time zone.
        /// </summary>
        public string ExpireDate
        {
            get
            {
                if (SelectedCert == null)
                {
                    return "";
                }
                else
                {
                    return SelectedCert.SrcCert.NotAfter.ToString("yyyy/MM/dd HH:mm:ss");
                }
            }
        }
        /// <summary>
        /// The certificate's serial number as a hex string. Any exception while reading it gives an
        /// empty string, so a damaged certificate does not break the binding.
        /// </summary>
        public string SerialNo
        {
            get
            {
                if (SelectedCert == null)
                {
                    return "";
                }
                else
                {
                    try
                    {
                        return SelectedCert.SrcCert.SerialNumber;
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of the entry's IsStoreUserId flag, false without a selection.
        /// </summary>
        public bool IsStoreUserId
        {
            get
            {
                if (SsgConfigData == null)
                    return false;
                else
                    return (SsgConfigData.IsStoreUserId);
            }
        }

        /// <summary>
        /// Linked-application view models supplied by whoever opens the dialog; the constructor
        /// resets it to null. When it is still null at support-info time, the linked-app section is
        /// read from the registry instead.
        /// </summary>
        public List<OriginalApplicationViewModelBase> AppList { get; set; }

        /// <summary>
        /// Backed by _IsWinIntegAuthEnabled. The constructor loads it from the DisabledWinIntegAuth
        /// setting, and SaveSettings writes it both back to that setting and into
        /// Ginfo.IsWinIntegAuthEnabled.
        /// </summary>
        public bool DisabledWinIntegAuth
        {
            get { return _IsWinIntegAuthEnabled; }
            set
            {
                _IsWinIntegAuthEnabled = value;
                OnPropertyChanged("IsWinIntegAuthEnabled");
            }
        }

        /// <summary>
        /// Read-only view of Ginfo.IsTraceMode. In the support-info report it also adds profile.txt
        /// and the netstat output.
        /// </summary>
        public bool IsTraceMode
        {
            get { return Ginfo.IsTraceMode; }
        }

        /// <summary>
        /// Loaded from settings in the constructor. Beyond saving it, SaveSettings passes this flag
        /// to CoInternetSetFeatureEnabled so the running process picks it up at once.
        /// </summary>
        public bool EnabledMimeHandling
        {
            get { return _EnabledMimeHandling; }
            set
            {
                _EnabledMimeHandling = value;
                OnPropertyChanged("EnabledMimeHandling");
            }
        }

        /// <summary>
        /// This option and the ones down to IsDirectOpenApp follow one cycle: the constructor loads
        /// them from Properties.Settings, SaveSettings writes them back on OK, and their setters
        /// notify on every assignment, even with an unchanged value.
        /// </summary>
        public bool MouseMiddleClickOpenActive
        {
            get { return _MouseMiddleClickOpenActive; }
            set
            {
                _MouseMiddleClickOpenActive = value;
                OnPropertyChanged("MouseMiddleClickOpenActive");
            }
        }

        public bool DisableAutoSecure
        {
            get
            {
                return _DisableAutoSecure;
            }
            set
            {
                _DisableAutoSecure = value;
                OnPropertyChanged("DisableAutoSecure");
            }
        }

        public bool IsOpenAppOffice
        {
            get
            {
                return _IsOpenAppOffice;
            }
            set
            {
                _IsOpenAppOffice = value;
                OnPropertyChanged("IsOpenAppOffice");
            }
        }

        public bool IsOpenAppPdf
        {
            get
            {
                return _IsOpenAppPdf;
            }
            set
            {
                _IsOpenAppPdf = value;
                OnPropertyChanged("IsOpenAppPdf");
            }
        }

        public bool IsDirectOpenApp
        {
            get
            {
                return _IsDirectOpenApp;
            }
            set
            {
                _IsDirectOpenApp = value;
                OnPropertyChanged("IsDirectOpenApp");
            }
        }

        /// <summary>
        /// True for every install mode except IE.
        /// </summary>
        public bool IsWBMode
        {
            get
            {
                return (Ginfo.InstallMode != InstallModeType.IE);
            }
        }

        /// <summary>
        /// Set by the owner before the dialog is shown, and handed unchanged to VersionInfoDialog.
        /// </summary>
        public string Webview2RTVersion { get; set; }

        /// <summary>
        /// Process-wide singleton. Every value SaveSettings copies into it is visible to the rest
        /// of the application as soon as OK is pressed.
        /// </summary>
        GrobalSettingInfo Ginfo = GrobalSettingInfo.GetInstance();
        Logger logger = Logger.Instance;

        /// <summary>
        /// The child dialogs are kept in fields, not locals, so that DialogClosing can close any
        /// that are still open when this window closes. Each button handler sets its field back to
        /// null once ShowDialog returns.
        /// </summary>
        VersionInfoDialog VersionInfoDlg;
        LibraryInfoDialog LibraryInfoDlg;
        CompatibilitySettingDialog CompatibilitySettingDlg;
        private SelectDeleteDataWindow SelectDeleteDataDlg;
        /// <summary>
        /// -1 means no report process is running. Otherwise it holds the id of the command-shell
        /// process that launches msinfo32.
        /// </summary>
        int CollectSysInfoProcId = -1;

        CustomX509Certificate _SelectedCert;
        ObservableCollection<CustomX509Certificate> _CertList = new ObservableCollection<CustomX509Certificate>();
        ObservableCollection<SearchEngineItem> _SearchEngineList = new ObservableCollection<SearchEngineItem>();

        private string _SecureProxyAddress = "";
        /// <summary>
        /// The starting port comes from the DefaultSecureProxyPort setting, so a fresh dialog never
        /// shows an empty port.
        /// </summary>
        private string _SecureProxyPort = FenvaNia.Properties.Settings.Default.DefaultSecureProxyPort;
        private int _SelectedSearchItemIndex;
        private bool _IsClientAuth;
        private bool _IsUserAuth = true;
        private ObservableCollection<SSGConfig> _SsgConfigList;
        private SSGConfig _SsgConfigData;
        private bool _IsWinIntegAuthEnabled;
        private bool _EnabledMimeHandling;
        private bool _MouseMiddleClickOpenActive;
        private bool _DisableAutoSecure;
        private bool _IsOpenAppOffice;
        private bool _IsOpenAppPdf;
        private bool _IsDirectOpenApp;

        /// <summary>
        /// The members have implicit values 0, 1, 2 and so on, and are sent to native code by
        /// number. Adding, removing or reordering members changes the number SaveSettings passes
        /// for FEATURE_MIME_HANDLING, which is 2 in the current order.
        /// </summary>
        private enum INTERNETFEATURELIST
        {
            FEATURE_OBJECT_CACHING,
            FEATURE_ZONE_ELEVATION,
            FEATURE_MIME_HANDLING,
            FEATURE_MIME_SNIFFING,
            FEATURE_WINDOW_RESTRICTIONS,
            FEATURE_WEBOC_POPUPMANAGEMENT,
            FEATURE_BEHAVIORS,
            FEATURE_DISABLE_MK_PROTOCOL,
            FEATURE_LOCALMACHINE_LOCKDOWN,
            FEATURE_SECURITYBAND,
            FEATURE_RESTRICT_ACTIVEXINSTALL,
            FEATURE_VALIDATE_NAVIGATE_URL,
            FEATURE_RESTRICT_FILEDOWNLOAD,
            FEATURE_ADDON_MANAGEMENT,
            FEATURE_PROTOCOL_LOCKDOWN,
            FEATURE_HTTP_USERNAME_PASSWORD_DISABLE,
            FEATURE_SAFE_BINDTOOBJECT,
            FEATURE_UNC_SAVEDFILECHECK,
            FEATURE_GET_URL_DOM_FILEPATH_UNENCODED,
            FEATURE_TABBED_BROWSING,
            FEATURE_SSLUX,
            FEATURE_DISABLE_NAVIGATION_SOUNDS,
            FEATURE_DISABLE_LEGACY_COMPRESSION,
            FEATURE_FORCE_ADDR_AND_STATUS,
            FEATURE_XMLHTTP,
            FEATURE_DISABLE_TELNET_PROTOCOL,
            FEATURE_FEEDS,
            FEATURE_BLOCK_INPUT_PROMPTS,
            FEATURE_ENTRY_COUNT
        }

        /// <summary>
        /// Native import from urlmon.dll. Because of PreserveSig, the HRESULT comes back as an int
        /// instead of being thrown as an exception, and SaveSettings ignores it.
        /// </summary>
        [DllImport("urlmon.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(
            INTERNETFEATURELIST FeatureEntry,
            [MarshalAs(UnmanagedType.U4)] int dwFlags,
            bool fEnable
        );

        /// <summary>
        /// Keeps the caller's list by reference, so in-place edits and reloads are visible to the
        /// caller. For a null or empty list, SsgConfigData stays null and all server fields show
        /// empty values.
        /// </summary>
        public SettingDialogViewModel(ObservableCollection<SSGConfig> list)
        {
            AppList = null;

            _SsgConfigList = list;
            if ((_SsgConfigList != null) && (_SsgConfigList.Count > 0))
            {
                // If more than one entry has IsSelected set, the first one in list order wins. If
                // none has it, the first entry is used.
                var data = _SsgConfigList.Where(p => p.IsSelected).FirstOrDefault();
                if (data == null)
                {
                    SsgConfigData = list[0];
                }
                else
                {
                    SsgConfigData = data;
                }
            }

            SearchEngineList = Ginfo.SearchEngineList;
            SelectedSearchItemIndex = Ginfo.SearchEngineSelectedIndex;

            // Certificates must be loaded before this second SetCert call. The SsgConfigData
            // setter above already ran SetCert while CertList was still empty, which always leaves
            // SelectedCert null.
            ReadCertStore();
            SetCert();

            // Each setting is copied into its property rather than its field, so bindings that
            // already exist are notified as well.
            DisabledWinIntegAuth = FenvaNia.Properties.Settings.Default.DisabledWinIntegAuth;
            EnabledMimeHandling = FenvaNia.Properties.Settings.Default.EnabledMimeHandling;
            MouseMiddleClickOpenActive = FenvaNia.Properties.Settings.Default.MouseMiddleClickOpenActive;
            DisableAutoSecure = FenvaNia.Properties.Settings.Default.DisableAutoSecure;
            IsOpenAppOffice = FenvaNia.Properties.Settings.Default.IsOpenAppOffice;
            IsOpenAppPdf = FenvaNia.Properties.Settings.Default.IsOpenAppPdf;
            IsDirectOpenApp = FenvaNia.Properties.Settings.Default.IsDirectOpenApp;
            ViewSiteList = FenvaNia.Properties.Settings.Default.CompatiSiteList;
        }

        #region "RoutedEventHandler"
        /// <summary>
        /// OKボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OkClick(object sender, RoutedEventArgs e)
        {
            // The OK button goes straight to OkProc. SettingKeyDown calls the same method for
            // Enter, so both paths do identical work.
            OkProc();
        }

        /// <summary>
        /// OKボタン処理の本体
        /// ※ OK値の返却は、親ウィンドから呼び出し後に明示的に行うので、OKボタンイベントはプロセスを分ける
        /// </summary>
        private void OkProc()
        {
            //エイリアスのみ編集されたサーバーのフォルダを新しいディレクトリ名へ移す（削除指定より先に）
            foreach (var editDir in EditSsgDictionary)
            {
                // Rename first because of how edit and delete interact. ServerEditClick moves a
                // legacy entry's DirectoryName to a new timestamp. If that entry is then deleted,
                // ServerDelClick queues the new timestamp path. Renaming the old alias folder to
                // that path first lets the delete loop find and remove it. In the other order, the
                // delete would find nothing and the rename would then bring the folder back.
                if (Directory.Exists(editDir.Key) == true)
                {
                    SysUtil.RenameDirectory(editDir.Key, editDir.Value);
                }
            }
            //独自構成ファイルが削除を指定した場合
            foreach (string deleteDir in DeleteSsgDirList)
            {
                if (Directory.Exists(deleteDir) == true)
                {
                    SysUtil.DeleteDirectory(deleteDir);
                }
            }
            // The list is written only after the folders have been moved or removed, then the
            // flags are saved, and only then does the window close with a true result.
            SaveSsgConfigData();

            SaveSettings();

            OnRequestClose(true);
        }

        public void CancelClick(object sender, RoutedEventArgs e)
        {
            CancelProc();
        }
        /// <summary>
        /// Clearing both queues means no folder on disk is touched. In-memory edits to
        /// SsgConfigList remain until DialogClosing reloads the list from the file.
        /// </summary>
        private void CancelProc()
        {
            DeleteSsgDirList.Clear();
            EditSsgDictionary.Clear();

            OnRequestClose(false);
        }

        /// <summary>
        /// Clears the stored credentials of the selected entry in memory only; they reach disk only
        /// if OK is pressed later.
        /// </summary>
        public void ClientAuthClearClick(object sender, RoutedEventArgs e)
        {
            ClearAuthInfo();
        }

        public void CompatiClick(object sender, RoutedEventArgs e)
        {

            // The current list goes in, and after the dialog closes its ViewSiteList is taken
            // whatever button was pressed. The null check matters because DialogClosing sets this
            // field to null when the settings window closes while the child dialog is still
            // showing.
            CompatibilitySettingDlg = new CompatibilitySettingDialog(ViewSiteList);
            CompatibilitySettingDlg.Owner = (Window)View;
            CompatibilitySettingDlg.ShowDialog();
            if (CompatibilitySettingDlg != null)
            {
                this.ViewSiteList = CompatibilitySettingDlg.ViewSiteList;
                CompatibilitySettingDlg = null;
            }
        }

        public void ServerAddClick(object sender, RoutedEventArgs e)
        {
            // The add dialog receives the whole list, which it uses for the duplicate check
            // mentioned in ServerEditClick. Only an accepted dialog creates an entry.
            SSBProAddServerDialog dlg = new SSBProAddServerDialog();
            dlg.Owner = (Window)View;
            SSBProAddServerWindowViewModel vm = new SSBProAddServerWindowViewModel("", "", "");
            vm.SsgConfigList = SsgConfigList;
            vm.View = dlg;
            dlg.DataContext = vm;
            dlg.ShowDialog();
            if (dlg.WindowResult == true)
            {
                SSGConfig _ssgConf = new SSGConfig();
                _ssgConf.ServerAlias = vm.ServerArias;
                _ssgConf.ServerAddress = vm.ServerAddress.Trim();
                _ssgConf.ServerPort = vm.ServerPort.Trim();
                // Index is the count before the add, so it equals the new entry's position. For
                // example, with entries at 0 and 1, the new one gets 2, which keeps the
                // ServerAddress-style setters pointing at the right item.
                _ssgConf.Index = SsgConfigList.Count;
                // The creation time, formatted with FORMAT_YEARtoMILISEC, becomes the folder name
                // under Ginfo.SsgDirPath. That decouples the folder from the alias, which can
                // later change.
                _ssgConf.DirectoryName = DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);

                SsgConfigList.Add(_ssgConf);
            }
        }

        public void ServerEditClick(object sender, RoutedEventArgs e)
        {
            // Works on the selected entry: SsgConfigData is used directly, so an entry must be
            // selected when this handler runs. The dialog is primed with the entry's current
            // address, port and alias, and with its Index.
            SSBProAddServerDialog dlg = new SSBProAddServerDialog();
            dlg.Owner = (Window)View;
            SSBProAddServerWindowViewModel vm = new SSBProAddServerWindowViewModel(SsgConfigData.ServerAddress,
                SsgConfigData.ServerPort, SsgConfigData.ServerAlias);
            vm.SsgConfigList = SsgConfigList;
            vm.Index = SsgConfigData.Index;
            vm.View = dlg;
            dlg.DataContext = vm;
            dlg.ShowDialog();
            if (dlg.WindowResult == true)
            {
                // The stored alias is compared with the trimmed new alias. Folder migration
                // happens only for entries without a DirectoryName, whose folder is still named
                // after the alias.
                if ((SsgConfigData.ServerAlias != vm.ServerArias.Trim()))
                {
                    //途中でエイリアスのみ編集された場合
                    if (string.IsNullOrEmpty(SsgConfigData.DirectoryName))
                    {
                        string directoryName = DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);
                        // Old path example: an alias of Head Office gives SsgDirPath\Head Office
                        // after ReplaceChars swaps any characters listed in InvalidFileCharDic.
                        // The new path is SsgDirPath plus a fresh timestamp.
                        string oldPath = Path.Combine(Ginfo.SsgDirPath, SysUtil.ReplaceChars(SsgConfigData.ServerAlias, Ginfo.InvalidFileCharDic));
                        string newPath = Path.Combine(Ginfo.SsgDirPath, directoryName);
                        if (oldPath != newPath)
                        {
                            //存在するパスを明示的に指定するために辞書に登録
                            //※ 重複チェックは追加側で行っているので、既存のフォルダをSsgConfigDataクラスにセットした値で上書きしない用に再度、重複確認
                            if (!EditSsgDictionary.ContainsKey(oldPath))
                            {
                                // The move is only recorded here; OkProc performs it, and
                                // CancelProc throws it away.
                                EditSsgDictionary.Add(oldPath, newPath);
                            }
                            else
                            {
                                EditSsgDictionary[oldPath] = newPath;
                            }
                        }
                        // Once DirectoryName is set, this migration branch can no longer run for
                        // the entry. Later deletes also build their path from the timestamp
                        // instead of the alias.
                        SsgConfigData.DirectoryName = directoryName;
                    }
                }

                // The alias is stored as typed, while address and port are trimmed. The three
                // notifications refresh the detail fields, because these assignments bypass the
                // property setters.
                SsgConfigData.ServerAlias = vm.ServerArias;
                SsgConfigData.ServerAddress = vm.ServerAddress.Trim();
                SsgConfigData.ServerPort = vm.ServerPort.Trim();

                OnPropertyChanged("ServerAddress");
                OnPropertyChanged("ServerPort");
                OnPropertyChanged("ServerAlias");

                // An accepted edit wipes any stored certificate and user ID, but only when
                // IsAuthClearVisible is true: not in proxy mode, and the entry has some stored
                // authentication.
                if (IsAuthClearVisible)
                {
                    ClearAuthInfo();
                }
            }
        }

        /// <summary>
        /// Deletion on disk is deferred. The folder path is only queued, and a path already in the
        /// queue is not added twice.
        /// </summary>
        public void ServerDelClick(object sender, RoutedEventArgs e)
        {
            if (SsgConfigData == null)
                return;

            string path = "";
            if(string.IsNullOrEmpty(SsgConfigData.DirectoryName))
            {//古いバージョンから改定する場合は、ディレクトリ名がないので、古い方は削除する
                // Entries without a DirectoryName keep their folder under the alias, with invalid
                // file-name characters replaced. This is the same rule ServerEditClick uses for
                // oldPath.
                path = Path.Combine(Ginfo.SsgDirPath, SysUtil.ReplaceChars(SsgConfigData.ServerAlias,Ginfo.InvalidFileCharDic));
            }
            else
            {//構成時の登録時間でディレクトリは作成して保存する
                path = Path.Combine(Ginfo.SsgDirPath, SsgConfigData.DirectoryName);
            }

            if (!DeleteSsgDirList.Contains(path))
            {
                DeleteSsgDirList.Add(path);
            }

            if (SsgConfigList.Contains(SsgConfigData))
            {
                SsgConfigList.Remove(SsgConfigData);
                // Removing an entry shifts every later entry down, so Index values are renumbered.
                // For example, deleting the middle entry of indexes 0, 1 and 2 makes the former 2
                // become 1.
                SetSsgConfigListIndex();
            }
        }

        public void DelHistoryClick(object sender, RoutedEventArgs e)
        {
            // Works only when the global view model is a MainWindowViewModel. The chosen history,
            // cookie and proxy-auth data are deleted at once, not held until OK.
            var vm = Ginfo.ViewModel as MainWindowViewModel;
            if (vm != null)
            {
                SelectDeleteDataDlg = new SelectDeleteDataWindow();
                SelectDeleteDataDlg.Owner = (Window)View;
                SelectDeleteDataDlg.ShowDialog();
                if (SelectDeleteDataDlg.WindowResult == true)
                {
                    vm.DeleteAllCache(SelectDeleteDataDlg.DeleteHistoryChecked, SelectDeleteDataDlg.DeleteCookieChecked, SelectDeleteDataDlg.DeleteProxyAuthChecked);
                }
            }
        }


        public void VersionInfoClick(object sender, RoutedEventArgs e)
        {
            // The field is set only while the modal dialog is open, so DialogClosing can close it
            // if needed.
            VersionInfoDlg = new VersionInfoDialog();
            VersionInfoDlg.Owner = (Window)View;
            VersionInfoDlg.Webview2RTVersion = Webview2RTVersion;
            VersionInfoDlg.ShowDialog();
            VersionInfoDlg = null;
        }

        public void LibraryClick(object sender, RoutedEventArgs e)
        {
            // Same pattern as VersionInfoClick: the field is non-null only while the library
            // dialog is showing.
            LibraryInfoDlg = new LibraryInfoDialog();
            LibraryInfoDlg.Owner = (Window)View;
            LibraryInfoDlg.ShowDialog();
            LibraryInfoDlg = null;
        }

        /// <summary>
        /// サポート情報作成ボタンイベント：保存先を選び、ProgressDialogを表示したまま作成する
        /// </summary>
        public void MakeInfoClick(object sender, RoutedEventArgs e)
        {
            // キャンセル時にmsinfo32を全て終了するため、既に開いている場合は作成しない
            if (Process.GetProcessesByName("msinfo32").Length > 0)
            {
                MessageBox.Show((Window)View, Properties.Resources.dlgSysInfoWinOpen, Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The folder name combines the prefix with a second-resolution timestamp. It serves
            // both as the default zip name and as the temporary folder name under the temp path.
            string tmpDir = "ssbp_diag_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = tmpDir + ".zip";
            dialog.DefaultExt = "zip";
            dialog.Filter = Properties.Resources.ciKind + "(*.zip)|*.zip";
            dialog.Title = Properties.Resources.ciTitle;
            // Anything but a confirmed save, including closing the save dialog, ends the handler
            // with no side effects.
            if (dialog.ShowDialog((Window)View) != true)
            {
                return;
            }

            ProgressDialog pd = new ProgressDialog();
            pd.Owner = (Window)View;
            ProgressDialogViewModel vm = new ProgressDialogViewModel(pd, Properties.Resources.ciTitle,
                CreateSupportInfo_DoWork, CreateSupportInfo_ProgressChanged, CreateSupportInfo_RunWorkerCompleted);
            vm.CancelMessage = Properties.Resources.ciCancel;
            vm.CancelEvent += vm_CancelEvent;
            pd.DataContext = vm;

            // 画面のDPI（96×拡大率）
            var source = PresentationSource.FromVisual(View);
            // The DPI is 96 times the device transform scale. For example, at 150 percent scaling
            // M11 is 1.5, giving "144". Without a presentation source the text is empty, and
            // DoWork then records "unknown".
            string dpi = (source != null && source.CompositionTarget != null) ? (96 * source.CompositionTarget.TransformToDevice.M11).ToString() : "";
            // The order of the argument list is a contract: DoWork reads the file name, temp
            // folder name, progress view model and DPI text by index 0 to 3.
            vm.Start(new List<object>() { dialog.FileName, tmpDir, vm, dpi });
            // The worker starts before the modal dialog is shown, so the work runs while the user
            // sees progress and can cancel.
            pd.ShowDialog();
        }
         public void ExportClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("ExportClick");
            // An empty server list leaves without opening a dialog, so no empty export file is
            // produced.
            if (SsgConfigList.Count <= 0)
            {
                logger.WriteInfoLog("SsgConfigList empty.");
                return;
            }

            string exportFile = "customconf.dat";

            string path = "";
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "All Files(*.*)|*.*||";
            dialog.FileName = exportFile;
            dialog.DefaultExt = "dat";
            bool result = dialog.ShowDialog((Window)View).GetValueOrDefault();
            if (result == true)
            {
                path = dialog.FileName;
                // Only the alias, address and port are exported. Stored credentials and folder
                // names stay local, and each exported entry gets a fresh Index and timestamp
                // DirectoryName.
                List<SSGConfig> ssgConfigList = new List<SSGConfig>();
                foreach (SSGConfig data in SsgConfigList)
                {
                    SSGConfig _ssgConf = new SSGConfig();
                    _ssgConf.ServerAlias = data.ServerAlias;
                    _ssgConf.ServerAddress = data.ServerAddress;
                    _ssgConf.ServerPort = data.ServerPort;
                    _ssgConf.Index = ssgConfigList.Count;
                    _ssgConf.DirectoryName = DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);

                    ssgConfigList.Add(_ssgConf);
                    // The 10 ms pause makes successive timestamps differ, provided the format
                    // resolves to milliseconds, so exported entries do not share a DirectoryName.
                    Thread.Sleep(10);
                }
                // Plain XML is written only inside a timestamped folder under the user's temp
                // path, below an SSBP folder.
                string tmpDirPath = Path.Combine(Path.GetTempPath(), "SSBP", DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC));
                Directory.CreateDirectory(tmpDirPath);
                string tmpFilePath = Path.Combine(tmpDirPath, "ssbpwork.dat");
                XmlSerializer serializer = new XmlSerializer(typeof(List<SSGConfig>));
                using (FileStream fs = new FileStream(tmpFilePath, FileMode.Create))
                {
                    // The explicit Close inside the using block is redundant but harmless; the
                    // stream must be closed before the file is reopened for reading below.
                    serializer.Serialize(fs, ssgConfigList);
                    fs.Close();
                }

                using (FileStream inFs = new FileStream(tmpFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (FileStream outFs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        // The chosen file receives only the encrypted form, made by
                        // SysUtil.EncryptData with the key string given here. The plain XML copy
                        // is then removed with its folder.
                        SysUtil.EncryptData(inFs, outFs, "<EXPORT_CONFIG_KEY>");
                    }
                }

                if (Directory.Exists(tmpDirPath))
                    Directory.Delete(tmpDirPath, true);
            }
        }
 
        public void SettingKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Enter as handled stops any default button from running the OK logic a second
            // time; OkProc is called directly.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                OkProc();
                return;
            }
            if (e.Key == Key.Escape)
            {
                // Escape is handled the same way and goes through CancelProc, which closes with a
                // false result.
                e.Handled = true;
                CancelProc();
                return;
            }
        }

        public void DialogClosing(object sender, CancelEventArgs e)
        {
            // WindowResult is not true for Cancel, Escape and the title-bar close button.
            // ReadSSGConfig refills the same collection from disk, so the caller's reference loses
            // the unsaved edits.
            if (View.WindowResult != true)
            {
                //ここで再読み込みをしないと、キャンセル後の再表示でゾンビが発生する可能性が高くなるので、キャンセル処理の直前でリロードする。
                ReadSSGConfig();
            }

            //各子ウィンド表示中にキャンセルされた場合も、子ウィンドをクローズする。
            if (VersionInfoDlg != null)
            {
                // Closing the compatibility dialog here also sets its field to null, so
                // CompatiClick then skips copying back its site list.
                VersionInfoDlg.Close();
                VersionInfoDlg = null;
            }
            if (LibraryInfoDlg != null)
            {
                LibraryInfoDlg.Close();
                LibraryInfoDlg = null;
            }
            if (CompatibilitySettingDlg != null)
            {
                CompatibilitySettingDlg.Close();
                CompatibilitySettingDlg = null;
            }
        }


        /// <summary>
        /// クライアント認証情報等の初期化
        /// </summary>
        private void ClearAuthInfo()
        {
            // Changes the selected entry in memory only; the XML file is rewritten only by OkProc.
            // SetCert runs after the name and serial are blanked, so the certificate selection
            // follows the cleared values.
            SsgConfigData.IsInit = false;

            SsgConfigData.ClientCertName = "";
            SsgConfigData.ClientCertSerialNo = "";
            SsgConfigData.IsClientCertAuth = false;

            //証明書コンボボックスの選択も解除の必用がある
            SetCert();

            //SepaID関連
            SsgConfigData.IsStoreUserId = false;
            SsgConfigData.IsUserAuth = false;
            SsgConfigData.UseCertCNforUserId = false;
            SsgConfigData.StoreUserId = "";
            // Unlike the other fields, the two Allow flags are set to true rather than cleared,
            // and DonotChangeUserId is set to null.
            SsgConfigData.AllowStoreUserId = true;
            SsgConfigData.AllowEditUserId = true;
            SsgConfigData.DonotChangeUserId = null;

            // These properties read straight from SsgConfigData, so each must be notified by hand
            // after the fields change beneath them.
            OnPropertyChanged("IsUseUserAuth");
            OnPropertyChanged("IsStoreUserId");
            OnPropertyChanged("IsUseClientAuth");
            OnPropertyChanged("UseUserId");
            OnPropertyChanged("ClientCertName");
            OnPropertyChanged("IsUseAuth");
            OnPropertyChanged("SepaVisible");
            OnPropertyChanged("IsAuthClearVisible");
        }

        #endregion

        #region "Public Member"
        public void ReadSSGConfig()
        {
            // The first run without a config file creates one holding an empty serialized list, so
            // the read below always has a file to open.
            if(File.Exists(Ginfo.SSGConfigDataPath) == false)
            {
                ObservableCollection<SSGConfig> tmpUp = new ObservableCollection<SSGConfig>();
                XmlSerializer srNewer = new XmlSerializer(typeof(ObservableCollection<SSGConfig>));
                using (FileStream fs = new FileStream(Ginfo.SSGConfigDataPath, FileMode.Create))
                {
                    srNewer.Serialize(fs, tmpUp);
                    fs.Close();
                }
            }

            XmlSerializer srNewerRead = new XmlSerializer(typeof(ObservableCollection<SSGConfig>));
            using (FileStream fs = new FileStream(Ginfo.SSGConfigDataPath, FileMode.Open))
            {
                // The deserialized entries are copied into the existing collection instead of
                // replacing it, so the constructor's caller and bindings keep a live reference. A
                // null result leaves the current list untouched. Malformed XML raises an exception
                // to the caller.
                var readObj = (ObservableCollection<SSGConfig>)srNewerRead.Deserialize(fs);
                if (readObj != null)
                {
                    SsgConfigList.Clear();
                    foreach (var item in readObj)
                    {
                        SsgConfigList.Add(item);
                    }
                }
                fs.Close();
            }
        }
        /// <summary>
        /// Overwrites the file in full with the current list, including each entry's Index,
        /// DirectoryName and stored authentication fields.
        /// </summary>
        public void SaveSsgConfigData()
        {
            XmlSerializer srNewer = new XmlSerializer(typeof(ObservableCollection<SSGConfig>));
            using (FileStream fs = new FileStream(Ginfo.SSGConfigDataPath, FileMode.Create))
            {
                srNewer.Serialize(fs, SsgConfigList);
                fs.Close();
            }
        }

        public void SaveSettings()
        {
            // Settings are saved before Ginfo is updated, and Ginfo's search index is then read
            // back from the saved settings value.
            Properties.Settings.Default.SerchEngineSelectedIndex = SelectedSearchItemIndex;
            Properties.Settings.Default.DisabledWinIntegAuth = DisabledWinIntegAuth;
            Properties.Settings.Default.EnabledMimeHandling = EnabledMimeHandling;
            Properties.Settings.Default.MouseMiddleClickOpenActive = MouseMiddleClickOpenActive;
            Properties.Settings.Default.DisableAutoSecure = DisableAutoSecure;
            Properties.Settings.Default.IsOpenAppOffice = IsOpenAppOffice;
            Properties.Settings.Default.IsOpenAppPdf = IsOpenAppPdf;
            Properties.Settings.Default.IsDirectOpenApp = IsDirectOpenApp;
            Properties.Settings.Default.CompatiSiteList = ViewSiteList;
            Properties.Settings.Default.Save();

            logger.WriteInfoLog("Save SecureGateway Setting.");

            Ginfo.SearchEngineSelectedIndex = Properties.Settings.Default.SerchEngineSelectedIndex;
            // IeRenderingVersion is not edited in this dialog; it is refreshed here from whatever
            // the settings currently hold.
            Ginfo.IeRenderingVersion = Properties.Settings.Default.IeRenderingVersion;
            Ginfo.EnabledMimeHendling = EnabledMimeHandling;
            Ginfo.MouseMiddleClickOpenActive = MouseMiddleClickOpenActive;
            Ginfo.IsWinIntegAuthEnabled = DisabledWinIntegAuth;
            Ginfo.IsOpenAppOffice = IsOpenAppOffice;
            Ginfo.IsOpenAppPdf = IsOpenAppPdf;
            Ginfo.IsDirectOpenApp = IsDirectOpenApp;

            // Applies the saved MIME handling flag to the running process with flag value 2; the
            // returned HRESULT is not checked.
            CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_MIME_HANDLING, 2, Ginfo.EnabledMimeHendling);
        }

        #endregion

        #region Private Member
        /// <summary>
        /// The store is opened read-only. Only certificates whose enhanced key usage lists the
        /// client authentication purpose, OID 1.3.6.1.5.5.7.3.2 in RFC 5280, are kept. A
        /// certificate without an enhanced key usage extension is left out.
        /// </summary>
        private void ReadCertStore()
        {
            CertList.Clear();

            //証明書ストア作成
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            var stEnum = store.Certificates.GetEnumerator();
            while (stEnum.MoveNext())
            {
                X509Certificate2 x509 = stEnum.Current;
                bool isClientAuth = false;
                X509ExtensionCollection exs = x509.Extensions;
                if (exs != null)
                {
                    if (exs.Count > 0)
                    {
                        //X509Extensionコレクションを列挙する
                        foreach (X509Extension ex in exs)
                        {
                            //X509EnhancedKeyUsageExtensionのときは、
                            //X509EnhancedKeyUsageExtensionでキャストする
                            if (ex is X509EnhancedKeyUsageExtension)
                            {
                                // On the first matching purpose, both the inner loop over OIDs and
                                // the outer loop over extensions stop.
                                X509EnhancedKeyUsageExtension eku =
                                    (X509EnhancedKeyUsageExtension)ex;
                                //拡張キー使用法のOidコレクションを列挙する
                                foreach (System.Security.Cryptography.Oid oid in eku.EnhancedKeyUsages)
                                {
                                    if (oid.Value == "1.3.6.1.5.5.7.3.2")
                                    {
                                        isClientAuth = true;
                                        break;
                                    }
                                }
                                if (isClientAuth)
                                    break;
                            }
                        }
                    }
                }
                if (isClientAuth)
                {
                    CustomX509Certificate cert = new CustomX509Certificate(x509);
                    var namestring = cert.CertName;
                    CertList.Add(cert);
                }
            }

            store.Close();
        }

        /// <summary>
        /// Resets SelectedCert to null before searching, so an entry without a matching certificate
        /// always ends with no selection. Without a selected entry, the previous choice is kept.
        /// </summary>
        private void SetCert()
        {
            if (SsgConfigData == null)
                return;

            SelectedCert = null;
            foreach (var x509 in CertList)
            {
                // Both the name and the serial number are compared case-insensitively, and the
                // first certificate that matches both is chosen.
                if (String.Compare(SsgConfigData.ClientCertName, x509.CertName, true) == 0 && String.Compare(SsgConfigData.ClientCertSerialNo, x509.SrcCert.SerialNumber, true) == 0)
                {
                    SelectedCert = x509;
                    return;
                }
            }
        }

        /// <summary>
        /// Renumbers every entry to its list position. This is what makes the
        /// SsgConfigList[SsgConfigData.Index] writes in the server setters hit the right item.
        /// </summary>
        private void SetSsgConfigListIndex()
        {
            for (int i = 0; i < SsgConfigList.Count; i++)
            {
                SsgConfigList[i].Index = i;
            }
        }

        /// <summary>
        /// Runs on the worker thread and fills a temporary folder in steps. Between steps it checks
        /// for cancellation, and on cancel it removes the folder and sets e.Cancel.
        /// </summary>
        private void CreateSupportInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var param = e.Argument as List<object>;

            // The parameters follow the list order built in MakeInfoClick: zip path, temp folder
            // name, progress view model, DPI text.
            string archiveFileFullPath = param[0].ToString();
            string tmpDir = param[1].ToString();
            var vm = param[2] as ProgressDialogViewModel;

            string dpi = "unknown";
            string ieDpi = "unknown";
            // An empty DPI text means MakeInfoClick found no presentation source, so the value
            // stays "unknown". ieDpi is overwritten only if the zoom registry value exists.
            if (!string.IsNullOrEmpty(param[3].ToString()))
            {
                dpi = param[3].ToString();
            }

            // A 150 ms pause after each step, so each progress message stays visible long enough
            // to read.
            int weit_ms = 150;

            logger.WriteInfoLog("Create App Infomation.[{0}]", archiveFileFullPath);
            // The values given to ReportProgress are step codes that ProgressChanged maps to
            // messages, not percentages. They are sent in the order 0, 1, 2, 3, 7, 4, 6, 5.
            worker.ReportProgress(0, vm);
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            Thread.Sleep(weit_ms);

            string tmpPath = Path.Combine(Path.GetTempPath(), tmpDir);
            // A leftover folder with the same name, for example from an earlier run in the same
            // second, is deleted so the archive holds only this run's files.
            if (Directory.Exists(tmpPath))
            {
                Directory.Delete(tmpPath, true);
            }
            Directory.CreateDirectory(tmpPath);

            // Flushing first makes the copied log folder include the entries buffered up to this
            // point.
            logger.FlushLog();
            worker.ReportProgress(1, vm);

            SysUtil.CopyDirectory(Ginfo.LogDirPath, Path.Combine(tmpPath, Properties.Settings.Default.LogDir));
            logger.WriteInfoLog("Copy to Log dir.");

            // Each cancellation check from here on deletes the temp folder before returning, so a
            // cancelled run leaves nothing behind.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tmpPath, true);
                return;
            }
            Thread.Sleep(weit_ms);

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tmpPath, true);
                return;
            }
            Thread.Sleep(weit_ms);

            worker.ReportProgress(2, vm);
            //SSB設定ファイルをコピー
            string settingFile = Path.Combine(Ginfo.AppFilePath, Ginfo.AppTitle + ".settings");
            if (File.Exists(settingFile))
            {
                File.Copy(settingFile, Path.Combine(tmpPath, Ginfo.AppTitle + ".settings"));
            }
            //SSB_共別情報
            if (File.Exists(Ginfo.SSGConfigDataPath))
            {
                File.Copy(Ginfo.SSGConfigDataPath, Path.Combine(tmpPath, Properties.Settings.Default.SSGConfigFileName));
            }
            logger.WriteInfoLog("Copy to Setting File.");

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tmpPath, true);
                return;
            }
            Thread.Sleep(weit_ms);

            worker.ReportProgress(3, vm);
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute ass = Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            Version version = assembly.GetName().Version;

            // The profile text is added only in trace mode and only when it is not empty.
            if (Ginfo.IsTraceMode && !string.IsNullOrEmpty(Ginfo.PrivateProfileJSONString))
            {
                using (StreamWriter pfsw = new StreamWriter(Path.Combine(tmpPath, "profile.txt"), false, Encoding.UTF8))
                {
                    pfsw.WriteLine(Ginfo.PrivateProfileJSONString);
                }
            }

            // appver.txt is written with Encoding.Default. Each section below catches its own
            // exceptions and writes a failure line, so one failed section does not stop the rest
            // of the file.
            using (StreamWriter appVersionSw = new StreamWriter(Path.Combine(tmpPath, "appver.txt"), false, Encoding.Default))
            {
                //App Info
                appVersionSw.WriteLine("[Client Info]");
                appVersionSw.WriteLine("System time: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                appVersionSw.WriteLine("IP address: " + Ginfo.ClientIp);
                appVersionSw.WriteLine("DPI: " + dpi);
                appVersionSw.WriteLine("User: " + Environment.UserName);
                appVersionSw.WriteLine("Domain: " + Environment.UserDomainName);
                // Both memory numbers use the N0 format, so 12345678 appears as 12,345,678 under a
                // culture that groups by commas.
                appVersionSw.WriteLine("GC.GetTotalMamory: " + GC.GetTotalMemory(false).ToString("N0") + " byte");
                appVersionSw.WriteLine("WorkingSet64: " + Process.GetCurrentProcess().WorkingSet64.ToString("N0") + " byte");
                appVersionSw.WriteLine("");

                appVersionSw.WriteLine("[Application Info]");
                appVersionSw.WriteLine(ass.Title);
                appVersionSw.WriteLine($"version : {version.ToString()}");

                //IEバージョン
                using (var ieKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                {
                    // If the key is missing, ieKey is null and GetValue throws; the catch turns
                    // that into a failure line. That WriteLine overload treats the text as a
                    // format string, so the exception message fills the {0} placeholder.
                    try
                    {
                        appVersionSw.WriteLine("");
                        appVersionSw.WriteLine("[Internet Explorer Info]");
                        //Win10で正確なversionが取れないかもしれないのでsvcversionから取得
                        var ieVersion = (string)ieKey.GetValue("svcVersion");
                        // Falls back to the Version value when svcVersion is missing or empty. A
                        // line is written only when both a version and a Build value were found.
                        if (string.IsNullOrEmpty(ieVersion))
                        {
                            ieVersion = (string)ieKey.GetValue("Version");
                        }
                        var ieBuildNo = (string)ieKey.GetValue("Build");
                        if (!string.IsNullOrEmpty(ieVersion) && !string.IsNullOrEmpty(ieBuildNo))
                        {
                            appVersionSw.WriteLine("Version " + ieVersion + "  ( Build : " + ieBuildNo + " )");
                        }
                    }
                    catch (Exception ex)
                    {
                        appVersionSw.WriteLine("Get IInternet Explorer Version Failed.[{0}]", ex.Message);
                    }
                }

                //IE DPI
                using (var ieZoomRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Zoom", false))
                {
                    // The null-conditional call leaves regValue null when the Zoom key is absent,
                    // and then no IE DPI line is written.
                    object regValue = ieZoomRegKey?.GetValue("ZoomFactor");
                    if (regValue != null)
                    {
                        ieDpi = regValue.ToString();
                        appVersionSw.WriteLine("IE DPI:  " + ieDpi);
                    }
                }

                //.NET Framwork
                using (var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                {
                    try
                    {
                        appVersionSw.WriteLine("");
                        appVersionSw.WriteLine("[.NET Framework Info]");
                        // Only version subkeys whose names start with "v" are reported. A subkey
                        // with no Install value prints its Version. One with Install equal to 1
                        // and a service pack prints both. Other combinations print nothing at this
                        // level.
                        foreach (string nDPVersion in regKey.GetSubKeyNames())
                        {
                            if (nDPVersion.StartsWith("v"))
                            {
                                Microsoft.Win32.RegistryKey rk2 = regKey.OpenSubKey(nDPVersion);
                                string installedVersion = (string)rk2.GetValue("Version", "");
                                string servicePack = rk2.GetValue("SP", "").ToString();
                                string install = rk2.GetValue("Install", "").ToString();
                                if (install == "")
                                {
                                    appVersionSw.WriteLine("Version " + installedVersion);
                                }
                                else if (servicePack != "" && install == "1")
                                {
                                    appVersionSw.WriteLine("Version " + installedVersion + " SP" + servicePack);
                                }

                                if (installedVersion != "")
                                {
                                    // A version subkey that has its own Version value is fully
                                    // reported at this level. Its child keys are walked only when
                                    // that value is empty.
                                    continue;
                                }
                                foreach (string subKeyName in rk2.GetSubKeyNames())
                                {
                                    Microsoft.Win32.RegistryKey ndpSubKey = rk2.OpenSubKey(subKeyName);
                                    installedVersion = (string)ndpSubKey.GetValue("Version", "");
                                    if (installedVersion != "")
                                        servicePack = ndpSubKey.GetValue("SP", "").ToString();
                                    install = ndpSubKey.GetValue("Install", "").ToString();
                                    if (install == "")
                                    {
                                        appVersionSw.WriteLine(nDPVersion + "  " + installedVersion);
                                    }
                                    else if (servicePack != "" && install == "1")
                                    {
                                        // PadRight(8) aligns the child key names. For example, a
                                        // child named Full becomes "Full" followed by four spaces,
                                        // then the version and service pack.
                                        appVersionSw.WriteLine("  " + subKeyName.PadRight(8, ' ') + installedVersion + " SP" + servicePack);
                                    }
                                    else if (install == "1")
                                    {
                                        appVersionSw.WriteLine("  " + subKeyName.PadRight(8, ' ') + installedVersion);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        appVersionSw.WriteLine("Get .NET Framework Version Failed.[{0}]", ex.Message);
                    }
                }


                try
                {
                    appVersionSw.WriteLine("");
                    appVersionSw.WriteLine("[Registry Info]");
                    // For each FeatureControl subkey, only the value named after Ginfo.AppName is
                    // listed, as subkey name and value.
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl", Microsoft.Win32.RegistryKeyPermissionCheck.Default))
                    {
                        if (key != null)
                        {
                            string[] subkeys = key.GetSubKeyNames();
                            foreach (string subkey in subkeys)
                            {
                                using (var skey = key.OpenSubKey(subkey))
                                {
                                    if (skey != null)
                                    {
                                        string[] values = skey.GetValueNames();
                                        foreach (string vname in values)
                                        {
                                            if (vname == Ginfo.AppName)
                                            {
                                                string value = skey.GetValue(vname).ToString();
                                                appVersionSw.WriteLine($"{subkey} : {value}");
                                            }
                                        }
                                        skey.Close();
                                    }
                                }
                            }
                            key.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    // This key and the two after it use the same dump pattern: every value name
                    // and value of an application-specific key, written one per line. A missing
                    // key writes nothing but the blank line.
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Talvora Systems\SecureBrowser\User Shell Folders", Microsoft.Win32.RegistryKeyPermissionCheck.Default))
                    {
                        if (key != null)
                        {
                            string[] values = key.GetValueNames();
                            foreach (string vname in values)
                            {
                                string value = key.GetValue(vname).ToString();
                                appVersionSw.WriteLine($"{vname} : {value}");
                            }
                            key.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Explorer\Main", Microsoft.Win32.RegistryKeyPermissionCheck.Default))
                    {
                        if (key != null)
                        {
                            string[] values = key.GetValueNames();
                            foreach (string vname in values)
                            {
                                string value = key.GetValue(vname).ToString();
                                appVersionSw.WriteLine($"{vname} : {value}");
                            }
                            key.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Settings\Zones\3", Microsoft.Win32.RegistryKeyPermissionCheck.Default))
                    {
                        if (key != null)
                        {
                            string[] values = key.GetValueNames();
                            foreach (string vname in values)
                            {
                                string value = key.GetValue(vname).ToString();
                                appVersionSw.WriteLine($"{vname} : {value}");
                            }
                            key.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    // Dumps the values of the .ashx file-type key under ClassesRoot, if present.
                    using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@".ashx", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            string[] values = key.GetValueNames();
                            foreach (string vname in values)
                            {
                                string value = key.GetValue(vname).ToString();
                                appVersionSw.WriteLine($"{vname} : {value}");
                            }
                            key.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    // Dumps the BrowserEmulation values, or a not-found line if the key is
                    // missing.
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\BrowserEmulation", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            string[] values = key.GetValueNames();
                            foreach (string vname in values)
                            {
                                string value = key.GetValue(vname).ToString();
                                appVersionSw.WriteLine($"{vname} : {value}");
                            }
                            key.Close();
                        }
                        else
                        {
                            appVersionSw.WriteLine($"BrowserEmulation : not found");
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            appVersionSw.WriteLine($"ClearableListData");
                            string[] values = key.GetValueNames();
                            foreach (string vname in values)
                            {
                                var vkind = key.GetValueKind(vname);
                                // Binary values are hex-dumped into appver.txt. Any other value
                                // kind only reports its kind.
                                if (vkind == Microsoft.Win32.RegistryValueKind.Binary)
                                {
                                    byte[] value = key.GetValue(vname) as byte[];
                                    if (value != null)
                                    {
                                        StringBuilder bitstream = new StringBuilder();
                                        bitstream.Append("ADDRESS  : ");
                                        if (value.Length != 0)
                                        {
                                            // The .reg file is opened with append set to false for
                                            // each non-empty binary value. It therefore keeps only
                                            // the last such value, always written under the
                                            // UserFilter name.
                                            using (StreamWriter regsw = new StreamWriter(Path.Combine(tmpPath, "ClearableListData.reg"), false, Encoding.Default))
                                            {
                                                regsw.WriteLine($"Windows Registry Editor Version 5.00");
                                                regsw.WriteLine($"");
                                                regsw.WriteLine($"[HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer\\BrowserEmulation\\ClearableListData]");
                                                regsw.Write($"\"UserFilter\"=hex:");

                                                // Writes the column header 00 to 0F, separated by
                                                // spaces and ending in a newline.
                                                for (int i = 0; i <= 15; i++)
                                                {
                                                    bitstream.Append(i.ToString("X2"));
                                                    if (i == 15)
                                                    {
                                                        bitstream.Append(Environment.NewLine);
                                                    }
                                                    else
                                                    {
                                                        bitstream.Append(" ");
                                                    }
                                                }
                                                bitstream.Append("---------:------------------------------------------------" + Environment.NewLine);
                                                // Writes rows of 16 bytes, each with an 8-digit hex
                                                // offset. For example, 20 bytes give the row
                                                // 00000000 with 16 bytes, then the row 00000010 with
                                                // 4 bytes. The .reg line gets the same bytes
                                                // separated by commas, with no trailing comma.
                                                for (uint i = 0; i < value.Length; i++)
                                                {
                                                    if (i % 16 == 0)
                                                    {
                                                        bitstream.Append(i.ToString("X8") + " : ");
                                                    }
                                                    bitstream.Append(value[i].ToString("X2"));
                                                    regsw.Write($"{value[i].ToString("X2")}");
                                                    if (i < value.Length - 1)
                                                    {
                                                        regsw.Write(",");
                                                    }
                                                    if ((i + 1) % 16 == 0)
                                                    {
                                                        bitstream.Append(Environment.NewLine);
                                                    }
                                                    else
                                                    {
                                                        bitstream.Append(" ");
                                                    }
                                                }
                                                appVersionSw.WriteLine(bitstream.ToString());

                                                regsw.WriteLine($"");
                                                regsw.WriteLine($"");
                                                regsw.Flush();
                                                regsw.Close();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    appVersionSw.WriteLine($"ClearableListData : invalid type[{vkind.ToString()}]");
                                }
                            }
                            key.Close();
                        }
                        else
                        {
                            appVersionSw.WriteLine($"ClearableListData : not found");
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    // Lists only the subkey names under Ext\Settings, not their values.
                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Ext\Settings", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            appVersionSw.WriteLine("EXT SETTINGS");
                            string[] values = key.GetSubKeyNames();
                            foreach (string vname in values)
                            {
                                appVersionSw.WriteLine($" {vname}");
                            }
                            key.Close();
                        }
                        else
                        {
                            appVersionSw.WriteLine($"EXT SETTINGS : not found");
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    // From this document-class key, only the default values of its CLSID subkey
                    // and its shell\open\command subkey are reported. The subkey names are
                    // compared in lower case.
                    using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Acrobat.Document.DC", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            appVersionSw.WriteLine("Acrobat.Document.DC");
                            string[] values = key.GetSubKeyNames();
                            foreach (string vname in values)
                            {
                                if (vname.ToLower() == "clsid")
                                {
                                    using (var sKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Acrobat.Document.DC\" + vname, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                                    {
                                        if (sKey != null)
                                        {
                                            object defValue = sKey.GetValue("");
                                            appVersionSw.WriteLine($" CLSID:{defValue}");
                                        }
                                    }
                                }
                                if (vname.ToLower() == "shell")
                                {
                                    using (var sKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Acrobat.Document.DC\" + vname + "\\open\\command", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                                    {
                                        if (sKey != null)
                                        {
                                            object defValue = sKey.GetValue("");
                                            appVersionSw.WriteLine($" shell\\Open\\command:{defValue}");
                                        }
                                    }
                                }
                            }
                            key.Close();
                        }
                        else
                        {
                            appVersionSw.WriteLine($"Acrobat.Document.DC : not found");
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                try
                {
                    appVersionSw.WriteLine("");
                    // Same approach as above, but only the CLSID default value is reported.
                    using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"AcroPDF.PDF.1", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            appVersionSw.WriteLine("AcroPDF.PDF.1");
                            string[] values = key.GetSubKeyNames();
                            foreach (string vname in values)
                            {
                                if (vname.ToLower() == "clsid")
                                {
                                    using (var sKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"AcroPDF.PDF.1\" + vname, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                                    {
                                        if (sKey != null)
                                        {
                                            object defValue = sKey.GetValue("");
                                            appVersionSw.WriteLine($" CLSID:{defValue}");
                                        }
                                    }
                                }
                            }
                            key.Close();
                        }
                        else
                        {
                            appVersionSw.WriteLine($"AcroPDF.PDF.1 : not found");
                        }
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine("Get Registry Failed.[{0}]", ex.Message);
                }

                //SSDSetting Info
                worker.ReportProgress(7, vm);
                appVersionSw.WriteLine("");
                appVersionSw.WriteLine("[Linked App Info]");
                // Without linked-app view models, the command registered under a URL-protocol key
                // in ClassesRoot is read and its executable is checked on disk.
                if (AppList == null)
                {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("ssg+splashtop"))
                    {
                        if (key != null)
                        {
                            using (var subKey = key.OpenSubKey("Shell\\Open\\Command"))
                            {
                                if (subKey != null)
                                {
                                    object defValue = subKey.GetValue("");
                                    if (defValue != null)
                                    {
                                        string value = defValue.ToString();
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            appVersionSw.WriteLine(string.Format("SSD.command : {0}", value));

                                            string SDDEXE = "";
                                            // A quoted command gives the text between the first
                                            // two quotes, so "C:\A\b.exe" %1 yields C:\A\b.exe. An
                                            // unquoted command is cut just after the first .exe.
                                            if (value.StartsWith("\""))
                                            {
                                                SDDEXE = value.Substring(1, value.IndexOf("\"", 1) - 1);
                                            }
                                            else
                                            {
                                                SDDEXE = value.Substring(0, value.IndexOf(".exe") + 4);
                                            }

                                            if (File.Exists(SDDEXE))
                                            {
                                                appVersionSw.WriteLine("SSD.IsExists : True");
                                            }
                                            else
                                            {
                                                appVersionSw.WriteLine("SSD.IsExists : False");
                                            }
                                        }
                                    }
                                }
                                // This Close is also reached when subKey is null, and then it
                                // throws. That exception is not caught locally, so it ends the
                                // worker and is reported through RunWorkerCompleted.
                                subKey.Close();
                            }
                            key.Close();
                        }
                        else
                        {
                            appVersionSw.WriteLine("SSD.registry : undefined");
                        }
                    }
                }
                else
                {
                    // Exact type checks pick out the three linked-app kinds; other types are
                    // skipped. Only the first DataList entry's host and port are written.
                    foreach (OriginalApplicationViewModelBase app in AppList)
                    {
                        if (app.GetType() == typeof(SecureDesktopAppViewModel))
                        {
                            SecureDesktopAppViewModel ssdApp = app as SecureDesktopAppViewModel;
                            appVersionSw.WriteLine(string.Format("SSD.Command : {0}", ssdApp.CommandString));
                            appVersionSw.WriteLine(string.Format("SSD.IsExists : {0}", ssdApp.IsAppExist.ToString()));
                            if (ssdApp.DataList.Count > 0)
                            {
                                appVersionSw.WriteLine(string.Format("SSD.Host : {0}", ssdApp.DataList[0].Host));
                                appVersionSw.WriteLine(string.Format("SSD.Port : {0}", ssdApp.DataList[0].Port));
                            }
                            else
                            {
                                appVersionSw.WriteLine("SSD.Host : undefined");
                                appVersionSw.WriteLine("SSD.Port : undefined");
                            }
                            appVersionSw.WriteLine("");
                        }
                        else if (app.GetType() == typeof(SecureMailAppViewModel))
                        {
                            SecureMailAppViewModel ssmApp = app as SecureMailAppViewModel;
                            if (ssmApp != null && ssmApp.DataList.Count > 0)
                            {
                                appVersionSw.WriteLine(string.Format("SSM.Host : {0}", ssmApp.DataList[0].Host));
                                appVersionSw.WriteLine(string.Format("SSM.Port : {0}", ssmApp.DataList[0].Port));
                            }
                            else
                            {
                                appVersionSw.WriteLine("SSM.Host : undefined");
                                appVersionSw.WriteLine("SSM.Port : undefined");
                            }
                            appVersionSw.WriteLine("");
                        }
                        else if (app.GetType() == typeof(SecureFileAppViewModel))
                        {
                            SecureFileAppViewModel ssfApp = app as SecureFileAppViewModel;
                            if (ssfApp != null && ssfApp.DataList.Count > 0)
                            {
                                appVersionSw.WriteLine(string.Format("SSF.Host : {0}", ssfApp.DataList[0].Host));
                                appVersionSw.WriteLine(string.Format("SSF.Port : {0}", ssfApp.DataList[0].Port));
                            }
                            else
                            {
                                appVersionSw.WriteLine("SSF.Host : undefined");
                                appVersionSw.WriteLine("SSF.Port : undefined");
                            }
                            appVersionSw.WriteLine("");
                        }
                    }
                }

                appVersionSw.WriteLine("");
                appVersionSw.WriteLine("[Win32_QuickFixEngineering Info]");
                try
                {
                    // Queries WMI and writes one HotFixID per installed update. Any failure writes
                    // its message in place of the list.
                    ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_QuickFixEngineering");
                    ManagementObjectCollection moc = mos.Get();
                    foreach (ManagementObject mo in moc)
                    {
                        appVersionSw.WriteLine(mo["HotFixID"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    appVersionSw.WriteLine(ex.Message);
                }

                try
                {
                    // netstat -ano runs through the command shell only in trace mode. Its whole
                    // output is read before waiting for exit, and errors go to the log, not the
                    // report.
                    if (Ginfo.IsTraceMode)
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.RedirectStandardOutput = true;
                        proc.StartInfo.RedirectStandardInput = false;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.Arguments = "/c netstat -ano";

                        proc.Start();
                        string result = proc.StandardOutput.ReadToEnd();
                        proc.WaitForExit();
                        proc.Close();

                        appVersionSw.WriteLine("");
                        appVersionSw.WriteLine("[NetStat -ano Info]");
                        appVersionSw.WriteLine(result);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteInfoLog(ex.Message);
                }
            }
            logger.WriteInfoLog("Get App version.");

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tmpPath, true);
                return;
            }
            Thread.Sleep(weit_ms);

            worker.ReportProgress(4, vm);
            // The flag and process id are set before the wait, so vm_CancelEvent can kill the
            // report while this thread is blocked. Both are reset once the process ends, whether
            // it finished or was killed.
            IsCollectSysInfo = true;
            Process procMsInfo = new Process();
            procMsInfo.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
            procMsInfo.StartInfo.UseShellExecute = false;
            procMsInfo.StartInfo.CreateNoWindow = true;
            procMsInfo.StartInfo.Arguments = string.Format("/c msinfo32 /nfo \"{0}\"", Path.Combine(tmpPath, "sysinfo.nfo"));

            procMsInfo.Start();
            // This id belongs to the command shell that starts msinfo32, not to msinfo32 itself.
            CollectSysInfoProcId = procMsInfo.Id;
            procMsInfo.WaitForExit();
            procMsInfo.Close();
            IsCollectSysInfo = false;
            CollectSysInfoProcId = -1;

            logger.WriteInfoLog("Output SystemInfo.");

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tmpPath, true);
                return;
            }
            Thread.Sleep(weit_ms);

            worker.ReportProgress(6, vm);
            //エラーログ出力
            using (StreamWriter errlogsw = new StreamWriter(Path.Combine(tmpPath, "error_event_log.txt"), false, Encoding.Default))
            {
                try
                {
                    string logName = "Application";
                    string targetComputer = ".";
                    if (EventLog.Exists(logName, targetComputer))
                    {
                        EventLog log = new EventLog(logName, targetComputer);
                        foreach (EventLogEntry entry in log.Entries)
                        {
                            if (entry.EntryType == EventLogEntryType.Error && entry.Message.Contains("SecureBrowser"))
                            {
                                errlogsw.WriteLine("[Event raise   : " + entry.TimeGenerated.ToString("yyyy/MM/dd HH:mm:ss"));
                                errlogsw.WriteLine("[Machin        : " + entry.MachineName);
                                if (!String.IsNullOrWhiteSpace(entry.UserName))
                                    errlogsw.WriteLine("[User          :" + entry.UserName);
                                else
                                    errlogsw.WriteLine("[User          : N/A");
                                if (entry.Site != null)
                                    errlogsw.WriteLine("[Site          :" + entry.Site.Name);
                                else
                                    errlogsw.WriteLine("[Site          : N/A");
                                if (!String.IsNullOrWhiteSpace(entry.Category))
                                    errlogsw.WriteLine("[Category      :" + entry.Category);
                                else
                                    errlogsw.WriteLine("[Category      : N/A");

                                errlogsw.WriteLine("[Source        : " + entry.Source);
                                errlogsw.WriteLine("[Event written : " + entry.TimeWritten.ToString("yyyy/MM/dd HH:mm:ss"));
                                errlogsw.WriteLine(entry.Message);
                                errlogsw.WriteLine("");
                            }
                        }
                        log.Close();
                    }
                    errlogsw.Flush();
                    errlogsw.Close();
                }
                catch
                {
                }
            }
            logger.WriteInfoLog("Output ErrorEventLog.");

            //ssb認証ログのエラー内容を取得
            string authFile = Path.Combine(Ginfo.AppFilePath, @"ssbauth.log");
            if (File.Exists(authFile))
            {
                File.Copy(authFile, Path.Combine(tmpPath, "ssbauth.log"));
            }

            //SSLWrap関連ログの収集
            string sslWrapInit = Path.Combine(Ginfo.AppFilePath, @"SSLWrap_Init.log");
            if (File.Exists(sslWrapInit))
            {
                File.Copy(sslWrapInit, Path.Combine(tmpPath, "SSLWrap_Init.log"));
            }
            string sslWrapConnect = Path.Combine(Ginfo.AppFilePath, @"SSLWrap_Connect.log");
            if (File.Exists(sslWrapConnect))
            {
                File.Copy(sslWrapConnect, Path.Combine(tmpPath, "SSLWrap_Connect.log"));
            }
            string sslWrapHS = Path.Combine(Ginfo.AppFilePath, @"SSLWrap_Handshake.log");
            if (File.Exists(sslWrapHS))
            {
                File.Copy(sslWrapHS, Path.Combine(tmpPath, "SSLWrap_Handshake.log"));
            }

            //HTTPトレースログのコピー
            string httpLog = Path.Combine(Ginfo.AppFilePath, "HTTP_TRACE.log");
            if (File.Exists(httpLog))
            {
                File.Copy(httpLog, Path.Combine(tmpPath, "HTTP_TRACE.log"));
            }

            //ローカルプロキシの格納
            string lProxyLogPath = Path.Combine(Ginfo.AppFilePath, "LocalProxy.log");
            if (File.Exists(lProxyLogPath))
            {
                File.Copy(lProxyLogPath, Path.Combine(tmpPath, "LocalProxy.log"));
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                Directory.Delete(tmpPath, true);
                return;
            }
            Thread.Sleep(weit_ms);

            worker.ReportProgress(5, vm);

            // Entry names are encoded as Shift-JIS. includeBaseDirectory is true, so the archive's
            // top folder is named after the temp folder. A file the user chose to overwrite in the
            // save dialog is deleted first, as CreateFromDirectory throws if it exists.
            if (File.Exists(archiveFileFullPath))
                File.Delete(archiveFileFullPath);
            // Nothing may write to tmpPath after this point, or the new file would be missing from
            // the archive.
            ZipFile.CreateFromDirectory(tmpPath, archiveFileFullPath, System.IO.Compression.CompressionLevel.Optimal, true, Encoding.GetEncoding("sjis"));
            logger.WriteInfoLog("Create Archive.");

            // The temp folder is removed only after a successful zip. vm.Close then closes the
            // progress dialog, which lets MakeInfoClick's ShowDialog return.
            Directory.Delete(tmpPath, true);

            Thread.Sleep(weit_ms);
            vm.Close();
        }

        /// <summary>
        /// Maps the step codes from DoWork to resource messages. A code outside 0 to 7 sets an
        /// empty message.
        /// </summary>
        private void CreateSupportInfo_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressDialogViewModel vm = e.UserState as ProgressDialogViewModel;
            string mes = "";
            if (e.ProgressPercentage == 0)
            {
                mes = Properties.Resources.ciStartMes;
            }
            else if (e.ProgressPercentage == 1)
            {
                mes = Properties.Resources.ciCopyLogMes;
            }
            else if (e.ProgressPercentage == 2)
            {
                mes = Properties.Resources.ciCopySettingMes;
            }
            else if (e.ProgressPercentage == 3)
            {
                mes = Properties.Resources.ciGetAppVersionMes;
            }
            else if (e.ProgressPercentage == 4)
            {
                mes = Properties.Resources.ciGetSysInfoMes;
            }
            else if (e.ProgressPercentage == 5)
            {
                mes = Properties.Resources.ciArchiveMes;
            }
            else if (e.ProgressPercentage == 6)
            {
                mes = Properties.Resources.ciGetErrorLog;
            }
            else if (e.ProgressPercentage == 7)
            {
                mes = Properties.Resources.ciGetLinkAppInfo;
            }
            vm.MessageText = mes;
        }

        private void CreateSupportInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancel is checked before any error. Only a run that was neither cancelled nor
            // failed gets the completion message.
            if(e.Cancelled)
            {
                MessageBox.Show((Window)View, Properties.Resources.dlgMakeInfoCancel, Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                logger.WriteErrorLog("Cancel to create App info.");
                return;
            }
            if(e.Error != null)
            {
                MessageBox.Show((Window)View, Properties.Resources.dlgMakeInfoError, Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                logger.WriteErrorLog("Error to create App Info.{0}", e.Error.Message);
                return;
            }
            MessageBox.Show((Window)View, Properties.Resources.dlgMakeInfoComplete, Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            logger.WriteInfoLog("App Info Create complete.");
        }

        /// <summary>
        /// SysInfo取得中だった場合キャンセルする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vm_CancelEvent(object sender, EventArgs e)
        {
            // Acts only during the msinfo32 step. At any other step, cancelling just sets the
            // worker's flag, which DoWork checks between steps.
            if (IsCollectSysInfo && (CollectSysInfoProcId > 0))
            {
                Process procInfoCollector = Process.GetProcessById(CollectSysInfoProcId);
                if (procInfoCollector != null)
                {
                    if (procInfoCollector.HasExited == false)
                    {
                        //Killが適用できない可能性があるので、子プロセスも一緒に処理する
                        Process[] procs = Process.GetProcessesByName("msinfo32");
                        if ((procs != null) && (procs.Length > 0))
                        {
                            foreach (Process proc in procs)
                            {
                                try
                                {
                                    proc.Kill();
                                }
                                catch { }
                            }
                        }
                        // Finally the command-shell process from DoWork is killed, which releases
                        // its WaitForExit.
                        procInfoCollector.Kill();
                    }
                }
            }
        }


        //
        // クラスメソッド
        //
        protected virtual uint hookProc(IntPtr hdlg, uint uiMsg, uint wParam, uint lParam)
        {
            // Acts only on message 78 whose notify header code equals the constant below. It sends
            // message 1127 to the dialog and to its parent, then sends message 1126 to the parent
            // with a 512-character buffer. It always returns 0.
            if (uiMsg == 78u)
            {
                LibWrap.NMHDR hdr = (LibWrap.NMHDR)Marshal.PtrToStructure(new IntPtr(lParam), typeof(LibWrap.NMHDR));
                uint code = hdr.code;
                if (code == 4294966693u)
                {
                    int ret = LibWrap.SendMessage(hdlg, 1127u, 0u, 0u);
                    ret = LibWrap.SendMessage(LibWrap.GetParent(hdlg), 1127u, 0u, 0u);
                    string path = new string('\0', 512);
                    LibWrap.SendMessage(LibWrap.GetParent(hdlg), 1126u, (uint)path.Length, path);
                }
            }
            return 0;
        }
        #endregion
    }
}
