/*
 * Handles the main window's menu, bookmark and address-bar events, routing each either to the
 * active browser host or to the tab collection. Most handlers read browser state on the browser's
 * own dispatcher and then act on the view's dispatcher from the Completed callback, so the
 * captured values are already set when they are used. Bookmark opening follows one shared
 * decision: Ctrl opens a new tab, an active browser navigates in place, a non-Web tab is replaced
 * by a browser that keeps the tab's uid, and otherwise a new tab is added. The common-bookmark
 * refresh fetches the shared policy through a native call, may fetch the private policy too, and
 * rebuilds CommonBookmarkData from whichever policy supplies the bookmarks.
 */
using AngleSharp.Html.Parser;
using SecureBrowserUserControl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy;
using COLOR = System.Windows.Media.Color;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        public void BookMarkClick(object sender, MouseButtonEventArgs e)
        {
            Grid target = sender as Grid;
            // The bookmark row is expected to be a Grid with exactly three children whose first
            // child is a TextBlock holding the URL; any other layout, and any empty text, is
            // ignored.
            if (target == null || target.Children.Count != 3) return;
            TextBlock tb = target.Children[0] as TextBlock;
            if (tb == null) return;
            if (String.IsNullOrEmpty(tb.Text))
            {
                return;
            }
            ModifierKeys mods = Keyboard.Modifiers;
            // Ctrl held opens the bookmark in a newly created browser tab, resizes the tabs for
            // the extra one, and only then navigates that tab's content.
            if ((mods & ModifierKeys.Control) > 0)
            {
                var tabWin = CreateTabWindow(AppType.Browser, tb.Text, true, true);

                // TAB幅変更
                ((SSBProMainWindow)View).ResizeTabWidth();

                ((AppContainerBase)tabWin.Content).NavigateUrl(tb.Text);
                
            }
            else
            {
                // When the active host is already a browser, it simply navigates in place and no
                // tab is created or replaced.
                if (ActiveAppHost != null && ActiveAppHost.AppTye == AppType.Browser)
                {
                    ActiveAppHost.NavigateUrl(tb.Text);
                    return;
                }
                var url = tb.Text;
                var appWin = SelectedItem;
                if (appWin != null)
                {
                    // A selected tab whose content is not Web type has its app removed and a new
                    // browser created in the same tab window; copying the old uid keeps the tab's
                    // identity, and navigation starts only after the browser is placed as the
                    // tab's content.
                    if (((AppContainerBase)appWin.Content).AppTye != AppType.Web)
                    {
                        var dispOpe = View.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            RemoveApp((AppContainerBase)appWin.Content);
                            var br = CreateApp(AppType.Browser, url, false, View.WindowHandle);
                            br.uid = appWin.uid;
                            appWin.Content = br;
                            br.NavigateUrl(url);
                        }), null);

                        // The property notifications wait for Completed because the swap runs
                        // asynchronously; raising them earlier would refresh print, search and
                        // address state against the old app.
                        dispOpe.Completed += new EventHandler((s, arg) =>
                        {
                            OnPropertyChanged("EnablePrint");
                            OnPropertyChanged("EnableSearch");
                            OnPropertyChanged("IsAddressEnable");
                        });
                        return;
                    }
                    else
                    {
                        // タブを開いて遷移
                        ((SSBProMainWindow)View).InitialTabablzControl.Dispatcher.Invoke(new Action(() =>
                        {
                            AddNewTabWindow(url, true);
                        }));

                        View.Dispatcher.Invoke(new Action(() =>
                        {
                            // TAB幅変更
                            ((SSBProMainWindow)this.View).ResizeTabWidth();
                        }));

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same routing as BookMarkClick when Return is pressed on a bookmark menu
        /// item, except that there is no Ctrl branch and directory items are ignored, so only leaf
        /// entries navigate.
        /// </summary>
        public void BookMarkKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                MenuItem target = sender as MenuItem;
                if (target != null && target.DataContext != null)
                {
                    TreeDataViewModel data = target.DataContext as TreeDataViewModel;
                    if (data != null && !data.IsDirectory)
                    {
                        // Unlike BookMarkClick, this branch reads ActiveAppHost with no null
                        // check.
                        if (ActiveAppHost.AppTye == AppType.Browser)
                        {
                            ActiveAppHost.NavigateUrl(data.ItemUrl);
                            return;
                        }
                        var url = data.ItemUrl;
                        var appWin = SelectedItem;
                        if (appWin != null)
                        {
                            if (((AppContainerBase)appWin.Content).AppTye != AppType.Web)
                            {
                                var dispOpe = View.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    RemoveApp((AppContainerBase)appWin.Content);
                                    var br = CreateApp(AppType.Browser, url, false, View.WindowHandle);
                                    br.uid = appWin.uid;
                                    appWin.Content = br;
                                    br.NavigateUrl(url);
                                }), null);

                                dispOpe.Completed += new EventHandler((s, arg) =>
                                {
                                    OnPropertyChanged("EnablePrint");
                                    OnPropertyChanged("EnableSearch");
                                    OnPropertyChanged("IsAddressEnable");
                                });
                                return;
                            }
                            else
                            {
                                // タブを開いて遷移
                                ((SSBProMainWindow)View).InitialTabablzControl.Dispatcher.Invoke(new Action(() =>
                                {
                                    AddNewTabWindow(url, true);
                                }));

                                View.Dispatcher.Invoke(new Action(() =>
                                {
                                    // TAB幅変更
                                    ((SSBProMainWindow)this.View).ResizeTabWidth();
                                }));

                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 証明書マークボタン クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void SecureIconClick(object sender, RoutedEventArgs e)
        {
            // Only a browser host has a certificate popup, so the click flips IsCertInfoOpend just
            // in that case and does nothing for other app types.
            if (ActiveAppHost.AppTye == AppType.Browser)
            {
                IsCertInfoOpend = !IsCertInfoOpend;
            }
        }

        /// <summary>
        /// Escapeキー押下イベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void EscapeKeyDown(object sender, RoutedEventArgs e)
        {
            // Escape restores the address bar to the browser's real location, discarding anything
            // typed; with no selected tab or a non-browser host nothing happens.
            if (SelectedItem == null) return;
            var url = "";
            var br = ActiveAppHost as BrowserControl;
            if (br != null)
            {
                // テキストをブラウザの URL に戻す
                var dispOpe = br.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The URL is read on the browser's dispatcher, and the closure's local is
                    // filled before Completed fires, which is why the check below sees the real
                    // value.
                    url = br.GetLocationUrl();
                }), null);

                dispOpe.Completed += new EventHandler((s, arg) =>
                {
                    // An empty location leaves the address bar as it is; otherwise location,
                    // security icons and focus are updated together on the view's dispatcher, in
                    // that order.
                    if (!string.IsNullOrEmpty(url))
                    {
                        View.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            OnRequestLocationChanged(url);
                            OnRequestSecurityStateChanged(IsSecure, IsTrustSite);
                            OnRequestControlFocus(typeof(CustomAddressTextbox));
                        }), null);
                    }
                });
            }
        }

        /// <summary>
        /// コンテキストメニュー ブックマーク タブでリンクを開くクリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void BookMarkOpenNewTabClick(object sender, RoutedEventArgs e)
        {
            MenuItem target = sender as MenuItem;
            if (target != null && target.DataContext != null)
            {
                TreeDataViewModel data = target.DataContext as TreeDataViewModel;
                if (data != null)
                {
                    // Always creates a new browser tab, even when the active host is a browser,
                    // and navigates it after the tab widths are adjusted.
                    var tabWin = CreateTabWindow(AppType.Browser, data.ItemUrl, true, true);

                    // TAB幅変更
                    ((SSBProMainWindow)this.View).ResizeTabWidth();

                    ((AppContainerBase)tabWin.Content).NavigateUrl(data.ItemUrl);
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー ブックマーク リンクのアドレスをコピーメニュークリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void BookMarkCopyUrlClick(object sender, RoutedEventArgs e)
        {
            MenuItem target = sender as MenuItem;
            if (target != null && target.DataContext != null)
            {
                TreeDataViewModel data = target.DataContext as TreeDataViewModel;
                if (data != null)
                {
                    try
                    {
                        // Directory nodes are not excluded, so copying a folder copies whatever
                        // ItemUrl it holds.
                        Clipboard.SetDataObject(data.ItemUrl);
                    }
                    catch (COMException)
                    {
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 証明書ポップアップボタン  クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void ShowCertClick(object sender, RoutedEventArgs e)
        {
            var br = ActiveAppHost as BrowserControl;
            if (br != null)
            {
                // The certificate popup is closed first, so it does not stay over the dialog that
                // opens next.
                IsCertInfoOpend = false;
                br.Dispatcher.BeginInvoke(new Action(() =>
                {
                    br.ShowCertificateDialog();
                }), null);
            }
        }

        public void MainViewActivated(object sender, EventArgs e)
        {
            // isFirst skips the very first activation, presumably the window's initial show, and
            // every later activation restores focus to the current tab item.
            if (!isFirst)
            {
                SetTabItemFocus();
            }
            isFirst = false;
        }

        /// <summary>
        /// 共通ブックマーク追加 コンテキストメニュー クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void AddBookmarkClick(object sender, RoutedEventArgs e)
        {
            var br = ActiveAppHost as BrowserControl;
            if (br != null)
            {
                string title = "";
                string url = "";
                // The title and URL are read on the browser's dispatcher because they belong to
                // the browser control; the bookmark is added on the view's dispatcher once both
                // are known.
                IsCertInfoOpend = false;
                var dispOpe = br.Dispatcher.BeginInvoke(new Action(() =>
                {
                    title = br.PageTitle;
                    url = br.PageUrl;
                }), null);

                dispOpe.Completed += new EventHandler((s, arg) =>
                {
                    if (url.StartsWith("http://") || url.StartsWith("https://"))
                    {
                        View.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AddBookmark(sender, title, url);
                        }), null);
                    }
                });
            }
        }

        /// <summary>
        /// ダウンロードメニュー クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void DownloadMenuClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("DownloadMgrClick");

            // ダウンロードファイル一覧表示
            ShowBookmarkDownloadMgrWinsow(ManagerKind.DOWNLOAD);
        }

        /// <summary>
        /// 共通ブックマークメニュー クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void BookmarkMgrClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("BookmarkMgrClick");
            ShowBookmarkDownloadMgrWinsow(ManagerKind.BOOKMARK);
        }

        /// <summary>
        /// 共通ブックマークメニュー 更新メニュー クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void CommonBkRefreshClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("CommonBK Refresh Click.");
            const uint SSBAUTH_SUCCESS = 0x00000000;
            const uint SSBAUTH_UNTRUSTED_ROOT_SRV = 0x80000003;
            const uint SSBAUTH_BUFFER_SHORT = 0x80000005;
            SSGPolicy defPolicy = null;
            string json;
            uint ret = 0;
            bool isLogout = false;
            IsPolicyUpdateLogout = false;
            bool isRet = false;
            bool isOk = true;

            // The reply buffer starts at 1 MiB (1,048,576 bytes) and is only enlarged when the
            // native call reports it too short.
            uint blobsize = 1024 * 1024 * 1;
            byte[] blob = new byte[blobsize];
            Int32 retry = 0;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The temporary private policy is cleared before the fetch and again in finally,
                // so a value found later comes only from work done during this refresh.
                m_PrivatePolicyTemp = null;

                // 共有ポリシー取得
                do
                {
                    uint size = 0;
                    // At most two native calls are made: a short buffer on the first call raises
                    // retry to 1 and reallocates, and a second short result raises it to 2, so the
                    // third pass breaks out with ret still SSBAUTH_BUFFER_SHORT, which falls into
                    // the error branch below.
                    if (retry > 1)
                    {
                        break;
                    }
                    logger.WriteInfoLog("Get SSG Policy.{0}:{1}:{2}:{3}", ServerAddress, ServerPort, ClientCertName, SerialNo);
                    // ServerPort is parsed here, so a non-numeric port throws FormatException into
                    // the catch; the serial number is lower-cased before it is sent.
                    ret = ssbauth_getpolicyinfoonly(ServerAddress, uint.Parse(ServerPort), 0, ClientCertName, blob, blobsize, ref size, TlsVerson, SerialNo.ToLower());
                    if (ret == SSBAUTH_BUFFER_SHORT)
                    {
                        logger.WriteWarnLog("INFO buffer is short.[{0}][{1}]", blobsize.ToString(), size.ToString());
                        // The new buffer is one byte larger than the size the call reported; for
                        // example, a reported size of 2,000,000 gives a 2,000,001-byte buffer for
                        // the retry.
                        blobsize = size + 1;
                        blob = new byte[blobsize];
                        retry++;
                    }
                }
                while (ret == SSBAUTH_BUFFER_SHORT);

                // An untrusted server root is only logged as a warning here; since it is not
                // success, it still leads to the error notification below.
                if (ret == SSBAUTH_UNTRUSTED_ROOT_SRV)
                {
                    logger.WriteWarnLog("Result SSBAUTH_UNTRUSTED_ROOT_SRV");
                }

                logger.WriteInfoLog("Result Get SSG Policy.[{0}]", ret.ToString("X"));
                if (ret == SSBAUTH_SUCCESS)
                {
                    // A zero first byte means nothing was written, so parsing is skipped and
                    // defPolicy stays null.
                    if (blob != null && blob[0] != 0)
                    {
                        // ダウンロードした文字列をデコード
                        json = DecodeUTF8(blob);

                        if (!String.IsNullOrEmpty(json))
                        {
                            // Any text after the last closing brace is cut off; for example,
                            // "{\"a\":1}xyz" becomes "{\"a\":1}". With no closing brace at all the
                            // result is empty, and ReadObject throws into the catch.
                            if (!json.EndsWith("}"))
                            {
                                json = json.Substring(0, json.LastIndexOf("}") + 1);
                            }
                            // Json指定された共有ポリシーをパース
                            DataContractJsonSerializer dcjs = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(SSGPolicy));
                            using (MemoryStream buffer = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                            {
                                defPolicy = (SSGPolicy)dcjs.ReadObject(buffer);
                            }
                            if (defPolicy != null && defPolicy.general != null)
                            {
                                // The host name from the shared policy is stored globally as soon
                                // as it has been parsed, before it is known whether the bookmarks
                                // can be refreshed.
                                GrobalInfo.HostName = defPolicy.general.hostname;
                            }
                        }
                    }
                }
                else
                {
                    if (View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(FenvaNia.Properties.Resources.msgRefreshError);
                    }
                    // Setting isOk to false before returning stops finally from showing the
                    // success message; the cursor is still restored there.
                    isOk = false;
                    return;
                }

                //ポリシー通信プライベートタグがあった場合は通信に
                if (GrobalInfo.ProfileServiceEnabled && m_PrivatePolicy != null)
                {
                    bool providerflg = false;
                    // The first API entry named "profile-service" decides whether the private
                    // policy may be fetched again; if there is no such entry, the existing private
                    // policy is kept and only a warning is logged.
                    if (defPolicy.apiinfo != null && defPolicy.apiinfo.item != null && defPolicy.apiinfo.item.Length > 0)
                    {
                        foreach (SSGPolicy.ApiInfo.Item sp in defPolicy.apiinfo.item)
                        {
                            if (sp.name != null && sp.name == "profile-service")
                            {
                                providerflg = sp.enable;
                                break;
                            }
                        }
                    }

                    if (providerflg)
                    {
                        //ポリシー通信プライベートタグ再取得
                        isRet = GetPrivatePolicy(false);
                        // A failed re-fetch is tolerated as long as the current private policy
                        // still has a commonpolicy; only when that is missing does the refresh
                        // report an error.
                        if (!isRet)
                        {
                            if (m_PrivatePolicy == null || m_PrivatePolicy.commonpolicy == null)
                            {
                                if (View != null)
                                {
                                    ((SSBProMainWindow)View).ShowNotify(FenvaNia.Properties.Resources.msgRefreshError);
                                }
                                isOk = false;
                                return;
                            }
                        }
                        // A logout triggered by the policy update ends the refresh at once;
                        // isLogout suppresses the success message in finally.
                        if (IsPolicyUpdateLogout)
                        {
                            isLogout = true;
                            return;
                        }
                    }
                    else
                    {
                        logger.WriteWarnLog("profile service not available.");
                    }
                }

                logger.WriteInfoLog("Refresh CommonBookmark.");
                CommonBookmark tmpcm = null;
                // When a private policy with common bookmarks exists, only the freshly fetched
                // temporary copy is used, and the shared policy's bookmarks are never used as a
                // fallback. If no fresh copy exists, tmpcm stays null and the refresh reports an
                // error.
                if (m_PrivatePolicy != null && m_PrivatePolicy.commonbookmark != null)
                {
                    if (m_PrivatePolicyTemp != null && m_PrivatePolicyTemp.commonbookmark != null)
                    {
                        logger.WriteInfoLog("Use PrivatePolicy CommonBookmark.");
                        tmpcm = m_PrivatePolicyTemp.commonbookmark;
                    }
                    else
                    {
                        logger.WriteInfoLog("PrivatePolicy CommonBookmark none.");
                    }
                }
                else
                {
                    logger.WriteInfoLog("Use DefaultPolicy CommonBookmark.");
                    tmpcm = defPolicy.commonbookmark;
                }
                if (tmpcm != null)
                {
                    this.CommonBookmarkData.Clear();
                    this.VirCommonBkData = CreateServerBookmarkData(tmpcm, BookmarkKind.COMMON);
                    // With apps present or private bookmarks allowed, the common bookmarks appear
                    // as one folder node, and an empty folder gets a disabled placeholder entry.
                    // Otherwise the folder's children are added directly at the top level.
                    if (this.m_AppList.Count > 0 || GrobalInfo.AllowPrivateBookmark)
                    {
                        if (VirCommonBkData.Nodes.Count == 0)
                        {
                            TreeDataViewModel data = new TreeDataViewModel(FenvaNia.Properties.Resources.miEmpty, "", false, (BitmapImage)null);
                            data.IsEnabled = false;
                            VirCommonBkData.Nodes.Add(data);
                        }
                        this.CommonBookmarkData.Add(VirCommonBkData);
                    }
                    else if (VirCommonBkData != null && VirCommonBkData.Nodes != null)
                    {
                        foreach (TreeDataViewModel data in VirCommonBkData.Nodes)
                        {
                            this.CommonBookmarkData.Add(data);
                        }
                    }
                }
                else
                {
                    logger.WriteInfoLog("CommonBookmark not update.");
                    if (View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(FenvaNia.Properties.Resources.msgRefreshError);
                    }
                    // Clearing isOk here reports failure without returning; finally still runs and
                    // skips the success message.
                    isOk = false;
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.StackTrace);
                logger.WriteErrorLog("GetSecureProxyInfo Error[{0}]", ex.Message);
            }
            finally
            {
                // Every exit path, including the early returns, restores the cursor and drops the
                // temporary private policy here.
                Mouse.OverrideCursor = null;
                m_PrivatePolicyTemp = null;

                // Success is shown only when no logout occurred and no failing branch cleared
                // isOk.
                if (!isLogout && isOk && View != null)
                {
                    ((SSBProMainWindow)View).ShowNotify(FenvaNia.Properties.Resources.dlgUpdateComBookSuccess);
                }
            }
        }

        /// <summary>
        /// ページを保存クリックイベント
        /// </summary>
        /// <param name="sender">イベント発火ボタン</param>
        /// <param name="e">イベント引数</param>
        public void SavePageMenuClick(object sender, RoutedEventArgs e)
        {
            logger.WriteInfoLog("SavePageMenuClick");
            var br = ActiveAppHost as BrowserControl;
            if (br != null)
            {
                br.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The WebView2 Save As dialog is started on the browser's dispatcher; its
                    // returned task is not awaited, so this handler does not wait for the save.
                    br.InnerBrowser.CoreWebView2.ShowSaveAsUIAsync();
                }), null);
            }
        }

    }
}
