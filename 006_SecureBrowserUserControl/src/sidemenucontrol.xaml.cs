/*
 * Backs a side panel that shows a title bar and a tree of TreeDataViewModel items, and reports
 * what the user does in that tree to its host through events instead of changing the data itself.
 * Boolean dependency properties show or collapse the title and each context-menu entry. Menu
 * clicks raise ContextMenuClick with a MenuKind, selection changes raise SelectedTreeItemChanged,
 * and a click on a file item raises TreeItemDoubleClick. Drag and drop runs through shared
 * instance fields: button-down records the item and start point, mouse move starts a blocking
 * DoDragDrop with a ghost adorner, enter/leave and QueryContinueDrag track the hovered item and
 * the before/after position, and Drop raises the bubbling TreeItemDrop event. Select and UnSelect
 * let the host change the selection from code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WpfCommonLib;
namespace SecureBrowserUserControl
{
    /// <summary>
    /// SideMenuControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SideMenuControl : UserControl
    {
        /// <summary>
        /// Raised from the drop handler with a TreeItemDropEventArgs that carries the dragged
        /// item's data, the target item's data and the before/after flag. Because it bubbles,
        /// handlers on ancestors of this control receive it as well.
        /// </summary>
        public static readonly RoutedEvent TreeItemDropEvent =
            EventManager.RegisterRoutedEvent("TreeItemDrop", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SideMenuControl));
        public event RoutedEventHandler TreeItemDrop
        {
            add { AddHandler(TreeItemDropEvent, value); }
            remove { RemoveHandler(TreeItemDropEvent, value); }
        }

        /// <summary>
        /// Holds the element that got the last left-button press. The release handler toggles the
        /// tree only when the release lands on that same element.
        /// </summary>
        private object downSender = null;
        //マウスダウン時のTreeViewItem
        TreeViewItem dragItem = null;
        //マウスダウン時の位置
        Point dragStartPos = new Point();
        //ドラッグ中に表示するゴーストアドーナ
        DragAdorner dragGhost = null;
        //子要素へ移動しているかどうか
        bool IsEnter = false;
        // ドラッグエンターした対象のアイテム
        TreeViewItem dragEnterItem = null;
        //ドラッグエンターしているときのドラッグ位置座標
        Point dragEnterItemPt = new Point();
        //指定ターゲットへ新規追加するフラグ
        bool IsInsertBefore = false;


        #region 依存関係変数宣言
        //アイコン
        public static readonly DependencyProperty SideIconProperty = DependencyProperty.Register(
            "SideIcon",
            typeof(ImageSource),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(null)
        );
        public ImageSource SideIcon
        {
            get { return (ImageSource)GetValue(SideIconProperty); }
            set { SetValue(SideIconProperty, value); }
        }

        //タイトル
        public static readonly DependencyProperty SideTitleProperty = DependencyProperty.Register(
            "SideTitle",
            typeof(string),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata("")
        );
        public string SideTitle
        {
            get { return (string)GetValue(SideTitleProperty); }
            set { SetValue(SideTitleProperty, value); }
        }
        #endregion

        /// <summary>
        /// コンテキストメニュー表示可不可
        /// </summary>
        public static readonly DependencyProperty IsContextMenuUsableProperty = DependencyProperty.Register(
            "IsContextMenuUsable",
            typeof(bool),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsContextMenuUsableChanged))
        );
        public bool IsContextMenuUsable
        {
            get { return (bool)GetValue(IsContextMenuUsableProperty); }
            set { SetValue(IsContextMenuUsableProperty, value); }
        }

        /// <summary>
        /// Shows or collapses trMenu to match the new value. WPF calls a property-changed callback
        /// only when the value actually changes, so while the property keeps its default of true,
        /// trMenu keeps whatever visibility the markup gives it. The same holds for the other
        /// visibility callbacks below.
        /// </summary>
        private static void OnIsContextMenuUsableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control
                = obj as SideMenuControl;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.trMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    control.trMenu.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// ツリーノード編集可否
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable",
            typeof(bool),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsEditableChanged))
        );
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Shows or collapses the edit entry miEdit. This is separate from the per-item IsEditable
        /// on TreeDataViewModel, which gates F2 editing, dragging and drop highlighting.
        /// </summary>
        private static void OnIsEditableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control
                = obj as SideMenuControl;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.miEdit.Visibility = Visibility.Visible;
                }
                else
                {
                    control.miEdit.Visibility = Visibility.Collapsed;
                }
            }
        }



        /// <summary>
        /// ツリーノード削除可否
        /// </summary>
        public static readonly DependencyProperty IsDeletableProperty = DependencyProperty.Register(
            "IsDeletable",
            typeof(bool),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsDeletableChanged))
        );
        public bool IsDeletable
        {
            get { return (bool)GetValue(IsDeletableProperty); }
            set { SetValue(IsDeletableProperty, value); }
        }

        /// <summary>
        /// Shows or collapses miDelete. Visibility is independent of IsEnabled, which the
        /// context-menu opening handler sets from whether an item is selected, so a visible entry
        /// can still be disabled.
        /// </summary>
        private static void OnIsDeletableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control
                = obj as SideMenuControl;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.miDelete.Visibility = Visibility.Visible;
                }
                else
                {
                    control.miDelete.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// すべて削除可否
        /// </summary>
        public static readonly DependencyProperty IsAllDeletableProperty = DependencyProperty.Register(
            "IsAllDeletable",
            typeof(bool),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsAllDeletableChanged))
        );
        public bool IsAllDeletable
        {
            get { return (bool)GetValue(IsAllDeletableProperty); }
            set { SetValue(IsAllDeletableProperty, value); }
        }

        /// <summary>
        /// Shows or collapses miAllDelete. Its header text is reloaded from GrobalSettingInfo each
        /// time the tree's context menu opens.
        /// </summary>
        private static void OnIsAllDeletableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control
                = obj as SideMenuControl;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.miAllDelete.Visibility = Visibility.Visible;
                }
                else
                {
                    control.miAllDelete.Visibility = Visibility.Collapsed;
                }
            }
        }




        /// <summary>
        /// ツリーノード追加可否
        /// </summary>
        public static readonly DependencyProperty IsRegistableProperty = DependencyProperty.Register(
            "IsRegistable",
            typeof(bool),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsRegistableChanged))
        );
        public bool IsRegistable
        {
            get { return (bool)GetValue(IsRegistableProperty); }
            set { SetValue(IsRegistableProperty, value); }
        }

        /// <summary>
        /// Shows or collapses the create entry miCreate, whose click raises ContextMenuClick with
        /// MenuKind.ADD.
        /// </summary>
        private static void OnIsRegistableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control
                = obj as SideMenuControl;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.miCreate.Visibility = Visibility.Visible;
                }
                else
                {
                    control.miCreate.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// ツリーデータ
        /// </summary>
        public static readonly DependencyProperty TreeViewDataProperty = DependencyProperty.Register(
            "TreeViewData",
            typeof(ObservableCollection<TreeDataViewModel>),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(null)
        );
        /// <summary>
        /// Root list of the tree. Select searches it recursively through each item's Nodes
        /// collection.
        /// </summary>
        public ObservableCollection<TreeDataViewModel> TreeViewData
        {
            get { return (ObservableCollection<TreeDataViewModel>)GetValue(TreeViewDataProperty); }
            set { SetValue(TreeViewDataProperty, value); }
        }

        /// <summary>
        /// 選択したTreeViewItem
        /// </summary>
        public static readonly DependencyProperty SelectedTreeViewItemProperty = DependencyProperty.Register(
            "SelectedTreeViewItem",
            typeof(TreeViewItem),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(null)
        );
        public TreeViewItem SelectedTreeViewItem
        {
            get { return (TreeViewItem)GetValue(SelectedTreeViewItemProperty); }
            set { SetValue(SelectedTreeViewItemProperty, value); }
        }

        /// <summary>
        /// Tree表示非表示
        /// </summary>
        public static readonly DependencyProperty TreeViewVisibilityProperty = DependencyProperty.Register(
            "TreeViewVisibility",
            typeof(Visibility),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(Visibility.Collapsed)
        );
        public Visibility TreeViewVisibility
        {
            get { return (Visibility)GetValue(TreeViewVisibilityProperty); }
            set { SetValue(TreeViewVisibilityProperty, value); }
        }

        /// <summary>
        /// 選択しているアイテム
        /// </summary>
        public object SelectedItem
        {
            // Reads the TreeView's selection on every call. As a plain read-only property it
            // raises no change notification, so a host follows changes through
            // SelectedTreeItemChanged.
            get { return trViewData.SelectedItem; }
        }

        /// <summary>
        /// 高さ制限
        /// </summary>
        public static readonly DependencyProperty IsViewMinHeight = DependencyProperty.Register(
            "ViewMinHeight",
            typeof(double),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(150.0, new PropertyChangedCallback(OnIsViewMinHeight))
        );
        public double ViewMinHeight
        {
            get { return (double)GetValue(IsViewMinHeight); }
            set { SetValue(IsViewMinHeight, value); }
        }

        /// <summary>
        /// Copies the new value to trViewData.MinHeight only when it is greater than zero. A value
        /// of 0 or below leaves the current MinHeight in place, for example setting 100 and then 0
        /// keeps 100.
        /// </summary>
        private static void OnIsViewMinHeight(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control = obj as SideMenuControl;
            if (control != null)
            {
                if ((double)e.NewValue > 0)
                {
                    control.trViewData.MinHeight = (double)e.NewValue;
                }
            }
        }


        /// <summary>
        /// TITLE表示有無フラグ
        /// </summary>
        public static readonly DependencyProperty IsTitleVisivleProperty = DependencyProperty.Register(
            "IsTitleVisivle",
            typeof(bool),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(
                                            true,
                                            new PropertyChangedCallback(OnIsTitleVisivleChanged)
                                          )
        );
        public bool IsTitleVisivle
        {
            get { return (bool)GetValue(IsTitleVisivleProperty); }
            set { SetValue(IsTitleVisivleProperty, value); }
        }

        /// <summary>
        /// Shows or collapses bdTitle. Collapsed also removes the title area from layout, so the
        /// tree moves up into its space.
        /// </summary>
        private static void OnIsTitleVisivleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SideMenuControl control
                = obj as SideMenuControl;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.bdTitle.Visibility = Visibility.Visible;
                }
                else
                {
                    control.bdTitle.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// TreeViewのMarginプロパティ
        /// </summary>
        public static readonly DependencyProperty TreeViewMarginProperty = DependencyProperty.Register(
            "TreeViewMargin",
            typeof(Thickness),
            typeof(SideMenuControl),
            new FrameworkPropertyMetadata(new Thickness(0))
        );
        public Thickness TreeViewMargin
        {
            get { return (Thickness)GetValue(TreeViewMarginProperty); }
            set { SetValue(TreeViewMarginProperty, value); }
        }



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SideMenuControl()
        {
            // InitializeComponent creates the named elements such as trViewData, trMenu, bdTitle
            // and the menu items, which the property callbacks and event handlers use directly.
            InitializeComponent();
        }

        /// <summary>
        /// TreeViewのコンテキストメニュー表示前イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trViewData_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Runs before the tree's context menu opens. Marking the event handled cancels the
            // menu, which happens only when the selected item is neither editable nor has its
            // context menu enabled. Edit and Delete are enabled only while a TreeDataViewModel is
            // selected. A selection of some other type counts the same as no selection.
            TreeView tree = sender as TreeView;
            if (tree != null)
            {
                miAllDelete.Header = GrobalSettingInfo.GetInstance().ctxAlldelete;

                //個別のメニュー構成変更
                TreeDataViewModel t = tree.SelectedItem as TreeDataViewModel;
                if ((t != null) && (!t.IsEditable) && (!t.IsEnabledContextMenu))
                {
                    e.Handled = true;
                }
                if (t == null)
                {
                    //項目選択がなされていない場合はEdit/Deleteをブロック
                    miEdit.IsEnabled = false;
                    miDelete.IsEnabled = false;


                }
                else
                {
                    miEdit.IsEnabled = true;
                    miDelete.IsEnabled = true;
                }
            }
        }
        #region ContextMenuClick
        /// <summary>
        /// コンテキストメニュークリックイベント
        /// </summary>
        public event EventHandler<ContextMenuClickEventArgs> ContextMenuClick;
        /// <summary>
        /// コンテキストメニュークリックのイベント発火
        /// </summary>
        /// <param name="e">コンテキストメニュークリックイベントパラメータ</param>
        protected virtual void OnContextMenuClick(ContextMenuClickEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation. The other On… methods use the
            // same pattern.
            EventHandler<ContextMenuClickEventArgs> handler = ContextMenuClick; 

            if (handler != null)
            {
                handler(this, e);                
            }
        }




        /// <summary>
        /// コンテキストメニュー新規クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miCreate_Click_1(object sender, RoutedEventArgs e)
        {
            // Each menu entry only raises ContextMenuClick with its MenuKind. The host carries out
            // the add, delete, edit or delete-all itself.
            OnContextMenuClick(new ContextMenuClickEventArgs(MenuKind.ADD));
        }

        /// <summary>
        /// コンテキストメニュー削除クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miDelete_Click_1(object sender, RoutedEventArgs e)
        {
            OnContextMenuClick(new ContextMenuClickEventArgs(MenuKind.DELETE));
        }

        /// <summary>
        /// コンテキストメニュー編集クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miEdit_Click_1(object sender, RoutedEventArgs e)
        {
            OnContextMenuClick(new ContextMenuClickEventArgs(MenuKind.EDIT));
        }

        /// <summary>
        /// コンテキストメニュー全削除クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miAllDelete_Click_1(object sender, RoutedEventArgs e)
        {
            OnContextMenuClick(new ContextMenuClickEventArgs(MenuKind.ALLDEL));
        }
        #endregion
        /// <summary>
        /// TreeViewItemの右クリックイベント　右クリック時は選択状態とする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selecting on right-click makes the context menu act on the item under the cursor.
            // Marking the event handled stops it from bubbling to ancestor TreeViewItems, whose
            // handlers would otherwise select the parent instead.
            if (sender is TreeViewItem)
            {
                TreeViewItem tvi = sender as TreeViewItem;
                tvi.IsSelected =true;
                e.Handled = true;
            }
        }

        private void trViewData_KeyDown_1(object sender, KeyEventArgs e)
        {
            // F2 puts the selected item into edit mode only when its IsEditable is true.
            // Non-editable items and selections that are not TreeDataViewModel are ignored.
            if (e.Key == Key.F2)
            {
                TreeDataViewModel t = trViewData.SelectedItem as TreeDataViewModel;
                if ((t != null) && (t.IsEditable))
                {
                    t.IsInEditMode = true;
                }
            }
        }


        /// <summary>
        /// Titleクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void title_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Works on the tree's current selection, and does nothing when none is selected. For a
            // directory it walks up from the clicked element to the nearest TreeViewItem and flips
            // IsExpanded. For any other item it raises TreeItemDoubleClick with the selected data.
            TreeDataViewModel t = trViewData.SelectedItem as TreeDataViewModel;
            if (t == null)
                return;

            if (t.IsDirectory)
            {
                TreeViewItem treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                if (treeViewItem != null)
                    treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
            }
            else
            {
                OnTreeItemDoubleClick(new TreeItemDoubleClickEventArgs(t));
            }

        }

        /// <summary>
        /// Within this class it is raised only from the left-button-up handler, for a selected
        /// non-directory item, not from a real double click.
        /// </summary>
        public event EventHandler<TreeItemDoubleClickEventArgs> TreeItemDoubleClick;
        protected virtual void OnTreeItemDoubleClick(TreeItemDoubleClickEventArgs e)
        {
            EventHandler<TreeItemDoubleClickEventArgs> handler = TreeItemDoubleClick;

            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// ダブルクリック時のイベント発生抑止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks every double click on an item as handled, so no MouseDoubleClick handlers run
            // for it. Opening a file goes through the button-up path instead.
            e.Handled = true;
        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Records the pressed element only while the left button is down. The matching
            // button-up handler compares against it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                downSender = sender;
            }
        }

        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            // The tree is toggled between Visible and Collapsed only when the release lands on the
            // same element as the last press. A press on one element followed by a release on
            // another leaves the tree unchanged.
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (sender == downSender)
                {
                    if (trViewData.Visibility == Visibility.Visible)
                    {
                        trViewData.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        trViewData.Visibility = Visibility.Visible;
                    }
                }
            }
        }




        #region Drag and Drop

        /// <summary>
        /// TreeViewItemで左ボタンを押した際に発生　ドラッグ開始準備
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseLeftButtonDown tunnels from the outermost TreeViewItem to the innermost,
            // so this runs once per level and the last assignment wins. For example, with editable
            // folder A holding a non-editable file b, a press on b first sets dragItem to A and
            // then to null. Only an editable item keeps dragItem set, and dragStartPos is then
            // taken relative to that item.
            dragItem = sender as TreeViewItem;
            if (dragItem != null)
            {
                TreeDataViewModel selectTree = dragItem.DataContext as TreeDataViewModel;
                if(selectTree != null)
                {
                    if(!selectTree.IsEditable)
                    {
                        dragItem = null;
                        return;
                    }
                    else
                    {
                        dragStartPos = e.GetPosition(dragItem);
                    }
                }                
            }
        }

        /// <summary>
        /// TreeViewItemでマウス移動時に呼ばれるイベント
        /// ドラッグ操作はここから始める
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only from the item recorded at button-down, and only while no ghost
            // exists, so nested items receiving the same tunneled move event cannot start a second
            // drag.
            TreeViewItem tvi = sender as TreeViewItem;

            if (e.LeftButton == MouseButtonState.Pressed &&
                dragGhost == null &&
                dragItem == tvi)
            {
                //ドラッグが開始できるのかを検査
                Point p = e.GetPosition(tvi);
                // The drag begins once the cursor moves beyond the system minimum drag distance on
                // either axis. For example, from a start of (10,5), a move to (10,9) shifts Y by 4
                // and starts the drag only if MinimumVerticalDragDistance is below 4.
                if ((Math.Abs(p.X - dragStartPos.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(p.Y - dragStartPos.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    //ドロップを受け取れるようにする
                    trViewData.AllowDrop = true;




                    //アドーナレイヤーを取得
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(dragItem);
                    //ゴースト要素に変更した要素をセット
                    
                    dragGhost = new DragAdorner(dragItem, tvi, 0.5, dragStartPos);//ゴースト要素としてセット
                    // The ghost is added to the dragged item's adorner layer, drawn at half
                    // opacity from the recorded start point.
                    layer.Add(dragGhost);

                    // DoDragDrop blocks until the drop completes or is cancelled, so the cleanup
                    // below runs after every drag whatever its outcome. Afterwards the ghost is
                    // removed, the fields are reset and the tree stops accepting drops.
                    DragDrop.DoDragDrop(tvi, tvi, DragDropEffects.Move);

                    layer.Remove(dragGhost);
                    dragGhost = null;
                    dragItem = null;
                    trViewData.AllowDrop = false;
                }
            }
        }

        /// <summary>
        /// ドラッグ中にマウスが移動した際に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Called repeatedly on the drag source while the drag runs. It moves the ghost and
            // updates the before/after marker on the hovered item. Nothing happens without an
            // active ghost or an enclosing Window.
            if (dragGhost != null)
            {
                Window win = FindVisualParent<Window>(this);
                if (win != null)
                {
                    // pc comes from CursorInfo.GetNowPosition for the dragged item, and wpc is the
                    // dragged item's top-left corner in window coordinates. Their difference
                    // becomes the ghost's offsets.
                    Point pc = CursorInfo.GetNowPosition(dragItem);//ドラッグ アイテム 'や ビジュアルからの相対位置
                    Point wpc = win.PointFromScreen(dragItem.PointToScreen(new Point(0, 0)));//スクリーンからウィンドウ座標に変換

                    dragGhost.LeftOffset = pc.X - wpc.X;
                    dragGhost.TopOffset = pc.Y - wpc.Y;


                    #region 移動先のツリーを反転処理
                    if (dragEnterItem != null)
                    {
                        TreeDataViewModel tDataViewModel = dragEnterItem.DataContext as TreeDataViewModel;
                        if ((tDataViewModel != null) && (!tDataViewModel.IsDirectory)&& (tDataViewModel.IsEditable))
                        {
                            // The marker and IsInsertBefore apply only to editable non-directory
                            // targets, since folders are highlighted in DragEnter instead.
                            // Example: if the entered item's top is at Y=100 and its height is 20,
                            // the midpoint is 110. A cursor Y of 111 draws a bottom border and
                            // means insert after, while 105 draws a top border and means insert
                            // before. Over a folder, IsInsertBefore keeps its last value.
                            if (pc.Y > dragEnterItemPt.Y + dragEnterItem.ActualHeight / 2)
                            {
                                dragEnterItem.BorderThickness = new Thickness(0, 0, 0, 2);
                                IsInsertBefore = false;
                            }
                            else
                            {
                                dragEnterItem.BorderThickness = new Thickness(0, 2, 0, 0);
                                IsInsertBefore = true;
                            }

                            dragEnterItem.BorderBrush = Brushes.DodgerBlue;
                        }
                    }

                    #endregion

                    
                }
            }



        }




        /// <summary>
        /// ドロップされた際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_Drop(object sender, DragEventArgs e)
        {
            // Only drags started by this control set dragItem. Because Drop bubbles through nested
            // items, the innermost handler clears dragItem, and the ancestors' handlers then
            // return here.
            if (dragItem == null)
            {
                return;
            }
            var targetTVI = sender as TreeViewItem;
            if (targetTVI == null)
            {
                return;
            }

            //枠線色と背景色を元へ戻す
            targetTVI.BorderBrush = Brushes.Transparent;
            // Clears the folder highlight set in DragEnter. BorderThickness is left unchanged at
            // this point.
            targetTVI.Background = Brushes.Transparent;


            // Either value is null when the item's DataContext is not a TreeDataViewModel, and it
            // is passed on as null in the event.
            TreeDataViewModel targetData = targetTVI.DataContext as TreeDataViewModel;
            TreeDataViewModel dragData = dragItem.DataContext as TreeDataViewModel;

            
            // The host receives the dragged and target data plus IsInsertBefore as last computed
            // in QueryContinueDrag, and performs the move itself.
            RaiseEvent(new TreeItemDropEventArgs(TreeItemDropEvent, dragData, targetData, IsInsertBefore));

            // Resets the drag-target state so the next DragEnter is processed. dragItem is cleared
            // again after DoDragDrop returns.
            dragItem = null;
            IsEnter = false;
            dragEnterItem = null;

        }

        /// <summary>
        /// ドラッグ＆ドロップの移動先でのエンターイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_DragEnter_1(object sender, DragEventArgs e)
        {
            // When a nested item has already taken the enter, the same bubbled event reaching its
            // ancestor items is ignored. The entered item therefore stays the innermost one until
            // DragLeave clears IsEnter.
            if (IsEnter)
            {
                //子要素でEnterしていたら経由地として処理しない
                return;
            }

            TreeViewItem tvi = sender as TreeViewItem;
            if (tvi != null)
            {
                TreeDataViewModel target = tvi.DataContext as TreeDataViewModel;
                // Only editable folders get the highlight, because only folders accept a drop into
                // them. Files and non-editable items are still recorded as the entered item.
                if ((target != null) && (target.IsDirectory) && (target.IsEditable))
                {
                    //フォルダのみドロップ可能なので,変更はフォルダ要素のみに
                    tvi.BorderBrush = Brushes.DodgerBlue;
                    tvi.Background = Brushes.LightSkyBlue;
                }

                // Even without a highlight, the item becomes dragEnterItem, so QueryContinueDrag
                // can draw the before/after marker on editable files.
                IsEnter = true;
                dragEnterItem = tvi;
                Window win = FindVisualParent<Window>(this);
                if (win != null)
                {
                    // Stores the item's top-left corner in window coordinates. QueryContinueDrag
                    // compares the cursor Y against this point plus half the item's height.
                    // Without a Window the previous value is kept.
                    dragEnterItemPt = win.PointFromScreen(dragEnterItem.PointToScreen(new Point(0, 0)));//ツリー位置
                }


            }
        }

        /// <summary>
        /// ドラッグ＆ドロップの移動先でリーブしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_DragLeave_1(object sender, DragEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;

            // Only the currently entered item restores its look and clears the enter state. A
            // leave bubbling from other items is ignored.
            if ((tvi != null) && (tvi == dragEnterItem))
            {
                // Resets the thickness that QueryContinueDrag changed to a 2-pixel top or bottom
                // marker.
                tvi.BorderThickness = new Thickness(0, 1, 0, 1);//枠線の大きさを元に戻す
                tvi.BorderBrush = Brushes.Transparent;//枠線色を透明へ
                tvi.Background = Brushes.Transparent;//背景色を透明へ

                IsEnter = false;
                dragEnterItem = null;
                dragEnterItemPt = new Point();
            }
        }
        #endregion


        private void trViewData_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null value is forwarded when the selection is cleared or the new item is not a
            // TreeDataViewModel.
            TreeDataViewModel t = e.NewValue as TreeDataViewModel;

            OnSelectedTreeItemChanged(new SelectedTreeDataChangedEventArgs(t));
        }

        #region Selected
        /// <summary>
        /// 選択アイテム変更イベント
        /// </summary>
        public event EventHandler<SelectedTreeDataChangedEventArgs> SelectedTreeItemChanged;
        /// <summary>
        /// 選択アイテム変更のイベント発火
        /// </summary>
        /// <param name="e">選択アイテム変更イベントパラメータ</param>
        protected virtual void OnSelectedTreeItemChanged(SelectedTreeDataChangedEventArgs e)
        {
            EventHandler<SelectedTreeDataChangedEventArgs> handler = SelectedTreeItemChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// すべての選択状態を解除する
        /// </summary>
        public void UnSelect()
        {
            // Clears IsSelected on TreeViewItem containers rather than on the data. It reaches
            // only items whose containers exist; ContainerFromIndex returns null for items not yet
            // generated, such as children of a collapsed folder, and those are skipped.
            ClearTreeViewItemsControlSelection(trViewData.Items, trViewData.ItemContainerGenerator);
        }
        private static void ClearTreeViewItemsControlSelection(ItemCollection ic, ItemContainerGenerator icg)
        {
            if (ic != null && icg != null)
            {
                // Depth-first: each container's children are cleared before the container itself.
                for (int i = 0; i < ic.Count; i++)
                {
                    TreeViewItem tvi = icg.ContainerFromIndex(i) as TreeViewItem;
                    if (tvi != null)
                    {
                        ClearTreeViewItemsControlSelection(tvi.Items, tvi.ItemContainerGenerator);
                        tvi.IsSelected = false;
                    }
                }
            }
        }



        /// <summary>
        /// 指定のTreeViewItemを選択状態にする
        /// </summary>
        /// <param name="target">選択状態にするTreeViewItem</param>
        public void Select(TreeDataViewModel target)
        {
            // Clears the current selection first, then marks the target through the view models.
            // The view models' IsSelected and ItemExpanded flags are what mark and open the items.
            UnSelect();

            SelectTreeViewItem(TreeViewData, target);
        }

        /// <summary>
        /// 指定した一覧以下のアイテムを含んで、指定のアイテムを探して選択状態にする
        /// </summary>
        /// <param name="list">探索対象の一覧</param>
        /// <param name="target">選択状態にするアイテム</param>
        /// <returns></returns>
        private bool SelectTreeViewItem(ObservableCollection<TreeDataViewModel> list, TreeDataViewModel target)
        {
            // Recursive depth-first search that stops at the first match. A matched folder is also
            // expanded when it has children, and each ancestor on the path back is expanded.
            // Example: for folders A > B holding file c, selecting c sets c.IsSelected and then
            // B.ItemExpanded and A.ItemExpanded.
            foreach(TreeDataViewModel treeData in list)
            {
                // For a non-directory match, only the item is selected. The next branch handles a
                // directory match.
                if((!treeData.IsDirectory) && (treeData == target))
                {
                    treeData.IsSelected = true;
                    return true;
                }
                else if (treeData == target)
                {
                    treeData.IsSelected = true;
                    // A matched folder with no child nodes is selected but not expanded.
                    if (treeData.Nodes.Count > 0)
                    {
                        treeData.ItemExpanded = true;
                    }
                    return true;
                }
                else
                {
                    //値が見つからなかったのでその下をサーチ
                    if (SelectTreeViewItem(treeData.Nodes, target))
                    {
                        // Expands each ancestor on the path back up, so the selected item becomes
                        // visible.
                        treeData.ItemExpanded = true;
                        return true;
                    }
                }
            }

            // False means the target is not under this list. When Select gets this result, nothing
            // stays selected because UnSelect already ran.
            return false;
        }
        #endregion


        #region ビジュアルツリー操作
        /// <summary>
        /// Pre-order depth-first search of the visual tree that returns the first descendant of
        /// type T or a subtype, or null. The starting visual itself is never returned.
        /// </summary>
        private T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 指定した子要素から親方向に遡りの方向で指定した型の要素を探して返却する
        /// </summary>
        /// <typeparam name="T">探索要素の型</typeparam>
        /// <param name="child">探索起点位置</param>
        /// <returns></returns>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Starts at the parent, so the child itself is never returned. It matches T or any
            // subtype and returns null at the visual root. The drag handlers use it to find the
            // enclosing Window.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                return null;

            T parentObject = parent as T;
            if (parentObject != null)
                return parentObject;
            else
                return FindVisualParent<T>(parent);
        }

        /// <summary>
        /// 指定のオブジェクトから親要素に向かって、指定の型が見つかるまで探す
        /// </summary>
        /// <typeparam name="T">探索対象要素の型</typeparam>
        /// <param name="source">探索起点となる要素</param>
        /// <returns></returns>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Unlike FindVisualParent, this checks the starting element itself and requires the
            // exact runtime type T, so a subclass of T does not match. It returns null when no
            // such ancestor exists.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }



        #endregion ビジュアルツリー操作

        /// <summary>
        /// Any mouse-down that reaches the tree clears the selection of every generated item
        /// through UnSelect.
        /// </summary>
        private void trViewData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UnSelect();
        }
    }
}
