/*
 * View model behind a document viewer's toolbar. It holds page, zoom, search and outline state for
 * binding and routes the toolbar events. The constructor that is used fixes the viewer type. For
 * the DOCUWORKS type, printing and toolbar buttons go to the wrapped control; every other type
 * prints through a Windows Forms print dialog and a PrintDocument. On that path,
 * preparePrintTarget turns the dialog's range into a page cursor. The PrintDocument events then
 * walk the cursor: OnQueryPageSettings sets each page's orientation, and PrntPgEventHandler draws
 * the page bitmap and advances.
 */
using WpfCommonLib;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace SecureBrowserUserControl
{
    public class FileViewerViewModel : ViewModelBase
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        public static extern int DeleteObject(IntPtr hObject);

        /// <summary>
        /// Set once the four PrintDocument handlers are attached, so later prints reuse pd without
        /// attaching them again. Duplicate handlers would advance the page cursor twice per page.
        /// </summary>
        private bool handlerConfiged;
        private bool printInProgress;
        /// <summary>
        /// Print cursor with two meanings. When printPages is null (all pages),
        /// printCurrentPageOrIdx is a 1-based page number. Otherwise it is a 0-based index into
        /// printPages, whose entries are 1-based page numbers.
        /// </summary>
        private int[] printPages;
        private int printCurrentPageOrIdx;
        private IntPtr hBitmap;
        private Bitmap bitmap;

        private WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;
        
	    // Viwer Model.
	    private WpfCommonLib.FVControl fvControl;
        private JalraRia.DocuWorksControl DViewer = null;

        private System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
        private String FileName = "";
        private String _FilePath = "";

        private int _CurrentPage = 0;
        private String _CurrentPageText = "0";
        private int _NumLoadedPages = 0;
        private float _CurrentZoom = 100;
        private bool _IsLoaded = false;
        private bool _AllowPrint = false;
        private String _SearchText = "";
        private bool _OutlineIsVisible = false;
	    private System.Windows.Visibility _ToolbarVisible;
	    /// <summary>
	    /// Every constructor overwrites this initial value.
	    /// </summary>
	    private FileViewerControl.ViewerType ViewType = FileViewerControl.ViewerType.ARTIFEX;
        

    	/// <summary>
    	/// Selects ARTIFEX_NUI with the toolbar collapsed. No viewer control is held, so PrintPage
    	/// takes the PrintDocument path.
    	/// </summary>
    	public FileViewerViewModel()
	    {
            ViewType = FileViewerControl.ViewerType.ARTIFEX_NUI;
            ToolbarVisible = System.Windows.Visibility.Collapsed ;	// ARTIFEXは非表示にする
            CurrentZoom = 100;
        }

        /// <summary>
        /// Keeps the given control. ToolbarVisible stays at the Visibility default, which is
        /// Visible.
        /// </summary>
        public FileViewerViewModel(WpfCommonLib.FVControl fv)
        {
            ViewType = FileViewerControl.ViewerType.ARTIFEX;
            this.fvControl = fv;
            CurrentZoom = 100;
        }

        /// <summary>
        /// The control is dereferenced immediately to switch its viewer to full screen, so it must
        /// not be null.
        /// </summary>
        public FileViewerViewModel(JalraRia.DocuWorksControl doc)
        {
            ViewType = FileViewerControl.ViewerType.DOCUWORKS;
            ToolbarVisible = System.Windows.Visibility.Collapsed;	// DocuWorksは非表示にする
            this.DViewer = doc;
            DViewer.Viewer.fullscreen = "yes";
            CurrentZoom = 100;
        }

        public string FilePath
        {
            get
            {
                return this._FilePath;
            }
            // Keeps FileName, which appears in log lines, in step with the path. A null or empty
            // path leaves the previous FileName in place.
            set
            {
                this._FilePath = value;

                if (!String.IsNullOrEmpty(value))
                {
                    this.FileName = Path.GetFileName(value);
                }
            }
        }
        public int CurrentPage
        {
            get
            {
                return _CurrentPage;
            }
            set
            {
                // Routes through CurrentPageText so the text and its notification follow.
                // CurrentPage itself raises no change notification, and a page of 0 leaves the
                // text unchanged.
                if (_CurrentPage != value)
                {
                    _CurrentPage = value;
                    CurrentPageText = value.ToString();
                }
            }
        }
        public string CurrentPageText
        {
            get { return _CurrentPageText; }
            // Accepts only positive integers. "12" stores 12 and "007" becomes "7"; "0", "-3" or
            // "abc" keep the previous text; empty clears it. The notification is raised in every
            // case, so a bound box shows the stored text again.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _CurrentPageText = "";
                }
                else
                {
                    int page;

                    if (int.TryParse(value, out page))
                    {
                        if (page > 0)
                        {
                            _CurrentPageText = page.ToString();
                        }
                    }
                }
                OnPropertyChanged("CurrentPageText");
            }
        }
        public int NumLoadedPages
        {
            get
            {
                return _NumLoadedPages;
            }

            set
            {
                if (_NumLoadedPages != value)
                {
                    _NumLoadedPages = value;
                    OnPropertyChanged("NumLoadedPages");
                }
            }
        }
        public float CurrentZoom
        {
            get { return _CurrentZoom; }
            // Rounds to two decimals before comparing, so 99.996 becomes 100 and a tiny float
            // difference raises no notification.
            set
            {
                // バインドが有効なののでInteger で返してくるAPIの場合はRoundを使って小数点以下を消す
                float rnd = (float)Math.Round(value, 2, MidpointRounding.AwayFromZero);
                if (_CurrentZoom != rnd)
                {
                    _CurrentZoom = rnd;
                    OnPropertyChanged("CurrentZoom");
                    OnPropertyChanged("CurrentZoomText");
                }
            }
        }
        public string CurrentZoomText
        {
            get
            {
                // A non-positive zoom displays as 100%. Otherwise the value is truncated, so
                // 150.75 shows 150%.
                if (CurrentZoom <= 0)
                {
                    return "100%";
                }
                return ((int)CurrentZoom).ToString() + "%";
            }
        }
        public bool IsLoaded
        {
            get { return _IsLoaded; }
            // Always notifies, even when the value is unchanged, and also notifies the dependent
            // print and outline enablement properties.
            set
            {
                _IsLoaded = value;
                OnPropertyChanged("IsLoaded");
                OnPropertyChanged("IsPrintEnabled");
                OnPropertyChanged("IsOutlineEnabled");
            }
        }
        public bool AllowPrint
        {
            get { return _AllowPrint; }
            set
            {
                _AllowPrint = value;
                OnPropertyChanged("AllowPrint");
                OnPropertyChanged("IsPrintEnabled");
            }
        }
        public bool IsPrintEnabled
        {
            // Printing is enabled only when a document is loaded and printing is allowed. Both of
            // those setters raise the notification for this property.
            get { return (IsLoaded && AllowPrint); }
        }
        public string SearchText
        {
            get { return this._SearchText; }
            set
            {
                if (_SearchText != value)
                {
                    _SearchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }

        public bool OutlineIsVisible
        {
            get { return _OutlineIsVisible; }
            set
            {
                _OutlineIsVisible = value;
                OnPropertyChanged("OutlineIsVisible");
            }
        }

        public OutLineViewModel ViewOutLines { get; set; }

        /// <summary>
		/// ツールバーの表示設定
		/// </summary>
		public System.Windows.Visibility ToolbarVisible
        {
            get
            {
                return _ToolbarVisible;
            }

            set
            {
                if (_ToolbarVisible != value)
                {
                    _ToolbarVisible = value;
                    OnPropertyChanged("ToolbarVisible");
                }
            }
        }

        //--------------------
        //  Doxuworks Control
        //--------------------

        public void SetToolbarButtonState()
        {
            // button どれかクリックされた場合
            DViewer.Viewer.SetToolBarBtnShow(1, 1);  // For 1 Page

            // 単一ページ表示構成
            DViewer.Viewer.SetToolBarBtnShow(5, 0);  // For 1 Page

            // Outline
            DViewer.Viewer.SetToolBarBtnShow(25, 1);  // For Outline

            // 章入口パネル非表示
            DViewer.Viewer.SetToolBarBtnShow(35, 0);  // For Outline

            // The print button follows AllowPrint at the time of the call. The AllowPrint setter
            // does not rerun this method, so a later change does not reach the button on its own.
            if (AllowPrint)
            {
                DViewer.Viewer.SetToolBarBtnShow(4, 1);  // For print
            }
            else
            {
                 DViewer.Viewer.SetToolBarBtnShow(4, 0);  // For print
            }

            DViewer.Viewer.UpdateToolBarBtn();


        }

        // Button Event Handlers
        public void PrintButtonClick(object sender, RoutedEventArgs e)
        {
            this.PrintPage();
        }

        public void PrevSearchButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void NextSearchButtonClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("NextSearchButtonClick:[{0}][{1}][{2}][{3}][{4}]", FileName, CurrentPage, NumLoadedPages, CurrentZoom, SearchText);
            this.SearchNext();
        }

        public void SearchBoxKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Resets the text to the numeric page when focus leaves, discarding typing that was never
        /// accepted.
        /// </summary>
        public void CurrentPageLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CurrentPageText = CurrentPage.ToString();
        }

        public void PrevPageButtonClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("PrevPageButtonClick:[{0}][{1}][{2}][{3}]", FileName, CurrentPage, NumLoadedPages, CurrentZoom);
            this.GoPreviouPage();
        }

        public void NextPageButtonClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("NextPageButtonClick:[{0}][{1}][{2}][{3}]", FileName, CurrentPage, NumLoadedPages, CurrentZoom);
            this.GoNextPage();
        }

        public void ZoomInButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void ZoomOutButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void FitWidthButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void FitPageButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void ControlPageKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void OutlineButtonClick(object sender, RoutedEventArgs e)
        {
            // Mirrors the toggle's state. An indeterminate (null) IsChecked counts as hidden, and
            // a sender that is not a ToggleButton changes nothing.
            ToggleButton tb = sender as ToggleButton;
            if (tb != null)
            {
                if (tb.IsChecked == true)
                {
                    OutlineIsVisible = true;
                }
                else
                {
                    OutlineIsVisible = false;
                }
            }
        }

        // Utility
        void GoPreviouPage() { }
        void GoNextPage() { }
        void SearchNext() { }

        public void GotoOutlinePage(int index)
        {
        }

        #region Implementation for printing

        bool preparePrintTarget(System.Windows.Forms.PrintDialog pdlg)
        {
            // Rejects ranges that fall outside 1.._NumLoadedPages or run backwards. For example,
            // pages 3 to 5 of 10 give printPages {3,4,5} with the cursor at index 0. Selection or
            // any other range returns false, so printing is skipped.
            if (pdlg.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.AllPages)
            {
                printPages = null;
                printCurrentPageOrIdx = 1;    // 1-based page number
            }
            else if (pdlg.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.SomePages)
            {
                if (pdlg.PrinterSettings.FromPage < 1 || pdlg.PrinterSettings.FromPage > _NumLoadedPages)
                    return false;

                if (pdlg.PrinterSettings.ToPage < 1 || pdlg.PrinterSettings.ToPage > _NumLoadedPages)
                    return false;

                if (pdlg.PrinterSettings.ToPage < pdlg.PrinterSettings.FromPage)
                    return false;

                {
                    int reqSize = pdlg.PrinterSettings.ToPage - pdlg.PrinterSettings.FromPage + 1;
                    printPages = new int[reqSize];
                    for (int i = 0; i < reqSize; ++i)
                    {
                        printPages[i] = pdlg.PrinterSettings.FromPage + i;    // 1-based page number
                    }
                    printCurrentPageOrIdx = 0;    // printPages[0]
                }
            }
            else if (pdlg.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.CurrentPage)
            {
                printPages = new int[1];
                printPages[0] = _CurrentPage;    // 1-based page number
                printCurrentPageOrIdx = 0;       // printPages[0]
                
            }
            else
            {
                return false;
            }

            return true;
        }

        bool morePageToPrint()
        {
            // In all-pages mode printing continues while the 1-based cursor is at most
            // _NumLoadedPages: with 10 pages it stops at 11. In list mode it continues while the
            // index is inside printPages.
            return printPages == null ?
                    printCurrentPageOrIdx <= _NumLoadedPages :
                    printCurrentPageOrIdx < printPages.Length;
        }

        int getPageToPrint()
        {
            // Returns the 1-based page under the cursor, or -1 once past the end. For example,
            // printPages {3,4,5} at index 1 gives 4.
            return printPages == null ?
                    (printCurrentPageOrIdx <= _NumLoadedPages ? printCurrentPageOrIdx : -1) :
                    (printCurrentPageOrIdx < printPages.Length ? printPages[printCurrentPageOrIdx] : -1);
        }

        void getPageImage(int pg)
        {
        }

        private void BgnPrntEventHandler(object sender, PrintEventArgs peaArgs)
        {
            printInProgress = true;
        }

        private void EndPrntEventHandler(object sender, PrintEventArgs peaArgs)
        {
            printInProgress = false;
        }

        private void OnQueryPageSettings(object obj, QueryPageSettingsEventArgs e)
        {
            // Clears the previous page's image first, so a page with no image keeps the default
            // orientation and is printed without stale contents.
            hBitmap = IntPtr.Zero;
            bitmap = null;

            int pg = getPageToPrint();
            if (pg <= 0)
                return;

            getPageImage(pg);

            if (bitmap != null)
            {
                // 印刷概要 2020/01/10 Ver1.2:画像が縦描画の場合、縦での印刷指示が出せるように
                if (bitmap.Height > bitmap.Width)
                {
                    e.PageSettings.Landscape = false;
                }
                else
                {
                    e.PageSettings.Landscape = true;
                }
            }

            return;
        }

        private void PrntPgEventHandler(object sender, PrintPageEventArgs e)
        {
            // A cancelled page ends the job without advancing the cursor.
            if (e.Cancel == true)
            {
                e.HasMorePages = false;
                return;
            }

            if (bitmap != null)
            {
                // Draws from the page origin into the page bounds shrunk by 30 units in each
                // direction, stretching the image to fit. On an 850×1100 page the image fills
                // 820×1070.
                Rectangle reDisplay = new Rectangle(
                    e.PageBounds.Location,
                    new System.Drawing.Size(e.PageBounds.Size.Width - 30, e.PageBounds.Height - 30));
                e.Graphics.DrawImage(bitmap, reDisplay);
                // Disposed right after drawing, so each page image lives only between its
                // QueryPageSettings and PrintPage events.
                bitmap.Dispose();
                bitmap = null;
            }

            // Advances the cursor in either mode and asks for another page only while
            // morePageToPrint holds.
            printCurrentPageOrIdx++;
            e.HasMorePages = morePageToPrint();
        }

        void printDocument()
        {
            // The dialog is bound to pd, so the chosen printer and range end up in pd's printer
            // settings. Closing the dialog without OK, or choosing an invalid range, returns
            // without printing.
            System.Windows.Forms.PrintDialog pdlg = new System.Windows.Forms.PrintDialog();

            pdlg.Document = pd;
            pdlg.AllowCurrentPage = true;
            pdlg.AllowSomePages = true;
            pdlg.UseEXDialog = true;

            if (pdlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            if (!preparePrintTarget(pdlg))
                return;

            if (!handlerConfiged)
            {
                pd.BeginPrint += new PrintEventHandler(BgnPrntEventHandler);
                pd.QueryPageSettings += new QueryPageSettingsEventHandler(OnQueryPageSettings);
                pd.PrintPage += new PrintPageEventHandler(PrntPgEventHandler);
                pd.EndPrint += new PrintEventHandler(EndPrntEventHandler);

                handlerConfiged = true;
            }

            // Runs the BeginPrint, the QueryPageSettings and PrintPage loop, and EndPrint through
            // the handlers attached above.
            pd.Print();

        }

        public void PrintPage()
        {
            // Exceptions from either path are logged with their stack trace and not rethrown, so
            // the user sees no message when printing fails.
            try
            {
                if (ViewType == FileViewerControl.ViewerType.DOCUWORKS)
                {
                    if (DViewer != null)
                    {
                        DViewer.Viewer.PrintWithDialog(); // 印刷を実行
                    }
                }
                else
                {
                    // System.Drawing.Printing.PrintDocument の場合
                    this.printDocument();
                }
            }
            catch (System.Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        #endregion
    }
}
