/*
 * Shows the saved form authentication entries in a data grid and lets the user open one in a
 * detail window or delete the selected ones. Row double click, Enter, the menu and the context
 * menu all lead to ShowDetailWindow. Delete and the delete items lead to RemoveEventFire, which
 * asks for confirmation, removes the rows through the FormAuthListViewModel in DataContext and
 * then raises FormAuthRemovedEvent with the deleted URLs. The public sort fields are updated on
 * each column click and applied again by SetSortDirection when the window loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfCommonLib;
using SecureBrowserUserControl.Properties;
using static WpfCommonLib.SSGPolicy.PortalSite;
using static WpfCommonLib.Logger;
using System.Dynamic;
using System.Windows.Documents;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// FormAuthListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FormAuthListWindow : WpfCommonLib.WindowBase
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private readonly Logger logger = Logger.Instance;

        /// <summary>
        /// グローバル設定情報
        /// </summary>
        private readonly GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// Set only while the detail window is being shown modally, and null at all other times, so
        /// the Closing handler can tell whether one is open.
        /// </summary>
        private FormAuthDetailWindow FormAuthDetailWin;

        /// <summary>
        /// ソート：カラムインデックス
        /// </summary>
        public int SortIndex = 0;

        /// <summary>
        /// ソート：カラムパス
        /// </summary>
        public string SortPath = "URL";

        /// <summary>
        /// ソート：ソートする方向
        /// </summary>
        public ListSortDirection? SortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// フォーム認証削除イベント
        /// </summary>
        public event EventHandler<FormAuthRemovedEventArgs> FormAuthRemovedEvent;

        public FormAuthListWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // データグリッドでの同一項目をソートが可能となる
            SetSortDirection();
        }

        /// <summary>
        /// メニュー展開処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                // The button sits inside a MenuItem's template, so the owning MenuItem is located
                // by walking up the visual tree, and its submenu is toggled by hand.
                var objOwnerMenuItem = SysUtil.FindParent<MenuItem>(btn);
                if (objOwnerMenuItem != null)
                {
                    objOwnerMenuItem.IsSubmenuOpen = !objOwnerMenuItem.IsSubmenuOpen;

                    // PART_Popup is the standard template part name of a WPF MenuItem popup; the
                    // fade is applied only when the template provides it.
                    var popup = objOwnerMenuItem.Template.FindName("PART_Popup", objOwnerMenuItem) as System.Windows.Controls.Primitives.Popup;
                    if (popup != null)
                    {
                        popup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
                    }

                    // Focus is moved to the menu item only when the submenu has just been opened,
                    // so keyboard navigation can reach its items.
                    if (objOwnerMenuItem.IsSubmenuOpen)
                    {
                        objOwnerMenuItem.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// 行「Double Click」イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 詳細ウィンドウを表示する
            this.ShowDetailWindow();
        }

        /// <summary>
        /// 行「KeyDown」イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridRow_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete and Enter are handled here at row level; for Enter, e.Handled is needed
            // because the DataGrid would otherwise also process the key and move the current row
            // down.
            if (e.Key == Key.Delete)
            {
                // 削除イベントを発火する
                this.RemoveEventFire();
            }
            else if (e.Key == Key.Return)
            {
                // 詳細ウィンドウを表示する
                this.ShowDetailWindow();
                // データグリッドへイベント送付を禁止する
                e.Handled = true;
            }
        }

        /// <summary>
        /// 詳細ウインドウ表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MiDetail_Click(object sender, RoutedEventArgs e)
        {
            // 詳細ウィンドウ表示
            this.ShowDetailWindow();
        }

        /// <summary>
        /// 選択フォーム認証の削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MiDelete_Click(object sender, RoutedEventArgs e)
        {
            // 削除イベントを発火する
            this.RemoveEventFire();
        }

        /// <summary>
        /// 詳細ウインドウ表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CtxDetail_Click(object sender, RoutedEventArgs e)
        {
            // 詳細ウィンドウ表示
            this.ShowDetailWindow();
        }

        /// <summary>
        /// 選択フォーム認証の削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CtxDelete_Click(object sender, RoutedEventArgs e)
        {
            // 削除イベントを発火する
            this.RemoveEventFire();
        }

        /// <summary>
        /// ソートイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgDataList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Stores the clicked column and the direction this click produces, so SetSortDirection
            // can apply it again later. e.Handled is not set, so the DataGrid's own sorting still
            // runs.
            SortIndex = e.Column.DisplayIndex;
            SortPath = e.Column.SortMemberPath;

            // Unsorted or descending gives ascending, ascending gives descending; for example a
            // second click on the URL column, now ascending, stores Descending.
            if (e.Column.SortDirection == null || e.Column.SortDirection == ListSortDirection.Descending)
            {
                SortDirection = ListSortDirection.Ascending;
            }
            else
            {
                SortDirection = ListSortDirection.Descending;
            }
        }

        /// <summary>
        /// ソート：ソート方向設定処理
        /// </summary>
        public void SetSortDirection()
        {
            //カラムがIndexを超えてる場合はIndex計算不可
            if (this.dgDataList.Columns != null && this.dgDataList.Columns.Count > 0)
            {
                // Applies the stored SortIndex, SortPath and SortDirection to the grid, so that a
                // sort chosen earlier is shown again, including the header arrow.
                DataGridColumn objColumn = null;
                try
                {
                    // The column is looked up before the sort descriptions are cleared, so an
                    // out-of-range SortIndex throws here and leaves the existing sort untouched.
                    objColumn = this.dgDataList.Columns[SortIndex];

                    dgDataList.Items.SortDescriptions.Clear();
                    // A null SortDirection is treated as Descending, both for the sort itself and
                    // for the header arrow below.
                    if (SortDirection == null)
                    {
                        dgDataList.Items.SortDescriptions.Add(new SortDescription(SortPath,
                            ListSortDirection.Descending));
                    }
                    else
                    {
                        dgDataList.Items.SortDescriptions.Add(new SortDescription(SortPath,
                            (ListSortDirection)SortDirection));
                    }

                    // Every column's arrow is reset first so that only the sorted column shows
                    // one.
                    foreach (var col in this.dgDataList.Columns)
                    {
                        col.SortDirection = null;
                    }


                    // 取得したデータグリッドの「SortIndex」が押された場合、SortDirectionを設定する
                    if (SortDirection == null)
                    {
                        objColumn.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        objColumn.SortDirection = SortDirection;
                    }

                    // データグリッドの描画を更新する
                    dgDataList.Items.Refresh();
                }
                catch (Exception ex)
                {
                    // Failures are only logged; the window keeps its current order and stays
                    // usable.
                    this.logger.WriteErrorLog(ex.Message);
                    this.logger.WriteErrorLog(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// フォーム認証削除イベントを発火する
        /// </summary>
        private void RemoveEventFire()
        {
            // 削除する場合
            MessageBoxResult result = System.Windows.MessageBox.Show(this,
                Properties.Resources.msgDeleteAuthData,
                GrobalInfo.dlgComTitle,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Exclamation);

            // Cancel or closing the dialog leaves the list and the selection unchanged.
            if (result == MessageBoxResult.OK)
            {
                // データグリッドの選択アイテム数が1以上の場合
                if (this.dgDataList.SelectedItems != null && this.dgDataList.SelectedItems.Count > 0)
                {
                    // The URLs are collected for the removal event, and the item objects for
                    // removal from the view model; rows that are not PortalSite.Item are skipped
                    // in both.
                    List<string> listDeleteAuthUrl = new List<string>();
                    List<WpfCommonLib.SSGPolicy.PortalSite.Item> DeleteAuthList = new List<WpfCommonLib.SSGPolicy.PortalSite.Item>();

                    // フォーム認証一覧を取得する
                    var objFormAuthListvm = this.DataContext as FormAuthListViewModel;

                    // The selection is copied into lists before RemoveData runs, because removing
                    // rows changes SelectedItems while it would be enumerated.
                    foreach (var item in this.dgDataList.SelectedItems)
                    {
                        var objDeleteAuth = item as WpfCommonLib.SSGPolicy.PortalSite.Item;
                        if (objDeleteAuth != null)
                        {
                            // フォーム認証一覧から対象のデータを削除する
                            listDeleteAuthUrl.Add(objDeleteAuth.URL);
                            DeleteAuthList.Add(objDeleteAuth);
                        }
                    }

                    // Without a FormAuthListViewModel as DataContext the grid is left as it is,
                    // but the removal event is still raised with the collected URLs.
                    if (objFormAuthListvm != null)
                    {
                        // 選択した一覧をフォーム認証一覧から削除
                        objFormAuthListvm.RemoveData(DeleteAuthList);
                    }

                    // フォーム認証削除イベントを発応する
                    this.FormAuthRemovedEvent(this, new FormAuthRemovedEventArgs(listDeleteAuthUrl));
                }
            }
        }

        /// <summary>
        /// フォーム認証詳細ウィンドウ表示
        /// </summary>
        private void ShowDetailWindow()
        {
            // 選択データが取得できた場合にウィンドウを表示する
            if (this.dgDataList.SelectedItem != null)
            {

                var selectItem = this.dgDataList.SelectedItem as WpfCommonLib.SSGPolicy.PortalSite.Item;

                if (this.dgDataList.SelectedItems != null)
                {
                    // With more than one row selected, the first entry of SelectedItems is shown;
                    // with one row, SelectedItem is used.
                    if (this.dgDataList.SelectedItems.Count > 1)
                    {
                        selectItem = this.dgDataList.SelectedItems[0] as WpfCommonLib.SSGPolicy.PortalSite.Item;                       
                    } 
                    else
                    {
                        selectItem = this.dgDataList.SelectedItem as WpfCommonLib.SSGPolicy.PortalSite.Item;
                    }
                }

                if (selectItem != null)
                {
                    // フォーム認証詳細ウィンドウがNullの場合にインスタンスを作成する
                    if (this.FormAuthDetailWin == null)
                    {
                        // A new detail window is created for each display, because the field is
                        // reset to null once the dialog has closed.
                        this.FormAuthDetailWin = new FormAuthDetailWindow();
                    }

                    //フォーム認証詳細ビューのインスタンスを作成しインスタンスへデータ転送する
                    var objFormAuthVm = new FormAuthDetailViewModel(selectItem);

                    // Each display gets a fresh FormAuthDetailViewModel built from the chosen
                    // item, and the list window as owner so the dialog is centred on it.
                    this.FormAuthDetailWin.DataContext = objFormAuthVm;
                    this.FormAuthDetailWin.Owner = this;
                    this.FormAuthDetailWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // 「モーダル」で表示する
                    this.FormAuthDetailWin.ShowDialog();

                    // フォーム認証詳細ウィンドウをNullにして初期化する
                    this.FormAuthDetailWin = null;
                }
            }
        }

        /// <summary>
        /// Closing the list window also closes a detail window that is still open.
        /// </summary>
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            // ウィンドウが開いている場合
            if (this.FormAuthDetailWin != null)
            {
                // 詳細ウィンドウを閉じる
                this.FormAuthDetailWin.Close();
            }
        }
    }
}
