/*
 * A WPF dialog window with two tabs. On the downloaded-files tab, dgFiles lists download items and
 * stCurrent holds a clickable path of buttons. On the bookmark tab, tvBookmarkTree and dgBookmark
 * show TreeDataViewModel data. Nearly every handler takes the DownloadedFileViewModel from
 * DataContext and passes it either the clicked or selected items or the chosen bookmark. It
 * decides locally only which context-menu entries appear, from the item flags and GrobalInfo
 * settings. Drag-and-drop state is kept in shared fields (dragItem, dragEnterItem,
 * dragEnterTreeViewItem, DropState and the adorners), and the drop result is applied after
 * DragDrop.DoDragDrop returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// FileOpenDialog.xaml 
    /// </summary>
    public partial class FileOpenDialogEx : WindowBase
    {
        #region DllImport

        /// <summary>
        /// WM_SYSCOMMAND with wParam SC_CLOSE is the message WindowBase_Closing sends to each
        /// dialog window whose parent is this window, so that window closes as if its system close
        /// command had been chosen.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_COMMAND = 0x0111;
        private const int WM_CLOSE = 0x0010;
        private const int ID_NO = 7;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// With IntPtr.Zero as parent, FindWindowEx walks top-level windows of the given class one
        /// at a time, starting after hwndChildAfter. WindowBase_Closing calls it repeatedly,
        /// passing back the previous result, until it returns IntPtr.Zero.
        /// </summary>
        [DllImport("user32", SetLastError =true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr windowTitle);

        /// <summary>
        /// WindowBase_Closing uses the returned handle to test whether a window found by
        /// FindWindowEx belongs to this window's own handle.
        /// </summary>
        [DllImport("user32")]
        public extern static IntPtr GetParent(System.IntPtr hWnd);

        /// <summary>
        /// The int wParam and lParam match how it is called here: a system command id and 0.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        #endregion

        #region Fields
        /// <summary>
        /// Shared logger. SetSortDirection and WindowBase_Closing write exception messages and
        /// stack traces to it, and the file drag writes a debug line for each dragged path.
        /// </summary>
        WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;

        /// <summary>
        /// Global settings read throughout: menu labels, upload enable flags, InstallMode,
        /// FileUploadMode, ProhibitedUpload, the two download directories and QaBarGUID.
        /// SetFileZenMemory also serves as the gate that lets only one upload window start.
        /// </summary>
        public WpfCommonLib.GrobalSettingInfo GrobalInfo = WpfCommonLib.GrobalSettingInfo.GetInstance();

        /// <summary>
        /// Both separators are accepted, so "a/b\c" splits into the three segments a, b and c in
        /// CreateCurrentPath.
        /// </summary>
        private string[] delimiter = { "/", "\\" };

        public List<string> ViewerAllowExtList = new List<string>();

        // ********** 従来処理 **********
        public int SortIndex = 1;
        /// <summary>
        /// SortPath and SortDirection, together with SortIndex, form the sort state that
        /// dgFiles_Sorting records and SetSortDirection re-applies to dgFiles. The default is
        /// "SortUpdateDate" descending on column 1. A null SortDirection is treated as descending
        /// in both places where it is read.
        /// </summary>
        public string SortPath = "SortUpdateDate";
        public ListSortDirection? SortDirection = ListSortDirection.Descending;

        /// <summary>
        /// Set only while an upload dialog's ShowDialog is running and reset to null when it
        /// returns. WindowBase_Closing therefore finds it non-null only when this window closes
        /// during an upload.
        /// </summary>
        private UploadProgressWindow UploadWindow;
        #endregion

        /// <summary>
        /// Menu headers can be changed only after InitializeComponent has created the named items.
        /// A null or empty label keeps the header defined in XAML.
        /// </summary>
        public FileOpenDialogEx()
        {
            InitializeComponent();
            // ファイル管理メニュー名称の変更（業種別設定）
            if (!string.IsNullOrEmpty(GrobalInfo.FileZenMenuLabel))
            {
                miDlFilezen.Header = GrobalInfo.FileZenMenuLabel;
            }
            if (!string.IsNullOrEmpty(GrobalInfo.FileZenSMenuLabel))
            {
                miDlFilezenS.Header = GrobalInfo.FileZenSMenuLabel;
            }

        }


        /// <summary>
        /// データグリッドのレイアウト更新
        /// </summary>
        public void UpdateGridLayout()
        {
            // Acts only when stCurrent holds a single child, meaning no path segments are shown,
            // and the grid has more than two columns. Column 1 is measured at Auto and then set
            // back to one star, with a layout pass after each step, so it is re-measured before
            // taking the remaining width. Any exception is ignored.
            try
            {
                // レイアウトのリセットを試験
                if (stCurrent.Children.Count == 1 && dgFiles.Columns != null &&
                    dgFiles.Columns.Count > 2)
                {
                    dgFiles.Columns[1].Width = DataGridLength.Auto;
                    dgFiles.UpdateLayout();
                    dgFiles.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    dgFiles.UpdateLayout();
                }
            }
            catch { }
        }
        /// <summary>
        /// カレントパス作成
        /// </summary>
        /// <param name="path"></param>
        public void CreateCurrentPath(string path)
        {
            // Null or empty returns before ClearCurrentPath, so the path bar keeps the segments it
            // already had.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // ClearCurrentPath keeps child 0, so the new segments are appended after it.
            ClearCurrentPath();
            // RemoveEmptyEntries makes "/a//b/" yield only "a" and "b", so doubled, leading or
            // trailing separators add no empty buttons.
            var splitPath = path.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            // Each segment adds a ">" label and then a button. For "A/B" the children become
            // [first, ">", "A", ">", "B"], so segment buttons sit at even indexes and labels at
            // odd ones, which is what ChangePath and the Backspace handlers rely on.
            foreach (var value in splitPath)
            {
                Label label = new Label();
                label.Content = ">";
                label.IsTabStop = false;
                stCurrent.Children.Add(label);

                Button button = new Button();
                button.Content = value;
                button.Style = (Style)FindResource("PathButtonStyle");
                button.IsTabStop = false;
                // Every segment button routes to ChangePath through PathButton_Click, so clicking
                // a segment navigates to it.
                button.Click += new RoutedEventHandler(PathButton_Click);
                stCurrent.Children.Add(button);
            }

            // Restyling runs only when at least one segment was added. Child 0 gets the normal
            // style if it is a Button, and the last child, always the newest segment button, gets
            // the end style that marks the current folder.
            if (stCurrent.Children.Count > 1)
            {
                // 戻るボタンを非フォーカスのスタイルに変更
                var focusNotButton = stCurrent.Children[0] as Button;
                if (focusNotButton != null)
                {
                    focusNotButton.Style = (Style)FindResource("PathButtonStyle");
                }

                // 末尾のボタンをフォーカスのスタイルに変更
                var focusButton = stCurrent.Children[stCurrent.Children.Count - 1] as Button;
                if (focusButton != null)
                {
                    focusButton.Style = (Style)FindResource("PathButtonStyleEnd");
                }
            }
        }

        /// <summary>
        /// カレントパスクリア
        /// </summary>
        public void ClearCurrentPath()
        {
            // Removes from the end down to index 1, so child 0 always stays. With one child or
            // none, nothing changes.
            if (stCurrent.Children.Count > 1)
            {
                // Iterating backwards keeps the remaining indexes valid after each RemoveAt.
                for (var index = stCurrent.Children.Count - 1; index > 0; index--)
                {
                    stCurrent.Children.RemoveAt(index);
                }
            }
        }

        #region Event Method

        /// <summary>
        /// Hit-tests the current mouse position in the whole window. A double-click whose topmost
        /// visual is an Image does nothing. Otherwise a left double-click opens the DataContext of
        /// the element that raised the event.
        /// </summary>
        private void dgFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = Mouse.GetPosition(this);

            HitTestResult result = VisualTreeHelper.HitTest(this, p); //座標情報からHitTestResutl取得
            if (result != null)
            {
                // 画像要素の場合を除外
                if (!(result.VisualHit is System.Windows.Controls.Image))
                {
                    // Only the left button opens. Right or middle double-clicks fall through with
                    // no action.
                    if (e.ChangedButton == MouseButton.Left)
                    {
                        DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                        if (viewModel != null)
                        {
                            Object data = ((FrameworkElement)sender).DataContext;
                            viewModel.OpenExec(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles keys on a files-grid row: Return opens or extracts, Escape cancels a running
        /// download, Delete removes, and Backspace moves one level up the path. Only Return and
        /// Backspace are marked handled.
        /// </summary>
        private void dgFilesRow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enterキーによるファイルオープン
                DownloadItemViewModel item = ((FrameworkElement)sender).DataContext as DownloadItemViewModel;
                DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                if (item != null && viewModel != null)
                {
                    // Return with several rows selected and a zip entry focused extracts the whole
                    // selection. In every other case, including a single selection, only the row
                    // that received the key is opened.
                    if (dgFiles.SelectedItems != null && dgFiles.SelectedItems.Count > 1 && item.IsZip)
                    {
                        viewModel.ExtracMultitMenuCommandExec(dgFiles.SelectedItems);
                    }
                    else
                    {
                        viewModel.OpenExec(item);
                    }
                }
                // Marked handled so the key stops routing to the grid's own Return handling and to
                // WindowBase_KeyDown.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // ダウンロード中の場合は、ダウンロードのキャンセル
                DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                // Escape acts only on the row's own item, and only while IsDownloading is true.
                // Other rows ignore it and the key keeps routing.
                if (viewModel != null)
                {
                    DownloadItemViewModel item = ((FrameworkElement)sender).DataContext as DownloadItemViewModel;
                    if (item != null && item.IsDownloading)
                    {
                        viewModel.CancelExec(item);
                    }
                }
            }
            else if (e.Key == Key.Delete)
            {
                // With exactly one selected row, or no selection collection, only a completed item
                // that is not a zip entry is deleted. Downloading rows and zip entries are left
                // untouched.
                if (dgFiles.SelectedItems == null || dgFiles.SelectedItems.Count == 1)
                {
                    // ダウンロード完了の場合は、ダウンロードファイルの削除
                    DownloadItemViewModel item = ((FrameworkElement)sender).DataContext as DownloadItemViewModel;
                    if (item != null && item.IsCompleted && !item.IsZip)
                    {
                        DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                        if (viewModel != null)
                        {
                            viewModel.DeleteMenuCommandExec(item);
                        }
                    }
                }
                else
                {
                    // ダウンロード中の場合は、削除不可
                    foreach (var selected in dgFiles.SelectedItems)
                    {
                        // With several rows selected, one downloading item or zip entry anywhere
                        // in the selection aborts the whole delete. The return leaves the handler
                        // before DeleteMultiMenuCommandExec, so nothing at all is deleted.
                        DownloadItemViewModel downloadItem = selected as DownloadItemViewModel;
                        if (downloadItem != null)
                        {
                            if (downloadItem.IsDownloading || downloadItem.IsZip)
                            {
                                return;
                            }
                        }
                    }

                    // ダウンロード完了の場合は、ダウンロードファイルの削除
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    // Reached only after every selected item passed the check above. The whole
                    // selection is handed over in one call.
                    if (viewModel != null)
                    {
                        viewModel.DeleteMultiMenuCommandExec(dgFiles.SelectedItems);
                    }
                }
            }
            else if (e.Key == Key.Back)
            {
                // バックスペースキーによるパスの戻り動作
                if (stCurrent.Children.Count > 1)
                {
                    // Starts at the second-to-last child, which is the ">" label before the
                    // current folder button, and walks back to the first Button. For [R, ">", "A",
                    // ">", "B"] this finds "A" at index 2, so ChangePath navigates to the parent
                    // of B.
                    for (var index = stCurrent.Children.Count - 2; index >= 0; index--)
                    {
                        var button = stCurrent.Children[index] as Button;
                        if (button != null)
                        {
                            ChangePath(button);
                            break;
                        }
                    }
                }

                // Handled so the bubbling event does not also reach WindowBase_KeyDown, which
                // would move up a second level.
                e.Handled = true;
            }
        }

        /// <summary>
        /// パスボタンクリックイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PathButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                ChangePath(button);
            }
        }

        /// <summary>
        /// コンテキストメニューの初期設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Runs for each row before the row menu shows. With at most one selected row, a
            // right-click on a downloading item cancels the menu entirely through e.Handled.
            if (dgFiles.SelectedItems == null || dgFiles.SelectedItems.Count == 1)
            {
                // ダウンロード中の場合はメニューを非表示
                var row = sender as DataGridRow;
                if (row != null)
                {
                    var item = row.DataContext as DownloadItemViewModel;
                    if (item != null)
                    {
                        if (item.IsDownloading)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }

            // メニュー項目の設定
            var menu = FindResource("RowMenu") as ContextMenu;
            // The "RowMenu" resource is adjusted in place before it appears. Every named item gets
            // its Visibility set on each opening, so no state from a previous row carries over for
            // these items.
            if (menu != null)
            {
                foreach (var obj in menu.Items)
                {
                    var menuItem = obj as MenuItem;
                    if (menuItem != null)
                    {
                        // メニュー項目の表示設定
                        if (menuItem.Name == "miOpen" || menuItem.Name == "miRename" || menuItem.Name == "miExtract" ||
                            menuItem.Name == "miDelete" || menuItem.Name == "miFilezen" || menuItem.Name == "miFilezenS" || menuItem.Name == "miArchive")
                        {
                            // The per-item rules below need a DataGridRow sender with a
                            // DownloadItemViewModel. Without one, the menu is cancelled.
                            var row = sender as DataGridRow;
                            if (row == null)
                            {
                                e.Handled = true;
                                return;
                            }
                            DownloadItemViewModel item = null;
                            item = row.DataContext as DownloadItemViewModel;
                            if (item == null)
                            {
                                e.Handled = true;
                                return;
                            }

                            // ごみのファイルがデータグリッドに残っている場合エラーになる為とりあえず回避処理
                            bool isRootZipFile = false;
                            // If reading IsRootZipFile throws for this row's item, the whole menu
                            // is cancelled instead of being shown with only some entries set.
                            try
                            {
                                isRootZipFile = item.IsRootZipFile;
                            }
                            catch
                            {
                                e.Handled = true;
                                return;
                            }

                            // Multi-selection rules. isDir records whether any selected item is a
                            // directory, and visible records whether every selected item is
                            // completed. Both loops stop at the first item that decides the
                            // answer.
                            if (dgFiles.SelectedItems != null && dgFiles.SelectedItems.Count > 1)
                            {
                                bool isDir = false;
                                foreach (var selected in dgFiles.SelectedItems)
                                {
                                    var di = selected as DownloadItemViewModel;
                                    if (di != null && di.IsDirectory)
                                    {
                                        isDir = true;
                                        break;
                                    }
                                }

                                bool visible = true;
                                foreach (var selected in dgFiles.SelectedItems)
                                {
                                    var di = selected as DownloadItemViewModel;
                                    if (di != null && !di.IsCompleted)
                                    {
                                        visible = false;
                                        break;
                                    }

                                }
                                // ファイル管理メニュー名称の変更（業種別設定）
                                if (menuItem.Name == "miFilezen")
                                {
                                    if (!string.IsNullOrEmpty(GrobalInfo.FileZenMenuLabel))
                                    {
                                        menuItem.Header = GrobalInfo.FileZenMenuLabel;
                                    }
                                }
                                else if (menuItem.Name == "miFilezenS")
                                {
                                    if (!string.IsNullOrEmpty(GrobalInfo.FileZenSMenuLabel))
                                    {
                                        menuItem.Header = GrobalInfo.FileZenSMenuLabel;
                                    }
                                }

                                // Uploads need the feature enabled, a completed non-zip clicked
                                // row, no directory in the selection and every item completed.
                                // Archive has the same rules except that directories are allowed.
                                // Example: two completed files plus one completed folder show
                                // Archive only.
                                if (menuItem.Name == "miFilezen" && GrobalInfo.FileZenEnabled && item != null && item.IsCompleted && !item.IsZip && !isDir && visible)
                                {
                                    menuItem.Visibility = Visibility.Visible;
                                }
                                else if (menuItem.Name == "miFilezenS" && GrobalInfo.FileZenSEnabled && item != null && item.IsCompleted && !item.IsZip && !isDir && visible)
                                {
                                    menuItem.Visibility = Visibility.Visible;
                                }
                                else if (menuItem.Name == "miArchive" && item != null && item.IsCompleted && !item.IsZip && visible)
                                {
                                    menuItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    // Every other entry in this group (Open, Rename, Extract,
                                    // Delete, or an upload entry that failed its test) is hidden
                                    // while several rows are selected.
                                    menuItem.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (menuItem.Name == "miOpen" || menuItem.Name == "miRename" ||
                                menuItem.Name == "miDelete" || menuItem.Name == "miFilezen" || menuItem.Name == "miFilezenS" || menuItem.Name == "miArchive")
                            {
                                // Single selection: an incomplete item or a zip entry hides Open,
                                // Rename, Delete, both uploads and Archive. The continue skips the
                                // final Visible assignment for the current entry.
                                if (!item.IsCompleted || item.IsZip)
                                {
                                    menuItem.Visibility = Visibility.Collapsed;
                                    continue;
                                }

                                // ファイル管理メニュー名称の変更（業種別設定）
                                if (menuItem.Name == "miFilezen")
                                {
                                    if (!string.IsNullOrEmpty(GrobalInfo.FileZenMenuLabel))
                                    {
                                        menuItem.Header = GrobalInfo.FileZenMenuLabel;
                                    }
                                }
                                else if (menuItem.Name == "miFilezenS")
                                {
                                    if (!string.IsNullOrEmpty(GrobalInfo.FileZenSMenuLabel))
                                    {
                                        menuItem.Header = GrobalInfo.FileZenSMenuLabel;
                                    }
                                }

                                // ディレクトリの場合は対象外
                                if (menuItem.Name == "miFilezen")
                                {
                                    // An upload entry is hidden when its feature is off or the
                                    // item is a directory. Open, Rename, Delete and Archive stay
                                    // visible for directories.
                                    if (!GrobalInfo.FileZenEnabled || item.IsDirectory)
                                    {
                                        menuItem.Visibility = Visibility.Collapsed;
                                        continue;
                                    }
                                }

                                // ディレクトリの場合は対象外
                                if (menuItem.Name == "miFilezenS")
                                {
                                    if (!GrobalInfo.FileZenSEnabled || item.IsDirectory)
                                    {
                                        menuItem.Visibility = Visibility.Collapsed;
                                        continue;
                                    }
                                }

                                menuItem.Visibility = Visibility.Visible;
                            }
                            else if (menuItem.Name == "miExtract")
                            {
                                // Extract appears only for completed items that are a root zip
                                // file or an entry inside a zip.
                                if (item.IsCompleted)
                                {
                                    if (item.IsRootZipFile || item.IsZip)
                                    {
                                        menuItem.Visibility = Visibility.Visible;
                                        continue;
                                    }
                                }
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                        else if (menuItem.Name == "miMultiDelete")
                        {
                            // Shown and enabled by default only when more than one row is
                            // selected. The loop stops at the first zip entry, which hides the
                            // entry, or the first downloading item, which disables it. So
                            // whichever comes first in the selection decides the result.
                            menuItem.Visibility = Visibility.Visible;
                            if (dgFiles.SelectedItems != null && dgFiles.SelectedItems.Count > 1)
                            {
                                menuItem.IsEnabled = true;
                                foreach (var selected in dgFiles.SelectedItems)
                                {
                                    var item = selected as DownloadItemViewModel;
                                    if (item != null)
                                    {
                                        if (item.IsZip)
                                        {
                                            menuItem.Visibility = Visibility.Collapsed;
                                            break;
                                        }
                                        else if (item.IsDownloading)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }
                                    }

                                }
                            }
                            else
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                        else if (menuItem.Name == "miMultiExtract")
                        {
                            // Shown only when more than one row is selected and every selected
                            // DownloadItemViewModel is a zip entry. The first non-zip item hides
                            // it.
                            if (dgFiles.SelectedItems != null && dgFiles.SelectedItems.Count > 1)
                            {
                                menuItem.Visibility = Visibility.Visible;
                                foreach (var selected in dgFiles.SelectedItems)
                                {
                                    var item = selected as DownloadItemViewModel;
                                    if (item != null)
                                    {
                                        if (!item.IsZip)
                                        {
                                            menuItem.Visibility = Visibility.Collapsed;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        // The row buttons, the bookmark tree and the order buttons go to the view model.
        private void OpenButtonClick(object sender, RoutedEventArgs e) => (DataContext as DownloadedFileViewModel)?.OpenButtonClick(sender, e);

        private void CancelButtonClick(object sender, RoutedEventArgs e) => (DataContext as DownloadedFileViewModel)?.CancelButtonClick(sender, e);

        private void BookmarkSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => (DataContext as DownloadedFileViewModel)?.BookmarkSelectedItemChanged(sender, e);

        private void UpButtonClick(object sender, RoutedEventArgs e) => (DataContext as DownloadedFileViewModel)?.UpButtonClick(sender, e);

        private void DownButtonClick(object sender, RoutedEventArgs e) => (DataContext as DownloadedFileViewModel)?.DownButtonClick(sender, e);

        /// <summary>
        /// These handlers act on dgFiles.SelectedItem, the first selected row. The miOpen_Click
        /// family further down instead uses the DataContext of the clicked menu item.
        /// </summary>
        private void miDlCancel_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null && dgFiles.SelectedItem != null)
            {
                DownloadItemViewModel item = dgFiles.SelectedItem as DownloadItemViewModel;
                if (item != null)
                {
                    viewModel.CancelExec(item);
                }
            }
        }

        private void miDlOpen_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null && dgFiles.SelectedItem != null)
            {
                DownloadItemViewModel item = dgFiles.SelectedItem as DownloadItemViewModel;
                if (item != null)
                {
                    viewModel.OpenExec(item);
                }
            }
        }

        private void miDlRename_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null && dgFiles.SelectedItem != null)
            {
                DownloadItemViewModel item = dgFiles.SelectedItem as DownloadItemViewModel;
                if (item != null)
                {
                    viewModel.RenameMenuCommandExec(item);
                }
            }
        }

        private void miDLDelete_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            // Needs both a selected item and the selection collection. With more than one row
            // selected, the multi-delete path receives them all.
            if (viewModel != null && dgFiles.SelectedItem != null && dgFiles.SelectedItems != null)
            {
                // 複数選択時は複数選択時のロジックで処理
                if (dgFiles.SelectedItems.Count > 1)
                {
                    viewModel.DeleteMultiMenuCommandExec(dgFiles.SelectedItems);
                }
                else
                {

                    DownloadItemViewModel item = dgFiles.SelectedItem as DownloadItemViewModel;
                    if (item != null)
                    {
                        viewModel.DeleteMenuCommandExec(item);
                    }
                }
            }
        }

        private void miDLArchive_Click(object sender, RoutedEventArgs e)
        {
            // Archive always receives the whole selection, whether it holds one row or many.
            if (dgFiles.SelectedItems != null)
            {
                DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                if (viewModel != null)
                {
                    viewModel.ArchiveMenuCommandExec(dgFiles.SelectedItems);
                }
            }
        }

        private void miDlExtract_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            // Same split as delete: several rows go to the multi-extract call, and one row goes to
            // the single-item extract.
            if (viewModel != null && dgFiles.SelectedItem != null && dgFiles.SelectedItems != null)
            {
                if (dgFiles.SelectedItems.Count > 1)
                {
                    viewModel.ExtracMultitMenuCommandExec(dgFiles.SelectedItems);
                }
                else
                {
                    DownloadItemViewModel item = dgFiles.SelectedItem as DownloadItemViewModel;
                    if (item != null)
                    {
                        viewModel.ExtractMenuCommandExec(item);
                    }
                }
            }
        }
        /// <summary>
        /// The item comes from the menu item's DataContext rather than from the grid selection, so
        /// the row the menu was built for is the one acted on.
        /// </summary>
        private void miOpen_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                DownloadItemViewModel item = menuItem.DataContext as DownloadItemViewModel;
                if (item != null)
                {
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    if (viewModel != null)
                    {
                        viewModel.OpenExec(item);
                    }
                }
            }
        }

        private void miRename_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                DownloadItemViewModel item = menuItem.DataContext as DownloadItemViewModel;
                if (item != null)
                {
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    if (viewModel != null)
                    {
                        viewModel.RenameMenuCommandExec(item);
                    }
                }
            }
        }

        private void miDelete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                DownloadItemViewModel item = menuItem.DataContext as DownloadItemViewModel;
                if (item != null)
                {
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    if (viewModel != null)
                    {
                        viewModel.DeleteMenuCommandExec(item);
                    }
                }
            }
        }
        private void miExtract_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                DownloadItemViewModel item = menuItem.DataContext as DownloadItemViewModel;
                if (item != null)
                {
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    if (viewModel != null)
                    {
                        viewModel.ExtractMenuCommandExec(item);
                    }
                }
            }
        }
        /// <summary>
        /// Collects FilePath from every selected DownloadItemViewModel. With no such items, no
        /// window opens.
        /// </summary>
        private void MiFilezen_Click(object sender, RoutedEventArgs e)
        {
            if (dgFiles.SelectedItems != null)
            {
                List<string> fileList = new List<string>();
                foreach (var selected in dgFiles.SelectedItems)
                {
                    var downloadItem = selected as DownloadItemViewModel;
                    if (downloadItem != null)
                    {
                        fileList.Add(downloadItem.FilePath);
                    }
                }

                if (fileList.Count > 0)
                {
                    // When SetFileZenMemory returns false, the msgAlreadyUploading error is shown
                    // and no upload starts. Both upload targets go through this same gate.
                    if (!GrobalInfo.SetFileZenMemory())
                    {
                        MessageBox.Show(this, SecureBrowserUserControl.Properties.Resources.msgAlreadyUploading,
                            SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // The upload window is modal, centered on this window and owned by it. The
                    // field holds it only while ShowDialog runs, which lets WindowBase_Closing
                    // force it closed during an upload.
                    UploadWindow = new UploadProgressWindow(fileList, UploadSite.FileZen);
                    UploadWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    UploadWindow.Owner = this;
                    UploadWindow.ShowDialog();
                    UploadWindow = null;
                }
            }
        }

        /// <summary>
        /// Same flow as MiFilezen_Click but with UploadSite.FileZenSN as the target, and the same
        /// SetFileZenMemory gate.
        /// </summary>
        private void MiFilezenS_Click(object sender, RoutedEventArgs e)
        {
            if (dgFiles.SelectedItems != null)
            {
                List<string> fileList = new List<string>();
                foreach (var selected in dgFiles.SelectedItems)
                {
                    var downloadItem = selected as DownloadItemViewModel;
                    if (downloadItem != null)
                    {
                        fileList.Add(downloadItem.FilePath);
                    }
                }

                if (fileList.Count > 0)
                {
                    if (!GrobalInfo.SetFileZenMemory())
                    {
                        MessageBox.Show(this, SecureBrowserUserControl.Properties.Resources.msgAlreadyUploading,
                            SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    UploadWindow = new UploadProgressWindow(fileList, UploadSite.FileZenSN);
                    UploadWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    UploadWindow.Owner = this;
                    UploadWindow.ShowDialog();
                    UploadWindow = null;
                }
            }
        }
        /// <summary>
        /// Does nothing unless more than one row is selected. A single row is deleted through the
        /// single-item handlers instead.
        /// </summary>
        private void miMultiDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dgFiles.SelectedItems != null)
            {
                if (dgFiles.SelectedItems.Count > 1)
                {
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    if (viewModel != null)
                    {
                        viewModel.DeleteMultiMenuCommandExec(dgFiles.SelectedItems);
                    }
                }
            }
        }
        /// <summary>
        /// Like miMultiDelete_Click, acts only for more than one selected row.
        /// </summary>
        private void miMultiExtract_Click(object sender, RoutedEventArgs e)
        {
            if (dgFiles.SelectedItems != null)
            {
                if (dgFiles.SelectedItems.Count > 1)
                {
                    DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                    if (viewModel != null)
                    {
                        viewModel.ExtracMultitMenuCommandExec(dgFiles.SelectedItems);
                    }
                }
            }
        }

        private void miArchive_Click(object sender, RoutedEventArgs e)
        {
            if (dgFiles.SelectedItems != null)
            {
                DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                if (viewModel != null)
                {
                    viewModel.ArchiveMenuCommandExec(dgFiles.SelectedItems);
                }
            }
        }

        /// <summary>
        /// A button inside a MenuItem's template toggles that item's submenu and sets a fade
        /// animation on its "PART_Popup".
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                var menuItem = WpfCommonLib.SysUtil.FindParent<MenuItem>(button);
                if (menuItem != null)
                {
                    menuItem.IsSubmenuOpen = !menuItem.IsSubmenuOpen;
                    // The popup part is looked up in the MenuItem's template. If the template has
                    // no such part, only the open state changes.
                    var popup = menuItem.Template.FindName("PART_Popup", menuItem) as Popup;
                    if (popup != null)
                    {
                        popup.PopupAnimation = PopupAnimation.Fade;
                    }

                    // フォーカスが残る場合があるのでサブメニューオープンの時はフォーカスを与えられるようにする・・・
                    if (menuItem.IsSubmenuOpen)
                    {
                        // Focus moves to the MenuItem only when the submenu has just opened, so
                        // keyboard input goes to the menu and not to whatever held focus before.
                        menuItem.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the IME state captured in miMenu_SubmenuOpened and put back in
        /// miMenu_SubmenuClosed. If the menu closes without having opened, the field's default
        /// value is what gets restored.
        /// </summary>
        System.Windows.Input.InputMethodState BackupImeState;
        private void miMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null)
            {
                // The IME is switched off while the submenu is open, after the current state has
                // been saved so the close handler can restore it.
                BackupImeState = System.Windows.Input.InputMethod.Current.ImeState;
                System.Windows.Input.InputMethod.Current.ImeState = System.Windows.Input.InputMethodState.Off;

                // Tab 0 is the downloaded-files tab, so the file entries are configured from
                // dgFiles. Any other tab hides them and configures the bookmark entries instead.
                if (tcMainTab.SelectedIndex == 0)
                {
                    if (dgFiles.SelectedItems == null)
                    {
                        menu.IsSubmenuOpen = false;
                        return;
                    }

                    // One selected row: an incomplete item closes the submenu at once. A zip entry
                    // hides Open, Rename, Delete, both uploads and Archive. Any other item shows
                    // and enables them, except that both uploads are hidden for directories.
                    if (dgFiles.SelectedItems.Count == 1)
                    {
                        DownloadItemViewModel item = dgFiles.SelectedItem as DownloadItemViewModel;
                        // ごみのファイルがデータグリッドに残っている場合エラーになる為とりあえず回避処理
                        bool isRootZipFile = false;
                        // If reading IsRootZipFile throws, the submenu is closed instead of being
                        // shown half-configured.
                        try
                        {
                            isRootZipFile = item.IsRootZipFile;
                        }
                        catch
                        {
                            menu.IsSubmenuOpen = false;
                            return;
                        }
                        if (item != null)
                        {
                            if (!item.IsCompleted)
                            {
                                menu.IsSubmenuOpen = false;
                                return;
                            }

                            // Only visibility is changed for zip entries. IsEnabled keeps whatever
                            // a previous opening set, which is harmless while the entries are
                            // collapsed.
                            if (item.IsZip)
                            {
                                miDlOpen.Visibility = Visibility.Collapsed;
                                miDlRename.Visibility = Visibility.Collapsed;
                                miDLDelete.Visibility = Visibility.Collapsed;
                                miDlFilezen.Visibility = Visibility.Collapsed;
                                miDlFilezenS.Visibility = Visibility.Collapsed;
                                miDLArchive.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                miDlOpen.IsEnabled = true;
                                miDlRename.IsEnabled = true;
                                miDLDelete.IsEnabled = true;
                                miDLArchive.IsEnabled = true;
                                miDlOpen.Visibility = Visibility.Visible;
                                miDlRename.Visibility = Visibility.Visible;
                                miDLDelete.Visibility = Visibility.Visible;
                                miDLArchive.Visibility = Visibility.Visible;
                                if (!item.IsDirectory)
                                {
                                    miDlFilezen.IsEnabled = true;
                                    miDlFilezenS.IsEnabled = true;
                                    miDlFilezen.Visibility = Visibility.Visible;
                                    miDlFilezenS.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    miDlFilezen.IsEnabled = false;
                                    miDlFilezenS.IsEnabled = false;
                                    miDlFilezen.Visibility = Visibility.Collapsed;
                                    miDlFilezenS.Visibility = Visibility.Collapsed;
                                }
                            }

                            // Extract is governed separately: shown for zip entries and root zip
                            // files, hidden for everything else.
                            if (item.IsZip || item.IsRootZipFile)
                            {
                                miDlExtract.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                miDlExtract.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            miDlOpen.IsEnabled = false;
                            miDlRename.IsEnabled = false;
                            miDLDelete.IsEnabled = false;
                            miDlFilezen.IsEnabled = false;
                            miDlFilezenS.IsEnabled = false;
                            miDLArchive.IsEnabled = false;
                            miDlOpen.Visibility = Visibility.Visible;
                            miDlRename.Visibility = Visibility.Visible;
                            miDLDelete.Visibility = Visibility.Visible;
                            miDlExtract.Visibility = Visibility.Collapsed;
                            miDlFilezen.Visibility = Visibility.Visible;
                            miDlFilezenS.Visibility = Visibility.Visible;
                            miDLArchive.Visibility = Visibility.Visible;
                        }

                        // The global enable flags are applied last, so they override any Visible
                        // set above.
                        if (!GrobalInfo.FileZenEnabled)
                        {
                            miDlFilezen.Visibility = Visibility.Collapsed;
                        }

                        if (!GrobalInfo.FileZenSEnabled)
                        {
                            miDlFilezenS.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (dgFiles.SelectedItems.Count > 1)
                    {
                        // Several rows selected. The checks run in priority order, and the first
                        // matching case sets every entry: any incomplete item, then any zip entry,
                        // then any directory, then plain completed files.
                        if (dgFiles.SelectedItems == null || dgFiles.SelectedItems.Count == 0)
                        {
                            menu.IsSubmenuOpen = false;
                            return;
                        }
                        else
                        {
                            var visible = false;
                            foreach (var selected in dgFiles.SelectedItems)
                            {
                                var item = selected as DownloadItemViewModel;
                                if (item != null && !item.IsCompleted)
                                {
                                    visible = true;
                                    break;
                                }

                            }

                            // At least one selected item is incomplete: only Delete is shown, and
                            // it is disabled.
                            if (visible)
                            {
                                miDLDelete.IsEnabled = false;
                                miDlOpen.Visibility = Visibility.Collapsed;
                                miDlRename.Visibility = Visibility.Collapsed;
                                miDLDelete.Visibility = Visibility.Visible;
                                miDlExtract.Visibility = Visibility.Collapsed;
                                miDlFilezen.Visibility = Visibility.Collapsed;
                                miDlFilezenS.Visibility = Visibility.Collapsed;
                                miDLArchive.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                visible = false;
                                foreach (var selected in dgFiles.SelectedItems)
                                {
                                    var item = selected as DownloadItemViewModel;
                                    if (item != null && item.IsZip)
                                    {
                                        visible = true;
                                        break;
                                    }

                                }

                                // All are completed and at least one is a zip entry: only Extract
                                // is shown.
                                if (visible)
                                {
                                    miDlOpen.Visibility = Visibility.Collapsed;
                                    miDlRename.Visibility = Visibility.Collapsed;
                                    miDLDelete.Visibility = Visibility.Collapsed;
                                    miDlExtract.Visibility = Visibility.Visible;
                                    miDlFilezen.Visibility = Visibility.Collapsed;
                                    miDlFilezenS.Visibility = Visibility.Collapsed;
                                    miDLArchive.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    visible = false;
                                    foreach (var selected in dgFiles.SelectedItems)
                                    {
                                        var item = selected as DownloadItemViewModel;
                                        if (item != null && item.IsDirectory)
                                        {
                                            visible = true;
                                            break;
                                        }
                                    }

                                    // All are completed, none is a zip entry, and at least one is
                                    // a directory: Delete and Archive are shown, and uploads are
                                    // hidden because directories cannot be uploaded.
                                    if (visible)
                                    {
                                        miDlOpen.Visibility = Visibility.Collapsed;
                                        miDlRename.Visibility = Visibility.Collapsed;
                                        miDLDelete.Visibility = Visibility.Visible;
                                        miDlFilezen.Visibility = Visibility.Collapsed;
                                        miDlFilezenS.Visibility = Visibility.Collapsed;
                                        miDlExtract.Visibility = Visibility.Collapsed;
                                        miDLArchive.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        // Only completed plain files are selected: Delete, both
                                        // uploads and Archive are enabled and shown, and Open,
                                        // Rename and Extract are hidden.
                                        miDLDelete.IsEnabled = true;
                                        miDlFilezen.IsEnabled = true;
                                        miDlFilezenS.IsEnabled = true;
                                        miDlOpen.Visibility = Visibility.Collapsed;
                                        miDlRename.Visibility = Visibility.Collapsed;
                                        miDLDelete.Visibility = Visibility.Visible;
                                        miDlExtract.Visibility = Visibility.Collapsed;
                                        miDlFilezen.Visibility = Visibility.Visible;
                                        miDlFilezenS.Visibility = Visibility.Visible;
                                        miDLArchive.Visibility = Visibility.Visible;
                                    }
                                }
                            }

                        }

                        if (!GrobalInfo.FileZenEnabled)
                        {
                            miDlFilezen.Visibility = Visibility.Collapsed;
                        }

                        if (!GrobalInfo.FileZenSEnabled)
                        {
                            miDlFilezenS.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // An empty selection closes the submenu.
                        menu.IsSubmenuOpen = false;
                        return;
                    }
                }
                else
                {
                    // Bookmark tab: every file entry is hidden before the bookmark entries are
                    // set.
                    miDlOpen.Visibility = Visibility.Collapsed;
                    miDlRename.Visibility = Visibility.Collapsed;
                    miDLDelete.Visibility = Visibility.Collapsed;
                    miDlExtract.Visibility = Visibility.Collapsed;
                    miDlFilezen.Visibility = Visibility.Collapsed;
                    miDlFilezenS.Visibility = Visibility.Collapsed;
                    miDLArchive.Visibility = Visibility.Collapsed;

                    TreeDataViewModel selectedData = null;
                    // The bookmark source follows keyboard focus. If neither control has focus, or
                    // the tree has it, the tree's selection is used. Only when the grid has focus
                    // is the grid's selection used. miBookmarkEdit_Click and miBookmarkDel_Click
                    // apply the same rule.
                    if (!tvBookmarkTree.IsKeyboardFocusWithin && !dgBookmark.IsKeyboardFocusWithin)
                    {
                        selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                    }
                    else if(tvBookmarkTree.IsKeyboardFocusWithin)
                    {
                        selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                    }
                    else if (dgBookmark.IsKeyboardFocusWithin)
                    {
                        selectedData = dgBookmark.SelectedItem as TreeDataViewModel;
                    }

                    if (selectedData != null)
                    {
                        // New folder is judged on the tree's selected node even when selectedData
                        // came from the grid. It is enabled only below Level 9: Level 8 allows it,
                        // and Level 9 does not.
                        TreeDataViewModel curData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                        if (curData != null)
                        {
                            this.miNewDir.IsEnabled = curData.Level < 9;
                        }

                        // Edit and delete follow IsEditable of the item the focus rule chose.
                        this.miBookmarkEdit.IsEnabled = selectedData.IsEditable;
                        this.miBookmarkDel.IsEnabled = selectedData.IsEditable;
                    }
                }
            }
        }
        private void miMenu_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            // Restores the IME state saved when the submenu opened.
            System.Windows.Input.InputMethod.Current.ImeState = BackupImeState;
        }
        #endregion

        #region protected method

        protected override void OnClosing(CancelEventArgs e)
        {
            // Window.OnClosing raises the Closing event, so WindowBase_Closing runs inside this
            // call, before the sort descriptions are cleared.
            base.OnClosing(e);

            // Clearing happens even if a Closing handler cancelled the close. Any exception from
            // clearing is ignored.
            try
            {
                // データグリッドの状態が最小化した時の値を取らないので先にクリアしておく
                this.dgFiles.Items.SortDescriptions.Clear();
            }
            catch { }
        }
        #endregion

        #region Funcuntion

        /// <summary>
        /// Navigates to the folder of a clicked path button by joining the contents of all Buttons
        /// from child 0 up to and including it, each followed by "/". Labels are skipped. Example:
        /// [R, "&gt;", "A", "&gt;", "B"] with "A" clicked (index 2) gives "R/A/".
        /// </summary>
        private void ChangePath(Button btn)
        {
            // 指定ボタンのパスまで戻る
            var index = stCurrent.Children.IndexOf(btn);
            // The last child is the current folder, so clicking it, or a button not in stCurrent
            // (index -1), does nothing.
            if (index >= 0 && index < stCurrent.Children.Count - 1)
            {
                var path = "";
                for (var i = 0; i < index + 1; i++)
                {
                    var button = stCurrent.Children[i] as Button;
                    if (button != null)
                    {
                        // A button with null Content still adds "/", so the path keeps one
                        // separator for each button.
                        path += button.Content?.ToString() + "/";
                    }
                }

                // DataContextの更新
                var viewModel = DataContext as DownloadedFileViewModel;
                if (viewModel != null)
                {
                    // The new path goes to the view model. Without a DownloadedFileViewModel,
                    // nothing navigates and no style changes.
                    viewModel.SetCurrentView(path);
                    // Going back to child 0 restyles it as the current-folder end button.
                    if (index == 0)
                    {
                        // ルートの場合は末尾のスタイルにする
                        btn.Style = (Style)FindResource("PathButtonStyleEnd");
                    }
                }
            }
        }
        #endregion

        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            // Backspace anywhere in the window navigates up one level, using the same backward
            // scan as dgFilesRow_KeyDown. Rows mark Backspace as handled, so one press from a row
            // moves up only one level.
            if (e.Key == Key.Back)
            {
                // バックスペースキーによるパスの戻り動作
                if (stCurrent.Children.Count > 1)
                {
                    for (var index = stCurrent.Children.Count - 2; index >= 0; index--)
                    {
                        var button = stCurrent.Children[index] as Button;
                        if (button != null)
                        {
                            ChangePath(button);
                            break;
                        }
                    }
                }
            }
        }

        public void SetSortDirection()
        {
            // Applies SortPath, SortDirection and SortIndex to dgFiles. It needs at least one
            // column, since it indexes Columns directly.
            if (dgFiles.Columns != null && dgFiles.Columns.Count > 0)
            {
                try
                {
                    // If SortIndex is outside Columns, this line throws before any sort
                    // description is cleared, and the catch below logs it.
                    DataGridColumn column = dgFiles.Columns[SortIndex];
                    dgFiles.Items.SortDescriptions.Clear();

                    // Exactly one sort description is kept: on SortPath, with a null direction
                    // treated as descending.
                    if (SortDirection == null)
                    {
                        dgFiles.Items.SortDescriptions.Add(new SortDescription(
                                     SortPath, ListSortDirection.Descending));
                    }
                    else
                    {
                        dgFiles.Items.SortDescriptions.Add(new SortDescription(
                            SortPath, SortDirection.Value));
                    }

                    // Every column's arrow is cleared first, so only the column at SortIndex shows
                    // a sort arrow afterwards.
                    foreach (DataGridColumn clm in dgFiles.Columns)
                    {
                        clm.SortDirection = null;
                    }

                    if (SortDirection == null)
                    {
                        column.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        column.SortDirection = SortDirection;
                    }

                    // Refresh makes the items view re-sort with the new description.
                    this.dgFiles.Items.Refresh();
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the window keeps whatever grid state it had
                    // reached.
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored sort is applied when the window loads, before the first row is selected
            // below.
            SetSortDirection();

            // 履歴管理の場合の表示
            if (tvBookmarkTree.Visibility == Visibility.Visible)
            {
                // If the history tree is visible, its first root node is expanded. Before
                // containers are generated, ContainerFromIndex returns null and nothing expands.
                var item = tvBookmarkTree.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                if (item != null)
                {
                    item.IsExpanded = true;
                }
                
            }

            //ダウンロードファイルモードの場合は一番上を選択状態で開く
            if (tcMainTab.SelectedIndex == 0 && dgFiles.Items != null && dgFiles.Items.Count > 0 && dgFiles.SelectedItem == null)
            {
                // On the files tab, with rows present and none selected, the first row is selected
                // so keyboard actions have a target.
                dgFiles.SelectedItem = dgFiles.Items[0];
            }

            // Topmost is switched off once loading has finished.
            Topmost = false;
        }

        /// <summary>
        /// Records the column and the new direction without setting e.Handled, so the DataGrid
        /// still performs its own sort while this state follows it for SetSortDirection.
        /// </summary>
        private void dgFiles_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // ソート名を取得
            SortIndex = e.Column.DisplayIndex;
            // SortIndex holds the column's DisplayIndex, and SetSortDirection uses it as an index
            // into Columns.
            SortPath = e.Column.SortMemberPath;

            // ソート方向を反転する
            if (e.Column.SortDirection == null ||
                e.Column.SortDirection == ListSortDirection.Descending)
            {
                // The toggle follows the column's current arrow. None or Descending becomes
                // Ascending, and Ascending becomes Descending.
                SortDirection = ListSortDirection.Ascending;
            }
            else
            {
                SortDirection = ListSortDirection.Descending;
            }
        }

        /// <summary>
        /// Any press on the bookmark tree switches to tab 1.
        /// </summary>
        private void tvBookmarkTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // タブを履歴管理に切り替える
            if (tcMainTab.SelectedIndex != 1)
            {
                tcMainTab.SelectedIndex = 1;
            }

            // 右クリックメニュー表示時の場合は何もしない
            if (tcMainTab.SelectedIndex == 1 && e.RightButton == MouseButtonState.Pressed)
            {
                // 履歴管理選択済みのものを解除する
                TreeDataViewModel td = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                // On a right-button press, the previously selected node is deselected first.
                // Preview handlers run before tvBookmarkTreeItem_MouseRightButtonDown, which then
                // selects the node under the cursor.
                if (td != null)
                {
                    td.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Pressing a tab header deselects the tree's selected bookmark node, if any.
        /// </summary>
        private void TabItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 履歴管理選択済みのものを解除する
            if (tvBookmarkTree.SelectedItem != null)
            {
                TreeDataViewModel td = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                if (td != null)
                {
                    td.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Switching to tab 0 deselects the tree node, so bookmark commands have no stale target.
        /// </summary>
        private void tcMainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ダウンロードファイルに遷移するときは、履歴管理の選択されたアイテムを解除する
            if (tcMainTab.SelectedIndex == 0 && tvBookmarkTree.SelectedItem != null)
            {
                TreeDataViewModel td = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                if (td != null)
                {
                    td.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Teardown order: stop tab-change handling, force-close any running upload window, let the
        /// view model release bookmark state and its child windows, close dialog windows parented
        /// to this one, then reactivate the owner.
        /// </summary>
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            // From here on, tab changes no longer reach tcMainTab_SelectionChanged.
            tcMainTab.SelectionChanged -= tcMainTab_SelectionChanged;

            // The upload window closes its own children first, then isForceClose is set before
            // Close.
            if (UploadWindow != null)
            {
                UploadWindow.CloseChildWindow();
                UploadWindow.isForceClose = true;
                UploadWindow.Close();
                UploadWindow = null;
            }

            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                viewModel.ClearBookmarkDataState();
                viewModel.CloseChildWindow();
            }

            //Alertが残っていたら閉じる
            try
            {
                // If this window has no HwndSource, parent stays IntPtr.Zero. Because the test
                // below requires a non-zero parent, no window is closed in that case.
                IntPtr window = IntPtr.Zero;
                IntPtr parent = System.IntPtr.Zero;
                var src = PresentationSource.FromVisual(this) as HwndSource;
                if (src != null)
                {
                    parent = src.Handle;
                }
                // Each pass continues the enumeration after the previous result. When FindWindowEx
                // returns zero, GetParent of zero yields zero, so the final pass sends nothing and
                // the loop ends.
                do
                {
                    window = FindWindowEx(IntPtr.Zero, window, "#32770", IntPtr.Zero);
                    IntPtr p = GetParent(window);
                    // Only dialogs whose parent is exactly this window's handle are closed.
                    // Dialogs of other windows are left open.
                    if (p != IntPtr.Zero && p == parent)
                    {
                        SendMessage(window, WM_SYSCOMMAND, SC_CLOSE, 0);
                    }
                }
                while (window != IntPtr.Zero);
            }
            catch(Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
            // Control returns to the owner window after this one is closed.
            if (Owner != null)
            {
                Owner.Activate();
            }
        }

        private void miCreateDir_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                var selectedItem = dgBookmark.SelectedItem as TreeDataViewModel;
                // A grid row that is selected and enabled is used as the parent for the new
                // folder. Otherwise the tree's selected node is used. If neither applies, nothing
                // is created.
                if (selectedItem != null && selectedItem.IsEnabled)
                {
                    viewModel.CreateNewDirectory(selectedItem);
                }
                else
                {
                    selectedItem = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                    if (selectedItem != null)
                    {
                        viewModel.CreateNewDirectory(selectedItem);
                    }

                }
            }
        }

        /// <summary>
        /// Tree context menu version: always uses the tree's selected node.
        /// </summary>
        private void miCreateDirTree_Click(object sender, RoutedEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                var selectedItem = tvBookmarkTree.SelectedItem as TreeDataViewModel;
                if (selectedItem != null)
                {
                    viewModel.CreateNewDirectory(selectedItem);
                }
            }

        }

        private void miBookmarkEdit_Click(object sender, RoutedEventArgs e)
        {
            TreeDataViewModel selectedData = null;
            // The source is chosen by keyboard focus with the same rule as miMenu_SubmenuOpened,
            // so the enabled state and the action refer to the same item.
            if (!tvBookmarkTree.IsKeyboardFocusWithin && !dgBookmark.IsKeyboardFocusWithin)
            {
                selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            }
            else if (tvBookmarkTree.IsKeyboardFocusWithin)
            {
                selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            }
            else if (dgBookmark.IsKeyboardFocusWithin)
            {
                selectedData = dgBookmark.SelectedItem as TreeDataViewModel;
            }

            if (selectedData != null)
            {
                EditBookmarkdata(selectedData);
            }
        }
        /// <summary>
        /// Row-menu edit: always uses the grid's selected bookmark.
        /// </summary>
        private void miEdit_Click(object sender, RoutedEventArgs e)
        {
            var selectedData = dgBookmark.SelectedItem as TreeDataViewModel;
            if (selectedData != null)
            {
                EditBookmarkdata(selectedData);
            }
        }

        /// <summary>
        /// Tree-menu edit: always uses the tree's selected node.
        /// </summary>
        private void miEditTree_Click(object sender, RoutedEventArgs e)
        {
            var selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            if (selectedData != null)
            {
                EditBookmarkdata(selectedData);
            }
        }

        /// <summary>
        /// All edit entry points meet here. Without a DownloadedFileViewModel, nothing happens.
        /// </summary>
        private void EditBookmarkdata(TreeDataViewModel data)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                viewModel.EditBookmarkdata(data);
            }
        }

        /// <summary>
        /// Delete from the main menu uses the same focus rule as miBookmarkEdit_Click.
        /// </summary>
        private void miBookmarkDel_Click(object sender, RoutedEventArgs e)
        {
            TreeDataViewModel selectedData = null;
            if (!tvBookmarkTree.IsKeyboardFocusWithin && !dgBookmark.IsKeyboardFocusWithin)
            {
                selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            }
            else if (tvBookmarkTree.IsKeyboardFocusWithin)
            {
                selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            }
            else if (dgBookmark.IsKeyboardFocusWithin)
            {
                selectedData = dgBookmark.SelectedItem as TreeDataViewModel;
            }

            if (selectedData != null)
            {
                DeleteBookmarkdata(selectedData);
            }
        }

        /// <summary>
        /// Row-menu delete acts on the grid's selected bookmark. The tree-menu variant below acts
        /// on the tree's selected node.
        /// </summary>
        private void miDeleteBookmark_Click(object sender, RoutedEventArgs e)
        {
            var selectedData = dgBookmark.SelectedItem as TreeDataViewModel;
            if (selectedData != null)
            {
                DeleteBookmarkdata(selectedData);
            }
        }

        private void miDeleteBookmarkTree_Click(object sender, RoutedEventArgs e)
        {
            var selectedData = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            if (selectedData != null)
            {
                DeleteBookmarkdata(selectedData);
            }
        }

        /// <summary>
        /// All delete entry points meet here and hand the item to the view model.
        /// </summary>
        private void DeleteBookmarkdata(TreeDataViewModel data)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                viewModel.DeleteBookmarkdata(data);
            }
        }

        private void dgBookmark_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The exact element type under the pointer decides between renaming and opening.
            Type curElmType = e.OriginalSource.GetType();
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    var dgr = sender as DataGridRow;
                    if (dgr != null)
                    {
                        // An Image, TextBlock or Border was hit. Only a TextBlock whose text
                        // equals the item's ItemTitle on an editable item starts renaming. Any
                        // other hit among these three types selects the item in the tree through
                        // SetTreeItemSelect.
                        if (curElmType == typeof(Image) || curElmType == typeof(TextBlock) || curElmType == typeof(Border))
                        {
                            // タイトル部をダブルクリックした場合はリネーム
                            var data = dgr.Item as TreeDataViewModel;
                            // Column 0 is made editable before BeginEdit.
                            // dgBookmark_CellEditEnding sets it back to read-only, so the title
                            // can only be edited through this path.
                            if (data != null && data.IsEditable && curElmType == typeof(TextBlock) && data.ItemTitle == ((TextBlock)e.OriginalSource).Text)
                            {
                                this.dgBookmark.Columns[0].IsReadOnly = false;
                                this.dgBookmark.BeginEdit();
                            }
                            else
                            {
                                viewModel.SetTreeItemSelect(data);
                            }
                        }
                        else
                        {
                            // A hit on any other element type also starts editing the title
                            // column.
                            this.dgBookmark.Columns[0].IsReadOnly = false;
                            this.dgBookmark.BeginEdit();
                        }
                    }
                }

                // The double-click is marked handled whenever a view model is present, whether the
                // button was left or not.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Return commits a title edit in progress, or otherwise opens the selected directory.
        /// Escape cancels an edit. Delete removes a bookmark. All three are marked handled.
        /// </summary>
        private void dgBookmark_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // 行が展開可能な場合は開いて、ディレクトリを自動選択する
                // 編集中でなければ
                var editableItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.dgBookmark.Items) as IEditableCollectionView;
                // The grid's CommitEdit runs first. If the collection view still reports an item
                // being edited, that edit is committed too, so Return finishes a rename without
                // opening anything.
                if (editableItems != null)
                {
                    this.dgBookmark.CommitEdit();
                    if (editableItems.IsEditingItem)
                    {
                        // タイトル編集中
                        editableItems.CommitEdit();
                    }
                    else
                    {
                        // Not editing: only a selected directory is opened. Plain bookmarks ignore
                        // Return.
                        var data = dgBookmark.SelectedItem as TreeDataViewModel;
                        if (data != null && data.IsDirectory)
                        {
                            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                            if (viewModel != null)
                            {
                                // The view model changes the shown folder. The first row is then
                                // selected, and focus moves only if a row container for the opened
                                // directory's own item still exists in the grid.
                                viewModel.SetTreeItemSelect(data);
                                if (dgBookmark.Items != null && dgBookmark.Items.Count > 0)
                                {
                                    dgBookmark.SelectedIndex = 0;
                                    var dgr = dgBookmark.ItemContainerGenerator.ContainerFromItem(data) as DataGridRow;
                                    if (dgr != null)
                                    {
                                        dgBookmark.Focus();
                                        dgr.Focus();
                                    }
                                }

                            }
                        }

                    }
                }

                e.Handled = true;


            }
            else if (e.Key == Key.Escape)
            {
                // 編集途中のものをキャンセルする
                var editableItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.dgBookmark.Items) as IEditableCollectionView;
                // Both the grid's edit and the collection view's item edit are cancelled, so the
                // title keeps its old value.
                if (editableItems != null)
                {
                    this.dgBookmark.CancelEdit();
                    if (editableItems.IsEditingItem)
                    {
                        editableItems.CancelEdit();
                    }
                }

                e.Handled = true;

            }
            else if (e.Key == Key.Delete)
            {
                // Delete acts on the row's own item and never on the item whose ItemUid equals
                // GrobalInfo.QaBarGUID. The key is marked handled either way.
                var dgr = sender as DataGridRow;
                if (dgr != null)
                {
                    var data = dgr.DataContext as TreeDataViewModel;
                    if (data != null && data.ItemUid != GrobalInfo.QaBarGUID)
                    {
                        DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
                        if (viewModel != null)
                        {
                            viewModel.DeleteBookmarkdata(data);
                        }
                    }

                }

                e.Handled = true;

            }
        }

        /// <summary>
        /// Reads the edited title from the TextBox inside the cell. The view model is called only
        /// when the text differs from ItemTitle, so an unchanged title causes no update.
        /// </summary>
        private void dgBookmark_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                var cellContent = e.Column.GetCellContent(e.Row);
                // GetElement searches the cell content's visual tree depth-first for the first
                // TextBox.
                var textBox = GetElement<TextBox>(cellContent);
                if (textBox != null)
                {
                    var data = e.EditingElement.DataContext as TreeDataViewModel;
                    if (data != null && textBox.Text != data.ItemTitle)
                    {
                        viewModel.EditBookmarkNameDirect(data, textBox.Text);
                    }
                }
            }

            // Column 0 goes back to read-only however the edit ended, so only
            // dgBookmark_MouseDoubleClick can start the next one.
            this.dgBookmark.Columns[0].IsReadOnly = true;
        }

        private void dgBookmark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = Mouse.GetPosition(this);

            // Only a press whose topmost visual is a ScrollViewer (grid background, not a row)
            // commits a pending title edit.
            HitTestResult result = VisualTreeHelper.HitTest(this, p); //座標情報からHitTestResutl取得
            if (result != null)
            {
                if (result.VisualHit is ScrollViewer)
                {
                    // 編集中の場合はドラックスタートの前処理であるため編集はやめさせる
                    var editableItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.dgBookmark.Items) as IEditableCollectionView;
                    if (editableItems != null)
                    {
                        this.dgBookmark.CommitEdit();
                        if (editableItems.IsEditingItem)
                        {
                            editableItems.CommitEdit();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The view keeps only directories. Items that are not TreeDataViewModel leave e.Accepted
        /// unchanged.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            var data = e.Item as TreeDataViewModel;
            if (data != null)
            {
                e.Accepted = data.IsDirectory;
            }
        }

        /// <summary>
        /// Right-clicking a tree node selects it and stops the event, so the tree context menu acts
        /// on that node.
        /// </summary>
        private void tvBookmarkTreeItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as TreeViewItem;
            if (item != null)
            {
                var data = item.DataContext as TreeDataViewModel;
                if (data != null)
                {
                    data.IsSelected = true;
                    e.Handled = true;
                }
            }
        }

        private void ctxBookmarkTree_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // 展開した時は新規フォルダを作成出来ないようにする
            var selecteditem = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            // With no selected tree node, the tree menu is cancelled.
            if (selecteditem == null)
            {
                e.Handled = true;
                return;
            }

            ContextMenu selectedContextMenu = FindResource("BookmarkTreeMenu") as ContextMenu;
            if (selectedContextMenu != null)
            {
                foreach (var item in selectedContextMenu.Items)
                {
                    MenuItem menu = item as MenuItem;
                    if (menu != null)
                    {
                        if (menu.Name == "miCreateDirTree")
                        {
                            // New folder is enabled only below Level 9. Level 9 or deeper disables
                            // it.
                            if (selecteditem.Level >= 9)
                            {
                                menu.IsEnabled = false;
                            }
                            else
                            {
                                menu.IsEnabled = true;
                            }
                        }
                        else if (menu.Name == "miEditTree" || menu.Name == "miDeleteBookmarkTree")
                        {
                            // Edit and delete on the tree follow the node's IsEditable.
                            menu.IsEnabled = selecteditem.IsEditable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The grid-background menu acts on the folder selected in the tree. If the tree has no
        /// selection, the menu is left as its previous opening set it.
        /// </summary>
        private void dgBookmark_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // 展開した時は新規フォルダを作成出来ないようにする
            var selecteditem = tvBookmarkTree.SelectedItem as TreeDataViewModel;
            if (selecteditem != null)
            {
                ContextMenu selectedContextMenu = FindResource("BookmarkDataGridMenu") as ContextMenu;
                if (selectedContextMenu != null)
                {
                    foreach (var item in selectedContextMenu.Items)
                    {
                        MenuItem menu = item as MenuItem;
                        if (menu != null)
                        {
                            if (menu.Name == "miDgCreateDir")
                            {
                                // 階層の制限と編集可能な場合のみ新規フォルダ作成を許可する
                                if (selecteditem.Level >= 9)
                                {
                                    menu.IsEnabled = false;
                                }
                                else
                                {
                                    menu.IsEnabled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void dgBookmarkRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A row menu needs a DataGridRow sender. Otherwise it is cancelled.
            var tdr = sender as DataGridRow;
            if (tdr == null)
            {
                e.Handled = true;
                return;
            }
            // 展開した時は新規フォルダを作成出来ないようにする
            var selecteditem = tdr.DataContext as TreeDataViewModel;
            if (selecteditem != null)
            {
                ContextMenu selectedContextMenu = FindResource("BookmarkRowMenu") as ContextMenu;
                if (selectedContextMenu != null)
                {
                    foreach (var item in selectedContextMenu.Items)
                    {
                        MenuItem menu = item as MenuItem;
                        if (menu != null)
                        {
                            // Same Level limit as the tree menu, applied to the row's own item.
                            if (menu.Name == "miCreateDir")
                            {
                                // 階層の制限と編集可能な場合のみ新規フォルダ作成を許可する
                                if (selecteditem.Level >= 9)
                                {
                                    menu.IsEnabled = false;
                                }
                                else
                                {
                                    menu.IsEnabled = true;
                                }
                            }
                            else if (menu.Name == "miEdit" || menu.Name == "miDeleteBookmark")
                            {
                                // Row edit and delete are enabled only for editable bookmarks.
                                menu.IsEnabled = selecteditem.IsEditable;
                            }
                        }
                    }
                }
            }
        }

        #region Drag Drop

        // ドラックするアプリに渡すステータス
        private const int DROP_NORMAL = 0;
        /// <summary>
        /// DropState values read after DoDragDrop returns. DROP_NORMAL places the item just after
        /// the target row, DROP_UP moves it to index 0, DROP_BOTTOM moves it to the last index, and
        /// DROP_DIR marks a folder target. The drop handlers and Escape set it to -1, which is
        /// below DROP_NORMAL, so the post-drag code then does nothing.
        /// </summary>
        private const int DROP_UP = 1;
        private const int DROP_BOTTOM = 2;
        private const int DROP_DIR = 3;

        /// <summary>
        /// Subtracted from the cursor position in dgFiles_GiveFeedback, so the drag-icon popup sits
        /// 24 to the left of and 60 above the pointer.
        /// </summary>
        private const int DRAGIMAGE_OFFSET_X = 24;
        private const int DRAGIMAGE_OFFSET_Y = 60;

        // ファイルドラック用
        private void dgFiles_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // File dragging is allowed only when InstallMode is 0.
            if (GrobalInfo.InstallMode != 0)
            {
                return;
                
            }
            //ファイルドラッグアンドドロップ設定によってドラッグドロップを抑制          
            if (GrobalInfo.ProhibitedUpload || (GrobalInfo.FileUploadMode != 2 && GrobalInfo.FileUploadMode != 3))
            {
                // It is also blocked when uploads are prohibited or FileUploadMode is anything
                // other than 2 or 3.
                return;
            }

            // A drag starts only while the left button is held over a row.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DataGridRow item = sender as DataGridRow;
                if (item == null)
                {
                    return;
                }

                Point p = e.GetPosition(item);

                // dragStartPos comes from dgFiles_PreviewMouseLeftButtonDown, measured against the
                // pressed row. The drag begins once the pointer moves farther than the system
                // minimum drag distance on either axis.
                if (Math.Abs(p.X - this.dragStartPos.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(p.Y - this.dragStartPos.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // ファイルオープン用にドラック開始
                    DataObject data = new DataObject();
                    List<string> filePaths = new List<string>();
                    // Builds one path for each selected DownloadItemViewModel.
                    foreach (var selected in dgFiles.SelectedItems)
                    {
                        var downloadItem = selected as DownloadItemViewModel;
                        if (downloadItem != null)
                        {
                            // A single zip entry anywhere in the selection cancels the whole drag,
                            // since the return leaves before DoDragDrop.
                            if (downloadItem.IsZip)
                            {
                                // zipの中のファイルはドラッグ出来ないので抜ける
                                return;
                            }

                            // DownloadDir以下のパスを別名ドラッグ用ディレクトリ下のパスに差し替え
                            var path = downloadItem.FilePath;
                            // Every occurrence of DownloadDir in the path is replaced with
                            // RedirectDownloadDir, so receivers get the path under the redirect
                            // directory. Example: with DownloadDir "D" and RedirectDownloadDir
                            // "R", "D\x\a.txt" becomes "R\x\a.txt".
                            path = path.Replace(GrobalInfo.DownloadDir, GrobalInfo.RedirectDownloadDir);
                            logger.WriteDebugLog("Drag File:" + path);
                            filePaths.Add(path);
                        }
                    }

                    // With no paths collected, no drag starts. Otherwise the array is offered in
                    // the standard FileDrop format, which file-accepting targets read.
                    if (filePaths.Count > 0)
                    {
                        // ドラッグ対象の場合はファイルデータをを追加しドラッグ処理を開始する
                        data.SetData(DataFormats.FileDrop, filePaths.ToArray());

                        // The drag icon shows the icon of the row the drag started on, even when
                        // several rows are selected.
                        var item2 = item.DataContext as DownloadItemViewModel;
                        if (item2 != null)
                        {
                            // ドラッグカーソルの要素を入れ替える
                            // 選択選択数によって表示するものを変えるようにする
                            var cursorImage = WpfCommonLib.SysUtil.FindVisualChild<Image>(DragImage.Child);
                            // The Border holds a TextBlock badge. With several rows selected it
                            // shows their count, for example "3", and with one row it is hidden.
                            var cursorIcon = WpfCommonLib.SysUtil.FindVisualChild<Border>(DragImage.Child);
                            if (dgFiles.SelectedItems.Count > 1)
                            {
                                if (cursorIcon != null)
                                {
                                    var iconWithTextBlock = cursorIcon.Child as TextBlock;
                                    iconWithTextBlock.Text = dgFiles.SelectedItems.Count.ToString();
                                    cursorIcon.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                if (cursorIcon != null)
                                {
                                    cursorIcon.Visibility = Visibility.Collapsed;
                                }
                            }

                            // Source is cleared before the new icon is set. The popup opens only
                            // if an Image was found in it.
                            if (cursorImage != null)
                            {
                                // Clearing Source first means the same ImageSource being set again
                                // still counts as a change.
                                cursorImage.Source = null;
                                cursorImage.Source = item2.ItemIcon;
                                cursorImage.Visibility = Visibility.Visible;
                                // カーソル位置にアイコンを表示する
                                DragImage.IsOpen = true;
                            }
                        }

                        // DoDragDrop blocks until the drop or cancel. The popup is closed only
                        // after it returns.
                        DragDrop.DoDragDrop((FrameworkElement)sender, data, DragDropEffects.All);

                        // カーソル位置にアイコンを非表示する
                        DragImage.IsOpen = false;
                    }


                }
            }
        }

        private void dgFiles_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // デフォルトのカーソルから変更する場合はtrueにする
            e.UseDefaultCursors = false;

            // デフォルトのドラッグアップドロップのアニメーションは無効
            e.Handled = true;

            // カーソル位置にアイコンを表示する
            Point nowPos = SysUtil.GetCurrentCusorPos(this);
            // During the drag, the popup follows the cursor position relative to this window.
            // Default cursors are off and the feedback is handled here.
            DragImage.HorizontalOffset = nowPos.X - DRAGIMAGE_OFFSET_X;
            DragImage.VerticalOffset = nowPos.Y - DRAGIMAGE_OFFSET_Y;
        }
        #endregion

        #region ブックマークのドラッグ＆ドロップ
        /// <summary>
        /// The bookmark row being dragged. It is set on press, is used to check that moves come
        /// from the same row, and is cleared in the finally block after the drag.
        /// </summary>
        private DataGridRow dragItem;      // ドラックするブックマーク
        /// <summary>
        /// Press position shared by file and bookmark dragging. Each press handler sets it relative
        /// to its row, and each move handler compares against it.
        /// </summary>
        private Point dragStartPos;
        /// <summary>
        /// Non-null only while a bookmark drag is running. dgBookmarkRow_PreviewMouseMove checks it
        /// so a second drag cannot start inside the first.
        /// </summary>
        private DragAdorner dragGhost;     // ドラックするブックマークのアドオンデータ

        /// <summary>
        /// Drop target: the DragOver handlers set either dragEnterItem or dragEnterTreeViewItem and
        /// clear the other, so at most one is set. The post-drag code checks the grid row first.
        /// </summary>
        private DataGridRow dragEnterItem;      // ドロップする行
        private TreeViewItem dragEnterTreeViewItem; // ドロップするツリー
        /// <summary>
        /// Screen position of the target converted into this window's coordinates. It is only set
        /// and reset here.
        /// </summary>
        private Point dragEnterItemPt;          // ドロップする要素の位置

        /// <summary>
        /// Each layer and adorner pair is removed and nulled together before a new one is added, so
        /// at most one insertion line and one folder rectangle are shown. RectAdorner being
        /// non-null is also the signal for a folder drop.
        /// </summary>
        private AdornerLayer LineAdornerLayer;
        private LineAdorner LineAdorner;
        private AdornerLayer RectAdornerLayer;
        private RectangleAdorner RectAdorner;

        /// <summary>
        /// Holds one of the DROP_ constants or -1 for the drag in progress.
        /// </summary>
        private int DropState;

        private void dgBookmarkRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Type curElmType = e.OriginalSource.GetType();
            // Pressing a thumbnail (Image or Border) while the row's title TextBox exists commits
            // the edit, both in the grid and in the collection view.
            if (curElmType == typeof(Image) || curElmType == typeof(Border))
            {
                // サムネイルの場合はタイトルが編集中の場合は編集完了させておく
                var dgr = sender as DataGridRow;
                if (dgr != null)
                {
                    var cellContent = this.dgBookmark.Columns[0].GetCellContent(dgr);
                    var textBox = GetElement<TextBox>(cellContent);
                    if (textBox != null)
                    {
                        var editableItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.dgBookmark.Items) as IEditableCollectionView;
                        if (editableItems != null)
                        {
                            this.dgBookmark.CommitEdit();
                            if (editableItems.IsEditingItem)
                            {
                                editableItems.CommitEdit();
                            }
                        }
                    }
                }

            }

            // 行のドラッグを設定する
            dragItem = sender as DataGridRow;
            // The pressed row becomes the drag candidate unless its item is the QaBarGUID
            // bookmark. That item gets dragItem cleared, so it can never be dragged.
            if (dragItem != null)
            {
                var data = dragItem.DataContext as TreeDataViewModel;
                if (data != null)
                {
                    if (data.ItemUid == GrobalInfo.QaBarGUID)
                    {
                        dragItem = null;
                        return;
                    }

                    // Stored relative to the row. dgBookmarkRow_PreviewMouseMove measures the move
                    // from this point.
                    this.dragStartPos = e.GetPosition(dragItem);

                }
            }
        }

        private void dgBookmarkRow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // 編集ボックスにフォーカスがある場合はドラッグ開始しないようにする
            var tbx = Keyboard.FocusedElement as TextBox;
            // No drag starts while a TextBox has keyboard focus, so selecting text in a title edit
            // does not move the bookmark.
            if (tbx != null)
            {
                return;
            }

            var item = sender as DataGridRow;

            // Requires the left button, no drag already running, and the same row that was
            // pressed.
            if (e.LeftButton == MouseButtonState.Pressed && this.dragGhost == null && this.dragItem == item)
            {
                Point p = e.GetPosition(item);
                if (Math.Abs(p.X - this.dragStartPos.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(p.Y - this.dragStartPos.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // 編集中の場合はドラッグ移動したい要素を編集しているため編集はやめさせる
                    var editableItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.dgBookmark.Items) as IEditableCollectionView;
                    // The dragged item may be in title edit, so the edit is cancelled, not
                    // committed.
                    if (editableItems != null)
                    {
                        this.dgBookmark.CancelEdit();
                        if (editableItems.IsEditingItem)
                        {
                            editableItems.CancelEdit();
                        }
                    }

                    // Each drag starts in DROP_NORMAL. Drop targets accept drops only while the
                    // drag runs, and the finally block turns AllowDrop off again.
                    DropState = DROP_NORMAL;
                    // ドロップを有効にする
                    dgBookmark.AllowDrop = true;
                    tvBookmarkTree.AllowDrop = true;

                    // The ghost shows the first cell when one can be found, and the whole row
                    // otherwise.
                    UIElement target = item;
                    // ドラック中のゴーストを行から先頭セルに変更する
                    DataGridCellsPresenter presenter = SysUtil.GetVisualChild<DataGridCellsPresenter>(item);
                    if (presenter != null)
                    {
                        DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(0);
                        if (cell != null)
                        {
                            target = cell;
                        }
                    }

                    var layer = AdornerLayer.GetAdornerLayer(dgBookmark);
                    // The ghost lives on dgBookmark's adorner layer. It is given 0.5 and an anchor
                    // of x 5, half the row's height. dgBookmarkRow_QueryContinueDrag moves it with
                    // the cursor.
                    this.dragGhost = new DragAdorner(this.dgBookmark, target, 0.5, new Point(5, item.ActualHeight / 2));
                    layer.Add(dragGhost);

                    // ドラックするデータを設定する
                    DragDrop.DoDragDrop(item, item, DragDropEffects.Move);

                    // Runs after DoDragDrop has returned. A drop handler that already moved the
                    // item leaves DropState at -1, so the move is not repeated here. A drop
                    // anywhere else uses the state left by the last DragOver or QueryContinueDrag.
                    try
                    {
                        //　設定値による振り分け
                        if (this.DropState >= DROP_NORMAL)
                        {
                            var viewModel = DataContext as DownloadedFileViewModel;
                            if (viewModel != null)
                            {
                                if (dragEnterItem != null)
                                {
                                    // Target index: DROP_UP gives 0 and DROP_BOTTOM gives
                                    // Items.Count - 1. Any other state, DROP_NORMAL or DROP_DIR,
                                    // uses the two row indexes.
                                    int moveToIndex = -1;
                                    if (this.DropState == DROP_UP)
                                    {
                                        // 先頭へ移動
                                        moveToIndex = 0;
                                    }
                                    else if (this.DropState == DROP_BOTTOM)
                                    {
                                        // 最後へ移動
                                        moveToIndex = dgBookmark.Items.Count - 1;
                                    }
                                    else
                                    {
                                        int indexDragItem = dragItem.GetIndex();
                                        int indexDragEnterItem = dragEnterItem.GetIndex();

                                        // Same row: the return still runs the finally cleanup.
                                        if (indexDragItem == indexDragEnterItem)
                                        {
                                            // 同じ
                                            return;
                                        }
                                        else if (indexDragItem > indexDragEnterItem)
                                        {
                                            // 上位に移動
                                            moveToIndex = indexDragEnterItem + 1;
                                        }
                                        else
                                        {
                                            // 下位に移動
                                            moveToIndex = indexDragEnterItem;
                                        }

                                    }

                                    // Example: dragging row 5 onto row 2 gives 3, just below the
                                    // target. Dragging row 1 onto row 4 gives 4, because the rows
                                    // shift up once the item leaves its old place.
                                    if (moveToIndex >= 0)
                                    {
                                        var selectedData = item.DataContext as TreeDataViewModel;
                                        if (selectedData != null)
                                        {
                                            viewModel.MoveBookmark(selectedData, moveToIndex);
                                        }

                                    }
                                }
                                else if (dragEnterTreeViewItem != null)
                                {
                                    // For a tree target, the item is inserted into that node only
                                    // when it is a different node and the folder rectangle is
                                    // showing.
                                    var selectedData = dragItem.DataContext as TreeDataViewModel;
                                    var enterTotreeData = dragEnterTreeViewItem.DataContext as TreeDataViewModel;
                                    if (selectedData != null && enterTotreeData != null && selectedData != enterTotreeData && this.RectAdorner != null)
                                    {
                                        viewModel.InsertBookmark(selectedData, enterTotreeData);
                                    }
                                }


                            }
                        }
                    }
                    finally
                    {
                        // Cleanup always runs: ghost, drag fields, both adorners and AllowDrop. It
                        // runs even on the early return and when a view model call throws.
                        layer.Remove(this.dragGhost);
                        this.dragGhost = null;

                        dragItem = null;
                        dragEnterItem = null;
                        dragEnterTreeViewItem = null;
                        dragEnterItemPt = new Point();
                        if (LineAdornerLayer != null)
                        {
                            LineAdornerLayer.Remove(LineAdorner);
                            LineAdorner = null;
                            LineAdornerLayer = null;
                        }

                        if (RectAdornerLayer != null)
                        {
                            RectAdornerLayer.Remove(RectAdorner);
                            RectAdorner = null;
                            RectAdornerLayer = null;
                        }

                        dgBookmark.AllowDrop = false;
                        tvBookmarkTree.AllowDrop = false;
                    }
                }
            }

        }

        private void dgBookmarkRow_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                // -1 is below DROP_NORMAL, so the code after DoDragDrop in
                // dgBookmarkRow_PreviewMouseMove skips the move when Escape cancels the drag.
                this.DropState = -1;
                e.Action = DragAction.Cancel;
            }

            // QueryContinueDrag is raised on the dragged row, so tdr is the source row and not the
            // row under the cursor.
            var tdr = sender as DataGridRow;
            var enterdata = tdr.DataContext as TreeDataViewModel;

            // ゴーストドラックアイテムのゴースト位置を更新
            if (this.dragGhost != null)
            {
                // The ghost's offsets are the cursor position minus dgBookmark's top-left corner,
                // both in this window's coordinates.
                Point nowPos = WpfCommonLib.CursorInfo.GetNowPosition(this);
                Point dgPos = this.PointFromScreen(dgBookmark.PointToScreen(new Point(0, 0)));
                this.dragGhost.LeftOffset = nowPos.X - dgPos.X;
                this.dragGhost.TopOffset = nowPos.Y - dgPos.Y;
            }

            // Zone detection runs only while the pointer is over a directory row other than the
            // source. Plain rows get their line from dgBookmarkRow_DragOver instead.
            if (dragEnterItem != null && tdr != dragEnterItem)
            {
                var enterItem = dragEnterItem.DataContext as TreeDataViewModel;
                if (enterItem != null && enterItem.IsDirectory)
                {
                    var pos = WpfCommonLib.CursorInfo.GetNowMousePosition();
                    var mousePos = dragEnterItem.PointFromScreen(pos);
                    // Positive X and Y mean the pointer is inside the target row, measured from
                    // its top-left corner.
                    if (mousePos.X > 0 && mousePos.Y > 0)
                    {
                        if (LineAdornerLayer != null)
                        {
                            LineAdornerLayer.Remove(LineAdorner);
                            LineAdorner = null;
                            LineAdornerLayer = null;
                        }

                        if (RectAdornerLayer != null)
                        {
                            RectAdornerLayer.Remove(RectAdorner);
                            RectAdorner = null;
                            RectAdornerLayer = null;
                        }

                        // The line and rectangle start at the grid's horizontal scroll offset.
                        double adornerXPos = 0;
                        ScrollViewer scrollViewer = SysUtil.GetVisualChild<ScrollViewer>(dgBookmark);
                        if (scrollViewer != null)
                        {
                            adornerXPos = scrollViewer.ContentHorizontalOffset;
                        }

                        // Lower third is a line below the row, and upper two thirds mean dropping
                        // into the folder. Example: with a 30-unit row the threshold is 20, so Y
                        // 25 draws the line and Y 10 draws the rectangle.
                        if (mousePos.Y > dragEnterItem.ActualHeight / 3 * 2)
                        {
                            // Below the last row the state becomes DROP_BOTTOM, and the post-drag
                            // code moves the item to the end. Below any other row it is
                            // DROP_NORMAL.
                            if (dragEnterItem.GetIndex() == dgBookmark.Items.Count - 1)
                            {
                                this.DropState = DROP_BOTTOM;
                            }
                            else
                            {
                                this.DropState = DROP_NORMAL;
                            }

                            LineAdornerLayer = AdornerLayer.GetAdornerLayer(dgBookmark);
                            LineAdorner = new LineAdorner(dragEnterItem);
                            LineAdorner.AllowDrop = true;
                            LineAdorner.Color = new SolidColorBrush(Color.FromArgb(0xFF, 0x2C, 0xA5, 0xDD));
                            LineAdorner.Thickness = 4;
                            // 座標を直接指定する場合は-2の補正を入れる必要がある。(-3を指定すると一定の座標になる）
                            LineAdorner.StartPt = new Point(adornerXPos, dragEnterItem.ActualHeight - 2);
                            // The line's end uses the source row's height for Y, while the start
                            // uses the target row's height.
                            LineAdorner.EndPt = new Point(dragEnterItem.ActualWidth, tdr.ActualHeight - 2);
                            LineAdornerLayer.Add(LineAdorner);
                        }
                        else
                        {
                            // Dropping into the folder is shown by a translucent rectangle inset
                            // by 1 on each side of the row.
                            this.DropState = DROP_DIR;
                            RectAdornerLayer = AdornerLayer.GetAdornerLayer(dgBookmark);
                            RectAdorner = new RectangleAdorner(dragEnterItem);
                            RectAdorner.AllowDrop = true;
                            RectAdorner.BorderColor = new SolidColorBrush(Color.FromArgb(0xFF, 0x2C, 0xA5, 0xDD));
                            RectAdorner.BackColor = new SolidColorBrush(Color.FromArgb(0x44, 0x2C, 0xA5, 0xDD));
                            RectAdorner.Thickness = 1;
                            RectAdorner.BasePoint = new Point(adornerXPos + 1, 1);
                            RectAdorner.Width = dragEnterItem.ActualWidth - 2;
                            RectAdorner.Height = dragEnterItem.ActualHeight - 2;
                            RectAdornerLayer.Add(RectAdorner);
                        }
                    }
                }

            }
        }

        // 列ヘッダーへのドロップ動作
        private void dgBookmarkColmnHeader_DragOver(object sender, DragEventArgs e)
        {
            // Dropping on the column header moves a bookmark to the top. This is refused when the
            // dragged row is already at index 0 or its item has Level 1.
            if (dragItem.GetIndex() == 0)
            {
                return;
            }

            // 最上位のディレクトリの場合ドロップ不可
            TreeDataViewModel item = dragItem.DataContext as TreeDataViewModel;
            if (item != null)
            {
                if (item.Level == 1)
                {
                    return;
                }
            }

            // Any earlier line or rectangle is removed, so only the top line remains.
            if (LineAdornerLayer != null)
            {
                LineAdornerLayer.Remove(LineAdorner);
                LineAdorner = null;
                LineAdornerLayer = null;
            }

            if (RectAdornerLayer != null)
            {
                RectAdornerLayer.Remove(RectAdorner);
                RectAdorner = null;
                RectAdornerLayer = null;
            }

            // ドラック先のヘッダーの左端に表示
            double adornerXPos = 0;
            ScrollViewer scrollViewer = SysUtil.GetVisualChild<ScrollViewer>(dgBookmark);
            if (scrollViewer != null)
            {
                adornerXPos = scrollViewer.ContentHorizontalOffset;
            }

            // The line is drawn at y 1, across the width of dgEnterItem's row.
            LineAdornerLayer = AdornerLayer.GetAdornerLayer(dgBookmark);
            LineAdorner = new LineAdorner(dragEnterItem);
            LineAdorner.AllowDrop = true;
            LineAdorner.Color = new SolidColorBrush(Color.FromArgb(0xFF, 0x2C, 0xA5, 0xDD));
            LineAdorner.Thickness = 4;
            // 座標を直接指定する場合は-2の補正を入れる必要がある。(-3を指定すると一定の座標になる）
            LineAdorner.StartPt = new Point(adornerXPos, 1);
            LineAdorner.EndPt = new Point(dragEnterItem.ActualWidth, 1);
            LineAdornerLayer.Add(LineAdorner);

            // DROP_UP makes the post-drag code move the item to index 0. Handled stops the header
            // from processing the event further.
            this.DropState = DROP_UP;
            e.Handled = true;
        }

        /// <summary>
        /// A drop on a grid row performs the move here and then sets DropState to -1 on every path,
        /// so the code after DoDragDrop does not repeat it.
        /// </summary>
        private void dgBookmarkRow_Drop(object sender, DragEventArgs e)
        {
            if (dragItem == null)
            {
                DropState = -1;
                return;
            }

            var tdr = sender as DataGridRow;
            if (tdr == null)
            {
                DropState = -1;
                return;
            }
            // Dropping a row onto itself changes nothing.
            if (dragItem == tdr)
            {
                DropState = -1;
                return;
            }

            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                var selectedData = dragItem.DataContext as TreeDataViewModel;
                var enterToTreeData = tdr.DataContext as TreeDataViewModel;
                if (selectedData != null && enterToTreeData != null)
                {
                    // If the folder rectangle is showing, the item goes into the target bookmark.
                    // Otherwise it is repositioned with the same index rule as the post-drag code.
                    if (this.RectAdorner != null)
                    {
                        viewModel.InsertBookmark(selectedData, enterToTreeData);
                    }
                    else
                    {
                        int moveToIndex = -1;

                        // テーブルに続けて移動する
                        int indexDragItem = dragItem.GetIndex();
                        int indexDragEnterItem = tdr.GetIndex();

                        // Example: from index 6 onto 3 gives 4, and from 2 onto 5 gives 5.
                        if (indexDragItem == indexDragEnterItem)
                        {
                            // 同じ
                            DropState = -1;
                            return;
                        }
                        else if (indexDragItem > indexDragEnterItem)
                        {
                            // 上位に移動
                            moveToIndex = indexDragEnterItem + 1;
                        }
                        else
                        {
                            // 下位に移動
                            moveToIndex = indexDragEnterItem;
                        }

                        if (moveToIndex >= 0)
                        {
                            viewModel.MoveBookmark(selectedData, moveToIndex);
                        }

                    }
                }
            }

            DropState = -1;
        }

        /// <summary>
        /// A drop on a tree node inserts into that node only when the folder rectangle is showing
        /// and the node is not the dragged item. DropState is then -1 and the event is marked
        /// handled.
        /// </summary>
        private void tiBookmarkItem_Drop(object sender, DragEventArgs e)
        {
            if (dragItem == null)
            {
                DropState = -1;
                return;
            }

            var tdr = sender as TreeViewItem;
            if (tdr == null)
            {
                DropState = -1;
                return;
            }

            DownloadedFileViewModel viewModel = DataContext as DownloadedFileViewModel;
            if (viewModel != null)
            {
                var selectedData = dragItem.DataContext as TreeDataViewModel;
                var enterToTreeData = tdr.DataContext as TreeDataViewModel;
                if (selectedData != null && enterToTreeData != null && selectedData != enterToTreeData && this.RectAdorner != null)
                {
                    viewModel.InsertBookmark(selectedData, enterToTreeData);
                }

            }
            e.Handled = true;
            DropState = -1;
        }

        /// <summary>
        /// Tracks the grid row under the cursor. For a plain bookmark it draws the line below that
        /// row. For a directory it only records the row and leaves the line or rectangle choice to
        /// dgBookmarkRow_QueryContinueDrag.
        /// </summary>
        private void dgBookmarkRow_DragOver(object sender, DragEventArgs e)
        {
            var tdr = sender as DataGridRow;
            if (tdr != null)
            {
                // Hovering over the dragged row itself records nothing, so the previous target
                // stays.
                if (tdr != dragItem)
                {
                    var enterItem = tdr.DataContext as TreeDataViewModel;
                    if (enterItem != null)
                    {
                        // Resetting both targets keeps at most one of them set.
                        this.dragEnterItem = null;
                        this.dragEnterTreeViewItem = null;
                        this.dragEnterItemPt = new Point();

                        this.dragEnterItem = tdr;
                        this.dragEnterItemPt = this.PointFromScreen(dragEnterItem.PointToScreen(new Point(0, 0)));

                        // DropState is not changed here, so a plain-row target keeps the state the
                        // last QueryContinueDrag set.
                        if (enterItem.IsDirectory == false)
                        {
                            if (LineAdornerLayer != null)
                            {
                                LineAdornerLayer.Remove(LineAdorner);
                                LineAdorner = null;
                                LineAdornerLayer = null;
                            }

                            if (RectAdornerLayer != null)
                            {
                                RectAdornerLayer.Remove(RectAdorner);
                                RectAdorner = null;
                                RectAdornerLayer = null;
                            }

                            double adornerXPos = 0;
                            ScrollViewer scrollViewer = SysUtil.GetVisualChild<ScrollViewer>(dgBookmark);
                            if (scrollViewer != null)
                            {
                                adornerXPos = scrollViewer.ContentHorizontalOffset;
                            }

                            LineAdornerLayer = AdornerLayer.GetAdornerLayer(dgBookmark);
                            LineAdorner = new LineAdorner(tdr);
                            LineAdorner.AllowDrop = true;
                            LineAdorner.Color = new SolidColorBrush(Color.FromArgb(0xFF, 0x2C, 0xA5, 0xDD));
                            LineAdorner.Thickness = 4;

                            // 座標を直接指定する場合は-2の補正を入れる必要がある。(-3を指定すると一定の座標になる）
                            LineAdorner.StartPt = new Point(adornerXPos, tdr.ActualHeight - 2);
                            LineAdorner.EndPt = new Point(dragEnterItem.ActualWidth, tdr.ActualHeight - 2);
                            LineAdornerLayer.Add(LineAdorner);

                            // Marked handled only when the line was drawn, that is, for plain
                            // rows.
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any tree node under the cursor becomes the only target. Previous adorners are removed,
        /// and DropState is reset to -1 until a rectangle is drawn.
        /// </summary>
        private void tiBookmarkItem_DragOver(object sender, DragEventArgs e)
        {
            var item = sender as TreeViewItem;
            if (item != null)
            {
                this.dragEnterItem = null;
                this.dragEnterTreeViewItem = null;
                this.dragEnterItemPt = new Point();
                this.DropState = -1;

                this.dragEnterTreeViewItem = item;
                this.dragEnterItemPt = this.PointFromScreen(dragEnterTreeViewItem.PointToScreen(new Point(0, 0)));

                if (LineAdornerLayer != null)
                {
                    LineAdornerLayer.Remove(LineAdorner);
                    LineAdorner = null;
                    LineAdornerLayer = null;
                }

                if (RectAdornerLayer != null)
                {
                    RectAdornerLayer.Remove(RectAdorner);
                    RectAdorner = null;
                    RectAdornerLayer = null;
                }

                // The rectangle wraps the node's first StackPanel. If there is none, DropState
                // stays -1 and no rectangle is drawn, so a drop on the node does nothing.
                var tiItem = SysUtil.GetVisualChild<StackPanel>(item);
                if (tiItem != null)
                {
                    this.DropState = DROP_DIR;
                    RectAdornerLayer = AdornerLayer.GetAdornerLayer(tiBookmark);
                    RectAdorner = new RectangleAdorner(tiItem);
                    RectAdorner.AllowDrop = true;
                    RectAdorner.BorderColor = new SolidColorBrush(Color.FromArgb(0xFF, 0x2C, 0xA5, 0xDD));
                    RectAdorner.BackColor = new SolidColorBrush(Color.FromArgb(0x44, 0x2C, 0xA5, 0xDD));
                    RectAdorner.Thickness = 1;
                    // Starting at x -2 with width + 4 widens the highlight by 2 on each side of
                    // the header content.
                    RectAdorner.BasePoint = new Point(-2, 0);
                    RectAdorner.Width = tiItem.ActualWidth + 4;
                    RectAdorner.Height = tiItem.ActualHeight;
                    RectAdornerLayer.Add(RectAdorner);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Depth-first search: returns the reference itself when it is a T. Otherwise it returns
        /// the first T found among its children in child order, or null when none matches.
        /// </summary>
        private T GetElement<T>(DependencyObject reference) where T : FrameworkElement
        {
            if (reference is T)
            {
                return reference as T;
            }

            // Stops at the first child subtree that yields a match.
            var result = default(DependencyObject);
            var count = VisualTreeHelper.GetChildrenCount(reference);
            for (var index = 0; index < count; index++)
            {
                result = this.GetChildElement<T>(reference, index);
                if (null != result)
                {
                    break;
                }
            }

            return result as T;
        }

        private T GetChildElement<T>(DependencyObject reference, int childIdx) where T : FrameworkElement
        {
            // Checks the child itself first, then descends into its own children in order.
            var target = VisualTreeHelper.GetChild(reference, childIdx);
            if (target == null)
            {
                return null;
            }

            if (target is T)
            {
                return target as T;
            }

            // When the child has no children, reference is returned as T. On every call path
            // reference has already failed the T test, so that gives null.
            var result = reference;
            var count = VisualTreeHelper.GetChildrenCount(target);
            for (var index = 0; index < count; index++)
            {
                result = this.GetChildElement<T>(target, index);
                if (null != result)
                {
                    break;
                }
            }

            return result as T;
        }
        #endregion

        /// <summary>
        /// Set when a press lands on a row that is already part of a multi-selection. The press is
        /// swallowed so all selected rows can still be dragged, and the selection is narrowed on
        /// release instead.
        /// </summary>
        bool _suppressSelectionChange = false;

        /// <summary>
        /// Runs only after dgFiles_PreviewMouseLeftButtonDown swallowed a press, and resets the
        /// flag first so later clicks behave normally.
        /// </summary>
        private void dgFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_suppressSelectionChange)
            {
                _suppressSelectionChange = false;
                var source = e.OriginalSource as DependencyObject;
                if (source != null)
                {
                    DataGridRow row = SysUtil.FindParent<DataGridRow>(source);
                    if (row != null)
                    {
                        // The clicked row stays, and every other selected item is removed. The
                        // loop goes backwards so each RemoveAt keeps the remaining indexes valid.
                        if (dgFiles.SelectedItems.Contains(row.Item))
                        {
                            for (int i = dgFiles.SelectedItems.Count - 1; i >= 0; --i)
                            {
                                if (dgFiles.SelectedItems[i] != row.Item)
                                {
                                    dgFiles.SelectedItems.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            // If the clicked row is no longer selected, the selection is replaced
                            // by that row alone.
                            dgFiles.UnselectAll();
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        private void dgFiles_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only when InstallMode is 0, the mode in which dgFiles_PreviewMouseMove allows file
            // drags.
            if (GrobalInfo.InstallMode == 0)
            {
                var source = e.OriginalSource as DependencyObject;
                if (source != null)
                {
                    DataGridRow row = SysUtil.FindParent<DataGridRow>(source);
                    if (row != null)
                    {
                        // Recorded relative to the pressed row, the same origin
                        // dgFiles_PreviewMouseMove uses when it measures the drag distance.
                        this.dragStartPos = e.GetPosition(row);
                        // Pressing a row already inside a multi-selection marks the event handled,
                        // so the grid does not collapse the selection to that row before a drag
                        // can start.
                        if (dgFiles.SelectedItems != null && dgFiles.SelectedItems.Count > 1 && dgFiles.SelectedItems.Contains(row.Item))
                        {
                            _suppressSelectionChange = true;
                            e.Handled = true;
                        }
                    }
                }
            }
        }
    }
}
