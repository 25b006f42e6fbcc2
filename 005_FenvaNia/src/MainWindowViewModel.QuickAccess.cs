/*
 * Builds, saves and draws the quick-access tile list kept in QaDataList and shown by a
 * BrowserControl page through script calls. CreateQuickAccessInitData fills a fresh list with
 * built-in tiles chosen by GrobalInfo flags and by which companion apps are visible.
 * SaveQuickAccessData writes the list to an XML file, tells other windows of the same executable
 * to reload it, and can clear quick-access flags in the local bookmark file. SetQuickAccessItems
 * draws the top-level page, and SetQuickAccessBookmarkDir draws one bookmark folder through
 * RecursiveDataToQuickAccess. Each page is cleared with RemoveItem() before its AddItem(...)
 * calls, and EscapeScriptString escapes values placed in quoted script arguments.
 */
using System;
using System.Windows;
using WpfCommonLib;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Threading;
using SecureBrowserUserControl;
using System.Windows.Media.Imaging;
using System.Security;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Web.Security;
using System.IO.Compression;
using System.Text;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel ,IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// クイックアクセス初期化データ作成
        /// </summary>
        /// <param name="qalist">クイックアクセスデータリスト</param>
        private void CreateQuickAccessInitData(QuickAccessDataListClass qalist)
        {
            // The Home tile is added first and unconditionally. Its icon comes from
            // TryFindResource on the view, which returns null when the key is missing; the cast
            // then leaves ImageData null. A resource that is not a BitmapImage throws
            // InvalidCastException.
            QuickAccessDataViewModel HomeItem = new QuickAccessDataViewModel();
            HomeItem.Uid = GrobalInfo.QaHomeGUID;
            HomeItem.Name = Properties.Resources.lblHome;
            HomeItem.ImagePath = "image/qa_home_256px.png";
            HomeItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QAHomeImage");
            HomeItem.Command = "ClickItem('ssbp:home');";
            HomeItem.IsBoomarkLink = false;
            HomeItem.Visible = true;

            qalist.QuickAccessDataList.Add(HomeItem);

            // The common bookmark folder tile is also unconditional, so the list always has at
            // least these two tiles. It takes its icon from DefaultDirImage instead of a resource
            // lookup.
            QuickAccessDataViewModel CommonBookmarkDirItem = new QuickAccessDataViewModel();
            CommonBookmarkDirItem.Uid = GrobalInfo.QaCmBkGUID;
            CommonBookmarkDirItem.Name = Properties.Resources.sideCommonBookmark;
            CommonBookmarkDirItem.ImagePath = "image/qa_folder_256px.png";
            CommonBookmarkDirItem.ImageData = DefaultDirImage;
            CommonBookmarkDirItem.Command = "ClickItem('ssbp:common_bookmark');";
            CommonBookmarkDirItem.IsBoomarkLink = false;
            CommonBookmarkDirItem.Visible = true;

            qalist.QuickAccessDataList.Add(CommonBookmarkDirItem);

            // The personal bookmark folder tile exists only while private bookmarks are allowed.
            if (GrobalInfo.AllowPrivateBookmark)
            {
                QuickAccessDataViewModel PersonalBookmarkDirItem = new QuickAccessDataViewModel();
                PersonalBookmarkDirItem.Uid = GrobalInfo.QaPsBkGUID;
                PersonalBookmarkDirItem.Name = Properties.Resources.sideBookmark;
                PersonalBookmarkDirItem.ImagePath = "image/qa_my-folder_256px.png";
                PersonalBookmarkDirItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("PrivateDirImage");
                PersonalBookmarkDirItem.Command = "ClickItem('ssbp:personal_bookmark');";
                PersonalBookmarkDirItem.IsBoomarkLink = false;
                PersonalBookmarkDirItem.Visible = true;

                qalist.QuickAccessDataList.Add(PersonalBookmarkDirItem);
            }

            // The download tile is added only when AllowFileDownload is false.
            if(!GrobalInfo.AllowFileDownload)
            {
                QuickAccessDataViewModel DownloadItem = new QuickAccessDataViewModel();
                DownloadItem.Uid = GrobalInfo.QaDlGUID;
                DownloadItem.Name = Properties.Resources.lblDownload;
                DownloadItem.ImagePath = "image/qa_dl_256px.png";
                DownloadItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QADlImage");
                DownloadItem.Command = "ClickItem('ssbp:download');";
                DownloadItem.IsBoomarkLink = false;
                DownloadItem.Visible = true;

                qalist.QuickAccessDataList.Add(DownloadItem);
            }

            // Companion-app tiles are added only when the app object exists and its Visible is
            // Visibility.Visible.
            if (SecureDesktopApp != null && SecureDesktopApp.Visible == Visibility.Visible)
            {
                QuickAccessDataViewModel SSdtItem = new QuickAccessDataViewModel();
                SSdtItem.Uid = GrobalInfo.QaSsdGUID;
                SSdtItem.Name = "SecureDesktop";
                SSdtItem.ImagePath = "image/qa_ssd_256px.png";
                SSdtItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QASsdImage");
                SSdtItem.Command = "ClickItem('ssbp:ssd');";
                SSdtItem.IsBoomarkLink = false;
                SSdtItem.Visible = true;

                qalist.QuickAccessDataList.Add(SSdtItem);
            }

            if (SecureFileApp != null && SecureFileApp.Visible == Visibility.Visible)
            {
                QuickAccessDataViewModel SSfItem = new QuickAccessDataViewModel();
                SSfItem.Uid = GrobalInfo.QaSsfGUID;
                SSfItem.Name = "SecureFile";
                SSfItem.ImagePath = "image/qa_ssf_256px.png";
                SSfItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QASsfImage");
                // The first DataList entry supplies the Host used as this tile's Command, so a
                // visible SecureFile app must have at least one entry or indexing throws here.
                SSfItem.Command = SecureFileApp.DataList[0].Host;
                // Marking it as a bookmark link sends it through the SecureFile/SecureMail branch
                // of SetQuickAccessItems rather than the built-in branch.
                SSfItem.IsBoomarkLink = true;
                SSfItem.Visible = true;

                qalist.QuickAccessDataList.Add(SSfItem);
            }

            if (SecureMailApp != null && SecureMailApp.Visible == Visibility.Visible)
            {
                QuickAccessDataViewModel SSmItem = new QuickAccessDataViewModel();
                SSmItem.Uid = GrobalInfo.QaSsmGUID;
                SSmItem.Name = "SecureMail";
                SSmItem.ImagePath = "image/qa_ssm_256px.png";
                SSmItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QASsmImage");
                SSmItem.Command = SecureMailApp.DataList[0].Host;
                SSmItem.IsBoomarkLink = true;
                SSmItem.Visible = true;

                qalist.QuickAccessDataList.Add(SSmItem);
            }

            // The browser-auth tile needs a successful auth plus at least one bookmark. The
            // sub-code tile below needs only the successful auth. The tiles are drawn in the order
            // they are added here.
            if (IsSmartOnAuthSuccess && this.SmartOnBookmarkData != null && this.SmartOnBookmarkData.Count > 0)
            {
                QuickAccessDataViewModel BrAuthItem = new QuickAccessDataViewModel();
                BrAuthItem.Uid = GrobalInfo.QaBrowserAuthGUID;
                BrAuthItem.Name = Properties.Resources.miBrowserAuth;
                BrAuthItem.ImagePath = "image/qa_smarton_256px.png";
                BrAuthItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QABrowserAuthImage");
                BrAuthItem.Command = "ClickItem('ssbp:brauth');";
                BrAuthItem.IsBoomarkLink = false;
                BrAuthItem.Visible = true;

                qalist.QuickAccessDataList.Add(BrAuthItem);
            }

            if (IsSmartOnAuthSuccess)
            {
                QuickAccessDataViewModel BrCodeItem = new QuickAccessDataViewModel();
                BrCodeItem.Uid = GrobalInfo.QaSubcodeGUID;
                BrCodeItem.Name = Properties.Resources.miSubCode;
                BrCodeItem.ImagePath = "image/qa_smarton-code_256px.png";
                BrCodeItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QASubcodeImage");
                BrCodeItem.Command = "ClickItem('ssbp:subcode');";
                BrCodeItem.IsBoomarkLink = false;
                BrCodeItem.Visible = true;

                qalist.QuickAccessDataList.Add(BrCodeItem);
            }
        }

        /// <summary>
        /// クイックアクセスデータを保存する
        /// </summary>
        private void SaveQuickAccessData()
        {
            // With the user info service enabled, neither the XML file nor the local bookmark
            // cleanup below is written.
            if (GrobalInfo.UserInfoServiceEnabled)
            {
                return;
            }

            try
            {
                // FileMode.Create creates the file or truncates an existing one, so a failed write
                // can leave a partial file.
                using (var fs = new FileStream(this.QuickAccessDataFilePath, FileMode.Create))
                using (var sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                    // writing the default xsi/xsd namespace declarations on the root element.
                    xmlns.Add(String.Empty, String.Empty);

                    XmlSerializer serializer = new XmlSerializer(typeof(QuickAccessDataListClass));
                    // The save time is stamped on the in-memory list before serializing, so the
                    // file and QaDataList carry the same UpdateDate.
                    this.QaDataList.UpdateDate = DateTime.Now;
                    serializer.Serialize(sw, this.QaDataList, xmlns);
                    sw.Flush();
                    sw.Close();
                }
                // 他のウィンドウにクイックアクセスファイルを読み直させる
                SysUtil.NotifySameExeMainWindows((uint)SSBProUserDataMsgs.WM_APP_LOCAL_QA_UPDATE);
            }
            catch (Exception ex)
            {
                // On any failure the partly written file is deleted and the error is logged.
                // QaDataList in memory is left unchanged.
                if (File.Exists(this.QuickAccessDataFilePath))
                {
                    File.Delete(this.QuickAccessDataFilePath);
                }
                this.logger.WriteErrorLog(ex.Message);
                this.logger.WriteErrorLog(ex.StackTrace);
            }

            try
            {
                // This second try runs even when the save above failed. If a local bookmark file
                // exists while private bookmarks are disallowed, every node's quick-access flag
                // and uid are cleared and the bookmarks are saved again.
                if (File.Exists(this.LocalBookmarkFilePath) && !GrobalInfo.AllowPrivateBookmark)
                {
                    var bkData = CreateLoalBookmarkData();
                    if (bkData != null && bkData.Nodes.Count > 0)
                    {
                        ClearQaPersonalBookmarkVisible(bkData.Nodes);
                        SaveLocalBookmark(bkData);
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.WriteErrorLog(ex.Message);
                this.logger.WriteErrorLog(ex.StackTrace);
            }
        }
        /// <summary>
        /// クイックアクセス一覧を表示する
        /// </summary>
        private void SetQuickAccessItems(BrowserControl br)
        {
            // The top-level page has no back navigation, so the folder history is dropped.
            this.QaBackStack.Clear();

            // The loop runs ten times (i = 0, 10, … 90). Each pass sleeps 10 ms and pumps pending
            // messages, about 100 ms in all, before any script is sent.
            for (var i = 0; i < 100;i += 10)
            {
                Thread.Sleep(10);
                DoEvents();
            }

            // These three calls reset the page: they remove all tiles, hide the back button and
            // blank the title.
            string[] dataarray = { @"RemoveItem()" };
            br.InvokScript(dataarray);

            dataarray = new string[] { @"SetBackButtonVisibel(false)" };
            br.InvokScript(dataarray);

            dataarray = new string[] { @"SetPageTitle("""")" };
            br.InvokScript(dataarray);

            // Reconciles the SecureDesktop entry in the saved list, looking it up by the settings
            // GUID. A missing entry is appended hidden (Visible = false) when the app is visible.
            // An existing entry is removed when the app is absent or not visible.
            var ssdItem = this.QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == FenvaNia.Properties.Settings.Default.QaSsdGUID);
            if (ssdItem == null)
            {
                if (SecureDesktopApp != null && SecureDesktopApp.Visible == Visibility.Visible)
                {
                    QuickAccessDataViewModel SSdtItem = new QuickAccessDataViewModel();
                    SSdtItem.Uid = GrobalInfo.QaSsdGUID;
                    SSdtItem.Name = "SecureDesktop";
                    SSdtItem.ImagePath = "image/qa_ssd_256px.png";
                    SSdtItem.ImageData = (BitmapImage)((FrameworkElement)this.View).TryFindResource("QASsdImage");
                    SSdtItem.Command = "ClickItem('ssbp:ssd');";
                    SSdtItem.IsBoomarkLink = false;
                    SSdtItem.Visible = false;

                    this.QaDataList.QuickAccessDataList.Add(SSdtItem);
                }
            }
            else if (SecureDesktopApp == null || SecureDesktopApp.Visible != Visibility.Visible)
            {
                this.QaDataList.QuickAccessDataList.Remove(ssdItem);
            }

            // Each visible entry produces exactly one AddItem call. The arguments are name,
            // command, image, icon path, a bookmark flag, uid and the edit permission, which is
            // lower-cased to "true" or "false".
            foreach (var item in this.QaDataList.QuickAccessDataList)
            {
                if (item.Visible)
                {
                    string[] cmdarray = null;

                    // Built-in tiles pass the name unescaped and null as the icon path.
                    if (!item.IsBoomarkLink)
                    {

                        cmdarray = new string[] { string.Format(@"AddItem(""{0}"", ""{1}"", ""{2}"", null, false, ""{3}"", ""{4}"")", item.Name, EscapeScriptString(item.Command), item.ImagePath, item.Uid, GrobalInfo.AllowEditQuickAccess.ToString().ToLower()) };
                    }
                    else if (item.ImagePath == "image/qa_folder_256px.png")
                    {
                        cmdarray = new string[] { string.Format(@"AddItem(""{0}"", ""{1}"", ""{2}"", """", false, ""{3}"", ""{4}"")", item.Name.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\""), EscapeScriptString(item.Command), item.ImagePath, item.Uid, GrobalInfo.AllowEditQuickAccess.ToString().ToLower()) };
                    }
                    else if (item.Uid == FenvaNia.Properties.Settings.Default.QaSsfGUID || item.Uid == FenvaNia.Properties.Settings.Default.QaSsmGUID)
                    {
                        cmdarray = new string[] { string.Format(@"AddItem(""{0}"", ""{1}"", ""{2}"", null, true, ""{3}"", ""{4}"")", item.Name, EscapeScriptString(item.Command), item.ImagePath, item.Uid, GrobalInfo.AllowEditQuickAccess.ToString().ToLower()) };
                    }
                    else
                    {
                        string iconfilepath = null;
                        string touchiconfilepath = null;

                        // When a bookmark has no ImagePath, an icon file matching its URL is
                        // looked for in the touch-icon folder first, then in the favicon folder.
                        // The result is written back into item.ImagePath, so the next save keeps
                        // it.
                        if (String.IsNullOrEmpty(item.ImagePath))
                        {
                            string filepath = "";
                            if (SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, item.Command, out filepath))
                            {
                                item.ImagePath = "../touchicon/" + Path.GetFileName(filepath);
                            }
                            else if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, item.Command, out filepath))
                            {
                                item.ImagePath = "../favicon/" + Path.GetFileName(filepath);
                            }
                            else
                            {
                                item.ImagePath = null;
                            }
                        }
                        
                        // Only the file name part of ImagePath is checked on disk, and a touch
                        // icon wins over a favicon. For example, "../favicon/x.png" becomes
                        // "../touchicon/x.png" if x.png exists in TouchIconDirPath. It stays
                        // unchanged if it exists only in FaviconDirPath, and becomes null if it
                        // exists in neither.
                        if (!String.IsNullOrEmpty(item.ImagePath))
                        {
                            string[] filenames = item.ImagePath.Split('/');
                            iconfilepath = Path.Combine(GrobalInfo.FaviconDirPath, filenames[filenames.Length - 1]);
                            touchiconfilepath = Path.Combine(GrobalInfo.TouchIconDirPath, filenames[filenames.Length - 1]);

                            if (File.Exists(touchiconfilepath))
                            {
                                iconfilepath = "../touchicon/" + filenames[filenames.Length - 1];
                            }
                            else if (!File.Exists(iconfilepath))
                            {
                                iconfilepath = null;
                            }
                            else
                            {
                                iconfilepath = item.ImagePath;
                            }
                        }

  

                        // A null iconfilepath is formatted by string.Format as an empty string, so
                        // the page receives "". The third argument is always the default bookmark
                        // image.
                        cmdarray = new string[] { string.Format(@"AddItem(""{0}"", ""{1}"", ""image/qa_default_bm_256px.png"", ""{2}"", true, ""{3}"", ""{4}"")", item.Name.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\""), EscapeScriptString(item.Command), iconfilepath, item.Uid, GrobalInfo.AllowEditQuickAccess.ToString().ToLower()) };
                    }

                    br.InvokScript(cmdarray);

                }
            }
            // The customize tile is added last, after every list entry, and only when editing is
            // allowed.
            if (GrobalInfo.AllowEditQuickAccess)
            {
                var cmdarray = new string[] { string.Format(@"AddItem(""{0}"", ""ClickItem('ssbp:customize');"", ""image/qa_custom_256px.png"", null, false, null, ""true"")", Properties.Resources.lblCustom) };
                br.InvokScript(cmdarray);
            }

            // SetCurrentPage('') is sent last, after every tile has been added.
            var cmdarray2 = new string[] { @"SetCurrentPage('')" };
            br.InvokScript(cmdarray2);
        }

        /// <summary>
        /// クイックアクセスにディレクトリ内のブックマークを表示する
        /// </summary>
        private void SetQuickAccessBookmarkDir(BrowserControl br, TreeDataViewModel parent)
        {
            // A folder page clears the tiles and shows the back button with the parent folder's
            // uid. The uid is "" when the folder has no parent. The title is escaped like tile
            // names.
            string[] dataarray = { @"RemoveItem()" };
            br.InvokScript(dataarray);
            dataarray = new string[] { string.Format(@"SetBackButtonVisibel(true, ""{0}"")", parent.Parent == null ? "" : parent.Parent.ItemUid) };
            br.InvokScript(dataarray);
            dataarray = new string[] { string.Format(@"SetPageTitle(""{0}"")", parent.ItemTitle.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\"")) };
            br.InvokScript(dataarray);

            // Only direct children are drawn. isAddSubDir false keeps subfolders as single tiles,
            // and isForceVisible true ignores each node's quick-access flag.
            foreach (var item in parent.Nodes)
            {
                RecursiveDataToQuickAccess(br, item, false, true);
            }
        }

        /// <summary>
        /// クイックアクセス専用のスクリプトを呼び出しする
        /// </summary>
        /// <param name="br">スクリプトを呼び出すコントロール</param>
        /// <param name="data">対象のディレクトリ</param>
        /// <param name="isAddSubDir">サブディレクトリも呼び出すか</param>
        /// <param name="isForceVisible">頻度見に関係なく呼び出すか</param>
        private void RecursiveDataToQuickAccess(BrowserControl br, TreeDataViewModel data, bool isAddSubDir, bool isForceVisible)
        {
            // A disabled node is skipped along with its whole subtree.
            if (data.IsEnabled == false)
            {
                return;
            }

            if (data.IsDirectory)
            {
                // A folder tile's command opens ssbp:dir/ plus its uid. The uid is inserted
                // unescaped both there and as the tile uid, and editing is always passed as
                // "false".
                if (isForceVisible || data.IsShowQuickAccess)
                {
                    string[] cmdarray = { String.Format(@"AddItem(""{0}"", ""ClickItem('ssbp:dir/{1}');"", ""image/qa_folder_256px.png"", """", false, ""{2}"", ""false"")", data.ItemTitle.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\""), data.ItemUid, data.ItemUid) };
                    br.InvokScript(cmdarray);
                }

                // Recursion happens only when asked, and both flags pass down unchanged, so a call
                // with isAddSubDir true emits the whole enabled subtree in depth-first order.
                if (isAddSubDir)
                {
                    foreach (var item in data.Nodes)
                    {
                        RecursiveDataToQuickAccess(br, item, isAddSubDir, isForceVisible);
                    }
                }
            }
            else
            {
                // A bookmark leaf looks for its icon in the touch-icon folder first, then the
                // favicon folder. A null result is formatted as "".
                if (isForceVisible || data.IsShowQuickAccess)
                {
                    string filepath = "";

                    if (SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, data.ItemUrl, out filepath))
                    {
                        filepath = "../touchicon/" + System.IO.Path.GetFileName(filepath);
                    }
                    else
                    {
                        filepath = "";
                        if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out filepath))
                        {
                            filepath = "../favicon/" + System.IO.Path.GetFileName(filepath);
                        }
                        else
                        {
                            filepath = null;
                        }
                    }

                    string[] cmdarray = { String.Format(@"AddItem(""{0}"", ""{1}"", ""image/qa_default_bm_256px.png"", ""{2}"", true, ""{3}"", ""false"")", data.ItemTitle.Replace("\\", Convert.ToChar(Convert.ToInt32("00A5", 16)).ToString()).Replace("\"", "\\\""), EscapeScriptString(data.ItemUrl), filepath, data.ItemUid) };
                    br.InvokScript(cmdarray);
                }
            }

        }

        /// <summary>
        /// スクリプトの文字列リテラル用にエスケープする
        /// </summary>
        private static string EscapeScriptString(string value)
        {
            // Null is returned unchanged, and string.Format then renders it as an empty argument.
            if (value == null)
            {
                return null;
            }

            // Backslashes are doubled first so that the backslashes added by the later
            // replacements are not doubled again. For example, C:\x"y becomes C:\\x\"y. CR, LF,
            // U+2028 and U+2029 are escaped because they would end a script string literal.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }

        /// <summary>
        /// クイックアクセスフラグをクリアする
        /// </summary>
        private void ClearQaPersonalBookmarkVisible(ObservableCollection<TreeDataViewModel> nodes)
        {
            // Every node at every depth loses its quick-access flag and its uid, and folders are
            // walked recursively.
            foreach (var item in nodes)
            {
                item.IsShowQuickAccess = false;
                item.ItemUid = null;

                if (item.IsDirectory)
                {
                    ClearQaPersonalBookmarkVisible(item.Nodes);
                }
            }
        }

        /// <summary>
        /// ローカルブックマークが非表示に変わった場合、クイックアクセスから削除する
        /// </summary>
        private void RemoveQaPersonalBookmarkData(ObservableCollection<TreeDataViewModel> nodes)
        {

            // For each node at every depth, the first list entry whose Uid matches the node's
            // ItemUid ignoring case is removed. At most one entry is removed per node.
            foreach (var item in nodes)
            {
                var qaitem = this.QaDataList.QuickAccessDataList.FirstOrDefault(p => String.Compare(p.Uid, item.ItemUid, true) == 0);
                if (qaitem != null && this.QaDataList.QuickAccessDataList.Contains(qaitem))
                {
                    this.QaDataList.QuickAccessDataList.Remove(qaitem);
                }

                if (item.IsDirectory)
                {
                    RemoveQaPersonalBookmarkData(item.Nodes);
                }
            }
        }


    }
}
