/*
 * Loads the main window's quick-access tile list from an XML file under ConnectSsgDirPath. If no
 * file exists and neither policy forces quick-access settings, it builds a starting list and saves
 * it instead. After deserialising, tiles whose Uid matches a built-in entry get their image,
 * command and usually their name reset from the running app's resources. Built-in tiles are then
 * added or removed to match the current flags: private bookmarks, downloads, the SecureDesktop,
 * SecureFile and SecureMail apps, and GrobalInfo.m_MarsPort. Bookmark tiles get a Type and an icon
 * from the favicon cache, or are dropped when editing quick access is not allowed. The result
 * stays in QaDataList, and the read branch never writes the QA file back.
 */
using Microsoft.Win32;
using SecureBrowserUserControl;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using WpfCommonLib;

namespace FenvaNia
{
    public partial class MainWindowViewModel : WpfCommonLib.ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// Holds the tile list. ReadQuickAccessFile replaces the whole object when deserialising
        /// succeeds, or fills the existing object through CreateQuickAccessInitData when no file
        /// exists. Every later step edits QuickAccessDataList in place.
        /// </summary>
        QuickAccessDataListClass QaDataList;
        /// <summary>
        /// Path of the local bookmark file. Its existence is checked before personal bookmark
        /// quick-access flags are cleared, which happens when private bookmarks are not allowed.
        /// </summary>
        string LocalBookmarkFilePath;
        /// <summary>
        /// Directory that holds the quick-access XML file. It must be set before
        /// ReadQuickAccessFile runs, because Path.Combine throws on a null argument.
        /// </summary>
        string ConnectSsgDirPath;
        /// <summary>
        /// Recomputed at the start of every ReadQuickAccessFile call from ConnectSsgDirPath and the
        /// QuickAccessDataFileName setting.
        /// </summary>
        string QuickAccessDataFilePath;
        /// <summary>
        /// Default policy. When no QA file exists, its quickaccess member is read with no null
        /// check on the policy itself, so this field must be assigned before ReadQuickAccessFile
        /// runs.
        /// </summary>
        SSGPolicy m_DefaultPolicy = null;
        /// <summary>
        /// Optional private policy profile. Null is accepted and means it forces nothing.
        /// </summary>
        SSGPrivatePolicy.Profile m_PrivatePolicy = null;
        /// <summary>
        /// Fallback tile icon. It is used whenever a bookmark's favicon cannot be found, opened or
        /// decoded, or when the tile's command does not parse as a URI.
        /// </summary>
        BitmapImage DefaultFaviconImage;
        /// <summary>
        /// Folder icon shared by the common bookmark tile and by bookmark tiles whose command is an
        /// in-app ClickItem action.
        /// </summary>
        BitmapImage DefaultDirImage;
        

        /// <summary>
        /// クイックアクセスのXMLファイルを読んで、
        /// クイックアクセスタイルの情報をリストに格納する
        /// </summary>
        private void ReadQuickAccessFile()
        {

            // Example: with ConnectSsgDirPath "C:\data" and a setting of "qa.xml", the path
            // becomes "C:\data\qa.xml".
            QuickAccessDataFilePath = Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.QuickAccessDataFileName);
            // With no saved file, a quick-access setting forced by the default or private policy
            // wins. The method returns without creating or saving anything.
            if (!File.Exists(QuickAccessDataFilePath))
            {
                //GPO or Private policyで強制されているものがあるならば、
                //それを反映させて終わる
                if (m_DefaultPolicy.quickaccess != null)
                {
                    //これだけで終わる
                    return;
                }
                // A missing private policy is skipped. The method ends early only when a profile
                // is present and its quickaccess value is set.
                if (m_PrivatePolicy != null)
                {
                    if (m_PrivatePolicy.quickaccess != null)
                    {
                        //これだけで終わる
                        return;
                    }
                }

                //クイックアクセス初期化データを作成
                logger.WriteInfoLog("Create init QA file.");
                // Fills the QaDataList object that is passed in. The field itself is not
                // reassigned in this branch, so it must already refer to a list.
                CreateQuickAccessInitData(QaDataList);
                // The first personal bookmark node is the root. Its quick-access flags are cleared
                // and saved so they match the freshly created tile list.
                if (PersonalBookmarkData.Count > 0)
                {
                    ClearShowQuickAccess(PersonalBookmarkData[0]);
                    SaveLocalBookmark();
                }
                // The QA file is written last. On the next call File.Exists succeeds and the read
                // branch runs instead of rebuilding the list.
                SaveQuickAccessData();
            }
            else
            {
                // This branch never writes the QA file. The adjusted list exists only in memory
                // when the method returns.
                logger.WriteInfoLog("Reade QA file.");
                // Any failure from here on is only logged. QaDataList may then hold a partly
                // adjusted list, or the value it had before if deserialising failed.
                try
                {
                    //XMLファイルを開く
                    using (FileStream fs = new FileStream(QuickAccessDataFilePath, FileMode.Open))
                    {
                        // Malformed XML makes Deserialize throw InvalidOperationException. The
                        // outer catch logs it, and QaDataList keeps its earlier value.
                        XmlSerializer serializer = new XmlSerializer(typeof(QuickAccessDataListClass));

                        // Replaces the whole list object, so every step below works on the
                        // deserialised instance.
                        QaDataList = (QuickAccessDataListClass)serializer.Deserialize(fs);
                    }

                    //HOME,ブックマーク、ダウンロード、辺りはここで落とせば良いかな。
                    //再度。ブックマークとダウンロードフォルダーのディレクトリ情報を更新する必要がある
                    foreach (QuickAccessDataViewModel item in QaDataList.QuickAccessDataList)
                    {
                        // Values stored in the file for built-in tiles are overwritten. Tile names
                        // then follow the current Properties.Resources strings, and commands stay
                        // the fixed ssbp actions whatever was saved.
                        if (item.Uid == GrobalInfo.QaHomeGUID)
                        {
                            // TryFindResource returns null when the key is missing, which leaves
                            // the tile with no image. A resource of another type makes the cast
                            // throw, and that ends the whole pass in the outer catch.
                            item.ImageData = (BitmapImage)View.TryFindResource("QAHomeImage");
                            item.Name = Properties.Resources.lblHome;
                            item.Command = "ClickItem('ssbp:home');";
                            // IsBoomarkLink false keeps these tiles out of the bookmark selections
                            // further down, which take only entries where it is true.
                            item.IsBoomarkLink = false;
                        }
                        else if (item.Uid == GrobalInfo.QaCmBkGUID)
                        {
                            // The common bookmark tile uses the shared DefaultDirImage, not a
                            // named resource.
                            item.ImageData = DefaultDirImage;
                            item.Name = Properties.Resources.sideCommonBookmark;
                            item.Command = "ClickItem('ssbp:common_bookmark');";
                            item.IsBoomarkLink = false;
                        }
                        else if (item.Uid == GrobalInfo.QaPsBkGUID)
                        {
                            item.ImageData = (BitmapImage)View.TryFindResource("PrivateDirImage");
                            item.Name = Properties.Resources.sideBookmark;
                            item.Command = "ClickItem('ssbp:personal_bookmark');";
                            item.IsBoomarkLink = false;
                        }
                        else if (item.Uid == GrobalInfo.QaDlGUID)
                        {
                            item.ImageData = (BitmapImage)View.TryFindResource("QADlImage");
                            item.Name = Properties.Resources.lblDownload;
                            item.Command = "ClickItem('ssbp:download');";
                            item.IsBoomarkLink = false;
                        }
                        else if (item.Uid == GrobalInfo.QaSsdGUID)
                        {
                            // Unlike most built-in tiles, the SecureDesktop tile keeps its saved
                            // Name and IsBoomarkLink. Only its image, image path and command are
                            // reset.
                            item.ImageData = (BitmapImage)View.TryFindResource("QASsdImage");
                            item.ImagePath = "image/qa_ssd_256px.png";
                            item.Command = "ClickItem('ssbp:ssd');";
                            item.IsBoomarkLink = false;
                        }
                        else if (item.Uid == GrobalInfo.QaSsfGUID)
                        {
                            // The SecureFile tile's command is refreshed to the app's first host
                            // only when the app exists and is visible; otherwise the saved command
                            // stays. Its Name and IsBoomarkLink also keep their saved values.
                            if (SecureFileApp != null)
                            {
                                if (SecureFileApp.Visible == Visibility.Visible)
                                {
                                    // DataList[0] assumes a visible app has at least one entry.
                                    item.Command = SecureFileApp.DataList[0].Host;
                                }
                            }
                            // The image is reset whether or not the app is visible. A hidden app's
                            // tile is removed further down in any case.
                            item.ImageData = (BitmapImage)View.TryFindResource("QASsfImage");
                            item.ImagePath = "image/qa_ssf_256px.png";
                        }
                        else if (item.Uid == GrobalInfo.QaSsmGUID)
                        {
                            // Same rule as SecureFile: the command follows SecureMailApp's first
                            // host only while the app is visible.
                            if (SecureMailApp != null)
                            {
                                if (SecureMailApp.Visible == Visibility.Visible)
                                {
                                    // As in the SecureFile case, DataList[0] needs at least one
                                    // entry while the app is visible.
                                    item.Command = SecureMailApp.DataList[0].Host;
                                }
                            }
                            item.ImageData = (BitmapImage)View.TryFindResource("QASsmImage");
                            item.ImagePath = "image/qa_ssm_256px.png";
                        }
                        else if (item.Uid == GrobalInfo.QaBrowserAuthGUID)
                        {
                            // The browser-authentication tile is reset here even if the port check
                            // further down removes it.
                            item.ImageData = (BitmapImage)View.TryFindResource("QABrowserAuthImage");
                            item.Name = Properties.Resources.miBrowserAuth;
                            item.Command = "ClickItem('ssbp:brauth');";
                            item.IsBoomarkLink = false;
                        }
                        else if (item.Uid == GrobalInfo.QaSubcodeGUID)
                        {
                            // The subcode tile is also reset first and may still be removed by the
                            // port check below.
                            item.ImageData = (BitmapImage)View.TryFindResource("QASubcodeImage");
                            item.Name = Properties.Resources.miSubCode;
                            item.Command = "ClickItem('ssbp:subcode');";
                            item.IsBoomarkLink = false;
                        }

                    }

                    //プライベートブックマークがなければ、クイックアクセスでは削除
                    QuickAccessDataViewModel item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaPsBkGUID);
                    // When private bookmarks are allowed, the private bookmark tile is ensured and
                    // personal bookmark tiles are given icons. Otherwise both are stripped, and
                    // the local bookmark file's quick-access flags are cleared.
                    if (GrobalInfo.AllowPrivateBookmark == true)
                    {
                        //プライベートブックマークの作成
                        if (item2 == null)
                        {
                            // The new tile is appended at the end of the list, after every tile
                            // loaded from the file.
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = Properties.Settings.Default.QaPsBkGUID;
                            qaItem.Name = Properties.Resources.sideBookmark;
                            qaItem.ImagePath = "image/qa_my-folder_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("PrivateDirImage");
                            qaItem.Command = "ClickItem('ssbp:personal_bookmark');";
                            qaItem.IsBoomarkLink = false;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }

                        //ローカルブックマークを取得して、プライベートブックマークと置き換える
                        List<QuickAccessDataViewModel> otherBookmark = QaDataList.QuickAccessDataList.FindAll(p => p.IsBoomarkLink == true && p.IsDefaultBoomark == false
                        && p.Uid != Properties.Settings.Default.QaHomeGUID && p.Uid != Properties.Settings.Default.QaSsfGUID && p.Uid != Properties.Settings.Default.QaSsmGUID);

                        // The selection leaves out the Home, SecureFile and SecureMail Uids. The
                        // SecureFile and SecureMail tiles are bookmark links, but they never get
                        // Type 1 or a favicon here.
                        if (otherBookmark != null && otherBookmark.Count > 0)
                        {
                            foreach (var p in otherBookmark)
                            {
                                // Type 1 marks tiles that come from personal bookmarks. Custom
                                // default bookmarks get Type 0 further down.
                                p.Type = 1; //ブックマーククリックでは削除しない場合は削除
                                // When editing quick access isn't allowed, these tiles are dropped
                                // instead of being given an icon.
                                if (GrobalInfo.AllowEditQuickAccess == true)
                                {
                                    // Commands starting with "ClickItem" are in-app actions, so
                                    // they get the folder image instead of a favicon.
                                    if (p.Command.StartsWith("ClickItem"))
                                    {
                                        // Any saved image is replaced by the folder icon for
                                        // in-app commands.
                                        p.ImageData = DefaultDirImage;
                                    }
                                    else
                                    {
                                        // bms is set either to the decoded favicon or to
                                        // DefaultFaviconImage before the cast below.
                                        BitmapSource bms;
                                        Uri uri = null;
                                        // With RelativeOrAbsolute, even a plain word such as "abc"
                                        // parses as a relative URI, so the favicon lookup usually
                                        // runs. Only a failed parse goes straight to
                                        // DefaultFaviconImage.
                                        if (Uri.TryCreate(p.Command, UriKind.RelativeOrAbsolute, out uri))
                                        {
                                            try
                                            {
                                                // iconPath is used only when the lookup below
                                                // returns true.
                                                string iconPath = "";
                                                // Looks for a cached favicon for the URL under
                                                // FaviconDirPath. Any miss or error falls back to
                                                // DefaultFaviconImage.
                                                if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, p.Command, out iconPath, true))
                                                {
                                                    // The inner catch covers open and decode errors for
                                                    // this one icon. The outer catch covers errors from
                                                    // the lookup itself.
                                                    try
                                                    {
                                                        //GCがアイコンファイルを掴みっぱなしになるのでメモリにファイルの中身を転写して回避
                                                        using (var iconfs = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                        {
                                                            // The buffer is sized to the whole file, so the
                                                            // image can be decoded from memory after the file is
                                                            // closed.
                                                            byte[] blob = new byte[iconfs.Length];
                                                            iconfs.Read(blob, 0, blob.Length);
                                                            // Closing before decoding releases the icon file
                                                            // while the tile still uses the image. The using
                                                            // block would also close it at its end.
                                                            iconfs.Close();
                                                            var ms = new MemoryStream(blob);
                                                            var bitmapImage = new BitmapImage();
                                                            bitmapImage.BeginInit();
                                                            // OnLoad decodes the full image during EndInit, so
                                                            // the image does not need the stream afterwards.
                                                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                                            bitmapImage.CreateOptions = BitmapCreateOptions.None;
                                                            bitmapImage.StreamSource = ms;
                                                            // EndInit throws when the bytes are not a decodable
                                                            // image, and the inner catch turns that into
                                                            // DefaultFaviconImage.
                                                            bitmapImage.EndInit();
                                                            // A frozen image is read-only and can be used from
                                                            // threads other than the one that created it.
                                                            bitmapImage.Freeze(); // ＵＩスレッドで必要。お好みで
                                                            bms = (BitmapSource)bitmapImage;
                                                        }

                                                    }
                                                    catch
                                                    {
                                                        // Any failure opening or decoding the icon falls
                                                        // back to the shared default image.
                                                        bms = DefaultFaviconImage;
                                                    }

                                                    // The cast needs bms to be a BitmapImage. Both the
                                                    // decoded image and DefaultFaviconImage are.
                                                    p.ImageData = (BitmapImage)bms;
                                                }
                                                else
                                                {
                                                    // No cached favicon exists for this command.
                                                    p.ImageData = DefaultFaviconImage;
                                                }
                                            }
                                            catch
                                            {
                                                // Errors from the favicon lookup itself also fall
                                                // back to the default image.
                                                p.ImageData = DefaultFaviconImage;
                                            }
                                        }
                                        else
                                        {
                                            // Commands that do not parse as a URI get the default
                                            // favicon.
                                            p.ImageData = DefaultFaviconImage;
                                        }
                                    }
                                }
                                else
                                {
                                    // Only the tile is removed from the quick-access list. The
                                    // bookmark it points at is left alone here.
                                    QaDataList.QuickAccessDataList.Remove(p);
                                }
                            }
                        }
                    }
                    else
                    {
                        //プライベートブックマークがあれば削除
                        if (item2 != null)
                        {
                            // The private bookmark tile is dropped whenever private bookmarks are
                            // disallowed, whatever the saved file held.
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }

                        // Without private bookmarks, every personal bookmark tile is removed too,
                        // using the same filter as above.
                        List<QuickAccessDataViewModel> otherBookmark = QaDataList.QuickAccessDataList.FindAll(p => p.IsBoomarkLink == true && p.IsDefaultBoomark == false
                        && p.Uid != Properties.Settings.Default.QaHomeGUID && p.Uid != Properties.Settings.Default.QaSsfGUID && p.Uid != Properties.Settings.Default.QaSsmGUID);

                        if (otherBookmark != null && otherBookmark.Count > 0)
                        {
                            foreach (var p in otherBookmark)
                            {
                                // Each item was found in this list by FindAll just above. The
                                // Contains check limits Remove to items still present.
                                if (QaDataList.QuickAccessDataList.Contains(p))
                                {
                                    QaDataList.QuickAccessDataList.Remove(p);
                                }
                            }
                        }

                        //プライベートブックマークがもし存在したら、ブックマーク対象ファイルを削除
                        if (File.Exists(LocalBookmarkFilePath))
                        {
                            ////ブックマークをから時は、これで空が取得される。
                            TreeDataViewModel localBookmarks = CreateLoalBookmarkData();

                            // The tree is saved only when it has at least one top-level node. A
                            // null or empty tree leaves the file as it was.
                            if (localBookmarks != null && localBookmarks.Nodes != null && localBookmarks.Nodes.Count > 0)
                            {
                                // Passes the top-level nodes to ClearQaPersonalBookmarkVisible,
                                // then saves that same changed tree object.
                                ClearQaPersonalBookmarkVisible(localBookmarks.Nodes);
                                SaveLocalBookmark(localBookmarks);
                            }
                        }
                    }

                    //HOMEは、いつ足しても一緒だにゃあ
                    item2 = null;
                    // From here on each built-in tile is added only if missing and removed when
                    // its condition fails. Running this again on the same list changes nothing.
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaHomeGUID);
                    // The Home tile is added whenever it is missing. No flag controls it.
                    if (item2 == null)
                    {
                        QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                        qaItem.Uid = GrobalInfo.QaHomeGUID;
                        qaItem.Name = Properties.Resources.lblHome;
                        qaItem.ImagePath = "image/qa_home_256px.png";
                        qaItem.ImageData = (BitmapImage)View.TryFindResource("QAHomeImage");
                        qaItem.Command = "ClickItem('ssbp:home');";
                        qaItem.IsBoomarkLink = false;
                        qaItem.Visible = true;

                        QaDataList.QuickAccessDataList.Add(qaItem);
                    }

                    //一般ブックマークは、いつ足しても一緒。ブックマークは消しても良いねお
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaCmBkGUID);
                    // The common bookmark tile is likewise restored whenever it is missing, with
                    // no flag controlling it.
                    if (item2 == null)
                    {
                        QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                        qaItem.Uid = GrobalInfo.QaCmBkGUID;
                        qaItem.Name = Properties.Resources.sideCommonBookmark;
                        qaItem.ImagePath = "image/qa_folder_256px.png";
                        qaItem.ImageData = DefaultDirImage;
                        qaItem.Command = "ClickItem('ssbp:common_bookmark');";
                        qaItem.IsBoomarkLink = false;
                        qaItem.Visible = true;

                        QaDataList.QuickAccessDataList.Add(qaItem);
                    }

                    //ダウンロード
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaDlGUID);
                    // The download tile is kept only while AllowFileDownload is false, and removed
                    // otherwise.
                    if (GrobalInfo.AllowFileDownload == false)
                    {
                        // The tile is added only if the saved list lacks it. An existing tile
                        // keeps its position in the list.
                        if (item2 == null)
                        {
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = Properties.Settings.Default.QaDlGUID;
                            qaItem.Name = Properties.Resources.lblDownload;
                            qaItem.ImagePath = "image/qa_dl_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("QADlImage");
                            qaItem.Command = "ClickItem('ssbp:download');";
                            qaItem.IsBoomarkLink = false;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }
                    }
                    else
                    {
                        if (item2 != null)
                        {
                            // Removes the download tile when AllowFileDownload is true.
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }
                    }

                    //ssd
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaSsdGUID);
                    // The SecureDesktop tile follows the visibility of SecureDesktopApp. A null
                    // app counts as hidden.
                    if (SecureDesktopApp != null && SecureDesktopApp.Visible == Visibility.Visible)
                    {
                        if (item2 == null)
                        {
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = Properties.Settings.Default.QaSsdGUID;
                            // The name here is a literal string, not a resource. A saved
                            // SecureDesktop tile keeps whatever Name the file held.
                            qaItem.Name = "SecureDesktop";
                            qaItem.ImagePath = "image/qa_ssd_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("QASsdImage");
                            qaItem.Command = "ClickItem('ssbp:ssd');";
                            qaItem.IsBoomarkLink = false;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }
                    }
                    else
                    {
                        if (item2 != null)
                        {
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }
                    }

                    //ssf
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaSsfGUID);
                    // Same visibility rule as SecureDesktop, applied to SecureFileApp. A null app
                    // counts as hidden.
                    if (SecureFileApp != null && SecureFileApp.Visible == Visibility.Visible)
                    {
                        if(item2 == null)
                        {
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = Properties.Settings.Default.QaSsfGUID;
                            qaItem.Name = "SecureFile";
                            qaItem.ImagePath = "image/qa_ssf_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("QASsfImage");
                            // The SecureFile tile is a bookmark link to the app's first host, not
                            // an in-app ClickItem command.
                            qaItem.Command = SecureFileApp.DataList[0].Host;
                            // IsBoomarkLink is true, but both bookmark selections exclude this
                            // Uid, so the tile keeps its own image and gets no Type.
                            qaItem.IsBoomarkLink = true;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }
                    }
                    else
                    {
                        if (item2 != null)
                        {
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }
                    }

                    //ssm
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaSsmGUID);
                    // Same visibility rule for SecureMailApp. Its tile is likewise a bookmark link
                    // to the app's first host.
                    if (SecureMailApp != null && SecureMailApp.Visible == Visibility.Visible)
                    {
                        if (item2 == null)
                        {
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = Properties.Settings.Default.QaSsmGUID;
                            qaItem.Name = "SecureMail";
                            qaItem.ImagePath = "image/qa_ssm_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("QASsmImage");
                            // DataList must have at least one entry while SecureMailApp is
                            // visible.
                            qaItem.Command = SecureMailApp.DataList[0].Host;
                            qaItem.IsBoomarkLink = true;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }
                    }
                    else
                    {
                        if (item2 != null)
                        {
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }
                    }

                    //ブラウザ認証
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaBrowserAuthGUID);
                    // The browser-authentication tile needs both a port above zero and at least
                    // one SmartOn bookmark. The subcode tile below needs only the port.
                    if (GrobalInfo.m_MarsPort > 0 && SmartOnBookmarkData.Count > 0)
                    {
                        if (item2 == null)
                        {
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = GrobalInfo.QaBrowserAuthGUID;
                            qaItem.Name = Properties.Resources.miBrowserAuth;
                            qaItem.ImagePath = "image/qa_smarton_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("QABrowserAuthImage");
                            qaItem.Command = "ClickItem('ssbp:brauth');";
                            qaItem.IsBoomarkLink = false;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }
                    }
                    else
                    {
                        if (item2 != null)
                        {
                            // Removed when m_MarsPort is zero or below, or when there are no
                            // SmartOn bookmarks. Example: a port of 8080 with no SmartOn bookmarks
                            // removes this tile but keeps the subcode tile.
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }
                    }

                    //スマコ
                    item2 = null;
                    item2 = QaDataList.QuickAccessDataList.FirstOrDefault(p => p.Uid == Properties.Settings.Default.QaSubcodeGUID);
                    // Only the port decides the subcode tile; SmartOn bookmarks are not checked.
                    if (GrobalInfo.m_MarsPort > 0)
                    {
                        if (item2 == null)
                        {
                            QuickAccessDataViewModel qaItem = new QuickAccessDataViewModel();
                            qaItem.Uid = GrobalInfo.QaSubcodeGUID;
                            qaItem.Name = Properties.Resources.miSubCode;
                            qaItem.ImagePath = "image/qa_smarton-code_256px.png";
                            qaItem.ImageData = (BitmapImage)View.TryFindResource("QASubcodeImage");
                            qaItem.Command = "ClickItem('ssbp:subcode');";
                            qaItem.IsBoomarkLink = false;
                            qaItem.Visible = true;

                            QaDataList.QuickAccessDataList.Add(qaItem);
                        }
                    }
                    else
                    {
                        if (item2 != null)
                        {
                            // Removed when m_MarsPort is zero or below.
                            QaDataList.QuickAccessDataList.Remove(item2);
                        }
                    }

                    //カスタムブックマークの設定を読み込む
                    List < QuickAccessDataViewModel > customBookmark = QaDataList.QuickAccessDataList.FindAll(p => p.IsBoomarkLink == true && p.IsDefaultBoomark == true
                        && p.Uid != Properties.Settings.Default.QaHomeGUID && p.Uid != Properties.Settings.Default.QaSsfGUID && p.Uid != Properties.Settings.Default.QaSsmGUID);

                    // The same Home, SecureFile and SecureMail exclusions apply here. This
                    // selection differs from the personal one only by IsDefaultBoomark being true,
                    // and it runs whether or not private bookmarks are allowed.
                    if (customBookmark != null && customBookmark.Count > 0)
                    {
                        foreach(var p in customBookmark)
                        {
                            // Type 0 marks tiles that are removed when the bookmark is clicked to
                            // remove it. Type 1 tiles above are not.
                            p.Type = 0; //ブックマーククリックで削除する場合に削除
                            // Same rule as for personal bookmark tiles: when editing is
                            // disallowed, custom tiles are removed instead of being given an icon.
                            if (GrobalInfo.AllowEditQuickAccess == true)
                            {
                                if (p.Command.StartsWith("ClickItem"))
                                {
                                    p.ImageData = DefaultDirImage;
                                }
                                else
                                {
                                    BitmapSource bms;
                                    Uri uri = null;
                                    if (Uri.TryCreate(p.Command, UriKind.RelativeOrAbsolute, out uri))
                                    {
                                        try
                                        {
                                            string iconPath = "";
                                            // Same cached-favicon lookup and in-memory decode as
                                            // for personal bookmark tiles, with the same fallbacks
                                            // to DefaultFaviconImage.
                                            if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, p.Command, out iconPath, true))
                                            {
                                                try
                                                {
                                                    //GCがアイコンファイルを掴みっぱなしになるのでメモリにファイルの中身を転写して回避
                                                    using (var iconfs = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                    {
                                                        byte[] blob = new byte[iconfs.Length];
                                                        iconfs.Read(blob, 0, blob.Length);
                                                        iconfs.Close();
                                                        var ms = new MemoryStream(blob);
                                                        var bitmapImage = new BitmapImage();
                                                        bitmapImage.BeginInit();
                                                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                                        bitmapImage.CreateOptions = BitmapCreateOptions.None;
                                                        bitmapImage.StreamSource = ms;
                                                        bitmapImage.EndInit();
                                                        bitmapImage.Freeze(); // ＵＩスレッドで必要。お好みで
                                                        bms = (BitmapSource)bitmapImage;
                                                    }

                                                }
                                                catch
                                                {
                                                    bms = DefaultFaviconImage;
                                                }

                                                p.ImageData = (BitmapImage)bms;
                                            }
                                            else
                                            {
                                                p.ImageData = DefaultFaviconImage;
                                            }
                                        }
                                        catch
                                        {
                                            p.ImageData = DefaultFaviconImage;
                                        }
                                    }
                                    else
                                    {
                                        p.ImageData = DefaultFaviconImage;
                                    }
                                }
                            }
                            else
                            {
                                // Safe to remove here, because customBookmark is a separate list
                                // returned by FindAll.
                                QaDataList.QuickAccessDataList.Remove(p);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // The exception is only logged and not rethrown, so the caller cannot tell
                    // that the pass stopped partway.
                    logger.WriteErrorLog(e.Message);
                    logger.WriteErrorLog(e.StackTrace);
                }

            }

        }

    }
}
