/*
 * Clears a user's browsing state and manages bookmark trees for the main window view model.
 * DeleteHistory resets the following in one pass: history, session, downloads, proxy credentials,
 * SSO flags, the icon, temp, download and trash folders, the history file and the in-memory
 * history nodes. DeleteAllBrowserTravelLog clears navigation history in every tab that hosts a
 * BrowserControl. DropBookmarkData moves a node inside PersonalBookmarkData, then saves it,
 * rebuilds the bookmark bar and may mark user data for saving. SetBookmarkDataIcon loads icon
 * files from disk into the nodes gathered by FindNoIconData in the common, personal and SmartOn
 * trees, and raises change notifications.
 */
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
using static WpfCommonLib.SSGPolicy;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// The whole body runs inside one try, so the first exception outside the inner try blocks
        /// stops every later step, and only its message and stack trace are logged. isDelFavicon
        /// decides whether the per-SSG icon folders are reset.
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
                        // Downloads still in progress are cancelled before the list is emptied.
                        // Finished entries are simply dropped with the list.
                        di.CancelDownload();
                    }
                }
                m_DownloadItemList.Clear();
                // The state goes back to DL_STATE_NORMAL so it matches the now-empty download
                // list.
                DownloadState = DL_STATE_NORMAL;

                // 認証情報削除
                m_AuthInfoList.Clear();

                // 純正認証用情報を削除
                GrobalInfo.ProxyId = "";
                // The proxy credentials are set to empty strings rather than null.
                GrobalInfo.ProxyPass = "";

                // SSOクリア
                m_IsSSOExec = false;
                // Each of the three SSO sources is skipped when it is null or empty. Otherwise
                // every item's IsSSOAlreadyExec is reset to false, together with the m_IsSSOExec
                // flag above.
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
                    // Every subdirectory of SsgDirPath is handled in the same way: its favicon
                    // folder and its touch icon folder are each deleted and created again.
                    string[] targets = Directory.GetDirectories(GrobalInfo.SsgDirPath);

                    if (targets != null && targets.Length > 0)
                    {
                        foreach (string ssgDir in targets)
                        {
                            string faviconDir = Path.Combine(ssgDir, Properties.Settings.Default.FaviconDir);
                            // This try is separate, so a failure on the favicon folder is logged
                            // and the touch icon folder and the remaining directories are still
                            // processed.
                            try
                            {
                                // Faviconsディレクトリがある場合は、ディレクトリを削除して新規作成する
                                if (Directory.Exists(faviconDir))
                                {
                                    SysUtil.DeleteDirectory(faviconDir);
                                }
                                // The folder is created even when it did not exist before, so
                                // every SSG directory ends up with an empty icon folder.
                                Directory.CreateDirectory(faviconDir);
                            }
                            catch (Exception e1)
                            {
                                logger.WriteErrorLog(e1.Message);
                                logger.WriteErrorLog(e1.StackTrace);
                            }

                            // The touch icon folder name comes from settings, the same way as the
                            // favicon folder.
                            string touchIconDir = Path.Combine(ssgDir, Properties.Settings.Default.TouchIconDir);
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
                    // The temp, download and trash folders are emptied by deleting and recreating
                    // them. These calls sit in the outer try, so a failure here skips the history
                    // file and the in-memory history cleanup.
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
                    // A failure to delete the history file is swallowed without logging, and the
                    // cleanup goes on.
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
                    // Under HistoryLockObj, only the child nodes of each top-level history entry
                    // are cleared. The top-level entries themselves stay in HistoryData.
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
        /// The array and List overloads do the same thing, so both the portal array and the
        /// list-based sources can be reset.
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
        /// Tabs whose Content is not a BrowserControl are skipped. If no tab hosts one, no
        /// notification is raised and the button state is left as it was.
        /// </summary>
        public void DeleteAllBrowserTravelLog()
        {
            if (this.Items != null)
            {
                foreach (DragTabHeaderedItemViewModel appWindow in this.Items)
                {
                    var control = appWindow.Content as BrowserControl;
                    if (control != null)
                    {
                        control.DeleteAllBrowserHistory();
                        // The button state is refreshed once for each cleared tab, so with several
                        // tabs the same values are set repeatedly.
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
                // The source has already been removed from the tree before this point. When the
                // target is a folder, the source is appended at the end of its Nodes and isBefore
                // is ignored.
                target.Nodes.Add(source);
            }
            else
            {
                // ターゲットの親を取得
                TreeDataViewModel pareant = FindNodePareant(this.PersonalBookmarkData, target);
                // If the target has no parent, the source is inserted right after the target among
                // the root's Nodes (PersonalBookmarkData[0]). For example, a target at index 2
                // puts the source at index 3. If IndexOf returns -1, the insert lands at index 0.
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
                    // n2 chooses the side of the target. Because the index is taken after the
                    // source was removed, a target at index 4 gives 4 when isBefore is true (the
                    // source goes in front and the target shifts down) and 5 when it is false.
                    int n2 = 0;
                    if (!isBefore)
                    {
                        n2 += 1;
                    }
                    // After the insert the bookmarks are saved, and the bar is rebuilt from the
                    // first root node whose ItemUid equals QaBarGUID, or from null if there is
                    // none.
                    pareant.Nodes.Insert(n1 + n2, source);
                }
            }
            // サーバ設置型ブックマークと個人用ブックマークの保存
            SaveLocalBookmark();
            // ブックマークバーを並べ替え後の順で作り直す
            ((SSBProMainWindow)View).ResetBookmarkBarItem(this.PersonalBookmarkData[0].Nodes.FirstOrDefault(p => p.ItemUid == GrobalInfo.QaBarGUID));

            // お気に入り(個人用登録情報)の更新
            if (GrobalInfo.UserInfoServiceEnabled)
            {
                // The edit time goes through SysUtil.TruncMillSecond before it is stored.
                // CheckSaveUserData is then called with all four flags true. This happens only
                // when the user info service is enabled.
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
            // A new list is built for each top-level entry, and FindNoIconData fills it from that
            // entry's Nodes. Only those nodes get an icon assigned.
            foreach (TreeDataViewModel topItem in CommonBookmarkData)
            {
                List<TreeDataViewModel> list = new List<TreeDataViewModel>();
                FindNoIconData(list, topItem.Nodes);

                foreach (TreeDataViewModel listItem in list)
                {
                    string fileName = "";
                    // IsExistsUrlIconFile looks in FaviconDirPath for an icon matching the item's
                    // URL and returns the path through fileName.
                    if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, listItem.ItemUrl, out fileName, true))
                    {
                        try
                        {
                            // The file is read into a byte array and closed before decoding, so
                            // the image never keeps a handle on the file. OnLoad decodes the image
                            // at EndInit, and Freeze makes the image immutable so it can be shared
                            // across threads.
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
                                // IsGetFavion is set only when an image was actually decoded. The
                                // default-icon paths leave it unchanged.
                                listItem.IsGetFavion = true;
                            }
                        }
                        catch
                        {
                            // Any read or decode failure deletes the icon file, so the next lookup
                            // will not find it again, and the node falls back to
                            // DefaultFaviconImage.
                            File.Delete(fileName);
                            listItem.ItemIcon = DefaultFaviconImage;
                        }
                    }
                    else
                    {
                        // No matching icon file was found, so the node shows the default icon.
                        listItem.ItemIcon = DefaultFaviconImage;
                    }
                }
            }
            // Notifications are raised once, after all trees are processed. This method also
            // raises BookmarkDataNodes.
            OnPropertyChanged("CommonBookmarkData");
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
                    // Unlike the common and SmartOn variants, this outer try catches per-item
                    // errors, including ones from the lookup or the File.Delete fallback. It logs
                    // the URL, message and stack trace, then moves on to the next item.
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
            // Only PersonalBookmarkData is notified here.
            OnPropertyChanged("PersonalBookmarkData");
        }

        //【スマートオンブックマークのブックマークデータのアイコン取得】
        private void SetSmartonBookmarkDataIcon()
        {
            // This follows the same steps as the common bookmark loader but walks
            // SmartOnBookmarkData. Errors outside the inner try are not caught in this method.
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
            // Only SmartOnBookmarkData is notified here.
            OnPropertyChanged("SmartOnBookmarkData");
        }

        #endregion

        #region ブックマーク内部共通メソッド

        #endregion

        #region ブックマークObservableCollection<TreeData>データ作成
        #endregion

        #region 履歴の保存
        #endregion

        #region M・A・R・S
        #endregion

        #region 秘密分散認証情報の有無を確認
        #endregion

        #region ログアウト時に操作
        #endregion

        #region IP取得
        #endregion

        #region ユーザ情報サイトVirtualCommonBookmarkから取得したデータを表示用ブックマークに登録する

        #endregion
    }
}
