using SecureBrowserUserControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using WpfCommonLib;
using WpfCommonLib.SSGPolicy;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// Clears all per-user browsing state: history, session, downloads, credentials, SSO flags
        /// and temp, download and trash directories. Cache icon folders are rebuilt only when
        /// isDelFavicon is true; isDelCacheDir is not read here. Any exception not caught locally
        /// is logged and stops the remaining steps.
        /// </summary>
        public void DeleteHistory(bool isDelCacheDir, bool isDelFavicon = false)
        {
            try
            {
                // 閲覧履歴XML削除
                DeleteBrowserHistory();
                // セッション情報削除
                BrowserProxySetting.ClearSessionInfo();
                // ダウンロードリストキャンセル・削除
                foreach (DownloadItemViewModel di in m_DownloadItemList)
                {
                    // ダウンロード履歴ダウンロード中のダウンロードキャンセル
                    if (di.IsDownloading == true)
                    {
                        // Running downloads are cancelled before the list is cleared so no
                        // transfer keeps writing into the download directory that is deleted
                        // below.
                        di.CancelDownload();
                    }
                }
                m_DownloadItemList.Clear();
                DownloadState = DL_STATE_NORMAL;

                // 認証情報削除
                m_AuthInfoList.Clear();

                // 純正認証用情報を削除
                GrobalInfo.ProxyId = "";
                GrobalInfo.ProxyPass = "";

                // SSOクリア
                m_IsSSOExec = false;
                // Resets the per-item flag so SSO runs again for every portal, Smart-On and SSO
                // entry at the next login; the null and length checks let each list be absent.
                if ((m_PortalList != null) && (m_PortalList.item != null) && (m_PortalList.item.Length > 0))
                {
                    ClearSSOFlag(m_PortalList.item);
                }
                if ((m_SmartOnList != null) && (m_SmartOnList.Count() > 0))
                {
                    ClearSSOFlag(m_SmartOnList);
                }
                if ((m_SsoList != null) && (m_SsoList.Count() > 0))
                {
                    ClearSSOFlag(m_SsoList);
                }

                #region SSG直接IP(Key)別のディレクトリ削除
                // SSG直接IP(Key)別のディレクトリ削除
                if (isDelFavicon && Directory.Exists(GrobalInfo.SsgDirPath))
                {
                    // Each subdirectory of the SSG directory is handled as one per-address cache
                    // holding its own favicon and touch-icon folders.
                    string[] targets = Directory.GetDirectories(GrobalInfo.SsgDirPath);

                    if (targets != null && targets.Length > 0)
                    {
                        foreach (string ip in targets)
                        {
                            string faviconDir = Path.Combine(ip, Properties.Settings.Default.FaviconDir);
                            // Favicon and touch-icon folders have separate try blocks so a locked
                            // folder in one does not stop the other or the remaining addresses.
                            try
                            {
                                // Faviconsディレクトリがある場合は、ディレクトリを削除して新規作成する
                                if (Directory.Exists(faviconDir))
                                {
                                    SysUtil.DeleteDirectory(faviconDir);
                                }
                                // The folder is recreated empty because later icon lookups expect
                                // it to exist.
                                Directory.CreateDirectory(faviconDir);
                            }
                            catch (Exception e1)
                            {
                                logger.WriteErrorLog(e1.Message);
                                logger.WriteErrorLog(e1.StackTrace);
                            }

                            string touchIconDir = Path.Combine(ip, Properties.Settings.Default.TouchIconDir);
                            try
                            {
                                // Touchiconsディレクトリがある場合は、ディレクトリを削除して新規作成する
                                if (Directory.Exists(touchIconDir))
                                {
                                    SysUtil.DeleteDirectory(touchIconDir);
                                }
                                Directory.CreateDirectory(touchIconDir);
                            }
                            catch (Exception e2)
                            {
                                logger.WriteErrorLog(e2.Message);
                                logger.WriteErrorLog(e2.StackTrace);
                            }

                        }
                    }
                }
                #endregion

                // 一時削除ファイル用ディレクトリがある場合は、配下のファイルを削除して新規作成する
                if (Directory.Exists(GrobalInfo.TmpDirPath))
                {
                    // The temp, download and trash directories are removed and recreated; a
                    // failure here throws to the outer catch and skips the history file and tree
                    // clearing that follow.
                    SysUtil.DeleteDirectory(GrobalInfo.TmpDirPath);
                }

                Directory.CreateDirectory(GrobalInfo.TmpDirPath);
                // ダウンロード用ディレクトリがある場合は、配下のファイルを削除して新規作成する
                if (Directory.Exists(GrobalInfo.DownloadDir))
                {
                    SysUtil.DeleteDirectory(GrobalInfo.DownloadDir);
                }
                Directory.CreateDirectory(GrobalInfo.DownloadDir);

                // ゴミ箱ディレクトリがある場合は、配下のファイルを削除して新規作成する
                if (Directory.Exists(GrobalInfo.TrushDir))
                {
                    SysUtil.DeleteDirectory(GrobalInfo.TrushDir);
                }
                Directory.CreateDirectory(GrobalInfo.TrushDir);

                // 履歴ファイル(History.xml)が存在する場合の処理
                if (File.Exists(HistoryFilePath))
                {
                    // Failure to delete the history file is ignored so the in-memory history below
                    // is still cleared.
                    try
                    {
                        // ファイルの削除
                        File.Delete(HistoryFilePath);
                    }
                    catch
                    {
                    }
                }
                // 閲覧履歴情報削除
                lock (HistoryLockObj)
                {
                    // Only the child nodes are cleared, so the top-level date folders remain in
                    // the tree bound to the view.
                    if (HistoryData != null && HistoryData.Count > 0)
                    {
                        foreach (TreeDataViewModel item in HistoryData)
                        {
                            if (item.Nodes != null && item.Nodes.Count > 0)
                            {
                                item.Nodes.Clear();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.WriteErrorLog(e.Message);
                logger.WriteErrorLog(e.StackTrace);
            }
        }

        /// <summary>
        /// Two overloads because portal items arrive as an array while Smart-On and SSO lists are
        /// List instances.
        /// </summary>
        private void ClearSSOFlag(PortalSite.Item[] list)
        {
            foreach (PortalSite.Item item in list)
            {
                item.IsSSOAlreadyExec = false;
            }
        }
        private void ClearSSOFlag(List<PortalSite.Item> list)
        {
            foreach (PortalSite.Item item in list)
            {
                item.IsSSOAlreadyExec = false;
            }
        }

        /// <summary>
        /// Clears the travel log in every browser window and then refreshes the navigation state;
        /// windows whose container is not a BrowserControl are skipped.
        /// </summary>
        public void DeleteAllBrowserTravelLog()
        {
            if (this.AppWindows != null)
            {
                foreach (AppWindow appWindow in this.AppWindows.Values)
                {
                    var control = appWindow.AppContainer as BrowserControl;
                    if (control != null)
                    {
                        control.DeleteAllBrowserHistory();
                        // CanBack and CanForward are re-read through change notifications because
                        // they are derived from the now-empty travel log.
                        this.OnPropertyChanged("CanBack");
                        this.OnPropertyChanged("CanForward");
                        this.CanStop = false;
                        this.CanReload = true;
                        this.ReloadVisible = Visibility.Visible;
                    }
                }
            }
        }

        #region ブックマークドロップ

        /// <summary>
        /// ブックマークドロップ対応
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void DropBookmarkData(TreeDataViewModel source, TreeDataViewModel target, bool isBefore)
        {
            // 元と先が同じ場合
            if (source == target) { return; }

            // ソースを削除
            RemoveItem(this.PersonalBookmarkData, source);

            // ドロップ先があるフォルダの場合
            if (target.IsDirectory)
            {
                // Dropping onto a folder always appends at its end; isBefore is ignored in this
                // case.
                target.Nodes.Add(source);
            }
            else
            {
                // ターゲットの親を取得
                TreeDataViewModel pareant = FindNodePareant(this.PersonalBookmarkData, target);
                // With no parent found the source is inserted after the target in the first root's
                // list; if the target is not there IndexOf gives -1 and the source goes to index
                // 0. isBefore is ignored on this path.
                if (pareant == null)
                {
                    // ターゲットの親が取得できない場合は
                    // ブックマークのルートに追加
                    int n1 = this.PersonalBookmarkData[0].Nodes.IndexOf(target);
                    this.PersonalBookmarkData[0].Nodes.Insert(n1 + 1, source);
                }
                else
                {
                    // ターゲットの親が取得できる場合は
                    int n1 = pareant.Nodes.IndexOf(target);
                    // Example: target at index 3 with isBefore false inserts at 4, just after the
                    // target; with isBefore true it inserts at 3, before it.
                    int n2 = 0;
                    if (!isBefore)
                    {
                        n2 += 1;
                    }
                    pareant.Nodes.Insert(n1 + n2, source);
                }
            }
            // サーバ設置型ブックマークと個人用ブックマークの保存
            SaveLocalBookmark();

            // お気に入り(個人用登録情報)の更新
            if (GrobalInfo.UserInfoServiceEnabled)
            {
                // Milliseconds are truncated so the edit time compares equal with stored
                // timestamps that lack them.
                this.EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                this.CheckSaveUserData(true, true, true, true);
            }
        }
        #endregion

        #region 各ブックマークデータのアイコン取得
        /// <summary>
        /// 各ブックマークデータのアイコン取得
        /// </summary>
        public void SetBookmarkDataIcon()
        {
            // 参照用ブックマークデータ
            SetCommonBookmarkDataIcon();
            // 個人用ブックマークデータ
            SetPersonalBookmarkDataIcon();
            // Smartonブックマークデータ
            SetSmartonBookmarkDataIcon();

        }

        //【参照用ブックマークのブックマークデータのアイコン取得】
        private void SetCommonBookmarkDataIcon()
        {
            // Only leaves still without an icon are collected, so icons already loaded are not
            // read again.
            foreach (TreeDataViewModel topItem in CommonBookmarkData)
            {
                List<TreeDataViewModel> list = new List<TreeDataViewModel>();
                FindNoIconData(list, topItem.Nodes);

                foreach (TreeDataViewModel listItem in list)
                {
                    string fileName = "";
                    if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, listItem.ItemUrl, out fileName, true))
                    {
                        try
                        {
                            // The file is read fully into memory and the bitmap uses OnLoad
                            // caching, so the file handle is released and the file can be deleted
                            // or replaced later.
                            using (FileStream fileStrm = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                byte[] bytData = new byte[fileStrm.Length];
                                fileStrm.Read(bytData, 0, bytData.Length);
                                fileStrm.Close();
                                MemoryStream bufStream = new MemoryStream(bytData);

                                BitmapImage img = new BitmapImage();
                                img.BeginInit();
                                img.CacheOption = BitmapCacheOption.OnLoad;
                                img.CreateOptions = BitmapCreateOptions.None;
                                img.StreamSource = bufStream;
                                img.EndInit();
                                // Freezing makes the image read-only so it can be used from
                                // threads other than the one that created it.
                                img.Freeze();

                                listItem.ItemIcon = img;
                                listItem.IsGetFavion = true;
                            }
                        }
                        catch
                        {
                            // An icon that fails to load is treated as corrupt and deleted so the
                            // next lookup does not find it again; an error from this delete itself
                            // escapes the method.
                            File.Delete(fileName);
                            listItem.ItemIcon = DefaultFaviconImage;
                        }
                    }
                    else
                    {
                        listItem.ItemIcon = DefaultFaviconImage;
                    }
                }
            }
            OnPropertyChanged("CommonBookmarkData");
            // BookmarkDataNodes is raised as well because it is built from the shared bookmark
            // data.
            OnPropertyChanged("BookmarkDataNodes");
        }

        //【個人用ブックマークのブックマークデータのアイコン取得】
        private void SetPersonalBookmarkDataIcon()
        {
            foreach (TreeDataViewModel topItem in PersonalBookmarkData)
            {
                List<TreeDataViewModel> list = new List<TreeDataViewModel>();
                FindNoIconData(list, topItem.Nodes);

                foreach (TreeDataViewModel listItem in list)
                {
                    string fileName = "";
                    // This outer try keeps one bad URL or icon file from stopping the rest of the
                    // personal bookmarks; the URL is logged to identify it.
                    try {
                        if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, listItem.ItemUrl, out fileName, true))
                        {
                            try
                            {
                                using (FileStream fileStrm = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    byte[] bytData = new byte[fileStrm.Length];
                                    fileStrm.Read(bytData, 0, bytData.Length);
                                    fileStrm.Close();
                                    MemoryStream bufStream = new MemoryStream(bytData);

                                    BitmapImage img = new BitmapImage();
                                    img.BeginInit();
                                    img.CacheOption = BitmapCacheOption.OnLoad;
                                    img.CreateOptions = BitmapCreateOptions.None;
                                    img.StreamSource = bufStream;
                                    img.EndInit();
                                    img.Freeze();

                                    listItem.ItemIcon = img;
                                    listItem.IsGetFavion = true;
                                }
                            }
                            catch
                            {
                                File.Delete(fileName);
                                listItem.ItemIcon = DefaultFaviconImage;
                            }
                        }
                        else
                        {
                            listItem.ItemIcon = DefaultFaviconImage;
                        }
                    }
                    catch(Exception e)
                    {
                        logger.WriteErrorLog(listItem.ItemUrl);
                        logger.WriteErrorLog(e.Message);
                        logger.WriteErrorLog(e.StackTrace);
                    }
                }
            }
            OnPropertyChanged("PersonalBookmarkData");
        }

        //【スマートオンブックマークのブックマークデータのアイコン取得】
        private void SetSmartonBookmarkDataIcon()
        {
            foreach (TreeDataViewModel topItem in SmartOnBookmarkData)
            {
                List<TreeDataViewModel> list = new List<TreeDataViewModel>();
                FindNoIconData(list, topItem.Nodes);

                foreach (TreeDataViewModel listItem in list)
                {
                    string fileName = "";
                    if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, listItem.ItemUrl, out fileName, true))
                    {
                        try
                        {
                            using (FileStream fileStrm = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                byte[] bytData = new byte[fileStrm.Length];
                                fileStrm.Read(bytData, 0, bytData.Length);
                                fileStrm.Close();
                                MemoryStream bufStream = new MemoryStream(bytData);

                                BitmapImage img = new BitmapImage();
                                img.BeginInit();
                                img.CacheOption = BitmapCacheOption.OnLoad;
                                img.CreateOptions = BitmapCreateOptions.None;
                                img.StreamSource = bufStream;
                                img.EndInit();
                                img.Freeze();

                                listItem.ItemIcon = img;
                                listItem.IsGetFavion = true;
                            }
                        }
                        catch
                        {
                            File.Delete(fileName);
                            listItem.ItemIcon = DefaultFaviconImage;
                        }
                    }
                    else
                    {
                        listItem.ItemIcon = DefaultFaviconImage;
                    }
                }
            }
            OnPropertyChanged("SmartOnBookmarkData");
        }

        /// <summary>
        /// 閲覧履歴データのアイコン取得
        /// </summary>
        public void SetHistoryDataIcon()
        {
            List<TreeDataViewModel> list = new List<TreeDataViewModel>();
            // Assumes HistoryData has at least one top node; only items under the first node get
            // icons. Items with no cached icon keep their current icon.
            FindNoIconData(list, HistoryData[0].Nodes);

            foreach (TreeDataViewModel listItem in list)
            {
                string fileName = "";
                if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, listItem.ItemUrl, out fileName, true))
                {
                    try
                    {
                        using (FileStream fileStrm = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            byte[] bytData = new byte[fileStrm.Length];
                            fileStrm.Read(bytData, 0, bytData.Length);
                            fileStrm.Close();
                            MemoryStream bufStream = new MemoryStream(bytData);

                            BitmapImage img = new BitmapImage();
                            img.BeginInit();
                            img.CacheOption = BitmapCacheOption.OnLoad;
                            img.CreateOptions = BitmapCreateOptions.None;
                            img.StreamSource = bufStream;
                            img.EndInit();
                            img.Freeze();

                            listItem.ItemIcon = img;
                            listItem.IsGetFavion = true;
                        }
                    }
                    catch
                    {
                        // Delete errors are swallowed here, unlike the bookmark variants, so a
                        // locked file still falls back to the default icon.
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch
                        {
                        }
                        listItem.ItemIcon = DefaultFaviconImage;
                    }
                }
            }
        }

        /// <summary>
        /// 指定ディレクトリ配下の取得対象ファイル名を再帰的に取得し、指定リストに格納する
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="list">データ</param>
        private void FindNoIconData(List<TreeDataViewModel> result, ObservableCollection<TreeDataViewModel> list)
        {
            // Assigning a new list here is not visible to the caller, so a null result only
            // prevents the exception and collects nothing the caller can see.
            if (result == null) { result = new List<TreeDataViewModel>(); }
            foreach (TreeDataViewModel item in list)
            {
                // Folders never carry a favicon; only leaves not yet marked as loaded are
                // returned, in tree order.
                if (!item.IsDirectory && !item.IsGetFavion)
                {
                    result.Add(item);
                }
                if (item.Nodes != null && item.Nodes.Count > 0) 
                {
                    FindNoIconData(result, item.Nodes);
                }
            }
        }
        #endregion

        #region ブックマーク内部共通メソッド
        /// <summary>
        /// 指定リスト中の指定URLの位置を取得する
        /// </summary>
        /// <param name="list"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private int IsContain(ObservableCollection<TreeDataViewModel> list, string url)
        {
            // Returns the index of the first item with an equal URL among the direct children
            // only, or -1 when absent.
            int count = 0;
            foreach (TreeDataViewModel item in list)
            {
                if (item.ItemUrl == url)
                {
                    return count;
                }
                else
                {
                    count++;
                }
            }
            return -1;
        }

        /// <summary>
        /// 指定ブックマークいライン中の選択中データを取得する
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private TreeDataViewModel FindSelectedItem(ObservableCollection<TreeDataViewModel> list)
        {
            // Depth-first; the first selected item in tree order is returned.
            foreach (TreeDataViewModel item in list)
            {
                if (item.IsSelected)
                {
                    return item;
                }
                else if (item.Nodes != null && item.Nodes.Count > 0)
                {
                    TreeDataViewModel chkitem = FindSelectedItem(item.Nodes);
                    if (chkitem != null)
                    {
                        return chkitem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 指定リストから指定データを削除する
        /// </summary>
        /// <param name="list"></param>
        /// <param name="remove"></param>
        private void RemoveItem(ObservableCollection<TreeDataViewModel> list, TreeDataViewModel remove)
        {
            // Removes only the first occurrence found, searching depth-first; a node absent from
            // the tree is left as is.
            if (list.Contains(remove))
            {
                list.Remove(remove);
                return;
            }
            else
            {
                foreach (TreeDataViewModel item in list)
                {
                    if (item.Nodes != null && item.Nodes.Count > 0)
                    {
                        if (item.Nodes.Contains(remove))
                        {
                            item.Nodes.Remove(remove);
                            return;
                        }
                        this.RemoveItem(item.Nodes, remove);
                    }
                }
            }
        }

        /// <summary>
        /// 指定ブックマークラインからの指定データの親を取得する
        /// </summary>
        /// <param name="list"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private TreeDataViewModel FindNodePareant(ObservableCollection<TreeDataViewModel> list, TreeDataViewModel node)
        {
            foreach (TreeDataViewModel item in list)
            {
                if (item.Nodes != null && item.Nodes.Contains(node))
                {
                    return item;
                }
                // Item.Nodes is passed without a null check, so a null child list throws inside
                // the recursive foreach.
                TreeDataViewModel ret = this.FindNodePareant(item.Nodes, node);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }
        #endregion

        #region ブックマークObservableCollection<TreeData>データ作成
        /// <summary>
        /// ブックマークObservableCollection<TreeData>データ作成
        /// </summary>
        /// <returns>ブックマークObservableCollection<TreeData></returns>
        private ObservableCollection<TreeDataViewModel> CreateBookmarkData()
        {
            ObservableCollection<TreeDataViewModel> bookmarkList = new ObservableCollection<TreeDataViewModel>();
            return bookmarkList;
        }
        #endregion

        #region 履歴の保存
        private ObservableCollection<TreeDataViewModel> CreateHistoryData()
        {
            ObservableCollection<TreeDataViewModel> history = new ObservableCollection<TreeDataViewModel>();
            logger.WriteInfoLog("View history.");

            XmlDocument doc = new XmlDocument();
            // 閲覧履歴XML形式ファイルが存在しない場合
            if (!File.Exists(HistoryFilePath))
            {
                // Writes an initial history file so the load below normally finds one.
                CreateInitHistoryData();
            }
            // 閲覧履歴XML形式ファイルの読み込み
            try
            {
                doc.Load(HistoryFilePath);
            }
            catch
            {
                // An unreadable history file yields a single empty Today folder instead of
                // failing.
                TreeDataViewModel dateNode = new TreeDataViewModel(GrobalInfo.dirToday, "", true, false, false, false);
                dateNode.ViewDate = DateTime.Now;
                history.Add(dateNode);
                return history;
            }
            XmlNode node = doc.DocumentElement;
            RecursiveXmlToHistoryData(node, history, 0);
            return history;
        }
        #endregion

        #region M・A・R・S
        /// <summary>
        /// M・A・R・Sデータ作成
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<TreeDataViewModel> CreateMarsData()
        {
            ObservableCollection<TreeDataViewModel> marsList = new ObservableCollection<TreeDataViewModel>();

            TreeDataViewModel item;

            item = new TreeDataViewModel("ブラウザ認証", "AuthBrowser", false, false, false, false);
            // The icon comes from the view's resources, so View must already be set; IsGetFavion
            // is set so these entries are never picked up for favicon lookup.
            item.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("MarsItemImage");
            item.IsGetFavion = true;
            marsList.Add(item);

            item = new TreeDataViewModel("代用コード発行", "CreateCode", false, false, false, false);
            item.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("MarsItemImage");
            item.IsGetFavion = true;
            marsList.Add(item);
            
            return marsList;
        }
        #endregion

        #region 秘密分散認証情報の有無を確認
        /// <summary>
        /// 秘密分散認証情報の有無を確認
        /// </summary>
        public void ReadSecureProxyInfo()
        {
            // Policy must be applied before the header setup so GrobalInfo values such as the user
            // flags reflect the loaded profile.
            SetPolicyData();

            SetAdditionalHeaderSend(true, GrobalInfo.IsUserAuth, GrobalInfo.UserId);
        }
        #endregion

        #region ログアウト時に操作
        /// <summary>
        /// ログアウト時の処理
        /// </summary>
        public void RemoveSecureProxyInfo()
        {
            // 個人情報を更新し、かつ最後のユーザ情報更新に成功した場合にのみキャッシュファイルを削除する
            if (GrobalInfo.UserInfoServiceEnabled && IsSuccessUpdateUserDataDuringLogin)
            {
                try
                {
                    // クイックアクセス情報
                    if (File.Exists(QuickAccessDataFilePath))
                    {
                        File.Delete(QuickAccessDataFilePath);
                    }

                    // --　ローカルブックマークデータXML形式ファイルの削除 --
                    if (File.Exists(LocalBookmarkFilePath))
                    {
                        File.Delete(LocalBookmarkFilePath);
                    }
                }
                catch (Exception e)
                {
                    logger.WriteErrorLog(e.Message);
                    logger.WriteErrorLog(e.StackTrace);
                }
            }

            // The ticket is cleared even when the cache files are kept.
            m_MarsSmartOnTicket = null;
        }
        #endregion

        #region IP取得
        /// <summary>
        /// IP取得
        /// </summary>
        /// <returns>自身のIPアドレス</returns>
        private string getIPAddress()
        {
            //自身のIPアドレスを格納する変数
            string ipAddress = "";
            //DNSに対してホスト情報を要求する
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            //戻ってきたホスト情報に含まれるIPアドレスでループ
            foreach (IPAddress ipa in ipHostEntry.AddressList)
            {
                //IPv4のアドレスの場合
                if (ipa.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    //IPアドレスを格納
                    ipAddress = ipa.ToString();
                    // Only the first IPv4 address is used; an empty string is returned when the
                    // host has none.
                    break;
                }
            }

            return ipAddress;
        }
        #endregion

        #region ユーザ情報サイトVirtualCommonBookmarkから取得したデータを表示用ブックマークに登録する

        /// <summary>
        /// ユーザ情報サイトVirtualCommonBookmark.xmlから取得したデータを表示用ブックマークに
        /// 登録する
        /// </summary>
        private void SetPolicyData()
        {
            // 共通ブックマーク
            TreeDataViewModel CommonBk = new TreeDataViewModel(Properties.Resources.sideCommonBookmark, "", true, false, false, false);
            // Level 1 marks the folder as a top-level node.
            CommonBk.Level = 1;

            try
            {
                // ポータルサイト
                // 個人のポータル設定
                if ((m_PrivatePolicy != null) && (m_PrivatePolicy.portalsite != null) && (!string.IsNullOrEmpty(m_PrivatePolicy.portalsite.portal)))
                {
                    logger.WriteInfoLog("Set private profile:portal");
                    GrobalInfo.PortalSite = m_PrivatePolicy.portalsite.portal;
                }
                // 部課/企業のポータル設定
                else if ((m_DefaultPolicy != null) && (m_DefaultPolicy.general != null))
                {
                    logger.WriteInfoLog("Set default profile:portal");
                    GrobalInfo.PortalSite = m_DefaultPolicy.general.portal;
                }

                // 連携アプリケーション
                try
                {
                    WpfCommonLib.SSGPolicy.Application appList = null;

                    // 個人のポータル設定
                    if ((m_PrivatePolicy != null) && (m_PrivatePolicy.application != null))
                    {
                        logger.WriteInfoLog("Set private profile:application");
                        appList = m_PrivatePolicy.application;
                    }
                    // 部課/企業のポータル設定
                    else
                    {
                        logger.WriteInfoLog("Set default profile:application");
                        // Unlike the portal branch above, this falls back to the default policy
                        // without a null check on it; a null default policy throws here and is
                        // caught by the inner catch, so linked applications are skipped but the
                        // rest of the policy is still applied.
                        appList = m_DefaultPolicy.application;
                    }

                    // ブックマーク作成
                    if (appList != null)
                    {
                        CreateOriginalAppList(appList);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog("Read Linked App Error.{0}", ex.Message);
                }

                // The private policy wins only when it carries bookmark items; a private
                // commonbookmark with a null item array falls through to the default policy.
                CommonBookmark commonBookmark = null;
                // 共通ブックマーク
                if ((m_PrivatePolicy != null) && (m_PrivatePolicy.commonbookmark != null) && (m_PrivatePolicy.commonbookmark.item != null))
                {
                    logger.WriteInfoLog("Set private profile:commonbookmark");
                    commonBookmark = m_PrivatePolicy.commonbookmark;
                }
                // 部課/企業のポータル設定
                else
                {
                    logger.WriteInfoLog("Set default profile:commonbookmark");
                    // Here a null default policy throws into the outer catch, which ends
                    // SetPolicyData early: the portal list, print, upload and scheme limits below
                    // are then not applied.
                    commonBookmark = m_DefaultPolicy.commonbookmark;
                }

                VirCommonBkData = CreateServerBookmarkData(commonBookmark, false);

                // If there are linked applications or personal bookmarks are allowed, the shared
                // bookmarks stay grouped under one folder node, with a disabled placeholder when
                // the folder is empty; otherwise the folder is flattened and its children are
                // added directly at the top level.
                if (m_AppList.Count > 0 || GrobalInfo.AllowPrivateBookmark)
                {
                    if (VirCommonBkData.Nodes.Count == 0)
                    {
                        TreeDataViewModel emptyNode = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, (BitmapImage)null);
                        emptyNode.IsEnabled = false;
                        VirCommonBkData.Nodes.Add(emptyNode);
                    }

                    CommonBookmarkData.Add(VirCommonBkData);
                }
                else if (VirCommonBkData != null && VirCommonBkData.Nodes != null)
                {
                    foreach (var node in VirCommonBkData.Nodes)
                    {
                        CommonBookmarkData.Add(node);
                    }
                }

                // ポータルサイト
                PortalSite portal = null;
                // 個人のポータル設定
                if ((m_PrivatePolicy != null) && (m_PrivatePolicy.portalsite != null) && (m_PrivatePolicy.portalsite.item != null))
                {
                    logger.WriteInfoLog("Set private profile:portalsite");
                    m_PortalList = m_PrivatePolicy.portalsite;
                }
                // 部課/企業のポータル設定
                else if (m_DefaultPolicy.portalsite != null)
                {
                    logger.WriteInfoLog("Set default profile:portalsite");
                    m_PortalList = m_DefaultPolicy.portalsite;
                }
                if ((m_PortalList != null) && (m_PortalList.item != null))
                {
                    // Marks the portal entry whose URL equals the portal chosen above as the home
                    // site; the comparison is exact string equality, so a trailing slash or
                    // different casing leaves no entry marked.
                    var p = m_PortalList.item.Where(x => x.URL == GrobalInfo.PortalSite).FirstOrDefault();
                    if (p != null)
                    {
                        p.IsHomeSite = true;
                    }
                }

                // When neither policy supplied any portal entries, a single entry is built from
                // the configured portal URL and SSO settings so the SSO clearing in DeleteHistory
                // and the home-site logic still have one item to work on. With an empty portal URL
                // the list stays null or empty.
                if (m_PortalList == null || m_PortalList.item == null || m_PortalList.item.Length == 0)
                {
                    if (!string.IsNullOrEmpty(GrobalInfo.PortalSite))
                    {
                        //　WinAA.confで設定したポータル情報
                        m_PortalList = new PortalSite();
                        m_PortalList.item = new PortalSite.Item[1];
                        m_PortalList.item[0] = new PortalSite.Item();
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

                // 個人用ブックマーク
                AllowPersonalBookmark = GrobalInfo.AllowPrivateBookmark;

                // ActiveXのページ内の実行制御
                if (GrobalInfo.ProhibitedAddon)
                {
                    // Turns the Internet Explorer security band feature on for this process when
                    // add-ons are prohibited and off otherwise.
                    CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_SECURITYBAND, (int)CoInternetSetFeatureFlag.SET_FEATURE_ON_PROCESS, true);
                }
                else
                {
                    CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_SECURITYBAND, (int)CoInternetSetFeatureFlag.SET_FEATURE_ON_PROCESS, false);
                }

                // ブラウザの印刷機能制限
                AllowPrint = GrobalInfo.AllowPrint;
                if (AllowPrint)
                {
                    SetPrintFlag(1);
                }
                else
                {
                    SetPrintFlag(0);
                }

                // ファイルダウンロード機能制限
                AllowDownload = false; // 初期化
                // AllowFileDownload is forced to false just before it is tested, so
                // SetFileDLFlag(0) is always the branch taken here whatever the policy said;
                // AllowDownload is likewise reset to false and is logged below with that value.
                GrobalInfo.AllowFileDownload = false;
                if (GrobalInfo.AllowFileDownload)
                {
                    SetFileDLFlag(1);
                }
                else
                {
                    SetFileDLFlag(0);
                }

                //// ファイルアップロード機能制限
                if (GrobalInfo.ProhibitedUpload)
                {
                    SetFileUPFlag(1, Properties.Resources.dlgFileUpError);
                }
                else
                {
                    SetFileUPFlag(0, Properties.Resources.dlgFileUpError);
                }

                // The delegate is kept in a field so the garbage collector does not reclaim it
                // while native code still holds the callback pointer passed to
                // SetUploadFileCallback.
                m_FileOpenDlgCallback = new FileOpenDlgHook(FileOpenDlgProc);
                SetUploadFileCallback(m_FileOpenDlgCallback);

                // 運用ユーティリティの他形式ファイルの起動制限
                if (GrobalInfo.AllowEtcShceme)
                {
                    SetOpenAnotherSchemeFlag(1);
                }
                else
                {
                    SetOpenAnotherSchemeFlag(0);
                }

                // 運用ユーティリティ向けのファイルを開く事を許可するか
                _DlManager.AllowOpenDocWorksFile = GrobalInfo.AllowOpenDocWorksFile;

                // Applied from configuration each time the policy is loaded.
                IsReadonlyAddress = GrobalInfo.IsReadonlyAddress;

                // ファイルアップロード方式をWinAA.confから取得した内容に変更する
                SetUploadFileMode(GrobalInfo.FileUploadMode);

                logger.WriteInfoLog("ProfileServiceEnabled:" + GrobalInfo.ProfileServiceEnabled.ToString());
                logger.WriteInfoLog("UserInfoServiceEnabled:" + GrobalInfo.UserInfoServiceEnabled.ToString());
                logger.WriteInfoLog("AllowDownload:" + AllowDownload.ToString());
                logger.WriteInfoLog("AllowDownloadLimit:" + GrobalInfo.AllowDownloadLimit.ToString());
                logger.WriteInfoLog("ProhibitedUpload:" + GrobalInfo.ProhibitedUpload.ToString());
                logger.WriteInfoLog("FileUploadMode:" + GrobalInfo.FileUploadMode.ToString());
                logger.WriteInfoLog("AllowEtcShceme:" + GrobalInfo.AllowEtcShceme.ToString());
                logger.WriteInfoLog("AllowPasteOtherApp:" + GrobalInfo.AllowPasteOtherApp.ToString());
                logger.WriteInfoLog("ProhibitedPasteFromOther:" + GrobalInfo.ProhibitedPasteFromOther.ToString());
                logger.WriteInfoLog("AllowPopupWindow:" + GrobalInfo.AllowPopupWindow.ToString());
                logger.WriteInfoLog("AllowPrint:" + GrobalInfo.AllowPrint.ToString());
                logger.WriteInfoLog("AllowPrivateBookmark:" + GrobalInfo.AllowPrivateBookmark.ToString());
                logger.WriteInfoLog("PageAfterLogin:{0}", GrobalInfo.PageAfterLogin.ToString());
                logger.WriteInfoLog("PageNewTab:{0}", GrobalInfo.PageNewTab.ToString());
                logger.WriteInfoLog("AllowEditQuickAccess:" + GrobalInfo.AllowEditQuickAccess.ToString());
                logger.WriteInfoLog("AllowOpenDocWorksFile:" + GrobalInfo.AllowOpenDocWorksFile.ToString());
                logger.WriteInfoLog("ProhibitedAddon:" + GrobalInfo.ProhibitedAddon.ToString());
                logger.WriteInfoLog("IsReadonlyAddress:" + GrobalInfo.IsReadonlyAddress.ToString());
                logger.WriteInfoLog("AllowHtmlGetObject:" + GrobalInfo.AllowHtmlGetObject.ToString());
                logger.WriteInfoLog("AllowAuthForm:" + GrobalInfo.AllowAuthForm.ToString());
                logger.WriteInfoLog("LogoutForPolicyUpdate:" + GrobalInfo.LogoutForPolicyUpdate.ToString());
                logger.WriteInfoLog("LogoutForElapsedDays:" + GrobalInfo.LogoutForElapsedDays.ToString());
                logger.WriteInfoLog("LogoutForNoInput:" + GrobalInfo.LogoutForNoInput.ToString());

                // Only logged; a missing cache directory does not stop the policy from being
                // applied.
                if (Directory.Exists(GrobalInfo.IECacheNoDelDirPath))
                {
                    logger.WriteInfoLog("Cache dir:{0}", GrobalInfo.IECacheNoDelDirPath);
                }
                else
                {
                    logger.WriteWarnLog("Cache dir not found.[{0}]", GrobalInfo.IECacheNoDelDirPath);
                }
            }
            catch (Exception e)
            {
                logger.WriteErrorLog(e.Message);
                logger.WriteErrorLog(e.StackTrace);
            }
        }

        #endregion
    }
}
