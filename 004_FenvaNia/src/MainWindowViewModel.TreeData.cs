/*
 * Builds and persists the tree data behind the main window's side panels. It covers the history
 * tree loaded from an XML file, a fixed two-item menu, the common bookmarks and portal list taken
 * from policy objects, and the personal bookmark tree read from and written to its own XML file.
 * Recursive helpers walk TreeDataViewModel nodes through their Nodes collections to find entries
 * without a favicon, a selected entry or a parent, or to remove an entry. Reading and writing the
 * personal bookmark file happen inside an IpcFileLock, and a successful save can notify other main
 * windows of the same executable to reload. SetPolicyData picks each policy section from the
 * private policy when it is usable and from the default policy otherwise.
 */
using Dragablz;
using SecureBrowserUserControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy;
namespace FenvaNia
{
    /// <summary>
    /// Main Window view model
    /// </summary>
    public partial class MainWindowViewModel : WpfCommonLib.ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// 履歴ファビコン設定
        /// </summary>
        public void SetHistoryDataIcon()
        {
            // Collects every non-directory node under the first history root whose IsGetFavion
            // flag is still false; HistoryData must contain at least one element or this index
            // throws.
            List<TreeDataViewModel> items = new List<TreeDataViewModel>();
            FindNoIconData(items, HistoryData[0].Nodes);

            foreach(TreeDataViewModel model in items)
            {
                string path; // ファビコン格納パス
                // Nodes whose icon file is not found are left untouched with IsGetFavion still
                // false, so a later call considers them again.
                if(SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, model.ItemUrl, out path, true))
                { // ファビコンファイルあり
                    try
                    {
                        using (FileStream fr = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The whole file is copied into a byte array and the bitmap is decoded
                            // from a MemoryStream, so the decoded image does not keep the icon
                            // file open once the using block ends.
                            byte[] imageBytes = new byte[fr.Length];

                            fr.Read(imageBytes, 0, imageBytes.Length);
                            fr.Close();

                            MemoryStream ms = new MemoryStream(imageBytes);

                            // ビットマップイメージ作成
                            BitmapImage iconImage = new BitmapImage();
                            iconImage.BeginInit();
                            // OnLoad makes EndInit decode the full image at once, so the bitmap no
                            // longer needs its stream afterwards.
                            iconImage.CacheOption = BitmapCacheOption.OnLoad;
                            iconImage.CreateOptions = BitmapCreateOptions.None;
                            iconImage.StreamSource = ms;
                            iconImage.EndInit();
                            // Freezing makes the bitmap read-only, which lets it be used from a
                            // thread other than the one that created it.
                            iconImage.Freeze();
                            model.ItemIcon = iconImage;
                            // Setting the flag makes FindNoIconData skip this node on later
                            // passes, so a successfully loaded icon is read only once.
                            model.IsGetFavion = true;
                        }
                    }
                    catch
                    { // ファビコンイメージ作成エラー
                        // ファビコンファイル削除を試行
                        try
                        {
                            // Any exception from opening, reading or decoding ends up here; the
                            // file is removed and a failed delete is swallowed, so one bad icon
                            // does not stop the loop over the remaining nodes.
                            File.Delete(path);
                        }
                        catch
                        {
                        }
                        // IsGetFavion stays false on this path, so the node is collected again on
                        // the next call and gets another try if a new icon file appears.
                        model.ItemIcon = DefaultFaviconImage;
                    }
                }
            }
        }

        /// <summary>
        /// ファビコン未設定データリストを返します
        /// </summary>
        /// <param name="result">検索データ</param>
        /// <param name="list">検索リスト</param>
        private void FindNoIconData(List<TreeDataViewModel> result, ObservableCollection<TreeDataViewModel> list)
        {
            // 初回の場合はResult作成
            if (result == null)
            {
                result = new List<TreeDataViewModel>();
            }

            // Bookmarkリスト参照
            foreach (TreeDataViewModel item in list)
            {
                // URLの場合はデータをListにaddする
                if (!item.IsDirectory && !item.IsGetFavion)
                {
                    // Nodes are appended in depth-first pre-order, a parent before its children.
                    // Directories are never added but are still descended into, and leaves that
                    // already have an icon are skipped.
                    result.Add(item);
                }

                // フォルダー持ちには、再帰呼出しを実行する
                if (item.Nodes != null && item.Nodes.Count > 0)
                {
                    // The recursive call shares the same result list, so nodes from every depth
                    // end up in the caller's list in one pass.
                    FindNoIconData(result, item.Nodes);
                }
            }
        }

        /// <summary>
        /// URLの位置を返します
        /// </summary>
        /// <param name="list">リスト</param>
        /// <param name="url">URL</param>
        /// <returns>-1: Not Found</returns>
        private int IndexOfUrl(ObservableCollection<TreeDataViewModel> list ,String url)
        {
            // Bookmarkリスト参照
            int i = 0;
            // Only the top level of list is scanned, with no descent into child Nodes, and the
            // first match wins. For example, URLs [a, b, a] searched for a return 0.
            foreach (TreeDataViewModel item in list)
            {
                // Plain ordinal string equality, so URLs that differ only by case or a trailing
                // slash do not match.
                if(item.ItemUrl == url)
                {
                    return i;
                }
                i++;
            }
            // -1 means no top-level entry carries that exact URL.
            return -1;
        }

        /// <summary>
        /// 処理ライン選択済みを返します
        /// </summary>
        /// <param name="list">リスト</param>
        /// <returns>Selected Item</returns>
        private TreeDataViewModel FindSelectedItem(ObservableCollection<TreeDataViewModel> list)
        {
            TreeDataViewModel selectedItem;
            // Bookmarkリスト参照
            foreach (TreeDataViewModel item in list)
            {
                // The search is depth-first: a node is tested before its descendants, and the
                // first selected node in that order is returned, even if others are also selected.
                if(item.IsSelected)
                {
                    return item;
                }
                else
                {
                    // フォルダー持ちには、再帰呼出しを実行する
                    if (item.Nodes == null || item.Nodes.Count > 0)
                    {
                        // A hit inside the subtree is returned at once; a null result moves on to
                        // the next sibling.
                        selectedItem = FindSelectedItem(item.Nodes);
                        if(selectedItem!=null)
                        {
                            return selectedItem;
                        }

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 指定データを削除します
        /// </summary>
        /// <param name="list">リスト</param>
        private void RemoveItem(ObservableCollection<TreeDataViewModel> list, TreeDataViewModel remove)
        {
            // Bookmarkリスト参照
            if (list.Contains(remove))
            {
                // If the target sits directly in this collection, its first occurrence is removed
                // and the search ends without visiting any subtree.
                list.Remove(remove);
                return;
            }

            // Otherwise the children of each node are searched. After a recursive call the loop
            // continues with the remaining siblings, because the call reports nothing back.
            foreach (TreeDataViewModel item in list)
            {
                // フォルダー持ちには、再帰呼出しを実行する
                if (item.Nodes == null || item.Nodes.Count > 0)
                {
                    // A direct child match is removed here without making another recursive call.
                    if (item.Nodes.Contains(remove))
                    {
                        item.Nodes.Remove(remove);
                        return;
                    }
                    else
                    {
                        RemoveItem(item.Nodes, remove);
                    }
                }
            }
        }

        /// <summary>
        /// 親データを返します
        /// </summary>
        /// <param name="list">リスト</param>
        private TreeDataViewModel FindNodePareant(ObservableCollection<TreeDataViewModel> list, TreeDataViewModel node)
        {
            foreach (TreeDataViewModel item in list)
            {
                // Every node reached here must have a non-null Nodes collection. The result is the
                // node whose direct children contain the target, so a target at the top level of
                // list has no parent here and yields null.
                if (item.Nodes.Contains(node))
                {
                    return item;
                }
                else
                {
                    TreeDataViewModel result = FindNodePareant(item.Nodes, node);
                    if(result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// お気に入りデータ作成
        /// </summary>
        private ObservableCollection<TreeDataViewModel> CreateBookmarkData()
        {
            // The bookmark tree starts as an empty collection with no root nodes.
            return new ObservableCollection<TreeDataViewModel>();
        }

        /// <summary>
        /// 履歴データ作成
        /// </summary>
        private ObservableCollection<TreeDataViewModel> CreateHistoryData()
        {
            ObservableCollection<TreeDataViewModel> retItems = new ObservableCollection<TreeDataViewModel>();

            logger.WriteInfoLog("View history.");

            //XMLをXmlDocument型で読み込む
            XmlDocument xmldoc = new XmlDocument();

            // A missing history file is first created by CreateInitHistoryData and then loaded
            // below like any existing file.
            if (!File.Exists(HistoryFilePath))
            {
                CreateInitHistoryData();
            }

            //XMLファイルの読み込み
            try
            {
                // If loading fails for any reason, the history panel gets one directory node
                // titled GrobalInfo.dirToday and dated now instead of an empty tree.
                xmldoc.Load(HistoryFilePath);
            }
            catch
            {
                TreeDataViewModel hist = new WpfCommonLib.TreeDataViewModel(GrobalInfo.dirToday, "", true, false, false, false);
                hist.ViewDate = DateTime.Now;
                retItems.Add(hist);
                return retItems;
            }

            //ルートノードの取得
            XmlNode root = xmldoc.DocumentElement;

            // The root element's children are converted with the depth counter starting at 0 and
            // added to retItems.
            RecursiveXmlToHistoryData(root, retItems, 0);

            return retItems;
        }

        /// <summary>
        /// MARSツリーメニュー作成
        /// </summary>
        private ObservableCollection<TreeDataViewModel> CreateMarsData()
        {
            // Builds exactly two fixed, non-directory entries whose second constructor argument is
            // a key ("AuthBrowser" or "CreateCode") rather than an address read from data.
            ObservableCollection<TreeDataViewModel> items = new ObservableCollection<TreeDataViewModel>();

            //ブラウザ認証
            TreeDataViewModel authbrowser = new WpfCommonLib.TreeDataViewModel("ブラウザ認証", "AuthBrowser", false, false, false, false);
            authbrowser.ItemIcon = (BitmapImage)View.TryFindResource("MarsItemImage");
            // The resource image is used as the icon, and IsGetFavion true keeps the favicon pass
            // from trying to load a file for this entry.
            authbrowser.IsGetFavion = true;
            items.Add(authbrowser);

            //代用コード発行
            TreeDataViewModel createCode = new WpfCommonLib.TreeDataViewModel("代用コード発行", "CreateCode", false, false, false, false);
            createCode.ItemIcon = (BitmapImage)View.TryFindResource("MarsItemImage");
            createCode.IsGetFavion = true;
            items.Add(createCode);
            return items;
        }

        /// <summary>
        /// ポリシー情報更新
        /// </summary>
        public void ReadSecureProxyInfo()
        {
            // Rebuilds the policy-derived data by delegating to SetPolicyData.
            SetPolicyData();
        }

        /// <summary>
        /// SecureProxy情報クリア
        /// </summary>
        public void RemoveSecureProxyInfo()
        {
            // The local quick access and bookmark files are deleted only when the user info
            // service is enabled and user data was updated during login; other cases keep them.
            if (GrobalInfo.UserInfoServiceEnabled && this.IsSuccessUpdateUserDataDuringLogin)
            {
                try
                {
                    if (File.Exists(QuickAccessDataFilePath))
                    {
                        logger.WriteInfoLog("Delete QuickAccessDataFile.");
                        File.Delete(QuickAccessDataFilePath);
                    }
                    if (File.Exists(LocalBookmarkFilePath))
                    {
                        logger.WriteInfoLog("Delete LocalBookmarkFile.");
                        File.Delete(LocalBookmarkFilePath);
                    }
                }
                catch (Exception ex)
                {
                    // Deletion errors are only logged, so the ticket below is still cleared.
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }
            // The ticket field is reset on every call, whether or not any file was deleted.
            m_MarsSmartOnTicket = null;
        }


        /// <summary>
        /// IPv4アドレスを返します。
        /// </summary>
        string getIPAddress()
        {
            // Resolves the local host name through DNS and returns the first IPv4 address in the
            // returned list, or an empty string if it has none; exceptions from Dns reach the
            // caller.
            string ip = "";
            IPHostEntry IPHost = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress addr in IPHost.AddressList)
            {
                if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip = addr.ToString();
                    break;
                }
            }

            return ip;
        }
        /// <summary>
        /// ポリシーからデータ作成
        /// </summary>
        private void SetPolicyData()
        {
            #region Value 

            TreeDataViewModel bookmark = new WpfCommonLib.TreeDataViewModel(Properties.Resources.sideCommonBookmark, "",true, false, false, false);
            #endregion Value
            // A failure in any step is logged by the outer catch and skips every later step. The
            // linked-app section has its own catch, so an error there does not stop the bookmark
            // and portal setup.
            try
            {
                //Portal
                if (this.m_PrivatePolicy != null && this.m_PrivatePolicy.portalsite != null && !string.IsNullOrEmpty(this.m_PrivatePolicy.portalsite.portal))
                {
                    logger.WriteInfoLog("Set private profile:portal");

                    // The private portal URL is used only when it is a non-empty string; otherwise
                    // the default general.portal is taken, and with neither available PortalSite
                    // keeps its previous value.
                    GrobalInfo.PortalSite = this.m_PrivatePolicy.portalsite.portal;
                }
                else if (this.m_DefaultPolicy != null && this.m_DefaultPolicy.general != null)
                {
                    logger.WriteInfoLog("Set default profile:portal");

                    GrobalInfo.PortalSite = this.m_DefaultPolicy.general.portal;
                }
                try
                {
                    //AapList
                    WpfCommonLib.SSGPolicy.Application application = null;

                    // Unlike the portal URL, the private application section wins whenever it
                    // exists, even if it holds no entries.
                    if (this.m_PrivatePolicy != null && this.m_PrivatePolicy.application != null)
                    {
                        logger.WriteInfoLog("Set private profile:application");

                        application = this.m_PrivatePolicy.application;
                    }
                    else
                    {
                        logger.WriteInfoLog("Set default profile:application");

                        if (this.m_DefaultPolicy != null)
                        {
                            application = this.m_DefaultPolicy.application;
                        }
                    }

                    if (application != null)
                    {
                        // The application list is built only when a section was found; a null
                        // default policy leaves the list as it was.
                        CreateOriginalAppList(application);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog("Read Linked App Error.{0}", ex.Message);
                }

                //コモンブックマーク
                WpfCommonLib.SSGPolicy.CommonBookmark policyCommonBookmark = null;

                // The private common bookmarks are used only when they contain an item array;
                // otherwise the default section is used, which can itself be null.
                if (this.m_PrivatePolicy != null && this.m_PrivatePolicy.commonbookmark != null
                    && this.m_PrivatePolicy.commonbookmark.item != null)
                {
                    logger.WriteInfoLog("Set private profile:commonbookmark");

                    policyCommonBookmark = this.m_PrivatePolicy.commonbookmark;
                }
                else
                {
                    logger.WriteInfoLog("Set default profile:commonbookmark");

                    if (this.m_DefaultPolicy != null)
                    {
                        policyCommonBookmark = this.m_DefaultPolicy.commonbookmark;
                    }
                }

                //コモンブックマーク
                VirCommonBkData = CreateServerBookmarkData(policyCommonBookmark, BookmarkKind.COMMON);
                // With linked apps present or personal bookmarks allowed, the common bookmarks
                // appear as one folder. Otherwise its children are added flat at the top level;
                // for example, no apps, no personal bookmarks and three common entries give three
                // top-level items.
                if (m_AppList.Count > 0 || GrobalInfo.AllowPrivateBookmark)
                {
                    // An empty folder gets one disabled placeholder entry so it still shows
                    // something.
                    if (VirCommonBkData.Nodes.Count == 0)
                    {
                        TreeDataViewModel bkItem = new WpfCommonLib.TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                        bkItem.IsEnabled = false;
                        VirCommonBkData.Nodes.Add(bkItem);
                    }
                    CommonBookmarkData.Add(VirCommonBkData);
                }
                else
                {
                    // In the flat layout a null result or a null child list simply adds nothing.
                    if (VirCommonBkData != null && VirCommonBkData.Nodes != null)
                    {
                        foreach (TreeDataViewModel item in VirCommonBkData.Nodes)
                        {
                            CommonBookmarkData.Add(item);
                        }
                    }
                }
                //ポータルサイト

                if (this.m_PrivatePolicy != null && this.m_PrivatePolicy.portalsite != null
                    && this.m_PrivatePolicy.portalsite.item != null)
                {
                    // The private portal list is used only when it has an item array; the default
                    // list is used if present.
                    logger.WriteInfoLog("Set private profile:portalsite");

                    //ポータルサイト

                    m_PortalList = this.m_PrivatePolicy.portalsite;
                }
                else if (this.m_DefaultPolicy != null && this.m_DefaultPolicy.portalsite != null)
                {
                    logger.WriteInfoLog("Set default profile:portalsite");

                    //ポータルサイト

                    m_PortalList = this.m_DefaultPolicy.portalsite;
                }

                // Marks the first portal item whose URL exactly equals PortalSite as the home
                // site; with no match, no item is marked.
                if (m_PortalList != null && m_PortalList.item != null)
                {
                    var homeportal = m_PortalList.item.FirstOrDefault(p => p.URL == GrobalInfo.PortalSite);
                    if (homeportal != null) homeportal.IsHomeSite = true;
                }

                // When the profile service is off and policy supplied no portal items, a one-item
                // list is built from the global SSO settings, provided a portal URL is known.
                if (!GrobalInfo.ProfileServiceEnabled)
                {
                    if (m_PortalList == null || m_PortalList.item == null || m_PortalList.item.Length == 0)
                    {
                        if (!string.IsNullOrEmpty(GrobalInfo.PortalSite))
                        {
                            logger.WriteInfoLog("Set legacy SSG portalsite.");

                            m_PortalList = new WpfCommonLib.SSGPolicy.PortalSite();
                            m_PortalList.item = new WpfCommonLib.SSGPolicy.PortalSite.Item[1];
                            m_PortalList.item[0] = new WpfCommonLib.SSGPolicy.PortalSite.Item();

                            // The built item is the home site, and its SSO fields are copied one
                            // to one from GrobalInfo.
                            m_PortalList.item[0].IsHomeSite = true;
                            m_PortalList.item[0].IsSSOAlreadyExec = false;
                            m_PortalList.item[0].ssoaccid = GrobalInfo.SsoAccId;
                            m_PortalList.item[0].ssobtnenable = GrobalInfo.SsoBtnEnable;
                            m_PortalList.item[0].ssobtnid = GrobalInfo.SsoBtnId;
                            m_PortalList.item[0].ssobtntag = GrobalInfo.SsoBtnTag;
                            m_PortalList.item[0].ssoformsubmit = GrobalInfo.SsoSubmitEnable;
                            m_PortalList.item[0].ssopwdid = GrobalInfo.SsoPwdId;
                            m_PortalList.item[0].ssourlcomptype = (int)GrobalInfo.SsoCompareMode;
                            m_PortalList.item[0].URL = GrobalInfo.PortalSite;
                            m_PortalList.item[0].IsSSOEnable = GrobalInfo.SsoEnable;
                        }
                    }
                }

                //個人ブックマーク
                this.AllowPersonalBookmark = GrobalInfo.AllowPrivateBookmark;

                if (GrobalInfo.ProhibitedAddon)
                {
                    // Turns the URL-moniker security band feature on or off for the current
                    // process only, depending on ProhibitedAddon.
                    CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_SECURITYBAND, (int)SET_FEATURE_ON.SET_FEATURE_ON_PROCESS, true);
                }
                else
                {
                    CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_SECURITYBAND, (int)SET_FEATURE_ON.SET_FEATURE_ON_PROCESS, false); ;
                }

                //印刷許可
                this.AllowPrint = GrobalInfo.AllowPrint;

                // ファイルダウンロード許可
                AllowDownload = false;
                // Downloads are disabled in both the view model and the global state, whatever the
                // policy values are.
                GrobalInfo.AllowFileDownload = false;

                //ファイルオープンフック
                m_FileOpenDlgCallback = new FileOpenDlgHook(FileOpenDlgProc);

                // アドレスの書き換えを読み取り専用にするか
                IsReadonlyAddress = GrobalInfo.IsReadonlyAddress;

                // Logs the effective settings once they have been applied, as a record of this
                // policy read.
                logger.WriteInfoLog("ProfileServiceEnabled:{0}", GrobalInfo.ProfileServiceEnabled.ToString());
                logger.WriteInfoLog("UserInfoServiceEnabled:{0}", GrobalInfo.UserInfoServiceEnabled.ToString());
                logger.WriteInfoLog("AllowDownload:{0}", AllowDownload.ToString());
                logger.WriteInfoLog("AllowDownloadLimit:{0}", GrobalInfo.AllowDownloadLimit.ToString());
                logger.WriteInfoLog("ProhibitedUpload:{0}", GrobalInfo.ProhibitedUpload.ToString());
                logger.WriteInfoLog("FileUploadMode:{0}", GrobalInfo.FileUploadMode.ToString());
                logger.WriteInfoLog("AllowEtcShceme:{0}", GrobalInfo.AllowEtcShceme.ToString());
                logger.WriteInfoLog("AllowPasteOtherApp:{0}", GrobalInfo.AllowPasteOtherApp.ToString());
                logger.WriteInfoLog("ProhibitedPasteFromOther:{0}", GrobalInfo.ProhibitedPasteFromOther.ToString());
                logger.WriteInfoLog("AllowPopupWindow:{0}", GrobalInfo.AllowPopupWindow.ToString());
                logger.WriteInfoLog("AllowPrint:{0}", GrobalInfo.AllowPrint.ToString());
                logger.WriteInfoLog("AllowPrivateBookmark:{0}", GrobalInfo.AllowPrivateBookmark.ToString());
                logger.WriteInfoLog("PageAfterLogin:{0}", GrobalInfo.PageAfterLogin.ToString());
                logger.WriteInfoLog("PageNewTab:{0}", GrobalInfo.PageNewTab.ToString());
                logger.WriteInfoLog("AllowEditQuickAccess:{0}", GrobalInfo.AllowEditQuickAccess.ToString());
                logger.WriteInfoLog("AllowOpenDocWorksFile:{0}", GrobalInfo.AllowOpenDocWorksFile.ToString());
                logger.WriteInfoLog("ProhibitedAddon:{0}", GrobalInfo.ProhibitedAddon.ToString());
                logger.WriteInfoLog("IsReadonlyAddress:{0}", GrobalInfo.IsReadonlyAddress.ToString());
                logger.WriteInfoLog("AllowHtmlGetObject:{0}", GrobalInfo.AllowHtmlGetObject.ToString());
                logger.WriteInfoLog("AllowAuthForm:{0}", GrobalInfo.AllowAuthForm.ToString());
                logger.WriteInfoLog("AllowSaveBrowsingData:{0}", GrobalInfo.AllowSaveBrowsingData.ToString());
                logger.WriteInfoLog("AllowSmartScreen:{0}", GrobalInfo.AllowSmartScreen.ToString());
                logger.WriteInfoLog("LogoutForPolicyUpdate:{0}", GrobalInfo.LogoutForPolicyUpdate.ToString());
                logger.WriteInfoLog("LogoutForElapsedDays:{0}", GrobalInfo.LogoutForElapsedDays.ToString());
                logger.WriteInfoLog("LogoutForNoInput:{0}", GrobalInfo.LogoutForNoInput.ToString());
                logger.WriteInfoLog("MouseMiddleClickOpenActive:{0}", GrobalInfo.MouseMiddleClickOpenActive.ToString());

                // A missing cache directory only produces a warning; setup still finishes.
                if (Directory.Exists(GrobalInfo.IECacheNoDelDirPath))
                {
                    logger.WriteInfoLog("Cache dir:{0}", GrobalInfo.IECacheNoDelDirPath);
                }
                else
                {
                    logger.WriteWarnLog("Cache dir not found.[{0}]", GrobalInfo.IECacheNoDelDirPath);
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads the personal bookmark tree from LocalBookmarkFilePath and returns its single root
        /// node, building a default tree when the file is absent.
        /// </summary>
        private TreeDataViewModel CreateLoalBookmarkData()
        {
            // Logged on each load of the personal bookmark tree, before the file lock is
            // requested.
            logger.WriteInfoLog("Create Local Bookmark.");

            //XMLをXmlDocument型で読み込む
            XmlDocument xmldoc = new XmlDocument();
            TreeDataViewModel retItems = null;

            // The whole read runs under the cross-process file lock, with 5000 passed as the
            // acquire timeout; disposing the returned object releases it even on the early
            // returns.
            using (var _ = IpcFileLock.Acquire("", 5000))
            {
                // Without a file, a default root is returned holding a bookmark bar folder with a
                // disabled placeholder; this path returns before the favicon task below is
                // scheduled.
                if (!File.Exists(LocalBookmarkFilePath))
                {
                    logger.WriteInfoLog("Bookmark file not found.");

                    //行きたいページ
                    TreeDataViewModel QaItems = new WpfCommonLib.TreeDataViewModel(Properties.Resources.sideBookmark, "", true, false, false, false);
                    QaItems.ItemIcon = PrivateDirImage;
                    QaItems.ItemUid = GrobalInfo.QaPsBkGUID;

                    // ブックマークバー
                    TreeDataViewModel personalBookmarkFolder = new WpfCommonLib.TreeDataViewModel(Properties.Resources.lblBookmarkBar, "", true, false, false, false);
                    personalBookmarkFolder.ItemIcon = this.BookmarkBarImage;
                    personalBookmarkFolder.ItemUid = GrobalInfo.QaBarGUID;
                    personalBookmarkFolder.Parent = QaItems;
                    TreeDataViewModel bkItem = new WpfCommonLib.TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                    bkItem.IsEnabled = false;
                    personalBookmarkFolder.Nodes.Add(bkItem);
                    QaItems.Nodes.Add(personalBookmarkFolder);

                    return QaItems;
                }

                try
                {
                    xmldoc.Load(LocalBookmarkFilePath);
                }
                catch (Exception ex)
                {
                    // A file that fails to parse yields a bare root with the standard uid and no
                    // children; nothing is written back, and no favicon task is started.
                    logger.WriteErrorLog("LoalBookmarkData read failed.");
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                    TreeDataViewModel archItem = new WpfCommonLib.TreeDataViewModel(Properties.Resources.sideBookmark, "", true, false, false, false);
                    archItem.ItemUid = GrobalInfo.QaPsBkGUID;
                    return archItem;
                }

                //ルートノードの取得
                XmlNode root = xmldoc.DocumentElement;

                // The root takes its name and uid attributes from the root element, but its
                // displayed title is always the resource string.
                retItems = new WpfCommonLib.TreeDataViewModel(((XmlElement)root).GetAttribute("name"), "", true, false, false, false);
                retItems.ItemIcon = PrivateDirImage;
                retItems.ItemUid = ((XmlElement)root).GetAttribute("uid");
                retItems.ItemTitle = Properties.Resources.sideBookmark;

                // A missing uid attribute reads as an empty string and is replaced by the standard
                // personal bookmark uid.
                if (string.IsNullOrEmpty(retItems.ItemUid))
                {
                    retItems.ItemUid = GrobalInfo.QaPsBkGUID;
                }

                // Child elements are converted up to 10 levels deep; deeper groups and items are
                // dropped.
                RecursiveXmlToData(root, retItems, 0, 
                    maxLevel: 10);

                // ブックマークバーがなければ作る
                if (!retItems.Nodes.Any(k => k.ItemUid == GrobalInfo.QaBarGUID))
                {
                    // If no direct child of the root carries the bookmark bar uid, one is created
                    // and inserted at index 0 so the bar comes first.
                    TreeDataViewModel personalBookmarkFolder = new WpfCommonLib.TreeDataViewModel(Properties.Resources.lblBookmarkBar, "", true, false, false, false);
                    personalBookmarkFolder.ItemIcon = this.BookmarkBarImage;
                    personalBookmarkFolder.ItemUid = GrobalInfo.QaBarGUID;
                    personalBookmarkFolder.Parent = retItems;
                    retItems.Nodes.Insert(0, personalBookmarkFolder);
                }

                // Only the first bar node is checked; a bar that is empty, including one just
                // inserted above, gets a disabled placeholder.
                var firstBarNode = retItems.Nodes.FirstOrDefault(k => k.ItemUid == GrobalInfo.QaBarGUID);
                if (firstBarNode != null && firstBarNode.Nodes.Count == 0)
                {
                    TreeDataViewModel bkItem = new WpfCommonLib.TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                    bkItem.IsEnabled = false;
                    firstBarNode.Nodes.Add(bkItem);
                }
            }

            // ローカルブックマークのファビコンを取得する
            Task.Run(async () => {
                // The task runs on the thread pool after the lock is released and is not awaited,
                // so the tree is returned at once and icons are filled in about 100 ms later.
                await Task.Delay(100);
                SetPersonalBookmarkDataIcon();
            });

            return retItems;
        }

        private void RecursiveXmlToData(XmlNode Parentnode, TreeDataViewModel ParenttreeNode, int level, int maxLevel = 10)
        {
            // level is the depth of the nodes created in this call, so the root's children are
            // level 1. With maxLevel 10, groups are kept at levels 1 to 9 and items at levels 1 to
            // 10.
            level++;
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                try
                {
                    // Text nodes are skipped here; any element other than group or item, and any
                    // non-element node, is skipped by the else branch below.
                    if (node.Name != "#text")
                    {
                        TreeDataViewModel treeNode = null;
                        if (node.Name == "group")
                        {
                            // A group skipped at this depth is dropped together with its whole
                            // subtree, because the loop continues before recursing.
                            if(level > maxLevel - 1) // maxLevel-1にすることで、最後のLevelのgroupも認識させない
                            {
                                continue;
                            }

                            treeNode = new TreeDataViewModel();

                            treeNode.ItemUid = ((XmlElement)node).GetAttribute("uid");
                            treeNode.IsDirectory = true;
                            treeNode.TooltipEnabled = false;

                            // The bookmark bar group is recognised by its uid and gets a fixed
                            // title and icon, and it cannot be edited or given a context menu.
                            if (treeNode.ItemUid == GrobalInfo.QaBarGUID)
                            {
                                treeNode.IsEditable = false;
                                treeNode.IsEnabledContextMenu = false;
                                treeNode.ItemTitle = Properties.Resources.lblBookmarkBar;
                                treeNode.ItemIcon = (BitmapImage)View.TryFindResource("BookmarkBarImage");
                            }
                            else
                            {
                                treeNode.ItemIcon = DefaultDirImage;
                                treeNode.IsEditable = true;
                                treeNode.IsEnabledContextMenu = true;
                                treeNode.ItemTitle = ((XmlElement)node).GetAttribute("name");
                            }
                        }
                        else if (node.Name == "item")
                        {
                            // An item past maxLevel is dropped.
                            if(level > maxLevel)
                            {
                                continue;
                            }

                            treeNode = new TreeDataViewModel();

                            treeNode.ItemUid = ((XmlElement)node).GetAttribute("uid");
                            treeNode.IsDirectory = false;
                            treeNode.TooltipEnabled = true;
                            treeNode.ItemUrl = ((XmlElement)node).GetAttribute("url");
                            treeNode.IsEditable = true;
                            treeNode.IsEnabledContextMenu = true;

                            treeNode.ItemTitle = ((XmlElement)node).GetAttribute("name");
                        }
                        else
                        {
                            continue;
                        }

                        // Quick access is shown only when the attribute is "true" in any letter
                        // case, quick access editing is allowed and PageNewTab is nonzero; any
                        // other value, such as "yes", counts as false.
                        string qaValue = ((XmlElement)node).GetAttribute("quickaccess");
                        if (string.IsNullOrEmpty(qaValue) || GrobalInfo.AllowEditQuickAccess == false || GrobalInfo.PageNewTab == 0)
                        {
                            treeNode.IsShowQuickAccess = false;
                        }
                        else
                        {
                            if(qaValue.ToLower() == "true")
                            {
                                treeNode.IsShowQuickAccess = true;
                            }
                            else
                            {
                                treeNode.IsShowQuickAccess = false;
                            }
                        }

                        // A node without a uid gets a new random GUID, so every loaded node has a
                        // uid; the new value reaches the file only on the next save.
                        if (string.IsNullOrEmpty(treeNode.ItemUid))
                        {
                            treeNode.ItemUid = Guid.NewGuid().ToString();
                        }

                        // The node is attached to its parent before its own children are read, so
                        // the tree keeps document order.
                        treeNode.Parent = ParenttreeNode;
                        ParenttreeNode.Nodes.Add(treeNode);

                        // Children are read before the placeholder check below, so that check sees
                        // the final child count.
                        RecursiveXmlToData(node, treeNode , level, maxLevel);
                        // A group left with no children, for example because all of them were
                        // skipped by depth, gets a disabled placeholder entry.
                        if(treeNode.IsDirectory && treeNode.Nodes.Count == 0)
                        {
                            TreeDataViewModel bkItem = new WpfCommonLib.TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                            bkItem.IsEnabled = false;
                            treeNode.Nodes.Add(bkItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are caught per child node, so a failing node is logged and the loop
                    // continues with its next sibling.
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Writes the first personal bookmark root to XML and returns whether the write succeeded;
        /// savePath overrides the default file and isSend controls the reload notice.
        /// </summary>
        private bool SaveLocalBookmark(string savePath = null, bool isSend = true)
        {
            // With the user info service enabled and no explicit path, nothing is written and true
            // is returned; an explicit path is still written.
            if (GrobalInfo.UserInfoServiceEnabled 
                && string.IsNullOrEmpty(savePath)) // ローカルキャプチャのときは続行
            {
                return true;
            }

            // The write holds the same cross-process lock as the load, so another window never
            // reads a half-written file.
            using (var _ = IpcFileLock.Acquire("", 5000))
            {
                logger.WriteInfoLog("Save Bookmark.");

                //XMLをXmlDocument型で読み込む
                XmlDocument xmldoc = new XmlDocument();

                //XML宣言の作成
                XmlDeclaration xmldec = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmldoc.AppendChild(xmldec);

                //ルートノードにアイテムを追加
                XmlElement rootNode = xmldoc.CreateElement("root");
                try
                {
                    // PersonalBookmarkData must have at least one element; an empty collection
                    // throws inside the try and the method returns false.
                    rootNode.SetAttribute("name", PersonalBookmarkData[0].ItemTitle);
                    rootNode.SetAttribute("uid", PersonalBookmarkData[0].ItemUid);
                    // The update attribute is local time in a 14-digit yyyyMMddHHmmss form.
                    rootNode.SetAttribute("update", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    xmldoc.AppendChild(rootNode);

                    // PrivateBookMark保存
                    RecursiveDataToXml(xmldoc, PersonalBookmarkData[0], rootNode);

                    // An explicit path is written instead of the default file, not in addition to
                    // it.
                    if (string.IsNullOrEmpty(savePath))
                    {
                        xmldoc.Save(LocalBookmarkFilePath);
                    }
                    else
                    {
                        xmldoc.Save(savePath);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.StackTrace);
                    logger.WriteErrorLog(ex.Message);
                    // A failed build or save returns false before the quick access cleanup and the
                    // reload notice below.
                    return false;
                }

                // The quick access file is deleted only after a successful save and only when
                // quick access editing is not allowed; a failed delete is just logged.
                if(File.Exists(QuickAccessDataFilePath)
                    && (!GrobalInfo.AllowEditQuickAccess))
                {
                    try
                    {
                        File.Delete(QuickAccessDataFilePath);
                    }
                    catch(Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);
                    }
                }

                // With isSend true, other main windows of the same executable are asked to reload
                // their bookmarks.
                if(isSend)
                {
                    SysUtil.NotifySameExeMainWindows((uint)InteropWindowMessage.WM_SSBP_REQUEST_RELOAD);
                }
                // Reached only after the XML was saved; the lock is released when the using block
                // ends.
                return true;
            }
        }

        /// <summary>
        /// Writes the given tree to the default bookmark file, without the user info service check
        /// or savePath; other windows are notified only when the save succeeds.
        /// </summary>
        private void SaveLocalBookmark(TreeDataViewModel data)
        {
            // Uses the same cross-process lock as the load and the other save overload.
            using (var _ = IpcFileLock.Acquire("", 5000))
            {
                logger.WriteInfoLog("Save Bookmark with argument.");
                //XMLをXmlDocument型で読み込む
                XmlDocument xmldoc = new XmlDocument();

                //XML宣言の作成
                XmlDeclaration xmldec = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmldoc.AppendChild(xmldec);

                //ルートノードにアイテムを追加
                XmlElement rootNode = xmldoc.CreateElement("root");
                // Unlike the other overload, building the XML happens outside the try, so errors
                // there reach the caller; the using block still releases the lock.
                rootNode.SetAttribute("name", data.ItemTitle);
                rootNode.SetAttribute("uid", data.ItemUid);
                rootNode.SetAttribute("update", DateTime.Now.ToString("yyyyMMddHHmmss"));
                xmldoc.AppendChild(rootNode);

                // ブック保存
                RecursiveDataToXml(xmldoc, data, rootNode);

                try
                {
                    // Save errors are logged and end the method before the reload notice is sent.
                    xmldoc.Save(LocalBookmarkFilePath);
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.StackTrace);
                    logger.WriteErrorLog(ex.Message);
                    return;
                }
                // Reached only after a successful save; no caller result says whether the write
                // worked.
                SysUtil.NotifySameExeMainWindows((uint)InteropWindowMessage.WM_SSBP_REQUEST_RELOAD);
            }
        }
    }
}
