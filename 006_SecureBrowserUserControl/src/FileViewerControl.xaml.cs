/*
 * Hosts a document viewer inside a WPF control. The viewer is either the native Artifex library,
 * reached through SOControlWrapper.dll, or a DocuWorks ActiveX control placed in a
 * WindowsFormsHost. The constructor picks the viewer kind. OpenFile then either loads the file
 * into the DocuWorks control, or creates a native control handle on the Forms panel, sizes it,
 * registers the URL and error callbacks and opens the file. Opening, resizing and closing share
 * the handle in m_SoCtrl and the IsOpened and IsError flags. Resizes that arrive before the open
 * finishes wait until IsOpened or IsError is set, and CloseFile or Exit finalize the handle and
 * zero it. Toolbar, outline and key events go to the FileViewerViewModel in DataContext or are
 * raised as events.
 */
using AxDWCTRLLib;
using SecureBrowserUserControl.Properties;
using JalraRia;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// FileViewerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FileViewerControl : AppContainerBase
    {
        /// <summary>
        /// Win32 message and system command values that CloseChildWindow sends to a dialog owned by
        /// the viewer's parent window.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CLOSE = 0xF060;
        private const int WM_COMMAND = 0x111;
        private const int WM_CLOSE = 0x10;

        // メッセージボックスのボタンのID
        private const int ID_BUT_OK = 1;        // [OK] ボタンが押された
        /// <summary>
        /// Of these button IDs, CloseChildWindow sends only ID_BUT_NO, as a WM_COMMAND, so a Yes/No
        /// dialog is answered with No.
        /// </summary>
        private const int ID_BUT_CANCEL = 2;    // [キャンセル] ボタンが押された
        private const int ID_BUT_ABORT = 3;     // [中止] ボタンが押された
        private const int ID_BUT_RETRY = 4;     // [再試行] ボタンが押された
        private const int ID_BUT_IGNORE = 5;    // [無視] ボタンが押された
        private const int ID_BUT_YES = 6;       // [はい] ボタンが押された
        private const int ID_BUT_NO = 7;        // [いいえ] ボタンが押された

        /// <summary>
        /// Set only by CreateDViewerCtrl, so it stays null for the Artifex viewer kinds unless that
        /// method is called.
        /// </summary>
        private DocuWorksControl? DViewer;

        /// <summary>
        /// Reports whether the DocuWorks ActiveX control can be created: it builds a throwaway
        /// instance, and any exception from creation is logged and turned into false.
        /// </summary>
        public static bool CheckDViewrState()
        {
            try
            {
                var viewer = new DocuWorksControl();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteErrorLog(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ucrtbase.dllが読み込めるかどうか
        /// </summary>
        /// <returns></returns>
        public static bool CheckUCRTModule()
        {
            // Loads ucrtbase.dll only to test that it can be found. The finally block frees the
            // module on every path where LoadLibrary returned a non-zero handle, so the check
            // leaves no reference behind.
            IntPtr module = IntPtr.Zero;
            try
            {
                module = LoadLibrary("ucrtbase.dll");
                if (module == IntPtr.Zero)
                {
                    Logger.Instance.WriteErrorLog("ucrtbase not found.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteErrorLog(ex.Message);
                Logger.Instance.WriteErrorLog(ex.StackTrace);
                return false;
            }
            finally
            {
                if (module != IntPtr.Zero)
                {
                    FreeLibrary(module);
                }
            }
            return true;
        }

        /// <summary>
        /// ARTIFEX is only the field default; the constructor always replaces it with ARTIFEX_NUI
        /// or DOCUWORKS.
        /// </summary>
        ViewerType Type = ViewerType.ARTIFEX;

        /// <summary>
        /// Artifex Viewerライブラリを使用するためのデリゲート
        /// </summary>
        /// <param name="url"></param>
        private delegate void OpenUrlDelegate([MarshalAs(UnmanagedType.LPStr)] string url);
        /// <summary>
        /// The delegate is kept in a field, not passed as a temporary, so it stays reachable while
        /// native code holds its function pointer; a collected delegate would leave the native side
        /// calling freed code.
        /// </summary>
        private OpenUrlDelegate? m_OpenUrlCallback;

        /// <summary>
        /// Artifex Viewerライブラリを使用するためのデリゲート
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="code"></param>
        private delegate void ErrorNotifyDelegate([MarshalAs(UnmanagedType.LPStr)] string msg, uint code);
        private ErrorNotifyDelegate? m_ErrorNotifyCallback;

        /// <summary>
        /// ビューワーの種類
        /// </summary>
        public enum ViewerType : int
        {
            ARTIFEX = 0,
            DOCUWORKS = 1,
            ARTIFEX_NUI = 2,
        }

        private bool IsCtrlInit;

        /// <summary>
        /// ファイルを開く際にエラーがあったかどうか
        /// </summary>
        private bool IsError;

        /// <summary>
        /// ArtifexViewerのインスタンスを識別する為のハンドル
        /// </summary>
        private IntPtr m_SoCtrl = IntPtr.Zero;

        /// <summary>
        /// 親ウィンドウのハンドル
        /// </summary>
        private IntPtr ParentWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Creates a native viewer on the given window handle and returns its instance handle; zero
        /// means failure, and GetLastResult then reports the cause.
        /// </summary>
        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SocInitialize(IntPtr handle, int x, int y, bool printEnabled);

        /// <summary>
        /// OpenFile treats a return of 0 as success and any other value as an error code.
        /// </summary>
        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint SocOpen(IntPtr soCtrl, [MarshalAs(UnmanagedType.LPWStr)] string filePath);

        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint SocFinalize(IntPtr soCtrl);

        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint SocSizeChanged(IntPtr soCtrl, int width, int height);

        /// <summary>
        /// Takes no instance handle, so it reports the last failure of the library as a whole;
        /// OpenFile calls it only after SocInitialize returned zero.
        /// </summary>
        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint GetLastResult();

        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOpenUrlCallback(IntPtr soCtrl, OpenUrlDelegate? cb);

        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetErrorNotifyCallback(IntPtr soCtrl, ErrorNotifyDelegate? cb);

        /// <summary>
        /// CtrlInitialize and CtrlFinalize take no viewer handle and act for the library as a
        /// whole, unlike the per-instance Soc calls above.
        /// </summary>
        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void CtrlInitialize(IntPtr handle);

        [DllImport("SOControlWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void CtrlFinalize();

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// windowTitle is an IntPtr so that IntPtr.Zero passes a null title, which matches windows
        /// with any title.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr windowTitle);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(
         string pszPath,
         uint dwFileAttributes,
         ref SHFILEINFO psfi,
         uint cbSizeFileInfo,
         uint uFlags);

        [DllImport("user32")]
        public static extern int DestroyIcon(IntPtr hIcon);

        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;// get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;// get small icon

        /// <summary>
        /// ArtifexViewerのURL読み込み要求を知らせるイベント
        /// </summary>
        public event EventHandler<WebpageLoadingEventArgs>? OpenUrlEvent;
        /// <summary>
        /// Artifexviewerでエラーがあったときに発生するイベント
        /// </summary>
        public event EventHandler<ErrorNotifyEventArgs>? ErrorNotifyEvent;

        /// <summary>
        /// TabPageからのプレヴューキー受信イベント
        /// </summary>
        public event EventHandler<System.Windows.Input.KeyEventArgs>? PreKeyDownEvent;


        private static readonly object LockObj = new object();

        private WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;

        /// <summary>
        /// ファイルビューワー用のコントローラー
        /// </summary>
        /// <param name="path">対象のファイルパス</param>
        /// <param name="isArtifex">ArtifexViewerとDocWorks用を選ぶ</param>
        public FileViewerControl(string path,bool isArtifex = true)
        {
            // FilePath is stored before InitializeComponent, and the viewer kind is chosen after
            // it, because the DocuWorks branch below uses the XAML-created wfPanel and winHost.
            this.AppTye = AppType.APP_VIEWER;

            this.IsOpened = false;
            this.FilePath = path;

            this.InitializeComponent();

            // WindowsFormsHost の _handlerEnabledChanged へのイベント ハンドラの設定をクリア
            try
            {
                // Replaces the private _handlerEnabledChanged handler of HwndHost on winHost with
                // an empty one, so changes to the host's IsEnabled no longer run the original
                // handler. If reflection fails, the error is logged as a warning and construction
                // goes on.
                var fieldInfo = typeof(System.Windows.Interop.HwndHost).GetField("_handlerEnabledChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (fieldInfo != null && winHost != null)
                {
                    fieldInfo.SetValue(winHost, new DependencyPropertyChangedEventHandler((d, e) => { }));
                    logger.WriteInfoLog("Set WindowsFormsHost of _handlerEnabledChanged to None.");
                }
            }
            catch (Exception ex)
            {
                logger.WriteWarnLog(ex.Message);
                logger.WriteWarnLog(ex.StackTrace);
            }

            // The Artifex path only prepares the callback delegates here; the native control is
            // created later in OpenFile, once a sized panel exists. The DocuWorks path hides the
            // Forms panel and puts the ActiveX control into winHost at once.
            if (isArtifex)
            {
                Type = ViewerType.ARTIFEX_NUI;
                m_OpenUrlCallback = OpenUrlCallbackProc;
                m_ErrorNotifyCallback = ErrorNotifyProc;
            }
            else
            {
                Type = ViewerType.DOCUWORKS;
                wfPanel.Visible = false;
                CreateDViewerCtrl();
            }
        }

        /// <summary>
        /// DocuWorksコントローラーを作る
        /// </summary>
        public bool CreateDViewerCtrl()
        {
            // A creation failure is logged and reported as false; the constructor ignores the
            // return value, so DViewer can stay null after it.
            try
            {
                DViewer = new DocuWorksControl();
                winHost!.Child = DViewer;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ファイルのパス
        /// </summary>
        public string? FilePath { get; set; }

        /// <summary>
        /// ファイルビューワーの中身を印刷
        /// </summary>
        public void PrintDocument()
        {
            var viewmodel = this.DataContext as FileViewerViewModel;
            if (viewmodel != null)
                viewmodel.PrintPage();
        }

        /// <summary>
        /// プリントを許可するかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsPrintEnable()
        {
            // Only the ARTIFEX kind returns true without checks. Any other kind needs a DocuWorks
            // control and a file extension other than .xct, compared without case. For example,
            // "a.XCT" gives false, "a.xdw" gives true, and "README" gives false because it has no
            // extension.
            if (this.ViewType == ViewerType.ARTIFEX)
            {
                return true;
            }

            if (this.DViewer != null && !string.IsNullOrEmpty(this.FilePath))
            {
                var extension = System.IO.Path.GetExtension(this.FilePath);
                if (!string.IsNullOrEmpty(extension))
                {
                    if (extension.ToLower() == ".xct")
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ファイルの名前(登録名)
        /// </summary>
        public string? FileName
        {
            get
            {
                // Falls back to "Viewer" when no path is set, so the value is never null;
                // GetLocationUrl relies on this.
                if (string.IsNullOrEmpty(this.FilePath))
                {
                    return "Viewer";
                }

                return System.IO.Path.GetFileName(this.FilePath);
            }
        }

        public override string GetLocationUrl()
        {
            return this.FileName!;
        }

        /// <summary>
        /// DocuWorksのコントローラーの取得
        /// </summary>
        public DocuWorksControl? ViewerDocControl
        {
            get { return this.DViewer; }
        }

        /// <summary>
        /// ビューワーを開いているかどうか
        /// </summary>
        public bool IsOpened { get; set; }

        /// <summary>
        /// ビューワーの種類
        /// </summary>
        public ViewerType ViewType
        {
            get { return Type; }
        }

        public override void SetFocus()
        {
            base.SetFocus();
            switch (this.Type)
            {
                case ViewerType.ARTIFEX:

                    break;
                case ViewerType.DOCUWORKS:

                    break;
            }
        }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="pHandle"></param>
        public void OpenFile(IntPtr pHandle, double initWith, double initHeight)
        {
            try
            {
                // IsError is reset at the start of each attempt and set on every failure path.
                // SetViewerSize's waiting task checks it, so without it a deferred resize would
                // poll forever after a failed open.
                this.IsError = false;
                if (String.IsNullOrEmpty(this.FilePath))
                {
                    logger.WriteInfoLog("OpenFile FilePath is empty.");
                    this.IsError = true;
                    return;
                }
                if (Type == FileViewerControl.ViewerType.DOCUWORKS)
                {
                    // Opening and closing a read-only stream first makes a missing or locked file
                    // throw here. The catch block then shows the common message, before the
                    // DocuWorks control is asked to load the file.
                    var fileStream = new System.IO.FileStream(this.FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }

                    DViewer!.Viewer.LoadFile(this.FilePath);
                    int pagecnt = 0;
                    // Asks the loaded document for its page count, which is used only in the log
                    // line.
                    this.DViewer.Viewer.GetDocumentInformation(0, ref pagecnt);
                    logger.WriteInfoLog("OpenFile DOCUWORKS:[{0}][{1}]", this.FileName!, pagecnt.ToString());
                    this.ParentWindowHandle = pHandle;
                }
                else
                {
                    IntPtr pCtrl = IntPtr.Zero;
                    string filePath = this.FilePath!;
                    uint ret = 0;
                    logger.WriteInfoLog("SocInitialize start");

                    // Creates the native viewer at position 0,0 on the Forms panel's window
                    // handle. Printing is enabled according to GrobalInfo.AllowPrint.
                    pCtrl = SocInitialize(this.wfPanel!.Handle, 0, 0, GrobalInfo.AllowPrint);
                    logger.WriteInfoLog("SocInitialize end");
                    if (pCtrl == IntPtr.Zero)
                    {
                        ret = GetLastResult();
                        logger.WriteErrorLog("SocInitialize error.[{0}]", ret.ToString());
                        System.Windows.MessageBox.Show("File can not opened.", "Sample Browser", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.IsError = true;
                        return;
                    }
                    // The handle is stored before the later steps, so if SocOpen fails it remains
                    // in m_SoCtrl for CloseFile or Exit to finalize.
                    this.m_SoCtrl = pCtrl;
                    // Gives the native viewer the caller's initial size, truncated to whole
                    // pixels. For example, 800.7 by 600.2 becomes 800 by 600.
                    SocSizeChanged(this.m_SoCtrl, (int)initWith, (int)initHeight);
                    logger.WriteInfoLog("SetOpenUrlCallback start");
                    // Callbacks are registered before SocOpen, so URL requests and errors raised
                    // while the file opens already reach OpenUrlCallbackProc and ErrorNotifyProc.
                    SetOpenUrlCallback(this.m_SoCtrl, this.m_OpenUrlCallback);
                    logger.WriteInfoLog("SetOpenUrlCallback end");
                    logger.WriteInfoLog("SetErrorNotifyCallback start");
                    SetErrorNotifyCallback(this.m_SoCtrl, this.m_ErrorNotifyCallback);
                    logger.WriteInfoLog("SetErrorNotifyCallback end");
                    logger.WriteInfoLog("SocOpen start[{0}]",this.FileName!);
                    ret = SocOpen(this.m_SoCtrl, filePath);
                    if (ret != 0)
                    {
                        logger.WriteErrorLog("SocOpen error.[{0}]", ret.ToString());
                        System.Windows.MessageBox.Show("File can not opened.", "Sample Browser", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.IsError = true;
                        return;
                    }
                    // ParentWindowHandle is recorded only after a successful open.
                    // CloseChildWindow matches dialogs against it.
                    this.ParentWindowHandle = pHandle;
                    logger.WriteInfoLog("SocOpen end");
                }
                // IsOpened is set only when every step succeeded; SetViewerSize's waiting task
                // ends on this flag.
                this.IsOpened = true;

            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                System.Windows.MessageBox.Show("File can not opened.", "Sample Browser", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.IsError = true;
            }
        }

        /// <summary>
        /// ファイルクローズ
        /// </summary>
        /// <param name="uid"></param>
        public void CloseFile(string uid)
        {
            try
            {
                // For DocuWorks, only the document is closed and the control stays in winHost. For
                // Artifex, the native instance is finalized and its handle zeroed, so a later Exit
                // skips a second SocFinalize.
                if (Type == FileViewerControl.ViewerType.DOCUWORKS)
                {
                    this.DViewer!.Viewer.CloseFile();
                }
                else
                {
                    if (m_SoCtrl != IntPtr.Zero)
                    {
                        logger.WriteInfoLog("SocFinalize start:{0}", uid);
                        uint ret = SocFinalize(m_SoCtrl);
                        logger.WriteInfoLog("SocFinalize end:{0}", uid);
                        if (ret != 0)
                        {
                            // A non-zero result is logged as a hexadecimal code; the handle is
                            // zeroed anyway, so the instance is not finalized twice.
                            logger.WriteErrorLog(ret.ToString("X"));
                        }
                        this.m_SoCtrl = IntPtr.Zero;
                    }
                }
                this.IsOpened = false;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        public void CloseChildWindow()
        {
            try
            {
                IntPtr hWnd = IntPtr.Zero;

                // Walks the top-level windows of class "#32770", the Win32 dialog class, by
                // passing the previous match as hwndChildAfter. The loop ends when FindWindowEx
                // returns zero. On that last pass GetParent gets a zero handle, and the hParent
                // check filters it out.
                do
                {
                    hWnd = FindWindowEx(IntPtr.Zero, hWnd, "#32770", IntPtr.Zero);

                    IntPtr hParent = GetParent(hWnd);
                    if (hParent != IntPtr.Zero && hParent == this.ParentWindowHandle)
                    {
                        // Only the first dialog whose parent is the viewer's window is handled. It
                        // is sent a system close, then a No button command, then WM_CLOSE, so it
                        // closes whatever kind of dialog it is.
                        SendMessage(hWnd, WM_SYSCOMMAND, SC_CLOSE, 0);
                        SendMessage(hWnd, WM_COMMAND, ID_BUT_NO, 0);
                        SendMessage(hWnd, WM_CLOSE, 0, 0);
                        break;
                    }
                } while (hWnd != IntPtr.Zero);
               
            }
            catch (Exception e)
            {
                logger.WriteErrorLog(e.Message);
                logger.WriteErrorLog(e.StackTrace);
            }

            // Runs even when the dialog search threw. For Artifex, CloseFile has already finalized
            // and zeroed the handle, so Exit only clears IsOpened.
            CloseFile(uid);
            Exit(uid);
        }

        public void Exit(string uid)
        {
            try
            {
                // Same finalization as in CloseFile, guarded by the zero check, so calling Exit
                // after CloseFile does not finalize the handle twice.
                if (m_SoCtrl != IntPtr.Zero)
                {
                    logger.WriteInfoLog("SocFinalize start:{0}", uid);
                    uint ret = SocFinalize(m_SoCtrl);
                    logger.WriteInfoLog("SocFinalize end:{0}", uid);
                    if (ret != 0)
                    {
                        logger.WriteErrorLog(ret.ToString("X"));
                    }
                    this.m_SoCtrl = IntPtr.Zero;
                }
                this.IsOpened = false;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// デバイスコンテキストが取得できるメッセージループに入る前に実行する
        /// </summary>
        /// <param name="handle"></param>
        public void SocInitialize(IntPtr handle)
        {
            // Overloads the name of the native SocInitialize but calls the handle-free
            // CtrlInitialize; per its summary, it must run before entering the message loop.
            CtrlInitialize(handle);
        }

        /// <summary>
        /// デバイスコンテキストの破棄
        /// </summary>
        public void SocFinalize()
        {
            CtrlFinalize();
        }

        /// <summary>
        /// ExtensionToFileIconのImageSource
        /// </summary>
        /// <returns></returns>
        public ImageSource? GetFileIcon()
        {
            // Path.GetExtension returns null for a null FilePath; the null is passed on to
            // GrobalInfo.GetFileImage.
            var extension = System.IO.Path.GetExtension(this.FilePath);
            return GrobalInfo.GetFileImage(extension);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on an outline entry jumps to that entry's page. The event is marked handled
            // only when the jump was made, so other clicks keep routing.
            var viewmodel = this.DataContext as FileViewerViewModel;
            if (viewmodel != null)
            {
                TextBlock? textblock = sender as TextBlock;
                if (textblock != null)
                {
                    OutLineViewModel? m = textblock.DataContext as OutLineViewModel;
                    if (m != null)
                    {
                        viewmodel.GotoOutlinePage(m.Index);
                        e.Handled = true;
                    }
                }
            }
        }

        // The toolbar goes to the view model, which pages, zooms, searches and prints.
        private FileViewerViewModel? ViewModel => DataContext as FileViewerViewModel;

        /// <summary>
        /// Each toolbar handler does nothing when DataContext is not a FileViewerViewModel.
        /// </summary>
        private void PrintButtonClick(object sender, RoutedEventArgs e) => ViewModel?.PrintButtonClick(sender, e);

        private void OutlineButtonClick(object sender, RoutedEventArgs e) => ViewModel?.OutlineButtonClick(sender, e);

        private void PrevPageButtonClick(object sender, RoutedEventArgs e) => ViewModel?.PrevPageButtonClick(sender, e);

        private void NextPageButtonClick(object sender, RoutedEventArgs e) => ViewModel?.NextPageButtonClick(sender, e);

        private void ControlPageKeyDown(object sender, System.Windows.Input.KeyEventArgs e) => ViewModel?.ControlPageKeyDown(sender, e);

        private void CurrentPageLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => ViewModel?.CurrentPageLostKeyboardFocus(sender, e);

        private void ZoomOutButtonClick(object sender, RoutedEventArgs e) => ViewModel?.ZoomOutButtonClick(sender, e);

        private void ZoomInButtonClick(object sender, RoutedEventArgs e) => ViewModel?.ZoomInButtonClick(sender, e);

        private void FitWidthButtonClick(object sender, RoutedEventArgs e) => ViewModel?.FitWidthButtonClick(sender, e);

        private void FitPageButtonClick(object sender, RoutedEventArgs e) => ViewModel?.FitPageButtonClick(sender, e);

        private void SearchBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e) => ViewModel?.SearchBoxKeyDown(sender, e);

        private void PrevSearchButtonClick(object sender, RoutedEventArgs e) => ViewModel?.PrevSearchButtonClick(sender, e);

        private void NextSearchButtonClick(object sender, RoutedEventArgs e) => ViewModel?.NextSearchButtonClick(sender, e);

        /// <summary>
        /// ArtifexViewerが記述されているwebページを開こうとしたときにコールバックを受ける関数
        /// </summary>
        /// <param name="url"></param>
        private void OpenUrlCallbackProc(string url)
        {
            // Called by the native viewer through m_OpenUrlCallback. The URL is paired with this
            // control's MappingTabNo, so handlers know which tab asked.
            logger.WriteInfoLog("OpenUrlCallback");
            OnOpenUrlEvent(new WebpageLoadingEventArgs(url, this.MappingTabNo));
        }

        /// <summary>
        /// ArtifexViewerでエラーが起こったときにコールバックを受ける関数
        /// </summary>
        /// <param name="msg"></param>
        private void ErrorNotifyProc(string msg, uint code)
        {
            // Called by the native viewer through m_ErrorNotifyCallback; the error is logged and
            // then passed on unchanged to ErrorNotifyEvent subscribers.
            logger.WriteErrorLog("Soc Error:[{0}][{1}]", msg, code);
            ErrorNotifyEventArgs args = new ErrorNotifyEventArgs(msg, code);
            OnErrorNotifyEvent(args);
        }

        private void wf_SizeChanged(object sender, EventArgs e)
        {
            SetViewerSize();
        }

        private void SetViewerSize()
        {
            // Resizing applies only to the ARTIFEX_NUI viewer; for DocuWorks the hosted control is
            // sized by its WindowsFormsHost.
            if (Type == ViewerType.ARTIFEX_NUI)
            {

                if (!this.IsOpened)
                {
                    // A resize that arrives before OpenFile finishes is deferred. After 100 ms, a
                    // pool task polls every 100 ms until IsOpened is set, then applies the panel's
                    // size at that moment. It gives up without resizing if IsError is set.
                    logger.WriteInfoLog("SetViewerSize Delay");
                    var cnt = 1;
                    Task t = Task.Delay(100);
                    t.ContinueWith((_t) =>
                    {
                        while (!this.IsOpened)
                        {
                            if (this.IsError)
                            {
                                return;
                            }
                            System.Threading.Thread.Sleep(100);
                            cnt++;
                        }
                        // Re-checked after the wait because a close may have zeroed the handle,
                        // and a zero-sized panel is not passed to the native viewer.
                        if (this.m_SoCtrl != IntPtr.Zero && this.wfPanel.Width > 0 && this.wfPanel.Height > 0)
                        {
                            try
                            {
                                SocSizeChanged(this.m_SoCtrl, this.wfPanel.Width, this.wfPanel.Height);
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrorLog(ex.Message);
                                logger.WriteErrorLog(ex.StackTrace);
                            }
                        }
                    });

                    return;
                }

                // Normal path once the file is open: the current panel size goes straight to the
                // native viewer. Exceptions from the call are logged, not thrown.
                if (this.m_SoCtrl != IntPtr.Zero && this.wfPanel.Width > 0 && this.wfPanel.Height > 0)
                {
                    try
                    {
                        SocSizeChanged(this.m_SoCtrl, this.wfPanel.Width, this.wfPanel.Height);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);
                    }
                }

            }
        }
        /// <summary>
        /// キーダウンイベント発火
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileVieControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Forwards preview key presses to PreKeyDownEvent subscribers; the event args are
            // shared, so a handler can set Handled.
            OnPreKeyDownEvent(e);
        }
        /// <summary>
        /// イベントを発火させるためのメソッド
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnOpenUrlEvent(WebpageLoadingEventArgs e)
        {
            // The On methods are protected virtual, so a derived control can change how each event
            // is raised.
            OpenUrlEvent?.Invoke(this, e);
        }

        /// <summary>
        /// イベントを発火させるためのメソッド
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnErrorNotifyEvent(ErrorNotifyEventArgs e)
        {
            ErrorNotifyEvent?.Invoke(this, e);
        }

        /// <summary>
        /// プリキーダウンイベント
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPreKeyDownEvent(System.Windows.Input.KeyEventArgs e)
        {
            PreKeyDownEvent?.Invoke(this, e);
        }

    }




    /// <summary>
    /// ArtifexViewerでエラーがあったときのイベントのデータ
    /// </summary>
    public class ErrorNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the message and code reported by ErrorNotifyProc.
        /// </summary>
        public ErrorNotifyEventArgs(string msg, uint code)
        {
            this.Message = msg;
            this.Code = code;
        }

        public ErrorNotifyEventArgs()
        {

        }

        ~ErrorNotifyEventArgs()
        {
            this.Message = null;
        }

        public string? Message { get; set; }

        public uint Code { get; set; }
    }
}
