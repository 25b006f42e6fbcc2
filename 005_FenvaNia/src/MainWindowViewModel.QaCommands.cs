using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;

using SecureBrowserUserControl;
using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// メインウィンドウのViewModel
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region メソッド
        /// <summary>
        /// Handles ssbp: commands from the quick-access page. Exact names are compared first;
        /// prefixed commands (dir/, removeQA/) carry a uid after the first '/'.
        /// </summary>
        private async void browser_QuickAccessExec(object sender, QuickAccessExecEventArgs e)
        {
            BrowserControl browser = sender as BrowserControl;
            if (browser == null)
            {
                return;
            }

            if (e.Url == "ssbp:home")
            {
                HomeButtonClick(this, new RoutedEventArgs());
            }
            else if (e.Url == "ssbp:history")
            {
                HistoryMenuClick(this, new RoutedEventArgs());
            }
            else if (e.Url == "ssbp:setting")
            {
                MenuSettingComandExec();
            }
            else if (e.Url == "ssbp:back")
            {
                // A back stack that is empty or holds an empty uid returns to the top page with no
                // current folder.
                string uid = "";
                if (QaBackStack.Count > 0)
                {
                    uid = QaBackStack.Pop();
                }

                if (String.IsNullOrEmpty(uid) == true)
                {
                    SetQuickAccessItems(browser);
                    string[] script = new string[] { "SetCurrentPage('')" };
                    browser.InvokScript(script);
                    return;
                }

                // Without linked applications and with private bookmarks off, the virtual shared
                // folder is the one to restore when its uid matches.
                if ((m_AppList == null) || (m_AppList.Count == 0))
                { 
                    //アプリケーション連携していないなら共有お気に入りはなし
                    if (GrobalInfo.AllowPrivateBookmark == false)
                    {
                        if ((VirCommonBkData != null) && (VirCommonBkData.ItemUid == uid))
                        {
                            SetQuickAccessBookmarkDir(browser, VirCommonBkData);
                            string[] script = new string[] { string.Format("SetCurrentPage('{0}')", HttpUtility.JavaScriptStringEncode(uid)) };
                            browser.InvokScript(script);
                            return;
                        }
                    }
                }
                
                // Only the root of the shared and personal trees is searched here, shared first,
                // so an equal uid resolves to the shared tree.
                TreeDataViewModel find = null;
                ObservableCollection<TreeDataViewModel> Datas = new ObservableCollection<TreeDataViewModel>();

                if (CommonBookmarkData.Count > 0)
                {    
                    Datas.Add(CommonBookmarkData[0]);
                }
                if (PersonalBookmarkData.Count > 0)
                {
                    Datas.Add(PersonalBookmarkData[0]);
                }

                foreach (TreeDataViewModel data in Datas)
                {
                    find = SearchBookmarkDir(data, uid);
                    if (find != null)
                    {
                        break;
                    }
                }

                if (find != null)
                {
                    SetQuickAccessBookmarkDir(browser, find);
                    string[] script = new string[] { string.Format("SetCurrentPage('{0}')", HttpUtility.JavaScriptStringEncode(uid)) };
                    browser.InvokScript(script);
                }
            }
            else if (e.Url == "ssbp:common_bookmark")
            {
                if ((m_AppList == null) || (m_AppList.Count == 0))
                {
                    //アプリケーション連携していないなら共有お気に入りは仮
                    if (GrobalInfo.AllowPrivateBookmark == false)
                    {
                        SetQuickAccessBookmarkDir(browser, VirCommonBkData);
                        string[] script = new string[] { string.Format("SetCurrentPage('{0}')", VirCommonBkData.ItemUid) };
                        browser.InvokScript(script);
                        return;
                    }
                }

                if (CommonBookmarkData.Count > 0)
                {
                    SetQuickAccessBookmarkDir(browser, CommonBookmarkData[0]);
                    string[] script1 = new string[] { string.Format("SetCurrentPage('{0}')", CommonBookmarkData[0].ItemUid) };
                    browser.InvokScript(script1);
                }
            }
            else if (e.Url == "ssbp:personal_bookmark")
            {
                if (PersonalBookmarkData.Count > 0)
                { 
                    SetQuickAccessBookmarkDir(browser, PersonalBookmarkData[0]);
                    string[] script = new string[] { string.Format("SetCurrentPage('{0}')", PersonalBookmarkData[0].ItemUid) };
                    browser.InvokScript(script);
                }
            }
            else if (e.Url == "ssbp:download")
            {
                (View as SSBProMainWindow).Dispatcher.BeginInvoke(new Action(() =>
                {
                    //ダウンロードマネージャー表示
                    ShowBookmarkDownloadMgrWinsow(ManagerKind.DOWNLOAD);
                }));
            }
            else if (e.Url == "ssbp:ssd")
            {
                if (SecureDesktopApp != null)
                {
                    SecureDesktopAppEventArgs dargs = new SecureDesktopAppEventArgs(SecureDesktopApp.DataList);
                    SecureDesktopApp_AppClick(this, dargs);
                }
            }
            else if (e.Url == "ssbp:ssf")
            {
                if (SecureFileApp != null)
                {
                    SecureFileAppEventArgs dargs = new SecureFileAppEventArgs(SecureFileApp.DataList);
                    SecureFileApp_AppClick(this, dargs);
                }
            }
            else if (e.Url == "ssbp:ssm")
            {
                if (SecureMailApp != null)
                {
                    SecureMailAppEventArgs dargs = new SecureMailAppEventArgs(SecureMailApp.DataList);
                    SecureMailApp_AppClick(this, dargs);
                }
            }
            else if (e.Url == "ssbp:brauth")
            {
                if ((SmartOnBookmarkData != null) && (SmartOnBookmarkData.Count > 0)) 
                { 
                    SetQuickAccessBookmarkDir(browser, SmartOnBookmarkData[0]);
                    string[] script = new string[] { string.Format("SetCurrentPage('{0}')", SmartOnBookmarkData[0].ItemUid) };
                    browser.InvokScript(script);
                }
            }
            else if (e.Url == "ssbp:subcode")
            {
                SubCodeExcec();
            }
            else if (e.Url == "ssbp:customize")
            {
                (View as SSBProMainWindow).Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowQaCustomizeWindow();
                }));
            }
            else if (e.Url.StartsWith("ssbp:dir/"))
            {
                // For "ssbp:dir/abc" the uid is "abc". Everything after the first '/' is kept,
                // including any further slashes.
                string uid = e.Url.Substring(e.Url.IndexOf("/") + 1);
                TreeDataViewModel find = null;
                ObservableCollection<TreeDataViewModel> Datas = new ObservableCollection<TreeDataViewModel>();

                if (CommonBookmarkData.Count > 0)
                {
                    // With no linked applications and private bookmarks off, every shared root is
                    // searched, not just the first one.
                    if ((m_AppList == null) || (m_AppList.Count == 0))
                    {
                        if (GrobalInfo.AllowPrivateBookmark == false)
                        {
                            foreach (TreeDataViewModel data in CommonBookmarkData)
                            {
                                Datas.Add(data);
                            }
                        }
                        else
                        {
                            Datas.Add(CommonBookmarkData[0]);
                        }
                    }
                    else
                    {
                        Datas.Add(CommonBookmarkData[0]);
                    }
                }
                if (PersonalBookmarkData.Count > 0)
                {
                    Datas.Add(PersonalBookmarkData[0]);
                }

                foreach (TreeDataViewModel data in Datas)
                {
                    find = SearchBookmarkDir(data, uid);
                    if (find != null)
                    {
                        break;
                    }
                }

                if (find != null)
                {
                    SetQuickAccessBookmarkDir(browser, find);
                }

                // The page's current uid is read and pushed before the new page is set, so that
                // ssbp:back can return to it.
                string[] script = new string[] { "GetCurrentPage()" };
                string currUid = (await browser.InvokScript(script)).Trim('"');
                QaBackStack.Push(currUid);
                // The uid is JavaScript-string encoded before it is placed inside the quoted
                // script argument.
                string[] script2 = new string[] { string.Format("SetCurrentPage('{0}')", HttpUtility.JavaScriptStringEncode(uid)) };
                browser.InvokScript(script2);
            }
            else if (e.Url.StartsWith("ssbp:removeQA/"))
            {
                string uid = "";
                string data = e.Url.Substring(e.Url.IndexOf("/") + 1);

                // The payload must be "image" or "favicon" followed by at least one character of
                // uid. For "favicon1234" the uid is "1234".
                if ((data.StartsWith("image") && (data.Length > 5)) || 
                    (data.StartsWith("favicon") && (data.Length > 7)))
                {
                    bool found = false;
                    bool bk_find = false;

                    if (data.StartsWith("image"))
                    {
                        uid = data.Substring(5);
                    }
                    else if (data.StartsWith("favicon"))
                    {
                        uid = data.Substring(7);
                    }
                    else
                    { 
                        return;
                    }

                    for (int i = 0; i < QaDataList.QuickAccessDataList.Count; i++)
                    {
                        // Uids are compared ignoring case. Only the first matching entry is
                        // handled.
                        if (String.Compare(QaDataList.QuickAccessDataList[i].Uid, uid, true) == 0)
                        {
                            // Fixed items are hidden, with their order cleared, instead of being
                            // removed, so they stay in the list and can be shown again.
                            if ((QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaHomeGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaCmBkGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaPsBkGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaDlGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaSsdGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaSsfGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaSsmGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaBrowserAuthGUID) ||
                                (QaDataList.QuickAccessDataList[i].Uid == GrobalInfo.QaSubcodeGUID))
                            {
                                //固定項目は非表示
                                QaDataList.QuickAccessDataList[i].Visible = false;
                                QaDataList.QuickAccessDataList[i].Order = null;
                                found = true;
                                break;
                            }
                            else
                            {
                                // An entry that is a personal bookmark also gets its tree flag
                                // cleared, and the bookmark file is saved below.
                                TreeDataViewModel item = (PersonalBookmarkData.Count > 0) ? SearchBookmarkItem(PersonalBookmarkData[0], uid) : null;
                                if (item != null)
                                {
                                    item.IsShowQuickAccess = false;
                                    QaDataList.QuickAccessDataList.RemoveAt(i);
                                    found = true;
                                    bk_find = true;
                                    break;
                                }
                                else
                                {
                                    //デフォルトテキスト、ブックマークは削除しない
                                    if (QaDataList.QuickAccessDataList[i].IsDefaultBoomark == true)
                                    {
                                        QaDataList.QuickAccessDataList[i].Visible = false;
                                        QaDataList.QuickAccessDataList[i].Order = null;
                                    }
                                    else
                                    {
                                        QaDataList.QuickAccessDataList.RemoveAt(i);
                                    }

                                    found = true;
                                    bk_find = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Order values are renumbered after any change, even when nothing matched.
                    ResetOrder();
                    if (bk_find == true)
                    {
                        SaveLocalBookmark();
                    }
                    if (found == true)
                    {
                        SaveQuickAccessData();
                        SetQuickAccessItems(browser);
                    }

                    if (GrobalInfo.UserInfoServiceEnabled == true)
                    {
                        EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                        CheckSaveUserData(true, true, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// QuicAccessエリアのアイテムのドロップ完了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void browser_QuickAccessDropComplete(object sender, QuickAccessDropCompleteEventArgs e)
        {
            BrowserControl browser = sender as BrowserControl;
            if (browser == null)
            {
                return;
            }

            // Equal indices mean the item was dropped where it started, and nothing is moved or
            // saved.
            if (e.StartIndex != e.EndIndex)
            {
                logger.WriteInfoLog("QuickAccessDropComplete:{0}, {1}", e.StartIndex, e.EndIndex);
                if ((e.StartIndex >= 0) && (e.EndIndex >= 0))
                {
                    // The page numbers only the shown tiles; the list also holds the hidden items.
                    var visibleList = QaDataList.QuickAccessDataList.Where(p => p.Visible).ToList();
                    int startIndex = QaDataList.QuickAccessDataList.IndexOf(visibleList[e.StartIndex]);
                    int endIndex = QaDataList.QuickAccessDataList.IndexOf(visibleList[e.EndIndex]);
                    //参照を入れ替える
                    QuickAccessDataViewModel moveQaData = QaDataList.QuickAccessDataList[startIndex];
                    // Removing first shifts later items down by one, so EndIndex counts positions
                    // in the list without the moved item.
                    QaDataList.QuickAccessDataList.RemoveAt(startIndex);
                    QaDataList.QuickAccessDataList.Insert(endIndex, moveQaData);
                    ResetOrder();
                    SaveQuickAccessData();

                    if (GrobalInfo.UserInfoServiceEnabled == true)
                    {
                        EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);
                        CheckSaveUserData(true, true, true, true);
                    }
                }
            }
        }

#if IE_ENGINE
        /// <summary>
        /// Cookie and domain are read here on the event's thread, because the browser control is
        /// not touched from the worker task.
        /// </summary>
        private void Browser_ImgFileDownload(object sender, WebpageLoadingEventArgs e)
        {
            logger.WriteInfoLog("ImgFileDownload.[{0}]", e.TabNo.ToString());

            //新しいタスクを作成してそこで画像をダウンロードする
            string cookie = "";
            string domain = "";
            BrowserControl browser = sender as BrowserControl;
            if (browser != null)
            {
                domain = browser.GetDomain();
                string[] script = new string[] { "document.cookie" };
                cookie = browser.InvokScript(script);
            }

            // The task is not awaited. DownloadImgFile2 reports its own errors through the log and
            // message boxes.
            var task = Task.Run(() =>
            {
                DownloadImgFile2(e.PageUrl, cookie, domain);
            });
        }

        /// <summary>
        /// 画像ファイルのダウンロードを行う
        /// </summary>
        /// <param name="path"></param>
        private void DownloadImgFile2(string path, string cookie, string domain)
        {
            var win = View as SSBProMainWindow;

            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;

            Uri uri = null;
            string filePath = "";
            string fileName = "";
            UInt32 fileSize = 0;

            string contentType = "";
            string disposition = "";
            string charset = "UTF-8";

            bool isAutoGenFileName = false;
            bool isAllowFileDL = false;


            DownloadItemViewModel item = null;
            bool isFourceCancel = false;
            if (string.IsNullOrEmpty(path) == false)
            {
                if (Uri.TryCreate(path, UriKind.Absolute, out uri) == true)
                {
                    try
                    {
                        // data: URIs are written out directly without any HTTP request.
                        if (string.Compare(uri.Scheme, "data", true) == 0)
                        {
                            SaveDataImage(path);
                            return;
                        }

                        // Provisional name from the request URL. It is replaced below by a
                        // Content-Disposition name when one is found.
                        if ((uri.Segments.Length == 1) && (uri.Segments[uri.Segments.Length - 1] == "/"))
                        {
                            fileName = uri.Host;
                        }
                        else
                        {
                            fileName = uri.Segments[uri.Segments.Length - 1];
                        }
                        isAutoGenFileName = true;

                        webRequest = (HttpWebRequest)CreateRequest(uri, cookie, domain);

                        WebException error = null;
                        HttpWebResponse errorRespons = null;
                        try
                        {
                            webResponse = (HttpWebResponse)webRequest.GetResponse();
                        }
                        catch (WebException we)
                        {
                            WebException wex = we as WebException;
                            if (wex.Response != null)
                            {
                                errorRespons = (HttpWebResponse)wex.Response;
                                error = wex;
                                if ((errorRespons.StatusCode == HttpStatusCode.Unauthorized) ||
                                    (errorRespons.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
                                {
                                    logger.WriteInfoLog("Need authentication.");

                                    string userId = "";
                                    string passWord = "";
                                    bool isFirst = true;
                                    AuthInfo find = null;
                                    // The loop only ends by a successful response (break) or a
                                    // rethrown exception; a 401 or 407 answer sends it round
                                    // again only while stored credentials remain to be dropped.
                                    while (true)
                                    {
                                        // Each pass releases the previous request and response
                                        // before a new request is built, so at most one of each is
                                        // open at a time.
                                        if(webRequest != null)
                                        {
                                            webRequest.Abort();
                                            webRequest = null;
                                        }
                                        if (webResponse != null)
                                        {
                                            webResponse.Close();
                                            webResponse = null;
                                        }
                                        // The stored credentials for this host are looked up again
                                        // on each pass, because a failed 401 attempt removes the
                                        // entry below.
                                        find = m_AuthInfoList.FirstOrDefault(x => x.Host == uri.Host);
                                        userId = "";
                                        passWord = "";
                                        if (find != null)
                                        {
                                            userId = find.UserId;
                                            passWord = find.Password;
                                        }

                                        CredentialCache credentialCache = null;

                                        // Every scheme named in a WWW-Authenticate or
                                        // Proxy-Authenticate header is collected, but only
                                        // WWW-Authenticate schemes are added to the cache. Proxy
                                        // challenges leave credentialCache null, so the request is
                                        // retried without credentials.
                                        for (int el = 0; el < errorRespons.Headers.Count; ++el)
                                        {
                                            logger.WriteInfoLog("{0}:{1}", errorRespons.Headers.GetKey(el), errorRespons.Headers.Get(el));
                                            if (string.Compare(errorRespons.Headers.GetKey(el), "WWW-Authenticate", true) == 0 ||
                                                string.Compare(errorRespons.Headers.GetKey(el), "Proxy-Authenticate", true) == 0)
                                            {
                                                string val = errorRespons.Headers.Get(el);
                                                // A header such as "Negotiate, NTLM" is split on
                                                // commas and then on spaces, so each scheme token is
                                                // compared on its own against the five known names.
                                                string[] args = val.Split(new Char[] { ',' });

                                                foreach (string args1 in args)
                                                {
                                                    string[] args2 = args1.Split(new Char[] { ' ' });

                                                    foreach (var args3 in args2)
                                                    {
                                                        if ((string.Compare(args3, "NTLM", true) == 0) ||
                                                            (string.Compare(args3, "Basic", true) == 0) ||
                                                            (string.Compare(args3, "Digest", true) == 0) ||
                                                            (string.Compare(args3, "Negotiate", true) == 0) ||
                                                            (string.Compare(args3, "Kerberos", true) == 0))
                                                        {
                                                            if (string.Compare(errorRespons.Headers.GetKey(el), "WWW-Authenticate", true) == 0)
                                                            {
                                                                if (credentialCache == null)
                                                                {
                                                                    credentialCache = new CredentialCache();
                                                                }
                                                                // The cache is keyed by the original uri plus the
                                                                // scheme token. Adding the same uri and scheme twice
                                                                // throws, so a server repeating a scheme within one
                                                                // challenge ends the download through the outer
                                                                // catch.
                                                                credentialCache.Add(uri, args3, new NetworkCredential(userId, passWord));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        //ここで再度実施
                                        webRequest = (HttpWebRequest)CreateRequest(uri, cookie, domain);
                                        if (credentialCache != null)
                                        {
                                            webRequest.Credentials = credentialCache;
                                            // PreAuthenticate lets later requests to the same uri
                                            // send the credentials without waiting for a new
                                            // challenge.
                                            webRequest.PreAuthenticate = true;
                                        }

                                        try
                                        {
                                            webResponse = (HttpWebResponse)webRequest.GetResponse();
                                            break;
                                        }
                                        catch (WebException we1)
                                        {
                                            WebException wex1 = we1 as WebException;
                                            if (wex1.Response != null)
                                            {
                                                errorRespons = (HttpWebResponse)wex1.Response;

                                                error = wex1;
                                                if ((errorRespons.StatusCode == HttpStatusCode.Unauthorized) ||
                                                    (errorRespons.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
                                                {
                                                    //NTLMで認証エラーの場合はIDとパスワードをやりなおす
                                                    if (errorRespons.StatusCode == HttpStatusCode.Unauthorized)
                                                    {
                                                        if (find != null)
                                                        {
                                                            m_AuthInfoList.Remove(find);
                                                        }
                                                        else
                                                        {
                                                            throw wex1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (string.IsNullOrEmpty(GrobalInfo.ProxyId) && string.IsNullOrEmpty(GrobalInfo.ProxyPass))
                                                        {
                                                            throw wex1;
                                                        }
                                                        GrobalInfo.ProxyId = "";
                                                        GrobalInfo.ProxyPass = "";
                                                    }

                                                    continue;
                                                }
                                                // Any other status, or a failure with no response at
                                                // all, leaves the loop by rethrowing, and the outer
                                                // catch reports the failure.
                                                throw wex1;
                                            }
                                            throw wex1;
                                        }
                                    }

                                    // An AuthInfo is added only when none was stored for this
                                    // host, so a host that authenticated once is never listed
                                    // twice.
                                    if (find == null)
                                    {
                                        //ID、Password保存
                                        AuthInfo info = new AuthInfo();
                                        info.Host = uri.Host;
                                        info.UserId = userId;
                                        info.Password = passWord;
                                        m_AuthInfoList.Add(info);
                                    }
                                    logger.WriteInfoLog("Success authentication.");
                                }
                                else
                                {
                                    throw wex;
                                }
                            }
                            else
                            {
                                throw wex;
                            }
                        }

                        // After redirects ResponseUri is the final address, and the fallback file
                        // name below is taken from its last segment instead of the requested one.
                        if (webResponse.ResponseUri != null)
                        {
                            //google等でヘッダーからcontent-dispositionが取れない場合があるのでリダイレクトURLを使ってみる
                            uri = webResponse.ResponseUri; 
                        }

                        for (int i = 0; i < webResponse.Headers.Count; ++i)
                        {
                            logger.WriteInfoLog("{0}:{1}", webResponse.Headers.GetKey(i), webResponse.Headers.Get(i));
                            if (string.Compare(webResponse.Headers.GetKey(i), "Content-Length", true) == 0)
                            {
                                // UInt32.Parse throws on a length above 4294967295 or on a
                                // non-numeric value, which aborts the download through the outer
                                // catch. Without the header fileSize stays 0.
                                fileSize = UInt32.Parse(webResponse.Headers.Get(i));
                            }
                            if (string.Compare(webResponse.Headers.GetKey(i), "Content-Type", true) == 0)
                            {
                                contentType = webResponse.Headers.Get(i);
                            }

                            if (string.Compare(webResponse.Headers.GetKey(i), "Content-Disposition", true) == 0)
                            {
                                disposition = webResponse.Headers.Get(i);
                            }
                        }

                        // Both the plain filename= and the extended filename*= forms are matched.
                        // The first successful match wins, so whichever form appears first in the
                        // header is used.
                        if(string.IsNullOrEmpty(disposition) == false)
                        {
                            //ファイル名を'Content-Disposition'ヘッダーから取得する
                            Regex re = new Regex(@"filename\s*=\s*(?:""(?<filename>[^""]*)""|(?<filename>[^;]*))|filename\*\s*=\s*(?:""(?<filename>[^""]*)""|(?<filename>[^;]*))",
                                RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

                            MatchCollection matches = re.Matches(disposition);
                            foreach (Match match in matches)
                            {
                                if (match.Success)
                                {
                                    // The group collection's ToString is tested for "filename*" to
                                    // tell the extended form from the plain one.
                                    string str = match.Groups.SyncRoot.ToString();
                                    if (str.Contains("filename*"))
                                    {
                                        string targetFileName = "";
                                        // The extended form is charset'language'name. For
                                        // "UTF-8''a%20b.png" the empty language is dropped, giving
                                        // ["UTF-8", "a%20b.png"], so charset becomes UTF-8 and the
                                        // name is the last part.
                                        string[] extValueParts = match.Groups["filename"].Value.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (extValueParts.Length == 0)
                                        {
                                            continue;
                                        }

                                        if (extValueParts.Length > 1)
                                        {
                                            charset = extValueParts[0];
                                        }
                                        targetFileName = extValueParts[extValueParts.Length - 1];

                                        if (string.IsNullOrEmpty(targetFileName))
                                        {
                                            continue;
                                        }

                                        fileName = targetFileName;
                                        isAutoGenFileName = false;
                                        break;
                                    }
                                    else
                                    {
                                        fileName = match.Groups["filename"].Value;
                                        isAutoGenFileName = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // Without a usable Content-Disposition name the name comes from the URL,
                        // and isAutoGenFileName lets the registry step below append an extension
                        // from the content type.
                        if (string.IsNullOrEmpty(fileName) == true)
                        {
                            if ((uri.Segments.Length == 1) && (uri.Segments[uri.Segments.Length - 1] == "/"))
                            {
                                fileName = uri.Host;
                            }
                            else
                            {
                                fileName = uri.Segments[uri.Segments.Length - 1];
                            }
                            isAutoGenFileName = true;
                        }

                        // MIME encoded-word names are =?charset?B|Q?text?=. Splitting
                        // "=?UTF-8?B?YQ==?=" on '?' gives ["=", "UTF-8", "B", "YQ==", "="], so
                        // index 1 is the charset, 2 the encoding and 3 the data, and at least five
                        // parts are needed.
                        if (fileName.StartsWith("=?") == true && fileName.EndsWith("?=") == true)
                        {
                            try
                            {
                                //"=?ISO-8859-1?Q?ddと個人=95情=95=8d=82=f0=95=?="
                                string[] encodedWordParts = fileName.Split(new char[] { '?' });
                                if (encodedWordParts.Length > 4)
                                {
                                    string charName = encodedWordParts[1];
                                    // B means base64 and Q means quoted-printable. A decoding
                                    // failure is only logged and the name keeps its encoded form.
                                    if (encodedWordParts[2].ToLower() == "b")
                                    {
                                        System.Text.Encoding encbase64 = System.Text.Encoding.GetEncoding(charName);
                                        if (encbase64 != null)
                                        {
                                            fileName = encbase64.GetString(System.Convert.FromBase64String(encodedWordParts[3]));
                                        }
                                    }
                                    else if (encodedWordParts[2].ToLower() == "q")
                                    {
                                        fileName = SysUtil.DecodeQuotedPrintable(encodedWordParts[3], charName);
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                logger.WriteErrorLog(ex1.Message);
                                logger.WriteErrorLog(ex1.StackTrace);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Percent-encoded names are decoded with the charset taken from
                                // filename*, which is UTF-8 unless that header named another. An
                                // unknown charset name throws inside GetEncoding and the name is
                                // kept undecoded.
                                fileName = HttpUtility.UrlDecode(fileName, System.Text.Encoding.GetEncoding(charset));
                            }
                            catch (Exception ex1)
                            {
                                logger.WriteErrorLog(ex1.Message);
                                logger.WriteErrorLog(ex1.StackTrace);
                            }
                        }

                        // Characters not allowed in Windows file names are replaced with "_"
                        // before the name is used in any path.
                        fileName = SysUtil.ReplaceInvalidFileNameChars(fileName, "_");

                        var ext = System.IO.Path.GetExtension(fileName);

                        if (contentType != null)
                        {
                            // Parameters are removed, so "image/png; charset=x" becomes
                            // "image/png" both for the registry lookup and for the content-type
                            // list check below.
                            var results = contentType.Split(SysUtil.HeaderValueSplitter, StringSplitOptions.RemoveEmptyEntries);
                            if (results.Length != 0)
                            {
                                contentType = results[0];
                            }
                        }

                        // HKCR\MIME\Database\Content Type\<type> holds the usual extension in its
                        // Extension value. The key is opened for reading only.
                        if ((string.IsNullOrEmpty(contentType) == false) && isAutoGenFileName)
                        {
                            using (RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
                                "MIME\\Database\\Content Type",
                                Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                                RegistryRights.ExecuteKey))
                            {
                                if (regKey != null)
                                {
                                    using (RegistryKey fokey = regKey.OpenSubKey(contentType,
                                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                                        RegistryRights.ExecuteKey))
                                    {
                                        if (fokey != null)
                                        {
                                            string exte = fokey.GetValue("Extension", "").ToString();
                                            if (!String.IsNullOrEmpty(exte))
                                            {
                                                // For image/bmp the extension is set to ".bmp"
                                                // whatever the registry holds.
                                                if (String.Compare(contentType, @"image/bmp", true) == 0)
                                                {
                                                    exte = ".bmp";
                                                }
                                                // The extension is appended, not swapped, so "photo"
                                                // with image/png becomes "photo.png" and "a.jpeg"
                                                // with image/jpeg registered as ".jpg" becomes
                                                // "a.jpeg.jpg".
                                                if (ext != exte)
                                                {
                                                    //拡張子が違っていたら取得した拡張子を付与
                                                    fileName = fileName + exte;
                                                    ext = exte;
                                                }
                                            }

                                            fokey.Close();
                                        }
                                    }

                                    regKey.Close();
                                }
                            }
                        }

                        // When downloads are allowed the user picks the target path in a save
                        // dialog, and cancelling ends the download before any item is listed.
                        // Otherwise the file goes to the fixed download directory.
                        if (GrobalInfo.AllowFileDownload)
                        {
                            //ファイル名を保存ダイアログ
                            StringBuilder strbFileName = new StringBuilder(512);

                            bool result = ShowSaveFileDialog(GrobalInfo.MainWindowHandle, FenvaNia.Properties.Resources.dlgComTitle,
                                "All Files(*.*)|*.*||", fileName, null, strbFileName);

                            if (result == true)
                            {
                                filePath = strbFileName.ToString();
                            }
                            else
                            {
                                logger.WriteInfoLog("DL cancel.[save dialog]");
                                return;
                            }
                        }
                        else
                        {
                            filePath = System.IO.Path.Combine(GrobalInfo.DownloadDir, fileName);
                        }

                        // When downloads are not allowed, only the listed content types or the
                        // listed extensions pass, unless AllowDownloadLimit is set. A file with no
                        // extension also needs an octet-stream or empty content type.
                        if (GrobalInfo.AllowFileDownload == false)
                        {
                            if (GrobalInfo.AllowDownloadLimit == false)
                            {
                                var contentTypes = contentType.Split(SysUtil.HeaderValueSplitter, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var item1 in contentTypes)
                                {
                                    if (SysUtil.AllowContentTypeList.Contains(item1) == true)
                                    {
                                        isAllowFileDL = true;
                                        break;
                                    }
                                }

                                if ((string.IsNullOrEmpty(contentType) == true) || (isAllowFileDL == false))
                                {
                                    //allowed file extension
                                    if (string.IsNullOrEmpty(ext) == true ||
                                       ((ext.ToLower() != ".doc") && (ext.ToLower() != ".docx") &&
                                       (ext.ToLower() != ".xls") && (ext.ToLower() != ".xlsx") &&
                                       (ext.ToLower() != ".ppt") && (ext.ToLower() != ".pptx") &&
                                       (ext.ToLower() != ".pdf") && (ext.ToLower() != ".png") &&
                                       (ext.ToLower() != ".gif") && (ext.ToLower() != ".jpeg") &&
                                       (ext.ToLower() != ".jpg") && (ext.ToLower() != ".bmp") &&
                                       (ext.ToLower() != ".html") && (ext.ToLower() != ".htm") &&
                                       (ext.ToLower() != ".shtml") && (ext.ToLower() != ".phtml") &&
                                       (ext.ToLower() != ".xml") && (ext.ToLower() != ".zip") &&
                                       (ext.ToLower() != ".txt") && (ext.ToLower() != ".csv") &&
                                       (ext.ToLower() != ".log") && (ext.ToLower() != ".wmf") &&
                                       (ext.ToLower() != ".emf") && (ext.ToLower() != ".jps") &&
                                       (ext.ToLower() != ".jpe") && (ext.ToLower() != ".tif") &&
                                       (ext.ToLower() != ".tiff") && (ext.ToLower() != ".xdw") &&
                                       (ext.ToLower() != ".xct") && (ext.ToLower() != ".xdw")))
                                    {
                                        ShowMessaboxFromThread(string.Format(FenvaNia.Properties.Resources.msgNotDownload, fileName),
                                            MessageBoxImage.Exclamation, MessageBoxButton.OK);

                                        logger.WriteErrorLog("DL error.[no ext or not supported ext]");
                                        return;
                                    }
                                }

                                // This check runs even when the content type is on the allowed
                                // list, so an extensionless file declared as, say, image/png is
                                // refused here.
                                if (string.IsNullOrEmpty(ext) && string.IsNullOrEmpty(contentType) == false &&
                                    contentType.ToLower() != "application/octet-stream" && contentType.ToLower() != "application/x-unknown-octet-stream")
                                {
                                    ShowMessaboxFromThread(string.Format(FenvaNia.Properties.Resources.msgNotDownload, fileName),
                                        MessageBoxImage.Exclamation, MessageBoxButton.OK);

                                    logger.WriteErrorLog("DL error.[no ext but type is invalid]");
                                    return;
                                }
                            }

                            // The target path is rebuilt from the name held by the rename view
                            // model, always inside the download directory.
                            RenameDialogViewModel vm = new RenameDialogViewModel(fileName, false);

                            fileName = vm.FileName;
                            filePath = System.IO.Path.Combine(GrobalInfo.DownloadDir, fileName);
                        }

                        logger.WriteInfoLog("ImgFileDownloadStart");
                        // The download item is created synchronously on the UI thread so that item
                        // is set before the read loop refers to it.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                item = new DownloadItemViewModel(fileName, filePath, fileSize);
                                item.IsReady = true;
                                AddDownloadItem(item);
                            }));

                        using (System.IO.Stream stream = webResponse.GetResponseStream())
                        {
                            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                            {
                                // Data is copied in 4096-byte blocks. Each progress update is
                                // posted without waiting, so the copy never blocks on the UI.
                                byte[] buffer = new byte[1024 * 4];
                                uint totalBytesRead = 0;
                                UInt32 bytesRead;
                                while ((bytesRead = (UInt32)stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    totalBytesRead += bytesRead;

                                    fs.Write(buffer, 0, Convert.ToInt32(bytesRead));

                                    //ProgressBarの値を変更
                                    if (item != null)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                item.FileSize = (UInt32)totalBytesRead;
                                                // Percentage is bytes read over Content-Length. For
                                                // 2048 of 8192 bytes it is 25.
                                                item.ProcessPercentage = ((double)totalBytesRead / (double)fileSize) * 100;
                                            }));
                                    }
                                }
                            }
                        }

                        logger.WriteInfoLog("ImgFileDownloadFileCompleted");
                        // Completion is posted after both streams are disposed, so the file is
                        // complete on disk when the item is marked complete.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                item.IsComplete = true;
                                item.ProcessPercentage = 100;
                            }));
                    }
                    catch (Exception ex)
                    {
                        // A failure after the item was created marks it as an error and deletes
                        // the partly written file. A delete failure is only logged.
                        if (item != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.IsError = true;
                                }));

                            if (File.Exists(item.FilePath))
                            {
                                try
                                {
                                    File.Delete(item.FilePath);
                                }
                                catch (Exception ex1)
                                {
                                    logger.WriteErrorLog(ex1.Message);
                                    logger.WriteErrorLog(ex1.StackTrace);
                                }
                            }
                        }
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);

                        if (!isFourceCancel)
                        {
                            ShowMessaboxFromThread(string.Format(FenvaNia.Properties.Resources.msgDlFailed, fileName),
                                MessageBoxImage.Exclamation, MessageBoxButton.OK);
                        }
                    }
                    finally
                    {
                        // Runs on every exit, including the early returns after the save dialog or
                        // a refused type, so the request and response are always released.
                        if (webRequest != null)
                        {
                            webRequest.Abort();
                        }
                        if (webResponse != null)
                        {
                            webResponse.Close();
                        }
                        if (item != null)
                        {
                            // IsReady is cleared on every exit once the item exists, whether the
                            // download succeeded or failed.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    item.IsReady = false;
                                }));
                        }
                    }
                }
            }
        }
#endif
        #endregion
    }
}
