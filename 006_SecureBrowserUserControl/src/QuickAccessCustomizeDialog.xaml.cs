/*
 * Lets the user reorder quick access entries by dragging rows of the dgQuickAccess grid. A left
 * press records the row and start point, and once the mouse moves far enough a ghost adorner is
 * added and a blocking DoDragDrop begins. During the drag, the ghost follows the cursor and
 * DragOver draws a line under the hovered row. DragLeave on the first visible row or the last row
 * switches DropState to a top or bottom drop. When DoDragDrop returns, the target index is worked
 * out and the item is moved through MoveQuickAccessData, then all drag state and adorners are
 * cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// クイックアクセス項目のカスタマイズダイアログ
    /// </summary>
    public partial class QuickAccessCustomizeDialog : WindowBase
    {
        #region プロパティ

        /// <summary>
        /// Where the drop goes: beside the hovered row, at the very top of the list, or at the very
        /// end.
        /// </summary>
        private const int DROP_NORMAL = 0;
        private const int DROP_UP = 1;
        private const int DROP_BOTTOM = 2;

        /// <summary>
        /// Drag state lives in these fields between the row events; all of it is reset in the
        /// finally block after DoDragDrop returns.
        /// </summary>
        private DataGridRow dragItem = null;
        private Point dragStartPos = new Point();
        private DragAdorner dragGhost = null;
        private DataGridRow dragEnterItem = null;
        private Point dragEnterItemPt = new Point();
        /// <summary>
        /// The insertion line and the layer it sits on are replaced together each time the hovered
        /// row changes, so at most one line is shown.
        /// </summary>
        private AdornerLayer LineAdornerLayer = null;
        private LineAdorner LineAdorner = null;
        private int DropState = DROP_NORMAL;

        #endregion

        #region コントロールイベント

        /// <summary>
        /// 初期化します。
        /// </summary>
        public QuickAccessCustomizeDialog()
        {
            InitializeComponent();
        }

        // The buttons, keys and closing go to the view model, which edits the list and closes the dialog.
        private QuickAccessCustomizeViewModel ViewModel => DataContext as QuickAccessCustomizeViewModel;

        private void UpButtonClick(object sender, RoutedEventArgs e) => ViewModel?.UpButtonClick(sender, e);

        private void DownButtonClick(object sender, RoutedEventArgs e) => ViewModel?.DownButtonClick(sender, e);

        private void AddDelButtonClick(object sender, RoutedEventArgs e) => ViewModel?.AddDelButtonClick(sender, e);

        private void ResetButtonClick(object sender, RoutedEventArgs e) => ViewModel?.ResetButtonClick(sender, e);

        private void OkButtonClick(object sender, RoutedEventArgs e) => ViewModel?.OkButtonClick(sender, e);

        private void CancelButtonClick(object sender, RoutedEventArgs e) => ViewModel?.CancelButtonClick(sender, e);

        private void WindowKeyDown(object sender, KeyEventArgs e) => ViewModel?.WindowKeyDown(sender, e);

        private void DialogClosing(object sender, System.ComponentModel.CancelEventArgs e) => ViewModel?.DialogClosing(sender, e);

        /// <summary>
        /// Selects the row under the mouse by looking up its data item's index in the grid's Items;
        /// a row whose item is not found leaves the selection alone.
        /// </summary>
        private void dgQuickAccessRow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow obj = sender as DataGridRow;
            if (obj != null)
            {
                int n = this.dgQuickAccess.Items.IndexOf(obj.Item);
                if (n >= 0)
                {
                    // クリック行を選択する
                    this.dgQuickAccess.SelectedIndex = n;
                }
            }
        }
        private void dgQuickAccessRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any press on a row makes it the candidate drag source; the start point is only
            // updated when the row holds a QuickAccessDataViewModel.
            dragItem = sender as DataGridRow;
            if (dragItem != null)
            {
                QuickAccessDataViewModel vm = dragItem.DataContext as QuickAccessDataViewModel;
                if (vm != null)
                {
                    // Kept in row coordinates so the move handler can compare it with later
                    // positions in the same row; it is also handed to the ghost adorner.
                    dragStartPos = e.GetPosition(dragItem);
                }
            }
        }
        private void dgQuickAccessRow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DataGridRow obj = sender as DataGridRow;
            // A drag starts only while the left button is down, no drag is already running, and
            // the mouse is over the same row that was pressed.
            if (e.LeftButton == MouseButtonState.Pressed
                && dragGhost == null && dragItem == obj)
            {
                // マウスが一定のドラッグ操作と動きしている場合
                Point pos = e.GetPosition(obj);
                // Movement on either axis beyond the system minimum drag distance starts the drag,
                // so small jitters during a click do not.
                if (Math.Abs(pos.X - dragStartPos.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(pos.Y - dragStartPos.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // ドラッグドロップ状態
                    DropState = DROP_NORMAL;

                    // ゴースト表示
                    dgQuickAccess.AllowDrop = true;
                    // A DragAdorner built from the dragged row is added to the grid's adorner
                    // layer; dgQuickAccess.AllowDrop is switched on only for the length of this
                    // drag.
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(dgQuickAccess);
                    dragGhost = new DragAdorner(dgQuickAccess, obj, 0.5, dragStartPos);
                    layer.Add(dragGhost);

                    //ドラッグ開始
                    DragDropEffects dropResult = DragDrop.DoDragDrop(obj, obj, DragDropEffects.Move);

                    // DoDragDrop blocks until the drag ends, so the code below runs after the
                    // Drop, DragOver and DragLeave handlers have updated DropState and
                    // dragEnterItem; the finally block runs even on the early return below.
                    try
                    {
                        // Drag&Dropの操作順を取得する
                        QuickAccessCustomizeViewModel qvm = DataContext as QuickAccessCustomizeViewModel;
                        if (qvm != null && dropResult != DragDropEffects.None)
                        {
                            int nNewIndex = -1;
                            // Top and bottom drops ignore the hovered row: DROP_UP moves the item
                            // to index 0, and DROP_BOTTOM moves it to Count - 1, which is 5 when
                            // there are six rows.
                            if (DropState == DROP_UP)
                            {
                                // 上に挿入
                                nNewIndex = 0;
                            }
                            else if (DropState == DROP_BOTTOM)
                            {
                                // 下に挿入
                                nNewIndex = this.dgQuickAccess.Items.Count - 1;
                            }
                            else if (DropState == DROP_NORMAL && dragEnterItem != null)
                            {
                                // 自身の上が下なら無視する
                                int oldIndex = dragItem.GetIndex();
                                // Both indexes come from the rows themselves; dropping a row onto
                                // itself leaves the list unchanged.
                                int newIndex = dragEnterItem.GetIndex();
                                if (oldIndex == newIndex)
                                {
                                    return;
                                }

                                // Dragging row 4 onto row 1 gives index 2, while dragging row 1
                                // onto row 4 gives 4, so the index depends on the direction of
                                // travel; MoveQuickAccessData performs the move itself.
                                if (oldIndex > newIndex)
                                {
                                    // 上の行に挿入する
                                    nNewIndex = newIndex + 1;
                                }
                                else
                                {
                                    // 下の行に挿入する
                                    nNewIndex = newIndex;
                                }
                            }

                            // Stays -1 when no case applied, such as DROP_NORMAL with no hovered
                            // row, and then nothing is moved.
                            if (nNewIndex >= 0)
                            {
                                // クイックアクセス表示データ移動
                                QuickAccessDataViewModel qavm = obj.DataContext as QuickAccessDataViewModel;
                                if (qavm != null)
                                {
                                    // クイックアクセス表示データを移動する
                                    qvm.MoveQuickAccessData(qavm, nNewIndex);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // ゴーストを非表示
                        layer.Remove(dragGhost);
                        // Clearing dragGhost and dragItem lets the next press and move start a new
                        // drag; AllowDrop is turned off again on both the grid and gdGrid.
                        dragGhost = null;
                        dragItem = null;
                        dragEnterItem = null;
                        dragEnterItemPt = new Point();
                        if (LineAdornerLayer != null)
                        {
                            LineAdornerLayer.Remove(LineAdorner);
                            LineAdorner = null;
                            LineAdornerLayer = null;
                        }
                        dgQuickAccess.AllowDrop = false;
                        this.gdGrid.AllowDrop = false;
                    }
                }
            }
        }
        private void dgQuickAccessRow_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // ドラッグ中は追加表示オブジェクトの位置を更新
            if (dragGhost != null)
            {
                // Places the ghost at the cursor relative to the grid's top-left corner, with both
                // points taken in window coordinates: a cursor at (120, 80) with the grid at (20,
                // 30) gives offsets 100 and 50.
                Point pos = CursorInfo.GetNowPosition(this);
                Point dgpos = this.PointFromScreen(dgQuickAccess.PointToScreen(new Point(0, 0)));
                dragGhost.LeftOffset = pos.X - dgpos.X;
                dragGhost.TopOffset = pos.Y - dgpos.Y;
            }
        }
        private void dgQuickAccessRow_Drop(object sender, DragEventArgs e)
        {
            // Ignores drops that did not start from a row of this grid, because only the press
            // handler sets dragItem.
            if (dragItem == null)
            {
                return;
            }

            DataGridRow dropObj = sender as DataGridRow;
            if (dropObj == null)
            {
                return;
            }

            // With DROP_NORMAL the mouse-move code after DoDragDrop falls back to using
            // dragEnterItem.
            DropState = DROP_NORMAL;

            // Drag&Dropの操作順を取得する
            QuickAccessCustomizeViewModel qvm = DataContext as QuickAccessCustomizeViewModel;
            if (qvm != null)
            {
                QuickAccessDataViewModel qavm = dragItem.DataContext as QuickAccessDataViewModel;
                if (qavm != null)
                {
                    // 自身の上が下なら無視する
                    int nNewIndex = -1;
                    int oldIndex = dragItem.GetIndex();
                    int newIndex = dropObj.GetIndex();
                    // Uses the same index rule as the mouse-move code, with the row that received
                    // the drop as the target.
                    if (oldIndex == newIndex)
                    {
                        return;
                    }

                    if (oldIndex > newIndex)
                    {
                        // 上の行に挿入する
                        nNewIndex = newIndex + 1;
                    }
                    else
                    {
                        // 下の行に挿入する
                        nNewIndex = newIndex;
                    }
                    if (nNewIndex >= 0)
                    {
                        // クイックアクセス表示データを移動する
                        qvm.MoveQuickAccessData(qavm, nNewIndex);
                    }
                }
            }
        }
        private void dgQuickAccessRow_DragOver(object sender, DragEventArgs e)
        {
            // Being over a row again withdraws the grid-level drop target that DragLeave may have
            // opened for a top drop.
            this.gdGrid.AllowDrop = false;

            DataGridRow obj = sender as DataGridRow;
            // Work is done only when the hovered row changes, so repeated DragOver events on one
            // row do not rebuild the line.
            if (obj != null && obj != dragEnterItem)
            {
                dragEnterItem = null;
                dragEnterItemPt = new Point();
                if (LineAdornerLayer != null)
                {
                    LineAdornerLayer.Remove(LineAdorner);
                    LineAdorner = null;
                    LineAdornerLayer = null;
                }

                //ドロップ対象アイテムを記録して位置を取得しておく
                dragEnterItem = obj;
                // The row's top-left corner is stored in window coordinates.
                dragEnterItemPt = this.PointFromScreen(dragEnterItem.PointToScreen(new Point(0, 0)));

                //ドロップ対象アイテムにラインを描画する
                LineAdornerLayer = AdornerLayer.GetAdornerLayer(dgQuickAccess);
                LineAdorner = new LineAdorner(obj);
                LineAdorner.AllowDrop = true;
                LineAdorner.Color = new SolidColorBrush(Color.FromArgb(255, 44, 165, 221));
                LineAdorner.Thickness = 4;
                LineAdorner.StartPt = new Point(0, obj.ActualHeight - 2);
                LineAdorner.EndPt = new Point(obj.ActualWidth, obj.ActualHeight - 2);
                LineAdornerLayer.Add(LineAdorner);
            }
        }
        private void dgQuickAccessRow_DragLeave(object sender, DragEventArgs e)
        {
            DataGridRow obj = sender as DataGridRow;
            if (obj != null)
            {
                // 先頭行インデックスを取得する
                int nIndex = 0;
                // Finds the first row whose item is Visible, since hidden entries may come before
                // it; if no row is visible, the index stays 0.
                for (int i = 0; i < this.dgQuickAccess.Items.Count; i++)
                {
                    QuickAccessDataViewModel qavm = this.dgQuickAccess.Items[i] as QuickAccessDataViewModel;
                    if (qavm != null && qavm.Visible)
                    {
                        // 表示クイックアクセスデータを取得する
                        nIndex = i;
                        break;
                    }
                }

                // 先頭行判定
                if (obj.GetIndex() == nIndex)
                {
                    Point pos = e.GetPosition(obj);
                    // Leaving the top visible row within 5 pixels of its top edge means the cursor
                    // went above the list, which selects a top drop.
                    if (pos.Y < 5)
                    {
                        // 最上部にドロップ
                        e.Effects = DragDropEffects.Move;
                        // Opening gdGrid to drops lets the drag end above the rows; this time the
                        // line is drawn 1 pixel below the row's top edge instead of near its
                        // bottom.
                        this.gdGrid.AllowDrop = true;

                        // 初期化
                        dragEnterItem = null;
                        dragEnterItemPt = new Point();
                        if (LineAdornerLayer != null)
                        {
                            LineAdornerLayer.Remove(LineAdorner);
                            LineAdorner = null;
                            LineAdornerLayer = null;
                        }

                        //ドロップ対象アイテムにラインを描画する
                        LineAdornerLayer = AdornerLayer.GetAdornerLayer(dgQuickAccess);
                        LineAdorner = new LineAdorner(obj);
                        LineAdorner.AllowDrop = true;
                        LineAdorner.Color = new SolidColorBrush(Color.FromArgb(255, 44, 165, 221));
                        LineAdorner.Thickness = 4;
                        LineAdorner.StartPt = new Point(0, 1);
                        LineAdorner.EndPt = new Point(obj.ActualWidth, 1);
                        LineAdornerLayer.Add(LineAdorner);

                        // DropState keeps this value until a row's Drop handler sets it back to
                        // DROP_NORMAL, since DragOver does not change it.
                        DropState = DROP_UP;
                        return;
                    }
                }
                else if (obj.GetIndex() == dgQuickAccess.Items.Count - 1)
                {
                    // 初期化
                    dragEnterItem = null;
                    // Leaving the last row in any direction marks a bottom drop and redraws the
                    // line under that row, which also becomes the remembered hovered row.
                    dragEnterItemPt = new Point();
                    if (LineAdornerLayer != null)
                    {
                        LineAdornerLayer.Remove(LineAdorner);
                        LineAdorner = null;
                        LineAdornerLayer = null;
                    }

                    //ドロップ対象アイテムを記録して位置を取得しておく
                    dragEnterItem = obj;
                    dragEnterItemPt = this.PointFromScreen(dragEnterItem.PointToScreen(new Point(0, 0)));

                    //ドロップ対象アイテムにラインを描画する
                    LineAdornerLayer = AdornerLayer.GetAdornerLayer(dgQuickAccess);
                    LineAdorner = new LineAdorner(obj);
                    LineAdorner.AllowDrop = true;
                    LineAdorner.Color = new SolidColorBrush(Color.FromArgb(255, 44, 165, 221));
                    LineAdorner.Thickness = 4;
                    LineAdorner.StartPt = new Point(0, obj.ActualHeight - 2);
                    LineAdorner.EndPt = new Point(obj.ActualWidth, obj.ActualHeight - 2);
                    LineAdornerLayer.Add(LineAdorner);

                    DropState = DROP_BOTTOM;
                }
            }
        }

        #endregion
    }
}
