/*
 * Runs a file upload inside a progress window. Loaded starts Upload on a worker thread, which
 * takes one of two paths. The FileZen path signs in, then sends one multipart request per file and
 * reads XML replies. The FileZen S path signs in with JSON, checks the policy locally, then sends
 * one multipart request for all files and reads JSON replies. Both paths share Send, which streams
 * the files unbuffered, pushes the running byte count to the progress bar through the Dispatcher
 * and keeps the current request in m_Request. Cancel and Closing set m_IsCanceled and abort that
 * request, and Loaded shows the completion, cancel or error text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// UploadProgressWindow.xaml の相互作用ロジック
    /// Uploads the given files to the chosen site (FileZen, or the FileZen S API also named MyBox)
    /// with the sign-in data of the common settings, showing the bytes sent.
    /// The caller marks the upload as running (GrobalInfo.SetFileZenMemory); the window clears
    /// the mark when it ends.
    /// </summary>
    public partial class UploadProgressWindow : WindowBase
    {
        // FileZen S のAPI（設定のURL .../api/v1/ からの相対）、FileZen では index.cgi の action
        private const string API_LOGIN = "login";
        private const string API_UPLOAD = "upload";

        /// <summary>
        /// Size of the read buffer in Send. The cancel flag is checked and the progress bar updated
        /// once per buffer, so a 1 MB file gives 16 steps.
        /// </summary>
        private const int BUFFER_SIZE = 64 * 1024;

        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
        private WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;

        /// <summary>
        /// Paths to send, with null and empty entries already removed. The per-file loop, the
        /// policy check and Send all use this list.
        /// </summary>
        private readonly List<string> m_Files;
        private readonly UploadSite m_Site;
        private bool m_IsRunning;
        /// <summary>
        /// Marked volatile because the UI thread sets it and the worker thread in Send reads it
        /// between buffers.
        /// </summary>
        private volatile bool m_IsCanceled;
        /// <summary>
        /// The request in progress. SendJson and Send each replace it before writing their body, so
        /// CancelUpload can abort whichever one is running.
        /// </summary>
        private HttpWebRequest m_Request;
        /// <summary>
        /// Bytes of file content written so far across all Send calls. It is never reset, so with
        /// FileZen's one request per file the bar keeps rising from file to file.
        /// </summary>
        private long m_SentBytes;

        /// <summary>
        /// true の時はアップロード中でも確認なしで閉じる（アップロードは中止する）
        /// </summary>
        public bool isForceClose { get; set; }

        public UploadProgressWindow(List<string> files, UploadSite site)
        {
            InitializeComponent();
            m_Files = files.Where(p => !string.IsNullOrEmpty(p)).ToList();
            m_Site = site;
            // Any site other than FileZen gets the FileZen S label, matching the default branch in
            // Upload.
            this.Title = site == UploadSite.FileZen ? GrobalInfo.FileZenMenuLabel : GrobalInfo.FileZenSMenuLabel;
            if (string.IsNullOrEmpty(this.Title))
            {
                this.Title = Properties.Resources.btnUpload;
            }
            btnCancel.Content = Properties.Resources.btnCancel;
            txtStatus.Text = Properties.Resources.msgWaiting;
        }

        /// <summary>
        /// このウィンドウが開いた子ウィンドウを閉じる
        /// </summary>
        public void CloseChildWindow()
        {
            foreach (Window child in this.OwnedWindows.Cast<Window>().ToList())
            {
                child.Close();
            }
        }

        private async void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            m_IsRunning = true;
            // The bar's maximum is the total length of the files that exist at this point.
            // Math.Max keeps it at least 1, so an empty or missing set of files still gives a
            // valid range.
            long total = m_Files.Where(File.Exists).Sum(p => new FileInfo(p).Length);
            pbProgress.Maximum = Math.Max(total, 1);
            string result;
            try
            {
                // The upload runs off the UI thread, and its exceptions come back here through
                // await.
                await Task.Run(() => Upload());
                result = Properties.Resources.msgComplete;
                pbProgress.Value = pbProgress.Maximum;
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                // A cancel shows the cancel text even though the exception is an abort or an
                // OperationCanceledException. Other failures show the exception's own message,
                // which the upload code mostly builds from resource text.
                result = m_IsCanceled ? Properties.Resources.msgCanceled : ex.Message;
            }
            finally
            {
                // This runs on success and on failure alike, so the running state and the stored
                // mark are cleared either way.
                m_IsRunning = false;
                GrobalInfo.FileZenStore?.TryClear();
            }
            txtFileName.Text = "";
            txtStatus.Text = result;
            btnCancel.Content = Properties.Resources.btnClose;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (m_IsRunning)
            {
                CancelUpload();
            }
            else
            {
                this.Close();
            }
        }

        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            if (m_IsRunning)
            {
                if (!isForceClose)
                {
                    // アップロード中はキャンセルボタンで中止する
                    e.Cancel = true;
                    return;
                }
                // A forced close still stops the transfer by aborting the current request.
                CancelUpload();
            }
        }

        private void CancelUpload()
        {
            m_IsCanceled = true;
            // Abort makes a blocked write or GetResponse on the worker thread throw, so cancel
            // takes effect even while waiting on the network. In Send the flag is also checked at
            // the next buffer.
            m_Request?.Abort();
        }

        #region アップロード

        private void Upload()
        {
            switch (m_Site)
            {
                case UploadSite.FileZen:
                    UploadFileZen();
                    break;
                default:
                    UploadFileZenSN();
                    break;
            }
        }

        /// <summary>
        /// FileZen：サインインしてプロジェクトのフォルダにファイルを一つずつ送る（応答はXML）
        /// </summary>
        private void UploadFileZen()
        {
            var cookies = new CookieContainer();
            var fields = new Dictionary<string, string> { { "action", API_LOGIN }, { "user", GrobalInfo.FileZenUser }, { "pass", GrobalInfo.FileZenPass } };
            // Sign-in is a multipart POST with no files. The session cookie it sets stays in
            // cookies and authenticates every upload below.
            var login = Send(GrobalInfo.FileZenUrl, fields, new List<string>(), cookies);
            var loginRes = ReadXml(login.Body);
            // Sign-in counts as failed on a non-200 status, on a body that is not FileZen XML, or
            // on a reply without SessionParam.
            if (login.Status != HttpStatusCode.OK || loginRes == null || loginRes.SessionParam == null)
            {
                throw new InvalidOperationException(Properties.Resources.msgFileZenLoginFailed);
            }
            // Each file goes in its own request, and the loop stops at the first failure, so files
            // sent before it stay uploaded.
            foreach (var file in m_Files)
            {
                var upFields = new Dictionary<string, string> { { "action", API_UPLOAD }, { "project", GrobalInfo.FileZenProjectName }, { "folder", GrobalInfo.FileZenFolderName } };
                var res = Send(GrobalInfo.FileZenUrl, upFields, new List<string> { file }, cookies);
                var upRes = ReadXml(res.Body);
                string state = (upRes != null && upRes.Lastop != null) ? upRes.Lastop.Res : null;
                if (res.Status != HttpStatusCode.OK || !string.Equals(state, "OK", StringComparison.OrdinalIgnoreCase))
                {
                    // The message names the file and the server's Lastop result, or the numeric
                    // status when no result came back, e.g. report.pdf (500).
                    throw new InvalidOperationException(string.Format("{0} ({1})", Path.GetFileName(file), string.IsNullOrEmpty(state) ? ((int)res.Status).ToString() : state));
                }
            }
        }

        /// <summary>
        /// FileZen S（新API）：サインインの応答の制限（ネットワーク、拡張子、サイズ、容量）を確かめてから
        /// ファイルをまとめて送る。応答の失敗一覧のファイルは失敗として示す。
        /// </summary>
        private void UploadFileZenSN()
        {
            // 新APIはサインインの応答の Cookie で認証する
            var cookies = new CookieContainer();
            var login = SignInFileZenS(cookies);
            // Sign-in succeeds only with code 0 and an extra block that carries no error.
            if (login.code != 0 || login.extra == null || login.extra.error != null)
            {
                throw new InvalidOperationException(Properties.Resources.msgFileZenSLoginFailed);
            }
            var extra = login.extra;
            // A missing user_info skips this check; when present, it must allow uploads from the
            // current network.
            if (extra.user_info != null && !extra.user_info.allow_upload_to_current_network)
            {
                throw new InvalidOperationException(Properties.Resources.msgFileZenSUploadDisAllow);
            }
            // All limits are checked locally before any file data is sent.
            CheckFileZenSNPolicy(extra);

            // One request carries every file with no extra form fields, authenticated by the
            // cookie from sign-in.
            var res = Send(ApiUrl(GrobalInfo.FileZenSUrl, API_UPLOAD), new Dictionary<string, string>(), m_Files, cookies);
            // Any status other than 200 throws here, so the body below is parsed only for
            // successful replies.
            CheckFileZenSStatus(res);
            var upRes = JsonText.FromJson<FileZenSNResponse>(res.Body);
            if (upRes == null)
            {
                throw new InvalidOperationException(Properties.Resources.msgFileZenSUploadFailed);
            }
            // Files rejected by the upload and files rejected by the virus check are merged into
            // one list. A missing extra block or a missing list counts as empty.
            var errors = (upRes.extra == null ? new FileZenResultList[0] :
                (upRes.extra.upload_file_error_list ?? new FileZenResultList[0]).Concat(upRes.extra.check_virus_file_error_list ?? new FileZenResultList[0])).ToList();
            // Failure is reported when code is not 0, or when any file is listed even though code
            // is 0. The message gives the general text, then the server error, then one line per
            // file.
            if (upRes.code != 0 || errors.Count > 0)
            {
                var msg = new StringBuilder(Properties.Resources.msgFileZenSUploadFailed);
                if (upRes.extra != null && upRes.extra.error != null && !string.IsNullOrEmpty(upRes.extra.error.error_message))
                {
                    msg.AppendLine().Append(upRes.extra.error.error_message);
                }
                foreach (var err in errors)
                {
                    msg.AppendLine().AppendFormat("{0}: {1}", err.file_name, err.error_message);
                }
                throw new InvalidOperationException(msg.ToString());
            }
        }

        /// <summary>
        /// FileZen S のサインイン。応答を返す。応答の Cookie は cookies に残る。
        /// </summary>
        private FileZenSNResponse SignInFileZenS(CookieContainer cookies)
        {
            // ToJson on a string yields a quoted, escaped JSON string literal, so quotes or
            // backslashes in the credentials keep the body valid. Null settings are sent as empty
            // strings.
            string body = "{\"username\":" + JsonText.ToJson(GrobalInfo.FileZenSUser ?? "") + ",\"password\":" + JsonText.ToJson(GrobalInfo.FileZenSPass ?? "") + "}";
            var login = SendJson(ApiUrl(GrobalInfo.FileZenSUrl, API_LOGIN), body, cookies);
            // A non-200 reply is not parsed and counts as a failed sign-in. A parsed reply may
            // still carry a non-zero code, which the caller checks.
            var res = login.Status == HttpStatusCode.OK ? JsonText.FromJson<FileZenSNResponse>(login.Body) : null;
            if (res == null)
            {
                throw new InvalidOperationException(Properties.Resources.msgFileZenSLoginFailed);
            }
            return res;
        }

        /// <summary>
        /// 拡張子（許可／禁止の一覧）、ファイルサイズ、容量の制限を確かめる
        /// </summary>
        private void CheckFileZenSNPolicy(ExtraN extra)
        {
            var policy = extra.check_file_policy;
            // Total size of all files, summed even when there is no policy, for the quota check
            // after the loop.
            long total = 0;
            foreach (var file in m_Files)
            {
                var info = new FileInfo(file);
                total += info.Length;
                if (policy == null)
                {
                    continue;
                }
                // Extensions are compared without the dot and in lower case, so Report.PDF gives
                // pdf.
                string ext = Path.GetExtension(file).TrimStart('.').ToLower();
                if (string.IsNullOrEmpty(ext))
                {
                    // A file without an extension passes only when the policy allows that, and the
                    // extension list is not consulted for it.
                    if (!policy.including_no_extension)
                    {
                        throw new InvalidOperationException(Properties.Resources.msgFileZenSExtEmpty);
                    }
                }
                else if (!string.IsNullOrEmpty(policy.extension_file))
                {
                    // action_extension_file 0：一覧の拡張子だけ許可、それ以外：一覧の拡張子を禁止
                    var exts = policy.extension_file.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.TrimStart('.').ToLower());
                    // Allow mode (action 0) throws when the extension is not listed; any other
                    // action throws when it is. With list "pdf, .docx" and action 0, a.exe gives
                    // false != true and throws. With action 1, a.pdf gives true != false and
                    // throws.
                    if (exts.Contains(ext) != (policy.action_extension_file == 0))
                    {
                        throw new InvalidOperationException(Properties.Resources.msgFileZenSExtErr);
                    }
                }
                // A max_size_file of 0 or less means there is no per-file limit.
                if (policy.max_size_file > 0 && info.Length > policy.max_size_file)
                {
                    throw new InvalidOperationException(Properties.Resources.msgFileZenSTooLarge);
                }
            }
            // Quota is checked only when limit_quota is positive. For example, limit 1000, current
            // 900 and files totalling 150 give 1050 > 1000, which fails.
            if (extra.user_info != null && extra.user_info.limit_quota > 0 && extra.user_info.current_quota + total > extra.user_info.limit_quota)
            {
                throw new InvalidOperationException(Properties.Resources.msgFileZenSOutOfSpace);
            }
        }

        /// <summary>
        /// FileZen S の HTTP 状態を案内に変える
        /// </summary>
        private void CheckFileZenSStatus(Response res)
        {
            switch (res.Status)
            {
                case HttpStatusCode.OK:
                    return;
                case HttpStatusCode.Unauthorized:
                    throw new InvalidOperationException(Properties.Resources.msgFileZenSForceLogin);
                case HttpStatusCode.Forbidden:
                    throw new InvalidOperationException(Properties.Resources.msgFileZenSCannotUpload);
                case HttpStatusCode.RequestEntityTooLarge:
                    throw new InvalidOperationException(Properties.Resources.msgFileZenSTooLarge);
                // Status 507 (Insufficient Storage) gives the same out-of-space text as the local
                // quota check.
                case (HttpStatusCode)507:
                    throw new InvalidOperationException(Properties.Resources.msgFileZenSOutOfSpace);
                default:
                    // Other statuses use the server's error text when the body has it.
                    throw new InvalidOperationException(GetFileZenSMessage(res.Body, Properties.Resources.msgFileZenSUploadFailed));
            }
        }

        /// <summary>
        /// FileZen S のエラー応答（ERROR／MESSAGE）の文言。無ければ既定の文言。
        /// </summary>
        private static string GetFileZenSMessage(string body, string defaultMessage)
        {
            try
            {
                var res = JsonText.FromJson<FileZenSMessageResponse>(body);
                // ERROR is preferred, and MESSAGE is used only when ERROR is absent. All the
                // values are joined one per line after the default text.
                var texts = res == null ? null : (res.ERROR ?? res.MESSAGE);
                if (texts != null && texts.Count > 0)
                {
                    return defaultMessage + Environment.NewLine + string.Join(Environment.NewLine, texts.Values);
                }
            }
            catch (Exception)
            {
                // JSON でない応答は既定の文言
            }
            return defaultMessage;
        }

        private static FileZen ReadXml(string body)
        {
            // An empty body and a body that is not FileZen XML both give null, which the callers
            // treat as failure.
            if (string.IsNullOrEmpty(body))
            {
                return null;
            }
            // XmlSerializer reports malformed or unmatched XML as InvalidOperationException, which
            // is caught below; other exception types still propagate.
            try
            {
                using (var reader = new StringReader(body))
                {
                    return new XmlSerializer(typeof(FileZen)).Deserialize(reader) as FileZen;
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        #endregion

        #region HTTP

        private class Response
        {
            public HttpStatusCode Status;
            public string Body;
        }

        private static string ApiUrl(string baseUrl, string path)
        {
            // Joins the two parts without doubling the slash: "…/api/v1/" and "login" give
            // "…/api/v1/login", and a null base gives "/login".
            return (baseUrl ?? "").TrimEnd('/') + "/" + path;
        }

        private HttpWebRequest CreateRequest(string url, CookieContainer cookies)
        {
            // Every request is a POST that shares the caller's cookie container, so cookies from
            // sign-in go with later requests.
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            if (!string.IsNullOrEmpty(GrobalInfo.ProxyString))
            {
                // A proxy is set only when one is configured; otherwise the request keeps the
                // default proxy.
                req.Proxy = new WebProxy(GrobalInfo.ProxyString);
            }
            if (!string.IsNullOrEmpty(GrobalInfo.DefaultUserAgent))
            {
                req.UserAgent = GrobalInfo.DefaultUserAgent;
            }
            req.CookieContainer = cookies;
            return req;
        }

        private Response SendJson(string url, string json, CookieContainer cookies)
        {
            var req = CreateRequest(url, cookies);
            req.ContentType = "application/json; charset=utf-8";
            var data = Encoding.UTF8.GetBytes(json);
            req.ContentLength = data.Length;
            // Stored before the stream is opened, so CancelUpload can abort it while connecting or
            // while waiting for the reply.
            m_Request = req;
            using (var stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return ReadResponse(req);
        }

        /// <summary>
        /// multipart/form-data で項目とファイルを送る。送ったバイト数を進捗に出す。
        /// </summary>
        private Response Send(string url, Dictionary<string, string> fields, List<string> files, CookieContainer cookies)
        {
            // A fresh GUID in the boundary makes it unlikely to appear inside file content.
            string boundary = "----SSBUpload" + Guid.NewGuid().ToString("N");
            var parts = new List<byte[]>();
            foreach (var field in fields)
            {
                parts.Add(Encoding.UTF8.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, field.Key, field.Value)));
            }
            // Quotes are removed from the file name so the filename parameter stays well formed.
            var fileHeaders = files.Select(p => Encoding.UTF8.GetBytes(string.Format(
                "--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                boundary, Path.GetFileName(p).Replace("\"", "")))).ToList();
            var newLine = Encoding.UTF8.GetBytes("\r\n");
            var trailer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");

            var req = CreateRequest(url, cookies);
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            // With buffering off, the body goes straight to the network, so ContentLength must be
            // set first and must equal the bytes written.
            req.AllowWriteStreamBuffering = false;
            // Length is the field parts plus the file headers plus each file's size and its
            // closing CRLF plus the trailer. For example, no fields and files of 100 and 200 bytes
            // give both headers + 102 + 202 + trailer.
            req.ContentLength = parts.Sum(p => (long)p.Length) + fileHeaders.Sum(p => (long)p.Length)
                + files.Sum(p => new FileInfo(p).Length + newLine.Length) + trailer.Length;
            m_Request = req;
            using (var stream = req.GetRequestStream())
            {
                foreach (var part in parts)
                {
                    stream.Write(part, 0, part.Length);
                }
                var buffer = new byte[BUFFER_SIZE];
                for (int i = 0; i < files.Count; i++)
                {
                    string name = Path.GetFileName(files[i]);
                    // Invoke waits for the UI thread, so the name shows before that file's bytes
                    // go out.
                    Dispatcher.Invoke(() => txtFileName.Text = name);
                    stream.Write(fileHeaders[i], 0, fileHeaders[i].Length);
                    using (var fs = new FileStream(files[i], FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        int read;
                        while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Aborting and then throwing ends the upload, and Loaded shows the
                            // cancel text because the flag is set.
                            if (m_IsCanceled)
                            {
                                req.Abort();
                                throw new OperationCanceledException();
                            }
                            stream.Write(buffer, 0, read);
                            m_SentBytes += read;
                            // A local copy is captured so the queued update shows this count, not
                            // a later value of the field. BeginInvoke does not wait, so UI updates
                            // do not hold up the transfer.
                            long sent = m_SentBytes;
                            Dispatcher.BeginInvoke(new Action(() => pbProgress.Value = sent));
                        }
                    }
                    // Each file's data ends with CRLF before the next boundary; these are the 2
                    // bytes per file counted in ContentLength.
                    stream.Write(newLine, 0, newLine.Length);
                }
                // The closing boundary, with its trailing --, ends the body.
                stream.Write(trailer, 0, trailer.Length);
            }
            return ReadResponse(req);
        }

        private static Response ReadResponse(HttpWebRequest req)
        {
            HttpWebResponse res;
            // GetResponse throws WebException for error statuses. When that exception carries an
            // HTTP response, it is read like a normal one so callers can check Status and Body,
            // while failures with no response, such as an abort, still throw.
            try
            {
                res = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                res = (HttpWebResponse)ex.Response;
            }
            using (res)
            using (var reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
            {
                return new Response() { Status = res.StatusCode, Body = reader.ReadToEnd() };
            }
        }

        #endregion
    }
}
