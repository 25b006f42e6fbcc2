/*
 * Fills and submits login forms inside embedded browser controls, starts new browser windows as
 * separate processes, and keeps the downloaded-file list in step with the download folder. SsoProc
 * fills the account and password fields of a portal site by injecting scripts through
 * BrowserControl.InvokScript. It then submits the form or clicks a configured button, and records
 * success in both the site item and m_IsSSOExec. SsmProc and SsfProc fill fixed field ids and are
 * reached through BackgroundWorker handlers that marshal back to the control's dispatcher.
 * ShowDownloadFile routes a download by its extension to an in-app viewer tab, the zip manager
 * window, RunDownloadFile or a warning. CloseChildWindow tears down the dialogs, the downloads and
 * any standard dialogs still owned by the main window.
 */
using SecureBrowserUserControl;
using JalraRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy;
using static FenvaNia.SSBProMainWindow;

namespace FenvaNia
{
    public partial class MainWindowViewModel : ViewModelBase, SecureBrowserUserControl.IRequestTabStateChangeViewModel, SecureBrowserUserControl.IRequestControlFocusViewModel, SecureBrowserUserControl.IRequestLocationChangedViewModel, SecureBrowserUserControl.IRequestStatusTextChangedViewModel, SecureBrowserUserControl.IRequestSecurityStateChangeViewModel
    {
        /// <summary>
        /// SSO処理
        /// </summary>
        private async void SsoProc(object obj)
        {

            // The argument must be a list whose first element is the BrowserControl and whose
            // second is the portal site item. If either cast yields null, the method returns
            // without doing anything.
            var param = obj as List<object>;
            BrowserControl bc = param[0] as BrowserControl;
            WpfCommonLib.SSGPolicy.PortalSite.Item browser = param[1] as WpfCommonLib.SSGPolicy.PortalSite.Item;
            if (bc == null || browser == null) return;

            // IDかパスワードが入力されていることを確認
            var script = string.Format(WpfCommonLib.Script.CHK_SSO_ELEMENT_VALUE, browser.SsoAccAttrName, browser.SsoAccAttrValue);
            // The script is wrapped in an immediately invoked function, and '' is prepended so
            // that JavaScript turns the result into a string. The trimmed reply can then be
            // compared against the literal "true".
            string[] idArgs = { "'' + (function(){" + script + "})()" };
            // Trim('"') strips surrounding double quotes from the returned text, so that a quoted
            // "true" compares equal to the bare word.
            var idCheck = (await bc.InvokScript(idArgs)).Trim('"');
            script = string.Format(WpfCommonLib.Script.CHK_SSO_ELEMENT_VALUE, browser.SsoPwdAttrName, browser.SsoPwdAttrValue);
            string[] pwdArgs = { "'' + (function(){" + script + "})()" };
            var pwdCheck = (await bc.InvokScript(pwdArgs)).Trim('"');

            try
            {
                // The early stop below applies only when at least one field check returned "true".
                // Otherwise filling goes ahead without this guard.
                if (idCheck == "true" || pwdCheck == "true")
                {
                    // A home SSO run (m_IsHomeSSO set) skips this guard and fills again. For any
                    // other run on a site already flagged, the flag is cleared and the method
                    // stops, so the next call for the same site fills the fields once more.
                    if (!m_IsHomeSSO && browser.IsSSOAlreadyExec)
                    {
                        // SSO実行済の場合は処理中断
                        logger.WriteInfoLog("SSO already done.");
                        browser.IsSSOAlreadyExec = false;
                        m_IsSSOExec = false;
                        return;
                    }
                    logger.WriteInfoLog("SSO start.");
                }
                var isIdInput = false;
                string id = "";
                // The ID source is chosen in a fixed priority. The SmartOn user id comes first,
                // then the client-side SSO id, and the global UserId is used only when neither
                // flag is set.
                if (browser.IsSmartOn)
                {
                    id = browser.SmartOnUserId;
                }
                else if (browser.IsClientSsoData)
                {
                    id = browser.ClientSsoUserId;
                }
                else
                {
                    id = GrobalInfo.UserId;
                }
                // The id is escaped for JavaScript before formatting, because it is embedded
                // inside a script string literal.
                script = string.Format(WpfCommonLib.Script.SET_SSO_ELEMENT_VALUE, browser.SsoAccAttrName, browser.SsoAccAttrValue, SysUtil.EscapeStringForJS(id));
                string[] idArgs2 = { "'' + (function(){" + script + "})()" };
                var idResult = (await bc.InvokScript(idArgs2)).Trim('"');
                if (idResult == "true")
                {
                    logger.WriteInfoLog("ID set.");
                    isIdInput = true;
                }
                var isPwdInput = false;
                string pwd = "";
                if (browser.IsSmartOn)
                {
                    string initialVector = "";
                    // The IV is exactly 16 characters built from UseUserId. For example, a
                    // 20-character id keeps its first 16 characters, while "abc" becomes "abc"
                    // followed by 13 '\0' characters. An id of exactly 16 characters passes
                    // through PadRight unchanged.
                    if (UseUserId.Length > 16)
                    {
                        initialVector = UseUserId.Substring(0, 16);
                    }
                    else
                    {
                        initialVector = UseUserId.PadRight(16, '\0');
                    }

                    try
                    {
                        // If decryption throws, the error is logged and pwd stays "". The empty
                        // string is then written into the password field below.
                        pwd = SysUtil.DecryptAesData4Base64(initialVector, @"<AES_KEY_PLACEHOLDER>", browser.SmartOnUserPass);
                    }
                    catch (Exception exa)
                    {

                        logger.WriteErrorLog(exa.Message);
                        logger.WriteErrorLog(exa.StackTrace);
                    }
                }
                else if (browser.IsClientSsoData)
                {
                    try
                    {
                        // The key is the SHA-256 hash of FormAuthPassword2, and the call takes no
                        // IV. On any exception pwd stays empty, just as in the SmartOn branch.
                        pwd = SysUtil.DecryptAesData4Base64withoutIV(SysUtil.GetSHA256Hash(GrobalInfo.FormAuthPassword2), browser.ClientSsoPass);
                    }
                    catch (Exception setex)
                    {

                        logger.WriteErrorLog(setex.Message);
                        logger.WriteErrorLog(setex.StackTrace);
                    }
                }
                else
                {
                    // Without SmartOn or client SSO data, the global Password2 is used as it is.
                    pwd = GrobalInfo.Password2;
                }
                script = string.Format(WpfCommonLib.Script.SET_SSO_ELEMENT_VALUE, browser.SsoPwdAttrName, browser.SsoPwdAttrValue, SysUtil.EscapeStringForJS(pwd));
                string[] pwdArgs2 = { "'' + (function(){" + script + "})()" };
                var pwdResult = (await bc.InvokScript(pwdArgs2)).Trim('"');
                if (pwdResult == "true")
                {
                    logger.WriteInfoLog("PWD set.");
                    isPwdInput = true;
                }
                // The plaintext password is cleared from the local once the script has been sent.
                pwd = "";

                // A single successful field already marks the site as SSO-done. Example: the ID is
                // set but the password fails, so the flags are set here and the block below
                // returns without submitting. The next call then hits the already-done guard
                // above.
                if (isIdInput || isPwdInput)
                {
                    // どちらかが入力成功した場合はSSO済とみなす
                    logger.WriteWarnLog("set sso done.[ID:{0}][Pass:{1}]", isIdInput.ToString(), isPwdInput.ToString());
                    browser.IsSSOAlreadyExec = true;
                    m_IsSSOExec = true;
                }
                // Submission happens only when both fields were filled.
                if (!isIdInput || !isPwdInput)
                {
                    // 入力に失敗した場合は中断
                    logger.WriteWarnLog("Not exec SSO.[ID:{0}][Pass:{1}]", isIdInput.ToString(), isPwdInput.ToString());
                    return;
                }

                // SSO実行
                if (browser.ssoenable)
                {
                    // ssoformsubmit chooses between submitting the form located through the
                    // password field's attribute and clicking a button found by tag and attribute.
                    // The flags are set only when the injected script reports "true".
                    if (browser.ssoformsubmit)
                    {
                        //formのsubmitをする場合
                        script = string.Format(WpfCommonLib.Script.SUBMIT_SSO, browser.SsoPwdAttrName, browser.SsoPwdAttrValue);
                        string[] pwdsubmitArgs = { "'' + (function(){" + script + "})()" };
                        var pwdsubmitResult = (await bc.InvokScript(pwdsubmitArgs)).Trim('"');
                        if (pwdsubmitResult == "true")
                        {
                            logger.WriteInfoLog("SSO done.");
                            browser.IsSSOAlreadyExec = true;
                            m_IsSSOExec = true;
                            return;
                        }
                    }
                    else
                    {
                        //ボタンをクリックする場合
                        script = string.Format(WpfCommonLib.Script.ClICK_SSO, browser.ssobtntag, browser.SsoBtnAttrName, browser.SsoBtnAttrValue);
                        string[] pwdsubmitArgs = { "'' + (function(){" + script + "})()" };
                        var pwdsubmitResult = (await bc.InvokScript(pwdsubmitArgs)).Trim('"');
                        if (pwdsubmitResult == "true")
                        {
                            logger.WriteInfoLog("SSO done.");
                            browser.IsSSOAlreadyExec = true;
                            m_IsSSOExec = true;
                        }

                    }

                }
            }
            finally
            {
                // The finally block runs on every exit, including the early returns, so a home SSO
                // request applies to one call only.
                if (m_IsHomeSSO)
                {
                    m_IsHomeSSO = false;
                }
            }
        }

        /// <summary>
        /// ベアラ認証用ドキュメントワークスタブ
        /// </summary>
        private void SsmWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a worker thread, while the browser's scripts have to be called on the
            // control's own dispatcher, so the work is marshalled there with Invoke. Because
            // SsmProc is async void, Invoke returns at its first incomplete await, and the worker
            // finishes before the fill does.
            var bc = e.Argument as BrowserControl;
            if (bc != null)
            {
                bc.Dispatcher.Invoke(new Action(() =>
                {
                    SsmProc(e.Argument);
                }));
            }
        }

        /// <summary>
        /// ベアラ認証用ドキュメントワークス対象URL以外のSSOスクリプトの実行
        /// </summary>
        private async void SsmProc(object sender)
        {
            // The control arrives as the worker argument. Any other type ends the method.
            BrowserControl br = sender as BrowserControl;
            if (br == null) return;

            var isIdInput = false;
            var script = "";
            // The script evaluates the username element. A non-empty trimmed result is taken to
            // mean the field exists.
            string[] idTagArgs = { "document.getElementById('username')" };
            var idString = (await br.InvokScript(idTagArgs)).Trim('"');
            // The field is filled only when a global UserId exists and the element lookup returned
            // something.
            if (!string.IsNullOrEmpty(GrobalInfo.UserId) && !string.IsNullOrEmpty(idString))
            {
                string[] idArgs = { string.Format("document.getElementById('username').value = '{0}'", SysUtil.EscapeStringForJS(GrobalInfo.UserId)) };
                // This call is not awaited. isIdInput is set as soon as the script is sent,
                // whatever the script's outcome.
                br.InvokScript(idArgs);
                isIdInput = true;
            }
            var isPwdInput = false;
            idString = "";
            string[] pwdTagArgs = { "document.getElementById('password')" };
            idString = (await br.InvokScript(pwdTagArgs)).Trim('"');
            // The same rule applies to the password: a non-empty Password2 and a found password
            // element are both required.
            if (!string.IsNullOrEmpty(GrobalInfo.Password2) && !string.IsNullOrEmpty(idString))
            {
                string[] pwdArgs = { string.Format("document.getElementById('password').value = '{0}'", SysUtil.EscapeStringForJS(GrobalInfo.Password2)) };
                br.InvokScript(pwdArgs);
                isPwdInput = true;
            }
            // Both fields must have been sent, or nothing is submitted.
            if (!(isIdInput && isPwdInput)) return;

            // 送信ボタンかログインボタン持っているか確認
            string[] chkArgs = { "document.getElementsByTagName('input').length" };
            var lenRes = (await br.InvokScript(chkArgs)).Trim('"');
            int len = 0;
            // A reply that does not parse as an integer, or a count of zero, skips the click.
            // Otherwise the script clicks every input whose type is submit, in document order, so
            // a page with two submit inputs gets two clicks.
            if (Int32.TryParse(lenRes, out len) && len > 0)
            {
                script = "var list = document.getElementsByTagName('input');" +
                         "for (i = 0; i < list.length; i = i +1){" +
                         "    if(list[i].type=='submit'){" +
                         "        list[i].click();" +
                         "    }" +
                         "}";
                string[] btnArgs = { script };
                br.InvokScript(btnArgs);

            }
        }

        /// <summary>
        /// ベアラ認証用情報ワークスタブ
        /// </summary>
        private void SsfWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This has the same structure as SsmWorker_DoWork. Invoke returns once SsfProc reaches
            // its first await.
            var bc = e.Argument as BrowserControl;
            if (bc != null)
            {
                bc.Dispatcher.Invoke(new Action(() =>
                {
                    SsfProc(e.Argument);
                }));
            }
        }

        /// <summary>
        /// ベアラ認証用情報対象URL以外のSSOスクリプトの実行
        /// </summary>
        private async void SsfProc(object sender)
        {
            // This repeats SsmProc step for step, except that the ID field is looked up by the id
            // 'uid' instead of 'username'.
            BrowserControl br = sender as BrowserControl;
            if (br == null) return;

            var isIdInput = false;
            var script = "";
            string[] idTagArgs = { "document.getElementById('uid')" };
            var idString = (await br.InvokScript(idTagArgs)).Trim('"');
            // The ID is written only when a global UserId is set and the 'uid' lookup returned
            // non-empty text.
            if (!string.IsNullOrEmpty(GrobalInfo.UserId) && !string.IsNullOrEmpty(idString))
            {
                string[] idArgs = { string.Format("document.getElementById('uid').value = '{0}'", SysUtil.EscapeStringForJS(GrobalInfo.UserId)) };
                br.InvokScript(idArgs);
                isIdInput = true;
            }
            var isPwdInput = false;
            idString = "";
            string[] pwdTagArgs = { "document.getElementById('password')" };
            idString = (await br.InvokScript(pwdTagArgs)).Trim('"');
            if (!string.IsNullOrEmpty(GrobalInfo.Password2) && !string.IsNullOrEmpty(idString))
            {
                string[] pwdArgs = { string.Format("document.getElementById('password').value = '{0}'", SysUtil.EscapeStringForJS(GrobalInfo.Password2)) };
                // This call is not awaited either. The flag reflects only that the script was
                // sent.
                br.InvokScript(pwdArgs);
                isPwdInput = true;
            }
            // Submission requires both fields to have been sent.
            if (!(isIdInput && isPwdInput)) return;

            // 送信ボタンかログインボタン持っているか確認
            string[] chkArgs = { "document.getElementsByTagName('input').length" };
            var lenRes = (await br.InvokScript(chkArgs)).Trim('"');
            int len = 0;
            // Every submit-type input is clicked when the page has at least one input element.
            if (Int32.TryParse(lenRes, out len) && len > 0)
            {
                script = "var list = document.getElementsByTagName('input');" +
                         "for (i = 0; i < list.length; i = i +1){" +
                         "    if(list[i].type=='submit'){" +
                         "        list[i].click();" +
                         "    }" +
                         "}";
                string[] btnArgs = { script };
                br.InvokScript(btnArgs);

            }
        }

        /// <summary>
        /// 新規ウィンドウ起動
        /// </summary>
        private void RunNewWindowProccess(string url = null)
        {
            // The new window is a separate copy of SecureBrowserII.exe, started from the
            // application's base directory.
            var curDir = AppDomain.CurrentDomain.BaseDirectory;
            var exeFile = Path.Combine(curDir, "SecureBrowserII.exe");

            var parentWin = System.Windows.Application.Current.MainWindow;
            // The new window is cascaded 15 pixels down and right from the main window.
            var top = parentWin.Top + 15;
            var left = parentWin.Left + 15;
            //はみ出る場合は位置を調整
            if (top + 45 > SystemParameters.WorkArea.Height)
            {
                top = parentWin.Top;
            }
            if (left + 45 > SystemParameters.WorkArea.Width)
            {
                left = parentWin.Left;
            }
            // The geometry is passed as "top,left,width,height". For example, a parent at 100,200
            // sized 1024x768 gives "115,215,1024,768".
            var initpos = string.Format("{0},{1},{2},{3}", top, left, parentWin.Width, parentWin.Height);
            // Without a URL only the position and the --newwindow switch are passed. With a URL,
            // the URL is placed unquoted before /initpos.
            if (string.IsNullOrEmpty(url))
            {
                // 2015/10/22 偽装対策 新規ウィンドウは別プロセスから起動
                TrayPluginWrapper.RunProgram(true, false, string.Format("\"{0}\" /initpos={1} --newwindow", exeFile, initpos));
            }
            else
            {
                // 新規ウィンドウは別プロセスから起動
                TrayPluginWrapper.RunProgram(true, false, string.Format("\"{0}\" {1} /initpos={2} --newwindow", exeFile, url, initpos));
            }
        }

        private bool IsPortalHost(string urlHost)
        {
            // A null or empty host is never a portal host. Otherwise the match is an exact,
            // case-sensitive string comparison with PortalSiteHost.
            if (string.IsNullOrEmpty(urlHost)) return false;

            return (PortalSiteHost == urlHost) ? true : false;
        }
        private bool IsSsmLogin(String url)
        {
            if (string.IsNullOrEmpty(url) || (SecureMailApp == null) || SecureMailApp.Visible != Visibility.Visible || SecureMailApp.DataList.Count == 0 || SecureMailApp.DataList[0].HostUri == null) return false;

            return (SecureMailApp.DataList[0].HostUri.AbsoluteUri == url) ? true : false;
        }
        private bool IsSsfLogin(String url)
        {
            // This applies the same rules as IsSsmLogin to the secure file app's first data entry.
            if (string.IsNullOrEmpty(url) || (SecureFileApp == null) || (SecureFileApp.Visible != Visibility.Visible) || (SecureFileApp.DataList.Count == 0) || (SecureFileApp.DataList[0].HostUri == null)) return false;

            return (SecureFileApp.DataList[0].HostUri.AbsoluteUri == url) ? true : false;
        }

        private void CheckDownloadDir()
        {
            // Entries whose file is gone from disk are dropped first, and then the folder is
            // scanned for items the list lacks.
            if (m_DownloadItemList != null)
            {
                // The loop runs from the end so that RemoveAt does not shift entries that have not
                // been checked yet.
                if (m_DownloadItemList.Count > 0)
                {
                    // ダウンロード済ファイルの存在チェック
                    for (var i = m_DownloadItemList.Count - 1; i >= 0; i--)
                    {
                        if (!System.IO.File.Exists(m_DownloadItemList[i].FilePath))
                        {
                            // リストからファイルの存在が消えている場合はリストからも削除する
                            logger.WriteWarnLog("DL file not found.[{0}]", m_DownloadItemList[i].FileName);
                            try
                            {
                                m_DownloadItemList.RemoveAt(i);
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrorLog(ex.Message);
                                logger.WriteErrorLog(ex.StackTrace);
                            }
                        }
                    }
                }
            }

            // Reconciliation matches entries by exact FilePath string. A path differing only in
            // case counts as a new entry.
            var curDownInfo = new DirectoryInfo(GrobalInfo.DownloadDir);
            if (curDownInfo != null)
            {
                // サブディレクトリのチェック
                var di = curDownInfo.GetDirectories();
                // Subdirectories not yet listed become finished directory items.
                for (var i = 0; i < di.Length; i++)
                {
                    var dirInfo = di[i];
                    var item = m_DownloadItemList.FirstOrDefault(p => p.FilePath == dirInfo.FullName);
                    if (item == null)
                    {
                        var diitem = new DownloadItemViewModel()
                        {
                            IsDirectory = true,
                            FilePath = dirInfo.FullName,
                            FileName = dirInfo.Name,
                            Status = WebBrowserAPI.BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA,
                            UpdateDate = dirInfo.CreationTime
                        };
                        diitem.SetIcon();
                        // Each new directory is inserted at index 0, so directories found later
                        // end up ahead of earlier ones, and all of them precede existing entries.
                        m_DownloadItemList.Insert(0, diitem);
                    }
                }

                // ファイルのチェック
                var fi = curDownInfo.GetFiles();
                // Files not yet listed are appended at the end as finished downloads, with
                // progress equal to their size on disk.
                for (int i = 0; i < fi.Length; i++)
                {
                    var fileInfo = fi[i];
                    var item = m_DownloadItemList.FirstOrDefault(p => p.FilePath == fileInfo.FullName);
                    if (item == null)
                    {
                        var finfo = new DownloadItemViewModel()
                        {
                            FilePath = fileInfo.FullName,
                            FileName = fileInfo.Name,
                            Status = WebBrowserAPI.BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA,
                            MaxProgress = (UInt64)fileInfo.Length,
                            CuurentProgress = (UInt64)fileInfo.Length,
                            UpdateDate = fileInfo.CreationTime
                        };
                        finfo.SetIcon();
                        m_DownloadItemList.Add(finfo);
                    }
                    else
                    {
                        // For entries already listed, only completed downloads have their sizes
                        // refreshed from disk. Items still in progress keep their own counters.
                        if (item.IsCompleted)
                        {
                            item.MaxProgress = (UInt64)fileInfo.Length;
                            item.CuurentProgress = (UInt64)fileInfo.Length;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// ダウンロードファイルを表示する
        /// </summary>
        public void ShowDownloadFile(DownloadItemViewModel item)
        {
            // A null item or an empty path does nothing.
            if (item == null) return;

            var filePath = item.FilePath;

            if (string.IsNullOrEmpty(filePath)) return;

            logger.WriteInfoLog("ShowDownloadFile:{0}", item.FilePath);
            // Items with AllowExport are handed to DownloadedFileViewModel.OpenExec and skip all
            // of the extension routing below.
            if (item.AllowExport == true)
            {
                var vm = new DownloadedFileViewModel(m_DownloadItemList);
                vm.View = this.View;
                vm.OpenExec(item);
                return;
            }

            var currentExt = System.IO.Path.GetExtension(filePath);
            // A file with no extension, or one missing from disk, only produces the "cannot open"
            // warning. When no file name can be taken from the path, "no title" is shown instead.
            if (string.IsNullOrEmpty(currentExt) || (System.IO.File.Exists(filePath) == false))
            {
                // 拡張子がない場合は未対応なので終了
                var name = "no title";
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    name = System.IO.Path.GetFileName(filePath);
                }
                System.Windows.MessageBox.Show(this.View, string.Format(FenvaNia.Properties.Resources.dlgNotOpen, name), FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // 配布アプリケーション起動は設定で優先対応する
            if (GrobalInfo.InstallMode == 1)
            {
                if ((GrobalInfo.IsOpenAppOffice == true && OfficeExtList.Contains(currentExt.ToLower()))
                                        || (GrobalInfo.IsOpenAppPdf == true && currentExt.ToLower() == ".pdf"))
                {
                    RunDownloadFile(item);
                    return;
                }
            }

            //アプリケーション起動の拡張子追加
            if (ViewerAllowExtList.Contains(currentExt.ToLower()))
            {
                // 拡張子で判断
                if (OfficeExtList.Contains(currentExt.ToLower()) || currentExt.ToLower() == ".xdw" || currentExt.ToLower() == ".xct" || currentExt.ToLower() == ".xbd" || currentExt.ToLower() == ".tiff" || currentExt.ToLower() == ".tif")
                {
                    // DocuWorksの起動チェック
                    if (currentExt.ToLower() == ".xdw" || currentExt.ToLower() == ".xct" || currentExt.ToLower() == ".xbd")
                    {
                        // The .xdw, .xct and .xbd formats need the external viewer to be in a
                        // usable state. Otherwise a warning is shown and no tab is created.
                        bool chk = FileViewerControl.CheckDViewrState();
                        if (chk == false)
                        {
                            System.Windows.MessageBox.Show(this.View, FenvaNia.Properties.Resources.msgDocuworksError, FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return;
                        }
                    }
                    else
                    {
                        // Office and TIFF files need the UCRT module. Without it the method warns
                        // and stops before any tab is created.
                        bool chk = SecureBrowserUserControl.FileViewerControl.CheckUCRTModule();
                        if (chk == false)
                        {
                            System.Windows.MessageBox.Show(this.View, FenvaNia.Properties.Resources.msgNonUcrtModule, FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // 画面内表示用タブの生成
                    var ditem = CreateTabWindow(AppType.FileViewer, filePath, true, true, null);

                    // 国際化と検索窓サイズ変更対応
                    ((SSBProMainWindow)this.View).ResizeTabWidth();

                    // A tab whose viewer has already opened the file is only focused. Otherwise
                    // the file is opened with the main window handle and the current tab content
                    // size.
                    var fview = ditem.Content as AppContainerBase;
                    if (fview != null)
                    {
                        if (((FileViewerControl)fview).IsOpened == false)
                        {
                            var tabContentSize = ((SSBProMainWindow)this.View).GetTabContentSize();
                            ((FileViewerControl)fview).OpenFile(this.View.WindowHandle, tabContentSize.Width, tabContentSize.Height);
                        }
                        else
                        {
                            fview.SetFocus();
                        }
                    }
                }
                else if (currentExt.ToLower() == ".zip")
                {
                    // A single download manager window is reused. The first zip creates and
                    // configures it, and later zips reload the existing one.
                    if (this.DlFileMgrWin == null)
                    {
                        this.DlFileMgrWin = new SecureBrowserUserControl.FileOpenDialogEx();
                        DlFileMgrWin.ViewerAllowExtList = ViewerAllowExtList;
                        DlFileMgrWin.SortIndex = DlWindowSortIndex;
                        DlFileMgrWin.SortPath = DlWindowSortPath;
                        DlFileMgrWin.SortDirection = DlWindowSortDirection;
                        var vm = new DownloadedFileViewModel(m_DownloadItemList);
                        vm.View = this.DlFileMgrWin;
                        vm.BookmarkEnabled = GrobalInfo.AllowPrivateBookmark;
                        vm.DownloadEnabled = !GrobalInfo.AllowFileDownload;
                        // Only the first personal bookmark root is added to the tree.
                        if (PersonalBookmarkData.Count > 0)
                        {
                            vm.TreeViewData.Add(PersonalBookmarkData[0]);
                        }
                        vm.SelectedTabIndex = 0;
                        vm.SetTitle();

                        this.DlFileMgrWin.DataContext = vm;
                        this.DlFileMgrWin.Owner = this.View;
                        // The Closed handler and the BookmarkChanged handler are attached only
                        // when the window is first created.
                        this.DlFileMgrWin.Closed += win_Closed;
                        vm.CurrentFilePath = filePath;
                        vm.GetZipFileList(filePath);
                        vm.BookmarkChanged += vm_BookmarkChanged;
                        this.DlFileMgrWin.Show();
                    }
                    else
                    {
                        // The window is brought forward and its zip listing, title and options are
                        // refreshed for the new file. If its DataContext is not a
                        // DownloadedFileViewModel, nothing happens.
                        var vm = this.DlFileMgrWin.DataContext as DownloadedFileViewModel;
                        if (vm != null)
                        {
                            this.DlFileMgrWin.Activate();
                            vm.CurrentFilePath = filePath;
                            vm.GetZipFileList(filePath);
                            vm.BookmarkEnabled = GrobalInfo.AllowPrivateBookmark;
                            vm.DownloadEnabled = !GrobalInfo.AllowFileDownload;
                            vm.SelectedTabIndex = 0;
                            vm.SetTitle();
                        }
                    }
                }
                else
                {
                    // 画面内表示用タブの生成
                    var ditem = CreateTabWindow(AppType.Pdf, filePath, true, true, null);

                    // 国際化と検索窓サイズ変更対応
                    ((SSBProMainWindow)this.View).ResizeTabWidth();

                    // CSVもpdfで開く際に、すり替えファイルを生成して開くように修正
                    if ((!string.IsNullOrEmpty(currentExt)) && (currentExt.ToLower() == ".csv"))
                    {
                        // A CSV opened in the viewer is opened through a copy with ".txt" appended
                        // under the temp directory. Example: with DownloadDir C:\D and TmpDirPath
                        // C:\T, C:\D\a.csv becomes C:\T\a.csv.txt. Replace substitutes every
                        // occurrence of DownloadDir in the path.
                        try
                        {
                            var rp_file_path = filePath.Replace(GrobalInfo.DownloadDir, GrobalInfo.TmpDirPath) + ".txt";
                            if (System.IO.File.Exists(rp_file_path) == false)
                            {
                                // 新規作成
                                var di = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(rp_file_path));
                                // Missing parent folders of the copy are created first, because
                                // File.Copy does not create directories.
                                if (di.Exists == false)
                                {
                                    di.Create();
                                }
                                System.IO.File.Copy(filePath, rp_file_path);
                            }
                            else
                            {
                                logger.WriteInfoLog("alreadey exists.{0}", rp_file_path);
                                // すでに存在している場合値をチェックする
                                var rp_hash = SysUtil.ComputeFileHash(rp_file_path);
                                var org_hash = SysUtil.ComputeFileHash(filePath);
                                if (String.Compare(rp_hash, org_hash) != 0)
                                {
                                    System.IO.File.Copy(filePath, rp_file_path, true);
                                }
                            }
                            // filePath is switched to the copy only after the copy step succeeds.
                            filePath = rp_file_path;
                        }
                        catch (Exception ex)
                        {
                            // On failure the warning is shown, but filePath still holds the
                            // original path, so the tab below navigates to the original file.
                            logger.WriteErrorLog(ex.Message);
                            logger.WriteErrorLog(ex.StackTrace);
                            var name = "no title";
                            if (!string.IsNullOrWhiteSpace(filePath))
                            {
                                name = System.IO.Path.GetFileName(filePath);
                            }
                            System.Windows.MessageBox.Show(this.View, string.Format(FenvaNia.Properties.Resources.dlgNotOpen, name), FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        }
                    }

                    ((AppContainerBase)ditem.Content).NavigateUrl(filePath);
                }
            }
            else
            {
                // 配布アプリケーション起動は設定で優先対応する
                if (GrobalInfo.InstallMode == 1)
                {
                    // In install mode 1, any extension outside the viewer list goes to the
                    // associated program, except executable, script and shortcut types.
                    if (!new[] { ".exe", ".ps1", ".bat", ".lnk", ".cmd", ".com", ".scr", ".pif", ".msi", ".msp", ".vbs", ".vbe", ".js", ".jse", ".wsf", ".wsh", ".ws", ".hta", ".cpl", ".psm1", ".psd1", ".reg", ".jar", ".url", ".scf", ".msc", ".inf", ".application", ".appref-ms", ".gadget" }.Contains(currentExt?.ToLower()))
                    {
                        RunDownloadFile(item);
                        return;
                    }
                }

                // 対応ファイル以外はビュアーで開かない
                var name = "no title";
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    name = System.IO.Path.GetFileName(filePath);
                }
                System.Windows.MessageBox.Show(this.View, string.Format(FenvaNia.Properties.Resources.dlgNotOpen, name), FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);

            }
        }

        public void RunDownloadFile(DownloadItemViewModel item)
        {
            // A null item or an empty path does nothing.
            if (item == null) return;

            var filePath = item.FilePath;

            if (string.IsNullOrEmpty(filePath)) return;

            logger.WriteInfoLog("ShowDownloadFile:{0}", item.FilePath);

            // 拡張子で判断
            var curExt = System.IO.Path.GetExtension(filePath);
            string fileName = filePath;

            // zipファイルの場合はクリアフォルダで開く
            if (!string.IsNullOrEmpty(curExt) && string.Compare(curExt, ".zip", true) == 0)
            {
                // A zip file is not opened directly. It is passed to ClearFolder.exe, which sits
                // in a ClearFolder folder two directory levels above the entry assembly. Example:
                // an exe at C:\App\Bin\x.exe gives C:\App\ClearFolder\ClearFolder.exe
                // /initpath="file path".
                string myExePath = System.Reflection.Assembly.GetEntryAssembly().Location;
                fileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(myExePath)), "ClearFolder", "ClearFolder.exe");
                var fparam = string.Format("/initpath=\"{0}\"", filePath);
                fileName = string.Format("\"{0}\" {1}", fileName, fparam);
            }

            // For other files, the bare file path is passed as the command line. A result of 0
            // counts as success.
            var result = TrayPluginWrapper.RunProgram(true, false, fileName);

            // The failure code is logged in hexadecimal, and the generic "cannot open" message is
            // used unless access was denied.
            if (result != 0)
            {
                logger.WriteErrorLog(string.Format("Can not open file.{0}[{1}]", fileName, result.ToString("X")));
                var str = string.Format(FenvaNia.Properties.Resources.dlgNotOpen, System.IO.Path.GetFileName(filePath));
                if (result == TrayPluginWrapper.ERROR_ACCESS_DENIED)
                {
                    string ext = "";
                    string appName = "";
                    // appName ends up as the generic Application label in every case except one.
                    // The exception is when GetStartProgramViewName returns false but still yields
                    // a non-empty name.
                    if (TrayPluginWrapper.FileManagerGetSystemAssociatedApp(filePath, out ext))
                    {
                        appName = FenvaNia.Properties.Resources.Application;
                    }
                    else
                    {
                        if (TrayPluginWrapper.GetStartProgramViewName(ext, out appName))
                        {
                            appName = FenvaNia.Properties.Resources.Application;
                        }
                        if (string.IsNullOrEmpty(appName))
                        {
                            appName = FenvaNia.Properties.Resources.Application;
                        }
                    }

                    str = string.Format(FenvaNia.Properties.Resources.FileAccessDenied, item.FileName, appName);
                }
                System.Windows.MessageBox.Show(this.View, str, FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);

            }

        }

        public void UploadDownloadFile(DownloadItemViewModel item)
        {
            // When GrobalInfo.SetFileZenMemory returns false, the already-uploading message is
            // shown and no upload window is opened.
            if (!GrobalInfo.SetFileZenMemory() == true)
            {
                System.Windows.MessageBox.Show(this.View, FenvaNia.Properties.Resources.msgAlreadyUploading, FenvaNia.Properties.Resources.dlgComTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                return;

            }

            var lst = new List<string>();
            lst.Add(item.FilePath);
            // The upload window receives a one-item list holding this download's path and targets
            // the MyBox site.
            var win = new SecureBrowserUserControl.UploadProgressWindow(lst, SecureBrowserUserControl.UploadSite.MyBox);

            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = this.View;
            // ShowDialog is modal, so this method returns only after the upload window has closed.
            win.ShowDialog();
            win = null;
        }

        /// <summary>
        /// 子ウィンドウを閉じる
        /// </summary>
        public void CloseChildWindow()
        {
            // ポップアップウィンドウを閉じる
            var mw = this.View as SSBProMainWindow;
            // The main window's popup windows are closed first.
            if (mw != null)
            {
                mw.ClosePopUpWindow();
            }
            // The download manager window is closed and its reference cleared, so a later zip
            // opening creates a new one.
            if (this.DlFileMgrWin != null)
            {
                this.DlFileMgrWin.Close();
                this.DlFileMgrWin = null;
            }

            // The list is walked from the end while every item still downloading is cancelled.
            // DownloadState is reset to normal afterwards.
            for (var i = m_DownloadItemList.Count - 1; i >= 0; i--)
            {
                if (m_DownloadItemList[i].IsDownloading == true)
                {
                    m_DownloadItemList[i].CancelDownload();
                }
            }
            DownloadState = DL_STATE_NORMAL;

            // Each dialog is closed and its reference set to null, so later code does not see a
            // closed window.
            if (this.SettingDialog != null)
            {
                this.SettingDialog.Close();
                this.SettingDialog = null;
            }
            if (this.AddBookmarkDlg != null)
            {
                this.AddBookmarkDlg.Close();
                this.AddBookmarkDlg = null;
            }
            if (this.VersionInfoDlg != null)
            {
                this.VersionInfoDlg.Close();
                this.VersionInfoDlg = null;
            }
            if (this.QuickAccessCustomizeDlg != null)
            {
                this.QuickAccessCustomizeDlg.Close();
                this.QuickAccessCustomizeDlg = null;
            }
            if (this.SelectUploadPlaceDlg != null)
            {
                SelectUploadPlaceDlg.Close();
                SelectUploadPlaceDlg = null;
            }
            if (this.UploadFileSelectDlg != null)
            {
                UploadFileSelectDlg.Close();
                UploadFileSelectDlg = null;
            }

            if (this.AuthInputDlg != null)
            {
                // IsForceCancel is set before Close, so that the authentication dialog closes as a
                // cancellation.
                this.AuthInputDlg.IsForceCancel = true;
                AuthInputDlg.Close();
            }

            if (this.PasswordInputDlg != null)
            {
                PasswordInputDlg.Close();
            }
            if (FormAuthListWin != null)
            {
                FormAuthListWin.Close();
            }
            if (FormAuthInputDlg != null)
            {
                FormAuthInputDlg.Close();
            }
            try
            {
                // FindWindowEx with a zero parent walks the top-level windows of the standard
                // dialog class "#32770", one at a time after the previous handle. Any dialog whose
                // parent is this view's window gets WM_SYSCOMMAND with SC_CLOSE. The loop ends
                // when no further window is found.
                var WindowHwnd = IntPtr.Zero;
                do
                {
                    WindowHwnd = FindWindowEx(IntPtr.Zero, WindowHwnd, "#32770", IntPtr.Zero);
                    var ParentHwnd = GetParent(WindowHwnd);

                    // The final zero handle gives a zero parent, so no message is sent on the last
                    // pass.
                    if (ParentHwnd != IntPtr.Zero && View != null && ParentHwnd == View.WindowHandle)
                    {
                        SendMessage(WindowHwnd, WM_SYSCOMMAND, SC_CLOSE, 0);
                    }


                } while (WindowHwnd != IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // A failure during the native window walk is logged, and the method ends normally.
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }

        }
    }
}
