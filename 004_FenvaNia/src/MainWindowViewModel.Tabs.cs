/*
 * Builds the quick-access item list that is saved as user data, reconciles the user's quick-access
 * entries with the default set, and manages the browser tabs of the main window.
 * CreateUserInfoQaData merges QaDataList with CustomUserdataVisibleList into one ordered
 * Quickaccess. AdjustQaData removes entries the defaults no longer hold, adds the ones they lack,
 * and then calls ResetOrder. Tabs are DragTabHeaderedItemViewModel headers in Items, each holding
 * an AppContainerBase whose uid matches the header's. CreateTabWindow adds a tab and may select
 * it, the SelectedItem setter runs AfterSelecetdItem to refresh toolbar state and focus, and
 * RemoveTabWindow picks the next tab from the visual header order before removing one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Dragablz;
using System.Windows.Controls;
using System.Threading;
using System.ComponentModel;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy;
using System.Threading.Tasks;
using SecureBrowserUserControl;
using System.Windows.Automation;
using System.Xml.Serialization;
using System.Windows.Input.StylusPlugIns;
using System.Net.Security;
using System.Web;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using Microsoft.Web.WebView2.Core;
using System.Management;
using FenvaNia.Properties;
using Application = System.Windows.Application;

namespace FenvaNia
{
    public partial class MainWindowViewModel : WpfCommonLib.ViewModelBase
            ,SecureBrowserUserControl.IRequestTabStateChangeViewModel
            ,SecureBrowserUserControl.IRequestControlFocusViewModel
            ,SecureBrowserUserControl.IRequestLocationChangedViewModel
            ,SecureBrowserUserControl.IRequestStatusTextChangedViewModel
            ,SecureBrowserUserControl.IRequestSecurityStateChangeViewModel
    {


        /// <summary>
        /// Returns the items in saved order: items with an order first, sorted by it, then hidden
        /// items with a null order, kept in the order they were added.
        /// </summary>
        private WpfCommonLib.SSGPolicy.Quickaccess CreateUserInfoQaData()
        {
            WpfCommonLib.SSGPolicy.Quickaccess wkQa = new WpfCommonLib.SSGPolicy.Quickaccess();
            // This array is only a placeholder; the sorted array built at the end replaces it.
            wkQa.item = new WpfCommonLib.SSGPolicy.Quickaccess.Item[QaDataList.QuickAccessDataList.Count];
            List<WpfCommonLib.SSGPolicy.Quickaccess.Item> LabelOrderList = new List<WpfCommonLib.SSGPolicy.Quickaccess.Item>();
            foreach (WpfCommonLib.QuickAccessDataViewModel data in QaDataList.QuickAccessDataList)
            {
                // Entries whose uid is in CustomUserdataVisibleList (case-insensitive match) are
                // skipped here, because the second loop adds them with their own visible flag and
                // order.
                var wkVisible = CustomUserdataVisibleList.FirstOrDefault(p => string.Compare(p.uid, data.Uid, true) == 0);
                if (wkVisible == null)
                {
                    var item = new WpfCommonLib.SSGPolicy.Quickaccess.Item();
                    
                    // Type 0 entries with a built-in uid get their label from Settings; any other
                    // type 0 entry keeps its own Name.
                    if (data.Type == 0)
                    {
                        item.type = 0;
                        if (data.Uid == GrobalInfo.QaHomeGUID)
                        {
                            item.label = Settings.Default.QaHomeLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaCmBkGUID)
                        {
                            item.label = Settings.Default.QaComBkLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaPsBkGUID)
                        {
                            item.label = Settings.Default.QaPsBkLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaDlGUID)
                        {
                            item.label = Settings.Default.QaDlLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaSsdGUID)
                        {
                            item.label = Settings.Default.QaSsdLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaSsfGUID)
                        {
                            item.label = Settings.Default.QaSsfLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaSsmGUID)
                        {
                            item.label = Settings.Default.QaSsmLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaBrowserAuthGUID)
                        {
                            item.label = Settings.Default.QaBrAuthLabel;
                        }
                        else if (data.Uid == GrobalInfo.QaSubcodeGUID)
                        {
                            item.label = Settings.Default.QaSubCodeLabel;
                        }
                        else
                        {
                            item.label = data.Name;
                        }
                        if (data.Visible == true)
                        {
                            item.visible = true;
                        }
                    }
                    else
                    {
                        // Any type other than 0 is written as type 1, with the uid in the
                        // normalized Guid format as its label; an unparsable uid leaves the label
                        // unset.
                        item.type = 1;
                        Guid targetUid = Guid.Empty;
                        if (Guid.TryParse(data.Uid, out targetUid))
                        {
                            item.label = targetUid.ToString();
                        }
                    }
                    LabelOrderList.Add(item);
                    // A visible item takes the list length just after it is added, so hidden items
                    // leave gaps in the numbering; the pass below closes them. A hidden item is
                    // stored with a null order and visible false, even for type 1 items.
                    if (data.Visible == true)
                    {
                        item.order = LabelOrderList.Count;
                    }
                    else
                    {
                        item.order = null;
                        item.visible = false;
                    }
                }
            }

            // Each custom row becomes a type 0 item that keeps the row's own visible flag and
            // order. Only seven built-in uids get a label here; a row with any other uid is added
            // without one.
            foreach (var row in CustomUserdataVisibleList)
            {
                var wkItem = new WpfCommonLib.SSGPolicy.Quickaccess.Item();
                wkItem.type = 0;
                wkItem.visible = row.visible;
                wkItem.order = row.order;
                if (row.uid == GrobalInfo.QaPsBkGUID)
                {
                    wkItem.label = Settings.Default.QaPsBkLabel;
                }
                else if (row.uid == GrobalInfo.QaDlGUID)
                {
                    wkItem.label = Settings.Default.QaDlLabel;
                }
                else if (row.uid == GrobalInfo.QaSsdGUID)
                {
                    wkItem.label = Settings.Default.QaSsdLabel;
                }
                else if (row.uid == GrobalInfo.QaSsfGUID)
                {
                    wkItem.label = Settings.Default.QaSsfLabel;
                }
                else if (row.uid == GrobalInfo.QaSsmGUID)
                {
                    wkItem.label = Settings.Default.QaSsmLabel;
                }
                else if (row.uid == GrobalInfo.QaBrowserAuthGUID)
                {
                    wkItem.label = Settings.Default.QaBrAuthLabel;
                }
                else if (row.uid == GrobalInfo.QaSubcodeGUID)
                {
                    wkItem.label = Settings.Default.QaSubCodeLabel;
                }

                // A row order is one-based. A null order, or an order past the end of the list,
                // appends the item; otherwise it is inserted at order - 1. Example: with 3 items
                // and order 2 it goes in at index 1; with order 5 it is appended.
                if (row.order == null || LabelOrderList.Count <= row.order-1)
                {
                    LabelOrderList.Add(wkItem);
                    
                }
                else
                {
                    LabelOrderList.Insert(row.order.Value - 1, wkItem);
                }
            }

            // Renumbers the items that have an order to 1, 2, 3... in list position, so inserted
            // rows and gaps from hidden items end up in one unbroken sequence.
            int wkOrder = 1;
            foreach(var row in LabelOrderList)
            {
                if (row.order != null)
                {
                    row.order = wkOrder;
                    wkOrder++;
                }
            }
            // Items with an order come first, since true sorts before false in the descending
            // sort. Example: A(1), B(null), C(3) with a custom row X of order 2 gives A, X, B, C
            // after insertion, then A=1, X=2, C=3 after renumbering, and the result is A, X, C, B.
            wkQa.item = LabelOrderList.OrderByDescending(p => p.order != null).ThenBy(p => p.order).ToArray();
            return wkQa;
        }


        /// <summary>
        /// Does nothing unless both lists and their inner collections exist. Entries that are
        /// neither built-in uids nor default bookmarks are left as they are.
        /// </summary>
        private void AdjustQaData()
        {
            if(QaDataList != null && QaDataList.QuickAccessDataList != null
                && m_DefaultQaDataList != null && m_DefaultQaDataList.QuickAccessDataList != null)
            {
                // Iterates backwards so that removing the current entry does not shift the entries
                // still to be visited.
                for (int i = QaDataList.QuickAccessDataList.Count - 1; i >= 0; --i)
                {
                    var data = QaDataList.QuickAccessDataList[i];
                    if(data.Uid == Settings.Default.QaHomeGUID
                        || data.Uid == Settings.Default.QaCmBkGUID
                        || data.Uid == Settings.Default.QaDlGUID
                        || data.Uid == Settings.Default.QaPsBkGUID
                        || data.Uid == Settings.Default.QaSsdGUID
                        || data.Uid == Settings.Default.QaSsfGUID
                        || data.Uid == Settings.Default.QaSsmGUID
                        || data.Uid == Settings.Default.QaBrowserAuthGUID
                        || data.Uid == Settings.Default.QaSubcodeGUID)
                    {
                        // A built-in entry is matched to the defaults by uid alone; if the
                        // defaults no longer contain it, it is removed from the user's list.
                        var wkData = m_DefaultQaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == data.Uid);
                        if (wkData == null)
                        {
                            QaDataList.QuickAccessDataList.Remove(data);
                        }
                    }
                    else if (data.IsDefaultBoomark)
                    {
                        // A default bookmark has no stable uid here, so it is matched by Name and
                        // Command together, and it is removed when no default bookmark has both
                        // values.
                        var wkData = m_DefaultQaDataList.QuickAccessDataList.FirstOrDefault(p => p.IsDefaultBoomark && p.Name == data.Name && p.Command == data.Command);
                        if (wkData == null)
                        {
                            QaDataList.QuickAccessDataList.Remove(data);
                        }
                    }
                }
                // The second pass adds what the user's list lacks. Because it walks the defaults
                // backwards, missing entries are appended in reverse of their default order.
                for (int i = m_DefaultQaDataList.QuickAccessDataList.Count - 1; i >= 0; --i)
                {
                    var data = m_DefaultQaDataList.QuickAccessDataList[i];
                    if (data.Uid == Settings.Default.QaHomeGUID
                        || data.Uid == Settings.Default.QaCmBkGUID
                        || data.Uid == Settings.Default.QaDlGUID
                        || data.Uid == Settings.Default.QaPsBkGUID
                        || data.Uid == Settings.Default.QaSsdGUID
                        || data.Uid == Settings.Default.QaSsfGUID
                        || data.Uid == Settings.Default.QaSsmGUID
                        || data.Uid == Settings.Default.QaBrowserAuthGUID
                        || data.Uid == Settings.Default.QaSubcodeGUID)
                    {
                        var wkData = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == data.Uid);
                        if (wkData == null)
                        {
                            var newData = (WpfCommonLib.QuickAccessDataViewModel)data.Clone();
                            // A clone is added, so the user's entry is not the same object as the
                            // default one. A null Order with Visible true lets ResetOrder number
                            // it after the entries already in the list.
                            newData.Order = null;
                            newData.Visible = true;
                            QaDataList.QuickAccessDataList.Add(newData);
                        }
                    }
                    else if (data.IsDefaultBoomark)
                    {
                        var wkData = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.IsDefaultBoomark && p.Name == data.Name && p.Command == data.Command);
                        if (wkData == null)
                        {
                            var newData = (WpfCommonLib.QuickAccessDataViewModel)data.Clone();
                            newData.Order = null;
                            newData.Visible = true;
                            QaDataList.QuickAccessDataList.Add(newData);
                        }
                    }
                }
                // Called only after both passes, so added entries are numbered together with the
                // existing ones.
                ResetOrder();
            }   
        }

        /// <summary>
        /// Gives the visible entries the orders 1, 2, 3... in their current list order, then sorts
        /// the list by that order.
        /// </summary>
        public void ResetOrder()
        {
            int wkOrder = 1;
            foreach (var row in QaDataList.QuickAccessDataList)
            {
                if (row.Visible)
                {
                    row.Order = wkOrder;
                    wkOrder++;
                }
            }            
            // Hidden entries keep whatever Order they already had, so a hidden entry only sorts to
            // the end when its Order is null. The property is given a new list, not the same list
            // reordered.
            QaDataList.QuickAccessDataList = QaDataList.QuickAccessDataList.OrderByDescending(p => p.Order.HasValue).ThenBy(p => p.Order).ToList();
        }

        /// <summary>
        /// Empties ClosingWindowQueue and then fills it with every tab that currently hosts a
        /// BrowserControl, so the queue holds only the browser tabs open at this call.
        /// </summary>
        public void SetClosingWindowQueue()
        {
            DragTabHeaderedItemViewModel wkTabItem;
            while(ClosingWindowQueue.TryDequeue(out wkTabItem))
            {

              //クリアするだけ
            }
            // Tabs whose content is not a BrowserControl, such as file viewers, are not queued.
            foreach (var item in Items)
            {
                {
                    if (item.Content is SecureBrowserUserControl.BrowserControl)
                    {
                        ClosingWindowQueue.Enqueue(item);
                    }
                }
            }
        }

        /// <summary>
        /// TabItemのコレクションを表します。
        /// </summary>
        public ObservableCollection<DragTabHeaderedItemViewModel> Items
        {
            get { return _items; }
            set
            {
                // Replacing the whole collection raises the change notification so that bindings
                // pick up the new instance.
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// 現在選択されているTabItemを表します。
        /// </summary>
        public DragTabHeaderedItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Work runs only when the selection actually changes, so assigning the current tab
                // again does nothing.
                if (_selectedItem != value)
                {
                    if (_selectedItem != null)
                    {
                        // The previous tab is looked up in Items by uid; if it has already been
                        // removed, its context menu is not touched.
                        var value1 = Items.FirstOrDefault(p => p.uid == _selectedItem.uid);

                        if (value1 != null &&
                            value1.Content != null &&
                            ((SecureBrowserUserControl.AppContainerBase)value1.Content).AppTye ==
                            SecureBrowserUserControl.AppType.Browser)
                        {
                            ((SecureBrowserUserControl.BrowserControl)value1.Content).CloseContextMenu();
                        }
                    }
                    // The new value is stored and announced before AfterSelecetdItem runs, because
                    // that method and SetTabItemFocus read SelectedItem and ActiveAppHost.
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    if (value != null)
                    {
                        AfterSelecetdItem(value);
                    }
                    // Resume Browser if switch other tab.
                    if(_selectedItem != null
                        && ((SecureBrowserUserControl.AppContainerBase)_selectedItem.Content).AppTye == SecureBrowserUserControl.AppType.Browser
                        && ((SecureBrowserUserControl.AppContainerBase)_selectedItem.Content).IsCreateNonActive == false)
                    {
                        // For a browser tab whose IsCreateNonActive is still false, a worker waits
                        // 100 ms off the UI thread and then returns the control to
                        // updateWk_RunWorkerCompleted. That handler sets the flag, so this runs
                        // once per browser.
                        BackgroundWorker updateWk = new BackgroundWorker();
                        updateWk.DoWork += updateWk_DoWork;
                        updateWk.RunWorkerCompleted += updateWk_RunWorkerCompleted;
                        updateWk.RunWorkerAsync(_selectedItem.Content);
                    }   
                }
            }
        }

        /// <summary>
        /// A null browser makes this complete without doing anything.
        /// </summary>
        async Task SuspendBrowserAsync(BrowserControl browser)
        {
            if(browser == null)
            {
                return;
            }
            await browser.SuspendAsync();
        }

        /// <summary>
        /// A null browser is ignored.
        /// </summary>
        void ResumeBrowser(BrowserControl browser)
        {
            if(browser == null) { 
                return; 
            }
            browser.Resume();
        }

        // BrowserViewでコマンドが呼ばれたときの処理
        WpfCommonLib.DelegateCommand _AddNewTab;
        public WpfCommonLib.DelegateCommand AddNewTab
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _AddNewTab = _AddNewTab ?? new WpfCommonLib.DelegateCommand(AddNewTabExec);
            }
        }

        private void AddNewTabExec()
        {
            this.AddNewTabWindow("",true);
        }

        /// <summary>
        /// An empty url opens about:blank, or the quick-access index.html when
        /// GrobalInfo.PageNewTab is 1. The tab is always a Browser tab created as a user action.
        /// </summary>
        private void AddNewTabWindow(string url,bool isActive,List<Webview2Cookie> cookies=null)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = "about:blank";
                if(GrobalInfo.PageNewTab == 1)
                {
                    url = Path.Combine(GrobalInfo.QuickAccessDirPath, "index.html");
                }
            }
            DragTabHeaderedItemViewModel tabItem = CreateTabWindow(SecureBrowserUserControl.AppType.Browser, url, isActive,true,cookies);
            ((SSBProMainWindow)base.View).ResizeTabWidth();
            // The url was already passed to CreateTabWindow; only a url other than about:blank is
            // navigated to explicitly. The comparison is case-sensitive.
            if (string.Compare(url, "about:blank") != 0)
            {
                ((SecureBrowserUserControl.AppContainerBase)tabItem.Content).NavigateUrl(url);
            }
            
        }

        /// <summary>
        /// 選択されたTabItemのViewModelを返却する
        /// </summary>
        public SecureBrowserUserControl.AppContainerBase ActiveAppHost
        {
            get
            {
                // Returns null when there are no tabs, nothing is selected, or the selected
                // content is not an AppContainerBase.
                if (Items.Count > 0 && _selectedItem != null)
                {
                    return _selectedItem.Content as SecureBrowserUserControl.AppContainerBase;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// TabItemが閉じられようとしている時に発生
        /// </summary>
        /// <param name="args">
        /// Dragablzの主処理
        /// <see cref="Dragablz.ItemActionCallbackArgs"/>
        /// を受け取る
        /// </param>
        public Dragablz.ItemActionCallback ClosingTabItemHandler
        {
            // A new delegate is created on each read.
            get { return new Dragablz.ItemActionCallback(ClosingTabItemHandlerImpl); }
        }

        /// <summary>
        /// TabItemが閉じられようとしている時に発生
        /// </summary>
        /// <param name="args">
        /// <see cref="Dragablz.ItemActionCallbackArgs"/>
        /// </param>
        private void ClosingTabItemHandlerImpl(Dragablz.ItemActionCallbackArgs<Dragablz.TabablzControl> args)
        {
            // For the last tab, the close is cancelled and closing the whole window is requested
            // instead.
            if (Items.Count == 1)
            {
                // 最後の一個が閉じられる前の処理
                // WPFのTab系コントロールでは最後の一個は閉じられない
                args.Cancel();
                OnRequestClose(false);
                return;
            }
            
            // The tab's view model comes from the header's DataContext, not from the Dragablz
            // argument itself.
            var dragablzItem = ((FrameworkElement)args.DragablzItem).DataContext as DragTabHeaderedItemViewModel;
            var item = dragablzItem.Content as SecureBrowserUserControl.AppContainerBase;
            if (dragablzItem != null && item != null)
            {
                // A browser that is not yet prepared for closing is not removed here; the close is
                // cancelled and the browser navigates to BROWSER_CLOSE_URL, and the tab stays
                // open.
                if(item.PrepareClosing == false && item.AppTye == SecureBrowserUserControl.AppType.Browser)
                {
                    args.Cancel();
                    item.NavigateUrlDirect(SecureBrowserUserControl.BrowserControl.BROWSER_CLOSE_URL);
                    return;
                }
                else
                {
                    // The Dragablz close is cancelled in this branch too, so the tab leaves Items
                    // only through CloseTabitem; the tab widths are not resized here.
                    args.Cancel();
                    CloseTabitem(dragablzItem, false);
                }

                ((SSBProMainWindow)base.View).IsTabBtnClose = true;
            }
        }

        /// <summary>
        /// Removes the tab with checkClose set to true; isSizeReset decides whether the remaining
        /// tab widths are recalculated afterwards.
        /// </summary>
        public void CloseTabitem(DragTabHeaderedItemViewModel viewModel,bool isSizeReset=true)
        {
            RemoveTabWindow(viewModel, true);
            if (isSizeReset)
            {
                ((SSBProMainWindow)base.View).ResizeTabWidth();
            }

        }

        /// <summary>
        /// 最初のブラウザタブを生成
        /// </summary>
        public void CreateFirstBrowser()
        {
            // The master browser is created first, then the first visible tab. A failure in either
            // step shows the message, sets the forced-shutdown flag and shuts the application
            // down.
            CreateMasterBrowser();
            try
            {
                CreateTabWindow(SecureBrowserUserControl.AppType.Browser, "about:blank", true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                ((SSBProMainWindow)base.View).IsForceShutdoun = true;
                Application.Current.Shutdown();
            }


        }

        /// <summary>
        /// Create Master Browser
        /// </summary>
        private void CreateMasterBrowser()
        {
            try
            {
               
                // The master browser is created as a user action, with the main window handle and
                // about:blank.
                MasterBrowser = CreateApp(AppType.Browser, "about:blank", true, base.View.WindowHandle) as SecureBrowserUserControl.BrowserControl;
                if(MasterBrowser != null)
                {
                    // Its uid is a fixed string instead of a GUID, so it can never match the uid
                    // of a tab header.
                    MasterBrowser.uid = "MASTAER";
                    // WebView2 はウィンドウに置かれて初めて初期化される（タブではない隠れた置き場）
                    ((SSBProMainWindow)base.View).gdMasterBrowser.Children.Add(MasterBrowser);
                    logger.WriteInfoLog("Webview2 version from Webview2 Control:" + MasterBrowser.Webview2RTVersion);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + "MasterBrowser");
                ((SSBProMainWindow)base.View).IsForceShutdoun = true;
                Application.Current.Shutdown();
            }
            
        }


        /// <summary>
        /// Every tab starts with the default title. History and FileView tabs then replace it, and
        /// a FileView tab gets the file name as its title and an icon chosen by its extension.
        /// </summary>
        private DragTabHeaderedItemViewModel CreateTabItem(SecureBrowserUserControl.AppType type,string url,bool isActive)
        {
            DragTabHeaderedItemViewModel header = new DragTabHeaderedItemViewModel();

            header.IsSelected = isActive;
            SetTabTitle(header, Properties.Resources.tabDefault);
            if (type == SecureBrowserUserControl.AppType.History)
            {
                SetTabTitle(header, Properties.Resources.sideHistory);
                header.HeaderIcon = HistoryImage;
            }
            else if(type == SecureBrowserUserControl.AppType.FileView)
            {
                string fileExt = Path.GetExtension(url);
                var wkImage = GrobalInfo.GetFileImage(fileExt);
                // The frozen image is read-only and can be shared by several bindings.
                wkImage.Freeze();
                SetTabTitle(header, Path.GetFileName(url));
                header.HeaderIcon = wkImage;
            }


            return header;
        }

        /// <summary>
        /// Builds the header and the hosted app, links them by a new GUID uid and adds the header
        /// to Items. The deferral and event arguments are passed on to CreateApp.
        /// </summary>
        private DragTabHeaderedItemViewModel CreateTabWindow(SecureBrowserUserControl.AppType type,string url,bool isActive, bool isUserAct, List<Webview2Cookie> cookies,CoreWebView2Deferral def, CoreWebView2NewWindowRequestedEventArgs arg)
        {
            DragTabHeaderedItemViewModel wkItem = CreateTabItem(type, url, isActive);
            SecureBrowserUserControl.AppContainerBase container = CreateApp(type, url, isUserAct, base.View.WindowHandle,cookies,def,arg);
            wkItem.Content = container;
            // The same uid is used to find the header again when selecting tabs and to match
            // downloads to their browser in RemoveTabWindow.
            wkItem.uid = Guid.NewGuid().ToString();
            container.uid = wkItem.uid;
            Items.Add(wkItem);
            logger.WriteInfoLog("CreateTabWindow [" + wkItem.uid + "]");
            // Setting SelectedItem already runs AfterSelecetdItem for a new tab, so a tab created
            // active goes through that method twice.
            if (wkItem.IsSelected)
            {
                this.SelectedItem = wkItem;
                this.AfterSelecetdItem(wkItem);
            }
   



            return wkItem;
        }



        /// <summary>
        /// Runs on the UI thread that started the worker. The height is lowered by one and then
        /// raised again, so its final value is unchanged, and IsCreateNonActive is set to true.
        /// </summary>
        private void updateWk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var wkBrowser = e.Result as SecureBrowserUserControl.BrowserControl;
            if (wkBrowser != null)
            {
                wkBrowser.InnerBrowser.Height = wkBrowser.InnerBrowser.Height - 1;
                wkBrowser.InnerBrowser.Height = wkBrowser.InnerBrowser.Height + 1;
                wkBrowser.IsCreateNonActive = true;
            }
        }

        private void updateWk_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and only waits before passing the control on unchanged as
            // the result.
            System.Threading.Thread.Sleep(100);
             e.Result = e.Argument;


        }

        private DragTabHeaderedItemViewModel CreateTabWindow(SecureBrowserUserControl.AppType type, string url, bool isActive, bool isUserAct,List<Webview2Cookie> cookies=null)
        {

            // Used when no WebView2 new-window request is involved, so the deferral and event
            // arguments are null.
            return CreateTabWindow(type, url, isActive, isUserAct, cookies,null,null);
        }

        private void Child_HookNotify(object sender, EventArgs e)
        {
            // Any notification from a hooked child resets the NoInputTime counter to zero.
            NoInputTime = 0;
        }

        public void RemoveAllTabWindow()
        {
            // Always removes the first tab with isAllRemove set, which skips focus changes and
            // next-tab selection; the loop ends only when each call takes Items[0] out.
            while (Items.Count > 0)
            {
                RemoveTabWindow(Items[0], false, true);
            }
        }

        /// <summary>
        /// TabItemを除去する
        /// </summary>
        /// <param name="tabItem">TabItemのView</param>
        /// <param name="checkClose">trueの場合はアプリ自体を終了する可能性がある場合に利用</param>
        public void RemoveTabWindow(DragTabHeaderedItemViewModel tabItem, bool checkClose, bool isAllRemove=false)
        {
            // Moving focus to the main window first takes it away from the content that is being
            // removed.
            if (!isAllRemove)
            {
                Application.Current.MainWindow.Focus();
            }

            if (tabItem != null)
            {
                var app = tabItem.Content as SecureBrowserUserControl.AppContainerBase;

                // If the content is not an AppContainerBase, the method returns and the tab stays
                // in Items.
                if (app == null)
                {
                    return;
                }
                if (app is SecureBrowserUserControl.FileViewerControl)
                {
                    ((SecureBrowserUserControl.FileViewerControl)app).CloseChildWindow();
                }

                bool isClose = true;
                logger.WriteInfoLog("RemoveTabWindow [" + tabItem.uid + "]");
                //ここでダウンロード中ではないか確認すればよい。
                var wkDlItem = m_DownloadItemList.Where(p => p.BrowserUid == app.uid && p.IsDownloading);
                // If any download bound to this app's uid is still running, the browser goes into
                // DelayCloseBrowserList under DelayCloseWindowLock and RemoveApp is told not to
                // close it yet.
                if (wkDlItem != null && wkDlItem.Count() > 0)
                {
                    lock (DelayCloseWindowLock)
                    {
                        logger.WriteInfoLog("DelayCloseWindow add:" + app.uid);
                        DelayCloseBrowserList.Add(app.uid, app as SecureBrowserUserControl.BrowserControl);
                        isClose = false;
                    }
                }

                // The app is removed before the header, whether it is closed now or later.
                RemoveApp(app, isClose);

                int wkTabIndex = Items.IndexOf(tabItem);
                string wkUid = tabItem.uid;
                bool isFocusTabState = false;

                // Records whether the tab being removed is the selected one, because only then
                // does a new tab need to be selected.
                if (_selectedItem != null)
                {
                    isFocusTabState = (_selectedItem.uid == tabItem.uid);
                }

                DragTabHeaderedItemViewModel wkNextFocusItem = null;
                // The next tab is chosen only for a single removal while another tab is left;
                // otherwise no tab is reselected.
                if (isAllRemove == false && Items.Count > 1)
                {
                    // The visual header order is used, not the order of Items, because tabs can be
                    // dragged into a different order than the one they were added in.
                    List<DragablzItem> wkDItems = ((SSBProMainWindow)base.View).InitialTabablzControl.GetOrderedHeaders().ToList();
                    int wkFocusIndex = -1;
                    for (int i = 0; i < wkDItems.Count; ++i)
                    {
                        var wkItem = ((FrameworkElement)wkDItems[i]).DataContext as DragTabHeaderedItemViewModel;
                        if (wkItem.uid == wkUid)
                        {
                            wkFocusIndex = i;
                            break;
                        }
                    }
                    // The tab to the right is chosen, or the one to the left if the removed tab is
                    // last. Example: with headers A, B, C, removing C selects B and removing A
                    // selects B; if the uid is not found, the index stays -1 and the first header
                    // is chosen.
                    if (wkFocusIndex == wkDItems.Count - 1)
                    {
                        wkNextFocusItem = (DragTabHeaderedItemViewModel)((FrameworkElement)wkDItems[wkFocusIndex - 1]).DataContext;
                    }
                    else
                    {
                        wkNextFocusItem = (DragTabHeaderedItemViewModel)((FrameworkElement)wkDItems[wkFocusIndex + 1]).DataContext;
                    }
                }
                else
                {
                    isFocusTabState = false;
                }

                // The header is removed only after the next tab was found, since the search needs
                // it still among the headers.
                Items.Remove(tabItem);

                if (!isAllRemove)
                {
                    // When the removed tab was selected, the new selection goes through the
                    // SelectedItem setter; otherwise focus simply goes back to the current tab's
                    // content.
                    if (isFocusTabState == true)
                    {
                        SelectedItem = wkNextFocusItem;
                    }
                    else
                    {
                        if (this.ActiveAppHost != null)
                        {
                            this.ActiveAppHost.SetFocus();
                        }
                    }
                }


            }
        }

        private void AfterSelecetdItem(DragTabHeaderedItemViewModel item)
        {

            // The tab is looked up again by uid, so an item no longer in Items is ignored.
            var header = Items.FirstOrDefault(p => p.uid == item.uid);
            if (header != null)
            {
                var browser = header.Content as SecureBrowserUserControl.AppContainerBase;
                if(browser == null)
                {
                    //Homeタブなど
                    return;
                }

                // The security flags are copied from the tab into this view model before the
                // notifications below are raised.
                IsSecure = browser.IsSecure;
                IsTrustSite = browser.IsTrustSite;

                // The address bar is updated with the tab's current URL and the main window is
                // activated, for every kind of app.
                OnRequestLocationChanged(browser.GetLocationUrl());
                Application.Current.MainWindow.Activate();
                

                // Browser tabs enable reload; other apps disable it. Both raise the same property
                // notifications and show the reload button.
                if (browser.AppTye == SecureBrowserUserControl.AppType.Browser)
                {
                    CanReload = true;
                    CanStop = false;
                    this.ReloadVisible = Visibility.Visible;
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
                    SetAuthFormStyle();
                    OnRequestSecurityStateChanged(IsSecure, IsTrustSite);
                    //前回終了時にサーチダイアログが開いていたら、自身を閉じる（クローズしない）
                    Task.Run(() => {
                        Thread.Sleep(300);
                        CheckSerchDialogOpened();
                    });

                    // A PDF view keeps the zoom ratio it already has by applying it again; any
                    // other page gets the global BrowserZoomRatio.
                    if (((SecureBrowserUserControl.BrowserControl)browser).IsPdfView())
                    {
                        //手動でズーム率を変えてPDFを開いた場合は手動で変えたズーム率を
                        //自動でズーム率を変えてPDFを開いた場合はURLパラメータのズーム率を引き継ぐ
                        double wkZoomRatio = ((SecureBrowserUserControl.BrowserControl)browser).GetBrowserZoomRatio();
                        ((SecureBrowserUserControl.BrowserControl)browser).SetBrowserZoomRatio(wkZoomRatio);
                    }
                    else
                    {
                        ((SecureBrowserUserControl.BrowserControl)browser).SetBrowserZoomRatio(GrobalInfo.BrowserZoomRatio);
                    }
                    SetTabItemFocus();

                }
                else
                {
                    // Non-browser apps get the same toolbar refresh without any zoom handling.
                    ReloadVisible = Visibility.Visible;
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
                    SetAuthFormStyle();
                    OnRequestSecurityStateChanged(IsSecure, IsTrustSite);
                    //前回終了時にサーチダイアログが開いていたら、自身を閉じる（クローズしない）
                    Task.Run(() =>
                    {
                        Thread.Sleep(300);
                        CheckSerchDialogOpened();
                    });
                    SetTabItemFocus();
                }
            }
        }

        /// <summary>
        /// タブアイテムにフォーカスを当てる
        /// </summary>
        private void SetTabItemFocus()
        {
            // Focus is not moved while a submenu is open, or when no tab is selected.
            SSBProMainWindow window = base.View as SSBProMainWindow;
            if (window != null && window.GetSubmenuOpenState())
            {
                return;
            }

            if (this.SelectedItem == null)
            {
                return;
                
            }
            
            // Focus is moved only when this window is both the foreground window and the active
            // WPF main window.
            IntPtr foregroundHwnd = GetForegroundWindow();
            if(foregroundHwnd == base.View.WindowHandle && Application.Current.MainWindow.IsActive)
            {
                bool isQuickAccessPath = false;
                if (this.ActiveAppHost != null)
                {
                    Uri outUri;
                    var url = this.ActiveAppHost.GetLocationUrl();
                    try
                    {
                        // Exceptions from LocalPath or GetFullPath are swallowed, which leaves the
                        // page treated as not being a quick-access page.
                        if (string.IsNullOrEmpty(url) == false && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out outUri))
                        {
                            // The URL counts as a quick-access page when its full local path
                            // contains QuickAccessDirPath as a substring; the match is
                            // case-sensitive.
                            var urlDirPath = Path.GetFullPath(outUri.LocalPath);
                            isQuickAccessPath = urlDirPath.Contains(GrobalInfo.QuickAccessDirPath);
                        }
                    }
                    catch(Exception)
                    {

                    }
                    if(isQuickAccessPath == false)
                    {
                        this.ActiveAppHost.SetFocus();
                    }
                }

                // On a quick-access page the address textbox gets focus instead of the page
                // content.
                if (isQuickAccessPath == true)
                {
                    OnRequestControlFocus(typeof(SecureBrowserUserControl.CustomAddressTextbox));
                }
            }

            // The window title is refreshed whenever the method gets past the early returns, even
            // when focus was not moved.
            this.OnPropertyChanged("WindowTitle");

        }


    }
}
