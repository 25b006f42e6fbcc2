/*
 * Handles a cancelled download and fetches, applies and saves the per-user policy and user data
 * that a web service holds. GetPrivatePolicy and GetUserData each create an SSGWebServiceClient
 * and subscribe a CommunicationCompleted handler that deserializes the reply into
 * m_PrivatePolicyTemp or m_UserDataTemp. SetPrivatePolicy then promotes the temporary profile to
 * m_PrivatePolicy and copies each non-null setting into GrobalInfo. SaveUserData runs the opposite
 * path: it rebuilds m_UserData through CreateUserData and CreateSSGUserData, then serializes it to
 * JSON, compresses it and Base64-encodes it before posting. SaveDataClient_CommunicationCompleted
 * records the outcome in IsUserDataUpdateSuccess and UpdateErrorKind.
 */
using SecureBrowserUserControl;
using JalraRia;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using FenvaNia.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using WpfCommonLib;
using static Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions;
using static SecureBrowserUserControl.DownloadManager;
using Item = WpfCommonLib.SSGPolicy.CommonBookmark.Item;

namespace FenvaNia
{
    /// <summary>
    /// MainWindowを拡張するViewModel.
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase,
        IRequestTabStateChangeViewModel,
        IRequestControlFocusViewModel,
        IRequestLocationChangedViewModel,
        IRequestStatusTextChangedViewModel,
        IRequestSecurityStateChangeViewModel
    {
        #region Method

        /// <summary>
        /// 【イベントハンドラ】[DownloadItemManager.DownloadItemCanceled]
        ///   DLアイテム破棄イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _DlManager_DownloadItemCanceled(object sender, DownloadItemEventArgs e)
        {
            // The file name and the interrupt reason are logged first, before any list, file or
            // browser cleanup, so the entry is written even if a later step throws.
            logger.WriteInfoLog("Download Canceled.[{0}][{1}]", e.FileName, e.DownloadInterruptReason.ToString());

            // イベントハンドラの登録解除
            DownloadItemViewModel Dl = sender as DownloadItemViewModel;
            // The cast yields null for a sender of any other type, and that case is logged with
            // the file name taken from the event args.
            if (Dl == null)
            {
                logger.WriteErrorLog("invalid sender.[{0}]", e.FileName);
            }

            // DLリストから削除
            if (m_DownloadItemList.Contains(Dl))
            {
                // The item is removed before the in-progress scan below, so the cancelled entry is
                // not counted as still downloading.
                m_DownloadItemList.Remove(Dl);
            }

            // 対象ファイル情報の削除
            try
            {
                // The partly written file at Dl.FilePath is deleted if it exists. A false return
                // from Delete is logged, and so is any exception, and neither one stops the state
                // update, unsubscription or browser cleanup that follow.
                if (FilePathHelper.Exists(Dl.FilePath))
                {
                    if (!FilePathHelper.Delete(Dl.FilePath))
                    {
                        logger.WriteErrorLog("FilePathHelper.Delete failed.");
                    }
                }
            }
            catch (Exception exp)
            {
                // エラー
                logger.WriteErrorLog(exp.Message);
                logger.WriteErrorLog(exp.StackTrace);
            }

            // ダウンロード中のファイルが在るか
            var DlInProgress = m_DownloadItemList.FirstOrDefault(p => p.IsDownloading);

            // ステータスの更新
            if (DlInProgress is not null)
            {
                // ダウンロード中
                DownloadState = DL_STATE_PROGRESS;
            }
            else
            {
                // ダウンロード完了
                DownloadState = DL_STATE_COMPLETE;
            }

            // By this point DownloadState has been recomputed from the items that remain:
            // DL_STATE_PROGRESS if any of them reports IsDownloading, otherwise DL_STATE_COMPLETE.
            // For example, cancelling the only download in the list yields DL_STATE_COMPLETE.
            // Unsubscribing both handlers means a later cancel or finish event from this item no
            // longer reaches this view model.
            Dl.DownloadItemCanceled -= _DlManager_DownloadItemCanceled;
            Dl.DownloadItemFinished -= _DlManager_DownloadItemFinished;
            // 通知表示
            var mainWindow = View as SSBProMainWindow;

            // The notification appears only when View is an SSBProMainWindow. On this cancel path
            // ShowDownloadStartNotify is called with true as its second argument.
            if (mainWindow != null)
            {
                logger.WriteInfoLog("Download cancel show.");

                mainWindow.ShowDownloadStartNotify(Dl.FileName, true);
            }

            // DelayCloseWindowLock guards DelayCloseBrowserList, a map from browser uid to
            // BrowserControl. When the cancelled download's BrowserUid has an entry there, that
            // browser's InnerBrowser is disposed and the entry is dropped.
            lock (DelayCloseWindowLock)
            {
                // Both checks are needed, because a key may map to null. Such a null entry is left
                // in the list untouched.
                if (DelayCloseBrowserList.ContainsKey(Dl.BrowserUid) && DelayCloseBrowserList[Dl.BrowserUid] != null)
                {
                    try
                    {
                        BrowserControl browser = DelayCloseBrowserList[Dl.BrowserUid];
                        logger.WriteInfoLog("DelayCloseWindow remove:{0}", browser.uid);

                        if (browser.InnerBrowser != null)
                        {
                            browser.InnerBrowser.Dispose();
                        }

                        // Removal comes after Dispose. If Dispose throws, the catch only logs the
                        // exception and the entry stays in DelayCloseBrowserList.
                        DelayCloseBrowserList.Remove(browser.uid);
                    }
                    catch (Exception exception)
                    {
                        logger.WriteErrorLog(exception.Message);
                        logger.WriteErrorLog(exception.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// プライベートポリシー取得サブ処理
        /// </summary>
        /// <param name="isSetPolicy"></param>
        private bool GetPrivatePolicy(bool isSetPolicy)
        {
            try
            {
                // Without a host name, or with user authentication off, the method returns false
                // without contacting any service.
                if (string.IsNullOrEmpty(GrobalInfo.HostName))
                {
                    return false;
                }
                if (!IsUseUserAuth)
                {
                    return false;
                }
                // res starts as true, so when ProfileServiceEnabled is false the method reports
                // success without fetching anything and without calling SetPrivatePolicy.
                bool res = true;
                //ポリシー取得
                if (GrobalInfo.ProfileServiceEnabled)
                {
                    // Clearing the temporary profile first means SetPrivatePolicy cannot apply a
                    // profile left over from an earlier call. If the handler stores nothing,
                    // m_PrivatePolicy simply becomes null and GrobalInfo is left as it was.
                    m_PrivatePolicyTemp = null;
                    // The user id is URL-encoded before it is passed to the client.
                    SSGWebServiceClient profileClient = new SSGWebServiceClient(GrobalInfo.HostName, GrobalInfo.ProfileServicePort, HttpUtility.UrlEncode(UseUserId));
                    profileClient.CommunicationCompleted += GetPolicyClient_CommunicationCompleted;
                    // The completion handler is subscribed before GetProfile so that it can fill
                    // m_PrivatePolicyTemp. The method returns the bool from GetProfile as its own
                    // result.
                    res = profileClient.GetProfile(GrobalInfo.ProfileServicePort, false);
                    // With isSetPolicy false the fetched profile stays only in
                    // m_PrivatePolicyTemp, and a later SetPrivatePolicy call has to apply it.
                    if (isSetPolicy)
                    {
                        //ポリシー情報退避
                        SetPrivatePolicy();
                    }
                    profileClient.Dispose();
                }

                return res;
            }
            catch (Exception exp)
            {
                logger.WriteErrorLog(exp.Message);
                logger.WriteErrorLog(exp.StackTrace);
                // Any exception from creating the client, requesting the profile or applying the
                // policy makes the method return false after logging.
                return false;
            }
        }

        /// <summary>
        /// プライベートポリシー取得結果イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetPolicyClient_CommunicationCompleted(object sender, CommunicationCompletedEventArgs e)
        {
            try
            {
                // The payload is parsed only on success. A failed call just logs its error code,
                // message and detail, and m_PrivatePolicyTemp keeps its previous value.
                if (e.IsSucccess)
                {
                    SSGPrivatePolicy response = null;
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SSGPrivatePolicy));

                    //復元
                    using (MemoryStream stream = new MemoryStream(e.Data))
                    {
                        // The reply is read as JSON into SSGPrivatePolicy. The same bytes are also
                        // decoded as UTF-8 text into GrobalInfo.PrivateProfileJSONString, and a
                        // failure in that decoding is logged without discarding the parsed
                        // response.
                        response = (SSGPrivatePolicy)serializer.ReadObject(stream);
                        try
                        {
                            GrobalInfo.PrivateProfileJSONString = Encoding.UTF8.GetString(e.Data);
                        }
                        catch (Exception exc)
                        {
                            logger.WriteErrorLog("Profile json string get failed.[{0}]", exc.Message);
                        }
                    }

                    //レスポンス
                    if (response != null)
                    {
                        //エラーコード有り
                        if ((response.errors != null) && (response.errors.Length > 0))
                        {
                            // Only the first reported error is logged. Errors do not stop the
                            // profile below from being used if one is present.
                            logger.WriteInfoLog("Get Private Policy response.[{0}:{1}]", response.errors[0].reason.ToString(), response.errors[0].message);
                        }
                        //正常に取得
                        if (response.profile != null)
                        {
                            // The profile is stored even when the response also carries errors.
                            m_PrivatePolicyTemp = response.profile;

                            if (response.profile.profileInfo != null)
                            {
                                logger.WriteInfoLog("Private Profile[name:{0}][desc:{1}][lastupdate:{2}]",
                                    response.profile.profileInfo.name, response.profile.profileInfo.desc, response.profile.profileInfo.lastupdate);
                            }
                            else
                            {
                                logger.WriteInfoLog("Private Profile[profileInfo:null]");
                            }
                        }
                        else
                        {
                            logger.WriteInfoLog("Private profile is null");
                        }
                    }
                }
                else
                {
                    logger.WriteErrorLog("Get Private Policy failed.[{0}:{1}:{2}]", e.ErrorCode, e.ErrorMessage, e.ErrorCodeDetail);
                }
            }
            catch (Exception exp)
            {
                // A deserialization error lands here, leaving m_PrivatePolicyTemp as it was, which
                // is null when GetPrivatePolicy cleared it just before the request.
                logger.WriteErrorLog(exp.Message);
                logger.WriteErrorLog(exp.StackTrace);
            }
        }



        /// <summary>
        /// 【メソッド】プライベートポリシー適用
        /// </summary>
        private void SetPrivatePolicy()
        {
            try
            {
                // m_PrivatePolicy is overwritten even when the temporary value is null, which
                // leaves every GrobalInfo setting unchanged.
                m_PrivatePolicy = m_PrivatePolicyTemp;
                if (m_PrivatePolicy != null)
                {
                    // Without a commonpolicy section, nothing in GrobalInfo is changed and only a
                    // log line is written.
                    if (m_PrivatePolicy.commonpolicy != null)
                    {
                        logger.WriteInfoLog("Set private profile:commonpolicy");

                        if (m_PrivatePolicy.profileInfo != null && m_PrivatePolicy.profileInfo.lastupdate != null)
                        {
                            // A missing or unparsable lastupdate string leaves
                            // GrobalInfo.LastUpdate at its previous value.
                            if (DateTime.TryParse(m_PrivatePolicy.profileInfo.lastupdate, out DateTime lastUpdate))
                            {
                                GrobalInfo.LastUpdate = lastUpdate;
                            }
                        }

                        #region ssg

                        // Every field in these sections is nullable. A null field keeps the
                        // current GrobalInfo value, and a present one is cast to bool or int and
                        // assigned.
                        if (m_PrivatePolicy.commonpolicy.ssg != null)
                        {
                            //SSG設定
                            if (m_PrivatePolicy.commonpolicy.ssg.ssg5 != null)
                            {
                                GrobalInfo.ShowTlsExpireWarning = (int)m_PrivatePolicy.commonpolicy.ssg.ssg5;
                            }
                            if (m_PrivatePolicy.commonpolicy.ssg.ssg6 != null)
                            {
                                GrobalInfo.LogoutForPolicyUpdate = (bool)m_PrivatePolicy.commonpolicy.ssg.ssg6;
                            }
                            if (m_PrivatePolicy.commonpolicy.ssg.ssg7 != null)
                            {
                                GrobalInfo.LogoutForElapsedDays = (int)m_PrivatePolicy.commonpolicy.ssg.ssg7;
                            }
                            if (m_PrivatePolicy.commonpolicy.ssg.ssg8 != null)
                            {
                                GrobalInfo.LogoutForNoInput = (bool)m_PrivatePolicy.commonpolicy.ssg.ssg8;
                            }
                        }

                        #endregion ssg
                        #region browser

                        //ブラウザ設定
                        if (m_PrivatePolicy.commonpolicy.browser != null)
                        {
                            if (m_PrivatePolicy.commonpolicy.browser.browser1 != null)
                            {
                                GrobalInfo.AllowEtcShceme = (bool)m_PrivatePolicy.commonpolicy.browser.browser1;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser2 != null)
                            {
                                GrobalInfo.AllowProvideGeodata = (bool)m_PrivatePolicy.commonpolicy.browser.browser2;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser3 != null)
                            {
                                GrobalInfo.AllowFileDownload = (bool)m_PrivatePolicy.commonpolicy.browser.browser3;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser4 != null)
                            {
                                GrobalInfo.DeleteWhenFileClosed = (bool)m_PrivatePolicy.commonpolicy.browser.browser4;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser5 != null)
                            {
                                GrobalInfo.SessionTimeoutMin = (int)m_PrivatePolicy.commonpolicy.browser.browser5;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser6 != null)
                            {
                                GrobalInfo.AllowPasteOtherApp = (bool)m_PrivatePolicy.commonpolicy.browser.browser6;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser7 != null)
                            {
                                GrobalInfo.ProhibitedUpload = (bool)m_PrivatePolicy.commonpolicy.browser.browser7;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser8 != null)
                            {
                                GrobalInfo.AllowPopupWindow = (bool)m_PrivatePolicy.commonpolicy.browser.browser8;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser9 != null)
                            {
                                GrobalInfo.AllowPrint = (bool)m_PrivatePolicy.commonpolicy.browser.browser9;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser10 != null)
                            {
                                GrobalInfo.ProhibitedPasteFromOther = (bool)m_PrivatePolicy.commonpolicy.browser.browser10;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser11 != null)
                            {
                                GrobalInfo.PageAfterLogin = (int)m_PrivatePolicy.commonpolicy.browser.browser11;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser12 != null)
                            {
                                GrobalInfo.PageNewTab = (int)m_PrivatePolicy.commonpolicy.browser.browser12;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser13 != null)
                            {
                                GrobalInfo.AllowPrivateBookmark = (bool)m_PrivatePolicy.commonpolicy.browser.browser13;
                            }

                            // This check reads PageNewTab after browser12 may have just set it, so
                            // it must stay below that assignment. When PageNewTab is 0,
                            // AllowEditQuickAccess is forced to false whatever browser14 says.
                            if (GrobalInfo.PageNewTab == 0)
                            {
                                GrobalInfo.AllowEditQuickAccess = false;
                            }
                            else if (m_PrivatePolicy.commonpolicy.browser.browser14 != null)
                            {
                                GrobalInfo.AllowEditQuickAccess = (bool)m_PrivatePolicy.commonpolicy.browser.browser14;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser15 != null)
                            {
                                GrobalInfo.AllowOpenDocWorksFile = (bool)m_PrivatePolicy.commonpolicy.browser.browser15;
                            }

                            // Only values from 1 to 3 are accepted. For example, 0 or 4 is ignored
                            // and FileUploadMode keeps its previous value.
                            if (m_PrivatePolicy.commonpolicy.browser.browser16 != null &&
                                0 < m_PrivatePolicy.commonpolicy.browser.browser16 &&
                                m_PrivatePolicy.commonpolicy.browser.browser16 < 4)
                            {
                                // ファイルアップロード方式
                                GrobalInfo.FileUploadMode = (int)m_PrivatePolicy.commonpolicy.browser.browser16;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser17 != null)
                            {
                                // WebView2の拡張機能
                                GrobalInfo.ProhibitedAddon = (bool)m_PrivatePolicy.commonpolicy.browser.browser17;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser18 != null)
                            {
                                // ダウンロード上限設定
                                GrobalInfo.AllowDownloadLimit = (bool)m_PrivatePolicy.commonpolicy.browser.browser18;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser19 != null)
                            {
                                // 貼り付け方法
                                GrobalInfo.IsPasteTextOnly = (bool)m_PrivatePolicy.commonpolicy.browser.browser19;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser20 != null)
                            {
                                // Html取得
                                GrobalInfo.AllowHtmlGetObject = (bool)m_PrivatePolicy.commonpolicy.browser.browser20;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser21 != null)
                            {
                                // URLアドレス欄の編集可否
                                GrobalInfo.IsReadonlyAddress = (bool)m_PrivatePolicy.commonpolicy.browser.browser21;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser22 != null)
                            {
                                // ID、パスワードフィールド入力ダイアログ
                                GrobalInfo.AllowAuthForm = (bool)m_PrivatePolicy.commonpolicy.browser.browser22;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser23 != null)
                            {
                                // 閲覧情報保存可否
                                GrobalInfo.AllowSaveBrowsingData = (bool)m_PrivatePolicy.commonpolicy.browser.browser23;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser24 != null)
                            {
                                // スマートスクリーン機能
                                GrobalInfo.AllowSmartScreen = (bool)m_PrivatePolicy.commonpolicy.browser.browser24;
                            }

                            if (m_PrivatePolicy.commonpolicy.browser.browser25 != null)
                            {
                                // WebResourceRequested
                                GrobalInfo.UseWebResourceRequested = (bool)m_PrivatePolicy.commonpolicy.browser.browser25;
                            }
                        }

                        #endregion browser

                        #region mars

                        // mars1 is assigned as it stands, without the per-field null check used in
                        // the sections above.
                        if (m_PrivatePolicy.commonpolicy.mars != null)
                        {
                            GrobalInfo.AutoLogintToMars = m_PrivatePolicy.commonpolicy.mars.mars1;
                        }

                        #endregion mars
                    }
                    else
                    {
                        logger.WriteInfoLog("Set default profile:commonpolicy");
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception partway through leaves every setting assigned before it in place.
                logger.WriteErrorLog(exc.Message);
                logger.WriteErrorLog(exc.StackTrace);
            }
        }




        /// <summary>
        /// ユーザーデータ取得結果.
        /// </summary>
        private bool GetUserData()
        {
            // m_UserDataTemp is cleared on every call, including when user authentication is off
            // and no request is made.
            bool resultFlg = false;
            m_UserDataTemp = null;
            try
            {
                if (!IsUseUserAuth)
                {
                    // With user authentication off the method reports true, whereas
                    // GetPrivatePolicy returns false in the same case.
                    resultFlg = true;
                    return resultFlg;
                }
                // When the user-info service is disabled, resultFlg stays false and is returned as
                // it is.
                if (GrobalInfo.UserInfoServiceEnabled)
                {
                    SSGWebServiceClient profileClient = new SSGWebServiceClient(GrobalInfo.HostName, GrobalInfo.UserInfoServicePort, HttpUtility.UrlEncode(UseUserId));
                    profileClient.CommunicationCompleted += GetUserDataClient_CommunicationCompleted;
                    // The handler is subscribed first so it can fill m_UserDataTemp. The method
                    // returns the bool from GetUserData.
                    resultFlg = profileClient.GetUserData(GrobalInfo.UserInfoServicePort, false);
                    profileClient.Dispose();
                }

                return resultFlg;
            }
            catch (Exception exp)
            {
                logger.WriteErrorLog(exp.Message);
                logger.WriteErrorLog(exp.StackTrace);
                return resultFlg;
            }
        }


        /// <summary>
        /// ユーザーデータ取得結果ハンドラ.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetUserDataClient_CommunicationCompleted(object sender, CommunicationCompletedEventArgs e)
        {
            try
            {
                SSGUserInfoResonse response = null;
                DataContractJsonSerializer serializer = null;
                byte[] userDataBytes = null;
                // Data is parsed whether or not the call succeeded, so that error entries in a
                // failed reply can still be logged.
                if (e.Data != null)
                {
                    serializer = new DataContractJsonSerializer(typeof(SSGUserInfoResonse));
                    //復元
                    using (MemoryStream stream = new MemoryStream(e.Data))
                    {
                        response = (SSGUserInfoResonse)serializer.ReadObject(stream);
                    }
                }

                if (response != null)
                {
                    if ((response.errors != null) && (response.errors.Length > 0))
                    {
                        logger.WriteInfoLog("Get User data response.[{0}:{1}]", response.errors[0].reason.ToString(), response.errors[0].message);
                    }
                    // User data is decoded only on success. A failed call that still returns a
                    // parseable body logs only its first error.
                    if (e.IsSucccess)
                    {
                        if (response.data != null)
                        {
                            // These steps reverse SaveUserData: Base64 text is decoded, the bytes
                            // are decompressed, and the result is read as JSON into SSGUserData.
                            byte[] responseBytes = SysUtil.DecodeBase64(response.data);
                            userDataBytes = SysUtil.UnCompressBytes(responseBytes);
                            // シリアラズ
                            serializer = new DataContractJsonSerializer(typeof(WpfCommonLib.SSGUserData));

                            //復元
                            using (MemoryStream stream = new MemoryStream(userDataBytes))
                            {
                                m_UserDataTemp = (WpfCommonLib.SSGUserData)serializer.ReadObject(stream);
                            }
                            if (m_UserDataTemp == null)
                            {
                                logger.WriteInfoLog("User data is null");
                            }
                        }
                        else
                        {
                            logger.WriteInfoLog("User data is null");
                        }
                    }
                }
                else
                {
                    // This branch runs whenever no response object was obtained, meaning Data was
                    // null or deserialized to null. That happens even when IsSucccess is true.
                    logger.WriteErrorLog("Get User data failed.[{0}:{1}:{2}]", e.ErrorCode, e.ErrorMessage, e.ErrorCodeDetail);
                }
            }
            catch (Exception exp)
            {
                logger.WriteErrorLog(exp.Message);
                logger.WriteErrorLog(exp.StackTrace);
            }
        }

        /// <summary>
        /// ユーザーデータ送信を行う.
        /// </summary>
        /// <param name="isAsync"></param>
        public void SaveUserData(bool isAsync, DateTime time, bool sendNotify = true)
        {
            // m_UserData is replaced by a freshly built object before serialization, and the
            // completion handler reads it later.
            CreateUserData(time);

            using (MemoryStream ms = new MemoryStream())
            {
                // The payload is built as JSON, then UTF-8 bytes, then compressed bytes, then
                // Base64 text, the same form that GetUserDataClient_CommunicationCompleted
                // decodes.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(m_UserData.GetType());
                ser.WriteObject(ms, m_UserData);
                string jsonObject = Encoding.UTF8.GetString(ms.ToArray());
                byte[] compressBytes = SysUtil.CompressBytes(Encoding.UTF8.GetBytes(jsonObject));
                string stringUserData = SysUtil.EncodeBase64(compressBytes);
                SSGWebServiceClient profileClient = new SSGWebServiceClient(GrobalInfo.HostName, GrobalInfo.ProfileServicePort, UseUserId);
                profileClient.CommunicationCompleted += SaveDataClient_CommunicationCompleted;
                profileClient.PostUserData(GrobalInfo.UserInfoServicePort, stringUserData, isAsync);
            }

            // The broadcast of WM_APP_USERDATA_UPDATE to the other main windows of the same
            // executable is sent without waiting for the post's outcome.
            if (sendNotify)
            {
                SysUtil.NotifySameExeMainWindows(GrobalSettingInfo.WM_APP_USERDATA_UPDATE);
            }
        }


        /// <summary>
        /// ユーザーデータ作成結果ハンドラ.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveDataClient_CommunicationCompleted(object sender, CommunicationCompletedEventArgs e)
        {
            SSGUserInfoResonse response = null;
            DataContractJsonSerializer serializer = null;
            try
            {
                // A null or empty body is allowed. In that case no response is parsed and only
                // IsSucccess decides the outcome.
                if ((e.Data != null) && (e.Data.Length > 0))
                {
                    Console.WriteLine(Encoding.UTF8.GetString(e.Data));
                    serializer = new DataContractJsonSerializer(typeof(SSGUserInfoResonse));
                    //復元
                    using (MemoryStream stream = new MemoryStream(e.Data))
                    {
                        response = (SSGUserInfoResonse)serializer.ReadObject(stream);
                    }
                }

                if (response is not null && response.errors is not null && response.errors.Length > 0)
                {
                    logger.WriteInfoLog("Update UserData response.[{0}][{1}]", response.errors[0].reason.ToString(), response.errors[0].message);
                }
                //正常に受け取る
                if (e.IsSucccess)
                {
                    // A success sets both flags and clears UpdateErrorKind to NONE.
                    IsSuccessUpdateUserDataDuringLogin = true;
                    IsUserDataUpdateSuccess = true;
                    UpdateErrorKind = MainWindowViewModel.UpdateError.NONE;

                    // UpdateUserDataがm_UserDataをクリアしているが、起動から離脱までにUpdateVersionnotifyでポリシー情報が更新される可能性がある。
                    // その場合は最終更新日が前後してしまい競合エラーになるので、離脱時に整合性を取る。
                    if (m_UserDataTemp?.general != null)
                    {
                        // m_UserData here is the object that CreateUserData built in SaveUserData
                        // before the post, so its general section is set.
                        m_UserDataTemp.general.lastupdate = m_UserData.general.lastupdate;
                    }
                    logger.WriteInfoLog("Update UserData succsess.");
                }
                else
                {
                    logger.WriteErrorLog("Update UserData failed.[{0}:{1}:{2}]", e.ErrorCode, e.ErrorMessage, e.ErrorCodeDetail);
                    IsUserDataUpdateSuccess = false;
                    UpdateErrorKind = MainWindowViewModel.UpdateError.UPDATE_ERROR;

                    // BeginInvoke queues ShowNotify on the application dispatcher, so the window
                    // is touched on the UI thread whatever thread raises this callback.
                    if (View != null)
                    {
                        DispatcherOperation t = Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ((SSBProMainWindow)View).ShowNotify(Resources.dlgUpdateError);
                        }));
                    }
                }
            }
            catch (Exception exp)
            {
                logger.WriteErrorLog(exp.Message);
                logger.WriteErrorLog(exp.StackTrace);
                // An exception while handling the reply is treated like a failed update: the same
                // flags are set and the same notification is shown.
                IsUserDataUpdateSuccess = false;
                UpdateErrorKind = MainWindowViewModel.UpdateError.UPDATE_ERROR;

                if (View != null)
                {
                    DispatcherOperation t = Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((SSBProMainWindow)View).ShowNotify(Resources.dlgUpdateError);
                    }));
                }
            }
        }


        /// <summary>
        /// ユーザーデータ作成
        /// </summary>
        private void CreateUserData(DateTime time)
        {
            // CreateSSGUserData reads the current m_UserData, so m_UserData is replaced only after
            // the new object is fully built.
            var userData = CreateSSGUserData(time);
            m_UserData = userData;
        }

        /// <summary>
        /// ユーザデータを作成する。
        /// </summary>
        /// <param name="time">最終更新日に設定する時間</param>
        /// <returns>ユーザデータ</returns>
        private SSGUserData CreateSSGUserData(DateTime time)
        {
            // 個人ブックマークデータ
            Item[] personalBookmark = null;
            // クイックアクセスデータ
            WpfCommonLib.SSGPolicy.Quickaccess qa = null;
            // ブックマークバーデータ
            Item[] bookmarkBar = null;

            // Personal bookmarks come from one of three sources. When private bookmarks are
            // allowed, they come from the on-screen tree. Otherwise, if earlier user data exists,
            // they come from that data or from the local file. With no earlier user data, they
            // come from the local file alone.
            if (GrobalInfo.AllowPrivateBookmark)
            {
                // The on-screen data must have a root node with at least one child. If it does
                // not, personalBookmark stays null and the personalbookmark section is sent as
                // null.
                if (PersonalBookmarkData.Count > 0 && PersonalBookmarkData[0].Nodes is not null && PersonalBookmarkData[0].Nodes.Count > 0)
                {
                    // 個人ブックマークを編集可能の場合は、画面上のデータを個人ブックマークに設定する。
                    // クイックアクセスもお気に入りバーに含まれている時があるので、含まれているようなら分けてcommonbookmarkのお気に入りバーに設定する。
                    var items = new ObservableCollection<TreeDataViewModel>();
                    TreeDataViewModel bookmarkBarItem = null;
                    for (int i = 0; i < PersonalBookmarkData[0].Nodes.Count; i++)
                    {
                        // The child whose ItemUid equals QaBarGUID is kept apart as the bookmark
                        // bar instead of being added to the personal items. If several children
                        // match, the last one wins.
                        if (PersonalBookmarkData[0].Nodes[i].ItemUid == GrobalInfo.QaBarGUID)
                        {
                            bookmarkBarItem = PersonalBookmarkData[0].Nodes[i];
                            continue;
                        }
                        items.Add(PersonalBookmarkData[0].Nodes[i]);
                    }

                    personalBookmark = CreateUserDataBookmarkPolicy(items);

                    if (bookmarkBarItem is not null)
                    {
                        bookmarkBar = CreateUserDataBookmarkPolicy(bookmarkBarItem.Nodes);
                    }

                    // クイックアクセスを編集不可の場合は個人ブックマークからIDを消す。新規タブが空白の場合も同じ。
                    if (GrobalInfo.AllowEditQuickAccess == false || GrobalInfo.PageNewTab == 0)
                    {
                        // Ids are cleared from the personal bookmarks when quick access cannot be
                        // edited or PageNewTab is 0.
                        ClearPersonalbookmarkId(personalBookmark);
                    }
                }
            }
            else if (m_UserData is not null)
            {
                // With flgIntegrate set, the personal bookmark array is built from an empty
                // collection rather than from the on-screen nodes, and only when the screen has
                // child nodes.
                if (flgIntegrate)
                {
                    if (PersonalBookmarkData.Count > 0
                     && PersonalBookmarkData[0].Nodes is not null
                     && PersonalBookmarkData[0].Nodes.Count > 0)
                    {
                        personalBookmark = CreateUserDataBookmarkPolicy(new ObservableCollection<TreeDataViewModel>());

                        // クイックアクセスを編集不可の場合は個人ブックマークからIDを消す。新規タブが空白の場合も同じ。
                        if (GrobalInfo.AllowEditQuickAccess == false || GrobalInfo.PageNewTab == 0)
                        {
                            ClearPersonalbookmarkId(personalBookmark);
                        }
                    }
                }
                else
                {
                    // 個人ブックマークを編集可能でない場合は、ブックマーク設定を極力上書きしないようにする。
                    // お気に入りバーだけはportal.sub3に常に書き込まれて書き換わってしまうため、書き込み時は最終更新日が起動時読み込んだ値より
                    // 最新かの比較も行う。
                    var lastupdate = DateTime.Parse(m_UserData.general.lastupdate);
                    // The stored data is reused when no BookmarkUpdatedate was recorded or it is
                    // older than the stored lastupdate. For example, 10:00 against 10:05 reuses
                    // m_UserData.personalbookmark with ids cleared, while 10:05 against 10:00
                    // reads the local bookmark file instead.
                    if (BookmarkUpdatedate == null || BookmarkUpdatedate < lastupdate)
                    {
                        //個人ブックマークがあれば更新する。portal.sub3の更新日が起動時より新しければクリアする。
                        if (m_UserData.personalbookmark is not null && m_UserData.personalbookmark.item is not null && m_UserData.personalbookmark.item.Length > 0)
                        {
                            ClearPersonalbookmarkId(m_UserData.personalbookmark.item);
                            personalBookmark = m_UserData.personalbookmark.item;
                        }
                    }
                    else
                    {
                        // お気に入りバーのファイルがあれば書き込む。
                        if (File.Exists(LocalBookmarkFilePath))
                        {
                            var tmpBookmarkData = CreateLoalBookmarkData();
                            if (tmpBookmarkData.Nodes.Count > 0)
                            {
                                var items = new ObservableCollection<TreeDataViewModel>();
                                // Node 0 of the file data is skipped and only nodes from index 1
                                // become personal bookmarks. A file yielding a single node
                                // therefore gives an empty collection.
                                for (int i = 1; i < tmpBookmarkData.Nodes.Count; i++)
                                {
                                    items.Add(tmpBookmarkData.Nodes[i]);
                                }
                                personalBookmark = CreateUserDataBookmarkPolicy(items);
                            }
                        }
                    }
                }
            }
            else
            {
                // お気に入りバーのファイルがあれば書き込む。
                if (File.Exists(LocalBookmarkFilePath))
                {
                    var tmpBookmarkData = CreateLoalBookmarkData();
                    if (tmpBookmarkData.Nodes.Count > 0)
                    {
                        var items = new ObservableCollection<TreeDataViewModel>();
                        for (int i = 1; i < tmpBookmarkData.Nodes.Count; i++)
                        {
                            items.Add(tmpBookmarkData.Nodes[i]);
                        }
                        personalBookmark = CreateUserDataBookmarkPolicy(items);
                    }
                }
            }

            // Quick-access data is sent only when editing is allowed, PageNewTab is 1 and the list
            // is not empty. Otherwise quickaccess is null.
            if (GrobalInfo.AllowEditQuickAccess && (GrobalInfo.PageNewTab == 1 && QaDataList.QuickAccessDataList.Count > 0))
            {
                qa = CreateUserInfoQaData();
            }

            // The "u" format of the UTC time gives "yyyy-MM-dd HH:mm:ssZ", and replacing the space
            // yields "yyyy-MM-ddTHH:mm:ssZ". This is the string that
            // SaveDataClient_CommunicationCompleted later copies into m_UserDataTemp.
            var umd = new WpfCommonLib.SSGUserData
            {
                general = new WpfCommonLib.SSGUserData.General
                {
                    lastupdate = time.ToUniversalTime().ToString("u").Replace(" ", "T")
                },
                quickaccess = qa,
                personalbookmark = new SSGPolicy.CommonBookmark(),
                bookmarkbar = new SSGPolicy.CommonBookmark(),
            };
            // An empty or missing array sets the whole section to null rather than sending an
            // empty item list. The same rule applies to the bookmark bar below.
            if (personalBookmark is not null && personalBookmark.Length > 0)
            {
                umd.personalbookmark.item = personalBookmark;
            }
            else
            {
                umd.personalbookmark = null;
            }
            if (bookmarkBar is not null && bookmarkBar.Length > 0)
            {
                umd.bookmarkbar.item = bookmarkBar;
            }
            else
            {
                umd.bookmarkbar = null;
            }
            if (m_UserData is not null)
            {
                // credmgr is carried over from the previous user data. Without earlier data it
                // stays null, and the single sign-on step below is skipped.
                umd.credmgr = m_UserData.credmgr;
            }
            // When the auth form is allowed, the credential items are replaced by m_SsoList, or
            // set to null when that list is empty. When it is not allowed, the carried-over items
            // are sent unchanged.
            if (GrobalInfo.AllowAuthForm && umd.credmgr is not null)
            {
                //シングルサインオンポリシー設定
                if (m_SsoList is not null && m_SsoList.Count > 0)
                {
                    umd.credmgr.item = m_SsoList.ToArray();
                }
                else
                {
                    umd.credmgr.item = null;
                }
            }
            if (m_UserData is not null)
            {
                // Carrying ExtensionData over keeps any JSON members that
                // DataContractJsonSerializer read but SSGUserData does not declare, so they are
                // written back on save.
                umd.ExtensionData = m_UserData.ExtensionData;
            }

            return umd;
        }


        #endregion Method

    }
}
