/*
 * View models for a WPF browser control, all raising change notification through the shared
 * ViewModelBase. FileViewModel lists a directory whenever Current or Path is assigned, filters by
 * extension, and fills shell icons in from a background task through the UI dispatcher. The
 * form-authentication models expose a list of portal items and the fields of one item.
 * HistoryViewViewModel flattens a history tree into a list and turns mouse, key and menu input
 * into open and status-text events that its owner must subscribe to. ApplicationServerInfo parses
 * its host lazily, and OriginalApplicationViewModelBase is the base for application menu entries
 * that raise AppClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Web;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy.PortalSite;
using System.Windows.Input;
using System.Windows.Controls;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// A node is itself a collection of OutLineViewModel, so child nodes can be added to it
    /// directly; its properties are plain auto-properties, so changing them raises no change
    /// notification.
    /// </summary>
    public class OutLineViewModel : ObservableCollection<OutLineViewModel>
    {
        public string Label { get; set; }
        public int Depth { get; set; }
        public int Index { get; set; }
        public bool IsExpanded { get; set; }
        public OutLineViewModel Children { get; set; }

        public OutLineViewModel()
        {
        }
        /// <summary>
        /// Sets only the label and depth; Index stays 0, IsExpanded false and Children null.
        /// </summary>
        public OutLineViewModel(string lbl, int dep)
        {
            Label = lbl;
            Depth = dep;
        }
    }
    /// <summary>
    /// Win32API
    /// </summary>
    class Win32
    {
        /// <summary>
        /// SHGetFileInfo
        /// </summary>
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_LARGEICON = 0x0;    // 32x32
        public const uint SHGFI_SMALLICON = 0x1; //16x16

        /// <summary>
        /// With SHGFI_ICON the shell writes an icon handle into psfi.hIcon, and the caller owns
        /// that handle and must release it with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            uint uFlags);

        [DllImport("user32")]
        public static extern int DestroyIcon(
            IntPtr hIcon);
    }
    /// <summary>
    /// Setting Current (directly or through Path) is the single entry point that clears, refills
    /// and re-decorates the file list.
    /// </summary>
    public class FileViewModel : WpfCommonLib.ViewModelBase
    {
        public string SelectedFilePath { get; set; }
        /// <summary>
        /// Backing list for Files; it is cleared and refilled on each navigation.
        /// </summary>
        private ObservableCollection<FileItemViewModel> files_ = new ObservableCollection<FileItemViewModel>();
        /// <summary>
        /// Used by the background icon task to run each Bitmap assignment on the UI thread.
        /// </summary>
        public Dispatcher dispatcher_;
        /// <summary>
        /// An empty list disables filtering; entries are compared with the leading dot, such as
        /// ".pdf", and the list must not be null because the Current setter reads Count.
        /// </summary>
        public List<string> AllowExtentionList;

        /// <summary>
        /// The filter list and dispatcher are assigned before Current, because the Current setter
        /// uses both immediately.
        /// </summary>
        public FileViewModel(string path, Dispatcher dispatcher, List<string> allowExtList)
        {
            AllowExtentionList = allowExtList;
            this.dispatcher_ = dispatcher;
            this.Current = new DirectoryInfo(path);
        }
        /// <summary>
        /// Only SHGFI_ICON is passed and SHGFI_LARGEICON is 0, so the shell returns the large icon;
        /// the return value is ignored and the icon is read from shinfo.hIcon, converted to a
        /// BitmapSource, and only then destroyed.
        /// </summary>
        private BitmapSource LoadBitmapSource(FileSystemInfo info)
        {
            SHFILEINFO shinfo = new SHFILEINFO();

            IntPtr hIcon = Win32.SHGetFileInfo(
                info.FullName,
                0,
                ref shinfo,
                (uint)Marshal.SizeOf(shinfo), Win32.SHGFI_ICON);
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                shinfo.hIcon,
                Int32Rect.Empty,
                null);
            Win32.DestroyIcon(shinfo.hIcon);
            return bitmapSource;
        }

        /// <summary>
        /// The setter notifies Current and Path first, then rebuilds files_; if the directory
        /// cannot be read or is gone, the exception is swallowed and the list stays empty.
        /// </summary>
        public DirectoryInfo Current
        {
            get {
                return current_; 
            }
            set
            {
                current_ = value;
                OnPropertyChanged("Current");
                OnPropertyChanged("Path");

                // contents.
                files_.Clear();
                // The task works on its own list rather than files_, so a later navigation that
                // clears files_ does not change what the running task iterates.
                List<FileItemViewModel> workList = new List<FileItemViewModel>();
                try
                {
                    foreach (FileSystemInfo info in this.current_.GetFileSystemInfos())
                    {
                        // 許可された拡張子でフィルター
                        if (AllowExtentionList.Count > 0)
                        {
                            // Example: "C:\docs\Report.PDF" yields ".PDF", which matches ".pdf"
                            // through OrdinalIgnoreCase; a folder with no extension yields "" and
                            // is skipped unless "" is in the list.
                            var ext = System.IO.Path.GetExtension(info.FullName);
                            if (!AllowExtentionList.Contains(ext, StringComparer.OrdinalIgnoreCase))
                                continue;
                        }
                        FileItemViewModel item = new FileItemViewModel()
                        {
                            Info = info,
                        };
                        files_.Add(item);
                        workList.Add(item);
                    }

                    // Status is raised once, after all entries are added, so a bound count shows
                    // the final number.
                    OnPropertyChanged("Status");


                    // Icons load off the UI thread; each bitmap is frozen so WPF allows it to
                    // cross threads, and Invoke blocks until the UI thread has set item.Bitmap
                    // before the next icon loads.
                    Task task = new Task(() =>
                    {
                        foreach(var item in workList)
                        {
                            var bitmap = LoadBitmapSource(item.Info);
                            bitmap.Freeze();
                            Action act = () =>
                            {
                                item.Bitmap = bitmap;
                            };
                            this.dispatcher_.Invoke(act);
                        }
                    });
                    task.Start();
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (DirectoryNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// The setter goes through Current, so assigning a path triggers the same clear, filter and
        /// icon reload.
        /// </summary>
        public String Path
        {
            get
            {
                return current_.FullName;
            }
            set
            {
                Current = new DirectoryInfo(value);
            }
        }

        /// <summary>
        /// A new read-only wrapper is made on each get, but it views files_ itself, so later adds
        /// and clears still show through it.
        /// </summary>
        public ReadOnlyObservableCollection<FileItemViewModel> Files
        {
            get
            {
                return new ReadOnlyObservableCollection<FileItemViewModel>(files_);
            }
        }

        /// <summary>
        /// For example, 12 listed entries gives "12 entries"; the count is taken after extension
        /// filtering.
        /// </summary>
        public String Status
        {
            get
            {
                return String.Format("{0} entries", files_.Count);
            }
        }

        private DirectoryInfo current_;
    }

    /// <summary>
    /// Form認証リストViewModel
    /// </summary>
    public class FormAuthListViewModel : WpfCommonLib.ViewModelBase
    {
        Logger logger = Logger.Instance;
        GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// Replacing the collection raises FormAuthDataList only when a different instance is
        /// assigned.
        /// </summary>
        private ObservableCollection<WpfCommonLib.SSGPolicy.PortalSite.Item> _FormAuthDataList;
        public ObservableCollection<WpfCommonLib.SSGPolicy.PortalSite.Item> FormAuthDataList
        {
            get
            {
                return _FormAuthDataList;
            }
            set
            {
                if (_FormAuthDataList != value)
                {
                    _FormAuthDataList = value;
                    OnPropertyChanged("FormAuthDataList");
                }
            }
        }

        private WpfCommonLib.SSGPolicy.PortalSite.Item _SelectedAuthData;
        public WpfCommonLib.SSGPolicy.PortalSite.Item SelectedAuthData
        {
            get
            {
                return _SelectedAuthData;
            }
            set
            {
                if (_SelectedAuthData != value)
                {
                    _SelectedAuthData = value;
                    OnPropertyChanged("SelectedAuthData");
                }
            }
        }

        /// <summary>
        /// The items are copied into a new ObservableCollection, so removals here leave the
        /// caller's list unchanged.
        /// </summary>
        public FormAuthListViewModel(List<WpfCommonLib.SSGPolicy.PortalSite.Item> item)
        {
            FormAuthDataList = new ObservableCollection<WpfCommonLib.SSGPolicy.PortalSite.Item>(item);
        }

        /// <summary>
        /// Items not in the collection are skipped; Contains and Remove use Item's equality, so a
        /// duplicate in dataList matches only while an equal item is still present, and each
        /// removal is logged with its URL.
        /// </summary>
        public void RemoveData(List<WpfCommonLib.SSGPolicy.PortalSite.Item> dataList)
        {
            foreach(var data in dataList)
            {
                if (_FormAuthDataList.Contains(data))
                {
                    logger.WriteInfoLog("Remove data.[{0}]", data.URL);
                    FormAuthDataList.Remove(data);
                }
                    
            }
        }
    }
    /// <summary>
    /// Form認証Detail画面ViewModel
    /// </summary>
    public class FormAuthDetailViewModel : WpfCommonLib.ViewModelBase
    {
        /// <summary>
        /// Source item; it is read only in the constructor, and edits to the properties below are
        /// not written back to it.
        /// </summary>
        private Item FromAuthData;

        private string _Url = "";
        /// <summary>
        /// URL
        /// </summary>
        public string Url
        {
            get
            {
                return _Url;
            }
            set
            {
                if (_Url != value)
                {
                    _Url = value;
                    OnPropertyChanged("Url");
                }
            }
        }

        private string _AccountAttr = "";
        /// <summary>
        /// Account入力エリアのAttribute
        /// </summary>
        public string AccountAttr
        {
            get
            {
                return _AccountAttr;
            }
            set
            {
                if (_AccountAttr != value)
                {
                    _AccountAttr = value;
                    OnPropertyChanged("AccountAttr");
                }
            }
        }

        private string _AccountAttrVal = "";
        /// <summary>
        /// Account入力エリアのAttryibute値
        /// </summary>
        public string AccountAttrVal
        {
            get
            {
                return _AccountAttrVal;
            }
            set
            {
                if (_AccountAttrVal != value)
                {
                    _AccountAttrVal = value;
                    OnPropertyChanged("AccountAttrVal");
                }
            }
        }

        private string _AccountInputVal = "";
        /// <summary>
        /// Account入力エリアの入力値
        /// </summary>
        public string AccountInputVal
        {
            get
            {
                return _AccountInputVal;
            }
            set
            {
                if (_AccountInputVal != value)
                {
                    _AccountInputVal = value;
                    OnPropertyChanged("AccountInputVal");
                }
            }
        }

        private string _PasswordAttr = "";
        /// <summary>
        /// Password入力エリアのAttribute
        /// </summary>
        public string PasswordAttr
        {
            get
            {
                return _PasswordAttr;
            }
            set
            {
                if (_PasswordAttr != value)
                {
                    _PasswordAttr = value;
                    OnPropertyChanged("PasswordAttr");
                }
            }
        }

        private string _PasswordAttrVal = "";
        /// <summary>
        /// Passwordエリアの
        /// </summary>
        public string PasswordAttrVal
        {
            get
            {
                return _PasswordAttrVal;
            }
            set
            {
                if (_PasswordAttrVal != value)
                {
                    _PasswordAttrVal = value;
                    OnPropertyChanged("PasswordAttrVal");
                }
            }
        }

        private string _LoginTag = "";
        public string LoginTag
        {
            get
            {
                return _LoginTag;
            }
            set
            {
                if (_LoginTag != value)
                {
                    _LoginTag = value;
                    OnPropertyChanged("LoginTag");
                }
            }
        }

        private string _LoginAttr = "";
        public string LoginAttr
        {
            get
            {
                return _LoginAttr;
            }
            set
            {
                if (_LoginAttr != value)
                {
                    _LoginAttr = value;
                    OnPropertyChanged("LoginAttr");
                }
            }
        }

        private string _LoginAttrVal = "";
        public string LoginAttrVal
        {
            get
            {
                return _LoginAttrVal;
            }
            set
            {
                if (_LoginAttrVal != value)
                {
                    _LoginAttrVal = value;
                    OnPropertyChanged("LoginAttrVal");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters here, this raises FormSubmitDisabled on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        private bool _FormSubmitDisabled;
        public bool FormSubmitDisabled
        {
            get { return _FormSubmitDisabled; }
            set
            {
                _FormSubmitDisabled = value ;
                OnPropertyChanged("FormSubmitDisabled");
            }

        }

        /// <summary>
        /// When ssoformsubmit is true, LoginTag is "form", the login attribute fields stay "" and
        /// FormSubmitDisabled is false; otherwise the button tag and attribute are copied and
        /// FormSubmitDisabled is true.
        /// </summary>
        public FormAuthDetailViewModel(Item data)
        {
            FromAuthData = data;

            Url = FromAuthData.URL;
            AccountAttr = FromAuthData.SsoAccAttrName;
            AccountAttrVal = FromAuthData.SsoAccAttrValue;
            AccountInputVal = FromAuthData.ClientSsoUserId;
            PasswordAttr = FromAuthData.SsoPwdAttrName;
            PasswordAttrVal = FromAuthData.SsoPwdAttrValue;
            if (FromAuthData.ssoformsubmit)
            {
                LoginTag = "form";
                FormSubmitDisabled = false;
            }
            else
            {
                LoginTag = FromAuthData.ssobtntag;
                LoginAttr = FromAuthData.SsoBtnAttrName;
                LoginAttrVal = FromAuthData.SsoBtnAttrValue;
                FormSubmitDisabled = true;
            }
        }

    }
    /// <summary>
    /// 履歴ビューViewModel
    /// </summary>
    public class HistoryViewViewModel : WpfCommonLib.ViewModelBase
    {
        // ログ出力クラスのインスタンス
        Logger logger = Logger.Instance;
        // グローバル設定情報を管理するクラスのインスタンス
        GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
        /// <summary>
        /// Unflattened source tree, kept so SetViewHistoryData can rebuild the list on F5.
        /// </summary>
        ObservableCollection<TreeDataViewModel> OriginalHistoryData;
        private ObservableCollection<WpfCommonLib.TreeDataViewModel> _HistoryData = new ObservableCollection<WpfCommonLib.TreeDataViewModel>();
        /// <summary>
        /// The setter always raises HistoryData, which tells bindings that a new collection
        /// instance is in place.
        /// </summary>
        public ObservableCollection<WpfCommonLib.TreeDataViewModel> HistoryData
        {
            get
            {
                return _HistoryData;
            }
            set
            {
                _HistoryData = value;
                OnPropertyChanged("HistoryData");
            }
        }

        private WpfCommonLib.TreeDataViewModel _SelectedHistoryData;
        public WpfCommonLib.TreeDataViewModel SelectedHistoryData
        {
            get
            {
                return _SelectedHistoryData;
            }

            set
            {
                _SelectedHistoryData = value;
                OnPropertyChanged("SelectedHistoryData");
            }
        }

        private string _Title = "";
        public string Title
        {
            get
            {
                return _Title;
            }

            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Element that received the left-button press; a click counts only when press and release
        /// land on the same object.
        /// </summary>
        object downSender;
        /// <summary>
        /// クリックイベントハンドラ
        /// </summary>
        public event EventHandler<TreeItemDoubleClickEventArgs> HistoryDataClick;
        public event EventHandler<StatusTextChangedEventArgs> HistoryDataStatusTextChanged;
        /// <summary>
        /// The list is built immediately from srcList, so srcList must be non-null and already
        /// filled.
        /// </summary>
        public HistoryViewViewModel(ObservableCollection<WpfCommonLib.TreeDataViewModel> srcList)
        {
            this.OriginalHistoryData = srcList;
            SetViewHistoryData();
        }
        ~HistoryViewViewModel()
        {
            GrobalInfo = null;
            // ログ出力クラスのインスタンス
            logger = null;
        }
        /// <summary>
        /// Records the sender only while the left button is actually down.
        /// </summary>
        public void TitleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                downSender = sender;
            }
        }
        /// <summary>
        /// Opens the selected entry only when the release comes from the same sender as the press;
        /// downSender is cleared after every release, so a release with no matching press does
        /// nothing.
        /// </summary>
        public void TitleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && sender == downSender)
            {
                // 選択されたデータを開く
                if (this.SelectedHistoryData != null)
                {
                    OpenNewWebpage(this.SelectedHistoryData);
                }
            }
            downSender = null;
        }
        /// <summary>
        /// Shows the TextBlock's Tag as status text, or "" when Tag is not a string; an absolute
        /// URI whose LocalPath contains the quick-access folder path is shown as "QuickAccess"
        /// instead.
        /// </summary>
        public void TitleMouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if(tb != null)
            {
                string tag = tb.Tag as string;
                if (tag == null)
                    tag = "";
                Uri result;
                if (Uri.TryCreate(tag, UriKind.RelativeOrAbsolute, out result) && result.IsAbsoluteUri)
                {
                    if (result.LocalPath != null && result.LocalPath.Contains(GrobalInfo.QuickAccessDirPath))
                        tag = "QuickAccess";
                }
                this.OnHistoryDataStatusTextChanged(new StatusTextChangedEventArgs(tag));
            }
        }
        /// <summary>
        /// Empty text clears the status shown while hovering.
        /// </summary>
        public void TitleMouseLeave(object sender, MouseEventArgs e)
        {
            this.OnHistoryDataStatusTextChanged(new StatusTextChangedEventArgs(""));
        }
        /// <summary>
        /// 新しいWebページのオープン要求イベントの呼び出し
        /// </summary>
        public void OpenNewWebpage(WpfCommonLib.TreeDataViewModel data)
        {
            this.OnHistoryDataClick(new TreeItemDoubleClickEventArgs(data));
        }

        /// <summary>
        /// 新しいWebページのオープン要求イベントの定義
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnHistoryDataClick(TreeItemDoubleClickEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler<TreeItemDoubleClickEventArgs> handler = HistoryDataClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnHistoryDataStatusTextChanged(StatusTextChangedEventArgs e)
        {
            EventHandler<StatusTextChangedEventArgs> handler = HistoryDataStatusTextChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Only one level is flattened: leaves directly under top-level directories are kept, while
        /// top-level leaves and deeper folders are dropped; for example, [Dir A{h1, Dir B{h2}}, h3]
        /// gives [h1].
        /// </summary>
        public void SetViewHistoryData()
        {
            // Empties the old collection before a new one is assigned, so anything still holding
            // the old instance sees it empty.
            _HistoryData.Clear();
            var workData = new ObservableCollection<TreeDataViewModel>();
            foreach (TreeDataViewModel node in this.OriginalHistoryData)
            {
                // Directoryの場合
                if (node.IsDirectory)
                {
                    foreach(TreeDataViewModel historyNode in node.Nodes)
                    {
                        if (!historyNode.IsDirectory)
                        {
                            workData.Add(historyNode);
                        }
                    }
                }
            }
            HistoryData = workData;
        }

        /// <summary>
        /// F5 rebuilds the list from the source tree, but only when the event comes from a
        /// HistoryViewControl.
        /// </summary>
        public void HistoryViewKeyDown(object sender, KeyEventArgs e)
        {
            HistoryViewControl svc = sender as HistoryViewControl;
            if(svc != null)
            {
                if(e.Key == Key.F5)
                {
                    SetViewHistoryData();
                }
            }
        }

        /// <summary>
        /// Raises HistoryDataClick with IsOpenNewTab set, so the subscriber can open the entry in a
        /// new tab.
        /// </summary>
        public void OpenNewTabClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedHistoryData != null)
            {
                var eventArgs = new TreeItemDoubleClickEventArgs(SelectedHistoryData);
                eventArgs.IsOpenNewTab = true;
                this.OnHistoryDataClick(eventArgs);
            }
        }

        /// <summary>
        /// IsOpenNewTab is set false explicitly next to IsOpenNewWindow, so the subscriber sees
        /// only the window request.
        /// </summary>
        public void OpenNewWindowClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedHistoryData != null)
            {
                var eventArgs = new TreeItemDoubleClickEventArgs(SelectedHistoryData);
                eventArgs.IsOpenNewTab = false;
                eventArgs.IsOpenNewWindow = true;
                this.OnHistoryDataClick(eventArgs);
            }
        }

        /// <summary>
        /// Clipboard failures are logged and not rethrown, so the menu action never throws.
        /// </summary>
        public void CopyUrlClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedHistoryData != null)
            {
                try
                {
                    WpfCommonLib.SysUtil.TrySetObjectToClipboad(this.SelectedHistoryData.ItemUrl);
                }
                catch (Exception exp)
                {
                    logger.WriteErrorLog(exp.Message);
                }
            }
        }
    }
    /// <summary>
    /// アプリケーションURL文字列からロードしたServerの情報を表す
    /// </summary>
    public class ApplicationServerInfo
    {
        public string Host { get; set; }//アプリケーションServerのHostString
        Uri _HostUri = null;
        /// <summary>
        /// Host is parsed on first read and cached on success; a failed parse returns null and is
        /// retried on the next read, and once cached, later changes to Host are not reflected.
        /// </summary>
        public Uri HostUri
        {
            get
            {
                if (_HostUri == null)
                {
                    try
                    {
                        _HostUri = new Uri(Host);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return _HostUri;
            }
        }
        /// <summary>
        /// Kept as a string next to Host; HostUri does not use it.
        /// </summary>
        public string Port { get; set; }//アプリケーションServerのPort

        public ApplicationServerInfo()
        {
            Host = "";
            Port = "";
        }
        public ApplicationServerInfo(string host, string port)
        {
            Host = host;
            Port = port;
        }
    }
    /// <summary>
    /// たくさんあるアプリケーション共通基底
    /// </summary>
    public class OriginalApplicationViewModelBase : WpfCommonLib.ViewModelBase
    {
        /// <summary>
        /// Values of Visible: an app that can be connected to is shown.
        /// </summary>
        public static class VisibleState
        {
            /// <summary>
            /// Visible is Collapsed by default and after Init, and set to Connectable for an
            /// application that can be reached.
            /// </summary>
            public const System.Windows.Visibility Connectable = System.Windows.Visibility.Visible;
        }

        private System.Windows.Visibility _Visible = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility Visible
        {
            // プロパティ Visibility のゲッターセッター定義
            get { return _Visible; }
            set
            {
                if (_Visible != value)
                {
                    _Visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        private string _AppName;
        /// <summary>
        /// アプリケーションの名前
        /// </summary>
        public string AppName
        {
            get
            {
                return _AppName;
            }
            set
            {
                if (_AppName != value)
                {
                    _AppName = value;
                    OnPropertyChanged("AppName");
                }
            }
        }
        private string _Scheme;
        /// <summary>
        /// アプリケーションメニュー定義記載
        /// </summary>
        public string Scheme
        {
            get
            {
                return _Scheme;
            }
            set
            {
                if (_Scheme != value)
                {
                    _Scheme = value;
                    OnPropertyChanged("Scheme");
                }
            }
        }
        /// <summary>
        /// アプリを起動するイベントの宣言
        /// </summary>
        public event EventHandler<EventArgs> AppClick;
        public OriginalApplicationViewModelBase()
        {
        }
        /// <summary>
        /// Derived classes override this to set their own state; the base only hides the entry.
        /// </summary>
        public virtual void Init()
        {
            this.Visible = System.Windows.Visibility.Collapsed;
        }


        /// <summary>
        /// Forwards the routed event args to AppClick subscribers, with this view model as the
        /// sender.
        /// </summary>
        public virtual void AppMenuClick(object sender, RoutedEventArgs e)
        {
            // アプリを起動するようにブラウザに依頼するイベントをポストする
            if (AppClick != null)
            {
                AppClick(this, e);
            }
        }
    }
}
