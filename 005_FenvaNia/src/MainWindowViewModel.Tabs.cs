/*
 * Manages the browser tabs of the main window and the quick-access list. Each tab is a DockPanel
 * that holds a WinForms Panel inside a WindowsFormsHost. An AppWindow is built on its own STA
 * thread with its own dispatcher, then reparented into that panel through Win32 calls. Four
 * collections stay in step: Items and AppWindows (tab to window), and AppPanels and
 * AppPanelContents (dock to handle and to window). CreateTabWindow fills all four and
 * RemoveTabWindow empties them, while Dock_SizeChanged and ActiveAppHost read them in between.
 * Separately, the quick-access data is reconciled with the defaults and exported with renumbered
 * orders.
 */
using Dragablz;
using SecureBrowserUserControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using WpfCommonLib;


namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region
        /// <summary>
        /// Builds the exported quick-access data in two passes. Entries whose Uid has a match in
        /// CustomUserdataVisibleList are skipped in the first pass and inserted in the second at
        /// their custom order. Ordered items are then renumbered 1..n, and the result is sorted
        /// with ordered items first. The array allocated just below is replaced by the final
        /// assignment.
        /// </summary>
        private WpfCommonLib.SSGPolicy.Quickaccess CreateUserInfoQaData()
        {
            WpfCommonLib.SSGPolicy.Quickaccess quickaccess = new WpfCommonLib.SSGPolicy.Quickaccess();
            quickaccess.item = new WpfCommonLib.SSGPolicy.Quickaccess.Item[QaDataList.QuickAccessDataList.Count];
            List<WpfCommonLib.SSGPolicy.Quickaccess.Item> itemsList = new List<WpfCommonLib.SSGPolicy.Quickaccess.Item>();
            foreach (WpfCommonLib.QuickAccessDataViewModel m_data in QaDataList.QuickAccessDataList)
            {
                // Matching ignores case because string.Compare is called with ignoreCase true, so
                // differently cased copies of the same uid still count as one custom entry.
                CustomUserdataVisible m_CuData = CustomUserdataVisibleList.FirstOrDefault(p => string.Compare(p.uid, m_data.Uid, true) == 0);
                if (m_CuData == null)
                {
                    WpfCommonLib.SSGPolicy.Quickaccess.Item item = new WpfCommonLib.SSGPolicy.Quickaccess.Item();
                    // Exec items take their label from settings when the Uid is a known built-in
                    // one, and from Name otherwise. All other types are exported as bookmarks.
                    if (m_data.Type == (int)QaType.QaExec)
                    {
                        item.type = (int)QaType.QaExec;
                        if (m_data.Uid == GrobalInfo.QaHomeGUID)
                        {
                            item.label = Properties.Settings.Default.QaHomeLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaCmBkGUID)
                        {
                            item.label = Properties.Settings.Default.QaComBkLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaPsBkGUID)
                        {
                            item.label = Properties.Settings.Default.QaPsBkLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaDlGUID)
                        {
                            item.label = Properties.Settings.Default.QaDlLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaSsdGUID)
                        {
                            item.label = Properties.Settings.Default.QaSsdLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaSsfGUID)
                        {
                            item.label = Properties.Settings.Default.QaSsfLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaSsmGUID)
                        {
                            item.label = Properties.Settings.Default.QaSsmLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaBrowserAuthGUID)
                        {
                            item.label = Properties.Settings.Default.QaBrAuthLabel;
                        }
                        else if (m_data.Uid == GrobalInfo.QaSubcodeGUID)
                        {
                            item.label = Properties.Settings.Default.QaSubCodeLabel;
                        }
                        else
                        {
                            item.label = m_data.Name;
                        }
                        if (m_data.Visible)
                        {
                            item.visible = true;

                        }
                    }
                    else
                    {
                        item.type = (int)QaType.QaBookmark;
                        Guid bkmuid = Guid.Empty;
                        // A bookmark's label is the parsed Guid in its normalized lower-case
                        // hyphenated form. When Uid does not parse, no label is assigned.
                        if (Guid.TryParse(m_data.Uid, out bkmuid))
                        {
                            item.label = bkmuid.ToString();
                        }
                    }
                    itemsList.Add(item);
                    // The order is the list position right after the add, so hidden items also
                    // take up positions. For example, visible, hidden, visible gives orders 1,
                    // null, 3 until the renumbering further down.
                    if (m_data.Visible)
                    {
                        item.order = itemsList.Count;
                    }
                    else
                    {
                        item.order = null;
                        item.visible = false;
                    }
                }
            }
            // Custom entries are always exported as Exec items with their stored visibility and
            // order. Only the uids in this chain receive a settings label, so the home and
            // common-bookmark uids get no label here.
            foreach (CustomUserdataVisible item in CustomUserdataVisibleList)
            {
                WpfCommonLib.SSGPolicy.Quickaccess.Item itemConfirm = new WpfCommonLib.SSGPolicy.Quickaccess.Item();
                itemConfirm.type = (int)QaType.QaExec;
                itemConfirm.visible = item.visible;
                itemConfirm.order = item.order;
                if (item.uid == GrobalInfo.QaPsBkGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaPsBkLabel;
                }
                else if (item.uid == GrobalInfo.QaDlGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaDlLabel;
                }
                else if (item.uid == GrobalInfo.QaSsdGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaSsdLabel;
                }
                else if (item.uid == GrobalInfo.QaSsfGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaSsfLabel;
                }
                else if (item.uid == GrobalInfo.QaSsmGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaSsmLabel;
                }
                else if (item.uid == GrobalInfo.QaBrowserAuthGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaBrAuthLabel;
                }
                else if (item.uid == GrobalInfo.QaSubcodeGUID)
                {
                    itemConfirm.label = Properties.Settings.Default.QaSubCodeLabel;
                }
                // A custom order is 1-based and goes into the list at index order-1 when the list
                // is long enough. For example, count 5 with order 3 inserts at index 2, while
                // order 7 appends. An order below 1 would give a negative insert index.
                if (item.order != null)
                {
                    if (itemsList.Count >= item.order)
                        itemsList.Insert(item.order.Value - 1, itemConfirm);
                    else
                        itemsList.Add(itemConfirm);
                }
                else
                {
                    itemsList.Add(itemConfirm);
                }
            }
            // Walks the final list order and gives each non-null order the next number, while null
            // orders stay null. For example, [A(1), D(2, inserted), B(null), C(3)] becomes A=1,
            // D=2, C=3.
            int nowOrder = 1;
            foreach (WpfCommonLib.SSGPolicy.Quickaccess.Item item in itemsList)
            {
                if (item.order != null)
                {
                    item.order = nowOrder++;
                }
            }
            // Items with an order sort first (true before false under descending order), and then
            // by ascending order. The sort is stable, so null-order items keep their list order at
            // the end.
            quickaccess.item = itemsList.OrderByDescending(p => p.order != null).ThenBy(p => p.order).ToArray();
            return quickaccess;
        }

        /// <summary>
        /// QA情報を最新状態にする
        /// </summary>
        private void AdjustQaData()
        {
            // Nothing is reconciled, and orders are not reset, unless both the current and the
            // default lists exist.
            if (this.QaDataList != null && this.QaDataList.QuickAccessDataList != null &&
                this.m_DefaultQaDataList != null && this.m_DefaultQaDataList.QuickAccessDataList != null)
            {
                // 不要なものを削除
                for (int i = this.QaDataList.QuickAccessDataList.Count - 1; i >= 0; i--)
                {
                    // The loop walks backwards so that Remove does not shift items that are still
                    // to be visited.
                    var item = this.QaDataList.QuickAccessDataList[i];
                    // Built-in entries are identified by their settings GUID and are removed when
                    // the default list no longer has that Uid. Entries that are neither built-in
                    // nor default bookmarks are never removed here.
                    if (item.Uid == Properties.Settings.Default.QaHomeGUID || item.Uid == Properties.Settings.Default.QaCmBkGUID || item.Uid == Properties.Settings.Default.QaDlGUID ||
                        item.Uid == Properties.Settings.Default.QaPsBkGUID || item.Uid == Properties.Settings.Default.QaSsdGUID || item.Uid == Properties.Settings.Default.QaSsfGUID ||
                        item.Uid == Properties.Settings.Default.QaSsmGUID || item.Uid == Properties.Settings.Default.QaBrowserAuthGUID || item.Uid == Properties.Settings.Default.QaSubcodeGUID)
                    {
                        WpfCommonLib.QuickAccessDataViewModel predefinedData = this.m_DefaultQaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == item.Uid);
                        if (predefinedData == null)
                        {
                            this.QaDataList.QuickAccessDataList.Remove(item);
                        }
                    }
                    else if (item.IsDefaultBoomark)
                    {
                        // Default bookmarks are matched by Name and Command rather than by Uid, so
                        // a default bookmark whose name or command has changed is treated as gone.
                        WpfCommonLib.QuickAccessDataViewModel predefinedData = this.m_DefaultQaDataList.QuickAccessDataList.FirstOrDefault(p => p.IsDefaultBoomark && p.Name == item.Name && p.Command == item.Command);
                        if (predefinedData == null)
                        {
                            this.QaDataList.QuickAccessDataList.Remove(item);
                        }
                    }
                }
                // Adds each built-in entry or default bookmark that the current list lacks, as a
                // Clone with no order and made visible. The loop runs backwards, so several
                // missing defaults are appended in reverse of their default-list order.
                for (int i = this.m_DefaultQaDataList.QuickAccessDataList.Count - 1; i >= 0; i--)
                {
                    var item = this.m_DefaultQaDataList.QuickAccessDataList[i];
                    if (item.Uid == Properties.Settings.Default.QaHomeGUID || item.Uid == Properties.Settings.Default.QaCmBkGUID || item.Uid == Properties.Settings.Default.QaDlGUID ||
                        item.Uid == Properties.Settings.Default.QaPsBkGUID || item.Uid == Properties.Settings.Default.QaSsdGUID || item.Uid == Properties.Settings.Default.QaSsfGUID ||
                        item.Uid == Properties.Settings.Default.QaSsmGUID || item.Uid == Properties.Settings.Default.QaBrowserAuthGUID || item.Uid == Properties.Settings.Default.QaSubcodeGUID)
                    {
                        WpfCommonLib.QuickAccessDataViewModel currentItem = this.QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == item.Uid);
                        if (currentItem == null)
                        {
                            WpfCommonLib.QuickAccessDataViewModel addItem = (WpfCommonLib.QuickAccessDataViewModel)item.Clone();
                            addItem.Order = null;
                            addItem.Visible = true;
                            this.QaDataList.QuickAccessDataList.Add(addItem);
                        }
                    }
                    else if (item.IsDefaultBoomark)
                    {
                        WpfCommonLib.QuickAccessDataViewModel currentItem = this.QaDataList.QuickAccessDataList.FirstOrDefault(p => p.IsDefaultBoomark && p.Name == item.Name && p.Command == item.Command);
                        if (currentItem == null)
                        {
                            WpfCommonLib.QuickAccessDataViewModel addItem = (WpfCommonLib.QuickAccessDataViewModel)item.Clone();
                            addItem.Order = null;
                            addItem.Visible = true;
                            this.QaDataList.QuickAccessDataList.Add(addItem);
                        }
                    }
                }
                // 表示順を整えておく
                this.ResetOrder();
            }
        }

        /// <summary>
        /// 表示順を整える
        /// </summary>
        public void ResetOrder()
        {
            // Visible items are numbered 1.. in their current list order. Hidden items keep
            // whatever Order they had, so a hidden item with a non-null Order is sorted among the
            // numbered ones by that value.
            int resetOrder = 1;
            foreach (var item in this.QaDataList.QuickAccessDataList)
            {
                if (item.Visible)
                {
                    item.Order = resetOrder;
                    resetOrder++;
                }
            }
            // Replaces the collection with a newly sorted List, so any holder of the previous list
            // reference does not see the new order.
            this.QaDataList.QuickAccessDataList = this.QaDataList.QuickAccessDataList.OrderByDescending(p => p.Order != null).ThenBy(p => p.Order).ToList();
        }

        /// <summary>
        /// Turns a top-level window into a borderless child of the given panel. It clears popup,
        /// caption, frame and edge styles, adds WS_CHILD and the tool-window extended style, and
        /// then calls SetParent. It returns false when SetParent returns zero, which is how
        /// SetParent reports failure.
        /// </summary>
        private static bool SetWindowAsChild(IntPtr hWndParent, IntPtr hWndChild, AppType type)
        {
            uint style = WS_POPUP | WS_CAPTION | WS_THICKFRAME;
            uint styleEx = WS_EX_DLGMODALFRAME | WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE | WS_EX_STATICEDGE;

            uint styleOrg = GetWindowLong(hWndChild, GWL_STYLE);
            uint exstyleOrg = GetWindowLong(hWndChild, GWL_EXSTYLE);
            // Clears only the listed bits and keeps every other style bit of the window.
            styleOrg &= ~style;
            exstyleOrg &= ~styleEx;

            // The style changes are made before SetParent so the window is already a child-style
            // window when it is attached.
            SetWindowLong(hWndChild, GWL_STYLE, styleOrg | WS_CHILD);
            SetWindowLong(hWndChild, GWL_EXSTYLE, exstyleOrg | WS_EX_TOOLWINDOW);
            IntPtr hWndOrg = SetParent(hWndChild, hWndParent);
            if (hWndOrg == IntPtr.Zero)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Property

        public ObservableCollection<DragTabHeaderedItemViewModel> Items
        {
            get
            {
                return _items;
            }

            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public DragTabHeaderedItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // This runs only on a real change. The outgoing browser tab's context menu is
                // closed through that tab's own dispatcher, because each AppWindow lives on its
                // own thread.
                if (_selectedItem != value)
                {
                    if (_selectedItem != null)
                    {
                        // FirstOrDefault on the dictionary returns a default pair with a null
                        // Value when no window matches, and the Value null check below relies on
                        // this.
                        var tabitem = AppWindows.FirstOrDefault(p => p.Value.uid == _selectedItem.uid);
                        if (tabitem.Value != null && tabitem.Value.AppContainer != null && tabitem.Value.AppContainer.AppTye == AppType.WebBrowser)
                        {
                            tabitem.Value.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                ((BrowserControl)tabitem.Value.AppContainer).CloseContextMenu();
                            }));
                        }
                    }
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    // Post-selection work such as security state, location and focus runs only for
                    // a non-null selection.
                    if (value != null)
                    {
                        this.AfterSelecetdItem(value);
                    }
                }
            }
        }

        public DelegateCommand AddNewTab
        {
            // The command is created on first access and then reused.
            get { return _AddNewTab ?? (_AddNewTab = new DelegateCommand(AddNewTabExec)); }
        }

        #endregion

        #region Method

        /// <summary>
        /// The new tab is created synchronously on the tab control's dispatcher. An empty URL makes
        /// AddNewTabWindow pick the start page.
        /// </summary>
        private void AddNewTabExec()
        {
            ((SSBProMainWindow)this.View).InitialTabablzControl.Dispatcher.Invoke((Action)(() =>
            {
                this.AddNewTabWindow("");
            }));
        }

        private AppWindow AddNewTabWindow(string url)
        {
            // An empty URL becomes about:blank, or becomes index.html in the quick-access folder
            // when PageNewTab is 1.
            if (string.IsNullOrEmpty(url))
            {
                url = "about:blank";
                if (GrobalInfo.PageNewTab == 1)
                {
                    url = Path.Combine(GrobalInfo.QuickAccessDirPath, "index.html");
                }
            }
            AppWindow appWin = CreateTabWindow(AppType.WebBrowser, url, true, true);
            ((SSBProMainWindow)this.View).ResizeTabWidth();
            // A non-blank URL is navigated explicitly, through the new window's own dispatcher,
            // because its controls belong to that window's thread.
            if (string.Compare(url, "about:blank") != 0)
            {
                appWin.Dispatcher.Invoke((Action)(() =>
                {
                    appWin.AppContainer.NavigateUrl(url);
                }));
            }

            return appWin;
        }

        public AppContainerBase ActiveAppHost
        {
            get
            {
                // Resolves the selected tab's DockPanel to its AppWindow through AppPanelContents.
                // It returns null when there are no tabs, no selection, or a content that is not a
                // registered DockPanel.
                if (Items.Count > 0 && this._selectedItem != null)
                {
                    DockPanel sel = this._selectedItem.Content as DockPanel;
                    if (sel != null && AppPanelContents.ContainsKey(sel))
                    {
                        AppWindow win = AppPanelContents[sel];
                        if (win != null)
                        {
                            return win.AppContainer;
                        }
                    }
                }
                return null;
            }
        }

        public ItemActionCallback ClosingTabItemHandler
        {
            get { return ClosingTabItemHandlerImpl; }
        }

        /// <summary>
        /// Closing the last window cancels the tab removal and asks the whole main window to close
        /// instead.
        /// </summary>
        void ClosingTabItemHandlerImpl(ItemActionCallbackArgs<TabablzControl> args)
        {
            // The count comes from AppWindows, which CreateTabWindow and RemoveTabWindow keep in
            // step with Items.
            if (AppWindows.Count == 1)
            {
                args.Cancel();
                OnRequestClose(false);
                return;
            }
            DragTabHeaderedItemViewModel viewModel = ((FrameworkElement)args.DragablzItem).DataContext as DragTabHeaderedItemViewModel;
            if (viewModel != null)
            {
                // The default removal is cancelled so that CloseTabitem can tear down the hosted
                // window and the lookup maps. The width resize is skipped here, and the view is
                // flagged instead.
                args.Cancel();
                CloseTabitem(viewModel, false);
                ((SSBProMainWindow)this.View).IsTabBtnClose = true;
            }
        }



        public void CloseTabitem(DragTabHeaderedItemViewModel viewModel, bool isSizeReset = true)
        {
            // checkClose is true, so a window with downloads still running is held back instead of
            // being closed.
            RemoveTabWindow(viewModel, true, false);
            if (isSizeReset)
            {
                ((SSBProMainWindow)this.View).ResizeTabWidth();
            }
        }

        public void CreateFirstBrowser()
        {

            // The first tab opens blank and selected, with isUserAct left at its default of true.
            CreateTabWindow(AppType.WebBrowser, "about:blank", true);
        }

        /// <summary>
        /// Builds the header only. History tabs use a fixed title and icon. Local-file tabs show
        /// the file name and an icon chosen by extension.
        /// </summary>
        private DragTabHeaderedItemViewModel CreateTabItem(AppType type, string url)
        {
            DragTabHeaderedItemViewModel m_TabItem = new DragTabHeaderedItemViewModel();
            m_TabItem.Header = Properties.Resources.tabDefault;
            if (type == AppType.History)
            {
                m_TabItem.Header = Properties.Resources.sideHistory;
                m_TabItem.HeaderIcon = HistoryImage;
            }
            else if (type == AppType.VirtualLocalFile)
            {
                string fileExt = Path.GetExtension(url);
                var img = GrobalInfo.GetFileImage(fileExt);
                // Freeze makes the image unmodifiable and usable from other threads.
                img.Freeze();
                m_TabItem.Header = Path.GetFileName(url);
                m_TabItem.HeaderIcon = img;
            }
            return m_TabItem;
        }

        /// <summary>
        /// Handshake under syncObject. The caller starts an STA thread and then waits in
        /// Monitor.Wait, which releases the lock. The thread builds and registers the window, then
        /// pulses. The caller resumes after the thread leaves its lock block, and only then adds
        /// the tab and selects it.
        /// </summary>
        private AppWindow CreateTabWindow(AppType type, string url, bool isActive, bool isUserAct = true)
        {
            lock (syncObject)
            {
                DragTabHeaderedItemViewModel m_TabItem = CreateTabItem(type, url);
                DockPanel dock = new DockPanel();
                WindowsFormsHost host = new WindowsFormsHost();
                System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
                // Reading Handle creates the WinForms panel handle here, so it can be handed to
                // the worker thread as the reparent target.
                IntPtr panelHandle = panel.Handle;
                // Dock_SizeChanged looks up AppPanels[dock]. The worker registers this dock before
                // pulsing, and the dock enters the tab control only after the wait returns.
                dock.SizeChanged += Dock_SizeChanged;
                host.Child = panel;
                dock.LastChildFill = true;
                dock.Children.Add(host);
                m_TabItem.Content = dock;
                AppWindow child = null;
                Thread thrd = new Thread(new ThreadStart(delegate ()
                {
                    // Code that awaits on this thread resumes on the thread's own dispatcher.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                    lock (syncObject)
                    {
                        child = new AppWindow();
                        child.uid = Guid.NewGuid().ToString();
                        child.PanelHandle = panelHandle;
                        child.HookNotify += Child_HookNotify;
                        var cont = CreateApp(type, url, isUserAct, child.PanelHandle);
                        cont.uid = child.uid;
                        child.SetWindowContent(cont);
                        // Closing the window shuts down this thread's dispatcher, which ends
                        // Dispatcher.Run so the background thread can exit.
                        child.Closed += new EventHandler(delegate (System.Object o, EventArgs e)
                        {
                            Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                        });
                        child.Show();
                        // The native handle exists once Show has run, which is why reparenting and
                        // registration follow it.
                        IntPtr childHandle = new WindowInteropHelper(child).Handle;
                        SetWindowAsChild(panelHandle, childHandle, type);
                        AppPanels.Add(dock, childHandle);
                        AppPanelContents.Add(dock, child);
                        child.SetHook();
                        // Pulse wakes the waiting caller, but the caller only runs once this lock
                        // block exits. By then child and both panel maps are set.
                        Monitor.Pulse(syncObject);
                    }
                    // Runs this window's message loop until the Closed handler shuts it down.
                    Dispatcher.Run();
                }));
                // WPF windows need an STA thread. Marking the thread as background keeps it from
                // holding the process open.
                thrd.SetApartmentState(ApartmentState.STA);
                thrd.IsBackground = true;
                thrd.Start();
                Monitor.Wait(syncObject);
                // The tab's uid is set to the window's uid. SelectedItem and RemoveTabWindow pair
                // tabs and windows through this value.
                m_TabItem.uid = child.uid;
                this.Items.Add(m_TabItem);
                m_TabItem.IsSelected = isActive;
                this.AppWindows.Add(m_TabItem, child);
                logger.WriteInfoLog("CreateTabWindow [{0}]", new string[] { child.uid });

                if (m_TabItem.IsSelected)
                {
                    this.SelectedItem = m_TabItem;
                    // The SelectedItem setter already calls AfterSelecetdItem on a change, so for
                    // a newly selected tab it runs twice.
                    this.AfterSelecetdItem(m_TabItem);
                }
                return child;
            }
        }

        private void Child_HookNotify(object sender, EventArgs e)
        {
            // Any input seen by the window hook resets the idle counter.
            NoInputTime = 0;
        }

        public void RemoveAllTabWindow()
        {
            // The loop ends only because each call removes Items[0]. This holds while every tab in
            // Items is also a key of AppWindows.
            while (Items.Count > 0)
            {
                RemoveTabWindow(Items[0], false, true);
            }
        }

        public void RemoveTabWindow(DragTabHeaderedItemViewModel tabItem, bool checkClose, bool isAllRemove = false)
        {
            if (!isAllRemove)
            {
                // Focus goes back to the main window before a single tab is torn down. Bulk
                // removal skips this step.
                System.Windows.Application.Current.MainWindow.Focus();
            }
            if (tabItem != null && AppWindows.Keys.Contains(tabItem))
            {
                // The file viewer's child window is closed on the calling thread, before teardown
                // is queued to the tab's thread.
                if (AppWindows[tabItem].AppContainer is FileViewerControl)
                {
                    ((FileViewerControl)AppWindows[tabItem].AppContainer).CloseChildWindow();
                }
                DockPanel dock = tabItem.Content as DockPanel;
                if (dock != null)
                {
                    // The handler is detached so that later size changes cannot look up the
                    // AppPanels entry removed below.
                    dock.SizeChanged -= Dock_SizeChanged;
                }
                AppWindow window = AppWindows[tabItem];
                logger.WriteInfoLog("RemoveTabWindow [{0}]", new string[] { window.uid });
                // Teardown is queued on the window's own dispatcher and runs asynchronously, while
                // this method goes on to remove the tab.
                var op = window.Dispatcher.BeginInvoke((Action)(() =>
                {
                    RemoveApp(window.AppContainer);
                    window.HookNotify -= Child_HookNotify;
                    window.UnHook();
                    if (checkClose)
                    {
                        // With checkClose, a window whose uid still has running downloads is kept
                        // in DelayCloseWindowList, under its lock, instead of being closed.
                        var items = m_DownloadItemList.Where(p => p.BrowserUid == window.uid && p.IsDownloading == true);
                        if (items != null && items.Count() > 0)
                        {
                            lock (DelayCloseWindowLock)
                            {
                                logger.WriteInfoLog("DelayCloseWindow add:{0}", new object[] { window.uid });
                                this.DelayCloseWindowList.Add(window);
                            }
                        }
                        else
                        {
                            window.Close();
                        }
                    }
                    else
                    {
                        window.Close();
                    }
                }));
                int idx = this.Items.IndexOf(tabItem);
                string currenttabid = tabItem.uid;
                // SelectedItem must be non-null here, since its uid is read directly.
                bool changeSelect = SelectedItem.uid == tabItem.uid;
                DragTabHeaderedItemViewModel nextSelectItem = null;
                // The next selection follows the visual header order, which can differ from Items
                // after dragging. It is the tab to the right, or the tab to the left when the
                // closed one was last. For example, closing C in [A,B,C] selects B, and closing A
                // selects B. Bulk removal or a single tab leaves the selection alone.
                if (!isAllRemove && this.Items.Count > 1)
                {
                    List<DragablzItem> dragablzItems = ((SSBProMainWindow)this.View).InitialTabablzControl.GetOrderedHeaders().ToList();
                    int hedderitemIndex = -1;
                    for (int i = 0; i < dragablzItems.Count; i++)
                    {
                        DragTabHeaderedItemViewModel dt = dragablzItems[i].DataContext as DragTabHeaderedItemViewModel;
                        if (dt.uid == currenttabid)
                        {
                            hedderitemIndex = i;
                            break;
                        }
                    }

                    if (dragablzItems.Count - 1 == hedderitemIndex)
                    {
                        nextSelectItem = (DragTabHeaderedItemViewModel)dragablzItems[hedderitemIndex - 1].DataContext;
                    }
                    else
                    {
                        nextSelectItem = (DragTabHeaderedItemViewModel)dragablzItems[hedderitemIndex + 1].DataContext;
                    }
                }
                else
                {
                    changeSelect = false;
                }

                // The map entries are removed before the tab leaves Items, which keeps all four
                // collections in step.
                AppPanels.Remove(tabItem.Content as DockPanel);
                AppPanelContents.Remove(tabItem.Content as DockPanel);
                AppWindows.Remove(tabItem);

                Items.Remove(tabItem);
                if (!isAllRemove)
                {
                    // Selection moves only when the closed tab was the selected one.
                    if (changeSelect)
                    {
                        SelectedItem = nextSelectItem;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the reparented child window the same size as its DockPanel in device pixels. WPF
        /// sizes are scaled by the TransformToDevice factors, which are 1.0 when no presentation
        /// source exists. For example, 800x600 at a factor of 1.5 gives a 1200x900 window.
        /// </summary>
        private void Dock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DockPanel dock = (DockPanel)sender;
            double rateWidth = 1.0;
            double rateHeight = 1.0;
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual((Visual)View);
            if (source != null)
            {
                if (source.CompositionTarget != null)
                {
                    rateWidth = source.CompositionTarget.TransformToDevice.M11;
                    rateHeight = source.CompositionTarget.TransformToDevice.M22;
                }
            }
            // MoveWindow places the child at the panel's origin and repaints it.
            MoveWindow(AppPanels[dock], 0, 0, (int)(dock.ActualWidth * rateWidth), (int)(dock.ActualHeight * rateHeight), true);
        }

        /// <summary>
        /// Copies the selected window's security flags and location into the main view model, then
        /// activates the main window. Browser tabs refresh and focus on their own thread. Other tab
        /// types reset the toolbar bindings instead.
        /// </summary>
        private void AfterSelecetdItem(DragTabHeaderedItemViewModel item)
        {
            var tabitem = AppWindows.FirstOrDefault(p => p.Key == item);
            if (tabitem.Value != null)
            {

                this.IsSecure = tabitem.Value.AppContainer.IsSecure;
                this.IsTrustSite = tabitem.Value.AppContainer.IsTrustSite;
                OnRequestLocationChanged(tabitem.Value.AppContainer.GetLocationUrl());
                System.Windows.Application.Current.MainWindow.Activate();
                if (tabitem.Value.AppContainer.AppTye == AppType.WebBrowser)
                {
                    bool complete = false;
                    // complete is shared with the Completed handler. If the queued work did not
                    // reach its end, the same three steps are retried once the operation finishes,
                    // and any exception is discarded.
                    var operation = tabitem.Value.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.IsBrowserInitialized = ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.Browser.IsBrowserInitialized;
                        ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.SetBrowserSource();
                        ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.Browser.Focus();


                        complete = true;
                    }));
                    operation.Completed += delegate (object sender, EventArgs e)
                    {
                        if (!complete)
                        {
                            try
                            {
                                ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.IsBrowserInitialized = ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.Browser.IsBrowserInitialized;
                                ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.SetBrowserSource();
                                ((BrowserControl)tabitem.Value.AppContainer).BrowserContainer.Browser.Focus();
                            }
                            catch (Exception)
                            {

                            }
                        }
                    };
                }
                else
                {
                    // Tabs other than browser tabs show reload but disable it and stop. The
                    // notifications make the toolbar re-read every state that depends on the tab.
                    ReloadVisible = System.Windows.Visibility.Visible;
                    CanReload = false;
                    CanStop = false;
                    OnPropertyChanged("EnablePrint");
                    OnPropertyChanged("EnableSearch");
                    OnPropertyChanged("CertInfoSiteName");
                    OnPropertyChanged("CertInfoIssureName");
                    OnPropertyChanged("CanBack");
                    OnPropertyChanged("CanForward");
                    OnPropertyChanged("CanGoHome");
                    OnPropertyChanged("IsSecure");
                    OnPropertyChanged("IsTrustSite");
                    OnPropertyChanged("IsAddressEnable");
                    this.SetAuthFormStyle();
                    OnRequestSecurityStateChanged(IsSecure, IsTrustSite);

                    // ActiveAppHost is read when the task runs on the thread pool, so a selection
                    // change in between would direct the call to a different tab.
                    Task.Run(() =>
                    {
                        ActiveAppHost.TransitionMoveTargetUrlDisplay(tabitem.Value.AppContainer.GetLocationUrl());
                    });
                    SetTabItemFocus();
                }
            }
        }
        #endregion
    }
}
