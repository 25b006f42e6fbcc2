/*
 * View model for one entry in a download list, linking a WebView2 download operation to bound UI
 * properties. UpdateProgress subscribes to the operation and stores each byte count in m_ReadByte.
 * A one-second timer, started when Status becomes BINDSTATUS_BEGINDOWNLOADDATA, copies that count
 * into CuurentProgress on the UI dispatcher. When the operation completes or is interrupted,
 * Status becomes BINDSTATUS_ENDDOWNLOADDATA, which stops the timer and settles the sizes.
 * DownloadItemFinished or DownloadItemCanceled is then raised and the operation reference is
 * dropped. The entry also formats sizes and dates, supplies prefixed sort keys, loads its icon off
 * the UI thread and can open the saved file.
 */
using Microsoft.Web.WebView2.Core;
using WpfCommonLib;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading.Tasks;
using System.Windows;
using static WpfCommonLib.WebBrowserAPI;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;
using Image = System.Windows.Controls.Image;
using System.Threading;

namespace SecureBrowserUserControl
{
    public class DownloadItemViewModel : ViewModelBase
    {
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_LARGEICON = 0x0;    // large icon
        public const uint SHGFI_SMALLICON = 0x1;    // small icon

        private const string EXE_WORD = "WINWORD.EXE";
        private const string EXE_EXCEL = "EXCEL.EXE";
        private const string EXE_POWERPNT = "POWERPNT.EXE";

        /// <summary>
        /// Binary size units for the string formatters. For example, 1536 bytes is at least SIZE_KB
        /// and below SIZE_MB, so it displays as 1.50 KB.
        /// </summary>
        private const long SIZE_KB = 1024;
        private const long SIZE_MB = 1024 * 1024;
        private const long SIZE_GB = 1024 * 1024 * 1024;

        /// <summary>
        /// Managed layout of the shell's file-info record, passed by ref to SHGetFileInfo. The two
        /// strings are marshaled inline as fixed buffers of 260 and 80 characters, so the field
        /// order and the SizeConst values must match the native structure.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            uint uFlags);

        /// <summary>
        /// Releases a native icon handle, such as the hIcon that SHGetFileInfo fills in when asked
        /// for an icon.
        /// </summary>
        [DllImport("user32", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(
            IntPtr hIcon);

        /// <summary>
        /// Leaves DownloadOperation null and gives the timer no Elapsed handler and no interval, so
        /// this instance does no progress polling.
        /// </summary>
        public DownloadItemViewModel()
        {
        }

        public DownloadItemViewModel(CoreWebView2DownloadOperation dOpelation)
        {
            DownloadOperation = dOpelation;
            // Progress is polled once per second instead of on every BytesReceivedChanged event.
            // Elapsed runs on a thread-pool thread.
            m_ProgressTimer.Elapsed += M_ProgressTimer_Elapsed;
            m_ProgressTimer.Interval = 1000;
        }

        /// <summary>
        /// Runs on the timer thread. Invoke moves the copy onto the UI dispatcher because
        /// CuurentProgress raises PropertyChanged for bound controls, and it blocks the tick until
        /// the copy has finished.
        /// </summary>
        private void M_ProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Action action = () =>
            {
                // WebBrowser_API から値が格納されます
                CuurentProgress = m_ReadByte;
            };
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Shared settings instance that supplies the folder image and the per-extension file
        /// images used by LoadBitmapSource.
        /// </summary>
        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        private Timer m_ProgressTimer = new Timer();
	    /// <summary>
	    /// Latest received-byte count. The BytesReceivedChanged handler in UpdateProgress writes it
	    /// and the timer reads it. It is reset to 0 once Status reaches the end state.
	    /// </summary>
	    public ulong m_ReadByte = 0;
        private ulong _CuurentProgress = 0;
        private ulong _MaxProgress = 0;
        private WebBrowserAPI.BINDSTATUS _Status;
        private string _FileName = "";
        private string _FilePath = "";
        private DateTime _UpdateDate = DateTime.Now;
        private ImageSource _ItemIcon = null;
	    
        private ObservableCollection<DownloadItemViewModel> _Children = new ObservableCollection<DownloadItemViewModel>();
        private bool _IsDirectory = false;

        private bool _IsZip = false;
        private bool _ShowUpdateDate = true;
        private bool _AllowExport = false;
        private bool _HasDirItem = false;
        private bool _ItemExpanded = false;
        private bool _IsSelected = false;

        /// <summary>
        /// Within this class, DownloadAbort is raised only through OnDownloadAbort. The other two
        /// events are raised from the StateChanged handler in UpdateProgress.
        /// </summary>
        public event EventHandler<EventArgs> DownloadAbort;
        public event EventHandler<DownloadItemEventArgs> DownloadItemFinished;
        public event EventHandler<DownloadItemEventArgs> DownloadItemCanceled;

        /// <summary>
        /// Microsoft WebView2 用
        /// ダウンロードをキャンセルするときに使用する
        /// </summary>
        public CoreWebView2DownloadOperation DownloadOperation { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }
        /// <summary>
        /// パス名
        /// </summary>
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                if (_FilePath != value)
                {
                    _FilePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }
        /// <summary>
        /// 現在のダウンロード済みサイズ
        /// </summary>
        public ulong CuurentProgress
        {
            get
            {
                return _CuurentProgress;
            }
            set
            {
                // Updates are ignored once the download has ended, so a late timer tick cannot
                // overwrite the final value. For that reason the end-state branch of the Status
                // setter writes the field directly.
                if (_CuurentProgress != value && !IsCompleted)
                {
                    _CuurentProgress = value;
                    OnPropertyChanged("CuurentProgress");
                    OnPropertyChanged("CuurentProgressString");
                    OnPropertyChanged("CuurentProgressRatio");
                }
            }
        }
        /// <summary>
        /// サイズを文字列に変換したもの
        /// </summary>
        public string CuurentProgressString
        {
            get
            {
                // Picks the largest unit the value reaches. For example, 5,242,880 bytes is at
                // least SIZE_MB and below SIZE_GB, giving 5.00 MB. Anything under 1024 is shown as
                // whole bytes.
                if (_CuurentProgress < SIZE_KB)
                {
                    return _CuurentProgress.ToString() + " B";
                }
                else if (_CuurentProgress >= SIZE_KB & _CuurentProgress < SIZE_MB)
                {
                    double size = (double)(_CuurentProgress) / SIZE_KB;
                    return size.ToString("0.00") + " KB";
                }
                else if (_CuurentProgress >= SIZE_MB & _CuurentProgress < SIZE_GB)
                {
                    double size = (double)(_CuurentProgress) / SIZE_MB;
                    return size.ToString("0.00") + " MB";
                }
                else
                {
                    double size = (double)(_CuurentProgress) / SIZE_GB;
                    return size.ToString("0.00") + " GB";
                }
            }
        }
        /// <summary>
        /// ダウンロード済みサイズの割合を文字列で返す
        /// </summary>
        public string CuurentProgressRatio
        {
            get
            {
                // Returns blank while the total is unknown (0), which also avoids dividing by
                // zero. Otherwise it is a percentage with one decimal: 512 of 2048 bytes gives
                // 25.0%.
                if (_MaxProgress > 0)
                {
                    return ((double)(_CuurentProgress) / (double)(_MaxProgress) * 100).ToString("0.0") + "%";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// ダウンロードの最大
        /// </summary>
        public ulong MaxProgress
        {
            get
            {
                return _MaxProgress;
            }
            set
            {
                // A nonzero total replaces the stored one. A zero total is accepted only while
                // nothing has been received yet, so once progress exists, setting 0 is silently
                // ignored and a known total cannot be cleared.
                if (value > 0 && _MaxProgress != value)
                {
                    _MaxProgress = value;
                    OnPropertyChanged("MaxProgress");
                    OnPropertyChanged("MaxProgressString");
                    OnPropertyChanged("IsDefineMax");
                }
                else if (value == 0 & _CuurentProgress == 0)
                {
                    _MaxProgress = value;
                    OnPropertyChanged("MaxProgress");
                    OnPropertyChanged("MaxProgressString");
                    OnPropertyChanged("IsDefineMax");
                }
            }
        }

        /// <summary>
        /// ダウンロード最大値を文字列に変換したもの
        /// </summary>
        public string MaxProgressString
        {
            get
            {
                if (IsDirectory)
                {
                    return "";
                }

                // _MaxProgress is unsigned, so this branch means zero. A finished download with no
                // bytes shows 0 B, and any other unknown total shows unknown.
                if (_MaxProgress <= 0)
                {
                    if (_MaxProgress == 0 && _CuurentProgress == 0 && IsCompleted)
                    {
                        return _MaxProgress.ToString() + " B";
                    }
                    return "unknown";
                }
                else if (_MaxProgress < SIZE_KB)
                {
                    return _MaxProgress.ToString() + " B";
                }
                else if (_MaxProgress >= SIZE_KB && _MaxProgress < SIZE_MB)
                {
                    double size = (double)(_MaxProgress) / SIZE_KB;
                    return size.ToString("0.00") + " KB";
                }
                else if (_MaxProgress >= SIZE_MB && _MaxProgress < SIZE_GB)
                {
                    double size = (double)(_MaxProgress) / SIZE_MB;
                    return size.ToString("0.00") + " MB";
                }
                else
                {
                    double size = (double)(_MaxProgress) / SIZE_GB;
                    return size.ToString("0.00") + " GB";
                }
            }
        }


        /// <summary>
        /// 現在の状態
        /// ダウンロード中、終了、キャンセルなど
        /// </summary>
        public WebBrowserAPI.BINDSTATUS Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // 状態が変更された場合更新する
                // プロパティに表示するパラメーターも更新する
                if (_Status != value)
                {
		            // BEGIN starts the one-second polling. END stops it and keeps the larger of
		            // the last polled value and the last reported count, so bytes that arrived
		            // after the final tick still count. m_ReadByte is then cleared.
		            if (value == WebBrowserAPI.BINDSTATUS.BINDSTATUS_BEGINDOWNLOADDATA)
		            {
                        m_ProgressTimer.Start();
                    }
		            else if (value == WebBrowserAPI.BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA)
		            {
                        m_ProgressTimer.Stop();
                        if (m_ReadByte > _CuurentProgress)
                        {
                            _CuurentProgress = m_ReadByte;
                        }
                        m_ReadByte = 0;
                    }
                    // The field is stored before the notifications so that IsDownloading and
                    // IsCompleted already read the new status.
                    _Status = value;
                    OnPropertyChanged("Status");
                    OnPropertyChanged("IsDownloading");
                    OnPropertyChanged("IsCompleted");

                    // On completion the two sizes are reconciled. With a known total, progress is
                    // forced to it, so 900 of 1000 becomes 1000 of 1000. With an unknown total
                    // (IsDefineMax true), the received count becomes the total and the ratio reads
                    // 100.0%.
                    if (IsCompleted)
                    {
                        if (!IsDefineMax)
                        {
                            _CuurentProgress = MaxProgress;
                        }
                        else
                        {
                            MaxProgress = _CuurentProgress;
                            OnPropertyChanged("IsDefineMax");
                        }

			            OnPropertyChanged("CuurentProgress");
                        OnPropertyChanged("CuurentProgressString");
                        OnPropertyChanged("CuurentProgressRatio");
                    }
                }
            }
        }
        /// <summary>
        /// True when the stored total is zero, meaning the size is not known. The completion branch
        /// of Status depends on this meaning.
        /// </summary>
        public bool IsDefineMax
        {
            get
            {
                return _MaxProgress != 0 ? false : true;
            }
        }

        /// <summary>
        /// Any status other than BINDSTATUS_ENDDOWNLOADDATA counts as downloading, which makes
        /// IsCompleted its exact opposite.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return _Status == WebBrowserAPI.BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA ? false : true;
            }
        }
        public bool IsCompleted
        {
            get
            {
                return _Status == WebBrowserAPI.BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA ? true : false;
            }
        }

        /// <summary>
        /// ファイル更新日時
        /// </summary>
        public System.DateTime UpdateDate
        {
            get
            {
                return _UpdateDate;
            }
            set
            {
                if (_UpdateDate != value)
                {
                    _UpdateDate = value;
                    OnPropertyChanged("UpdateDate");
                }
            }
        }
        /// <summary>
        /// 更新日時文字列
        /// </summary>
        public string ViewDateString
        {
            get
            {
                if (ShowUpdateDate)
                {
                    // A Japanese UI culture gets a Japanese long date. Every other culture gets
                    // the fixed en-US pattern (weekday, full month name, two-digit day, year)
                    // regardless of its own conventions.
                    if (System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower() == "ja-jp")
                    {
                        return _UpdateDate.Date.ToString("yyyy年MM月dd日 dddd");
                    }
                    else
                    {
                        System.Globalization.CultureInfo culInfo = new System.Globalization.CultureInfo("en-US");
                        return _UpdateDate.Date.ToString("dddd, MMMM dd, yyyy", culInfo);
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// 時刻文字列
        /// </summary>
        public string ViewTimeString
        {
            get
            {
                if (ShowUpdateDate)
                {
                    return _UpdateDate.ToString("yyyy/MM/dd HH:mm:ss");
                }
                return "";
            }
        }
        /// <summary>
        /// ファイルアイテムアイコン
        /// </summary>
        public System.Windows.Media.ImageSource ItemIcon
        {
            get
            {
                return _ItemIcon;
            }
            set
            {
                _ItemIcon = value;
                OnPropertyChanged("ItemIcon");
            }
        }
        /// <summary>
        /// ディレクトリかどうか
        /// </summary>
        public bool IsDirectory
        {
            get { return _IsDirectory; }
            set
            {
                _IsDirectory = value;
                OnPropertyChanged("IsDirectory");
            }
        }

        /// <summary>
        /// Zipファイルかどうか
        /// </summary>
        public bool IsZip
        {
            get { return _IsZip; }
            set
            {
                _IsZip = value;
                OnPropertyChanged("IsZip");
            }
        }
            
        /// <summary>
        /// ファイルのソース
        /// 画像ファイルなら画像HPのURLが入る
        /// </summary>
        public string SouceFilePath { get; set; }

        /// <summary>
        /// 最後に作成したDownloadItemを参照するために使用する。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return FileName;
        }

        /// <summary>
        /// このダウンロードしたルートのファイルがZipかどうか
        /// </summary>
        public bool IsRootZipFile
        {
            get
            {
                // Checks the extension of FileName, not FilePath, ignoring case. A name with no
                // extension gives false.
                string ext = Path.GetExtension(FileName);
                if (!string.IsNullOrEmpty(ext)&& ext.ToLower() == ".zip")
                {
                    return true;
                }
                return false;
            }
        }

        public ObservableCollection<DownloadItemViewModel> Children
        {
            get
            {
                return _Children;
            }
            set
            {
                _Children = value;
                OnPropertyChanged("Children");
            }
        }
        /// <summary>
        /// Raises the Children notification without replacing the collection, so bindings re-read
        /// it.
        /// </summary>
        public void ChildrenChanged()
        {
            OnPropertyChanged("Children");
        }

        /// <summary>
        /// UpdateDateを表示するかどうか
        /// </summary>
        public bool ShowUpdateDate
        {
            get
            {
                return _ShowUpdateDate;
            }
            set
            {
                _ShowUpdateDate = value;
                OnPropertyChanged("ShowUpdateDate");
            }
        }

        /// <summary>
        /// ダウンロード中の項目はDateTime.MaxValueにしてソートするときには先頭にくるようにする
        /// </summary>
        public string SortUpdateDate
        {
            // The leading digit groups rows before the timestamp is compared as text: 2 for
            // downloading, 1 for directories, 0 for finished files. The fixed-width yyyyMMddHHmmss
            // part keeps string order equal to time order within each group.
            get {
                if (IsDownloading)
                {
                    return "2" + DateTime.MaxValue.ToString("yyyyMMddHHmmss");
                }
                if (IsDirectory)
                {
                    return "1" + UpdateDate.ToString("yyyyMMddHHmmss");
                }
                return "0" + UpdateDate.ToString("yyyyMMddHHmmss");
                }
        }

        /// <summary>
        /// 最大値が不明な場合は最大値を返す（ダウンロード中ファイルはリストの最も下に表示される
        /// </summary>
        public ulong SortSize
        {
            // Downloads and directories report ulong.MaxValue, so they sort past every real size.
            // A finished file reports its total, which may be 0.
            get {
                if (IsDownloading || IsDirectory)
                {
                    return ulong.MaxValue;
                }
                return MaxProgress;
            }
        }

        public string SortFileName
        {
            get
            {
                // Uses the same 2, 1, 0 group prefixes as SortUpdateDate, so downloads,
                // directories and files stay in separate blocks when sorted by name.
                if (IsDownloading)
                {
                    return "2" + FileName;
                }
                if (IsDirectory)
                {
                    return "1" + FileName;
                }
                return "0" + FileName;
            }
        }

        public bool AllowExport
        {
            get
            {
                return _AllowExport;
            }
            set
            {
                _AllowExport = value;
                OnPropertyChanged("AllowExport");
            }
        }

        public bool HasDirItem
        {
            get
            {
                return _HasDirItem;
            }
            set
            {
                _HasDirItem = value;
                OnPropertyChanged("HasDirItem");
            }
        }

        public bool ItemExpanded
        {
            get
            {
                return _ItemExpanded;
            }
            set
            {
                _ItemExpanded = value;
                OnPropertyChanged("ItemExpanded");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string BrowserUid { get; set; }
        public CustomWebClient ImgFileWebClient { get; set; }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        public void OpenFile()
        {
            // Checks FileName but launches FilePath through the shell, so the file opens in its
            // associated application. A launch failure is shown in a message box owned by View,
            // which must be a Window for the cast to succeed.
            if(!string.IsNullOrEmpty(FileName))
            {
                try
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.ErrorDialog = true;
                    process.StartInfo.FileName = FilePath;
                    process.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show((Window)View,ex.Message, Properties.Resources.dlgComTitle, MessageBoxButton .OK , MessageBoxImage .Exclamation );
                }

            }
        }

        /// <summary>
        /// ダウンロードのキャンセルを決定した場合呼ばれる
        /// </summary>
        public void CancelDownload()
        {
            if (DownloadOperation != null)
            {
                // Canceling a WebView2 download moves it to the Interrupted state, which the
                // StateChanged handler in UpdateProgress reports through DownloadItemCanceled.
                // After either final state DownloadOperation is null, so this call does nothing.
                DownloadOperation.Cancel();
            }
        }
        /// <summary>
        /// ファイル種別からアイコンをセットする関数
        /// </summary>
        public void SetIcon()
        {
            // The icon lookup runs on a worker task. The result is frozen so the UI thread can use
            // an object created on another thread, and ItemIcon is assigned through BeginInvoke. A
            // null lookup clears the icon the same way. The method returns without waiting.
            Task task = new Task(() => 
            {
                ImageSource icon = LoadBitmapSource(FilePath);
                if (icon != null)
                {
                    icon.Freeze();
                    Action action = new Action(() =>
                    {
                        ItemIcon = icon;
                    });
                    Application.Current.Dispatcher.BeginInvoke(action);
                }
                else
                {
                    Action action = new Action(() =>
                    {
                        ItemIcon = null;
                    });
                    Application.Current.Dispatcher.BeginInvoke(action);
                }
            });
            task.Start();
        }
        /// <summary>
        /// ファイルからImageSourceを取り出す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private System.Windows.Media.ImageSource LoadBitmapSource(string path)
        {
            ImageSource retSource = null;

            // Directories get the shared folder image. Files are matched only by the extension
            // taken from the path string, so the file itself is not opened here.
            if (IsDirectory)
            {
                retSource = GrobalInfo.GetDirImage();
            }
            else
            {
                string ext = System.IO.Path.GetExtension(path);
                retSource = GrobalInfo.GetFileImage(ext);
            }
            return retSource;
        }

        /// <summary>
        /// Copies the delegate to a local so that a handler removed between the null check and the
        /// call cannot cause a call through null.
        /// </summary>
        protected virtual void OnDownloadAbort(EventArgs e)
        {
            EventHandler<EventArgs> handler = DownloadAbort;
             
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void StopTimer()
        {
            if (m_ProgressTimer != null)
            {
                m_ProgressTimer.Stop();
            }
        }

        /// <summary>
        /// Needs DownloadOperation to be set, and must be called once, because each call attaches
        /// another pair of handlers to the operation.
        /// </summary>
        public void UpdateProgress()
        {
            // Only stores the count. The UI sees it at the next timer tick, or when Status reaches
            // the end state.
            DownloadOperation.BytesReceivedChanged += (sender, e) =>
            {
                m_ReadByte = (ulong)DownloadOperation.BytesReceived;
            };

            DownloadItemEventArgs arg = null;
            DownloadOperation.StateChanged += (sender, e) =>
            {
                switch (DownloadOperation.State)
                {
                    // 終了
                    case CoreWebView2DownloadState.Completed:
                        // Status is set first, so the timer is stopped and progress is final
                        // before listeners receive DownloadItemFinished. The operation is then
                        // dropped.
                        Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                        arg = new DownloadItemEventArgs(DownloadOperation);
                        arg.ResultReadByte = (ulong)DownloadOperation.BytesReceived;
                        arg.FileName = FileName;
                        arg.FilePath = FilePath;
                        OnDownloadItemFinished(arg);
                        DownloadOperation = null;
                        break;

                    // 終了にはならないがダウンロードアイテムを破棄するイベント
                    case CoreWebView2DownloadState.Interrupted:
                        // An interrupt, including one caused by CancelDownload, also ends the
                        // entry. Listeners receive the interrupt reason, and ResultReadByte stays
                        // 0.
                        Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                        arg = new DownloadItemEventArgs(DownloadOperation);
                        arg.FileName = FileName;
                        arg.FilePath = FilePath;
                        arg.DownloadInterruptReason = DownloadOperation.InterruptReason;
                        OnDownloadItemCanceled(arg);
                        DownloadOperation = null;
                        break;
                }

            };
        }

        protected virtual void OnDownloadItemFinished(DownloadItemEventArgs e)
        {
            EventHandler<DownloadItemEventArgs> handler = DownloadItemFinished;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnDownloadItemCanceled(DownloadItemEventArgs e)
        {
            EventHandler<DownloadItemEventArgs> handler = DownloadItemCanceled;

            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
