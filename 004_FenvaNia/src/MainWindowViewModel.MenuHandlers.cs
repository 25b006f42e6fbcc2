/*
 * Handlers for the main window's menus and buttons. One refresh fetches policy JSON through
 * ssbauth_getpolicyinfoonly, and the others launch programs, refresh SmartOn ID over the MARS
 * login and logout calls, and run form authentication. CommonBkRefresh decodes the zero-terminated
 * reply with DecodeUTF8, deserializes it into SSGPolicy, and rebuilds CommonBookmarkData from the
 * private or the default policy. The form-auth code shares AuthFormStyle as a state switch: 0
 * means no master password is loaded and 1 means one is; any other value makes SsoEditClick
 * register credentials for the active page. A master password is verified by decrypting
 * m_UserData.credmgr.init back to FORM_AUTH_INIT_CONTENT. It is then published through
 * GrobalInfo.FormAuthStore, and main windows of the same executable get WM_APP_SHARED_CHANGED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using WpfCommonLib;
using SecureBrowserUserControl;

namespace FenvaNia
{
    /// <summary>
    /// Window View„ÅÆViewModel
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel,
        IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region SSGใใ่กจ็คบใใใใซใผใคใณใใผใฟๅๅพ

        /// <summary>
        /// ๅ้่จญๅฎๅๅพ๏ผSSG๏ผ
        /// </summary>
        private void CommonBkRefresh(bool isShowNotify)
        {
            // Holds the default policy parsed from the server reply; it is filled only when the
            // call succeeds and the buffer starts with a non-zero byte.
            SSGPolicy originalData = null;

            uint func_ret = 0;
            // The local flag marks an early return for a policy-triggered logout, which suppresses
            // the success notice in finally; the property is cleared so a value left from an
            // earlier refresh cannot cause that return.
            bool isPolicyUpdateLogout = false;
            IsPolicyUpdateLogout = false;
            bool isPrivatePolicyUpdate = false;

            // Starts true and is set false on each failure path; finally shows the success notice
            // only while it is still true.
            bool isSuccess = true;

            // The first attempt uses 1,048,576 bytes; the buffer grows only when the call reports
            // it too small.
            uint needInfoSize = 1024 * 1024;    // ๅๅพๆๅ ฑๆ ผ็ดใใผใฟใตใคใบ
            byte[] buffer = new byte[needInfoSize];

            int lp = 0;

            // Wait cursor for the blocking server call; finally restores it on every exit,
            // including returns and exceptions.
            Mouse.OverrideCursor = Cursors.Wait;
            
            try
            {
                // Cleared on entry and again in finally, so any private data read from it below
                // can only have been set during this call.
                m_PrivatePolicyTemp = null;

                while (true)
                {
                    uint getInfoSize = 0;

                    // lp counts reallocations: calls run with lp 0 and 1 and this check stops a
                    // third, so at most two calls are made and a second short result falls through
                    // with that code to the checks below.
                    if (lp > 1) break;

                    // ssbauthใใใซใผใงๅ้่จญๅฎใ๏ผ๏ผใฎใใใฉใซใใๆๅ ฑใๅใๅบใ
                    logger.WriteInfoLog("Get SSG Policy.{0}:{1}:{2}:{3}",
                        ServerAddress, ServerPort, ClientCertName, SerialNo);

                    // ServerPort must parse as a uint, or the exception lands in the catch below;
                    // the serial number is passed lower-cased.
                    func_ret = ssbauth_getpolicyinfoonly(ServerAddress, uint.Parse(ServerPort), 0,
                        ClientCertName, buffer, needInfoSize,
                        ref getInfoSize, TlsVerson, SerialNo.ToLower());

                    if (func_ret != GrobalSettingInfo.SSBAUTH_INFO_BUFFER_SHORT) break;

                    logger.WriteWarnLog("INFO buffer is short.[{0}][{1}]", needInfoSize.ToString(), getInfoSize.ToString());

                    // ๅๅพๆๅฐใตใคใบๅฆ็ฝฎ
                    needInfoSize = getInfoSize + 1;
                    // The new size is the reported size plus one, e.g. a report of 1,500,000 gives
                    // 1,500,001 bytes; a new array is zero-filled, so the extra byte leaves room
                    // for the zero terminator DecodeUTF8 looks for.
                    buffer = new byte[needInfoSize];

                    lp++;
                }

                // SSG็ฎก็ฐๅค้จใฎCAใฎๅ ดๅใSSO้ใ่กใ
                if (func_ret == GrobalSettingInfo.SSBAUTH_UNTRUSTED_ROOT_SRV)
                {
                    // This result is accepted as success by resetting it to 0, so the buffer is
                    // parsed like a normal reply.
                    logger.WriteInfoLog("Result SSBAUTH_UNTRUSTED_ROOT_SRV");

                    func_ret = 0;
                }

                logger.WriteInfoLog("Result Get SSG Policy.[{0}]", func_ret.ToString("X"));

                if (func_ret == 0)
                {
                    // ๆๅพใฏ0ใงๅๅพใใฆใใใจ๏ผ40๏ผ็ชใซใฎใฟๆๅฐSSG๏ผ๏ผ๏ผใซๆฅ็ถใใใจ
                    // ใชใใใงใใฉใซใใ็ดใใใฎใฏๅพ่ฟฐ
                    if (buffer != null)
                    {
                        // A zero first byte means an empty reply; originalData then stays null.
                        if (buffer[0] != 0)
                        {
                            // 0ใ็ญง่ใใจใใผใฟใใใใ๏ผๅ้่จญๅฎใใผใฟ๏ผ
                            // Json็ตๆ(json_type)ใๅๅพ
                            string tmpValue = DecodeUTF8(buffer);
                            if (!string.IsNullOrEmpty(tmpValue))
                            {
                                // ๅๅพๅดใJsonใไธๅฎๆๅใชใๅชๅคใใใฆใๅฉ็จ
                                if (! tmpValue.EndsWith("}"))
                                {
                                    // Drops anything after the last closing brace, e.g. {"a":1}xx
                                    // becomes {"a":1}; with no brace at all the string becomes
                                    // empty.
                                    tmpValue = tmpValue.Substring(0, tmpValue.LastIndexOf("}") + 1);
                                }

                                // JSON๏ผๅๅพๅ๏ผใๆงๆ(Encode)
                                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SSGPolicy));
                                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(tmpValue)))
                                {
                                    // Malformed JSON makes ReadObject throw, which ends the
                                    // refresh through the catch below with isSuccess false.
                                    originalData = (SSGPolicy)serializer.ReadObject(ms);
                                }

                                // SSG Version over 5.0.0.0
                                if (originalData != null && originalData.general != null)
                                {
                                    // Only a policy with a general section updates the global host
                                    // name; otherwise the previous value is kept.
                                    GrobalInfo.HostName = originalData.general.hostname;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // ๆๅพใฎๅผใณๅบใๅคใฏจใณใใผใฎใจใใฏๅ้่จญๅฎๅๅพๆ็คบ
                    //   Error๏ผ100๏ผ    ้ๆงไธๅฎๅฝขๅผ
                    //   Error๏ผ102๏ผ    SSGๆฅ็ถๅคฑๆ๏ผ้ไฟก๏ผ
                    //   Error๏ผ107๏ผ    SSGๆฅ็ถๅคฑๆ๏ผ่ชๅทฑ้ชๅ๏ผ
                    //   Error๏ผ103๏ผ    SSGๆฅ็ถๅคฑๆ๏ผๆ่จผๆๅผใ่จฑๅฏๆกไปถ็ญใจไธๆ๏ผ
                    if (isShowNotify && View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(Properties.Resources.msgRefreshError);
                    }

                    // isSuccess must be cleared before returning, because finally still runs and
                    // would otherwise show the success notice after the error notice.
                    isSuccess = false;
                    return;
                }

                // The private-policy path needs the profile service enabled globally and a private
                // policy already loaded; the server's apiinfo then decides whether that policy may
                // be fetched again now.
                if (GrobalInfo.ProfileServiceEnabled)
                {
                    if (m_PrivatePolicy != null)
                    {
                        // APIๆๅ ฑใใPPใใใผใซใใกใใๅๅพ
                        bool ret = false;

                        if (originalData.apiinfo != null)
                        {
                            if (originalData.apiinfo.item != null)
                            {
                                if (originalData.apiinfo.item.Length > 0)
                                {
                                    // The first item named exactly profile-service decides through
                                    // its enable flag, and later items are ignored; with no such
                                    // item ret stays false.
                                    foreach (var item in originalData.apiinfo.item)
                                    {
                                        if (item.name != null)
                                        {
                                            if (item.name == "profile-service")
                                            {
                                                ret = item.enable;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (ret)
                        {
                            // ๅๅพใงใใใใญใใกใคใซ่จญๅฎใๆดๆฐ
                            isPrivatePolicyUpdate = GetPrivatePolicy(false);

                            // A failed private-policy update is tolerated while the already loaded
                            // private policy still has a commonpolicy; only when none is usable is
                            // the refresh reported as failed.
                            if (!isPrivatePolicyUpdate)
                            {
                                // PPใฎๆดๆฐใซๅคฑๆใใฆใฐใใญใใกใคใซใไฝฟใใใฎใงใขใจใซใใใฐ้ไธภ๏ผ
                                if (m_PrivatePolicy == null || m_PrivatePolicy.commonpolicy == null)
                                {
                                    if (isShowNotify && View != null)
                                    {
                                        ((SSBProMainWindow)View).ShowNotify(Properties.Resources.msgRefreshError);
                                    }

                                    isSuccess = false;
                                    return;
                                }
                            }

                            // ๅ้ชๅฉ็จ่จญๅฎๆดๆฐใณใซใ
                            if (IsPolicyUpdateLogout)
                            {
                                // Returning with isPolicyUpdateLogout set skips the bookmark
                                // rebuild and the success notice in finally.
                                isPolicyUpdateLogout = true;
                                return;
                            }
                        }
                        else
                        {
                            logger.WriteWarnLog("profile service not available.");
                        }
                    }
                }

                logger.WriteInfoLog("Refresh CommonBookmark.");

                SSGPolicy.CommonBookmark commonBookmark = null;

                // Bookmark source: when the loaded private policy carries common bookmarks, only
                // those in m_PrivatePolicyTemp are used, and without them nothing is updated;
                // otherwise the server's default policy supplies them.
                if (m_PrivatePolicy != null && m_PrivatePolicy.commonbookmark != null)
                {
                    if (m_PrivatePolicyTemp != null && m_PrivatePolicyTemp.commonbookmark != null)
                    {
                        logger.WriteInfoLog("Use PrivatePolicy CommonBookmark.");
                        commonBookmark = m_PrivatePolicyTemp.commonbookmark;
                    }
                    else
                    {
                        logger.WriteInfoLog("PrivatePolicy CommonBookmark none.");
                    }
                }
                else
                {
                    logger.WriteInfoLog("Use DefaultPolicy CommonBookmark.");
                    commonBookmark = originalData.commonbookmark;
                }

                if (commonBookmark != null)
                {
                    // The list is cleared only once a new bookmark set exists, so a failed refresh
                    // keeps the previous bookmarks on screen.
                    CommonBookmarkData.Clear();

                    // ใใ่จญๅฎๆดๆฐ
                    VirCommonBkData = CreateServerBookmarkData(commonBookmark, BookmarkKind.COMMON);

                    // With applications or private bookmarks present, the common set is shown as
                    // one folder node, padded with a disabled empty placeholder when it has no
                    // children; otherwise its children are listed directly at the top level.
                    if (m_AppList.Count > 0 || GrobalInfo.AllowPrivateBookmark)
                    {
                        if (VirCommonBkData.Nodes.Count == 0)
                        {
                            TreeDataViewModel emptyTree = new TreeDataViewModel(Properties.Resources.miEmpty, "", false, null);
                            emptyTree.IsEnabled = false;
                            VirCommonBkData.Nodes.Add(emptyTree);
                        }

                        CommonBookmarkData.Add(VirCommonBkData);
                    }
                    else
                    {
                        if (VirCommonBkData != null && VirCommonBkData.Nodes != null)
                        {
                            foreach (var node in VirCommonBkData.Nodes)
                            {
                                CommonBookmarkData.Add(node);
                            }
                        }
                    }
                }
                else
                {
                    logger.WriteInfoLog("CommonBookmark not update.");

                    if (isShowNotify && View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(Properties.Resources.msgRefreshError);
                    }

                    // No bookmark source: the error notice is shown, and finally then suppresses
                    // the success notice.
                    isSuccess = false;
                }

                // This return still runs finally, which picks the notice from isSuccess.
                return;
            }
            catch (Exception ex)
            {
                // Any exception, including port parse and JSON errors, is logged and marks
                // failure; no error notice is shown on this path, and finally shows none either.
                isSuccess = false;

                logger.WriteErrorLog(ex.StackTrace);

                logger.WriteErrorLog("GetSecureProxyInfo Error[{0}]", ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;

                m_PrivatePolicyTemp = null;

                // The success notice needs no early logout return, no failure, isShowNotify and a
                // live View.
                if (! isPolicyUpdateLogout && isSuccess)
                {
                    // ๅ้ชๅฉ็จ่จญๅฎใฎๆดๆฐใ่กใใใฆใใๅ ดๅใฎใฟใๅฎไบ้็ฅ
                    if (isShowNotify && View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(Properties.Resources.dlgUpdateComBookSuccess);
                    }
                }
            }
        }

        // Jsonๆๅญๅ๏ผ1Byte๏ผ==0ใๅบๅใจใใฆๆๅญๅๅๅพ
        string DecodeUTF8(byte[] param)
        {
            // The first zero byte ends the string, e.g. with the first zero at index 5, bytes 0 to
            // 4 are decoded. A buffer with no zero byte yields an empty string, which the caller
            // treats as no data.
            int strSize = Array.IndexOf(param, (byte)0);

            if (strSize < 0)
            {
                logger.WriteWarnLog("Buffer size is not enough for Common Bookmark.");
                return "";
            }

            return Encoding.UTF8.GetString(param, 0, strSize);
        }

#endregion

        /// <summary>
        /// ใฏใผใๅๆญฃ่ตทๅๆไฝ
        /// </summary>
        public void LaunchWordMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.WriteInfoLog("LaunchWordMenuClick");

            // Each launcher logs the click and passes its configured path to LaunchProgram; sender
            // and event args are not used.
            LaunchProgram(WordPath);
        }

        /// <summary>
        /// ใจใฏใปใซ่ตทๅๆไฝ
        /// </summary>
        public void LaunchExcelMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.WriteInfoLog("LaunchExcelMenuClick");

            LaunchProgram(ExcelPath);
        }

        /// <summary>
        /// ใใฏใผใใคใณใ่ตทๅๆไฝ
        /// </summary>
        public void LaunchPowerPointMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.WriteInfoLog("LaunchPowerPointMenuClick");

            LaunchProgram(PowerPointPath);
        }

        /// <summary>
        /// ้ฝๅบฆใณใผใๅๅพๆ้ฉ็จๆไฝ
        /// </summary>
        public void SubCodeMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.WriteInfoLog("Subcode menu click.");

            SubCodeExcec();
        }

        /// <summary>
        /// SmartOn ID ๅณๆๆดๆฐ้จๅ
        ///  - ๆ้ฉ็จๆใฎใฟๅฎ่ก
        /// </summary>
        public void SmartOnRefreshClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // A non-empty login string marks an open MARS session, which is logged out first so
            // the login below opens a new one.
            logger.WriteInfoLog("SmartOn ID Refresh menu click.");

            // MARSใญใฐใใฆใใ็ถๆใชใใญใฐใใฆใ
            if (!string.IsNullOrEmpty(m_MarsLoginJsonBase64String))
            {
                PostMarsLogout();
            }

            // SmarOn Id ๅๅพ
            string getMars = PostMarsLoginData(false);

            // MARSใตใคใใญใฐใชใณใฎ็ตๆใๆญฃๅธธใธๅๅนใใฆใใๅ ดๅใฎใฟSmartOn ID ๅๅพใเฆน

            if (!string.IsNullOrEmpty(getMars) && !string.IsNullOrEmpty(m_MarsSmartOnTicket.code))
            {
                // Reached only with both a login reply and a ticket code; the pass-data result
                // picks the success or error notice, and logout plus SetSmartOnQaData(true) follow
                // either way.
                bool getOneTime = GetSmartOnPassData();
                
                if (getOneTime)
                {
                    if (View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(Properties.Resources.dlgUpdateSmartonSuccess);
                    }
                }
                else
                {
                    if (View != null)
                    {
                        ((SSBProMainWindow)View).ShowNotify(Properties.Resources.dlgUpdateSmartonError);
                    }
                }

                // ใญใฐใขใฆใ
                PostMarsLogout();

                // QAใใผใ็ปๅ
                SetSmartOnQaData(true);
            }
            else
            {
                // Login failed or gave no ticket code; no logout call is made on this path.
                if (View != null)
                {
                    ((SSBProMainWindow)View).ShowNotify(Properties.Resources.dlgAuthSmartonError);
                }

                // SmartOn ID ๅคฑๆๆใซใฏใใฅใขใซใใผใฟๆขๅญๅธฐๅด
                SetSmartOnQaData(false);
            }
        }

        /// <summary>
        /// SSO้ไฟก็ขบ่ช็ปๅ๏ผใใทใฅใฏใชใขใไผดใๅดๅใ็ฐๅๆ๏ผ้็ขบใซใฏใๅๆไฝ่ทๅฎ๏ผ๏ผ
        /// </summary>
        public void SsoEditClick(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.WriteInfoLog("SsoEditClick.");

            // RefreshFormAuthState may switch AuthFormStyle to 1 when the shared store holds a
            // master password that verifies; the state is read again below, so that case opens the
            // list window in the same click.
            if (AuthFormStyle == 0)
            {
                RefreshFormAuthState(true);
            }

            if (AuthFormStyle == 0)
            {
                // A new master password is created unless the user data already holds a
                // credmgr.init verifier; false therefore guarantees m_UserData and credmgr are
                // non-null on the decrypt path.
                bool createNewMaster = true;

                if (m_UserData != null)
                {
                    if (m_UserData.credmgr != null)
                    {
                        if (!string.IsNullOrEmpty(m_UserData.credmgr.init))
                        {
                            createNewMaster = false;
                        }
                    }
                }

                // ้ไฟก็ขบ่ชใใธใฎใฐใฎใใฆใณ็คบใ
                if (PasswordInputDlg == null)
                {
                    PasswordInputDlg = new PasswordInputDialog(createNewMaster);
                }

                try
                {
                    PasswordInputDlg.Owner = View;

                    try
                    {
                        // PointToScreen returns device pixels, but Top and Left are
                        // device-independent units, so coordinates are divided by the view's DPI
                        // scale: at 150% M11 is 1.5 and screen X 1500 maps to 1000. Left puts the
                        // dialog's right edge 30 units right of the button's left edge, and Top
                        // lies 30 units below the button's top.
                        double xratio = 1.0f;
                        double yratio = 1.0f;
                        PresentationSource source = PresentationSource.FromVisual(View);
                        if (source != null && source.CompositionTarget != null)
                        {
                            xratio = source.CompositionTarget.TransformToDevice.M11;
                            yratio = source.CompositionTarget.TransformToDevice.M22;
                        }

                        PasswordInputDlg.WindowStartupLocation = WindowStartupLocation.Manual;

                        // SSO่จญๅฎใใฟใณใไธใง้ไฟก็ขบ่ช็ปๅใๅๅๅฐ
                        Point ptScreenLeft = ((Control)sender).PointToScreen(new Point(0, 0));
 
                        PasswordInputDlg.Top = (ptScreenLeft.Y / yratio) + 30;
                        PasswordInputDlg.Left = (ptScreenLeft.X / xratio) - PasswordInputDlg.Width + 30;
                    }
                    catch
                    {
                        // Any placement failure, such as a sender that is not a Control or a view
                        // with no presentation source, falls back to centering on the owner.
                        PasswordInputDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }

                    PasswordInputDlg.ShowDialog();

                    // A null WindowResult counts as cancel, which leaves all state unchanged.
                    if (PasswordInputDlg.WindowResult.GetValueOrDefault())
                    {
                        if (PasswordInputDlg.IsClearExcec)
                        {
                            // Clear request: drops the verifier and all stored SSO entries,
                            // empties the shared store and saves; AuthFormStyle is not set to 1 on
                            // this path.
                            logger.WriteInfoLog("FormAuth data all clear.");

                            // ๅ้่จญๅฎใซๆ ผ็ดใใฆใใไปฅไธใฎๆๅ ฑใๅ้ค
                            m_UserData.credmgr = null;

                            m_SsoList.Clear();

                            if (GrobalInfo.FormAuthStore != null && GrobalInfo.FormAuthStore.TryClear())
                            {
                                logger.WriteErrorLog("clear shared memory ok.");

                                // Other main windows are messaged only when the store was actually
                                // cleared.
                                SysUtil.NotifySameExeMainWindows(GrobalSettingInfo.WM_APP_SHARED_CHANGED);
                            }
                            else
                            {
                                logger.WriteErrorLog("clear shared memory faild.");
                            }

                            // The edit time is stamped with milliseconds truncated before the user
                            // data is saved.
                            EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);

                            // ใญใผใซใซใฎใฆใผใถใผใใผใฟไธๆธใๅ้ค
                            CheckSaveUserData(true, true, false, true);
                            return;
                        }
                        else
                        {
                            // The typed password is kept encrypted in FormAuthPassword; the AES
                            // key used below is the SHA-256 hash of GrobalInfo.FormAuthPassword2.
                            GrobalInfo.FormAuthPassword = SysUtil.EncryptString(
                            PasswordInputDlg.Password, GrobalInfo.Dummy);

                            if (createNewMaster)
                            {
                                // ๆฐ่ฆใฎๅ ดๅใใพใใซใฟใผใ่ชฟๆ้ฉ็จ
                                if (m_UserData.credmgr == null)
                                {
                                    m_UserData.credmgr = new SSGUserData.CredMgr();
                                }

                                try
                                {
                                    // New master: the fixed FORM_AUTH_INIT_CONTENT is encrypted
                                    // with the key and stored as credmgr.init, so a later entry
                                    // can be checked by decrypting it back.
                                    m_UserData.credmgr.init = SysUtil.EncryptAesData2Base64withoutIV(
                                        SysUtil.GetSHA256Hash(GrobalInfo.FormAuthPassword2), MainWindowViewModel.FORM_AUTH_INIT_CONTENT);

                                    EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);

                                    // ใญใผใซใซใฎใฆใผใถใผใใผใฟไธๆธใๅ้ค
                                    CheckSaveUserData(true, true, false, true);
                                }
                                catch (Exception ex)
                                {
                                    // On failure the password is cleared and the method returns
                                    // before AuthFormStyle becomes 1.
                                    GrobalInfo.FormAuthPassword = "";

                                    logger.WriteErrorLog(ex.Message);
                                    logger.WriteErrorLog(ex.StackTrace);
                                    return;
                                }
                            }
                            else
                            {
                                // ๆขๅญใฎๅ ดๅใใพใใซใฟใผใ่ชฟๆ
                                try
                                {
                                    // Existing master: the stored verifier must decrypt to exactly
                                    // FORM_AUTH_INIT_CONTENT. A mismatch or a decrypt exception
                                    // both clear the password, warn the user and leave
                                    // AuthFormStyle unchanged.
                                    string testString = SysUtil.DecryptAesData4Base64withoutIV(
                                        SysUtil.GetSHA256Hash(GrobalInfo.FormAuthPassword2),
                                        m_UserData.credmgr.init);

                                    if (string.Compare(testString, FORM_AUTH_INIT_CONTENT) != 0)
                                    {
                                        GrobalInfo.FormAuthPassword = "";
                                        logger.WriteInfoLog("FormAuth decrypt failed.");
                                        System.Windows.MessageBox.Show(View, Properties.Resources.msgErrorMasterPass, Properties.Resources.dlgComTitle,
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                                        return;
                                    }
                                    else
                                    {
                                        logger.WriteInfoLog("FormAuth decrypt ok.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GrobalInfo.FormAuthPassword = "";

                                    logger.WriteInfoLog("FormAuth decrypt failed.");
                                    logger.WriteErrorLog(ex.Message);
                                    System.Windows.MessageBox.Show(View, Properties.Resources.msgErrorMasterPass, Properties.Resources.dlgComTitle,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return;
                                }
                            }

                            // Only a non-empty password is published; TrySet stores
                            // FormAuthPassword2, and peers are notified only when it succeeds.
                            if (!string.IsNullOrEmpty(GrobalInfo.FormAuthPassword))
                            {
                                // ๆๅฎๆๆฌกใ ใใพใใซใผใๅ๏ผใใฟใณใซใผใๅ๏ผใทใฎใขใชใใใผใทใงใใผใซๆธใ่พผใฟ
                                if (GrobalInfo.FormAuthStore != null && GrobalInfo.FormAuthStore.TrySet(GrobalInfo.FormAuthPassword2))
                                {
                                    logger.WriteErrorLog("write shared memory ok.");

                                    SysUtil.NotifySameExeMainWindows(GrobalSettingInfo.WM_APP_SHARED_CHANGED);
                                }
                                else
                                {
                                    logger.WriteErrorLog("write shared memory faild.");
                                }
                            }
                        }

                        // Both the new-master and the verified-master paths end here and mark the
                        // master password as loaded.
                        AuthFormStyle = 1;
                    }
                }
                finally
                {
                    // The dialog is dropped on every exit, including early returns, so the next
                    // click builds one with the current createNewMaster value.
                    PasswordInputDlg = null;
                }

                return;
            }
            else if (AuthFormStyle == 1)
            {
                if (FormAuthListWin == null)
                {
                    FormAuthListWin = new FormAuthListWindow();
                }

                // The view model is given m_SsoList itself, and removals come back through
                // FormAuthRemovedEvent to Win_FormAuthRemovedEvent.
                FormAuthListViewModel vmd = new FormAuthListViewModel(m_SsoList);

                FormAuthListWin.DataContext = vmd;

                FormAuthListWin.Owner = View; // ่ฆชWindow

                // The handler is attached to this window instance, whose reference is dropped
                // after the dialog closes.
                FormAuthListWin.FormAuthRemovedEvent += Win_FormAuthRemovedEvent;

                try
                {
                    // Same DPI-scaled placement as the password dialog: 30 units below the button,
                    // with the right edge 30 units past its left edge.
                    double xratio = 1.0f;
                    double yratio = 1.0f;
                    PresentationSource source = PresentationSource.FromVisual(View);
                    if (source != null && source.CompositionTarget != null)
                    {
                        xratio = source.CompositionTarget.TransformToDevice.M11;
                        yratio = source.CompositionTarget.TransformToDevice.M22;
                    }

                    FormAuthListWin.WindowStartupLocation = WindowStartupLocation.Manual;

                    // SSO่จญๅฎใใฟใณใไธใง้ไฟก็ขบ่ช็ปๅใๅๅๅฐ
                    Point ptScreenLeft = ((Control)sender).PointToScreen(new Point(0, 0));

                    FormAuthListWin.Top = (ptScreenLeft.Y / yratio) + 30;
                    FormAuthListWin.Left = (ptScreenLeft.X / xratio) - FormAuthListWin.Width + 30;
                }
                catch
                {
                    FormAuthListWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                FormAuthListWin.ShowDialog();

                FormAuthListWin = null;

                return;
            }

            // ้ไฟก็ขบ่ช็ปๅใฎ่กจ็คบ
            if (ActiveAppHost != null && ActiveAppHost.SsoData != null)
            {
                // ้ไฟก็ขบ่ชใใธใฎใฐใฎใใฆใณ็คบใ
                if (FormAuthInputDlg == null)
                {
                    FormAuthInputDlg = new AuthInputDialog(false);
                }

                FormAuthInputDlg.Owner = View;

                FormAuthInputDlg.SetUrl(ActiveAppHost.SsoData.url);

                try
                {
                    double xratio = 1.0f;
                    double yratio = 1.0f;
                    PresentationSource source = PresentationSource.FromVisual(View);
                    if (source != null && source.CompositionTarget != null)
                    {
                        xratio = source.CompositionTarget.TransformToDevice.M11;
                        yratio = source.CompositionTarget.TransformToDevice.M22;
                    }

                    FormAuthInputDlg.WindowStartupLocation = WindowStartupLocation.Manual;

                    // SSO่จญๅฎใใฟใณใไธใง้ไฟก็ขบ่ช็ปๅใๅๅๅฐ
                    Point ptScreenLeft = ((Control)sender).PointToScreen(new Point(0, 0));

                    FormAuthInputDlg.Top = (ptScreenLeft.Y / yratio) + 30;
                    FormAuthInputDlg.Left = (ptScreenLeft.X / xratio) - FormAuthInputDlg.Width + 30;
                }
                catch
                {
                    // Placement failures fall back to centering on the owner, as for the other
                    // dialogs.
                    FormAuthInputDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                FormAuthInputDlg.ShowDialog();

                if (FormAuthInputDlg.WindowResult.GetValueOrDefault())
                {
                    // The new entry is marked as client-side SSO data, enabled and not yet run;
                    // its password is stored AES-encrypted with the SHA-256 hash of
                    // FormAuthPassword2.
                    var newSso = new SSGPolicy.PortalSite.Item();

                    newSso.IsHomeSite = false;
                    newSso.IsSSOAlreadyExec = false;
                    newSso.IsSSOEnable = true;
                    newSso.IsClientSsoData = true;
                    newSso.IsSmartOn = false;
                    newSso.ClientSsoUserId = FormAuthInputDlg.UserId;
                    newSso.ClientSsoPass = SysUtil.EncryptAesData2Base64withoutIV(
                        SysUtil.GetSHA256Hash(GrobalInfo.FormAuthPassword2), FormAuthInputDlg.Password);
                    newSso.URL = ActiveAppHost.SsoData.url;

                    // Field locators are written as tag@val, e.g. tag input with val userid gives
                    // input@userid.
                    newSso.ssoaccid = string.Format("{0}@{1}",
                        ActiveAppHost.SsoData.User.tag, ActiveAppHost.SsoData.User.val);
                    newSso.ssopwdid = string.Format("{0}@{1}",
                        ActiveAppHost.SsoData.Pass.tag, ActiveAppHost.SsoData.Pass.val);
                    newSso.ssourlcomptype = 1;

                    // Without a complete submit locator the form itself is submitted; otherwise a
                    // button located as tag@val with button tag input is used.
                    if (ActiveAppHost.SsoData.Submit == null
                        || string.IsNullOrEmpty(ActiveAppHost.SsoData.Submit.tag)
                        || string.IsNullOrEmpty(ActiveAppHost.SsoData.Submit.val))
                    {
                        newSso.ssoformsubmit = true;
                    }
                    else
                    {
                        newSso.ssoformsubmit = false;
                        newSso.ssobtnenable = true;
                        newSso.ssobtntag = "input";
                        newSso.ssobtnid = string.Format("{0}@{1}",
                            ActiveAppHost.SsoData.Submit.tag, ActiveAppHost.SsoData.Submit.val);
                    }

                    // The entry is kept and saved even when the worker is busy; it is then just
                    // not run now.
                    m_SsoList.Add(newSso);

                    if (!SsoWorker.IsBusy)
                    {
                        // The worker gets a two-element list: the host first, then the new entry.
                        List<object> li = new List<object>();
                        li.Add(ActiveAppHost);
                        li.Add(newSso);

                        SsoWorker.RunWorkerAsync(li);
                    }

                    // After saving, AuthFormStyle 1 makes the next click open the list window.
                    EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);

                    // ใญใผใซใซใฎใฆใผใถใผใใผใฟไธๆธใๅ้ค
                    CheckSaveUserData(true, true, false, true);

                    // ใใพใใซใฟใผๅ
                    AuthFormStyle = 1;
                }

                FormAuthInputDlg = null;
            }
        }

        /// <summary>
        /// For each reported URL, the first SSO entry whose URL matches exactly is removed, so two
        /// entries with the same URL need two reports. User data is saved only if something was
        /// removed, and this save passes false as its second flag, unlike the other saves here.
        /// </summary>
        private void Win_FormAuthRemovedEvent(object sender, FormAuthRemovedEventArgs e)
        {
            if (e.UrlList != null)
            {
                if (e.UrlList.Count > 0)
                {
                    bool updated = false;
                    foreach (string url in e.UrlList) 
                    {
                        var rm_sso = m_SsoList.FirstOrDefault(p => p.URL == url);

                        if (rm_sso != null) 
                        {
                            logger.WriteInfoLog("Delete FormAuth data.[{0}]", rm_sso.URL);

                            m_SsoList.Remove(rm_sso);

                            updated = true;
                        }

                    }

                    if(updated)
                    {
                        EditUserDataTime = SysUtil.TruncMillSecond(DateTime.Now);

                        // ใญใผใซใซใฎใฆใผใถใผใใผใฟๆดๆฐ๏ผใณใใผไฟๅญ๏ผ
                        CheckSaveUserData(true, false, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the master-password state with the shared store. A Ready store in state 0 supplies
        /// the password; if it verifies against credmgr.init, the state becomes 1, while a Ready
        /// store in state 1 changes nothing. Any other store state, unless readOnly, reloads user
        /// data, resets the state to 0 and clears the password; SsoEditClick passes readOnly true,
        /// so it never reloads.
        /// </summary>
        private void RefreshFormAuthState(bool readOnly = false)
        {
            logger.WriteInfoLog("RefreshFormAuthState");

            try
            {
                if (GrobalInfo.FormAuthStore == null)
                {
                    logger.WriteInfoLog("shared store is null.");
                    return;
                }

                var readSharedMem = GrobalInfo.FormAuthStore.Read();
                // Item1 is the store's state and Item2 the stored text.
                if (readSharedMem.Item1 == SharedTextStore.SharedState.Ready) // Shared Text Store can be read
                {
                    if (AuthFormStyle == 0)
                    {
                        // ่กจ็คบใใพใใซใผใๅๅได
                        try
                        {
                            GrobalInfo.FormAuthPassword = SysUtil.EncryptString(readSharedMem.Item2, GrobalInfo.Dummy);

                            // Same verifier check as in SsoEditClick: a mismatch or exception
                            // clears the password and keeps the state at 0.
                            string testString = SysUtil.DecryptAesData4Base64withoutIV(
                                SysUtil.GetSHA256Hash(GrobalInfo.FormAuthPassword2),
                                m_UserData.credmgr.init);

                            if (string.Compare(testString, MainWindowViewModel.FORM_AUTH_INIT_CONTENT) != 0)
                            {
                                GrobalInfo.FormAuthPassword = "";

                                logger.WriteInfoLog("FormAuth decrypt failed.");

                                return;
                            }
                            else
                            {
                                logger.WriteInfoLog("FormAuth decrypt ok.");
                            }
                        }
                        catch (Exception ex)
                        {
                            GrobalInfo.FormAuthPassword = "";
                            logger.WriteInfoLog("FormAuth decrypt failed.");
                            logger.WriteErrorLog(ex.Message);
                            return;
                        }

                        // ้ไฟก็ขบ่ชใฎๆ็คบใผใญ
                        AuthFormStyle = 1;
                    }
                }
                else if (!readOnly)
                {
                    logger.WriteInfoLog("FormAuth data all clear.");

                    // m_UserDataTemp is adopted only when GetUserData reports success; otherwise
                    // the current data and state stay.
                    if (GetUserData())
                    {
                        m_UserData = m_UserDataTemp;

                        SetLatestUserServiceData();

                        // ใใพใใซใฟใผๆชๅਠเฒฒๅ
                        AuthFormStyle = 0;

                        GrobalInfo.FormAuthPassword = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged; AuthFormStyle keeps whatever value it had when the
                // exception occurred.
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }
    }
}
