/*
 * Runs the one-time startup setup for the selected connection. It reads window message ids from
 * the tray plugin and decides whether the user-info service stays on. It creates the
 * per-connection folders, reads proxy info, opens the first browser tab and may send a Mars login.
 * It then builds the personal bookmark tree and the two quick access lists, QaDataList for the
 * user and m_DefaultQaDataList for the policy default, from server user data, local files, policy
 * items or built-in data. The source is chosen by GrobalInfo flags, by the outcome of GetUserData
 * and by whether the local files exist. AdjustQaData, CreateHook and DeleteLog then finish.
 */
using Dragablz;
using Microsoft.Win32;
using SecureBrowserUserControl;
using FenvaNia.ContentCollector;
using FenvaNia.Custom;
using FenvaNia.SSGDataGenerator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using WpfCommonLib;
using WpfCommonLib.SSGAdvanceBookmark;
using WpfCommonLib.SSGAdvanceBookmarkSave;
using WpfCommonLib.SSGDataGenerator;
using WpfCommonLib.SSGPolicy;
using WpfCommonLib.SSGSecurityPolicy;
using WpfCommonLib.TrayPluginWrapper;
using WpfCommonLib.WBCommandQueue;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// Expects an entry of SsgConfigDataList to have IsSelected set, since FirstOrDefault
        /// returns null when none does and config.DirectoryName is read without a check. The steps
        /// run in a fixed order: ConnectSsgDirPath is set first, because every folder and file path
        /// below is combined from it, and the user-data section needs those file paths.
        /// </summary>
        public void SetInitInfo()
        {
            #region 初期化

            #region 関数内変数定義

            //接続先情報
            SSGConfig config = SsgConfigDataList.FirstOrDefault(p => p.IsSelected);

            //info取得用
            TrayPluginWrapper.WBMessageInfo info;

            //ディレクトリ作成用
            string faviconDir;
            string touchIconDir;
            string quickaccessDir;
            #endregion

            #region メッセージ番号取得
            // A failure to get the message ids is only logged, and startup goes on with
            // WM_USER_PARAM_OUTPUT, WM_USER_EXIT and WM_SSG_CHANGED unchanged.
            try
            {
                info = TrayPluginWrapper.GetMessageId();
                // The ids are logged as uppercase hex, so an id of 49153 is written as "C001".
                logger.WriteInfoLog("ExitCommandMessage:{0}", info.ExitCommandMessage.ToString("X"));
                logger.WriteInfoLog("ParamOutputCommandMessage:{0}", info.ParamOutputCommandMessage.ToString("X"));
                logger.WriteInfoLog("SSGChangedCommandMessage:{0}", info.SSGChangedCommandMessage.ToString("X"));
                // Each id replaces its field only when it is positive, so a zero returned by the
                // plugin keeps the value the field already holds. The same rule applies to the two
                // checks below.
                if (info.ParamOutputCommandMessage > 0)
                {
                    WM_USER_PARAM_OUTPUT = info.ParamOutputCommandMessage;
                }

                if (info.ExitCommandMessage > 0)
                {
                    WM_USER_EXIT = info.ExitCommandMessage;
                }

                if (info.SSGChangedCommandMessage > 0)
                {
                    WM_SSG_CHANGED = info.SSGChangedCommandMessage;
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace go to the error log as two separate entries.
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
            #endregion

            #region 認証チェック
            //認証機能起動チェック
            if (GrobalInfo.AllowPrivateBookmark == false)//プライベートブックマーク有効化
            {
                // Together with the outer check, the user-info service is switched off only when
                // private bookmarks are off, quick access is not editable or not the new-tab page
                // (PageNewTab 0), and AuthFormEnabled is false. For example, AllowPrivateBookmark
                // false, AllowEditQuickAccess true and PageNewTab 1 leave the service flag as it
                // was.
                if (GrobalInfo.AllowEditQuickAccess == false || GrobalInfo.PageNewTab == 0)//クイックアクセス有効化
                {
                    if (AuthFormEnabled == false)//認証機能起動チェック
                    {
                        // This flag later selects which of the large user-data branches below
                        // runs, and it is also copied into AllowUserData.
                        GrobalInfo.UserInfoServiceEnabled = false;
                    }
                }
            }
            #endregion

            #region 起動フォルダ処理

            #region SSGごとのフォルダ作成
            //SSGごとのフォルダ作成
            if (String.IsNullOrEmpty(config.DirectoryName))
            {
                // With no DirectoryName in the config, the folder name comes from ServerAlias
                // after SysUtil.ReplaceChars applies GrobalInfo.InvalidFileCharDic, which maps the
                // characters to replace.
                ConnectSsgDirPath = System.IO.Path.Combine(GrobalInfo.SsgDirPath, WpfCommonLib.SysUtil.ReplaceChars(this.ServerAlias, GrobalInfo.InvalidFileCharDic));
            }
            else
            {
                // A configured DirectoryName is combined as given, without any character
                // replacement.
                ConnectSsgDirPath = System.IO.Path.Combine(GrobalInfo.SsgDirPath, config.DirectoryName);
            }
            // Directory.CreateDirectory also creates any missing parent folders, so
            // GrobalInfo.SsgDirPath itself need not exist yet.
            if (System.IO.Directory.Exists(ConnectSsgDirPath) == false)
            {
                System.IO.Directory.CreateDirectory(ConnectSsgDirPath);
            }
            #endregion

            #region faviconフォルダ作成
            //faviconフォルダ
            faviconDir = System.IO.Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.FaviconDir);
            if (System.IO.Directory.Exists(faviconDir) == false)
            {
                System.IO.Directory.CreateDirectory(faviconDir);
            }
            // The path is stored in GrobalInfo only after the folder has been ensured, so the
            // stored path always names an existing folder at this point.
            GrobalInfo.FaviconDirPath = faviconDir;
            #endregion

            #region touchアイコンフォルダ作成
            //touchアイコンフォルダ
            touchIconDir = System.IO.Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.TouchIconDir);
            if (System.IO.Directory.Exists(touchIconDir) == false)
            {
                System.IO.Directory.CreateDirectory(touchIconDir);
            }
            // Touch icons follow the same pattern as favicons, with the subfolder name read from
            // settings.
            GrobalInfo.TouchIconDirPath = touchIconDir;
            #endregion

            #region クイックアクセスフォルダ作成
            //クイックアクセスフォルダ
            quickaccessDir = System.IO.Path.Combine(ConnectSsgDirPath, "QuickAccess");
            // Unlike the favicon and touch icon folders, the quick access subfolder name is fixed
            // in code rather than read from settings.
            if (System.IO.Directory.Exists(quickaccessDir) == false)
            {
                System.IO.Directory.CreateDirectory(quickaccessDir);
            }
            // Stored only after the folder exists, which is also before CreateQuickAccess runs
            // below.
            GrobalInfo.QuickAccessDirPath = quickaccessDir;
            #endregion

            #region クイックアクセス生成
            //クイックアクセスが有効な場合、クイックアクセスを生成する
            if (GrobalInfo.PageNewTab == 1)
            {
                // Quick access is built only when it is the new-tab page (PageNewTab 1), and it
                // runs after QuickAccessDirPath is set.
                CreateQuickAccess();
            }
            #endregion

            #endregion

            #region ログインフォームをスキップするかどうかのフラグを指定
            //ログインフォームをスキップするかどうかのフラグを指定
            IsSecureProxyLogin = true;
            #endregion

            #region SPロケーションプロキシ情報
            //プロキシ設定でSPロケーションのリクエストをS経由で飛ばす
            GrobalInfo.IsUseProxy = true;
            // IsSecureProxyLogin and GrobalInfo.IsUseProxy are both set to true unconditionally
            // just before, so ReadSecureProxyInfo always runs with both set.
            ReadSecureProxyInfo();
            #endregion

            #region ブラウザタブ初回生成
            //最初のブラウザタブを作成
            CreateFirstBrowser();
            #endregion

            #region MarsスマートOn認証情報送信
            // The Mars login is attempted only when user authentication is in use and a positive
            // port is configured. A null or empty response ends this step without the further
            // calls.
            if (IsUseUserAuth && GrobalInfo.m_MarsPort > 0)
            {
                string postResponse = PostMarsLoginData(false);
                if (!string.IsNullOrEmpty(postResponse))
                {
                    // IsSmartOnAuthSuccess is read only after PostMarsLoginData(false) has
                    // returned non-empty text.
                    if (IsSmartOnAuthSuccess)
                    {
                        GetSmartOnPassData();

                        // Logout is sent only after the pass data has been fetched, and only on
                        // the success path.
                        PostMarsLogout();
                    }
                }
            }
            #endregion

            #region アイテムに付与するパスを生成
            //アイテムに付与するパスを生成
            LocalBookmarkFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.LocalBoomakFileName);
            // These file paths depend on ConnectSsgDirPath from the folder section. They must be
            // set here, because the user-data section checks File.Exists on them.
            HistoryFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.HistoryFileName);
            QuickAccessDataFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.QuickAccessDataFileName);
            // AllowUserData takes the service flag as it stands now; if GetUserData fails below,
            // it is set back to false.
            AllowUserData = GrobalInfo.UserInfoServiceEnabled;
            #endregion

            #region ユーザデータの取得
            //新着、お気に入り、履歴のユーザデータを取得し、ブックマークビューデータを生成する
            //生成後にUIを反映する
            _HistoryData = CreateHistoryData();
            //履歴データを保存する
            SaveHistory();

            // Only the root element's "update" attribute is read, to set BookmarkUpdatedate. The
            // rest of the file is loaded separately through CreateLoalBookmarkData.
            if (File.Exists(LocalBookmarkFilePath))
            {
                try
                {
                    XmlDocument bkBookmarkInfoXml = new XmlDocument();
                    bkBookmarkInfoXml.Load(LocalBookmarkFilePath);
                    XmlNode bkXmlNode = bkBookmarkInfoXml.DocumentElement;
                    // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                    // a file without "update" skips the parse.
                    string bkUpdate = ((XmlElement)bkXmlNode).GetAttribute("update");
                    if (!string.IsNullOrEmpty(bkUpdate))
                    {
                        DateTime bkDate = DateTime.Now;
                        // Only a 14-digit value in the exact yyyyMMddHHmmss pattern, parsed with
                        // invariant culture, is accepted. Any other text leaves BookmarkUpdatedate
                        // unchanged, because bkDate is used only when TryParseExact succeeds.
                        if (DateTime.TryParseExact(bkUpdate, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out bkDate))
                        {
                            BookmarkUpdatedate = bkDate;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A file that cannot be loaded or parsed is only logged, and startup continues
                    // with BookmarkUpdatedate unchanged.
                    logger.WriteErrorLog("LoalBookmarkData read failed.");
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }

            // Becomes true only when GetUserData reports success but leaves no data. It then
            // triggers SaveUserData after AdjustQaData.
            bool isCreateData = false;
            if (GrobalInfo.UserInfoServiceEnabled == true)
            {
                bool isCreateBk = false;
                bool isCreateQa = false;
                // GetUserData fills m_UserDataTemp. The code then splits three ways: success with
                // data, failure, and success with m_UserDataTemp null.
                bool isSuccess = GetUserData();
                // In trace mode the fetched user data, without the credential manager entries, is
                // logged as JSON that is compressed and then Base64 encoded. Logging failures are
                // swallowed so they cannot stop startup.
                if (GrobalInfo.IsTraceMode && m_UserDataTemp != null)
                {
                    try
                    {
                        using (var memStream = new MemoryStream())
                        {
                            var serializer = new DataContractJsonSerializer(m_UserDataTemp.GetType());
                            // The credential manager entries are detached before serializing and
                            // put back in the finally block, so a serializer exception cannot
                            // leave m_UserDataTemp without them.
                            var credmgrTemp = m_UserDataTemp.credmgr;
                            m_UserDataTemp.credmgr = null;
                            try
                            {
                                serializer.WriteObject(memStream, m_UserDataTemp);
                            }
                            finally
                            {
                                m_UserDataTemp.credmgr = credmgrTemp;
                            }

                            // The JSON bytes are decoded to a UTF-8 string and encoded again,
                            // which gives the same bytes for SysUtil.CompressBytes.
                            string jsonString = Encoding.UTF8.GetString(memStream.ToArray());
                            byte[] compressed = SysUtil.CompressBytes(Encoding.UTF8.GetBytes(jsonString));
                            string base64ComPressJsonData = SysUtil.EncodeBase64(compressed);

                            // Reading this entry means reversing the steps: Base64 decode,
                            // decompress, then UTF-8 JSON.
                            logger.WriteInfoLog("User Data:{0}", base64ComPressJsonData);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);
                    }
                }
                // Server user data is used only when the call succeeded and returned an object.
                if (isSuccess && m_UserDataTemp != null)
                {
                    #region LastUpdateTimeの取得
                    // Parsed with the current culture. This call is not inside a try in this
                    // method, so a missing or unreadable lastupdate throws out of SetInitInfo.
                    DateTime lastUpdateTime = DateTime.Parse(m_UserDataTemp.general.lastupdate);
                    #endregion

                    #region Local/QuickAccessファイル判定
                    // An existing local bookmark file takes precedence over the server's personal
                    // bookmarks, and an existing local quick access file takes precedence over the
                    // server's quick access. Each flag also marks that the merged user data must
                    // be saved back.
                    if (GrobalInfo.AllowPrivateBookmark && File.Exists(LocalBookmarkFilePath))
                    {
                        isCreateBk = true;
                    }
                    if (GrobalInfo.PageNewTab == 1 && File.Exists(QuickAccessDataFilePath))
                    {
                        isCreateQa = true;
                    }
                    #endregion

                    #region ブックマークユーザデータ追加
                    if (GrobalInfo.AllowPrivateBookmark)
                    {
                        if (isCreateBk == false)
                        {
                            logger.WriteInfoLog("Set user data:bookmark");
                            PersonalBookmarkData.Clear();
                            if (m_AppList.Count > 0 || GrobalInfo.AllowPrivateBookmark)
                            {
                                // The server bookmarks become one root tree node added to
                                // PersonalBookmarkData.
                                TreeDataViewModel sbkDataViewModel = CreateServerBookmarkData(m_UserDataTemp.personalbookmark, true);
                                // An empty tree gets one disabled placeholder node labelled with
                                // Properties.Resources.miEmpty, so the menu shows a single inert
                                // item instead of nothing. The same pattern is repeated for each
                                // local tree below.
                                if(sbkDataViewModel.Nodes.Count == 0)
                                {
                                    TreeDataViewModel bkEmptyViewModel = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                                    bkEmptyViewModel.IsEnabled = false;
                                    sbkDataViewModel.Nodes.Add(bkEmptyViewModel);
                                }
                                PersonalBookmarkData.Add(sbkDataViewModel);
                            }
                            else
                            {
                                VirCommonBkData = CreateServerBookmarkData(m_UserDataTemp.personalbookmark, true);
                                if (VirCommonBkData != null && VirCommonBkData.Nodes != null)
                                {
                                    foreach (TreeDataViewModel nodeViewModel in VirCommonBkData.Nodes)
                                    {
                                        PersonalBookmarkData.Add(nodeViewModel);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The local file replaces the server bookmarks in the tree shown to
                            // the user.
                            logger.WriteInfoLog("Set local file:bookmark");
                            TreeDataViewModel lbkDataViewModel = CreateLoalBookmarkData();
                            if (lbkDataViewModel.Nodes.Count == 0)
                            {
                                TreeDataViewModel bkEmptyViewModel = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                                bkEmptyViewModel.IsEnabled = false;
                                lbkDataViewModel.Nodes.Add(bkEmptyViewModel);
                            }
                            PersonalBookmarkData.Add(lbkDataViewModel);
                        }
                    }
                    #endregion

                    #region クイックアクセスユーザデータ追加
                    if (GrobalInfo.PageNewTab == 1)
                    {
                        // m_DefaultQaDataList is rebuilt here and holds the policy default items,
                        // kept apart from QaDataList, which holds the user's current items.
                        m_DefaultQaDataList = new QuickAccessDataListClass();
                        m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                        WpfCommonLib.SSGPolicy.Quickaccess.Item[] sortedChildData = null;
                        if(m_PrivatePolicy != null && m_PrivatePolicy.quickaccess != null)
                        {
                            logger.WriteInfoLog("Set private profile:default quickaccess");
                            // Items with an order value come first, because true sorts after false
                            // and the sort is descending, and then ascending by order. Items
                            // without an order keep their source order at the end, since LINQ
                            // ordering is stable. For example, orders null, 3, 1 become 1, 3,
                            // null. The private policy wins over the default policy.
                            sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                        }
                        else if (m_DefaultPolicy != null && m_DefaultPolicy.quickaccess != null)
                        {
                            logger.WriteInfoLog("Set default profile:default quickaccess");
                            sortedChildData = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                        }
                        
                        if (sortedChildData != null)
                        {
                            logger.WriteInfoLog("Set init:default quickaccess");
                            // SetPolicyQuickAccessData is called with different flag pairs:
                            // false,false when filling the default list, true,true when copying
                            // policy defaults into the user's list, and true,false for the user's
                            // own server items.
                            SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                        }
                        else
                        {
                            // With no quick access in either policy, CreateQuickAccessInitData
                            // fills the default list with built-in initial data.
                            CreateQuickAccessInitData(m_DefaultQaDataList);
                        }
                        if (GrobalInfo.AllowEditQuickAccess)
                        {
                            if (isCreateQa == false)
                            {
                                // The server's user quick access is used only when editing is
                                // allowed and no local quick access file exists. The list is
                                // cleared first, so items are not appended to earlier ones.
                                if (m_UserDataTemp.quickaccess != null && m_UserDataTemp.quickaccess.item != null)
                                {
                                    logger.WriteInfoLog("Set user data:quickaccess");
                                    QaDataList.QuickAccessDataList.Clear();
                                    // Uses the same ordering as the policy items, but null entries
                                    // from the server are dropped before sorting.
                                    WpfCommonLib.SSGPolicy.Quickaccess.Item[] sortedUserChildData = (from p in m_UserDataTemp.quickaccess.item where p != null orderby p.order.HasValue == true descending, p.order select p).ToArray();
                                    SetPolicyQuickAccessData(sortedUserChildData, QaDataList.QuickAccessDataList, true, false);
                                }
                                else
                                {
                                    // The user has no server quick access, so the user list starts
                                    // from the same policy items as the default list, or from
                                    // built-in data.
                                    logger.WriteInfoLog("Set default quickaccess");
                                    if (sortedChildData != null)
                                    {
                                        SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                                    }
                                    else
                                    {
                                        CreateQuickAccessInitData(QaDataList);
                                    }
                                }
                            }
                            else
                            {
                                // The local file replaces the server's quick access. The list is
                                // cleared first, and ReadQuickAccessFile fills it.
                                logger.WriteInfoLog("Set local file:quickaccess");
                                QaDataList.QuickAccessDataList.Clear();
                                ReadQuickAccessFile();
                            }
                        }
                        else
                        {
                            // When editing is not allowed, any server or local user quick access
                            // is ignored and the user list comes from the policy items or built-in
                            // data.
                            logger.WriteInfoLog("Set default quickaccess");
                            if (sortedChildData != null)
                            {
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                            else
                            {
                                CreateQuickAccessInitData(QaDataList);
                            }
                        }
                    }
                    #endregion

                    #region ユーザデータ + ポータルSSO切り分け対応(インストール後最初のログイン時はSSOサイトがないのでない場合も考慮する)
                    // Credential manager entries become m_SsoList, each flagged IsClientSsoData.
                    // When the server sends none, m_SsoList keeps its current value.
                    if (m_UserDataTemp.credmgr != null && m_UserDataTemp.credmgr.item != null)
                    {
                        m_SsoList = m_UserDataTemp.credmgr.item.ToList();
                        // Each parallel iteration writes a flag on a different item, so the
                        // iterations do not touch shared state.
                        Parallel.ForEach(m_SsoList, p => { p.IsClientSsoData = true; });
                    }
                    #endregion

                    #region 編集したユーザデータへの保存
                    // When a local file replaced server data, the merged user data is rebuilt and
                    // checked for saving. Its edit time is set one hour before the server's
                    // lastupdate, so a lastupdate of 12:00 gives 11:00.
                    if (isCreateBk || isCreateQa)
                    {
                        EditUserDataTime = lastUpdateTime.AddHours(-1);
                        //ユーザデータテンプレートを取得してユーザデータを作成
                        CreateUserData(EditUserDataTime);
                        CheckSaveUserData(false, true, false, true);
                    }
                    else
                    {
                        // With no local override, the fetched data is adopted as m_UserData
                        // unchanged, and the edit time equals the server's lastupdate.
                        IsSuccessUpdateUserDataDuringLogin = true;
                        m_UserData = m_UserDataTemp;
                        EditUserDataTime = lastUpdateTime;
                    }
                    #endregion
                }
                else if (!isSuccess)
                {
                    // On failure the service, private bookmarks, quick access editing, the auth
                    // form and the personal bookmark and user data flags are all turned off. In
                    // this case no bookmark tree is added.
                    logger.WriteWarnLog("Get Userdata faied. UserInfoServiceEnabled off AllowPrivateBookmark off AllowEditQuickAccess off");
                    //ユーザ情報サービスは使用しない
                    GrobalInfo.UserInfoServiceEnabled = false;
                    //プライベートブックマークは使用しない
                    GrobalInfo.AllowPrivateBookmark = false;
                    //クイックアクセスは使用しない
                    GrobalInfo.AllowEditQuickAccess = false;
                    AuthFormEnabled = false;
                    AllowPersonalBookmark = false;
                    AllowUserData = false;
                    //新規タブを開いたときのページ表示はクイックアクセス
                    if (GrobalInfo.PageNewTab == 1)
                    {
                        // Four cases follow, depending on which policy has quick access. The
                        // private policy wins when it has quick access, and built-in data is used
                        // when neither does. Local quick access files are not read in this branch.
                        if (m_DefaultPolicy.quickaccess == null)
                        {
                            if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
                            {
                                logger.WriteInfoLog("Set local file:quickaccess");
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                CreateQuickAccessInitData(m_DefaultQaDataList);
                                // The copy constructor gives QaDataList its own list that holds
                                // the same item objects as the default list. Adding or removing
                                // items in one list does not change the other, but edits to an
                                // item show in both.
                                QaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>(m_DefaultQaDataList.QuickAccessDataList);
                            }
                            else
                            {
                                logger.WriteInfoLog("Set private profile:quickaccess");
                                var sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                                // The same sorted policy items fill both lists, differing only in
                                // the flag pair passed.
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                        }
                        else
                        {
                            if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
                            {
                                logger.WriteInfoLog("Set default profile:quickaccess");
                                var sortedChildData = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                            else
                            {
                                logger.WriteInfoLog("Set private profile:quickaccess");
                                var sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                        }
                    }
                }
                else
                {
                    logger.WriteInfoLog("Get Userdata faied. empty");
                    // Success with no data: local files are used, and isCreateData makes the user
                    // data be saved after AdjustQaData.
                    isCreateData = true;
                    //ユーザ情報サービスは使用するが認証されていないため、データが取得できなかった場合で、プライベートブックマークが有効化されているときはディレクトリを作成し、保存する
                    //クイックアクセスも新規タブを開いたときのページ表示がクイックアクセスのときはディレクトリを作成し、保存する
                    if (GrobalInfo.AllowPrivateBookmark == true)
                    {
                        // Bookmarks come from the local file, with the placeholder node added when
                        // the tree is empty.
                        TreeDataViewModel lbkDataViewModel = CreateLoalBookmarkData();
                        if (lbkDataViewModel.Nodes.Count == 0)
                        {
                            TreeDataViewModel bkEmptyViewModel = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                            bkEmptyViewModel.IsEnabled = false;
                            lbkDataViewModel.Nodes.Add(bkEmptyViewModel);
                        }
                        PersonalBookmarkData.Add(lbkDataViewModel);
                    }
                    if (GrobalInfo.PageNewTab == 1)
                    {
                        if (m_DefaultPolicy.quickaccess == null)
                        {
                            if(m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
                            {
                                logger.WriteInfoLog("Set local file:quickaccess");
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                CreateQuickAccessInitData(m_DefaultQaDataList);
                                // A local quick access file is read only when it exists and
                                // editing is allowed; otherwise the user list copies the default
                                // list. The same rule is used in each of the four policy cases.
                                if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                                {
                                    ReadQuickAccessFile();
                                }
                                else
                                {
                                    QaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>(m_DefaultQaDataList.QuickAccessDataList);
                                }
                            }
                            else
                            {
                                logger.WriteInfoLog("Set private profile:quickaccess");
                                var sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                                if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                                {
                                    ReadQuickAccessFile();
                                }
                                else
                                {
                                    SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                                }
                            }
                        }
                        else
                        {
                            if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
                            {
                                logger.WriteInfoLog("Set default profile:quickaccess");
                                var sortedChildData = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                                if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                                {
                                    ReadQuickAccessFile();
                                }
                                else
                                {
                                    SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                                }
                            }
                            else
                            {
                                logger.WriteInfoLog("Set private profile:quickaccess");
                                var sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                                m_DefaultQaDataList = new QuickAccessDataListClass();
                                m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                                SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                                if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                                {
                                    ReadQuickAccessFile();
                                }
                                else
                                {
                                    SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region ユーザデータが取得できないが、各Window情報は保存する場合
            else
            {
                // Service disabled: when quick access is not the new-tab page or is not editable,
                // a leftover quick access file is deleted.
                if (GrobalInfo.PageNewTab == 0 || GrobalInfo.AllowEditQuickAccess == false)
                {
                    if (File.Exists(QuickAccessDataFilePath) == true)
                    {
                        File.Delete(QuickAccessDataFilePath);
                    }
                }
                LocalBookmarkFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Properties.Settings.Default.LocalBoomakFileName);

                if (GrobalInfo.AllowPrivateBookmark == true)
                {
                    TreeDataViewModel lbkDataViewModel = CreateLoalBookmarkData();
                    if (lbkDataViewModel.Nodes.Count == 0)
                    {
                        TreeDataViewModel bkEmptyViewModel = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                        bkEmptyViewModel.IsEnabled = false;
                        lbkDataViewModel.Nodes.Add(bkEmptyViewModel);
                    }
                    // The tree is added to PersonalBookmarkData and then written back with
                    // SaveLocalBookmark.
                    PersonalBookmarkData.Add(lbkDataViewModel);
                    SaveLocalBookmark();
                }
                else
                {
                    //プライベートBKが無効であるが、ディレクトリが残っている場合
                    if (File.Exists(LocalBookmarkFilePath) == true)
                    {
                        // Private bookmarks are off but a bookmark file remains. When quick access
                        // is also not in use, the existing nodes are passed through
                        // ClearQaPersonalBookmarkVisible and saved, but only when the tree has
                        // nodes.
                        if(GrobalInfo.PageNewTab == 0 || GrobalInfo.AllowEditQuickAccess == false)
                        {
                            TreeDataViewModel lbkDataViewModel = CreateLoalBookmarkData();
                            if(lbkDataViewModel != null && lbkDataViewModel.Nodes != null && lbkDataViewModel.Nodes.Count > 0)
                            {
                                ClearQaPersonalBookmarkVisible(lbkDataViewModel.Nodes);
                                SaveLocalBookmark(lbkDataViewModel);
                            }
                        }
                    }
                }

                // The four policy cases repeat the ones above. The difference is that a local
                // quick access file that is read is saved straight back with SaveQuickAccessData.
                if (GrobalInfo.PageNewTab == 1)
                {
                    if (m_DefaultPolicy.quickaccess == null)
                    {
                        if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
                        {
                            logger.WriteInfoLog("Set local file:quickaccess");
                            m_DefaultQaDataList = new QuickAccessDataListClass();
                            m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                            CreateQuickAccessInitData(m_DefaultQaDataList);
                            if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                            {
                                ReadQuickAccessFile();
                                // Writes back the list just read from the local file.
                                SaveQuickAccessData();
                            }
                            else
                            {
                                QaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>(m_DefaultQaDataList.QuickAccessDataList);
                            }
                        }
                        else
                        {
                            logger.WriteInfoLog("Set private profile:quickaccess");
                            var sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                            m_DefaultQaDataList = new QuickAccessDataListClass();
                            m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                            SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                            if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                            {
                                ReadQuickAccessFile();
                                SaveQuickAccessData();
                            }
                            else
                            {
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                        }
                    }
                    else
                    {
                        if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
                        {
                            logger.WriteInfoLog("Set default profile:quickaccess");
                            var sortedChildData = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                            m_DefaultQaDataList = new QuickAccessDataListClass();
                            m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                            SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                            if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                            {
                                ReadQuickAccessFile();
                                SaveQuickAccessData();
                            }
                            else
                            {
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                        }
                        else
                        {
                            logger.WriteInfoLog("Set private profile:quickaccess");
                            var sortedChildData = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue == true).ThenBy(p => p.order).ToArray();
                            m_DefaultQaDataList = new QuickAccessDataListClass();
                            m_DefaultQaDataList.QuickAccessDataList = new List<QuickAccessDataViewModel>();
                            SetPolicyQuickAccessData(sortedChildData, m_DefaultQaDataList.QuickAccessDataList, false, false);
                            if (File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
                            {
                                ReadQuickAccessFile();
                                SaveQuickAccessData();
                            }
                            else
                            {
                                SetPolicyQuickAccessData(sortedChildData, QaDataList.QuickAccessDataList, true, true);
                            }
                        }
                    }
                }
            }
            #endregion

            //adjustはprivateとpolicyを保存するときがある
            AdjustQaData();

            // SaveUserData runs only for the empty-data case, and only if the service flag is
            // still on after AdjustQaData.
            if (GrobalInfo.UserInfoServiceEnabled && isCreateData)
            {
                SaveUserData(true, DateTime.Now);
            }

            //Windowsフックを生成する
            CreateHook();

            // SetInternetSecurityManager is called only when the active host is a web page, which
            // the cast to BrowserControl depends on.
            if (ActiveAppHost.AppTye == AppType.WebPage)
            {
                ((BrowserControl)ActiveAppHost).SetInternetSecurityManager();
            }

            // DeleteLog runs last, after the hook has been created.
            DeleteLog();

            #endregion
        }
    }
}
