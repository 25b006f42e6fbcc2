/*
 * Manages the horizontal strip of TabButtonControl headers held in spList, and the add button
 * beside it. It adds, selects and closes tabs, and reports each change through ChangeTabState with
 * the tab index, a TabState and an AppType, so the host can keep its pages in step. Selection
 * always goes through SetTabBackGround: it clears IsSelected on every tab, reorders z-index so the
 * overlapping tabs stack, and marks the chosen tab. SetTabWidth runs after each change and shrinks
 * tabs when their total width would exceed the strip's MaxWidth. Several mouse handlers swap the
 * add button's image between the normal, hover and click resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public partial class TabButtonListControl : UserControl
    {
        /// <summary>
        /// 次クリック時の外観変更追加
        /// </summary>
        public static readonly DependencyProperty AddButtonVisibleProperty = DependencyProperty.Register(
           "AddButtonVisible", typeof(Visibility), typeof(TabButtonListControl)
           , new FrameworkPropertyMetadata(new PropertyChangedCallback(AddButtonVisibleChanged)));

        /// <summary>
        /// 次クリック時の外観変更追加
        /// </summary>
        public Visibility AddButtonVisible
        {
            // The setter also updates Stop itself; bindings and styles call SetValue without this
            // wrapper, and then the change callback below does the same work.
            set { SetValue(AddButtonVisibleProperty, value); this.Stop.Visibility = value; }
            get { return (Visibility)this.GetValue(AddButtonVisibleProperty); }
        }
        /// <summary>
        /// 次クリック時の外観変更
        /// </summary>
        public static void AddButtonVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the Stop element's visibility equal to the property whichever way the value
            // was set.
            var win = d as TabButtonListControl;
            if (win != null)
            {
                Visibility visible = (Visibility)e.NewValue;
                win.Stop.Visibility = visible;
            }
        }

        private WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;
        /// <summary>
        /// Every tab after the first gets a negative left margin of this size, so neighbouring tabs
        /// overlap by 35 units.
        /// </summary>
        private const double TAB_MARGIN = 35;

        /// <summary>
        /// Remembers the add button element that took a left press, so the release only adds a tab
        /// when it lands on the same element.
        /// </summary>
        private object downSender;
        /// <summary>
        /// Set when a left press in the strip lands exactly on a tab's right edge; the following
        /// release then adds a tab.
        /// </summary>
        private bool IsClick;

        /// <summary>
        /// Every ADD, SELECT and DELETE is reported here; events raised during construction reach
        /// no handler because nothing can subscribe yet.
        /// </summary>
        public event EventHandler<ChangeTabStateEventArgs> ChangeTabState;

        #region Define
        public static readonly DependencyProperty ListMaxWidthProperty =
            DependencyProperty.Register("ListMaxWidth", typeof(double), typeof(TabButtonListControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnListMaxWidthChanged)));

        public double ListMaxWidth
        {
            set { SetValue(ListMaxWidthProperty, value); }
            get { return (double)GetValue(ListMaxWidthProperty); }
        }
        /// <summary>
        /// ウインドウサイズ変更時
        /// </summary>
        private static void OnListMaxWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var win = obj as TabButtonListControl;
            if (win != null)
            {
                // Zero or negative widths are ignored; otherwise the list area is 36 narrower than
                // given, for example 1000 gives spList.MaxWidth 964, and tab widths are
                // recomputed.
                double newv = (double)e.NewValue;
                if (newv > 0)
                {
                    win.spList.MaxWidth = newv - 36;
                    win.SetTabWidth();
                }
            }
        }

        public static readonly DependencyProperty DefaultUrlProperty =
            DependencyProperty.Register("DefaultUrl", typeof(string), typeof(TabButtonListControl), new FrameworkPropertyMetadata(string.Empty));

        public string DefaultUrl
        {
            set { SetValue(DefaultUrlProperty, value); }
            get { return (string)GetValue(DefaultUrlProperty); }
        }
        #endregion
        /// <summary>
        /// Exposes the live child collection; editing it directly raises no ChangeTabState and does
        /// not recompute widths.
        /// </summary>
        public UIElementCollection TabList { get { return this.spList.Children; } }

        public TabButtonListControl()
        {
            this.InitializeComponent();

            // The XAML places one tab in spList; it is taken out, its handlers are detached, and
            // AddTab creates the real first tab in code.
            TabButtonControl tab = this.spList.Children[0] as TabButtonControl;
            if (tab != null)
            {
                this.spList.Children.Remove(tab);

                #region XamlでBindingだとVS2013では無駄にbindingエラーが起きるのでこちらでバインド
                tab.Favicon = null;
                tab.TabClose -= tab_TabClose;
                tab.MouseMove -= tab_MouseMove;
                #endregion
                // AddTab runs while initFlg is still false, so the first tab raises no ADD;
                // setting initFlg afterwards makes every later AddTab report ADD.
                this.AddTab(true);
                initFlg = true;
            }
        }
        /// <summary>
        /// Set to false when a close leaves tabs narrower than 180 without Ctrl held; the next
        /// MouseLeave then recomputes widths once more and sets it back.
        /// </summary>
        private bool isResetSize = true;
        private bool initFlg;

        public void SetIconTitle(ImageSource img, int tabno, bool isIconChange, string title = "")
        {
            // tabno must be a valid index into spList. An empty title or one with the ieframe
            // resource prefix leaves the title unchanged. The favicon changes only when
            // isIconChange is true, so passing null with true clears it.
            TabButtonControl tab = this.spList.Children[tabno] as TabButtonControl;
            if (tab != null)
            {
                if (!string.IsNullOrEmpty(title) &&
                    !title.StartsWith("res://ieframe.dll"))
                {
                    tab.Title = title;
                }
                if (isIconChange)
                {
                    tab.Favicon = img;
                }
            }
        }

        public void SetIconTitle(int tabno, string title = "")
        {
            // Title-only form with the same index precondition and title filtering as the overload
            // above.
            TabButtonControl tab = this.spList.Children[tabno] as TabButtonControl;
            if (tab != null)
            {
                if (!string.IsNullOrEmpty(title) &&
                    !title.StartsWith("res://ieframe.dll"))
                {
                    tab.Title = title;
                }
            }
        }

        /// <summary>
        /// 新規タブオープン
        /// </summary>
        public void OpenNewTab(OpenNewTabEventArgs e)
        {
            // Any exception thrown here, including one from a ChangeTabState handler, is caught
            // and discarded.
            try
            {
                TabButtonControl tab = new TabButtonControl();

                #region XamlでBindingだとVS2013では無駄にbindingエラーが起きるのでこちらでバインド
                tab.TabClose += tab_TabClose;
                tab.MouseMove += tab_MouseMove;
                #endregion

                TabButtonControl selTabCtr = GetActiveTab();
                int index = spList.Children.IndexOf(selTabCtr);
                if (index < 0)
                {
                    index = spList.Children.Count;
                }
                else
                {
                    ++index;
                }

                tab.IsSelected = e.IsActive;
                tab.Width = 180;
                if (spList.Children.Count > 0)
                {
                    // Only the first tab sits flush; later tabs overlap their left neighbour.
                    tab.Margin = new Thickness(-TAB_MARGIN, 0, 0, 0);
                }

                this.spList.Children.Add(tab);
                // The tab is appended, so the reported index is the last position; with three
                // existing tabs it is 3.
                index = spList.Children.Count - 1;
                // The args carry the request data to the host; App is copied back afterwards so
                // the caller sees any value a handler set.
                var args = new ChangeTabStateEventArgs(index, TabState.ADD,
                    e.AppType, e.Url, e.IsActive, e.IaPdf, e.Source, e.App);
                args.IsCreatedByNewWindowEvent = e.IsCreatedByNewWindowEvent;
                args.IsUserAction = e.IsUserAction;
                this.OnChangeTabState(args);
                e.App = args.App;

                if (e.IsActive)
                {
                    // An active new tab is selected and raises SELECT with the request URL.
                    // Otherwise SetTabBackGround reapplies selection to the previously active tab,
                    // so the new tab stays unselected and no SELECT is raised.
                    this.SetTabState(tab, e.Url);
                }
                else
                {
                    this.SetTabBackGround(selTabCtr);
                }
                SetTabWidth();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 編集用タブを作成する
        /// </summary>
        public void OpenNewTabForEdit(BitmapImage img)
        {
            // Unlike the other add paths, the edit tab is inserted right after the active tab, or
            // at the end if none is active. For example, with tab 1 of 4 active it goes to index
            // 2. It then reports ADD with APP_EDIT_BOOKMARK followed by SELECT.
            TabButtonControl tab = new TabButtonControl();

            #region XamlでBindingだとVS2013では無駄にbindingエラーが起きるのでこちらでバインド
            tab.TabClose += tab_TabClose;
            tab.MouseMove += tab_MouseMove;
            #endregion

            // 編集時タブ
            tab.Title = "ブックマークの編集";
            tab.Favicon = img;

            TabButtonControl selTabCtr = GetActiveTab();
            int index = spList.Children.IndexOf(selTabCtr);
            if (index < 0)
            {
                index = spList.Children.Count;
            }
            else
            {
                ++index;
            }

            tab.IsSelected = true;
            tab.Width = 180;
            if (spList.Children.Count > 0)
            {
                tab.Margin = new Thickness(-TAB_MARGIN, 0, 0, 0);
            }

            this.spList.Children.Insert(index, tab);

            this.OnChangeTabState(new ChangeTabStateEventArgs(index, TabState.ADD, AppType.APP_EDIT_BOOKMARK, true));

            this.SetTabState(tab);
            SetTabWidth();
        }

        /// <summary>
        /// Tabを選択する
        /// </summary>
        public void SelectTab(int selIndex)
        {
            // Out-of-range indexes are ignored; a valid one raises SELECT even when that tab is
            // already selected.
            if (selIndex < 0 || selIndex > spList.Children.Count - 1)
            {
                return;
            }

            TabButtonControl tab = this.spList.Children[selIndex] as TabButtonControl;
            if (tab != null)
            {
                this.SetTabState(tab);
                SetTabWidth();
            }
        }

        #region イベント
        private void btnAdd_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // The click image is shown only while Stop is visible and the button is enabled; the
            // press is recorded either way so the release can be paired with it.
            if (btnAdd.IsEnabled && e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.Stop.Visibility == System.Windows.Visibility.Visible)
                {
                    if (btnAdd.IsEnabled)
                    {
                        var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                        if (btn != null)
                        {
                            btn.Source = (BitmapImage)this.FindResource("AddClickImage");
                        }
                    }
                }

                this.downSender = sender;
            }
        }

        private void btnAdd_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            // Releasing on the same element switches back to the hover image, logs the action and
            // adds a new tab.
            if (e.LeftButton == MouseButtonState.Released && sender == this.downSender)
            {
                if (this.Stop.Visibility == System.Windows.Visibility.Visible)
                {
                    if (btnAdd.IsEnabled)
                    {
                        var btnE = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                        if (btnE != null)
                        {
                            btnE.Source = (BitmapImage)this.FindResource("AddHoverImage");
                        }
                    }
                }
                logger.WriteInfoLog("Add new tab.[add_button_click]");
                this.AddTab(false);
            }
        }

        /// <summary>
        /// マウスダウンした時に背景色を変更する
        /// </summary>
        private void spList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsClick = false;
            // Hit-tests at the press point and walks up the visual tree to find the tab under the
            // mouse, if any.
            HitTestResult result = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (result != null)
            {
                TabButtonControl tab = FindVisualParent<TabButtonControl>(result.VisualHit);
                if (tab != null)
                {
                    Point p = e.GetPosition(tab);

                    // A press exactly at the tab's right edge is treated as an add-button press:
                    // the click image is shown and the release handler adds a tab.
                    if (p.X == tab.ActualWidth)
                    {
                        var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                        if (btn != null)
                        {
                            btn.Source = (BitmapImage)this.FindResource("AddClickImage");
                        }

                        this.IsClick = true;
                        return;
                    }
                    // Presses on the close image or its border return early, so the tab's own
                    // close handling runs without selecting the tab first.
                    Image img = result.VisualHit as Image;
                    if (img != null)
                    {
                        if (img.Name == "btnCloseTab")
                        {
                            return;
                        }
                    }
                    else
                    {
                        Border bdr = result.VisualHit as Border;
                        if (bdr != null && bdr.Name == "bdClose")
                        {
                            return;
                        }
                    }
                    // Only an unselected tab is selected here, so pressing the active tab raises
                    // no SELECT.
                    if (!tab.IsSelected)
                    {
                        this.SetTabState(tab);
                    }
                }
            }
        }

        /// <summary>
        /// マウスアップ
        /// </summary>
        private void spList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A tab is added only when the press set IsClick; the flag is cleared on every
            // release.
            if (e.LeftButton == MouseButtonState.Released && IsClick)
            {
                var btnE = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                if (btnE != null)
                {
                    btnE.Source = (BitmapImage)this.FindResource("AddNomalImage");
                }
                logger.WriteInfoLog("Add new tab.[add_button_click]");
                this.AddTab(false);
            }
            this.IsClick = false;
        }

        /// <summary>
        /// スライダーのボタンクリック時に呼ばれるイベント
        /// </summary>
        void tab_TabClose(object sender, EventArgs e)
        {
            TabButtonControl tab = sender as TabButtonControl;
            if (tab != null)
            {
                // A close requested by the tab itself is not a download close and names no
                // replacement index.
                this.CloseTab(tab, false, -1);
            }
        }

        /// <summary>
        /// タブを追加する
        /// </summary>
        /// <param name="isActive">タブをアクティブにする場合はtrue</param>
        private void AddTab(bool isActive, string url = "")
        {
            // New tabs always go at the end. SetTabState then selects the tab whatever isActive
            // was, because SetTabBackGround marks its target as selected.
            TabButtonControl tab = new TabButtonControl();

            #region XamlでBindingだとVS2013では無駄にbindingエラーが起きるのでこちらでバインド
            tab.TabClose += tab_TabClose;
            tab.MouseMove += tab_MouseMove;
            #endregion

            int index = this.spList.Children.Count;
            if (index < 0)
            {
                return;
            }

            tab.IsSelected = isActive;
            tab.Width = 180;
            if (spList.Children.Count > 0)
            {
                tab.Margin = new Thickness(-TAB_MARGIN, 0, 0, 0);
            }

            this.spList.Children.Insert(index, tab);

            if (initFlg)
            {
                var args = new ChangeTabStateEventArgs(index, TabState.ADD, AppType.APP_BROWSER, url);
                args.IsUserAction = true;
                this.OnChangeTabState(args);
            }

            this.SetTabState(tab, url);
            SetTabWidth();
        }

        /// <summary>
        /// タブを閉じる
        /// </summary>
        private void CloseTab(TabButtonControl tab, bool isDl, int selectedIndex, bool isSrcBrowser = false)
        {
            // A tab that is no longer in the list is ignored.
            int index = this.spList.Children.IndexOf(tab);
            if (index < 0)
            {
                return;
            }
            var args = new ChangeTabStateEventArgs(index, TabState.DELETE, AppType.APP_BLANK, null);
            if (!isSrcBrowser)
            {
                // The last remaining tab is not removed unless isSrcBrowser is true. Instead
                // DELETE is raised with IsLastTab set and the tab stays, leaving the outcome to
                // the host.
                if (this.spList.Children.Count == 1)
                {
                    args.IsLastTab = true;
                    args.IsDlClose = isDl;
                    //最後にタブを閉じる場合は、定型文完了
                    this.OnChangeTabState(args);
                    return;
                }
            }

            // The tab is detached from the list and from this control's handlers before DELETE is
            // raised; the event carries the index the tab had before removal.
            this.spList.Children.Remove(tab);
            #region XamlでBindingだとVS2013では無駄にbindingエラーが起きるのでこちらでバインド
            tab.Favicon = null;
            tab.TabClose -= tab_TabClose;
            tab.MouseMove -= tab_MouseMove;
            #endregion

            args.IsDlClose = isDl;
            this.OnChangeTabState(args);

            if (this.spList.Children.Count > 0)
            {
                // A new tab is selected only when the closed one was selected. For a download
                // close with selectedIndex of 0 or more, that index is used and must be below the
                // remaining count. Otherwise the same index is used, which now holds the next tab,
                // clamped to the last. For example, closing selected index 3 of 4 selects index 2,
                // and closing index 1 selects the tab that was at index 2.
                if (tab.IsSelected)
                {
                    if (isDl && selectedIndex >= 0)
                    {
                        index = selectedIndex;
                    }
                    else if (index > this.spList.Children.Count - 1)
                    {
                        index = this.spList.Children.Count - 1;
                    }

                    TabButtonControl tabP = this.spList.Children[index] as TabButtonControl;
                    if (tabP != null)
                    {
                        this.SetTabState(tabP);
                    }
                }

                if (this.spList.Children.Count > 0)
                {
                    TabButtonControl tab1 = this.spList.Children[0] as TabButtonControl;
                    if (tab1 != null)
                    {
                        // The tab now first in the strip loses its overlap margin so the strip
                        // starts flush.
                        if (tab1.Margin.Left != 0)
                        {
                            tab1.Margin = new Thickness(0);
                        }
                    }
                }

                if (this.spList.Children.Count > 0)
                {
                    TabButtonControl tabp = this.spList.Children[0] as TabButtonControl;

                    // ショートカット系で閉じた場合の挙動を制御
                    if (tabp.ActualWidth < 180 &&
                        !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) &&
                        !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                    {
                        isResetSize = false;
                    }

                    SetTabWidth();
                }

            }
        }
        public void CloseTab(int index, bool isDL, int selectedIndex, bool isSrcBrowser = false)
        {

            // Indexes outside the list, or children that are not tabs, are ignored.
            if (index < 0 || this.spList.Children.Count - 1 < index)
            {
                return;
            }

            TabButtonControl tab = this.spList.Children[index] as TabButtonControl;
            if (tab == null)
            {
                return;
            }

            this.CloseTab(tab, isDL, selectedIndex, isSrcBrowser);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Runs the pending width recalculation left by CloseTab, then restores the normal add
            // image if the button is shown and enabled.
            if (!isResetSize)
            {
                SetTabWidth();
            }
            isResetSize = true;


            if (this.Stop.Visibility == System.Windows.Visibility.Visible)
            {
                if (btnAdd.IsEnabled)
                {
                    var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                    if (btn != null)
                    {
                        btn.Source = (BitmapImage)this.FindResource("AddNomalImage");
                    }
                }
            }
        }

        /// <summary>
        /// タブのデザインを設定する
        /// </summary>
        /// <param name="tab"></param>
        private void SetTabState(TabButtonControl tab, string url = "")
        {
            // Selects the tab and raises SELECT with the URL; a tab that is not in the list
            // returns -1 and raises nothing.
            int index = SetTabBackGround(tab);
            if (index < 0)
            {
                return;
            }

            this.OnChangeTabState(new ChangeTabStateEventArgs(index, TabState.SELECT, AppType.APP_BLANK, url));
        }
        /// <summary>
        /// スライダーのボタンに背景色を設定する
        /// アクティブチェックは行わない点に注意
        /// </summary>
        /// <param name="tab"></param>
        /// <returns>対象タブのインデックス</returns>
        private int SetTabBackGround(TabButtonControl tab)
        {
            // Z-index falls from left to right, so each tab is drawn over the one on its right;
            // with 3 tabs they get 3, 2 and 1. Every tab's close button is made visible again.
            int zindex = spList.Children.Count;
            foreach (var element in spList.Children)
            {
                TabButtonControl tab2 = element as TabButtonControl;
                tab2.CloseButtonVisibility = Visibility.Visible;
                if (tab2 != null && tab2.IsSelected)
                {
                    tab2.IsSelected = false;
                }
                Panel.SetZIndex(tab2, zindex--);
            }
            tab.IsSelected = true;
            // The chosen tab gets Count + 1, which puts it above every other tab; with 3 tabs that
            // is 4.
            Panel.SetZIndex(tab, spList.Children.Count + 1);

            return this.spList.Children.IndexOf(tab);
        }
        /// <summary>
        /// アクティブタブ取得
        /// </summary>
        /// <returns></returns>
        private TabButtonControl GetActiveTab()
        {
            // Returns the first selected tab in list order, or null when none is selected.
            foreach (var element in spList.Children)
            {
                TabButtonControl tab = element as TabButtonControl;
                if (tab != null && tab.IsSelected)
                {
                    return tab;
                }
            }
            return null;
        }

        private static T FindVisualParent<T>(DependencyObject child)
           where T : DependencyObject
        {
            // Starts from the parent, so child itself is never returned; reaching the root without
            // a match returns null.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
            {
                return null;
            }

            T parentT = parent as T;
            if (parentT != null)
            {
                return parentT;
            }
            else
            {
                return FindVisualParent<T>(parent);
            }
        }

        protected virtual void OnChangeTabState(ChangeTabStateEventArgs e)
        {
            // Reading the delegate into a local means one snapshot is both checked and invoked.
            EventHandler<ChangeTabStateEventArgs> handler = ChangeTabState;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        private void DockPanel_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        private void SetTabWidth()
        {
            // With no tabs the widths are left as they are.
            if (this.spList.Children.Count == 0)
            {
                return;
            }

            // Each tab counts as 182 units, and each overlapping pair takes back 35. For example,
            // 3 tabs need 3 × 182 − 2 × 35 = 476.
            double tabtotalWidth = this.spList.Children.Count * 182
                - (this.spList.Children.Count - 1) * TAB_MARGIN;

            if (tabtotalWidth > this.spList.MaxWidth)
            {
                // When the tabs do not fit, the strip becomes MaxWidth − 15 and each tab gets an
                // equal share plus the average overlap. For example, 5 tabs need 770, which is
                // over a MaxWidth of 600, so the strip is 585 and each tab is 117 + 28 = 145.
                this.spList.Width = this.spList.MaxWidth - 15;
                double tabWidth = this.spList.Width / this.spList.Children.Count;

                double margin = (this.spList.Children.Count - 1) * TAB_MARGIN;
                margin /= this.spList.Children.Count;

                foreach (var element in this.spList.Children)
                {
                    TabButtonControl tab = element as TabButtonControl;
                    if (tab != null)
                    {
                        tab.Width = tabWidth + margin;
                    }
                }
            }
            else
            {
                // When the tabs fit, the strip is the total width less 2 per tab, for example 476
                // − 6 = 470, and every tab returns to 180.
                this.spList.Width = tabtotalWidth - this.spList.Children.Count * 2;
                foreach (var element in this.spList.Children)
                {
                    TabButtonControl tab = element as TabButtonControl;
                    if (tab != null)
                    {
                        tab.Width = 180;
                    }
                }
            }
        }

        /// <summary>
        /// 新規タブイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("Add new tab.[add_button_click]");
            // AddTab selects the new tab even though false is passed.
            this.AddTab(false);
        }

        #region 追加タブボタン 次の外観変更
        private void Stop_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover and leave on Stop switch between the hover and normal images only while the
            // add button is shown and enabled.
            if (this.Stop.Visibility == System.Windows.Visibility.Visible)
            {
                if (btnAdd.IsEnabled)
                {
                    var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                    if (btn != null)
                    {
                        btn.Source = (BitmapImage)this.FindResource("AddHoverImage");
                    }
                }
            }
        }

        private void Stop_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Stop.Visibility == System.Windows.Visibility.Visible)
            {
                if (btnAdd.IsEnabled)
                {
                    var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                    if (btn != null)
                    {
                        btn.Source = (BitmapImage)this.FindResource("AddNomalImage");
                    }
                }
            }
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Stop.Visibility == System.Windows.Visibility.Visible)
            {
                if (btnAdd.IsEnabled)
                {
                    var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);

                    // Shows the click image on a press over the add area under the same visibility
                    // and enabled conditions.
                    if (btn is Image)
                    {
                        btn.Source = (BitmapImage)this.FindResource("AddClickImage");
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 追加ボタンの外観変更処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tab_MouseMove(object sender, MouseEventArgs e)
        {
            TabButtonControl tab = sender as TabButtonControl;
            if (tab != null)
            {
                if (this.spList.Children.Contains(tab))
                {
                    int index = spList.Children.IndexOf(tab);
                    if (index >= 0)
                    {
                        // Only the last tab is checked; when the pointer is exactly at its right
                        // edge, which meets the add area, the add button shows its hover image.
                        if (spList.Children.Count - 1 == index)
                        {
                            Point p = e.GetPosition(tab);

                            if (p.X == tab.ActualWidth)
                            {
                                var btn = WpfCommonLib.SysUtil.FindChild<Image>(btnAdd);
                                if (btn != null)
                                {
                                    btn.Source = (BitmapImage)this.FindResource("AddHoverImage");
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
