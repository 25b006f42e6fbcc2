/*
 * Runs the main browser window's startup and policy steps: it hooks the window's Win32 message
 * stream, picks the first page and loads it into the selected tab, and copies the default policy
 * object into GrobalInfo, using fallbacks for entries that are absent. SetDefaultPolicy writes
 * PageAfterLogin, PageNewTab and IsReadonlyAddress, and NavigatePortalSite reads them, so the page
 * chosen follows whichever policy was applied last. SaveUserdataRetry repeats the user data save
 * behind confirmation dialogs until it succeeds or the user stops. CloseModalWindows uses UI
 * Automation to close dialogs that block the main window. Small helpers pull wheel deltas out of
 * message parameters, and a certificate callback accepts only TLS results with no errors.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Automation;
using System.Diagnostics;
using System.Linq.Expressions;
using System.IO;
using System.IO.Pipes;
using System.Web;
using WpfCommonLib;
using SecureBrowserUserControl;
using System.Windows.Controls;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml.Serialization;

using System.Windows.Threading;

namespace FenvaNia
{
    /// <summary>
    /// ViewModel
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase,
        IRequestTabStateChangeViewModel,
        IRequestControlFocusViewModel,
        IRequestLocationChangedViewModel,
        IRequestStatusTextChangedViewModel,
        IRequestSecurityStateChangeViewModel
    {
        #region 起動時処理
        /// <summary>
        /// ソースフックを取る
        /// </summary>
        public void SetWindowMessageHook()
        {
            // Without a view there is no window to hook, so the call does nothing and can be
            // repeated later.
            if (this.View != null)
            {
                // Casting the view to Window throws if the view is some other kind of object.
                WindowInteropHelper wih = new WindowInteropHelper((Window)this.View);
                // The handle stays IntPtr.Zero until the native window exists. Calling this method
                // too early therefore adds no hook, and a later call can still add it.
                if (wih != null && wih.Handle != IntPtr.Zero)
                {
                    // Because of this check the hook is added at most once, however many times the
                    // method is called.
                    if (this.m_WinSource == null)
                    {
                        // The source and the hook delegate are both kept in fields. Holding the
                        // delegate keeps it reachable for as long as the window sends messages to
                        // WndProc.
                        this.m_WinSource = HwndSource.FromHwnd(wih.Handle);
                        this.m_WinSourceHook = new HwndSourceHook(WndProc);
                        // From here on, every message sent to the window passes through WndProc
                        // before WPF handles it.
                        this.m_WinSource.AddHook(this.m_WinSourceHook);
                    }
                }
            }
        }

        /// <summary>
        /// 表示するポータルサイトを取得しWebViewに読込む
        /// </summary>
        public void NavigatePortalSite()
        {
            //「ポータルサイト候補」が有効になりません
            this.logger.WriteInfoLog("View PortalSite.");

            //起動URL
            string url = "";

            //起動URLチェック
            Uri uriLaunch;
            // A launch address is used only when the address is not read-only, the string parses
            // as an absolute URI and it begins with "http" in any letter case. The prefix test
            // also lets "https" through. An address that fails any of these tests falls through to
            // the policy-driven choices below.
            if (!this.GrobalInfo.IsReadonlyAddress && !string.IsNullOrEmpty(GrobalInfo.LaunchUrl) &&
                Uri.TryCreate(this.GrobalInfo.LaunchUrl, UriKind.Absolute, out uriLaunch) &&
                GrobalInfo.LaunchUrl.ToLower().StartsWith("http"))
            {
                // AbsoluteUri is the normalized form of the parsed address, which can differ in
                // escaping or case from the raw LaunchUrl string.
                url = uriLaunch.AbsoluteUri;
            }
            else if (GrobalInfo.PageAfterLogin == 0)
            {
                // PageAfterLogin 0 selects the portal. When the browser11 policy entry is absent,
                // SetDefaultPolicy stores 0, so the portal is the default.
                url = PortalUrl;
            }
            else if (GrobalInfo.PageNewTab == 0)
            {
                // Reached only when PageAfterLogin is not 0 and PageNewTab is 0. In that case the
                // tab opens blank.
                url = "about:blank";
            }
            else
            {
                //バブリーお気に入りが動いておりません
                url = Path.Combine(GrobalInfo.QuickAccessDirPath, "index.html");
            }
            // Raises the change notification so that any binding on IsAddressEnable reads its
            // value again at this point.
            OnPropertyChanged("IsAddressEnable");

            //再表示 edge, cefSharpblankを再表示
            //「ポータルサイト候補」が有効になりません
            if(string.Compare(url, "about:blank") != 0 && this.SelectedItem != null)
            {
                // The null check covers a tab whose content is not an AppContainerBase.
                AppContainerBase appWin = this.SelectedItem.Content as AppContainerBase;
                // Navigation is skipped for tabs whose AppTye is BLANK and for tabs whose content
                // is not an AppContainerBase.
                if (appWin != null && appWin.AppTye != AppType.BLANK)
                {
                    //--------------------------------------------------------------
                    //使用上の注意を表示したときに徐々にポータルサイトが現れる
                    appWin.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Navigation is queued on the tab's dispatcher instead of
                            // running inline, so it runs after the work already pending on that
                            // thread.
                            appWin.NavigateUrl(url);
                        })
                    );
                }
            }
            else
            {
                // This branch runs when the chosen url is about:blank as well as when no tab is
                // selected, so the message also appears in the first case.
                this.logger.WriteErrorLog("SelectedItem is null.");
            }
            // The flag is set even when no navigation was queued. It also becomes true before any
            // queued BeginInvoke work has run.
            IsNavigatePortalCompleted = true;
        }
        #endregion

        #region Policy
        /// <summary>
        /// set Policy from defalut policy field.
        /// </summary>
        private void SetDefaultPolicy()
        {
            // m_DefaultPolicy is dereferenced without a null check, so it must be set before this
            // method is called. Each section is applied only when present. A missing section
            // leaves the matching GrobalInfo values as they were.
            if (this.m_DefaultPolicy.general != null)
            {
                // The general fields are copied as they stand, with no fallback values, unlike the
                // nullable commonpolicy entries below.
                this.GrobalInfo.PortalSite = this.m_DefaultPolicy.general.portal;
                this.GrobalInfo.SsoEnable = this.m_DefaultPolicy.general.ssoenable;
                // The SSO element identifiers pass through SysUtil.EscapeString before they are
                // stored. The flags and the compare mode are stored unchanged.
                this.GrobalInfo.SsoAccId = WpfCommonLib.SysUtil.EscapeString(this.m_DefaultPolicy.general.ssoaccid);
                this.GrobalInfo.SsoPwdId = WpfCommonLib.SysUtil.EscapeString(this.m_DefaultPolicy.general.ssopwdid);
                this.GrobalInfo.SsoBtnEnable = this.m_DefaultPolicy.general.ssobtnenable;
                this.GrobalInfo.SsoBtnTag = WpfCommonLib.SysUtil.EscapeString(this.m_DefaultPolicy.general.ssobtntag);
                this.GrobalInfo.SsoBtnId = WpfCommonLib.SysUtil.EscapeString(this.m_DefaultPolicy.general.ssobtnid);
                this.GrobalInfo.SsoSubmitEnable = this.m_DefaultPolicy.general.ssoformsubmit;
                this.GrobalInfo.SsoCompareMode = this.m_DefaultPolicy.general.ssourlcomptype;
                GrobalInfo.HostName = this.m_DefaultPolicy.general.hostname;


                //[2017/05/07] 最終更新日時の追加
                DateTime lastupdate;
                // LastUpdate changes only when the text parses as a date under the current
                // culture. Empty or unparsable text leaves the previous value.
                if (!string.IsNullOrEmpty(this.m_DefaultPolicy.general.lastupdate) &&
                    DateTime.TryParse(this.m_DefaultPolicy.general.lastupdate, out lastupdate))
                {
                    GrobalInfo.LastUpdate = lastupdate;
                }
            }

            // Inside commonpolicy, each nullable entry is cast when present. When it is absent a
            // fixed fallback is written, so no earlier value survives for those entries.
            if (this.m_DefaultPolicy.commonpolicy != null)
            {
                if (this.m_DefaultPolicy.commonpolicy.ssg != null)
                {
                    // ssg1 through ssg4 are read without null checks and cast to nothing, so they
                    // are assigned directly.
                    this.GrobalInfo.ShowTlsWarning = this.m_DefaultPolicy.commonpolicy.ssg.ssg1;
                    this.GrobalInfo.SaveAcc = this.m_DefaultPolicy.commonpolicy.ssg.ssg2;
                    this.GrobalInfo.SetCntoAcc = this.m_DefaultPolicy.commonpolicy.ssg.ssg3;
                    // DonotChangePresetAcc can be true only when SetCntoAcc is true. If ssg3 is
                    // false, ssg4 is ignored and false is stored.
                    if (this.GrobalInfo.SetCntoAcc)
                    {
                        this.GrobalInfo.DonotChangePresetAcc = this.m_DefaultPolicy.commonpolicy.ssg.ssg4;
                    }
                    else
                    {
                        this.GrobalInfo.DonotChangePresetAcc = false;
                    }

                    //[2018/01/29] v1.8.3新規追加
                    //初期化は保存ファイルからの読込部分で実施
                    if(this.m_DefaultPolicy.commonpolicy.ssg.ssg5 != null)
                    {
                        // An absent ssg5 gives ShowTlsExpireWarning a value of 30. A present one
                        // is cast to int and stored as is, including 0 or negative values.
                        this.GrobalInfo.ShowTlsExpireWarning = (int)this.m_DefaultPolicy.commonpolicy.ssg.ssg5;
                    }
                    else
                    {
                        this.GrobalInfo.ShowTlsExpireWarning = 30;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.ssg.ssg6 != null)
                    {
                        // LogoutForPolicyUpdate and LogoutForNoInput default to false, and
                        // LogoutForElapsedDays defaults to 0 when its entry is missing.
                        this.GrobalInfo.LogoutForPolicyUpdate = (bool)this.m_DefaultPolicy.commonpolicy.ssg.ssg6;
                    }
                    else
                    {
                        this.GrobalInfo.LogoutForPolicyUpdate = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.ssg.ssg7 != null)
                    {
                        this.GrobalInfo.LogoutForElapsedDays = (int)this.m_DefaultPolicy.commonpolicy.ssg.ssg7;
                    }
                    else
                    {
                        // When ssg7 is missing, 0 is stored.
                        this.GrobalInfo.LogoutForElapsedDays = 0;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.ssg.ssg8 != null)
                    {
                        this.GrobalInfo.LogoutForNoInput = (bool)this.m_DefaultPolicy.commonpolicy.ssg.ssg8;
                    }
                    else
                    {
                        this.GrobalInfo.LogoutForNoInput = false;
                    }
                }

                // Every browser entry from browser1 to browser21 follows the same pattern: cast
                // when present, otherwise a fixed fallback. Most fallbacks are false, and the
                // exceptions are noted where they occur.
                if (this.m_DefaultPolicy.commonpolicy.browser != null)
                {
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser1 != null)
                    {
                        this.GrobalInfo.AllowEtcShceme = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser1;
                    }
                    else
                    {
                        this.GrobalInfo.AllowEtcShceme = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser2 != null)
                    {
                        this.GrobalInfo.AllowProvideGeodata = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser2;
                    }
                    else
                    {
                        this.GrobalInfo.AllowProvideGeodata = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser3 != null)
                    {
                        this.GrobalInfo.AllowFileDownload = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser3;
                    }
                    else
                    {
                        this.GrobalInfo.AllowFileDownload = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser4 != null)
                    {
                        this.GrobalInfo.DeleteWhenFileClosed = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser4;
                    }
                    else
                    {
                        // This is one of the few browser fallbacks that is true rather than false.
                        // Without a browser4 entry, DeleteWhenFileClosed is on.
                        this.GrobalInfo.DeleteWhenFileClosed = true;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser5 != null)
                    {
                        this.GrobalInfo.SessionTimeoutMin = (double)this.m_DefaultPolicy.commonpolicy.browser.browser5;
                    }
                    else
                    {
                        // With no browser5 entry the session timeout becomes 10. The value is kept
                        // as a double, so fractional minutes from the policy are preserved.
                        this.GrobalInfo.SessionTimeoutMin = 10;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser6 != null)
                    {
                        this.GrobalInfo.AllowPasteOtherApp = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser6;
                    }
                    else
                    {
                        this.GrobalInfo.AllowPasteOtherApp = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser7 != null)
                    {
                        this.GrobalInfo.ProhibitedUpload = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser7;
                    }
                    else
                    {
                        this.GrobalInfo.ProhibitedUpload = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser8 != null)
                    {
                        this.GrobalInfo.AllowPopupWindow = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser8;
                    }
                    else
                    {
                        this.GrobalInfo.AllowPopupWindow = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser9 != null)
                    {
                        this.GrobalInfo.AllowPrint = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser9;
                    }
                    else
                    {
                        this.GrobalInfo.AllowPrint = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser10 != null)
                    {
                        this.GrobalInfo.ProhibitedPasteFromOther = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser10;
                    }
                    else
                    {
                        this.GrobalInfo.ProhibitedPasteFromOther = false;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser11 != null)
                    {
                        this.GrobalInfo.PageAfterLogin = (int)this.m_DefaultPolicy.commonpolicy.browser.browser11;
                    }
                    else
                    {
                        // The fallback 0 makes NavigatePortalSite choose PortalUrl when no launch
                        // address applies.
                        this.GrobalInfo.PageAfterLogin = 0;
                    }

                    if (this.m_DefaultPolicy.commonpolicy.browser.browser12 != null)
                    {
                        // PageNewTab has to be assigned before browser14 is handled below, because
                        // that branch reads it.
                        this.GrobalInfo.PageNewTab = (int)this.m_DefaultPolicy.commonpolicy.browser.browser12;
                    }
                    else
                    {
                        // With 0 here, NavigatePortalSite loads about:blank whenever
                        // PageAfterLogin is non-zero, and AllowEditQuickAccess is forced off
                        // below.
                        this.GrobalInfo.PageNewTab = 0;
                    }

                    //[2017/02/01]初期化はSSG取得情報で実施
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser13 != null)
                    {
                        this.GrobalInfo.AllowPrivateBookmark = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser13;
                    }
                    else
                    {
                        this.GrobalInfo.AllowPrivateBookmark = false;
                    }

                    //「バブリーお気に入り」から「新規ページを開く際に表示するサイト」編集を使用可能
                    if (this.GrobalInfo.PageNewTab == 0 || this.m_DefaultPolicy.commonpolicy.browser.browser14 == null)
                    {
                        // 新規タブを開く際のページ指定は「バブリーお気に入り」固定の為,
                        // AllowEditQuickAccessを無効にする
                        this.GrobalInfo.AllowEditQuickAccess = false;
                    }
                    else
                    {
                        // Reached only when PageNewTab is non-zero and browser14 is present. For
                        // example, PageNewTab 1 with browser14 true stores true.
                        this.GrobalInfo.AllowEditQuickAccess = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser14;
                    }


                    //[2017/12/06]　Word用処理 v1.8.0-1
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser15 != null)
                    {
                        // Without a browser15 entry, AllowOpenDocWorksFile is false.
                        this.GrobalInfo.AllowOpenDocWorksFile = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser15;
                    }
                    else
                    {
                        this.GrobalInfo.AllowOpenDocWorksFile = false;
                    }

                    //[2018/01/29] ローカルファイルのアップロード許可モード
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser16 == null ||
                        this.m_DefaultPolicy.commonpolicy.browser.browser16 <= 0 || this.m_DefaultPolicy.commonpolicy.browser.browser16 >= 4)
                    {
                        // Only 1, 2 and 3 are accepted. A missing value, 0, a negative value or
                        // anything from 4 upward stores 1. For example, browser16 = 4 gives 1 and
                        // browser16 = 2 gives 2.
                        this.GrobalInfo.FileUploadMode = 1;
                    }
                    else
                    {
                        this.GrobalInfo.FileUploadMode = (int)this.m_DefaultPolicy.commonpolicy.browser.browser16;
                    }

                    //[2018/02/02]アドオン実行制御v1.8.6
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser17 != null)
                    {
                        // Without a browser17 entry, ProhibitedAddon is false.
                        this.GrobalInfo.ProhibitedAddon = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser17;
                    }
                    else
                    {
                        this.GrobalInfo.ProhibitedAddon = false;
                    }

                    //[2018/02/15]ダウンロード回数制限実装(v1.8.7)
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser18 != null)
                    {
                        //ポリシー設定を反映
                        this.GrobalInfo.AllowDownloadLimit = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser18;
                    }
                    else
                    {
                        //ポリシー未設定で無効
                        this.GrobalInfo.AllowDownloadLimit = false;
                    }

                    //[2018/02/28] 貼り付けをプレーンテキストのみに制限(v1.8.10)
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser19 != null)
                    {
                        // Without a browser19 entry, IsPasteTextOnly is false.
                        this.GrobalInfo.IsPasteTextOnly = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser19;
                    }
                    else
                    {
                        this.GrobalInfo.IsPasteTextOnly = false;
                    }

                    //[2018/04/06]HTML取得禁止機能(v1.8.13)
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser20 != null)
                    {
                        //ポリシー設定を反映
                        this.GrobalInfo.AllowHtmlGetObject = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser20;
                    }
                    else
                    {
                        //ポリシー未設定で無効
                        this.GrobalInfo.AllowHtmlGetObject = false;
                    }

                    //[2018/04/04]運用ポリシー変更、許可サイトを入力可能にする
                    if (this.m_DefaultPolicy.commonpolicy.browser.browser21 != null)
                    {
                        //ポリシー設定を反映
                        this.GrobalInfo.IsReadonlyAddress = (bool)this.m_DefaultPolicy.commonpolicy.browser.browser21;
                    }
                    else
                    {
                        //ポリシー未設定で無効
                        this.GrobalInfo.IsReadonlyAddress = false;
                    }
                }

                // filemanager values are copied directly without fallbacks. If the section is
                // missing, the earlier GrobalInfo values are left in place.
                if (this.m_DefaultPolicy.commonpolicy.filemanager != null)
                {
                    this.GrobalInfo.AllowDocViewerEdit = this.m_DefaultPolicy.commonpolicy.filemanager.file1;
                    this.GrobalInfo.AllowExportFileOutOfSandbox = this.m_DefaultPolicy.commonpolicy.filemanager.file2;
                    this.GrobalInfo.AllowUploadFromSandboxFile = this.m_DefaultPolicy.commonpolicy.filemanager.file3;
                    this.GrobalInfo.AllowUploadFromLocal = this.m_DefaultPolicy.commonpolicy.filemanager.file4;
                    //[SSB-383] ログアウト時サンドボックスファイルを削除 
                    this.GrobalInfo.DeleteFileWhenLogout = this.m_DefaultPolicy.commonpolicy.filemanager.file5;
                    // DeleteFileDate is copied unchanged. Any range checking for it is not done
                    // here.
                    this.GrobalInfo.DeleteFileDate = this.m_DefaultPolicy.commonpolicy.filemanager.file6;
                }

                // Only mars1 is read from the mars section.
                if (this.m_DefaultPolicy.commonpolicy.mars != null)
                {
                    this.GrobalInfo.AutoLogintToMars = this.m_DefaultPolicy.commonpolicy.mars.mars1;
                }
            }

            // Entries with a null name are skipped. Names are matched exactly with ==, so case and
            // spacing must match "profile-service" or "userinfo-service".
            if (this.m_DefaultPolicy.apiinfo != null && this.m_DefaultPolicy.apiinfo.item != null && this.m_DefaultPolicy.apiinfo.item.Length > 0)
            {
                // Duplicate entries are not rejected. A later enabled entry with the same name
                // replaces the port stored by an earlier one.
                foreach (SSGPolicy.ApiInfo.Item api in this.m_DefaultPolicy.apiinfo.item)
                {
                    if (api.name != null)
                    {
                        if (api.name == "profile-service")
                        {
                            // A disabled or unmatched entry never resets the Enabled flag to
                            // false, so a flag set by an earlier call or entry stays true.
                            if (api.enable == true)
                            {
                                this.GrobalInfo.ProfileServiceEnabled = true;
                                // The port is stored only together with the flag turning true.
                                // While the service is off, the old port value is left as it was.
                                this.GrobalInfo.ProfileServicePort = api.port;
                            }
                        }
                        else if (api.name == "userinfo-service")
                        {
                            if (api.enable == true)
                            {
                                this.GrobalInfo.UserInfoServiceEnabled = true;
                                this.GrobalInfo.UserInfoServicePort = api.port;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ユーザデータ保存
        /// <summary>
        /// ユーザデータ[バージョン確認・アップロード]
        /// 成功するまで確認ダイアログを表示する。
        /// </summary>
        /// <returns>ダイアログ表示結果</returns>
        public MessageBoxResult SaveUserdataRetry()
        {
            // result begins as OK. If the first save succeeds, the loop is skipped and OK is
            // returned.
            MessageBoxResult result = MessageBoxResult.OK;
            // This first attempt sets IsUserDataUpdateSuccess and UpdateErrorKind, and the loop
            // reads both.
            CheckSaveUserData(false, false, true, true);
            // Each pass shows a dialog chosen by the error kind and retries only if the user
            // answers Yes. With any other error kind no dialog is shown, result stays OK and the
            // loop ends.
            while (!this.IsUserDataUpdateSuccess)
            {
                // Failures to read or write use the retry prompt. The default button is No, so
                // pressing Enter does not trigger another attempt.
                if (this.UpdateErrorKind == UpdateError.GET_ERROR ||
                    this.UpdateErrorKind == UpdateError.UPDATE_ERROR)
                {
                    result = MessageBox.Show((Window)this.View, Properties.Resources.dlgUpdateRetry,
                        Properties.Resources.dlgComTitle, MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Exclamation, MessageBoxResult.No);
                }
                else if (this.UpdateErrorKind == UpdateError.SERVER_NEW)
                {
                    // SERVER_NEW shows the overwrite prompt instead, because the copy on the
                    // server is newer.
                    result = MessageBox.Show((Window)this.View, Properties.Resources.dlgUpdateOnerWrite,
                        Properties.Resources.dlgComTitle, MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Exclamation, MessageBoxResult.No);
                }

                if (result != MessageBoxResult.Yes)
                {
                    break;
                }
                else
                {
                    // result is reset to OK so that a later iteration with an unlisted error kind
                    // does not carry Yes forward. The next SaveUserData call updates the success
                    // flag and error kind that the loop tests.
                    result = MessageBoxResult.OK;       //OK扱いにする
                    SaveUserData(false, DateTime.Now);      //reloadする
                }
            }

            // A success reached after one or more Yes answers returns OK, because result was reset
            // before the retry.
            if (this.IsUserDataUpdateSuccess)
            {
                return result;
            }

            // Cancel is the only answer that leaves the failure state in place for the caller.
            if (result == MessageBoxResult.Cancel)
            {
                return result;          //上書きしない場合はキャンセルする
            }
            else
            {
                // An answer of No, or leaving the loop because of an unlisted error kind, is
                // treated as done. The success flag is forced on and the error is cleared, so
                // callers carry on without the data being saved.
                result = MessageBoxResult.OK;
                this.IsUserDataUpdateSuccess = true;
                this.UpdateErrorKind = UpdateError.NONE;
            }
            return result;
        }
        #endregion

        #region IRequestTabStateChangeViewModel

        /// <summary>
        /// Interface event members. The view model raises them with their matching EventArgs so
        /// that subscribers can change the tab state, focus, location, status text and security
        /// display.
        /// </summary>
        public event EventHandler<RequestTabStateChangeEventArgs> RequestTabStateChange;

        #endregion

        #region IRequestControlFocusViewModel

        public event EventHandler<RequestControlFocusEventArgs> RequestControlFocus;

        #endregion

        #region IRequestLocationChangedViewModel

        public event EventHandler<RequestLocationChangedEventArgs> RequestLocationChanged;

        #endregion

        #region IRequestStatusTextChangedViewModel

        public event EventHandler<RequestStatusTextChangedEventArgs> RequestStatusTextChanged;

        #endregion

        #region IRequestSecurityStateChangeViewModel

        public event EventHandler<RequestSecurityStateChangedEventArgs> RequestSecurityStateChanged;
        #endregion

        /// <summary>
        /// モーダルウィンドウを閉じる
        /// (使用上の注意モーダルを閉じる)
        /// </summary>
        public void CloseModalWindows()
        {
            //フィードバック表示状態で透過ダイアログを閉じると操作不能になる
            CloseChildWindow();

            //画面上にダイヤログが表示されているときは、ダイヤログを全て閉じる。
            AutomationElement ae = AutomationElement.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
            // If there is no automation element for the main window, there is nothing to inspect.
            if (ae == null)
            {
                return;
            }
            object pattern;
            // A window that does not expose WindowPattern has no interaction state to check, so
            // the method stops there.
            if (!ae.TryGetCurrentPattern(WindowPattern.Pattern, out pattern))
            {
                return;
            }
            var win = (WindowPattern)pattern;
            // Children are searched only while the main window is not ready for input. A main
            // window that is ready means no dialog is blocking it, so nothing is closed.
            if (win.Current.WindowInteractionState != WindowInteractionState.ReadyForUserInteraction)
            {
                // Only direct child windows of the main window are searched. Dialogs nested
                // further down are not found.
                AutomationElementCollection list = ae.FindAll(TreeScope.Children,
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window));
                foreach (AutomationElement a in list)
                {
                    if (a.TryGetCurrentPattern(WindowPattern.Pattern, out pattern))
                    {
                        var w = (WindowPattern)pattern;
                        // Only children that are themselves ready for input get closed. These are
                        // the dialogs that are blocking the main window.
                        if (w.Current.WindowInteractionState == WindowInteractionState.ReadyForUserInteraction)
                        {
                            w.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes bits 16 to 31 of the pointer-sized value. The cast to long first keeps the shift
        /// correct in a 64-bit process. For example, 0x00780000 gives 0x0078.
        /// </summary>
        static internal ushort HIWORD(IntPtr dwValue)
        {
            return (ushort)(((long)dwValue >> 16) & 0xffff);
        }
        /// <summary>
        /// Same as the IntPtr overload, for a 32-bit value. Shifting an unsigned value leaves only
        /// the high 16 bits.
        /// </summary>
        static internal ushort HIWORD(UInt32 dwValue)
        {
            return (ushort)(dwValue >> 16);
        }
        /// <summary>
        /// The cast to short turns the high word into a signed wheel delta. For example, 0x0078
        /// gives 120 and 0xFF88 gives -120, following the Win32 WM_MOUSEWHEEL convention.
        /// </summary>
        static internal int GET_WHEEL_DELTA_WPARAM(IntPtr wParam)
        {
            return (short)HIWORD(wParam);
        }
        /// <summary>
        /// UInt32 version of the same signed extraction. A high word of 0xFF88 gives -120.
        /// </summary>
        static internal int GET_WHEEL_DELTA_WPARAM(UInt32 wParam)
        {
            return (short)HIWORD(wParam);
        }
        //--------------------------------------------------------------
        //バージョンアップ確認の追加instant時処理を復活
        public event EventHandler<BackgroudLogoutTimerEventArgs> BackGroundTimerStart;
        //--------------------------------------------------------------
        //webp画像がプレビューできない問題
        private bool OnRemoteCertificateValidationCallback(System.Object sender,
            X509Certificate certificate,
            X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // The certificate is accepted only when validation reported no errors. A name
            // mismatch, a chain error or a missing certificate each cause the connection to be
            // refused.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // Any reported SslPolicyErrors flag makes this callback return false, which rejects
            // the connection.
            return false;
        }
    }
}
