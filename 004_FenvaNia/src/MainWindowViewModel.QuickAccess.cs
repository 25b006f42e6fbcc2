/*
 * Manages the quick-access page and its bookmarks for the main window. It closes a stray Find
 * dialog owned by this window, and runs the quick-access customize dialog. When that dialog is
 * confirmed, it copies the edited entries back, rebuilds the personal bookmark tree and saves the
 * results. Helpers load favicon images for entries, search the bookmark tree by uid, and test
 * whether a node lies under the bar folder. CreateQuickAccess rewrites the page's HTML, CSS,
 * script and images from embedded resources while holding an inter-process lease.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Windows.Media.Imaging;
using SecureBrowserUserControl;
using WpfCommonLib;
using FenvaNia.Properties;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// Looks for a top-level dialog-class window ("#32770") by its title and posts a close to
        /// it only when its parent or owner is this main window, so a Find dialog belonging to
        /// another window is left alone.
        /// </summary>
        private void CheckSerchDialogOpened()
        {
            // The title must match the UI language exactly. A culture of "ja-JP" or neutral "ja"
            // uses the Japanese title, and every other culture, including other Japanese-region
            // variants, uses "Find".
            string window_name = "Find";
            if ( CultureInfo.CurrentUICulture.ToString() == "ja-JP" || CultureInfo.CurrentUICulture.ToString() == "ja")
            {
                window_name = "検索";
            }
            try
            {
                // A zero parent handle makes FindWindowEx search top-level windows. Only the first
                // window matching both class and title is examined, so a second matching dialog is
                // not reached.
                IntPtr ptr = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "#32770", window_name);
                if (ptr != IntPtr.Zero)
                {
                    IntPtr obj = GetParent(ptr);
                    if (obj != IntPtr.Zero)
                    {
                        // View may be null before the window is attached, and then nothing is
                        // closed.
                        if ( View != null && obj == View.WindowHandle)
                        {
                            // WM_SYSCOMMAND with SC_CLOSE asks the dialog to close
                            // as if the user chose Close. PostMessage does not wait, so the dialog
                            // may still exist when this method returns.
                            PostMessage(ptr, WM_SYSCOMMAND, SC_CLOSE, 0);
                        }
                    }
                }
            } 
            catch (Exception ex)
            {
                // Failures are only logged, so the caller continues whether or not the dialog was
                // found or closed.
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// クイックアクセスカスタマイズ画面
        /// </summary>
        private void ShowQaCustomizeWindow()
        {
            // Runs the customize dialog modally and applies its edits only when it reports a true
            // result. Any other result leaves the quick-access list and bookmarks unchanged, but
            // QuickAccessCustomizeDlg is still cleared at the end.
            logger.WriteInfoLog("ShowQaCustomizeWindow");
            foreach (QuickAccessDataViewModel data in QaDataList.QuickAccessDataList)
            {
                // Favicons are loaded only for bookmark-link entries that are neither of the two
                // special app entries (SSM/SSF uids) nor commands containing "ssbp:dir". Those
                // excluded entries keep whatever ImageData they already had.
                if (data.IsBoomarkLink == true && data.Uid != GrobalInfo.QaSsmGUID && data.Uid != GrobalInfo.QaSsfGUID && !data.Command.Contains("ssbp:dir"))  // in set bookmark data 
                {
                    SetQaImageData(data);
                }
            }
            // The default list is handled separately, and only entries flagged both as bookmark
            // links and as default bookmarks get their image loaded.
            foreach (QuickAccessDataViewModel data in m_DefaultQaDataList.QuickAccessDataList)
            {
                if (data.IsBoomarkLink == true && data.IsDefaultBoomark == true)  // in set default bookmark data
                {
                    SetQaImageData(data);
                }
            }
            // Trace mode dumps both lists before the dialog opens, giving a record of the state
            // the dialog starts from.
            if (GrobalInfo.IsTraceMode)
            {
                // トレースログに表示
                logger.WriteInfoLog("-------------------QuickAccessDataList-------------------");
                foreach (QuickAccessDataViewModel data in QaDataList.QuickAccessDataList)
                {
                    logger.WriteInfoLog(string.Format("name:{0} order:{1} id:{2} visible:{3}", data.Name, data.Order, data.Uid, data.Visible.ToString()));
                }
                logger.WriteInfoLog("-------------------QuickAccessDataList-------------------");
                logger.WriteInfoLog("-------------------DefaultQuickAccessDataList-------------------");
                foreach (QuickAccessDataViewModel data in m_DefaultQaDataList.QuickAccessDataList)
                {
                    logger.WriteInfoLog(string.Format("name:{0} order:{1} id:{2} visible:{3}", data.Name, data.Order, data.Uid, data.Visible.ToString()));
                }
                logger.WriteInfoLog("-------------------DefaultQuickAccessDataList-------------------");
            }
            QuickAccessCustomizeDlg = new QuickAccessCustomizeDialog();
            QuickAccessCustomizeDlg.Owner = View;
            // The dialog's view model gets the live quick-access collection through its
            // constructor. The result is later read back from viewModel.QuickAccessDataList.
            QuickAccessCustomizeViewModel viewModel = new QuickAccessCustomizeViewModel(QaDataList.QuickAccessDataList);
            viewModel.View = QuickAccessCustomizeDlg;
            viewModel.SetDefaultQaDataList(m_DefaultQaDataList.QuickAccessDataList);  // デフォルトブックマークリスト
            viewModel.PortalUrl = PortalUrl;
            // Only the first DataList entry's Host is used for each app, and the URL is left unset
            // when the app object is null or has no entries.
            if (SecureFileApp != null && SecureFileApp.DataList.Count > 0)
            {
                viewModel.SsfUrl = SecureFileApp.DataList[0].Host; // アプリコントロールに指定されているURLをセット
            }
            if (SecureMailApp != null && SecureMailApp.DataList.Count > 0)
            {
                viewModel.SsmUrl = SecureMailApp.DataList[0].Host; // ホーム画面ボタンにアプリコントロールに指定されているURLをセット
            }
            // DataContext is set before the bookmark data is loaded into the view model, so
            // bindings are already attached when SetBookmrkData fills it.
            QuickAccessCustomizeDlg.DataContext = viewModel;
            // The user data is stamped with the current time when the dialog opens, not when it
            // closes.
            SSGUserData userData = CreateSSGUserData(DateTime.Now);
            viewModel.SetBookmrkData(LocalBookmarkFilePath, userData);

            // ダイアログを開く
            QuickAccessCustomizeDlg.ShowDialog();

            // Reached only after the modal ShowDialog returns.
            if (QuickAccessCustomizeDlg != null && QuickAccessCustomizeDlg.WindowResult == true)
            {
                // クイックアクセス（ブックマーク除く）
                QaDataList.QuickAccessDataList.Clear();
                foreach (QuickAccessDataViewModel data in viewModel.QuickAccessDataList)
                {
                    QaDataList.QuickAccessDataList.Add(data);
                }
                // Bookmark handling runs only when a personal root exists, and element 0 is
                // treated as that root.
                if (PersonalBookmarkData.Count > 0)
                {
                    // The bar folder node is captured before the root's children are replaced.
                    // Without this it would be lost when the tree is rebuilt below.
                    TreeDataViewModel barDir = PersonalBookmarkData[0].Nodes.FirstOrDefault(p => p.ItemUid == GrobalInfo.QaBarGUID);
                    // The edited bookmark list from the dialog becomes the root's children, and
                    // the whole tree is written out before being rebuilt.
                    PersonalBookmarkData[0].Nodes = viewModel.BookmarkDataList;
                    // ブックマーク全体を保存
                    SaveLocalBookmark(null, true);
                    // ブックマーク情報登録後ツリーデータ再作成
                    PersonalBookmarkData.Clear();
                    TreeDataViewModel model;
                    // When the user info service is enabled, the tree is rebuilt from a policy
                    // object built from the edited list. Otherwise it is reloaded through
                    // CreateLoalBookmarkData.
                    if (GrobalInfo.UserInfoServiceEnabled == true)
                    {
                        WpfCommonLib.SSGPolicy.CommonBookmark.Item[] policylist = CreateUserDataBookmarkPolicy(viewModel.BookmarkDataList);
                        var policy = new WpfCommonLib.SSGPolicy.CommonBookmark();
                        policy.item = policylist;
                        model = CreateServerBookmarkData(policy, BookmarkKind.PRIVATE);
                    }
                    else
                    {
                        model = CreateLoalBookmarkData();
                    }
                    PersonalBookmarkData.Add(model);
                    // The preserved bar folder goes back at the front. If the rebuilt tree already
                    // contains a bar node, element 0 is overwritten with the preserved one.
                    // Otherwise the preserved node is inserted at index 0 and everything shifts
                    // down by one.
                    if (barDir != null)
                    {
                        TreeDataViewModel fav = model.Nodes.FirstOrDefault(p => p.ItemUid == GrobalInfo.QaBarGUID);
                        if (fav != null)
                        {
                            model.Nodes[0] = barDir;
                        }
                        else
                        {
                            model.Nodes.Insert(0, barDir);
                        }
                    }
                }
                // クイックアクセス情報保存
                SaveQuickAccessData();
                // index.html,css保存のためブックマーク情報全体保存
                SaveLocalBookmark(null, true);
                // ユーザー設定保存
                if (GrobalInfo.UserInfoServiceEnabled == true)
                {
                    // The edit time is truncated to whole seconds (for example 10:15:30.874
                    // becomes 10:15:30) before the user data save is checked.
                    EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                    CheckSaveUserData(true, true, true, true);
                }
                // The active app host is refreshed only when a tab item is selected.
                if (SelectedItem != null)
                {
                    ActiveAppHost.GoRefresh();
                }
            }
            // The dialog reference is dropped on both the confirmed and the cancelled path.
            QuickAccessCustomizeDlg = null;
        }

        /// <summary>
        /// Resolves an entry's image by file name alone. The last '/' segment of ImagePath is
        /// looked up in the favicon directory, so "images/ab/site.png" becomes
        /// FaviconDirPath\site.png.
        /// </summary>
        private void SetQaImageData( QuickAccessDataViewModel data)
        {
            var path = "";
            // With an empty or null ImagePath the path stays "", File.Exists returns false, and
            // the entry's ImageData is left unchanged.
            if (!string.IsNullOrEmpty(data.ImagePath))
            {
                string[] values = data.ImagePath.Split('/');
                path = System.IO.Path.Combine(GrobalInfo.FaviconDirPath, values[values.Length - 1]);
            }
            // A missing file also leaves ImageData as it was. Only a failure while reading or
            // decoding an existing file falls back to DefaultFaviconImage.
            if (System.IO.File.Exists(path))
            {
                try
                {
                    using (FileStream stm = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        // The file is copied into memory and closed before decoding, so the bitmap
                        // does not keep the favicon file open.
                        byte[] bytes = new byte[stm.Length];
                        stm.Read(bytes, 0, bytes.Length);
                        stm.Close();
                        MemoryStream ms = new MemoryStream(bytes);
                        BitmapImage bmp = new BitmapImage();
                        bmp.BeginInit();
                        // OnLoad makes EndInit decode the whole image at once, so the bitmap does
                        // not depend on the memory stream afterwards.
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.CreateOptions = BitmapCreateOptions.None;
                        bmp.StreamSource = ms;
                        bmp.EndInit();
                        // Freezing makes the bitmap read-only, and it can then be used from
                        // threads other than the one that created it.
                        bmp.Freeze();
                        data.ImageData = bmp;
                    }
                }
                catch
                {
                    data.ImageData = DefaultFaviconImage;
                }
            }
        }

        /// <summary>
        /// Depth-first search for a directory whose uid matches, ignoring case. A non-directory
        /// source returns null at once, and only directory children are descended into. The first
        /// match in child order wins.
        /// </summary>
        private TreeDataViewModel SearchBookmarkDir(TreeDataViewModel source, string uid)
        {
            TreeDataViewModel targetObj = null;
            if (source.IsDirectory)
            {
                // The source itself can be the result, so searching from a folder for its own uid
                // returns that folder.
                if (String.Compare(source.ItemUid, uid, true) == 0)
                {
                    targetObj = source;
                    return targetObj;
                }
                foreach (TreeDataViewModel data in source.Nodes)
                {
                    if (data.IsDirectory)
                    {
                        TreeDataViewModel obj =  SearchBookmarkDir(data, uid);
                        if ( obj != null)
                        {
                            targetObj = obj;
                            break;
                        }
                    }
                }
            }
            return targetObj;
        }

        /// <summary>
        /// Like SearchBookmarkDir but matches any node, file or folder. Each child is compared
        /// before its own subtree is searched, and the walk goes depth-first, so a match deep under
        /// an earlier child beats a direct match on a later sibling.
        /// </summary>
        private TreeDataViewModel SearchBookmarkItem(TreeDataViewModel source, string uid)
        {
            TreeDataViewModel targetObj = null;
            if (String.Compare(source.ItemUid, uid, true) == 0)
            {
                targetObj = source;
                return targetObj;
            }
            if (source.IsDirectory)
            {
                foreach (TreeDataViewModel data in source.Nodes)
                {
                    // Comparison ignores case, the same as the directory search.
                    if (String.Compare(data.ItemUid, uid, true) == 0)
                    {
                        targetObj = data;
                        return targetObj;
                    }
                    else
                    {
                        if (data.IsDirectory)
                        {
                            TreeDataViewModel obj = SearchBookmarkItem(data, uid);
                            if (obj != null)
                            {
                                targetObj = obj;
                                break;
                            }
                        }
                    }
                }
            }
            return targetObj;
        }

        /// <summary>
        /// Walks up the Parent chain and returns true when this node or an ancestor is the bar
        /// folder. A node with no parent returns false before its uid is checked, so the root
        /// itself never counts. For an item inside the bar folder directly under the root, the item
        /// fails, its parent matches and has a parent, so the result is true.
        /// </summary>
        private bool CheckTopParentIsBar(TreeDataViewModel data)
        {
            if (data.Parent == null)
                return false;
            // Unlike the search helpers, this uses exact, case-sensitive string equality.
            if (data.ItemUid == GrobalInfo.QaBarGUID)
                return true;
            else
                return CheckTopParentIsBar(data.Parent);
        }

        /// <summary>
        /// クイックアクセスページ作成
        /// </summary>
        private void CreateQuickAccess()
        {
            // The lease is held for the whole delete-and-rewrite sequence and released when the
            // using block disposes it, including when an exception escapes.
            using (IpcFileLock.LockLease lease = IpcFileLock.Acquire(GateNames.QATEMPLATE, 5000))
            {
                // Every old output is deleted first, including the whole image directory
                // recursively, so files left from earlier runs that are not rewritten below do not
                // survive.
                var filePath = Path.Combine(GrobalInfo.QuickAccessDirPath, "index.html");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                var styleFilePath = Path.Combine(GrobalInfo.QuickAccessDirPath, "tile.css");
                if (File.Exists(styleFilePath))
                {
                    File.Delete(styleFilePath);
                }
                var imageDirPath = Path.Combine(GrobalInfo.QuickAccessDirPath, "image");
                if (Directory.Exists(imageDirPath))
                {
                    Directory.Delete(imageDirPath, true);
                }
                var scriptFilePath = Path.Combine(GrobalInfo.QuickAccessDirPath, "draggable_grid-debug.js");
                if (File.Exists(scriptFilePath))
                {
                    File.Delete(scriptFilePath);
                }
                // Failures while deleting or writing the HTML, CSS or script are not caught here
                // and propagate to the caller, unlike the image writes below.
                string indexHtml = Resources.index;
                // With append false the file is created or truncated, and this StreamWriter
                // overload writes UTF-8 without a byte-order mark.
                using (var writer = new StreamWriter(filePath, append: false))
                {
                    writer.Write(indexHtml);
                    writer.Flush();
                    writer.Close();
                }
                string tileCss = Resources.tile;
                using (var writer = new StreamWriter(styleFilePath, append: false))
                {
                    writer.Write(tileCss);
                    writer.Flush();
                    writer.Close();
                }
                // The image directory is recreated empty before the bitmaps are saved into it.
                Directory.CreateDirectory(imageDirPath);
                System.Drawing.Bitmap bitmap = null;
                // Each image is saved in its own try block, so a null or failing resource is
                // logged and the remaining images are still written.
                try
                {
                    bitmap = Resources.btn_back;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "btn_back.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[btn_back]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_custom_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_custom_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_custom]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_default_bm_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_default_bm_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_default_bm]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_dl_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_dl_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_dl]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_folder_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_folder_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_folder]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_home_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_home_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_home]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_my_folder_256px;
                    if (bitmap != null)
                    {
                        // The file name on disk uses a hyphen where the resource name has an
                        // underscore. Renaming either side changes which file appears in the image
                        // directory.
                        bitmap.Save(Path.Combine(imageDirPath, "qa_my-folder_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_my_folder]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_smarton_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_smarton_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_smarton]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_smarton_code_256px;
                    if (bitmap != null)
                    {
                        // This one is also hyphenated on disk ("smarton-code") while the resource
                        // uses underscores.
                        bitmap.Save(Path.Combine(imageDirPath, "qa_smarton-code_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_smarton_code]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_ssd_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_ssd_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_ssd]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_ssf_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_ssf_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_ssf]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    bitmap = Resources.qa_ssm_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "qa_ssm_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[qa_ssm]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
                try
                {
                    // The last image saved, and the only one without the "qa_" prefix.
                    bitmap = Resources.flag_256px;
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(imageDirPath, "flag_256px.png"));
                    }
                    else
                    {
                        logger.WriteErrorLog("Resources is null.[flag]");
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }

                // The script is written last and under the same lease, after all images, using the
                // file name recorded in scriptFilePath at the start.
                string javaScript = Resources.draggable_grid_debug;
                using (var writer = new StreamWriter(scriptFilePath, append: false))
                {
                    writer.Write(javaScript);
                    writer.Flush();
                    writer.Close();
                }
            }
        }

    }
}
