using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SecureBrowserUserControl;
using WpfCommonLib;
using WpfCommonLib.SSGPolicy;
using System.Web.Configuration;
using System.Xml;
using System.Windows.Controls;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Web.UI;
using System.Windows.Interop;
using Microsoft.Win32;

namespace FenvaNia
{
    #region MainWindviewModel

    /// <summary>
    /// メインウィンドウのビューモデル定義クラス
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region Local Bookmark Method
        /// <summary>
        /// 「個人用ブックマーク」データの作成処理
        /// </summary>
        /// <returns></returns>
        private TreeDataViewModel CreateLoalBookmarkData()
        {
            logger.WriteInfoLog("Create Local Bookmark.");
            XmlDocument xDoc = new XmlDocument();
            // Resolving external resources is switched off, so a DOCTYPE or entity in the bookmark
            // file never makes the load fetch other files or URLs.
            xDoc.XmlResolver = null;
            if (!File.Exists(LocalBookmarkFilePath))
            {
                TreeDataViewModel node = new TreeDataViewModel(FenvaNia.Properties.Resources.sideBookmark, "", true);
                node.ItemIcon = (BitmapImage)View.TryFindResource("PrivateDirImage");
                node.ItemUid = GrobalInfo.QaPsBkGUID;
                node.ItemTitle = FenvaNia.Properties.Resources.sideBookmark;
                return node;
            }
            try
            {
                xDoc.Load(LocalBookmarkFilePath);
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog("LoalBookmarkData read failed.");
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                TreeDataViewModel node = new TreeDataViewModel(FenvaNia.Properties.Resources.sideBookmark, "", true);
                node.ItemUid = GrobalInfo.QaPsBkGUID;
                return node;
            }
            XmlNode root = xDoc.DocumentElement;
            TreeDataViewModel treeNode = new TreeDataViewModel(((XmlElement)root).GetAttribute("name"), "", true);
            treeNode.ItemIcon = (BitmapImage)View.TryFindResource("PrivateDirImage");
            treeNode.ItemUid = ((XmlElement)root).GetAttribute("uid");
            treeNode.ItemTitle = FenvaNia.Properties.Resources.sideBookmark;

            if (string.IsNullOrEmpty(treeNode.ItemUid))
            {
                treeNode.ItemUid = GrobalInfo.QaPsBkGUID;
            }
            RecursiveXmlToData(root, treeNode, 0);
            // Icons are filled in on a background task, so the tree is returned and can be shown
            // before its icons are set.
            Task.Run(() =>
            {
                SetPersonalBookmarkDataIcon();
            });
            return treeNode;
        }

        /// <summary>
        /// XMLデータを再帰的にTreeViewModelへ変換する
        /// </summary>
        /// <param name="Parentnode"></param>
        /// <param name="ParenttreeNode"></param>
        private void RecursiveXmlToData(XmlNode Parentnode, TreeDataViewModel ParenttreeNode, int level)
        {
            // Level goes up before the children are visited, so the direct children of the root
            // are at level 1.
            level++;
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                // Whitespace text nodes between elements show up as "#text" children and are
                // skipped.
                if (node.Name != "#text")
                {
                    TreeDataViewModel treeDir = new TreeDataViewModel();
                    switch (node.Name)
                    {
                        case "group":
                            treeDir.IsDirectory = true;
                            treeDir.TooltipEnabled = false;
                            treeDir.Level = level;
                            treeDir.ItemIcon = DefaultDirImage;
                            break;
                        case "item":
                            treeDir.IsDirectory = false;
                            treeDir.TooltipEnabled = true;
                            treeDir.ItemUrl = ((XmlElement)node).GetAttribute("url");
                            treeDir.Level = level;
                            break;
                    }

                    treeDir.ItemUid = ((XmlElement)node).GetAttribute("uid");
                    treeDir.IsEditable = true;
                    treeDir.ItemTitle = ((XmlElement)node).GetAttribute("name");

                    string strqa = ((XmlElement)node).GetAttribute("quickaccess");

                    // A stored quick-access flag counts only while quick-access editing is allowed
                    // and PageNewTab is non-zero. In any other case it loads as false.
                    if (string.IsNullOrEmpty(strqa) || !GrobalInfo.AllowEditQuickAccess || GrobalInfo.PageNewTab == 0)
                    {
                        treeDir.IsShowQuickAccess = false;
                    }
                    else if (strqa.ToLower() == "true")
                    {
                        treeDir.IsShowQuickAccess = true;
                    }
                    else
                    {
                        treeDir.IsShowQuickAccess = false;
                    }
                    if (string.IsNullOrEmpty(treeDir.ItemUid))
                    {
                        // A node without a uid gets a new GUID. That uid stays stable only after
                        // the tree has been saved again.
                        treeDir.ItemUid = Guid.NewGuid().ToString();
                    }
                    treeDir.Parent = ParenttreeNode;
                    ParenttreeNode.Nodes.Add(treeDir);
                    RecursiveXmlToData(node, treeDir, level);
                    //空フォルダはダミーデータ
                    if (treeDir.IsDirectory && treeDir.Nodes.Count == 0)
                    {
                        TreeDataViewModel treeEmp = new TreeDataViewModel(FenvaNia.Properties.Resources.miEmpty, "", false, null);
                        treeEmp.IsEnabled = false;
                        treeDir.Nodes.Add(treeEmp);
                    }
                }
            }
        }

        /// <summary>
        /// ブックマークデータ初期化時に新規でブックマークデータファイルを作成する
        /// </summary>
        private void CreateInitBookmarkData()
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration acceptDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(acceptDec);
            XmlElement rootAccept = xDoc.CreateElement("root");
            rootAccept.SetAttribute("name", FenvaNia.Properties.Resources.sideBookmark);
            rootAccept.SetAttribute("uid", GrobalInfo.QaPsBkGUID);
            // The update stamp has 14 digits, from year down to second, in local time.
            rootAccept.SetAttribute("update", DateTime.Now.ToString("yyyyMMddHHmmss"));
            xDoc.AppendChild(rootAccept);

            try
            {
                xDoc.Save(LocalBookmarkFilePath);
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.StackTrace);
                logger.WriteErrorLog(ex.Message);
            }
        }

        /// <summary>
        /// 個人ブックマークをローカルに保存する
        /// </summary>
        private void SaveLocalBookmark()
        {
            // When the user-info service is enabled, personal bookmarks are not written to the
            // local file at all.
            if (GrobalInfo.UserInfoServiceEnabled)
            {
                return;
            }
            logger.WriteInfoLog("Save Bookmark.");
            //不要な情報を削除
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration acceptDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(acceptDec);
            XmlElement rootAccept = xDoc.CreateElement("root");
            // This needs PersonalBookmarkData to hold at least one root entry. Its title and uid
            // become the attributes of the file's root element.
            rootAccept.SetAttribute("name", PersonalBookmarkData[0].ItemTitle);
            rootAccept.SetAttribute("uid", PersonalBookmarkData[0].ItemUid);
            rootAccept.SetAttribute("update", DateTime.Now.ToString("yyyyMMddHHmmss"));
            xDoc.AppendChild(rootAccept);

            RecursiveDataToXml(xDoc, PersonalBookmarkData[0], rootAccept);
            try
            {
                xDoc.Save(LocalBookmarkFilePath);
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.StackTrace);
                logger.WriteErrorLog(ex.Message);
            }
            //クイックアクセスが無効の場合はファイルを削除する
            if (File.Exists(QuickAccessDataFilePath) && !GrobalInfo.AllowEditQuickAccess)
            {
                try
                {
                    File.Delete(QuickAccessDataFilePath);
                }
                catch (Exception ex2)
                {
                    logger.WriteErrorLog(ex2.Message);
                    logger.WriteErrorLog(ex2.StackTrace);
                }
            }
        }
        /// <summary>
        /// ブックマークの部分データを個別に保存する
        /// </summary>
        /// <returns></returns>
        private void SaveLocalBookmark(TreeDataViewModel data)
        {
            logger.WriteInfoLog("Save Bookmark with argument.");
            //不要な情報を削除
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration acceptDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(acceptDec);
            XmlElement rootAccept = xDoc.CreateElement("root");
            rootAccept.SetAttribute("name", data.ItemTitle);
            rootAccept.SetAttribute("uid", data.ItemUid);
            rootAccept.SetAttribute("update", DateTime.Now.ToString("yyyyMMddHHmmss"));
            xDoc.AppendChild(rootAccept);
            RecursiveDataToXml(xDoc, data, rootAccept);
            try
            {
                // The given subtree replaces the whole bookmark file, and data becomes the new
                // root element.
                xDoc.Save(LocalBookmarkFilePath);
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.StackTrace);
                logger.WriteErrorLog(ex.Message);
            }
        }

        /// <summary>
        /// TreeViewModelの再帰処理を行いローカル保存用データに変換する
        /// </summary>
        /// <param name="exportDoc"></param>
        /// <param name="Parentnode"></param>
        /// <param name="ParentXmlNode"></param>
        private void RecursiveDataToXml(XmlDocument exportDoc, TreeDataViewModel Parentnode, XmlNode ParentXmlNode)
        {
            foreach (TreeDataViewModel node in Parentnode.Nodes)
            {
                // Disabled nodes, such as the empty-folder placeholders, are left out of the saved
                // XML together with everything under them.
                if (node.IsEnabled)
                {
                    XmlElement treeNode = null;
                    if (node.IsDirectory)
                    {
                        treeNode = exportDoc.CreateElement("group");
                    }
                    else
                    {
                        treeNode = exportDoc.CreateElement("item");
                    }
                    treeNode.SetAttribute("name", node.ItemTitle);
                    if (!node.IsDirectory)
                    {
                        treeNode.SetAttribute("url", node.ItemUrl);
                    }

                    // bool.ToString writes "True" or "False". The reader lowercases the value
                    // before comparing, so either case loads back.
                    treeNode.SetAttribute("quickaccess", node.IsShowQuickAccess.ToString());
                    treeNode.SetAttribute("uid", node.ItemUid);
                    ParentXmlNode.AppendChild(treeNode);
                    RecursiveDataToXml(exportDoc, node, treeNode);
                }
            }
        }
        /// <summary>
        /// Clears the flag on this node and on everything below it. The recursion goes down through
        /// folders only, since only folders hold children.
        /// </summary>
        private void ClearShowQuickAccess(TreeDataViewModel parent)
        {
            parent.IsShowQuickAccess = false;
            if (parent.IsDirectory)
            {
                foreach (var node in parent.Nodes)
                {
                    ClearShowQuickAccess(node);

                }
            }
        }
        #endregion

        #region Server by Location ModuleCheck Method
        /// <summary>
        /// サーバから取得したブックマークデータからツリー用ViewModelを生成する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private TreeDataViewModel CreateServerBookmarkData(CommonBookmark data, bool isPrivate = false)
        {
            // The root is titled as the common bookmark unless isPrivate is set, and its uid is a
            // fresh GUID on every build.
            TreeDataViewModel node = new TreeDataViewModel(FenvaNia.Properties.Resources.sideCommonBookmark, "", true);
            if (isPrivate)
            {
                node.ItemTitle = FenvaNia.Properties.Resources.sideBookmark;
            }
            node.ItemIcon = DefaultDirImage;
            node.Level = 0;
            node.ItemUid = Guid.NewGuid().ToString();
            try
            {
                if (data != null && data.item != null)
                {
                    // With no data or no items, only the empty root is returned.
                    ReadJsonToTreeViewModel(node, data.item, node.Level, isPrivate);
                }
                // The icon task is started even when the tree is empty. An exception while
                // converting is logged, and the partly built root is still returned.
                Task.Run(() =>
                {
                    if (isPrivate)
                    {
                        SetPersonalBookmarkDataIcon();
                    }
                    else
                    {
                        SetCommonBookmarkDataIcon();
                    }
                });
            }
            catch (Exception ex)
            {
                if (isPrivate)
                {
                    logger.WriteWarnLog("Private Bookmark Add Failed.[{0}]", ex.Message);
                }
                else
                {
                    logger.WriteWarnLog("Common Bookmark Add Failed.[{0}]", ex.Message);
                }
            }
            return node;
        }
        /// <summary>
        /// サーバから取得したブックマークデータを再帰的にTreeViewModelへ変換する
        /// </summary>
        /// <param name="parant"></param>
        /// <param name="json"></param>
        /// <param name="level"></param>
        private void ReadJsonToTreeViewModel(TreeDataViewModel parant, CommonBookmark.Item[] json, int level, bool isPrivate)
        {
            level++;
            foreach (CommonBookmark.Item item in json)
            {
                // Type 0 is a folder and every other type is a bookmark item.
                if (item.type == 0)
                {
                    TreeDataViewModel dir = new TreeDataViewModel();
                    dir.ItemTitle = item.label;
                    dir.IsDirectory = true;
                    dir.TooltipEnabled = false;
                    dir.IsEditable = true;
                    dir.Level = level;
                    dir.Parent = parant;
                    dir.ItemIcon = DefaultDirImage;
                    // Only items that carry a server id can be quick-access entries, and only in
                    // the private tree. Items without an id get a random GUID.
                    if (!string.IsNullOrEmpty(item.id))
                    {
                        dir.ItemUid = item.id;
                        if (isPrivate)
                        {
                            dir.IsShowQuickAccess = true;
                        }
                    }
                    else
                    {
                        dir.ItemUid = Guid.NewGuid().ToString();
                    }
                    parant.Nodes.Add(dir);
                    if (item.item != null)
                    {
                        ReadJsonToTreeViewModel(dir, item.item, level, isPrivate);
                    }
                    //空フォルダはダミーデータ
                    if (dir.Nodes.Count == 0)
                    {
                        TreeDataViewModel emp = new TreeDataViewModel(FenvaNia.Properties.Resources.miEmpty, "", false, null);
                        emp.IsEnabled = false;
                        dir.Nodes.Add(emp);
                    }
                }
                else
                {
                    TreeDataViewModel node = new TreeDataViewModel(item.label, item.URL, false, false, false, true);
                    node.Level = level;
                    node.Parent = parant;
                    if (!string.IsNullOrEmpty(item.id))
                    {
                        node.ItemUid = item.id;
                        if (isPrivate)
                        {
                            node.IsShowQuickAccess = true;
                        }
                    }
                    else
                    {
                        node.ItemUid = Guid.NewGuid().ToString();
                    }
                    parant.Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// ブックマーク入力から最終ポリシー配列を作成する
        /// </summary>
        /// <param name="dataList"></param>
        /// <returns></returns>
        private CommonBookmark.Item[] CreateUserDataBookmarkPolicy(ObservableCollection<TreeDataViewModel> dataList)
        {
            CommonBookmark bkPolicy = new CommonBookmark();

            List<CommonBookmark.Item> ItemList = new List<CommonBookmark.Item>();
            for (int i = 0; i < dataList.Count; i++)
            {
                try
                {
                    if (!dataList[i].IsEnabled)
                    {
                        continue;
                    }
                    CommonBookmark.Item jitem = new CommonBookmark.Item();
                    // The order is the 1-based position in the incoming list, and skipped disabled
                    // entries still use up their number. For example, [A, disabled, B] yields
                    // orders 1 and 3.
                    jitem.order = i + 1;
                    jitem.label = dataList[i].ItemTitle;
                    if (dataList[i].IsShowQuickAccess)
                    {
                        Guid guid = Guid.Empty;
                        // A uid is exported as id only when the item is marked for quick access
                        // and the uid parses as a GUID. Any other uid is dropped.
                        if (Guid.TryParse(dataList[i].ItemUid, out guid))
                        {
                            jitem.id = guid.ToString();
                        }
                    }

                    if (dataList[i].IsDirectory)
                    {
                        jitem.type = 0;
                        if (dataList[i].HasItem)
                        {
                            // Children are filtered to enabled ones before the recursive call, so
                            // orders inside a folder count only enabled entries.
                            CommonBookmark.Item[] item = CreateUserDataBookmarkPolicy(new ObservableCollection<TreeDataViewModel>(dataList[i].Nodes.Where(p => p.IsEnabled).ToList()));
                            if (item != null && item.Length > 0)
                            {
                                // A folder whose children produce no items is exported without an
                                // item array.
                                jitem.item = item;
                            }
                        }
                    }
                    else
                    {
                        jitem.type = 1;
                        jitem.URL = dataList[i].ItemUrl;
                    }
                    ItemList.Add(jitem);
                }
                catch (Exception ex)
                {
                    // A failing entry is logged with its index and left out, and the rest of the
                    // list is still processed.
                    logger.WriteErrorLog("index:[{0}]" + ex.Message, i.ToString());
                }
            }
            if (ItemList.Count > 0)
            {
                bkPolicy.item = ItemList.ToArray();
            }
            // Returns null when no entry was added, not an empty array.
            return bkPolicy.item;
        }
        #endregion

        #region Local Method

        /// <summary>
        /// アプリケーション情報リストを作成する（起動アプリが有るもののみ）
        /// </summary>
        /// <param name="data"></param>
        private void CreateOriginalAppList(WpfCommonLib.SSGPolicy.Application data)
        {
            #region SecureDesktopの解析
            SecureDesktopApp.AppName = data.SecureDesktop.app_name;
            SetSSDApp(false);
            #endregion

            #region SecureMailの解析
            SecureMailApp.AppName = data.SecureMail.app_name;
            foreach (var server in data.SecureMail.config.connection)
            {
                // Connections that are null or lack a host or port are skipped.
                if (server != null && !string.IsNullOrEmpty(server.host) && !string.IsNullOrEmpty(server.port))
                {
                    SecureMailApp.Scheme = server.protocol;

                    string url = SecureMailApp.Scheme + "://"+ server.host + ":" + server.port;
                    if (IsUseUserAuth)
                    {
                        url = url + "/ssglogin.php";
                    }
                    SecureMailApp.DataList.Add(new ApplicationServerInfo(url, server.port));
                }
            }
            if (SecureMailApp.DataList.Count > 0)
            {
                SecureMailApp.Visible = Visibility.Visible;
                SecureMailApp.AppClick += SecureMailApp_AppClick;
                if (!m_AppList.Contains(SecureMailApp))
                {
                    m_AppList.Add(SecureMailApp);
                    OnPropertyChanged("AppMenuVisibility");
                }
            }
            #endregion

            #region SecureFileの解析
            SecureFileApp.AppName = data.SecureFile.app_name;
            foreach (var server in data.SecureFile.config.connection)
            {
                if (server != null && !string.IsNullOrEmpty(server.host) && !string.IsNullOrEmpty(server.port))
                {
                    SecureFileApp.Scheme = server.protocol.ToString();
                    string url = SecureFileApp.Scheme + "://" + server.host + ":" + server.port;

                    if (IsUseUserAuth)
                    {
                        url = url + "/ssglogin";
                    }
                }
            }
            if (SecureFileApp.DataList.Count > 0)
            {
                SecureFileApp.Visible = Visibility.Visible;
                SecureFileApp.AppClick += SecureFileApp_AppClick;
                if (!m_AppList.Contains(SecureFileApp))
                {
                    m_AppList.Add(SecureFileApp);
                    OnPropertyChanged("AppMenuVisibility");
                }
            }
            #endregion

            #region FileZenの解析
            data.FileZen = null;
            if (IsUseUserAuth && data.FileZen != null && data.FileZen.config != null)
            {
                foreach (var server in data.FileZen.config.connection)
                {
                    if (server != null && !string.IsNullOrEmpty(server.host) && !string.IsNullOrEmpty(server.port))
                    {
                        FileZenApp.Scheme = server.protocol;
                        string url = FileZenApp.Scheme + "://" + server.host + ":" + server.port + "/cgi-bin/index.cgi";


                        FileZenApp.DataList.Add(new ApplicationServerInfo(url, server.port));
                        GrobalInfo.FileZenUrl = url;
                    }
                }
                if (FileZenApp.DataList.Count > 0 && !string.IsNullOrEmpty(data.FileZen.config.project) && !string.IsNullOrEmpty(data.FileZen.config.folder))
                {
                    GrobalInfo.FileZenEnabled = true;
                    FileZenApp.AppName = data.FileZen.app_name;
                    FileZenApp.MenuLabel = data.FileZen.config.menulabel.Replace("%s", GrobalInfo.UserId).Replace("_", "__"); ;
                    if (!string.IsNullOrEmpty(FileZenApp.MenuLabel))
                    {
                        GrobalInfo.FileZenMenuLabel = FileZenApp.MenuLabel + "(_U)";
                    }
                    FileZenApp.Project = data.FileZen.config.project.Replace("%s", GrobalInfo.UserId);
                    GrobalInfo.FileZenProjectName = FileZenApp.Project;
                    FileZenApp.Folder = data.FileZen.config.folder.Replace("%s", GrobalInfo.UserId);
                    GrobalInfo.FileZenFolderName = FileZenApp.Folder;
                    GrobalInfo.FileZenUser = GrobalInfo.UserId;
                    GrobalInfo.FileZenPass = GrobalInfo.Password2;
                }
            }
            #endregion
        }

        /// <summary>
        /// 履歴ファイルを読みTreeDataViewModelに変換する
        /// </summary>
        /// <param name="Parentnode"></param>
        /// <param name="treeNode"></param>
        private void RecursiveXmlToHistoryData(XmlNode Parentnode, ObservableCollection<TreeDataViewModel> itemList, int level)
        {
            level++;
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                if (node.Name != "#text")
                {
                    TreeDataViewModel treeDir = new TreeDataViewModel();
                    switch (node.Name)
                    {
                        case "group":
                            treeDir.IsDirectory = true;
                            treeDir.TooltipEnabled = false;
                            treeDir.Level = level;
                            break;
                        case "item":
                            {
                                treeDir.IsDirectory = false;
                                treeDir.TooltipEnabled = true;
                                treeDir.ItemUrl = ((XmlElement)node).GetAttribute("url");
                                treeDir.Level = level;
                                if (!string.IsNullOrEmpty(GrobalInfo.FaviconDirPath))
                                {
                                    string filepath = "";
                                    if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, treeDir.ItemUrl, out filepath, true))
                                    {
                                        try
                                        {
                                            // The whole icon file is read into memory and the
                                            // handle is released at once, so the file stays free
                                            // for other readers or for deletion.
                                            using (FileStream fss = new FileStream(filepath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read))
                                            {
                                                byte[] bs = new byte[fss.Length];
                                                fss.Read(bs, 0, bs.Length);
                                                fss.Close();
                                                MemoryStream ms = new MemoryStream(bs);
                                                BitmapImage src = new BitmapImage();
                                                src.BeginInit();
                                                // Optimizationより、メモリからramすることで
                                                // 呼び出し毎に開放できる
                                                // https://msdn.microsoft.com/ja-jp/library/ms749896%28v=VS.110%29.aspx
                                                // LRUキャッシュする為、チューニングが必要ならば考慮すべき
                                                src.CacheOption = BitmapCacheOption.OnLoad;
                                                src.CreateOptions = BitmapCreateOptions.None;

                                                // メモリから読む見たいでメモリからのバイナリの読み取りをする
                                                src.StreamSource = ms;
                                                src.EndInit();
                                                // 重要項目です
                                                src.Freeze();
                                                // Favicon取得済み
                                                treeDir.ItemIcon = src;
                                                treeDir.IsGetFavion = true;
                                            }
                                        }
                                        catch
                                        {
                                            // An icon file that cannot be read or decoded is
                                            // deleted, so it is not tried again, and the default
                                            // icon is used instead.
                                            File.Delete(filepath);
                                            treeDir.ItemIcon = DefaultFaviconImage;
                                        }
                                    }
                                    else
                                    {
                                        treeDir.ItemIcon = DefaultFaviconImage;
                                    }
                                }
                            }
                            break;
                    }
                    treeDir.IsEditable = false;
                    treeDir.IsEnabledContextMenu = false;
                    treeDir.ItemTitle = ((XmlElement)node).GetAttribute("name");
                    DateTime viewDate = DateTime.Now;
                    // A missing or unparsable date falls back to the current time.
                    if (DateTime.TryParse(((XmlElement)node).GetAttribute("date"), out viewDate))
                    {
                        treeDir.ViewDate = viewDate;
                    }
                    else
                    {
                        treeDir.ViewDate = DateTime.Now;
                    }
                    itemList.Add(treeDir);
                    // Children are read into this node's own collection, one level deeper.
                    RecursiveXmlToHistoryData(node, treeDir.Nodes, level);
                }
            }
        }

        /// <summary>
        /// 履歴ファイルが無い場合に初期化する
        /// </summary>
        private void CreateInitHistoryData()
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration acceptDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(acceptDec);
            XmlElement rootAccept = xDoc.CreateElement("root");
            xDoc.AppendChild(rootAccept);
            XmlElement grpAccept = xDoc.CreateElement("group");
            grpAccept.SetAttribute("name", GrobalInfo.dirToday);
            // The history file always starts with a single group named for today, dated with the
            // time of creation.
            grpAccept.SetAttribute("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            rootAccept.AppendChild(grpAccept);
            try
            {
                // A failure to write the initial history file is ignored without logging.
                xDoc.Save(HistoryFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 履歴データをファイルに保存する
        /// </summary>
        public void SaveHistory()
        {
            Task.Run(() =>
            {
                // Every save runs on its own pool task, so this lock keeps two saves from building
                // and writing the history file at the same time.
                lock (HistoryLock)
                {
                    XmlDocument xDoc = new XmlDocument();
                    XmlDeclaration acceptDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    xDoc.AppendChild(acceptDec);
                    XmlElement rootAccept = xDoc.CreateElement("root");
                    xDoc.AppendChild(rootAccept);
                    RecursiveHistoryDataToXml(xDoc, rootAccept);
                    try
                    {
                        xDoc.Save(HistoryFilePath);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// 再帰的処理で履歴リストをXMLへ保存する
        /// </summary>
        /// <param name="exportDoc"></param>
        /// <param name="Parentnode"></param>
        /// <param name="ParentXmlNode"></param>
        private void RecursiveHistoryDataToXml(XmlDocument exportDoc, XmlNode ParentXmlNode)
        {
            // Every top-level history entry is written as a group, whatever its IsDirectory value.
            foreach (TreeDataViewModel parent in HistoryData)
            {
                {
                    XmlElement parentNode = exportDoc.CreateElement("group");
                    parentNode.SetAttribute("name", parent.ItemTitle);
                    if (parent.ViewDate.HasValue)
                    {
                        parentNode.SetAttribute("date", parent.ViewDate.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    else
                    {
                        parentNode.SetAttribute("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    ParentXmlNode.AppendChild(parentNode);
                    foreach (TreeDataViewModel node in parent.Nodes)
                    {
                        XmlElement treeNode = null;
                        if (node.IsDirectory)
                        {
                            treeNode = exportDoc.CreateElement("group");
                        }
                        else
                        {
                            treeNode = exportDoc.CreateElement("item");
                        }
                        treeNode.SetAttribute("name", node.ItemTitle);
                        if (!node.IsDirectory)
                        {
                            treeNode.SetAttribute("url", node.ItemUrl);
                        }
                        // A missing view date is saved as the time of saving, so it will load back
                        // as that time.
                        if (node.ViewDate.HasValue)
                        {
                            treeNode.SetAttribute("date", node.ViewDate.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                        }
                        else
                        {
                            treeNode.SetAttribute("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                        }

                        parentNode.AppendChild(treeNode);
                        // Anything below the second level is written by the bookmark serializer.
                        // It adds quickaccess and uid attributes, writes no date, and skips
                        // disabled nodes.
                        RecursiveDataToXml(exportDoc, node, treeNode);
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// ダウンロードアイテムが作成されたら呼ばれる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _DlManager_DownloadItemCreataed(object sender, DownloadItemEventArgs e)
        {
            logger.WriteInfoLog(e.DownloadItem.FileName);
            Action d = () =>
            {
                var downloading = m_DownloadItemList.Where(p => p.IsDownloading);
                // The limit is counted when the queued action runs on the UI thread. If five items
                // are already downloading, the new one is cancelled and never inserted into the
                // list.
                if (downloading != null && downloading.Count() >= 5)
                {
                    logger.WriteInfoLog("Download count limit.");
                    MessageBox.Show(View, FenvaNia.Properties.Resources.msgDlLimit, FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    e.DownloadItem.CancelDownload();
                    return;
                }
                // e.IsCanceled : ダウンロードアイテムがキャンセルされたかどうか(ユーザーによるキャンセルとJS実行拒否を含む)
                if (e.DownloadItem != null && !e.IsCanceled)
                {
                    m_DownloadItemList.Insert(0, e.DownloadItem);
                    SSBProMainWindow window = View as SSBProMainWindow;
                    if (window != null)
                    {
                        logger.WriteInfoLog("Download start show.");
                        window.ShowDownloadStartNotify(e.DownloadItem.FileName);
                    }
                }
                DownloadState = DL_STATE_PROGRESS;
            };
            // BeginInvoke only queues the limit check and the list insert on the UI thread. The
            // blank-page check below therefore usually runs before the new item has been counted
            // or added.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(d);
            // The browser that started the download is found by matching its uid. If no window
            // matches, nothing more happens here.
            var res = AppWindows.FirstOrDefault(p => p.Value.uid == e.DownloadItem.BrowserUid).Value;
            if (res != null)
            {
                BrowserControl control = res.AppContainer as BrowserControl;
                if (control != null)
                {
                    logger.WriteInfoLog("check blank page.");
                    // Lets the originating browser close itself if it is only a blank page that
                    // was opened for the download.
                    control.CheckBlankClose();
                }
            }
        }
    }
    #endregion
}
