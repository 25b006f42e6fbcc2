/*
 * Lets the user pick files from a grid shown beside folder trees. A left double-click, Return on a
 * row, or Return anywhere in the window with a row selected all do the same thing: they expand the
 * selected DownloadItemViewModel in tvBookmarkTree and then call the view model's OpenButtonClick.
 * Sort state is kept in three public fields. dgFiles_Sorting records each header click, and
 * SetSortDirection applies the stored column, path and direction back to the grid.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// アップロードファイル選択ダイアログ
    /// </summary>
    public partial class UploadFileSelectDialog : WindowBase
    {
        #region 変数

        private readonly WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;
        /// <summary>
        /// Start as the column at index 1 sorted by SortUpdateDate descending; SetSortDirection
        /// also treats a null direction as descending.
        /// </summary>
        public int SortIndex = 1;
        public string SortPath = "SortUpdateDate";
        public ListSortDirection? SortDirection = System.ComponentModel.ListSortDirection.Descending;

        #endregion

        #region コントロールイベント

        /// <summary>
        /// 初期化します。
        /// </summary>
        public UploadFileSelectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 複数ファイル選択モードをセットする
        /// </summary>
        /// <param name="isMulti">複数選択許可</param>
        public void SetMultiSelectMode(bool isMulti)
        {
            // Extended lets the user add rows with Ctrl and Shift; Single keeps at most one row
            // selected.
            if (isMulti)
            {
                dgFiles.SelectionMode = DataGridSelectionMode.Extended;
            }
            else
            {
                dgFiles.SelectionMode = DataGridSelectionMode.Single;
            }
        }

        /// <summary>
        /// 選択されたファイルを返します
        /// </summary>
        /// <returns>選択されたファイル</returns>
        public System.Collections.IList GetSelectedFileList()
        {
            // Holds the grid's selected rows, which is at most one in Single mode.
            return dgFiles.SelectedItems;
        }

        /// <summary>
        /// ファイル一覧のダブルクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">ルーティングイベントを参照する情報</param>
        private void dgFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only left double-clicks open; other buttons pass through unhandled.
            if (e.ChangedButton == MouseButton.Left)
            {
                UploadFileSelectDialogViewModel vm = this.DataContext as UploadFileSelectDialogViewModel;
                if (vm != null)
                {
                    DownloadItemViewModel dvm = this.tvBookmarkTree.SelectedItem as DownloadItemViewModel;
                    if (dvm != null)
                    {
                        // ブックマークにアイテムを追加した場合はフォルダを展開状態にしておく
                        dvm.ItemExpanded = true;
                    }
                    vm.OpenButtonClick(sender, e);

                    // up arrow等の機能を阻害しないようにする
                    e.Handled = true;
                }
            }
        }

        private void dgFilesRow_KeyDown(object sender, KeyEventArgs e)
        {
            // Return on a row does the same as a left double-click; marking the event handled
            // stops the bubbling KeyDown, so WindowBase_KeyDown does not open a second time.
            if (e.Key == Key.Return)
            {
                UploadFileSelectDialogViewModel vm = this.DataContext as UploadFileSelectDialogViewModel;
                if (vm != null)
                {
                    DownloadItemViewModel dvm = this.tvBookmarkTree.SelectedItem as DownloadItemViewModel;
                    if (dvm != null)
                    {
                        // ブックマークにアイテムを追加した場合はフォルダを展開状態にしておく
                        dvm.ItemExpanded = true;
                    }
                    vm.OpenButtonClick(sender, e);

                    // up arrow等の機能を阻害しないようにする
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// ファイル一覧のソート方向を設定します。
        /// </summary>
        public void SetSortDirection()
        {
            // ソート情報
            if (this.dgFiles.Columns != null && this.dgFiles.Columns.Count > 0)
            {
                try
                {
                    // Columns[SortIndex] throws before anything is changed if the stored index is
                    // past the last column; the catch only logs the message and stack trace.
                    DataGridColumn column = this.dgFiles.Columns[SortIndex];
                    // Exactly one sort description is kept, so earlier sorts on other columns do
                    // not linger as secondary keys.
                    this.dgFiles.Items.SortDescriptions.Clear();
                    if (!SortDirection.HasValue)
                    {
                        this.dgFiles.Items.SortDescriptions.Add(new SortDescription(SortPath, ListSortDirection.Descending));
                    }
                    else
                    {
                        this.dgFiles.Items.SortDescriptions.Add(new SortDescription(SortPath, SortDirection.Value));
                    }
                    //現在のSortDirectionをクリアして新たにセットした列にソートアイコンを追加
                    foreach (DataGridColumn col in this.dgFiles.Columns)
                    {
                        // Clearing every column's arrow first leaves the header arrow only on the
                        // sorted column.
                        col.SortDirection = null;
                    }
                    if (!SortDirection.HasValue)
                    {
                        column.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        column.SortDirection = SortDirection.Value;
                    }

                    // Refresh re-sorts the view with the new description.
                    this.dgFiles.Items.Refresh();
                }
                catch (Exception excep)
                {
                    this.logger.WriteErrorLog(excep.Message);
                    this.logger.WriteErrorLog(excep.StackTrace);
                }
            }
        }

        private void dgFiles_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The Sorting event fires before the grid changes the column's direction, so the
            // stored value is the one the column is about to take: unsorted or descending becomes
            // ascending, and ascending becomes descending. The event is not handled, so the grid
            // still does its own sort.
            SortIndex = e.Column.DisplayIndex;
            SortPath = e.Column.SortMemberPath;
            if (!e.Column.SortDirection.HasValue || e.Column.SortDirection.GetValueOrDefault() == ListSortDirection.Descending)
            {
                SortDirection = ListSortDirection.Ascending;
            }
            else if (e.Column.SortDirection.GetValueOrDefault() == ListSortDirection.Ascending)
            {
                SortDirection = ListSortDirection.Descending;
            }
        }
        /// <summary>
        /// CollectionViewSourceのフィルターパターンを処理します。
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">コレクション ビュー内の項目を参照する情報</param>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // データがTreeDataViewModel型
            TreeDataViewModel item = e.Item as TreeDataViewModel;
            // Only TreeDataViewModel items are judged; any other item keeps the default Accepted
            // value of true and stays visible.
            if (item != null)
            {
                // データがディレクトリの場合だけ表示する
                e.Accepted = item.IsDirectory;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element of type T, checking
        /// reference itself and then its children in order; returns null when none is found.
        /// </summary>
        private T GetElement<T>(DependencyObject reference) where T : FrameworkElement
        {
            if (reference is T)
            {
                return reference as T;
            }

            DependencyObject dependencyObject = null;
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(reference); index++)
            {
                // 子要素をチェック
                dependencyObject = GetChildElement<T>(reference, index);

                // T型の子要素が見つかった場合、探索を終了
                if (dependencyObject != null) { break; }
            }

            return dependencyObject as T;
        }


        /// <summary>
        /// Checks one child, then searches that child's own children depth first, returning the
        /// first T found.
        /// </summary>
        private T GetChildElement<T>(DependencyObject reference, int childIdx) where T : FrameworkElement
        {
            var child = VisualTreeHelper.GetChild(reference, childIdx);

            // 子要素がない場合はnull
            if (child == null) { return null; }

            // 型が一致する場合取得して探索終了
            if (child is T)
            {
                return child as T;
            }

            DependencyObject dependencyObject = reference;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(child); i++)
            {
                dependencyObject = GetChildElement<T>(child, i);

                // T型の子要素が見つかった場合、探索を終了
                if (dependencyObject != null) { break; }
            }

            return dependencyObject as T;
        }

        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            // Return opens only when a file row is selected; Escape always closes with
            // WindowResult false, whatever is selected.
            if (e.Key == Key.Return)
            {
                if (dgFiles.SelectedItem != null)
                {
                    UploadFileSelectDialogViewModel vm = this.DataContext as UploadFileSelectDialogViewModel;
                    if (vm != null)
                    {
                        DownloadItemViewModel dvm = this.tvBookmarkTree.SelectedItem as DownloadItemViewModel;
                        if (dvm != null)
                        {
                            // ブックマークにアイテムを追加した場合はフォルダを展開状態にしておく
                            dvm.ItemExpanded = true;
                        }
                        vm.OpenButtonClick(sender, e);
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escキー押下で閉じる
                this.WindowResult = false;
                this.Close();
            }
        }

        // The buttons and the folder trees go to the view model, which lists the folder's files and
        // closes the dialog with the choice.
        private UploadFileSelectDialogViewModel ViewModel => DataContext as UploadFileSelectDialogViewModel;

        private void OpenButtonClick(object sender, RoutedEventArgs e) => ViewModel?.OpenButtonClick(sender, e);

        private void CancelButtonClick(object sender, RoutedEventArgs e) => ViewModel?.CancelButtonClick(sender, e);

        private void DownloadFileSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => ViewModel?.DownloadFileSelectedItemChanged(sender, e);

        private void LocalFileSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => ViewModel?.LocalFileSelectedItemChanged(sender, e);

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // As a preview handler this runs before the button's Click, so the selected download
            // folder is already expanded when the view model handles the click.
            DownloadItemViewModel dtvm = this.tvBookmarkTree.SelectedItem as DownloadItemViewModel;
            if (dtvm != null)
            {
                dtvm.ItemExpanded = true;
            }
        }
        #endregion
    }
}
