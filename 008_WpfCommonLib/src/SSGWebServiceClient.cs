/*
 * Wraps one shared CustomWebClient to call a server's JSON endpoints: fetching a profile or typed
 * user data, posting user data, and a login / pass / logout trio under a separate "rest" path. A
 * constructor fixes the request headers and builds every URL from address, port and user id. Each
 * operation runs either asynchronously, where the client's completion handlers turn the result
 * into CommunicationCompleted, or synchronously, running the call in a Task and blocking on Wait.
 * GetData and PostUserData report through the event on every path, while the Mars methods return
 * their result object in synchronous mode. Because all requests share m_Client, its headers,
 * encoding and in-flight state, only one request can be running at a time; WebClient throws
 * NotSupportedException on a concurrent call.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Windows;

using System.Security.Cryptography;

namespace WpfCommonLib
{
    /*******************************************
      WebSSGサーバとの通信用クライアント
     *******************************************/
    public class SSGWebServiceClient
    {
        #region 定義済み文字列
        /// <summary>
        /// Values for InfoType, which becomes the last path segment of the user-data URL and the
        /// "type" field of the JSON posted by PostUserData.
        /// </summary>
        public static string INFO_TYPE_USERINFO = "userinfo";
        public static string INFO_TYPE_USERPROFILE = "userprofile";
        public static string INFO_TYPE_POSTUSERINFO = "postuserprofile";
        #endregion

        #region プロパティ
        /// <summary>
        /// Host and port used in every URL; GetProfile and GetUserData overwrite SSGPort with their
        /// port argument, so later event arguments report that port.
        /// </summary>
        public string SSGAddress { get; set; }
        public int SSGPort { get; set; }
        /// <summary>
        /// Copied into the X-SSB-userid header once, in the constructor, so changing it afterwards
        /// affects rebuilt URLs and JSON bodies but not that header.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Starts as INFO_TYPE_USERINFO; read when GetUserData or SetUserDataType rebuild the URL
        /// and when PostUserData builds its body.
        /// </summary>
        public string InfoType { get; set; }
        #endregion

        #region フィールド
        /// <summary>
        /// Source of the proxy, user agent, version and client IP, read only while the constructor
        /// builds the headers.
        /// </summary>
        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
        /// <summary>
        /// The single client behind every request and both completion handlers; Dispose sets it to
        /// null.
        /// </summary>
        private CustomWebClient m_Client;
        private Logger logger = Logger.Instance;

        //URL
        private string m_ProfileUrl = String.Empty;
        /// <summary>
        /// Built in the constructor; the get and post URLs are rebuilt by the methods that use
        /// them, while the three rest URLs keep their constructor value.
        /// </summary>
        private string m_GetUserDataUrl = string.Empty;
        private string m_PostUserDataUrl = string.Empty;
        private string m_PostRestLoginUrl = string.Empty;
        private string m_GetRestPassDataUrl = string.Empty;
        private string m_PostRestLogoutUrl = string.Empty;
        #endregion

        #region 通知用のイベント
        /// <summary>
        /// SSGサーバとの通信が完了したときに呼び出されるイベント
        /// </summary>
        public event EventHandler<CommunicationCompletedEventArgs> CommunicationCompleted;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="addr">有効範囲指定：有効なIPアドレス文字列</param>
        /// <param name="port">有効範囲指定：1～65536</param>
        /// <param name="user">有効範囲指定：他の値と被らない無記名文字列</param>
        public SSGWebServiceClient(string addr, int port, string user)
        {
            SSGAddress = addr;
            SSGPort = port;
            UserId = user;
            // Headers added here go out with the requests made through this client, so every call
            // carries the same identity headers.
            m_Client = new CustomWebClient();
            m_Client.Proxy = new WebProxy(GrobalInfo.ProxyString);
            m_Client.Headers.Add("Accept", "application/json");
            m_Client.Headers.Add("Content-Type", "application/json");
            // User-Agent is added only when the setting is non-empty; the four-argument
            // constructor adds it unconditionally.
            if (!string.IsNullOrEmpty(GrobalInfo.DefaultUserAgent))
            {
                m_Client.Headers.Add("User-Agent", GrobalInfo.DefaultUserAgent);
            }
            m_Client.Headers.Add("X-SSB-agent", GrobalInfo.WBVersion);
            m_Client.Headers.Add("X-SSB-identifier", GrobalInfo.ClientIp);
            m_Client.Headers.Add("X-Forwarded-For", GrobalInfo.ClientIp);
            m_Client.Headers.Add("X-SSB-userid", UserId);
            m_Client.KeepAliveEnabled = false;
            // Subscribing once here means every DownloadDataAsync or UploadStringAsync on this
            // client, including the Mars ones, ends in OnCommunicationCompleted.
            m_Client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(m_Client_DownloadDataCompleted);
            m_Client.UploadStringCompleted += new UploadStringCompletedEventHandler(m_Client_UploadStringCompleted);
            // WebClient uses this encoding to turn uploaded strings into bytes and returned bytes
            // into strings, so JSON bodies travel as UTF-8.
            m_Client.Encoding = Encoding.UTF8;
            // Set before the URLs below because m_GetUserDataUrl embeds it.
            InfoType = INFO_TYPE_USERINFO;

            //初期URL作成
            m_ProfileUrl = string.Format("http://{0}:{1}/api/v1/users/{2}/profile", SSGAddress, SSGPort, UserId);
            m_GetUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/users/{2}/{3}", SSGAddress, SSGPort, UserId, InfoType);
            m_PostUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/", SSGAddress, SSGPort);
            // The rest endpoints use the same host and port as the api ones and are always plain
            // http in this constructor.
            m_PostRestLoginUrl = string.Format("http://{0}:{1}/rest/user/login", SSGAddress, SSGPort);
            m_GetRestPassDataUrl = string.Format("http://{0}:{1}/rest/user/pass", SSGAddress, SSGPort);
            m_PostRestLogoutUrl = string.Format("http://{0}:{1}/rest/user/logout", SSGAddress, SSGPort);

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="addr">有効範囲指定：有効なIPアドレス文字列</param>
        /// <param name="port">有効範囲指定：1～65536</param>
        /// <param name="user">有効範囲指定：他の値と被らない無記名文字列</param>
        /// <param name="marsIsTsl">有効範囲指定：bool</param>
        public SSGWebServiceClient(string addr, int port, string user, bool marsIsTsl)
        {
            SSGAddress = addr;
            SSGPort = port;
            UserId = user;
            m_Client = new CustomWebClient();
            m_Client.Proxy = new WebProxy(GrobalInfo.ProxyString);
            m_Client.Headers.Add("Accept", "application/json");
            m_Client.Headers.Add("Content-Type", "application/json");
            m_Client.Headers.Add("User-Agent", GrobalInfo.DefaultUserAgent);
            // The agent header here is the version with fixed leading text, beginning with a
            // space, in front of it, unlike the bare version sent by the other constructor.
            m_Client.Headers.Add("X-SSB-agent", " SecureBrowserPro/" + GrobalInfo.WBVersion);
            m_Client.Headers.Add("X-SSB-identifier", GrobalInfo.ClientIp);
            m_Client.Headers.Add("X-Forwarded-For", GrobalInfo.ClientIp);
            m_Client.Headers.Add("X-SSB-userid", UserId);
            m_Client.KeepAliveEnabled = false;
            m_Client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(m_Client_DownloadDataCompleted);
            m_Client.UploadStringCompleted += new UploadStringCompletedEventHandler(m_Client_UploadStringCompleted);
            m_Client.Encoding = Encoding.UTF8;
            InfoType = INFO_TYPE_USERINFO;

            //初期URL作成
            m_ProfileUrl = string.Format("http://{0}:{1}/api/v1/users/{2}/profile", SSGAddress, SSGPort, UserId);
            m_GetUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/users/{2}/{3}", SSGAddress, SSGPort, UserId, InfoType);
            m_PostUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/", SSGAddress, SSGPort);

            // The flag picks the scheme only for login, pass and logout; the api URLs built above
            // stay http either way.
            if (marsIsTsl)
            {
                m_PostRestLoginUrl = string.Format("https://{0}:{1}/rest/user/login", SSGAddress, SSGPort);
                m_GetRestPassDataUrl = string.Format("https://{0}:{1}/rest/user/pass", SSGAddress, SSGPort);
                m_PostRestLogoutUrl = string.Format("https://{0}:{1}/rest/user/logout", SSGAddress, SSGPort);
            }
            else
            {
                m_PostRestLoginUrl = string.Format("http://{0}:{1}/rest/user/login", SSGAddress, SSGPort);
                m_GetRestPassDataUrl = string.Format("http://{0}:{1}/rest/user/pass", SSGAddress, SSGPort);
                m_PostRestLogoutUrl = string.Format("http://{0}:{1}/rest/user/logout", SSGAddress, SSGPort);
            }

        }

        #endregion

        #region デストラクタ
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~SSGWebServiceClient()
        {
            // Dispose carries a null check, so running it here after an explicit Dispose does
            // nothing more.
            Dispose();
        }
        /// <summary>
        /// オブジェクトを破棄するときの処理
        /// </summary>
        public void Dispose()
        {
            //イベントを切ってクライアント解放
            if (m_Client != null)
            {
                // Handlers are removed before disposing so no late completion reaches this
                // instance; nulling the field makes a second Dispose a no-op and makes AddHeader
                // and SetEncoding skip their work.
                m_Client.DownloadDataCompleted -= m_Client_DownloadDataCompleted;
                m_Client.UploadStringCompleted -= m_Client_UploadStringCompleted;
                m_Client.Dispose();
                m_Client = null;
            }
        }
        #endregion

        #region WebClient操作関数

        /// <summary>
        /// データアップロード時のヘッダ情報追加
        /// </summary>
        /// <param name="key">キー値</param>
        /// <param name="value">値</param>
        public void AddHeader(string key, string value)
        {
            if (m_Client != null)
            {
                // WebHeaderCollection.Add on a name already present combines the values rather
                // than replacing them, so re-adding an existing header such as X-SSB-userid
                // changes what is sent.
                m_Client.Headers.Add(key, value);
            }
        }
        public void SetEncoding(Encoding enc)
        {
            if (m_Client != null)
            {
                // Changes how later string uploads are encoded, including the JSON bodies of
                // PostUserData and PostMarsLoginData.
                m_Client.Encoding = enc;
            }
        }
        #endregion

        #region コールバック処理

        /// <summary>
        /// 非同期データ読み込み時の処理
        /// </summary>
        /// <param name="sender">イベント送信元のオブジェクト</param>
        /// <param name="e">イベントパラメタ</param>
        private void m_Client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Handles completions of DownloadDataAsync from both GetData and
            // GetMarsSmartOnPassData; each completion gets a fresh argument object stamped with
            // the current address, port and user.
            CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
            args.Completeddate = DateTime.Now;
            args.SSGAddress = this.SSGAddress;
            args.SSGPort = this.SSGPort;
            args.UserId = this.UserId;
            if (e.Error != null)
            {
                args.IsSucccess = false;
                args.ErrorMessage = e.Error.Message;
                // Only an exception of exactly type WebException is examined; any other error
                // keeps just its message, leaving ErrorCode 0 and ErrorCodeDetail null.
                if (e.Error.GetType() == typeof(WebException))
                {
                    var webEx = e.Error as WebException;
                    // Response is null when no HTTP reply arrived, such as a refused connection or
                    // timeout, and then only the message is reported.
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        // A failure reading the error body is swallowed so the status code and
                        // description below are still recorded.
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            // The server's error body is re-encoded to UTF-8 bytes so Data holds
                            // it in the same form as a successful download.
                            args.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                        }
                        catch
                        {
                        }
                        // For example a 404 reply sets ErrorCode to 404 and ErrorCodeDetail to the
                        // server's status text.
                        args.ErrorCode = (int)response.StatusCode;
                        args.ErrorCodeDetail = response.StatusDescription;
                        response.Close();
                    }
                }
            }
            else
            {
                args.IsSucccess = true;
                // On success Data carries the raw downloaded bytes.
                args.Data = e.Result;
            }

            OnCommunicationCompleted(args);
        }
        /// <summary>
        /// 非同期データ送信時のコールバック
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void m_Client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Handles completions of UploadStringAsync from PostUserData, PostMarsLoginData and
            // PostMarsLogout; unlike the download handler, the reply text lands in
            // ErrorCodeDetail, not Data.
            CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
            args.Completeddate = DateTime.Now;
            args.SSGAddress = this.SSGAddress;
            args.SSGPort = this.SSGPort;
            args.UserId = this.UserId;
            if (e.Error != null)
            {
                args.IsSucccess = false;
                args.ErrorMessage = e.Error.Message;
                if (e.Error.GetType() == typeof(WebException))
                {
                    var webEx = e.Error as WebException;
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            args.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                        }
                        catch
                        {
                        }
                        args.ErrorCode = (int)response.StatusCode;
                        args.ErrorCodeDetail = response.StatusDescription;
                        response.Close();
                    }
                }
                else
                {
                    // A non-WebException failure copies its message into ErrorCodeDetail as well
                    // as ErrorMessage.
                    args.ErrorCodeDetail = e.Error.Message;
                }
            }
            else
            {
                args.IsSucccess = true;
                // The server's reply string is passed in ErrorCodeDetail, matching the synchronous
                // path of PostUserData.
                args.ErrorCodeDetail = e.Result;
            }

            OnCommunicationCompleted(args);

        }
        #endregion


        #region データ取得


        public void SetUserDataType(string type)
        {
            InfoType = type;
            m_GetUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/{2}/{3}", SSGAddress, SSGPort, UserId, InfoType);

        }
        /// <summary>
        /// ユーザプロフィール取得
        /// </summary>
        /// <param name="isAsync">非同期か否か：true/false</param>
        /// <returns>true:取得成功</returns>
        public bool GetProfile(int port, bool isAsync)
        {
            // The port argument replaces SSGPort for this and every later call, and the result is
            // whatever GetData returns.
            bool ret = false;
            //ポート番号設定
            this.SSGPort = port;
            m_ProfileUrl = string.Format("http://{0}:{1}/api/v1/users/{2}/profile", SSGAddress, SSGPort, UserId);
            ret = GetData(m_ProfileUrl, isAsync);
            return ret;
        }
        /// <summary>
        /// ユーザデータファイルの取得
        /// </summary>
        public bool GetUserData(int port, bool isAsync)
        {
            // Uses the current InfoType, so SetUserDataType has to run first to fetch a different
            // type.
            bool ret = false;
            //ポート番号設定
            this.SSGPort = port;
            m_GetUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/{2}/{3}", SSGAddress, SSGPort, UserId, InfoType);
            ret = GetData(m_GetUserDataUrl, isAsync);
            return ret;
        }
        /// <summary>
        /// 引数で受け取ったURLから指定データ取得
        /// </summary>
        /// <param name="url">データ取得URL</param>
        /// <param name="isAsync">非同期か否か：true/false</param>
        /// <returns>true:取得成功</returns>
        private bool GetData(string url, bool isAsync)
        {
            // Asynchronous mode only starts the download and returns false; its outcome arrives
            // through m_Client_DownloadDataCompleted. Synchronous mode raises
            // CommunicationCompleted itself and returns true on success; on failure it raises the
            // event with the error and returns false, except for the attribute-not-found reply
            // handled below.
            logger.WriteInfoLog("SSGWebServiceClient GetData : {0}[async:{1}]", url, isAsync.ToString());

            // 非同期の場合はTrueが返ってくるが、失敗していることがあるため、
            // Falseに初期化する
            bool ret = false;
            try
            {
                // ダウンロードできれば、デシリアライズして情報を返す
                // 上記を想定して、仕様を変更した
                // ダウンロードできなくても、情報電文は表示する
                if (isAsync)
                {
                    //非同期でデータ取得
                    m_Client.DownloadDataAsync(new Uri(url));
                }
                else
                {
                    //同期でデータ取得
                    CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();

                    //タスク生成
                    Task t = Task.Factory.StartNew(() =>
                    {
                        args.Data = this.m_Client.DownloadData(new Uri(url));
                    });

                    //タスク終了待ち
                    t.Wait();

                    // Data was filled inside the task; the remaining fields are stamped only after
                    // Wait returns.
                    args.Completeddate = DateTime.Now;
                    args.SSGAddress = this.SSGAddress;
                    args.SSGPort = this.SSGPort;
                    args.UserId = this.UserId;
                    args.IsSucccess = true;
                    OnCommunicationCompleted(args);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                //ネットワーク遅延発生時にCrashする対応
                Exception innerEx = ex;

                //タスクで発生したエラーは、タスク呼び出し元でAggregateExceptionにくるまれて、投げられる仕様のため、梱包物から本体を取り出す
                //AggregateExceptionのInnerExceptionに、エラーの本体が入っている
                if (ex.GetType() == typeof(AggregateException))
                {
                    // Only an exception of exactly type AggregateException is unwrapped, and only
                    // its InnerException is used.
                    if (ex.InnerException != null)
                    {
                        innerEx = ex.InnerException;
                    }
                }

                //本体抽出完了
                //本体のエラーメッセージをOnCommunicationCompletedに渡して、Main.xaml.csで表示判定する
                CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
                args.Completeddate = DateTime.Now;
                args.SSGAddress = this.SSGAddress;
                args.SSGPort = this.SSGPort;
                args.UserId = this.UserId;
                args.IsSucccess = false;
                args.ErrorMessage = innerEx.Message;
                // Only an exact WebException that carries an HTTP response gets its body, status
                // code and description attached.
                if (innerEx.GetType() == typeof(WebException))
                {
                    var webEx = innerEx as WebException;
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            args.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                            //ユーザーファイルが存在しない場合、M800_ATTRIBUTE_IS_NOT_FOUNDのエラーとなる仕様となっている
                            //実際はこの指定ファイルは更新不可であり、デフォルトファイルであればなんでも良い。
                            //そういったファイルが、C:\ProgramData\SecureBrowser\secure_browser\IEX.ini.INIファイル
                            //の正式な指定情報が、fileprofileでは、IEX.iniのため、この名称指定がエラー判定される
                            SSGUserInfoResonse jsonresponse = null;
                            DataContractJsonSerializer serializer = null;
                            // The error body is parsed as SSGUserInfoResonse only when one was
                            // read; a body that is not valid JSON throws into the empty catch and
                            // leaves the call failed.
                            if (args.Data != null)
                            {
                                serializer = new DataContractJsonSerializer(typeof(SSGUserInfoResonse));
                                using (MemoryStream dataStream = new MemoryStream(args.Data))
                                {
                                    jsonresponse = (SSGUserInfoResonse)serializer.ReadObject(dataStream);
                                }
                            }
                            // Only the first entry of errors is inspected; an empty array throws
                            // into the empty catch, and a reply with no errors leaves ret false.
                            if (jsonresponse != null && jsonresponse.errors != null)
                            {
                                if (jsonresponse.errors[0].reason != SSGUserInfoResonseCode.ATTRIBUTE_IS_NOT_FOUND)
                                {
                                    args.IsSucccess = false;
                                    ret = false;
                                }
                                else
                                {
                                    // An ATTRIBUTE_IS_NOT_FOUND reason turns the HTTP error into
                                    // success, so GetData returns true and the event reports
                                    // IsSucccess true.
                                    ret = true;
                                    args.IsSucccess = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Status code and description are recorded even when the reply was
                        // accepted as success, so a handler can see IsSucccess true with a
                        // non-zero ErrorCode.
                        args.ErrorCode = (int)response.StatusCode;
                        args.ErrorCodeDetail = response.StatusDescription;
                        response.Close();
                    }
                }

                // Every failing request that reaches the catch produces exactly one
                // CommunicationCompleted event.
                OnCommunicationCompleted(args);
            }

            return ret;
        }

        #endregion

        #region データ送信

        /// <summary>
        /// ユーザ設定データの送信
        /// </summary>
        public void PostUserData(int port, string userData, bool isAsync)
        {
            try
            {
                // The port argument is used only for this URL and does not change SSGPort, so the
                // event arguments still report the stored port.
                m_PostUserDataUrl = string.Format("http://{0}:{1}/api/v1/users/", SSGAddress, port);
                logger.WriteInfoLog("SSGWebServiceClient PostUserData : {0}[async:{1}]", m_PostUserDataUrl, isAsync.ToString());

                // UserId is escaped with backslashes done before quotes, so user `a"b` becomes
                // `{"acc":"a\"b",...}`; InfoType and userData are inserted as they are, so
                // userData must already be valid text inside a JSON string.
                string send_data = string.Format(@"{{""acc"":""{0}"",""type"":""{1}"",""data"":""{2}""}}", UserId.Replace("\\", "\\\\").Replace("\"", "\\\""), InfoType, userData);
                //非同期データ送信
                if (isAsync)
                {
                    // Returns at once; the reply or error is reported by
                    // m_Client_UploadStringCompleted.
                    this.m_Client.UploadStringAsync(new Uri(m_PostUserDataUrl), "POST", send_data);
                }
                else
                {
                    //同期データ送信
                    CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
                    Task t = Task.Factory.StartNew(() =>
                    {
                        // The reply string is stored in ErrorCodeDetail, as the asynchronous
                        // handler does.
                        args.ErrorCodeDetail = this.m_Client.UploadString(new Uri(m_PostUserDataUrl), "POST", send_data);
                    });
                    t.Wait();
                    args.Completeddate = DateTime.Now;
                    args.SSGAddress = this.SSGAddress;
                    args.SSGPort = this.SSGPort;
                    args.UserId = this.UserId;
                    args.IsSucccess = true;
                    OnCommunicationCompleted(args);
                }
            }
            catch (Exception ex)
            {
                //ネットワーク遅延発生時にCrashする対応
                Exception innerEx = ex;

                //タスクで発生したエラーは、タスク呼び出し元でAggregateExceptionにくるまれて、投げられる仕様のため、梱包物から本体を取り出す
                //AggregateExceptionのInnerExceptionに、エラーの本体が入っている
                if (ex.GetType() == typeof(AggregateException))
                {
                    if (ex.InnerException != null)
                    {
                        innerEx = ex.InnerException;
                    }
                }
                //本体抽出完了
                //本体のエラーメッセージをOnCommunicationCompletedに渡して、Main.xaml.csで表示判定する
                CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
                args.Completeddate = DateTime.Now;
                args.SSGAddress = this.SSGAddress;
                args.SSGPort = this.SSGPort;
                args.UserId = this.UserId;
                args.IsSucccess = false;
                args.ErrorMessage = innerEx.Message;
                if (innerEx.GetType() == typeof(WebException))
                {
                    var webEx = innerEx as WebException;
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            args.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                        }
                        catch
                        {
                        }
                        args.ErrorCode = (int)response.StatusCode;
                        args.ErrorCodeDetail = response.StatusDescription;
                        response.Close();
                    }
                }

                // Failures are reported only through the event; PostUserData has no return value.
                OnCommunicationCompleted(args);
            }
        }

        #endregion

        #region MARS対応
        /// <summary>
        /// MARSログイン
        /// </summary>
        /// <param name="pass">パスワード</param>
        /// <param name="isAsync">非同期か否か： true/false</param>
        /// <returns>parameter</returns>
        public CommunicationCompletedEventArgs PostMarsLoginData(string pass, bool isAsync)
        {
            // In synchronous mode the result is returned and no event is raised; in asynchronous
            // mode this object goes back still empty, with IsSucccess false and no timestamp, and
            // the real result arrives through CommunicationCompleted.
            CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
            try
            {
                logger.WriteInfoLog("SSGWebServiceClient PostMarsLoginData : {0}[async:{1}]", m_PostRestLoginUrl, isAsync.ToString());

                // Both id and password get backslashes and quotes escaped, and a null password is
                // sent as an empty string; password `p\q` is sent as `"pass":"p\\q"`.
                string send_data = "{" + string.Format(@"""type"":""pass"",""id"":""{0}"",""pass"":""{1}""", UserId.Replace("\\", "\\\\").Replace("\"", "\\\""), (pass ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"")) + "}";
                //非同期データ送信
                if (isAsync)
                {
                    this.m_Client.UploadStringAsync(new Uri(m_PostRestLoginUrl), "POST", send_data);
                    return args;
                }
                else
                {
                    //同期データ送信
                    Task t = Task.Factory.StartNew(() =>
                    {
                        string ret = this.m_Client.UploadString(new Uri(m_PostRestLoginUrl), "POST", send_data);
                        // An empty reply leaves Data null while IsSucccess still becomes true.
                        if (!String.IsNullOrEmpty(ret))
                        {
                            args.Data = Encoding.UTF8.GetBytes(ret);
                        }
                    });
                    t.Wait();
                    args.Completeddate = DateTime.Now;
                    args.SSGAddress = this.SSGAddress;
                    args.SSGPort = this.SSGPort;
                    args.UserId = this.UserId;
                    args.IsSucccess = true;
                    return args;
                }
            }
            catch (Exception ex)
            {
                //ネットワーク遅延発生時にCrashする対応
                Exception innerEx = ex;

                //タスクで発生したエラーは、タスク呼び出し元でAggregateExceptionにくるまれて、投げられる仕様のため、梱包物から本体を取り出す
                //AggregateExceptionのInnerExceptionに、エラーの本体が入っている
                if (ex.GetType() == typeof(AggregateException))
                {
                    if (ex.InnerException != null)
                    {
                        innerEx = ex.InnerException;
                    }
                }
                //本体抽出完了
                //本体のエラーメッセージを呼び出し元に返して、Main.xaml.csで表示判定する
                args.Completeddate = DateTime.Now;
                args.SSGAddress = this.SSGAddress;
                args.SSGPort = this.SSGPort;
                args.UserId = this.UserId;
                args.IsSucccess = false;
                args.ErrorMessage = innerEx.Message;
                if (innerEx.GetType() == typeof(WebException))
                {
                    var webEx = innerEx as WebException;
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            args.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                        }
                        catch
                        {
                        }
                        args.ErrorCode = (int)response.StatusCode;
                        args.ErrorCodeDetail = response.StatusDescription;
                        response.Close();
                    }
                }
                return args;
            }
        }

        /// <summary>
        /// MARSのSmart ON認証情報取得
        /// </summary>
        /// <param name="isAsync">非同期か否か： true/false</param>
        /// <returns>parameter</returns>
        public CommunicationCompletedEventArgs GetMarsSmartOnPassData(bool isAsync)
        {
            // Like PostMarsLoginData, the asynchronous path returns an empty object and leaves the
            // result to m_Client_DownloadDataCompleted and CommunicationCompleted.
            CommunicationCompletedEventArgs args = new CommunicationCompletedEventArgs();
            // Logged before the try, so this line runs even when the request then fails.
            logger.WriteInfoLog("SSGWebServiceClient GetMarsSmartOnPassData : {0}[async:{1}]", m_GetRestPassDataUrl, isAsync.ToString());

            try
            {
                // ダウンロードできれば、デシリアライズして情報を返す
                // 上記を想定して、仕様を変更した
                // ダウンロードできなくても、情報電文は表示する
                if (isAsync)
                {
                    //非同期でデータ取得
                    m_Client.DownloadDataAsync(new Uri(m_GetRestPassDataUrl));
                    return args;
                }
                else
                {
                    //同期でデータ取得
                    //タスク生成
                    Task t = Task.Factory.StartNew(() =>
                    {
                        // On success Data holds the raw reply bytes for the caller to decode.
                        args.Data = this.m_Client.DownloadData(new Uri(m_GetRestPassDataUrl));
                    });

                    //タスク終了待ち
                    t.Wait();

                    args.Completeddate = DateTime.Now;
                    args.SSGAddress = this.SSGAddress;
                    args.SSGPort = this.SSGPort;
                    args.UserId = this.UserId;
                    args.IsSucccess = true;
                    return args;
                }
            }
            catch (Exception ex)
            {
                //ネットワーク遅延発生時にCrashする対応
                Exception innerEx = ex;

                //タスクで発生したエラーは、タスク呼び出し元でAggregateExceptionにくるまれて、投げられる仕様のため、梱包物から本体を取り出す
                //AggregateExceptionのInnerExceptionに、エラーの本体が入っている
                if (ex.GetType() == typeof(AggregateException))
                {
                    if (ex.InnerException != null)
                    {
                        innerEx = ex.InnerException;
                    }
                }
                //本体抽出完了
                //本体のエラーメッセージを呼び出し元に返して、Main.xaml.csで表示判定する
                args.Completeddate = DateTime.Now;
                args.SSGAddress = this.SSGAddress;
                args.SSGPort = this.SSGPort;
                args.UserId = this.UserId;
                args.IsSucccess = false;
                args.ErrorMessage = innerEx.Message;
                if (innerEx.GetType() == typeof(WebException))
                {
                    var webEx = innerEx as WebException;
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            args.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                        }
                        catch
                        {
                        }
                        args.ErrorCode = (int)response.StatusCode;
                        args.ErrorCodeDetail = response.StatusDescription;
                        response.Close();
                    }
                }
                // Failures come back as the returned object with IsSucccess false, never as an
                // exception or event.
                return args;
            }
        }

        /// <summary>
        /// MARSログアウトデータの送信
        /// </summary>
        /// <param name="isAsync">非同期か否か： true/false</param>
        public void PostMarsLogout(bool isAsync)
        {
            try
            {
                logger.WriteInfoLog("SSGWebServiceClient PostMarsLogout : {0}[async:{1}]", m_PostRestLogoutUrl, isAsync.ToString());

                // Logout posts an empty body.
                string send_data = "";
                //非同期データ送信
                if (isAsync)
                {
                    // The asynchronous completion still goes through
                    // m_Client_UploadStringCompleted and so raises CommunicationCompleted.
                    this.m_Client.UploadStringAsync(new Uri(m_PostRestLogoutUrl), "POST", send_data);
                }
                else
                {
                    //同期データ送信
                    Task t = Task.Factory.StartNew(() =>
                    {
                        this.m_Client.UploadString(new Uri(m_PostRestLogoutUrl), "POST", send_data);
                    });
                    // A synchronous logout reports nothing on success; failures below are only
                    // logged.
                    t.Wait();
                }
            }
            catch (Exception ex)
            {
                //ネットワーク遅延発生時にCrashする対応
                Exception innerEx = ex;
                // The outer exception is logged before unwrapping, so for a synchronous call this
                // is the AggregateException message and stack.
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);

                //タスクで発生したエラーは、タスク呼び出し元でAggregateExceptionにくるまれて、投げられる仕様のため、梱包物から本体を取り出す
                //AggregateExceptionのInnerExceptionに、エラーの本体が入っている
                if (ex.GetType() == typeof(AggregateException))
                {
                    if (ex.InnerException != null)
                    {
                        innerEx = ex.InnerException;
                    }
                }
                if (innerEx.GetType() == typeof(WebException))
                {
                    var webEx = innerEx as WebException;
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null)
                    {
                        // Status code and description are logged first, then the error body, if it
                        // can be read.
                        logger.WriteErrorLog("ErrorCode:{0} ErrorCodeDetail:{1}", ((int)response.StatusCode).ToString(), response.StatusDescription);
                        try
                        {
                            //レスポンス受信
                            var stream = response.GetResponseStream();
                            var reader = new StreamReader(stream, Encoding.UTF8);
                            logger.WriteErrorLog(reader.ReadToEnd());
                            reader.Close();
                            stream.Close();
                        }
                        catch { }
                        response.Close();
                    }
                }
            }
        }

        #endregion

        #region イベント送出処理
        /// <summary>
        /// OnCommunicationCompleted イベントを送出する
        /// </summary>
        /// <param name="e">イベントパラメタ</param>
        protected virtual void OnCommunicationCompleted(CommunicationCompletedEventArgs e)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a null dereference.
            EventHandler<CommunicationCompletedEventArgs> handler = CommunicationCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

    }
    /// <summary>
    /// Result object shared by the event and the Mars methods; Data holds downloaded bytes or an
    /// error body, while upload replies travel in ErrorCodeDetail.
    /// </summary>
    public class CommunicationCompletedEventArgs : EventArgs
    {
        public bool IsSucccess { get; set; }
        /// <summary>
        /// Nullable because results returned before completion, such as the asynchronous Mars
        /// paths, carry no time.
        /// </summary>
        public DateTime? Completeddate { get; set; }
        public string SSGAddress { get; set; }
        public int SSGPort { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Stays 0 when no HTTP response was received.
        /// </summary>
        public int ErrorCode { get; set; }
        public string ErrorCodeDetail { get; set; }
        public string ErrorMessage { get; set; }
        public byte[] Data { get; set; }

        public CommunicationCompletedEventArgs()
        {
            // Defaults to failure so an object returned before any outcome is known reads as
            // unsuccessful.
            IsSucccess = false;
        }
    }
}
