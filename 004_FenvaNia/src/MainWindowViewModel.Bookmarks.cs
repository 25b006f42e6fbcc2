/*
 * Converts bookmark, history and application-menu data between the tree view models shown in the
 * side panel and their stored forms: local XML bookmark and history files, server bookmark item
 * arrays, and the server's application policy. Trees are built recursively from XML elements or
 * item arrays and written back the same way, with disabled placeholder nodes left out. Favicon
 * loading for bookmarks runs on background tasks after a tree is built, and history saving runs on
 * a task under HistoryLockObj. The download handlers keep m_DownloadItemList and DownloadState in
 * step and dispose a browser that was waiting for its download to end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using SecureBrowserUserControl;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy;
using static WpfCommonLib.WebBrowserAPI;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region "ローカル問題ブックマーク関連"
        private ObservableCollection<TreeDataViewModel> ReadLoalBookmarkData(string path,int initLevel,int maxLevel)
        {
            logger.WriteInfoLog("Read Local Bookmark.");
            TreeDataViewModel root = null;
            // The lease is released at the end of the using block, including on both early null
            // returns, so a missing or unreadable file never leaves it held.
            using (var _lease = IpcFileLock.Acquire(path,5000))
            {
                XmlDocument XmlTreeData = new XmlDocument();

                if (!File.Exists(path))
                {
                    logger.WriteInfoLog("Local Bookmark not found.");
                    return null;
                }

                try
                {
                    // A file that is not well-formed XML throws here; the error is logged and null
                    // returned, the same as a missing file, so callers cannot tell the two apart.
                    XmlTreeData.Load(path);
                }
                catch (Exception e)
                {
                    logger.WriteErrorLog("LoalBookmarkData read failed.");
                    logger.WriteErrorLog(e.Message);
                    logger.WriteErrorLog(e.StackTrace);
                    return null;
                }

                XmlNode rootNode = XmlTreeData.DocumentElement;
                // The name attribute only feeds the constructor; ItemTitle is replaced right after
                // by the localized bookmark label.
                root = new TreeDataViewModel(((XmlElement)rootNode).GetAttribute("name"), "", true, false, false, false);
                root.ItemIcon=PrivateDirImage;
                root.ItemUid = ((XmlElement)rootNode).GetAttribute("uid");
                root.ItemTitle = Properties.Resources.sideBookmark;
                // A file with no uid attribute on its root gets QaPsBkGUID, the same identifier
                // CreateServerBookmarkData gives the PRIVATE root.
                if (string.IsNullOrEmpty(root.ItemUid))
                {
                    root.ItemUid = this.GrobalInfo.QaPsBkGUID;
                }
                RecursiveXmlToData(rootNode as XmlElement, root, initLevel,maxLevel);
            }

            // Reached only when the file loaded, since the missing and failed cases return
            // earlier; icons are set on a background task after the lock is released and the nodes
            // are returned without waiting for it.
            Task.Run(new Action(() => { SetPersonalBookmarkDataIcon(); }));
            if ((object)root == null)
            {
                return null;
            }
            return root.Nodes;
        }
        private void RecursiveDataToXml(XmlDocument exportDoc, TreeDataViewModel Parentnode, XmlNode ParentXmlNode)
        {
            // Writes each child as a group (directory) or item (link) element with name, url for
            // links only, quickaccess as "True" or "False" from bool.ToString, and uid, then
            // recurses into it; a failure on one child is logged and the loop moves to the next.
            foreach (TreeDataViewModel item in Parentnode.Nodes)
            {
                try
                {
                    // Disabled nodes, such as the empty-folder placeholder ReadJsonToTreeViewModel
                    // adds, are dropped together with anything below them.
                    if (item.IsEnabled == false)
                    {
                        //割愛
                        continue;
                    }
                    XmlElement addItem = null;
                    if (item.IsDirectory)
                    {
                        addItem = exportDoc.CreateElement("group");
                    }
                    else
                    {
                        addItem = exportDoc.CreateElement("item");
                    }
                    addItem.SetAttribute("name", item.ItemTitle);
                    if (!item.IsDirectory)
                        addItem.SetAttribute("url", item.ItemUrl);

                    addItem.SetAttribute("quickaccess", item.IsShowQuickAccess.ToString());
                    addItem.SetAttribute("uid", item.ItemUid);

                    ParentXmlNode.AppendChild(addItem);

                    //孫要素追加
                    RecursiveDataToXml(exportDoc, item, addItem);

                }
                catch (Exception ex)
                {
                    this.logger.WriteErrorLog(ex.Message);
                    this.logger.WriteErrorLog(ex.StackTrace);
                }
            }
        }
        private void ClearShowQuickAccess(TreeDataViewModel parent)
        {
            // Clears the flag on this node and, for directories, on every descendant, depth first.
            parent.IsShowQuickAccess = false;
            if (parent.IsDirectory)
            {
                foreach (var data in parent.Nodes)
                {
                    this.ClearShowQuickAccess(data);
                }
            }
        }
        /// <summary>
        /// 再起的に列挙します
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static IEnumerable<TreeDataViewModel> EnumerateAllTreeDataViewModel(IEnumerable<TreeDataViewModel> source)
        {
            if (source == null)
            {
                //Root Nodeではnull
                yield break;
            }

            // Yields in pre-order, each node before its children: for folder A holding links a1
            // and a2, then link B, the order is A, a1, a2, B. Null entries are skipped along with
            // their subtrees, and the tree is walked lazily as the caller iterates.
            foreach (var item in source)
            {
                if (item == null)
                {
                    continue;
                }

                yield return item;

                if (item.Nodes != null && item.Nodes.Count > 0)
                {
                    foreach (var childItem in EnumerateAllTreeDataViewModel(item.Nodes))
                    {
                        yield return childItem;
                    }
                }
            }
        }
        #endregion


        #region "ブックマーク関連"
        /// <summary>
        /// Builds the root folder for one server bookmark set. The kind picks the localized title,
        /// fixed uid and icon; any other kind gets an empty title and a new random GUID. Items are
        /// converted synchronously, icon loading starts on a background task that is not awaited,
        /// and a conversion error is logged as a warning while the root is still returned with the
        /// children added before the error.
        /// </summary>
        private TreeDataViewModel CreateServerBookmarkData(CommonBookmark data,BookmarkKind kind)
        {
            string dataName = "";
            string uid = "";

            if (kind == BookmarkKind.COMMON)
            {
                dataName = Properties.Resources.sideCommonBookmark;
                uid = GrobalInfo.QaCmBkGUID;
            }
            else if (kind == BookmarkKind.PRIVATE)
            {
                dataName = Properties.Resources.sideBookmark;
                uid = GrobalInfo.QaPsBkGUID;
            }
            else if (kind == BookmarkKind.BAR)
            {
                dataName = Properties.Resources.lblBookmarkBar;
                uid = GrobalInfo.QaBarGUID;
            }
            else
            {
                uid = System.Guid.NewGuid().ToString();
            }

            TreeDataViewModel root = new TreeDataViewModel(dataName, "", true, false, false, false);
            root.ItemIcon = this.DefaultDirImage;
            root.ItemUid = uid;
            if(kind == BookmarkKind.PRIVATE)
            {
                root.ItemIcon = this.PrivateDirImage;
            }
            else if(kind == BookmarkKind.BAR)
            {
                root.ItemIcon = this.BookmarkBarImage;
                // The bar root is parented to the first personal bookmark entry when one exists;
                // with PersonalBookmarkData empty it has no parent.
                if (this.PersonalBookmarkData.Count > 0)
                {
                    root.Parent = this.PersonalBookmarkData[0];
                }
                
            }

            try
            {
                if (data != null && data.item != null)
                {
                    // root.Level is the starting depth; the converter adds one for each nested
                    // level.
                    this.ReadJsonToTreeViewModel(root, data.item, root.Level,kind);
                }
                // BAR shares SetPersonalBookmarkDataIcon with PRIVATE; for any other kind the task
                // does nothing.
                Task.Run(new Action(() => {
                    if (kind == BookmarkKind.COMMON)
                    {
                        this.SetCommonBookmarkDataIcon();
                    }
                    else if (kind == BookmarkKind.PRIVATE)
                    {
                        this.SetPersonalBookmarkDataIcon();
                    }
                    else if (kind == BookmarkKind.BAR)
                    {
                        this.SetPersonalBookmarkDataIcon();
                    }

                }));
            }
            catch (Exception e)
            {
                this.logger.WriteWarnLog(dataName + " Add Failed.[{0}]", e.Message);
            }

            return root;
        }

        /// <summary>
        /// ＳＳＩブックマークを読み込みます
        /// </summary>
        /// <param name="parant"></param>
        /// <param name="json"></param>
        /// <param name="level"></param>
        /// <param name="kind"></param>
        private void ReadJsonToTreeViewModel(TreeDataViewModel parant, CommonBookmark.Item[] json, int level,BookmarkKind kind)
        {
            level++;

            foreach (var item in json)
            {
                // type 0 is a folder and any other value a link; CreateUserDataBookmarkPolicy
                // writes the same codes back, 0 for folders and 1 for links.
                if (item.type == 0)
                {
                    //フォルダ
                    TreeDataViewModel secondData = new TreeDataViewModel();
                    secondData.ItemTitle = item.label;
                    secondData.IsDirectory = true;
                    secondData.TooltipEnabled = false;
                    secondData.IsEditable = true;
                    secondData.Parent = parant;
                    secondData.ItemIcon = DefaultDirImage;


                    // An item without id gets a random GUID, so its uid changes on every load
                    // unless it is later flagged and saved. An item with an id keeps it and, in
                    // the PRIVATE set, is flagged for quick access; this is how the flag survives
                    // a save and reload, since CreateUserDataBookmarkPolicy writes an id only for
                    // flagged nodes.
                    if (string.IsNullOrEmpty(item.id))
                    {
                        secondData.ItemUid = System.Guid.NewGuid().ToString();
                    }
                    else
                    {
                        secondData.ItemUid = item.id;
                        if (kind == BookmarkKind.PRIVATE)
                        {
                            secondData.IsShowQuickAccess = true;
                        }
                    }

                    parant.Nodes.Add(secondData);
                    if (item.item != null)
                    {
                        this.ReadJsonToTreeViewModel(secondData, item.item, level, kind);
                    }

                    // A folder left with no children, from a null or empty item array, gets one
                    // disabled placeholder titled miEmpty, so it still shows an entry; being
                    // disabled, the placeholder is skipped when the tree is saved.
                    if (secondData.Nodes.Count == 0)
                    {
                        //項目が無い場合は空白フォルダ
                        var ntd = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, (BitmapImage)null);
                        ntd.IsEnabled = false;
                        secondData.Nodes.Add(ntd);

                    }

                }
                else
                {
                    //リンク
                    TreeDataViewModel secondData = new TreeDataViewModel(item.label, item.URL, false, true, true, true);
                    secondData.Parent = parant;

                    // Same id and quick-access rule as for folders above.
                    if (string.IsNullOrEmpty(item.id))
                    {
                        secondData.ItemUid = System.Guid.NewGuid().ToString();
                    }
                    else
                    {
                        secondData.ItemUid = item.id;
                        if (kind == BookmarkKind.PRIVATE)
                        {
                            secondData.IsShowQuickAccess = true;
                        }
                    }
                    parant.Nodes.Add(secondData);
                }
            }
        }

        /// <summary>
        /// Converts tree nodes to a server item array, recursing into folders. order is the 1-based
        /// index in dataList counted before disabled entries are skipped, so at the top level
        /// disabled entries leave gaps: A, (disabled), B get order 1 and 3.
        /// </summary>
        private CommonBookmark.Item[] CreateUserDataBookmarkPolicy( ObservableCollection<TreeDataViewModel> dataList)
        {

            CommonBookmark bookmarks = new CommonBookmark();
            List<CommonBookmark.Item> topList = new List<CommonBookmark.Item>();


            for (int i = 0; i < dataList.Count; i++)
            {
                try
                {

                    if (dataList[i].IsEnabled == false)
                    {
                        //割愛
                        continue;
                    }

                    CommonBookmark.Item sub = new CommonBookmark.Item();

                    sub.order = i + 1;
                    sub.label = dataList[i].ItemTitle;

                    if (dataList[i].IsShowQuickAccess)
                    {
                        // クイックアクセスに表示するとき
                        Guid uid = Guid.Empty;
                        // Only flagged nodes carry an id, and only when ItemUid parses as a GUID;
                        // it is written in Guid's default lowercase hyphenated form, so braces or
                        // uppercase in ItemUid are normalized away and an unparsable uid is
                        // dropped.
                        if (Guid.TryParse(dataList[i].ItemUid, out uid))
                        {
                            sub.id = uid.ToString();
                        }
                    }

                    if (dataList[i].IsDirectory)
                    {
                        sub.type = 0;
                        // The nested call gets only the enabled children, so a folder's
                        // placeholder never reaches the server and order inside folders counts
                        // enabled children only, without gaps.
                        if (dataList[i].HasItem)
                        {
                            var tmpItemSet = this.CreateUserDataBookmarkPolicy(
                                new ObservableCollection<TreeDataViewModel>(
                                    dataList[i].Nodes.Where(p => { return p.IsEnabled; })
                                    .ToList()));
                            // A folder whose children all drop out keeps type 0 with no item
                            // member.
                            if (tmpItemSet != null && tmpItemSet.Length > 0)
                            {
                                sub.item = tmpItemSet;
                            }
                        }
                    }
                    else
                    {
                        sub.type = 1;
                        sub.URL = dataList[i].ItemUrl;
                    }
                    topList.Add(sub);

                }
                catch (Exception e)
                {
                    // A failing entry is logged with its index and left out; the remaining entries
                    // still convert.
                    logger.WriteErrorLog("index:[{0}]" + e.Message, i.ToString());
                }
            }

            // When nothing was added, item is returned as the new CommonBookmark has it; the
            // folder step above treats null and empty alike.
            if (topList.Count > 0)
            {
                bookmarks.item = topList.ToArray();
            }

            return bookmarks.item;
        }

        /// <summary>
        /// アプリケーションメニューを設定します
        /// </summary>
        /// <param name="data"></param>
        private void CreateOriginalAppList(WpfCommonLib.SSGPolicy.Application data)
        {
            //Secure Desktopアプリケーション
            this.SecureDesktopApp.AppName = data.SecureDesktop.app_name;
            // Each connection with both host and port becomes a desktop entry holding the raw host
            // and port; null entries and ones missing either value are skipped.
            foreach (var con in data.SecureDesktop.config.connection)
            {
                if (con == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(con.host) && !string.IsNullOrEmpty(con.port))
                {
                    this.SecureDesktopApp.DataList.Add(new ApplicationServerInfo(con.host, con.port));
                }
            }
            this.SetSSDApp(false);

            //SecureMailアプリケーション
            this.SecureMailApp.AppName = data.SecureMail.app_name;
            foreach (var con in data.SecureMail.config.connection)
            {
                if (con == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(con.host) && !string.IsNullOrEmpty(con.port))
                {
                    this.SecureMailApp.Scheme = con.protocol;
                    string url = this.SecureMailApp.Scheme + "://" + con.host + ":" + con.port;
                    if(this.IsUseUserAuth)
                    {
                        url += "/ssglogin.php";
                    }
                    this.SecureMailApp.DataList.Add(new ApplicationServerInfo(url, con.port));
                }
            }
            if (this.SecureMailApp.DataList.Count > 0)
            {
                this.SecureMailApp.Visible = Visibility.Visible;
                this.SecureMailApp.AppClick += this.SecureMailApp_AppClick;
                // The Contains guard adds the app to m_AppList only once, and AppMenuVisibility is
                // raised only when it was newly added.
                if (!this.m_AppList.Contains(this.SecureMailApp))
                {
                    this.m_AppList.Add(this.SecureMailApp);
                    OnPropertyChanged("AppMenuVisibility");
                }
            }

            // Only InstallMode 0 reads the file application's connections; in other modes nothing
            // is added here, and the visibility check below depends on entries already in its
            // DataList.
            if (this.GrobalInfo.InstallMode == 0)
            {
                //Secure Fileアプリケーション
                this.SecureFileApp.AppName = data.SecureFile.app_name;
                foreach (var con in data.SecureFile.config.connection)
                {
                    if (con == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(con.host) && !string.IsNullOrEmpty(con.port))
                    {
                        this.SecureFileApp.Scheme = con.protocol.ToString();
                        string url = this.SecureFileApp.Scheme + "://" + con.host + ":" + con.port;
                        if (this.IsUseUserAuth)
                        {
                            // This login path has no .php suffix, unlike the mail application's.
                            url += "/ssglogin";
                        }
                        this.SecureFileApp.DataList.Add(new ApplicationServerInfo(url, con.port));
                    }
                }
            }
            if (this.SecureFileApp.DataList.Count > 0)
            {
                this.SecureFileApp.Visible = Visibility.Visible;
                this.SecureFileApp.AppClick += this.SecureFileApp_AppClick;
                if (!this.m_AppList.Contains(this.SecureFileApp))
                {
                    this.m_AppList.Add(this.SecureFileApp);
                    OnPropertyChanged("AppMenuVisibility");
                }
            }




            // FileZenアプリケーション
            if (this.IsUseUserAuth && (object)data.FileZen != null && (object)data.FileZen.config != null)
            {
                foreach (var con in data.FileZen.config.connection)
                {
                    if (con == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(con.host) && !string.IsNullOrEmpty(con.port))
                    {
                        this.FileZenApp.Scheme = con.protocol;
                        string url = this.FileZenApp.Scheme + "://" + con.host + ":" + con.port + "/cgi-bin/index.cgi";
                        this.FileZenApp.DataList.Add(new ApplicationServerInfo(url, con.port));
                        GrobalInfo.FileZenUrl = url;
                    }
                }

                // config内項目必須なので同時に取得できなかったら情報を破棄
                if (this.FileZenApp.DataList.Count > 0 && !String.IsNullOrEmpty(data.FileZen.config.project) && !String.IsNullOrEmpty(data.FileZen.config.folder))
                {
                    GrobalInfo.FileZenEnabled = true;
                    this.FileZenApp.AppName = data.FileZen.app_name;
                    // %s becomes the user id and each underscore is doubled, so WPF shows it
                    // literally instead of taking it as an access key: "%s_box" for user u1
                    // becomes "u1__box". Appending "(_U)" to the stored label then makes U the
                    // access key.
                    this.FileZenApp.MenuLabel = data.FileZen.config.menulabel.Replace("%s", GrobalInfo.UserId).Replace("_", "__");
                    if (!String.IsNullOrEmpty(this.FileZenApp.MenuLabel))
                    {
                        GrobalInfo.FileZenMenuLabel = this.FileZenApp.MenuLabel + "(_U)";
                    }
                    this.FileZenApp.Project = data.FileZen.config.project.Replace("%s", GrobalInfo.UserId); // ユーザーID
                    GrobalInfo.FileZenProjectName = this.FileZenApp.Project;
                    this.FileZenApp.Folder = data.FileZen.config.folder.Replace("%s", GrobalInfo.UserId);
                    GrobalInfo.FileZenFolderName = this.FileZenApp.Folder;

                    // iframe認証(FileZen):利用者IDとパスワード取得の画面分割
                    GrobalInfo.FileZenUser = GrobalInfo.UserId;
                    // The current user id and Password2 are copied as this application's
                    // credentials only when the connection, project and folder are all present.
                    GrobalInfo.FileZenPass = GrobalInfo.Password2;
                }
            }

            // FileZenSアプリケーション
            if (this.IsUseUserAuth && (object)data.FileZenS != null && (object)data.FileZenS.config != null)
            {
                foreach (var con in data.FileZenS.config.connection)
                {
                    if (con == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(con.host) && !string.IsNullOrEmpty(con.port))
                    {
                        // The scheme is always https here, whatever con.protocol holds; the origin
                        // is stored on its own, and the service URL adds /api/v1/.
                        this.FileZenSApp.Scheme = "https";
                        GrobalInfo.FileZenSHost = this.FileZenSApp.Scheme + "://" + con.host + ":" + con.port;
                        string url = this.FileZenSApp.Scheme + "://" + con.host + ":" + con.port + "/api/v1/";
                        this.FileZenSApp.DataList.Add(new ApplicationServerInfo(url, con.port));
                        GrobalInfo.FileZenSUrl = url;
                    }
                }

                // config内項目必須なので同時に取得できなかったら情報を破棄
                if (this.FileZenSApp.DataList.Count > 0)
                {
                    GrobalInfo.FileZenSEnabled = true;
                    this.FileZenSApp.AppName = data.FileZenS.app_name;
                    this.FileZenSApp.MenuLabel = data.FileZenS.config.menulabel.Replace("%s", GrobalInfo.UserId).Replace("_", "__");
                    if (!String.IsNullOrEmpty(this.FileZenSApp.MenuLabel))
                    {
                        // "(_S)" makes S the access key for this menu label.
                        GrobalInfo.FileZenSMenuLabel = this.FileZenSApp.MenuLabel + "(_S)";
                    }
                    GrobalInfo.FileZenSUser = GrobalInfo.UserId;
                    GrobalInfo.FileZenSPass = GrobalInfo.Password2;
                }
            }
        }
        #endregion

        #region "履歴関連"
        /// <summary>
        /// Appends one TreeDataViewModel per element child of Parentnode to itemList and recurses
        /// into its Nodes: group elements become folders, item elements become links with a URL and
        /// favicon, and an element with any other name still becomes a node with neither branch's
        /// settings. Every node is read-only with no context menu and takes its title from the name
        /// attribute.
        /// </summary>
        private void RecursiveXmlToHistoryData(XmlNode Parentnode, ObservableCollection<TreeDataViewModel> itemList, int level)
        {
            level++;
            foreach (XmlNode childNode in Parentnode.ChildNodes)
            {
                //名前が#textのものが発生するが中身無いのでスルー
                if (childNode.Name != "#text")
                {
                    //リスト生成
                    var child = new TreeDataViewModel();
                    switch (childNode.Name)
                    {
                        case "group":
                            //folder
                            child.IsDirectory = true;
                            child.TooltipEnabled = false;
                            break;
                        case "item":
                            //site
                            child.IsDirectory = false;
                            child.TooltipEnabled = true;
                            child.ItemUrl = ((XmlElement)childNode).GetAttribute("url");
                            // Favicons are looked up only when a favicon folder is set; otherwise
                            // no icon is assigned here.
                            if (!string.IsNullOrEmpty(GrobalInfo.FaviconDirPath))
                            {
                                string useIcon;
                                if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath,child.ItemUrl,out useIcon, true))
                                {
                                    try
                                    {
                                        // The file is read whole into memory and decoded with
                                        // OnLoad, so no file handle stays open after the using
                                        // block; Freeze makes the image usable from threads other
                                        // than the one that built it.
                                        using (var fs = new FileStream(useIcon, FileMode.Open, FileAccess.Read, FileShare.Read))
                                        {
                                            byte[] bd = new byte[fs.Length];
                                            fs.Read(bd, 0, bd.Length);
                                            fs.Close();
                                            var data = new MemoryStream(bd);
                                            BitmapImage bmpImg = new BitmapImage();
                                            bmpImg.BeginInit();
                                            bmpImg.CacheOption = BitmapCacheOption.OnLoad;
                                            bmpImg.CreateOptions = BitmapCreateOptions.None;
                                            bmpImg.StreamSource = data;
                                            bmpImg.EndInit();
                                            bmpImg.Freeze();
                                            child.ItemIcon = bmpImg;
                                            child.IsGetFavion = true;
                                        }
                                    }
                                    catch
                                    {
                                        // A cached icon that cannot be read or decoded is deleted
                                        // and the default favicon used instead.
                                        File.Delete(useIcon);
                                        child.ItemIcon = DefaultFaviconImage;
                                    }
                                }
                                else
                                {
                                    child.ItemIcon = DefaultFaviconImage;
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    child.IsEditable = false;
                    child.IsEnabledContextMenu = false;
                    child.ItemTitle = ((XmlElement)childNode).GetAttribute("name");
                    DateTime viewDt = DateTime.Now;
                    // The date attribute is parsed with the current culture; a missing or
                    // unparsable value becomes the current time.
                    if (DateTime.TryParse(((XmlElement)childNode).GetAttribute("date"),out viewDt))
                    {
                        child.ViewDate = viewDt;
                    }
                    else
                    {
                        child.ViewDate = DateTime.Now;
                    }
                    itemList.Add(child);

                    RecursiveXmlToHistoryData(childNode, child.Nodes, level);
                }
            }
        }

        /// <summary>
        /// Overwrites HistoryFilePath with a new history holding a single dated group named
        /// dirToday; a save error is silently ignored, leaving the old file in place.
        /// </summary>
        private void CreateInitHistoryData()
        {
            XmlDocument XmlTreeData = new XmlDocument();

            XmlDeclaration xmldecl = XmlTreeData.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlTreeData.AppendChild(xmldecl);

            XmlElement rootNode = XmlTreeData.CreateElement("root");
            XmlTreeData.AppendChild(rootNode);

            XmlElement addItem = XmlTreeData.CreateElement("group");
            addItem.SetAttribute("name", GrobalInfo.dirToday);
            // In a .NET custom format the slash is the current culture's date separator, and the
            // reader parses with the current culture, so on unchanged settings the value reads
            // back as written.
            addItem.SetAttribute("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            rootNode.AppendChild(addItem);
            try
            {
                XmlTreeData.Save(this.HistoryFilePath);
            }
            catch { }
        }



        #region "履歴XML変換系"
        /// <summary>
        /// Writes HistoryData to HistoryFilePath on a thread-pool task and returns at once; the
        /// task is not awaited, so callers see neither its completion nor its errors, which are
        /// only logged. HistoryLockObj keeps two saves in this process from building and writing
        /// the file at the same time.
        /// </summary>
        public void SaveHistory()
        {
            var th = Task.Run(new Action(
               () =>
               {
                   using (var _lease = IpcFileLock.Acquire("", 5000))
                   {
                       lock (HistoryLockObj)
                       {
                           XmlDocument XmlTreeData = new XmlDocument();

                           XmlDeclaration xmldecl = XmlTreeData.CreateXmlDeclaration("1.0", "UTF-8", null);
                           XmlTreeData.AppendChild(xmldecl);

                           XmlElement rootNode = XmlTreeData.CreateElement("root");
                           XmlTreeData.AppendChild(rootNode);

                           //fav
                           RecursiveHistoryDataToXml(XmlTreeData, rootNode);
                           try
                           {
                               XmlTreeData.Save(this.HistoryFilePath);
                           }
                           catch (Exception e)
                           {
                               logger.WriteErrorLog(e.Message);
                           }
                       }
                   }
               })
            );
        }

        /// <summary>
        /// Each top-level history entry becomes a group element, whatever its IsDirectory, with
        /// name and date, and each of its children a group or item with a date; deeper levels go
        /// through RecursiveDataToXml, which writes quickaccess and uid and no date. An entry
        /// without ViewDate is stamped with the time of saving.
        /// </summary>
        private void RecursiveHistoryDataToXml(XmlDocument exportDoc, XmlNode ParentXmlNode)
        {
            foreach (TreeDataViewModel item in HistoryData)
            {

                XmlElement addGroup = null;
                addGroup = exportDoc.CreateElement("group");
                addGroup.SetAttribute("name", item.ItemTitle);
                if (item.ViewDate.HasValue)
                {
                    addGroup.SetAttribute("date", item.ViewDate.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                else
                {
                    addGroup.SetAttribute("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                ParentXmlNode.AppendChild(addGroup);

                foreach (TreeDataViewModel grand in item.Nodes)
                {

                    XmlElement addItem = null;
                    if (grand.IsDirectory)
                    {
                        addItem = exportDoc.CreateElement("group");
                    }
                    else
                    {
                        addItem = exportDoc.CreateElement("item");
                    }
                    addItem.SetAttribute("name", grand.ItemTitle);
                    if (!grand.IsDirectory)
                        addItem.SetAttribute("url", grand.ItemUrl);

                    if (grand.ViewDate.HasValue)
                    {
                        addItem.SetAttribute("date", grand.ViewDate.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    else
                    {
                        addItem.SetAttribute("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    }

                    addGroup.AppendChild(addItem);

                    //孫要素追加
                    RecursiveDataToXml(exportDoc, grand, addItem);

                }

            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Handles a new download: ignores any file not directly in DownloadDir, builds its view
        /// model and hooks its events, cancels it when five downloads are already running, and
        /// otherwise lists it newest first and shows the start notice.
        /// </summary>
        private void _DlManager_DownloadItemCreataed(object sender, DownloadItemEventArgs e)
        {
            string FileDir = Path.GetDirectoryName(e.FilePath);
            // The case-insensitive comparison covers the directory only, so a subfolder is also
            // refused: DownloadDir C:\dl with C:\dl\sub\a.txt gives C:\dl\sub, which differs; the
            // handler then returns without tracking or cancelling the download.
            if (String.Compare(FileDir, GrobalInfo.DownloadDir, true) != 0)
            {
                logger.WriteWarnLog("Trying to download to a different folder than DownloadFolder.[{0}]", e.FilePath);
                return;
            }


            DownloadItemViewModel dl = new DownloadItemViewModel(e.DownloadOperation);
            dl.BrowserUid = e.Uid;
            dl.Status = BINDSTATUS.BINDSTATUS_BEGINDOWNLOADDATA;
            // TotalBytesToReceive may be unknown; GetValueOrDefault then gives 0.
            dl.MaxProgress = e.DownloadOperation.TotalBytesToReceive.GetValueOrDefault();
            dl.FileName = Path.GetFileName(e.FileName);
            dl.FilePath = e.FilePath;
            dl.UpdateDate = DateTime.Now;
            dl.DownloadItemCanceled += _DlManager_DownloadItemCanceled;
            dl.DownloadItemFinished += _DlManager_DownloadItemFinished;
            dl.SetIcon();
            logger.WriteInfoLog("{0}[{1}]", e.FileName, dl.MaxProgress);

            // The new item is not listed yet, so the limit counts existing downloads only: with
            // five running, the sixth is cancelled and a message shown.
            var dlItemList = this.m_DownloadItemList.Where(p => p.IsDownloading);
            if (dlItemList != null && dlItemList.Count() >= 5)
            {
                logger.WriteInfoLog("Download count limit.");
                dl.CancelDownload();
                MessageBox.Show((Window)this.View, Properties.Resources.msgDlLimit, Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // A download already cancelled is not listed, yet DownloadState below is still set to
            // in progress.
            if (e.IsCanceled == false)
            {

                this.m_DownloadItemList.Insert(0, dl);
                var win = this.View as SSBProMainWindow;
                if (win != null)
                {
                    logger.WriteInfoLog("Download start show.");
                    win.ShowDownloadStartNotify(dl.FileName);
                }
            }
            this.DownloadState = MainWindowViewModel.DL_STATE_PROGRESS;
            dl.UpdateProgress();

        }

        /// <summary>
        /// On completion: shows the finish notice, sets every progress value to the final byte
        /// count, takes the file's last write time, opens the file when IsDirectOpenApp is set,
        /// recomputes DownloadState from the other items, unhooks this item's handlers, and
        /// disposes a browser that was waiting for this download.
        /// </summary>
        private void _DlManager_DownloadItemFinished(object sender, DownloadItemEventArgs e)
        {
            this.logger.WriteInfoLog(e.FileName);
            DownloadItemViewModel dl = sender as DownloadItemViewModel;
            if (dl == null)
            {
                logger.WriteErrorLog("invalid sender.[{0}]", e.FileName);
            }

            var win = this.View as SSBProMainWindow;
            if (win != null)
            {
                logger.WriteInfoLog("Download end show.");

                win.ShowDownloadCompleteNotify(dl, true, GrobalInfo.FileZenSEnabled);
                this.ActiveAppHost.SetFocus();
            }
            // Setting maximum and current to ResultReadByte shows a full bar even when the size
            // was unknown at start and MaxProgress was 0.
            dl.m_ReadByte = e.ResultReadByte;
            dl.MaxProgress = e.ResultReadByte;
            dl.CuurentProgress = e.ResultReadByte;

            if (File.Exists(dl.FilePath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(dl.FilePath);
                if (fi != null)
                {
                    dl.UpdateDate = fi.LastWriteTime;
                }



                if (GrobalInfo.IsDirectOpenApp == true)
                {
                    ShowDownloadFile(dl);
                }
            }
            // DownloadState stays in progress while any listed item is still downloading;
            // otherwise it becomes complete.
            DownloadItemViewModel other = this.m_DownloadItemList.FirstOrDefault(p => p.IsDownloading);

            if (other != null)
            {
                this.DownloadState = MainWindowViewModel.DL_STATE_PROGRESS;
            }
            else
            {
                this.DownloadState = MainWindowViewModel.DL_STATE_COMPLETE;
            }

            // Unhooking keeps any later event from this item from re-entering these handlers.
            dl.DownloadItemCanceled -= _DlManager_DownloadItemCanceled;
            dl.DownloadItemFinished -= _DlManager_DownloadItemFinished;

            // Under DelayCloseWindowLock, the window waiting on this browser uid has its inner
            // browser disposed and its entry removed; an error here is logged so the rest of
            // completion is not affected.
            lock (this.DelayCloseWindowLock)
            {
                if (this.DelayCloseBrowserList.ContainsKey(dl.BrowserUid) && (object)this.DelayCloseBrowserList[dl.BrowserUid] != null)
                {
                    try
                    {
                        var winRemoveTarget = this.DelayCloseBrowserList[dl.BrowserUid];
                        logger.WriteInfoLog("DelayCloseWindow remove:{0}", winRemoveTarget.uid);
                        if (winRemoveTarget.InnerBrowser != null)
                        {
                            winRemoveTarget.InnerBrowser.Dispose();
                        }
                        this.DelayCloseBrowserList.Remove(winRemoveTarget.uid);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);
                    }
                }

            }


        }

    }
}
