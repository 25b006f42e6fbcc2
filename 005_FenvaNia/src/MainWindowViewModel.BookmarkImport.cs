/*
 * Handles the personal-bookmark and history actions of the main window view model. It imports a
 * Netscape bookmark HTML export into the personal bookmark tree, adds a single bookmark through a
 * dialog (optionally also as a quick-access tile), opens the download/bookmark manager window, and
 * records or deletes browsing history. Imports and single adds end the same way: the tree changes,
 * SaveLocalBookmark writes it, and user data is synced when the user info service is on. Browser
 * tabs showing the quick access page are then refreshed through injected script.
 * PersonalBookmarkData[0] is the shared root of the personal tree, and a disabled "empty"
 * placeholder marks a folder with no entries, so adding code first removes that placeholder.
 * History reads and edits run under HistoryLockObj and end with SaveHistory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using SecureBrowserUserControl;
using WpfCommonLib;

namespace FenvaNia
{
    public partial class MainWindowViewModel
    {

        /// <summary>
        /// ブックマークインポート
        /// </summary>
        public void BookmarkImportClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("BookmarkImportClick.");
            // The dialog opens in the download folder, which is also pinned as a custom place, and
            // accepts a single .html or .htm file.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "HTML Files (*.html;*.htm)|*.html;*.htm||";
            dlg.InitialDirectory = GrobalInfo.DownloadDir;
            dlg.Multiselect = false;
            dlg.Title = Properties.Resources.dlgComTitle;
            dlg.CustomPlaces.Add(new Microsoft.Win32.FileDialogCustomPlace(GrobalInfo.DownloadDir));
            if (dlg.ShowDialog(View) == true)
            {
                logger.WriteInfoLog("Import from {0}", dlg.FileName);
                if (File.Exists(dlg.FileName))
                {
                    string html = "";
                    // The whole file is read into one string; StreamReader honours a byte order
                    // mark and otherwise reads it as UTF-8.
                    using (StreamReader reader = new StreamReader(dlg.FileName))
                    {
                        html = reader.ReadToEnd();
                    }

                    HtmlParser parser = new HtmlParser();
                    // Any exception while parsing or building the tree is logged with its stack
                    // trace and reported to the user as a failed import.
                    try
                    {
                        IHtmlDocument doc = parser.ParseDocument(html);
                        // Only a document whose doctype name equals NETSCAPE-Bookmark-file-1,
                        // ignoring case, is accepted, which is the doctype browsers write into
                        // bookmark exports; anything else is reported as an invalid format and the
                        // tree is not touched.
                        if (doc != null && doc.Doctype != null && !string.IsNullOrEmpty(doc.Doctype.Name) && string.Compare(doc.Doctype.Name, "NETSCAPE-Bookmark-file-1", true) == 0)
                        {
                            // Every import goes into a new folder named Import_ followed by the
                            // local time in yyyyMMddHHmmss form, so repeated imports land in
                            // separate folders instead of merging.
                            TreeDataViewModel root = new TreeDataViewModel();
                            root.ItemTitle = "Import_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                            root.ItemIcon = DefaultDirImage;
                            root.IsDirectory = true;
                            root.TooltipEnabled = false;
                            root.IsEditable = true;
                            root.ItemIcon = DefaultDirImage;
                            // Level 1 puts the import folder directly under the personal root;
                            // ReadHtmlToTreeViewModel derives every child level from this value.
                            root.Level = 1;
                            root.ItemUid = Guid.NewGuid().ToString();
                            root.Parent = PersonalBookmarkData[0];
                            // The root is passed as both the result node and the current parent,
                            // and the limit 10 lets folders be created down to level 9 and links
                            // down to level 10.
                            ReadHtmlToTreeViewModel(root, root, doc.Body.Children, 10);
                            // The reader itself adds a placeholder to the node it ends on when
                            // that node stayed empty, so this branch covers input where it added
                            // nothing to root at all, such as a body with no child elements; the
                            // root is then not attached, but the save below still runs.
                            if (root.Nodes == null || root.Nodes.Count == 0)
                            {
                                TreeDataViewModel empty = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                                empty.IsEnabled = false;
                                root.Nodes.Add(empty);
                            }
                            else
                            {
                                // When the personal root held only its disabled placeholder, that
                                // placeholder is removed so it does not sit beside the imported
                                // folder.
                                if (PersonalBookmarkData[0].Nodes.Count == 1 && !PersonalBookmarkData[0].Nodes[0].IsEnabled)
                                {
                                    PersonalBookmarkData[0].Nodes.RemoveAt(0);
                                }

                                PersonalBookmarkData[0].Nodes.Add(root);
                                if (View != null)
                                {
                                    (View as SSBProMainWindow).ShowNotify(Properties.Resources.msgImportPrivateBookmarkSuccess);
                                }

                                // Icons for the new entries are resolved on a thread-pool task, so
                                // the click handler returns without waiting for them.
                                Task.Run(() => SetPersonalBookmarkDataIcon());
                            }

                            SaveLocalBookmark();
                            if (GrobalInfo.UserInfoServiceEnabled)
                            {
                                // The edit time is truncated to whole seconds before the user data
                                // check runs with all four flags set.
                                EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                                CheckSaveUserData(true, true, true, true);
                            }

                            // Each browser tab that currently shows the quick access page is
                            // refreshed so the imported bookmarks appear there.
                            foreach (DragTabHeaderedItemViewModel pair in Items)
                            {
                                AppContainerBase app = pair.Content as AppContainerBase;
                                if (app.AppTye == AppType.WebBrowser)
                                {
                                    // Invoke waits, but the lambda is async, so it returns once
                                    // the script call starts awaiting and the refresh finishes
                                    // later on that tab's dispatcher.
                                    app.Dispatcher.Invoke(new Action(async () =>
                                    {
                                        BrowserControl browser = app as BrowserControl;
                                        // A tab counts as showing quick access when the local path
                                        // of its source contains the quick access directory path.
                                        if (browser.InnerBrowser.Source != null && !string.IsNullOrEmpty(browser.InnerBrowser.Source.LocalPath) && browser.InnerBrowser.Source.LocalPath.Contains(GrobalInfo.QuickAccessDirPath))
                                        {
                                            string[] param1 = { "GetCurrentPage()" };
                                            // The page's GetCurrentPage() result has surrounding
                                            // double quotes stripped; an empty result means the
                                            // top level is shown and is rebuilt whole, otherwise
                                            // it names the open folder.
                                            string name1 = (await browser.InvokScript(param1)).Trim('"');
                                            if (string.IsNullOrEmpty(name1))
                                            {
                                                SetQuickAccessItems(browser);
                                            }
                                            else
                                            {
                                                TreeDataViewModel dir = null;
                                                ObservableCollection<TreeDataViewModel> bookmarkRoots = new ObservableCollection<TreeDataViewModel>();
                                                // The common bookmark root is searched before the
                                                // personal root, so the first match wins; when
                                                // neither holds the folder the tab is left
                                                // unchanged.
                                                if (CommonBookmarkData.Count > 0)
                                                {
                                                    bookmarkRoots.Add(CommonBookmarkData[0]);
                                                }
                                                if (PersonalBookmarkData.Count > 0)
                                                {
                                                    bookmarkRoots.Add(PersonalBookmarkData[0]);
                                                }
                                                foreach (TreeDataViewModel item in bookmarkRoots)
                                                {
                                                    dir = SearchBookmarkDir(item, name1);
                                                    if (dir != null)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (dir != null)
                                                {
                                                    SetQuickAccessBookmarkDir(browser, dir);
                                                }
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                        else
                        {
                            logger.WriteErrorLog("file format is invalid.");
                            if (View != null)
                            {
                                (View as SSBProMainWindow).ShowNotify(Properties.Resources.msgImportPrivateBookmarkFailed);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);
                        if (View != null)
                        {
                            (View as SSBProMainWindow).ShowNotify(Properties.Resources.msgImportPrivateBookmarkFailed);
                        }
                    }
                }
            }
            else
            {
                logger.WriteInfoLog("Cancel Import.");
            }
        }

        /// <summary>
        /// HTMLをViewModelのツリー構造化
        /// </summary>
        /// <param name="parent">結果の戻りノード</param>
        /// <param name="parent2">親ノード</param>
        /// <param name="children">HTMLから読み込んだ要素</param>
        private void ReadHtmlToTreeViewModel(TreeDataViewModel parent, TreeDataViewModel parent2, IHtmlCollection<IElement> children, int maxLevel)
        {
            // A null or empty collection does nothing, not even the placeholder step at the end.
            if (children != null && children.Length > 0)
            {
                foreach (IElement item in children)
                {
                    // DL and DT elements are only containers: their children are read with the
                    // same parents, so HTML nesting alone creates no tree levels.
                    if (item.TagName.ToLower() == "dl" || item.TagName.ToLower() == "dt")
                    {
                        this.ReadHtmlToTreeViewModel(parent, parent2, item.Children, maxLevel);
                    }

                    // An H3 becomes a folder one level below parent2 and parent2 then points at
                    // it, so the DL following the H3 in the same DT is read into that folder. Past
                    // the limit the H3 is skipped and its list goes into the current folder; under
                    // a level 9 folder, for example, deeper folders flatten and their links join
                    // it at level 10.
                    if (parent2.Level < maxLevel - 1 && item.TagName.ToLower() == "h3")
                    {
                        //H3の場合は、ディレクトリ
                        TreeDataViewModel node = new TreeDataViewModel();
                        // The title is the element's serialized inner HTML rather than its text
                        // content, so entity-encoded characters stay encoded.
                        node.ItemTitle = item.InnerHtml;
                        node.IsDirectory = true;
                        node.TooltipEnabled = false;
                        node.IsEditable = true;
                        node.Level = parent2.Level + 1;
                        node.Parent = parent2;
                        node.ItemIcon = DefaultDirImage;
                        node.ItemUid = Guid.NewGuid().ToString();
                        parent2.Nodes.Add(node);
                        parent2 = node;
                    }
                    else if (parent2.Level < maxLevel && item.TagName.ToLower() == "a")
                    {
                        //Aの場合は、ブックマーク
                        TreeDataViewModel node = new TreeDataViewModel(item.InnerHtml, item.GetAttribute("href"), false, false, false, true);
                        // A link whose constructed node has no ItemUrlObj is dropped without
                        // logging.
                        if (node.ItemUrlObj != null)
                        {
                            node.Level = parent2.Level + 1;
                            node.Parent = parent2;
                            node.ItemIcon = DefaultFaviconImage;
                            node.ItemUid = Guid.NewGuid().ToString();
                            parent2.Nodes.Add(node);
                        }
                    }
                }

                // Runs after each loop on the node the loop ended at, so a folder whose H3 had an
                // empty or missing list still gets the disabled empty placeholder.
                if (parent2.Nodes == null || parent2.Nodes.Count == 0)
                {
                    TreeDataViewModel node = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                    node.IsEnabled = false;
                    parent2.Nodes.Add(node);
                }

                parent2 = parent;
            }
        }

        private void SubCodeExcec()
        {
            // An empty or null session from PostMarsLoginData(true) counts as a failed login; the
            // smart-on quick access state is then set to false, and to true on success.
            string marsSession = PostMarsLoginData(true);
            if (!string.IsNullOrEmpty(marsSession))
            {
                SetSmartOnQaData(true);
                string scheme = "http";
                if (GrobalInfo.m_MarsIsTsl)
                {
                    scheme = "https";
                }

                string url = string.Format("{0}://{1}:{2}/", scheme, GrobalInfo.HostName, GrobalInfo.m_MarsPort);
                // The session cookie is set on the server root URL before "subcode/" is appended,
                // so it applies to the whole host. The new tab's WebView2 takes it before it navigates.
                List<Webview2Cookie> cookies = null;
                // Without auto-login, cookies stays null and the new tab opens without the session
                // cookie.
                if (GrobalInfo.AutoLogintToMars)
                {
                    cookies = new List<Webview2Cookie>() { new Webview2Cookie(url, "_mars_session", marsSession) };
                }

                url += "subcode/";
                (View as SSBProMainWindow).InitialTabablzControl.Dispatcher.Invoke(new Action(() =>
                {
                    // Invoke runs the tab creation on the tab control's thread and waits until it
                    // has finished.
                    AddNewTabWindow(url, true, cookies);
                }));
            }
            else
            {
                if (View != null)
                {
                    (View as SSBProMainWindow).ShowNotify(Properties.Resources.dlgAuthSmartonError);
                }

                SetSmartOnQaData(false);
            }
        }

        #region Bookmarkインポート

        /// <summary>
        /// 最大値以上の階層のデータを削除
        /// </summary>
        /// <param name="node">ツリービューデータ</param>
        /// <param name="max">最大値</param>
        private void RemoveMaxNode(ObservableCollection<TreeDataViewModel> node, int max)
        {
            // A null collection ends the recursion.
            if (node == null)
            {
                return;
            }

            // Walking backwards lets RemoveAt drop an entry without shifting the indexes still to
            // be visited.
            for (int i = node.Count - 1; i >= 0; i--)
            {
                if (node[i].IsDirectory)
                {
                    // Each node's own level is checked before it is raised: folders at or beyond
                    // max are removed with their subtree, while links are never removed, only
                    // moved one level down. With max 10, a folder at 10 is dropped, a folder at 9
                    // is kept and becomes 10, and a link at 10 becomes 11.
                    if (node[i].Level >= max)
                    {
                        logger.WriteInfoLog("remove personal BM data.[{0}]", node[i].ItemTitle);
                        node.RemoveAt(i);
                    }
                    else
                    {
                        // Children are handled before this folder's level is raised; since each
                        // check uses the node's own level, this order does not change what is
                        // removed.
                        RemoveMaxNode(node[i].Nodes, max);
                        node[i].Level++;
                    }
                }
                else
                {
                    node[i].Level++;
                }
            }
        }
        #endregion
        #region タブ設定
        #region ブックマーク追加
        /// <summary>
        /// ブックマーク追加
        /// </summary>
        public void AddBookmark(object sender, string title, string url)
        {
            logger.WriteInfoLog("Add Bookmark.");
            // img stays null when no icon file exists or reading it fails, and the dialog then
            // opens without an image.
            BitmapSource img = null;
            bool isTouch = true;
            string iconPath = "";
            // The touch icon is preferred over the favicon. iconPath stays empty when neither file
            // exists, and then the dialog opens without an image.
            if (!SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, url, out iconPath, true))
            {
                //タッチアイコン未取得時はfaviconを取得
                SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, url, out iconPath, true);
                isTouch = false;
            }

            if (!string.IsNullOrEmpty(iconPath))
            {
                //faviconパスが取得できていれば、favicon取得
                try
                {
                    // The file is read fully into memory and decoded with OnLoad, then frozen, so
                    // no file handle stays open and the image can be used from other threads; any
                    // failure is swallowed and img stays null.
                    using (FileStream stream = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        Byte[] bytes = new Byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        stream.Close();
                        MemoryStream ms = new MemoryStream(bytes);
                        var bi = new BitmapImage();

                        bi.BeginInit();
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.CreateOptions = BitmapCreateOptions.None;
                        bi.StreamSource = ms;
                        bi.EndInit();
                        bi.Freeze();
                        img = bi;
                    }
                }
                catch
                {
                }
            }

            // An existing dialog instance is reused here; the field is cleared at the end of this
            // method, so a later call normally builds a new one.
            if (AddBookmarkDlg == null)
            {
                AddBookmarkDlg = new AddBookmarkDialog();
            }

            // The personal root starts as the selected destination; a folder the user picks in the
            // dialog replaces it in vm.SelectedData.
            AddBookmarkDialogViewModel vm = new AddBookmarkDialogViewModel(PersonalBookmarkData[0], title, url, img);
            vm.SelectedData = PersonalBookmarkData[0];
            vm.IsTouchIcon = isTouch;
            vm.View = AddBookmarkDlg; // 本ダイアログViewModelのViewを設定
            AddBookmarkDlg.DataContext = vm;
            AddBookmarkDlg.Owner = View;
            try
            {
                // The scale stays 1.0 when the window has no presentation source yet.
                double wScale = 1.0;
                double hScale = 1.0;
                var source = PresentationSource.FromVisual(View as SSBProMainWindow);
                if (source != null && source.CompositionTarget != null)
                {
                    // M11 and M22 are the horizontal and vertical DPI scale factors; PointToScreen
                    // returns device pixels, so dividing by them gives the device-independent
                    // units that Top and Left use.
                    wScale = source.CompositionTarget.TransformToDevice.M11;
                    hScale = source.CompositionTarget.TransformToDevice.M22;
                }

                AddBookmarkDlg.WindowStartupLocation = WindowStartupLocation.Manual;
                // At 150 percent scaling, a sender at device point (900, 60) gives Top = 60 / 1.5
                // + 30 = 70 and Left = 600 - Width + 30, putting the dialog's right edge 30 units
                // right of the sender. A sender that is not a Control makes the cast null, the
                // call throws, and the dialog is centred on its owner instead.
                System.Windows.Point point = (sender as Control).PointToScreen(new System.Windows.Point(0, 0));
                AddBookmarkDlg.Top = point.Y / hScale + 30;
                AddBookmarkDlg.Left = point.X / wScale - AddBookmarkDlg.Width + 30;
            }
            catch
            {
                AddBookmarkDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            AddBookmarkDlg.ShowDialog();
            if (AddBookmarkDlg != null)
            {
                // Only a confirmed dialog changes the tree; otherwise the method just clears the
                // dialog field.
                if (AddBookmarkDlg.WindowResult == true)
                {
                    // The lone disabled placeholder is removed first so it does not sit beside the
                    // new bookmark.
                    if (vm.SelectedData.Nodes.Count == 1 && !vm.SelectedData.Nodes[0].IsEnabled)
                    {
                        vm.SelectedData.Nodes.RemoveAt(0);
                    }

                    // When the selected entry is not a folder nothing is added, though the save
                    // below still runs.
                    if (vm.SelectedData != null && vm.SelectedData.IsDirectory)
                    {
                        // The node uses the title and URL as edited in the dialog, which is why
                        // the icon lookup is repeated for the new URL.
                        TreeDataViewModel data = new TreeDataViewModel(vm.Title, vm.Url, false, true, true, true);
                        data.Level = vm.SelectedData.Level + 1;
                        data.IsShowQuickAccess = vm.IsShowQuickAccess;
                        img = DefaultFaviconImage;
                        //アイコン
                        try
                        {
                            isTouch = true;
                            iconPath = string.Empty;
                            // This lookup only decides isTouch for the quick access tile; the tree
                            // icon comes from the favicon lookup below.
                            if (!SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, data.ItemUrl, out iconPath, true))
                            {
                                //タッチアイコン未取得時はfaviconを取得
                                isTouch = false;
                            }

                            // A favicon file, when present, is loaded as above and a read failure
                            // falls back to the default image; without one the node keeps the
                            // default icon and IsGetFavion is set false.
                            if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out iconPath, true))
                            {
                                try
                                {
                                    //faviconパスが取得できていれば、favicon取得
                                    using (FileStream stream = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        Byte[] bytes = new Byte[stream.Length];
                                        stream.Read(bytes, 0, bytes.Length);
                                        stream.Close();
                                        MemoryStream ms = new MemoryStream(bytes);
                                        var bi = new BitmapImage();

                                        bi.BeginInit();
                                        bi.CacheOption = BitmapCacheOption.OnLoad;
                                        bi.CreateOptions = BitmapCreateOptions.None;
                                        bi.StreamSource = ms;
                                        bi.EndInit();
                                        bi.Freeze();
                                        img = bi;
                                    }
                                }
                                catch
                                {
                                    img = DefaultFaviconImage;
                                }
                            }
                            else
                            {
                                data.IsGetFavion = false;
                            }

                            data.ItemIcon = (BitmapImage)img;
                        }
                        catch
                        {
                            // Nothing to do
                        }

                        data.ItemIcon = (BitmapImage)img;
                        data.Parent = vm.SelectedData;
                        data.ItemUid = Guid.NewGuid().ToString();
                        vm.SelectedData.Nodes.Add(data);
                        // When the destination folder's uid equals QaBarGUID, the window's
                        // bookmark bar is updated at once.
                        if (vm.SelectedData.ItemUid == GrobalInfo.QaBarGUID)
                        {//ブックマークバーへの追加
                            ((SSBProMainWindow)View).SetBookmarkBarItem(data);
                        }
                        // The quick access entry takes the bookmark's uid, which ties the tile to
                        // the bookmark.
                        if (vm.IsShowQuickAccess)
                        {
                            string stPath = "";
                            QuickAccessDataViewModel qa = new QuickAccessDataViewModel();
                            qa.Uid = data.ItemUid;
                            qa.Name = data.ItemTitle;
                            // ImagePath is relative to the quick access page: a touch icon file
                            // a.png becomes ../touchicon/a.png, a favicon becomes
                            // ../favicon/a.png, and a missing file gives null.
                            if (isTouch)
                            {
                                if (SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, data.ItemUrl, out stPath, true))
                                {
                                    qa.ImagePath = "../touchicon/" + Path.GetFileName(stPath);
                                }
                                else
                                {
                                    qa.ImagePath = null;
                                }
                            }
                            else
                            {
                                if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out stPath, true))
                                {
                                    qa.ImagePath = "../favicon/" + Path.GetFileName(stPath);
                                }
                                else
                                {
                                    qa.ImagePath = null;
                                }
                            }

                            qa.ImageData = data.ItemIcon;
                            qa.Command = data.ItemUrl;
                            qa.IsBoomarkLink = true;
                            qa.Visible = true;
                            qa.Type = 1;
                            // The new entry goes right after the entries that have an Order: with
                            // five entries of which three have one, it gets Order 4 and is
                            // inserted at index 3.
                            var filtered = QaDataList.QuickAccessDataList
                                .Where(p => p.Order.HasValue)
                                .OrderBy(p => p.Order)
                                .ToList();
                            qa.Order = filtered.Count + 1;
                            QaDataList.QuickAccessDataList.Insert(filtered.Count, qa);
                            SaveQuickAccessData();
                            foreach (DragTabHeaderedItemViewModel pair in Items)
                            {
                                AppContainerBase app = pair.Content as AppContainerBase;
                                if (app.AppTye == AppType.WebBrowser)
                                {
                                    // BeginInvoke queues the refresh on each tab's dispatcher and
                                    // does not wait for it.
                                    app.Dispatcher.BeginInvoke(new Action(async () =>
                                    {
                                        BrowserControl br = app as BrowserControl;
                                        if (br.InnerBrowser.Source != null && !string.IsNullOrEmpty(br.InnerBrowser.Source.LocalPath) && br.InnerBrowser.Source.LocalPath.Contains(GrobalInfo.QuickAccessDirPath))
                                        {
                                            string[] param1 = { "GetCurrentPage()" };
                                            string name1 = (await br.InvokScript(param1)).Trim('"');
                                            // Only tabs showing the top level of quick access get
                                            // the new tile injected; tabs showing a folder are
                                            // left as they are.
                                            if (string.IsNullOrEmpty(name1))
                                            {
                                                string[] param;
                                                if (data.IsDirectory)
                                                {
                                                    // The title in the script only has backslashes
                                                    // replaced and double quotes escaped, while the URL
                                                    // and icon path in the other branch go through
                                                    // EscapeJsString.
                                                    param = new string[] { string.Format("InsertItem(\"{0}\", \"ClickItem('ssbp:dir/{1}');\", \"image/qa_folder_256px.png\", \"\", false, \"{2}\", \"{3}\")", data.ItemTitle.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\""), data.ItemUid, data.ItemUid, GrobalInfo.AllowEditQuickAccess.ToString().ToLower()) };
                                                }
                                                else
                                                {
                                                    // The icon is looked up again here, touch icon first
                                                    // and then favicon, giving a relative path or null;
                                                    // a null path passes through EscapeJsString
                                                    // unchanged and string.Format writes it as an empty
                                                    // string.
                                                    isTouch = true;
                                                    stPath = "";
                                                    if (!SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, data.ItemUrl, out stPath, true))
                                                    {
                                                        isTouch = false;
                                                    }

                                                    if (isTouch)
                                                    {
                                                        stPath = "../touchicon/" + Path.GetFileName(stPath);
                                                    }
                                                    else
                                                    {
                                                        if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out stPath, true))
                                                        {
                                                            stPath = "../favicon/" + Path.GetFileName(stPath);
                                                        }
                                                        else
                                                        {
                                                            stPath = null;
                                                        }
                                                    }

                                                    param = new string[] { string.Format("InsertItem(\"{0}\", \"{1}\", \"image/qa_default_bm_256px.png\", \"{2}\", true, \"{3}\", \"{4}\")", data.ItemTitle.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\""), EscapeJsString(data.ItemUrl), EscapeJsString(stPath), data.ItemUid, GrobalInfo.AllowEditQuickAccess.ToString().ToLower()) };
                                                }

                                                br.InvokScript(param);
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                    }

                    // The save and user data sync run for every confirmed dialog, with the same
                    // whole-second edit time as the import.
                    SaveLocalBookmark();
                    if (GrobalInfo.UserInfoServiceEnabled)
                    {
                        EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                        CheckSaveUserData(true, true, true, true);
                    }
                }
            }

            // Clearing the field makes the next call create a new dialog instance.
            AddBookmarkDlg = null;
        }

        /// <summary>
        /// JavaScript文字列リテラル用エスケープ
        /// </summary>
        private static string EscapeJsString(string value)
        {
            // Null and empty strings are returned as they are.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Backslashes are doubled first so that the backslashes added by the later
            // replacements are not doubled again; a"b\c becomes a\"b\\c. U+2028 and U+2029 are
            // escaped because they end a string literal in older JavaScript engines.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }
        #endregion
        #region 履歴ウィンドウ
        /// <summary>
        /// ダウンロード画面表示
        /// </summary>
        /// <param name="kind">表示をさせるタブ</param>
        private void ShowBookmarkDownloadMgrWinsow(ManagerKind kind)
        {
            // The download directory check runs on every call, whether the window is new or
            // already open.
            CheckDownloadDir();
            // Only one manager window exists at a time; while DlFileMgrWin is set, later calls
            // activate it and switch its tab instead.
            if (DlFileMgrWin == null)
            {
                //スレッド上で開こうとすると、Windowハンドルを指定しているため
                //XAMLがサイトで使用しているコントロールを見つけられないとエラーになる為、画面の直接利用はNG
                try
                {
                    DlFileMgrWin = new FileOpenDialogEx();
                    DlFileMgrWin.ViewerAllowExtList = ViewerAllowExtList;
                    DlFileMgrWin.SortIndex = DlWindowSortIndex;
                    DlFileMgrWin.SortPath = DlWindowSortPath;
                    DlFileMgrWin.SortDirection = DlWindowSortDirection;
                    DlFileMgrWin.Topmost = true;

                    // The view model wraps m_DownloadItemList and receives the
                    // PersonalBookmarkData[0] object itself, so edits in the window's tree act on
                    // the root the main window uses.
                    DownloadedFileViewModel viewModel = new DownloadedFileViewModel(m_DownloadItemList);
                    viewModel.View = DlFileMgrWin; // 本ダイアログViewModelのViewを設定
                    viewModel.BookmarkEnabled = GrobalInfo.AllowPrivateBookmark;
                    viewModel.DownloadEnabled = !GrobalInfo.AllowFileDownload;
                    if (PersonalBookmarkData.Count > 0)
                    {
                        viewModel.TreeViewData.Add(PersonalBookmarkData[0]);
                    }

                    // The ManagerKind value is used directly as the tab index.
                    viewModel.SelectedTabIndex = (int)kind;
                    viewModel.SetTitle();
                    if (kind == ManagerKind.BOOKMARK)
                    {
                        viewModel.SetTreeItemSelect();
                    }

                    // Bookmark changes made in the window come back through vm_BookmarkChanged,
                    // and win_Closed is attached before Show.
                    viewModel.BookmarkChanged += new EventHandler<BookmarkDataChanedEventArgs>(vm_BookmarkChanged);
                    DlFileMgrWin.DataContext = viewModel;
                    DlFileMgrWin.Owner = View;
                    DlFileMgrWin.Closed += new EventHandler(win_Closed);
                    DlFileMgrWin.Show();
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                    // On failure the Closed handler is detached before Close so win_Closed does
                    // not run, and the field is cleared so the next call tries again; the return
                    // skips the download state reset below.
                    if (DlFileMgrWin != null)
                    {
                        DlFileMgrWin.Closed -= new EventHandler(win_Closed);
                        DlFileMgrWin.Close();
                        DlFileMgrWin = null;
                    }

                    return;
                }
            }
            else
            {
                DlFileMgrWin.Activate();
                DownloadedFileViewModel viewModel = DlFileMgrWin.DataContext as DownloadedFileViewModel;
                if (viewModel != null)
                {
                    viewModel.SelectedTabIndex = (int)kind;
                }
            }

            // Opening or activating the window turns a completed download state back to normal;
            // other states stay as they are.
            if (DownloadState == DL_STATE_COMPLETE)
            {
                DownloadState = DL_STATE_NORMAL;
            }
        }
        #endregion
        #region 履歴
        /// <summary>
        /// 履歴追加
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        public void AddHistory(string title, string url)
        {
            // An empty URL is not recorded.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            Uri prmurl;
            // Pages whose local path contains the quick access or download directory are not
            // recorded; a URL that fails to parse is still recorded.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out prmurl) && !string.IsNullOrEmpty(prmurl.LocalPath))
            {
                if (prmurl.LocalPath.Contains(GrobalInfo.QuickAccessDirPath) || prmurl.LocalPath.Contains(GrobalInfo.DownloadDir))
                {
                    return;
                }
            }

            // A missing title falls back to the URL.
            if (string.IsNullOrEmpty(title))
            {
                title = url;
            }

            lock (HistoryLockObj)
            {
                bool isDir = false;
                // The today folder is found by its title GrobalInfo.dirToday; when missing, a new
                // one dated today is inserted at index 0, and new entries are always added to
                // HistoryData[0].
                foreach (TreeDataViewModel dirhist in HistoryData)
                {
                    if (dirhist.ItemTitle == GrobalInfo.dirToday)
                    {
                        isDir = true;
                        break;
                    }
                }

                Uri uri;
                // Absolute URLs are normalised to AbsoluteUri so the duplicate search compares one
                // form; a scheme and host in capitals become lowercase, and a bare host gains a
                // trailing slash.
                if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    url = uri.AbsoluteUri;
                }

                if (!isDir)
                {
                    TreeDataViewModel dir = new TreeDataViewModel(GrobalInfo.dirToday, "", true);
                    dir.ViewDate = DateTime.Now.Date;
                    dir.Level = 1;
                    HistoryData.Insert(0, dir);
                }

                // A repeat visit removes the old entry, keeping its icon only if one was already
                // fetched, so the page appears once, at the top.
                int hisindex = IndexOfUrl(HistoryData[0].Nodes, url);
                bool isGetFavion = false;
                BitmapImage baseImage = DefaultFaviconImage;
                if (hisindex >= 0)
                {
                    isGetFavion = HistoryData[0].Nodes[hisindex].IsGetFavion;
                    if (isGetFavion)
                    {
                        baseImage = HistoryData[0].Nodes[hisindex].ItemIcon;
                    }

                    HistoryData[0].Nodes.RemoveAt(hisindex);
                }

                TreeDataViewModel viewModel = new TreeDataViewModel(title, url, false, false, false, true);
                viewModel.ViewDate = DateTime.Now;
                viewModel.ItemIcon = baseImage;
                viewModel.IsGetFavion = isGetFavion;
                viewModel.IsSelected = true;
                // Level 2 places the entry one below the day folder.
                viewModel.Level = 2;
                HistoryData[0].Nodes.Insert(0, viewModel);
                SetHistoryDataIcon();
                SaveHistory();
            }
        }
        #endregion
        #region 履歴の編集
        /// <summary>
        /// 履歴の編集
        /// </summary>
        /// <param name="e"></param>
        public void EditHistoryList(ContextMenuClickEventArgs e)
        {
            // The history lock keeps deletions from interleaving with AddHistory.
            lock (HistoryLockObj)
            {
                if (e.MenuKind == SecureBrowserUserControl.MenuKind.HistoryDelete)
                {
                    //ここでもう一度チェック
                    TreeDataViewModel selectItem = FindSelectedItem(HistoryData);
                    // The selection is looked up again inside the lock, and nothing is removed
                    // when no item is selected.
                    if (selectItem != null)
                    {
                        // An item without a parent is a top-level entry, such as a whole day
                        // folder, and is removed from HistoryData itself.
                        TreeDataViewModel parent = FindNodePareant(HistoryData, selectItem);
                        if (parent != null)
                        {
                            parent.Nodes.Remove(selectItem);
                        }
                        else
                        {
                            HistoryData.Remove(selectItem);
                        }
                    }
                }
                else if (e.MenuKind == SecureBrowserUserControl.MenuKind.HistoryDeleteAll)
                {
                    // Deleting everything asks for confirmation first, and DeleteAllCache runs
                    // only on OK.
                    MessageBoxResult result = MessageBox.Show(View, Properties.Resources.delAllHistory, Properties.Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning);

                    if (result == MessageBoxResult.OK)
                    {
                        DeleteAllCache();
                    }
                }

                // SaveHistory runs for every menu kind, including a cancelled delete-all.
                SaveHistory();
            }
        }
        #endregion
        #endregion
    }
}
