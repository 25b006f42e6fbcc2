/*
 * Acts as the URL moniker bind-status callback for one file download. urlmon calls OnStartBinding,
 * then OnProgress and OnDataAvailable repeatedly, then OnStopBinding, and asks it through
 * QueryService for its IHttpNegotiate and IAuthenticate sides. On the first data notification it
 * reads the raw response headers and derives a file name from Content-Disposition, the URL or the
 * registry MIME database. When downloads are limited it also applies the allowed content-type and
 * extension rules, then opens a file in DownloadDirPath. Later notifications drain the urlmon
 * IStream into that file, or, for a cached-file medium, copy the cache file at the last
 * notification. All these steps share the binding, streams, name, path and byte count in fields,
 * so OnStartBinding must run before the data callbacks, and CancelDownload sets IsCancel, which
 * stops the copy loop and deletes the partial file.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using static WpfCommonLib.WebBrowserAPI;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Web;
using System.Windows;
using WpfCommonLib;

using System.Windows.Threading;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// Implements four COM interfaces on one object, so QueryService can hand out this same
    /// instance as IHttpNegotiate or IAuthenticate, and every interface works on the fields of a
    /// single bind.
    /// </summary>
    public class BindStatusCallback : IBindStatusCallback // IBindStatusCallback は BindStatusCallback のインスタンスを戻り値に含むので先に呼ばれる
        , WpfCommonLib.WebBrowserAPI.IServiceProvider, IHttpNegotiate ,IAuthenticate // IBindStatusCallback は IServiceProvider を戻り値に含むので後に呼ばれる
    {

        #region "COM Constants"
        const uint BINDVERB_GET = 0;
        const uint BINDVERB_POST = 1;
        const uint BINDVERB_PUT = 0x00000002;
        const uint BINDVERB_CUSTOM = 0x00000003;
        const uint BINDVERB_RESERVED1 = 0x00000000;

        /// <summary>
        /// Flags for the bind; GetBindInfo combines six of them.
        /// </summary>
        public const uint BINDF_ASYNCHRONOUS = 0x00000001;
        public const uint BINDF_ASYNCSTORAGE = 0x00000002;
        public const uint BINDF_NOPROGRESSIVERENDERING = 0x00000004;
        public const uint BINDF_OFFLINEOPERATION = 0x00000008;
        public const uint BINDF_GETNEWESTVERSION = 0x00000010;
        public const uint BINDF_NOWRITECACHE = 0x00000020;
        public const uint BINDF_NEEDFILE = 0x00000040;
        public const uint BINDF_PULLDATA = 0x00000080;
        public const uint BINDF_IGNORESECURITYPROBLEM = 0x00000100;
        public const uint BINDF_RESYNCHRONIZE = 0x00000200;
        public const uint BINDF_HYPERLINK = 0x00000400;
        public const uint BINDF_NO_UI = 0x00000800;
        public const uint BINDF_SILENTOPERATION = 4096u;
        public const uint BINDF_PRAGMA_NO_CACHE = 0x00002000;
        public const uint BINDF_GETCLASSOBJECT = 0x00004000;
        public const uint BINDF_RESERVED_1 = 0x00008000;
        public const uint BINDF_FREE_THREADED = 0x00010000;
        public const uint BINDF_DIRECT_READ = 0x00020000;
        public const uint BINDF_FORMS_SUBMIT = 0x00040000;
        public const uint BINDF_GETFROMCACHE_IF_NET_FAIL = 0x00080000;


        public const uint BINDF_FROMURLMON = 0x00100000;
        public const uint BINDF_FWD_BACK = 0x00200000;
        public const uint BINDF_PREFERDEFAULTHANDLER = 0x00400000;
        public const uint BINDF_ENFORCERESTRICTED = 0x00800000;


        /// <summary>
        /// Bits of the grfBSCF argument of OnDataAvailable: the first-data bit triggers header
        /// parsing and file creation, and the last-data bit triggers closing and the finished
        /// event.
        /// </summary>
        const int BSCF_FIRSTDATANOTIFICATION = 0x00000001;
        const int BSCF_INTERMEDIATEDATANOTIFICATION = 0x00000002;
        const int BSCF_LASTDATANOTIFICATION = 0x00000004;
        const int BSCF_DATAFULLYAVAILABLE = 0x00000008;
        const int BSCF_AVAILABLEDATASIZEUNKNOWN = 0x00000010;
        const int BSCF_SKIPDRAINDATAFORFILEURLS = 0x00000020;
        const int BSCF_64BITLENGTHDOWNLOAD = 0x00000040;

        /// <summary>
        /// Info levels for IWinInetHttpInfo.QueryInfo; only the CRLF raw-headers level is queried,
        /// which returns all response headers as one CRLF-separated block.
        /// </summary>
        private const uint HTTP_QUERY_RAW_HEADERS = 21;
        private const uint HTTP_QUERY_RAW_HEADERS_CRLF = 22;
        private const uint HTTP_QUERY_CONTENT_DISPOSITION = 47;

        /// <summary>
        /// HRESULT returned from callbacks to tell urlmon the download is refused or has failed.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        #endregion
        #region "Read Memberes"
        /// <summary>
        /// Output file written by the copy loop in OnDataAvailable; it is closed at the last
        /// notification or on cancel.
        /// </summary>
        private FileStream m_fStream;
        /// <summary>
        /// urlmon data stream taken from the STGMEDIUM on the first notification when its medium is
        /// TYMED_ISTREAM.
        /// </summary>
        private IStream m_Stream;
        /// <summary>
        /// Binding received in OnStartBinding; it is used to abort and to query headers, then
        /// released and nulled in OnStopBinding.
        /// </summary>
        private IBinding m_Binding;
        /// <summary>
        /// Running count of bytes copied from m_Stream, compared with the cumulative dwSize of each
        /// OnDataAvailable call to size the next read.
        /// </summary>
        private uint m_dwTotalRead;
        /// <summary>
        /// Download list entry created in OnStartBinding and carried in every DownloadItem event.
        /// </summary>
        private DownloadItemViewModel m_DownloadItem;
        /// <summary>
        /// Set only by CancelDownload; the copy loop stops on it, and the stop and cancel cleanup
        /// deletes the partial file when it is set.
        /// </summary>
        private bool IsCancel;
        /// <summary>
        /// Code page handed to urlmon through BINDINFO.dwCodePage in GetBindInfo.
        /// </summary>
        private uint m_uiCP;
        #endregion // Read Members
        #region EventHandlers
        public event EventHandler<FileDownloadResponseEventArgs> Response;
        public event EventHandler<DownloadItemEventArgs> DownloadItemCreataed;
        public event EventHandler<DownloadItemEventArgs> DownloadItemFinished;
        public event EventHandler<DownloadItemEventArgs> DownloadItemCanceled;
        #endregion
        #region PROPERTIES

        [DllImport("InterceptionLibrary.dll", EntryPoint = "ShowSaveFileDialog", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ShowSaveFileDialog(IntPtr owner, string title, string kind, string name, string ext, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder path);

        /// <summary>
        /// Source URL; its last path segment becomes the file name when the headers supply none.
        /// </summary>
        public Uri Url { get; set; }
        /// <summary>
        /// Directory that the final file name is combined with to build m_FilePath.
        /// </summary>
        public string DownloadDirPath { get; set; }
        public bool AllowOpenDocWorksFile { get; set; }
        /// <summary>
        /// Copied to the download item's BrowserUid in OnStartBinding.
        /// </summary>
        public string uid { get; set; }
        #endregion // PROPERTIES

        #region StreamWriter任せたら消えた データ出力用のロックオブジェクト
        /// <summary>
        /// Serialises the drain-and-write loop of OnDataAvailable, so overlapping notifications
        /// write to m_fStream one at a time.
        /// </summary>
        private object DataWriteLocker = new object();
        #endregion

        /// <summary>
        /// Set in OnDataAvailable: m_FileName is the sanitised name, m_FilePath its full target
        /// path, and m_ResHeader holds the raw header text from QueryInfo.
        /// </summary>
        private string m_FileName = "";
        private string m_FilePath = "";
        private string m_ResHeader = "";

        /// <summary>
        /// True when the medium was TYMED_FILE; the cache file at m_DownloadPath is then copied to
        /// m_FilePath at the last notification instead of being streamed.
        /// </summary>
        private bool m_GotFile;

        private WpfCommonLib.Logger logger = WpfCommonLib.Logger.Instance;
        private WpfCommonLib.GrobalSettingInfo GrobalInfo = WpfCommonLib.GrobalSettingInfo.GetInstance();

        private string m_DownloadPath = "";
        /// <summary>
        /// Pumps queued dispatcher work: PushFrame runs a nested loop until ExitFrames, queued at
        /// Background priority, clears Continue, so every higher-priority item queued before it
        /// runs first.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// uri supplies the fallback file name, dlPath the target directory, and uiCP the code page
        /// passed to urlmon in GetBindInfo.
        /// </summary>
        public BindStatusCallback(Uri uri, string dlPath, uint uiCP)
        {
            this.Url = uri;
            this.DownloadDirPath = dlPath;
            this.m_uiCP = uiCP;
        }

        #region IBindStatusCallback のメンバ
        /// <summary>
        /// Optional callback and bind context set by the caller. OnStartBinding stops the previous
        /// callback, and OnStopBinding or CancelDownload registers it back under "_BSCB_Holder_"
        /// and then releases both references.
        /// </summary>
        public IBindStatusCallback PreviousCallback { get; set; }
        public System.Runtime.InteropServices.ComTypes.IBindCtx PreviousBinding { get; set; }

        /// <summary>
        /// Keeps pib for later Abort and header queries, and wraps it in a new download item whose
        /// DownloadAbort event is routed to CancelDownload.
        /// </summary>
        public int OnStartBinding(uint dwReserved, IBinding pib)
        {
            logger.WriteInfoLog("OnStartBinding");

            this.m_Binding = pib; // 1回はBindされてるはず
            this.m_DownloadItem = new DownloadItemViewModel(pib);
            this.m_DownloadItem.BrowserUid = this.uid;
            this.m_DownloadItem.DownloadAbort += (m_DownloadItem_DownloadAbort);

            // Tells the previous callback that its binding is over by calling its OnStopBinding
            // with a fixed code and no error text.
            if (this.PreviousCallback != null)
            {
                this.PreviousCallback.OnStopBinding(200, null);
            }


            return 0; // S_OK
        }

        public int GetPriority(out int pnPriority)
        {
            pnPriority = 0; // NORMAL-THREAD-PRIORITY
            return 0;       // S_OK
        }

        public int OnLowResource(uint reserved)
        {
            return 0;       // S_OK
        }

        /// <summary>
        /// Mirrors urlmon progress into the download item and forwards it to PreviousCallback,
        /// except for the content-disposition-attach status.
        /// </summary>
        public int OnProgress(uint ulProgress, uint ulProgressMax, BINDSTATUS ulStatusCode, string szStatusText)
        {
            if (GrobalInfo.IsTraceMode)
            {
                logger.WriteInfoLog("OnProgress : {0} / {1} [{2}][{3}]",
                ulProgress.ToString(), ulProgressMax.ToString(), ulStatusCode.ToString(), szStatusText);
            }

            // urlmon reports that the size exceeds its limit, so the bind is aborted, the user is
            // warned and E_FAIL is returned before any status is recorded.
            if (ulStatusCode == BINDSTATUS.BINDSTATUS_ABORTING_DUE_TO_CONTENTLENGTH_LIMIT)
            {
                this.m_Binding.Abort();
                MessageBox.Show(Properties.Resources.msgNotDownloadLarge,
                            Properties.Resources.dlgComTitle,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                logger.WriteErrorLog("DL error.[file size too large]");
                return E_FAIL;
            }

            if (this.m_DownloadItem != null)
            {
                this.m_DownloadItem.Status = ulStatusCode;
            }

            // Only the three data statuses update MaxProgress; OnDataAvailable may later replace
            // that value with the Content-Length header.
            if (ulStatusCode == BINDSTATUS.BINDSTATUS_BEGINDOWNLOADDATA ||
                ulStatusCode == BINDSTATUS.BINDSTATUS_DOWNLOADINGDATA ||
                ulStatusCode == BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA)
            {
                if (this.m_DownloadItem != null)
                {
                    this.m_DownloadItem.MaxProgress = ulProgressMax;
                }
            }

            if (this.PreviousCallback != null)
            {
                if (ulStatusCode == WpfCommonLib.WebBrowserAPI.BINDSTATUS.BINDSTATUS_CONTENTDISPOSITIONATTACH)
                {
                    // 二重通過
                    return 0;
                }
                this.PreviousCallback.OnProgress(ulProgress, ulProgressMax, ulStatusCode, szStatusText);
            }
            return 0;
        }

        /// <summary>
        /// Returns S_OK in every case. Each cleanup step catches and logs its own exceptions, so a
        /// failure in one step still lets the next one run.
        /// </summary>
        public int OnStopBinding(uint hresult, string szError)
        {
            logger.WriteInfoLog("OnStopBinding:{0}[{1}][{2}]", this.m_DownloadItem.FileName,
                                                hresult.ToString(), szError);

            if (this.m_Binding != null)
            {
                // Releases the binding and detaches the item from it, removing the abort handler
                // so later abort requests from the item no longer reach CancelDownload, and
                // stopping the item's timer.
                try
                {
                    Marshal.ReleaseComObject(this.m_Binding);
                    this.m_Binding = null;
                    if (this.m_DownloadItem != null)
                    {
                        this.m_DownloadItem.BindSource = null;
                        this.m_DownloadItem.DownloadAbort -= (m_DownloadItem_DownloadAbort);
                        this.m_DownloadItem.StopTimer();
                    }
                }
                catch (Exception e)
                {
                    logger.WriteErrorLog(e.Message);
                    logger.WriteErrorLog(e.StackTrace);
                }
            }

            if (this.PreviousCallback != null && this.PreviousBinding != null)
            {
                try
                {
                    // Puts the previous callback back into its bind context under the
                    // "_BSCB_Holder_" key before both references are released.
                    this.PreviousBinding.RegisterObjectParam("_BSCB_Holder_", this.PreviousCallback);
                    Marshal.ReleaseComObject(this.PreviousCallback);
                    Marshal.ReleaseComObject(this.PreviousBinding);
                }
                catch (Exception e)
                {
                    logger.WriteErrorLog(e.Message);
                    logger.WriteErrorLog(e.StackTrace);
                }
            }
            try
            {
                // Only a cancelled download is removed. The file stream is closed before
                // File.Delete, because the still-open handle would make the delete fail, and then
                // the urlmon stream is released.
                if (this.IsCancel)
                {
                    if (this.m_fStream != null)
                    {
                        this.m_fStream.Flush();
                        this.m_fStream.Close();
                        this.m_fStream = null;
                    }
                    if (File.Exists(this.m_FilePath))
                    {
                        File.Delete(this.m_FilePath);
                    }
                    if (this.m_Stream != null)
                    {
                        Marshal.ReleaseComObject(this.m_Stream);
                        this.m_Stream = null;
                    }
                }
            }
            catch (Exception e)
            {
                logger.WriteErrorLog(e.Message);
                logger.WriteErrorLog(e.StackTrace);
            }

            return 0;
        }

        /// <summary>
        /// Requests an asynchronous, pulled, uncached bind of the newest version and sets the
        /// request code page; the other BINDINFO fields are left as urlmon passed them.
        /// </summary>
        public int GetBindInfo(ref uint grfBINDF, ref BINDINFO pbindinfo)
        {
            grfBINDF =
                BINDF_ASYNCHRONOUS |
                BINDF_GETNEWESTVERSION |
                BINDF_NOWRITECACHE |
                BINDF_PULLDATA |
                BINDF_PRAGMA_NO_CACHE |
                BINDF_FROMURLMON;

            pbindinfo.dwCodePage = this.m_uiCP;

            return 0;
        }

        /// <summary>
        /// Called for each chunk. The first-data branch decides the name, the policy and the
        /// target; the locked loop copies bytes; and the last-data branch closes up and raises
        /// DownloadItemFinished.
        /// </summary>
        public int OnDataAvailable(uint grfBSCF, uint dwSize, ref FORMATETC pFormatetc, ref STGMEDIUM pStgmed)
        {
            if (GrobalInfo.IsTraceMode)
            {
                logger.WriteInfoLog("OnDataAvailable : {0}[{1}]", grfBSCF.ToString("X"), dwSize.ToString());
            }
            if ((grfBSCF & BSCF_FIRSTDATANOTIFICATION) > 0)
            {
                logger.WriteInfoLog("BSCF_FIRSTDATANOTIFICATION:{0}", pStgmed.tymed.ToString());

                // Header access is optional: if the binding does not expose IWinInetHttpInfo,
                // m_ResHeader keeps its earlier value and the parsing below works on that.
                IWinInetHttpInfo iWinInetHttpInfo = this.m_Binding as IWinInetHttpInfo;

                if (iWinInetHttpInfo != null)
                {
                    // 4096 is the first buffer size guess. The first QueryInfo call, with a null
                    // buffer, replaces it with the required length.
                    uint bufferLength = 4096u;
                    uint flags = 0;
                    uint reserved = 0;
                    iWinInetHttpInfo.QueryInfo(HTTP_QUERY_RAW_HEADERS_CRLF, IntPtr.Zero, ref bufferLength, ref flags, ref reserved);
                    // A reported length of zero is reset to 4096, so the allocation below is never
                    // empty.
                    if (bufferLength <= 0)
                    {
                        bufferLength = 4096u;
                    }
                    IntPtr buffer = Marshal.AllocCoTaskMem((int)bufferLength);
                    // The second call fills the buffer. Its bytes go through SysUtil.GetCode to
                    // pick a decoder, with the system default encoding used when none is returned,
                    // and a blank result leaves any earlier m_ResHeader in place.
                    if (iWinInetHttpInfo.QueryInfo(HTTP_QUERY_RAW_HEADERS_CRLF, buffer, ref bufferLength, ref flags, ref reserved) == (int)CONST_VALUES.S_OK)
                    {
                        var tempbuffer = new byte[bufferLength];
                        Marshal.Copy(buffer, tempbuffer, 0, (int)bufferLength);
                        var enc = SysUtil.GetCode(tempbuffer);
                        string tempResHeader = "";
                        if(enc == null)
                        {
                            tempResHeader = Encoding.Default.GetString(tempbuffer);
                        }
                        else
                        {
                            tempResHeader = enc.GetString(tempbuffer);
                        }
                        if (!string.IsNullOrWhiteSpace(tempResHeader))
                        {
                            m_ResHeader = tempResHeader;
                        }
                    }
                    logger.WriteInfoLog("Download ResHeader:{0}", m_ResHeader);
                    // Freed whether or not the second query succeeded.
                    Marshal.FreeCoTaskMem(buffer);
                }

                // Default charset for percent-decoding the name; a filename* value may replace it.
                var encString = "UTF-8";

                // Lookups use lower-case keys such as "content-length", and a missing header is
                // detected by a null Value.
                var dic = SysUtil.GetResponceHeaderDic(m_ResHeader);
                uint contetLength = 0;

                var kvContentLength = dic.Find(p => p.Key == "content-length");
                // A parsable Content-Length overrides MaxProgress; a missing or non-numeric value
                // leaves MaxProgress unchanged.
                if (kvContentLength.Value != null && uint.TryParse(kvContentLength.Value,out contetLength))
                {
                    m_DownloadItem.MaxProgress = contetLength;
                }
                var kvContentDisposition = dic.Find(p => p.Key == "content-disposition");
                var contentDisposition = kvContentDisposition.Value;
                if (!string.IsNullOrEmpty(contentDisposition))
                {
                    // Matches both filename= and filename*=, either quoted or running up to the
                    // next semicolon, and puts the value in the filename group. "filename*="
                    // cannot match the first alternative, because "*" is not whitespace.
                    Regex re = new Regex(@"filename\s*=\s*(?:""(?<filename>[^""]*)""|(?<filename>[^;]*))|filename\*\s*=\s*(?:""(?<filename>[^""]*)""|(?<filename>[^;]*))", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                    foreach (Match m in re.Matches(contentDisposition))
                    {
                        if (m.Success)
                        {
                            // Tests the match text for "filename*". A plain filename match is
                            // stored but the loop goes on, while a non-empty filename* value ends
                            // the loop, so filename* wins in either order: for filename="a.txt";
                            // filename*=UTF-8''b.txt the name becomes b.txt.
                            if (m.Groups.SyncRoot.ToString().Contains("filename*"))
                            {
                                //filename*
                                string tempString = "";
                                // Splitting on apostrophes with empty parts dropped turns
                                // UTF-8''r%20s.txt into [UTF-8, r%20s.txt] and UTF-8'en'x.txt into
                                // [UTF-8, en, x.txt]. The first part becomes the charset and the
                                // last part the name. A value with no apostrophe is taken whole as
                                // the name, and the current charset is kept.
                                var fileSplitTemp = m.Groups["filename"].Value.Split(new char[] { '\'' } , StringSplitOptions.RemoveEmptyEntries);
                                if(fileSplitTemp.Length > 0)
                                {
                                    if(fileSplitTemp.Length > 1 && !string.IsNullOrEmpty(fileSplitTemp[0]))
                                    {
                                        encString = fileSplitTemp[0];
                                        if(string.Compare(encString, "utf8", true) == 0)
                                        {
                                            encString = "UTF-8";
                                            logger.WriteWarnLog("Cange encoding string.[utf8->UTF-8]");
                                        }
                                    }
                                    tempString = fileSplitTemp[fileSplitTemp.Length - 1];
                                }

                                // An empty value skips to the next match instead of clearing an
                                // earlier plain filename.
                                if (string.IsNullOrEmpty(tempString)) continue;

                                m_FileName = tempString;
                                break;
                            }
                            else
                            {
                                //filename
                                m_FileName = m.Groups["filename"].Value;

                            }
                        }
                    }
                }
                bool isAutoGenFileName = false;
                // No usable header name, so the last URL segment is used, for example report.pdf
                // from /files/report.pdf. The name is flagged so the registry step may correct its
                // extension.
                if (string.IsNullOrEmpty(m_FileName))
                {
                    m_FileName = this.Url.Segments[this.Url.Segments.Length - 1];
                    isAutoGenFileName = true;
                }
                // Handles the MIME encoded-word form. Splitting =?UTF-8?B?<text>?= on '?' gives
                // [=, UTF-8, B, <text>, =], so index 1 is the charset, 2 the mode and 3 the
                // payload. Any other mode leaves the name as it is, and a failure such as an
                // unknown charset or bad Base64 is logged, keeping the undecoded name.
                if (m_FileName.StartsWith("=?") && m_FileName.EndsWith("?="))
                {
                    try
                    {
                        string[] tempValues = m_FileName.Split('?');
                        if (tempValues.Length > 4)
                        {
                            string decodeEncoding = tempValues[1];
                            if (tempValues[2].ToLower() == "b")
                            {
                                Encoding decEnc = Encoding.GetEncoding(decodeEncoding);
                                if (decEnc != null)
                                {
                                    m_FileName = decEnc.GetString(
                                        Convert.FromBase64String(tempValues[3]));
                                }
                            }
                            else if (tempValues[2].ToLower() == "q")
                            {
                                m_FileName = SysUtil.DecodeQuotedPrintable(tempValues[3], decodeEncoding);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.WriteErrorLog(e.Message);
                        logger.WriteErrorLog(e.StackTrace);
                    }
                }
                else
                {
                    // Otherwise the name is percent-decoded with encString, which is UTF-8 unless
                    // filename* named another charset; '+' also becomes a space, and an unknown
                    // charset is logged with the name left encoded.
                    try
                    {
                        m_FileName = HttpUtility.UrlDecode(m_FileName, Encoding.GetEncoding(encString));
                    }
                    catch (Exception e)
                    {
                        logger.WriteErrorLog(e.Message);
                        logger.WriteErrorLog(e.StackTrace);
                    }
                }

                var originalName = m_FileName;
                logger.WriteInfoLog("Original File Name:{0}", originalName);

                // Characters not allowed in a file name are replaced with "_" before the extension
                // is taken from the result.
                m_FileName = SysUtil.ReplaceInvalidFileNameChars(m_FileName, "_");

                // ext includes the dot, as in ".pdf", and is empty when the name has none.
                var ext = Path.GetExtension(m_FileName);

                bool isAllowCheck = false;

                var kvContentType = dic.Find(p => p.Key == "content-type");
                if (kvContentType.Value != null)
                {
                    // Only URL-derived names get an extension from HKCR\MIME\Database\Content
                    // Type\<type>; names from the headers keep their own extension.
                    if (isAutoGenFileName)
                    {
                        // Each part of the Content-Type value is tried as a key. The first part
                        // that has a key ends the search, even if its Extension value is empty.
                        var typeValue = kvContentType.Value.Split(SysUtil.HeaderValueSplitter, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < typeValue.Length; j++)
                        {
                            string contentType = typeValue[j];
                            using (var keyClasses = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type",
                                                                       Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                                                                       System.Security.AccessControl.RegistryRights.ExecuteKey))
                            {
                                if (keyClasses != null)
                                {
                                    using (var keySub = keyClasses.OpenSubKey(contentType,
                                                                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                                                                        System.Security.AccessControl.RegistryRights.ExecuteKey))
                                    {
                                        if (keySub != null)
                                        {
                                            var dExt = keySub.GetValue("Extension", "").ToString();
                                            if (!string.IsNullOrEmpty(dExt))
                                            {
                                                // image/bmp is given .bmp whatever the registry
                                                // lists.
                                                if(string.Compare(contentType,"image/bmp",true) == 0)
                                                {
                                                    dExt = ".bmp";
                                                }
                                                // Only a differing extension is replaced; for
                                                // example, data.bin with a registry Extension of
                                                // .png becomes data.png.
                                                if (ext != dExt)
                                                {
                                                    m_FileName = System.IO.Path.GetFileNameWithoutExtension(m_FileName) + dExt;
                                                    ext = dExt;
                                                    logger.WriteInfoLog("Replace extention from Registry:{0}", dExt);
                                                }
                                            }
                                            keySub.Close();
                                            break;
                                        }
                                    }
                                    keyClasses.Close();
                                }
                            }

                        }
                    }

                    
                }
                // The policy applies only when AllowDownloadLimit is false: a Content-Type part
                // listed in SysUtil.AllowContentTypeList passes, and otherwise the extension must
                // be on the list below.
                if (!GrobalInfo.AllowDownloadLimit)
                {
                    if (kvContentType.Value != null)
                    {
                        var typeValue = kvContentType.Value.Split(SysUtil.HeaderValueSplitter, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < typeValue.Length; j++)
                        {
                            string contentType = typeValue[j];
                            if (SysUtil.AllowContentTypeList.Contains(contentType))
                            {
                                isAllowCheck = true;
                                break;
                            }
                        }
                    }
                    // Reached when Content-Type is missing, empty or not in the allow list; an
                    // empty extension always fails here.
                    if (string.IsNullOrEmpty(kvContentType.Value) || !isAllowCheck)
                    {
                        // check extention is valid or not.
                        if (string.IsNullOrEmpty(ext) || (ext.ToLower() != ".doc"
                                                        && ext.ToLower() != ".docx"
                                                        && ext.ToLower() != ".xls"
                                                        && ext.ToLower() != ".xlsx"
                                                        && ext.ToLower() != ".ppt"
                                                        && ext.ToLower() != ".pptx"
                                                        && ext.ToLower() != ".pdf"
                                                        && ext.ToLower() != ".png"
                                                        && ext.ToLower() != ".gif"
                                                        && ext.ToLower() != ".jpeg"
                                                        && ext.ToLower() != ".jpg"
                                                        && ext.ToLower() != ".bmp"
                                                        && ext.ToLower() != ".html"
                                                        && ext.ToLower() != ".htm"
                                                        && ext.ToLower() != ".shtml"
                                                        && ext.ToLower() != ".phtml"
                                                        && ext.ToLower() != ".xml"
                                                        && ext.ToLower() != ".zip"
                                                        && ext.ToLower() != ".txt"
                                                        && ext.ToLower() != ".csv"
                                                        && ext.ToLower() != ".log"
                                                        && ext.ToLower() != ".wmf"
                                                        && ext.ToLower() != ".emf"
                                                        && ext.ToLower() != ".jps"
                                                        && ext.ToLower() != ".jpe"
                                                        && ext.ToLower() != ".tif"
                                                        && ext.ToLower() != ".tiff"
                                                        && ext.ToLower() != ".xdw"
                                                        && ext.ToLower() != ".xct"
                                                        && ext.ToLower() != ".xbd"))
                        {
                            // Aborts before returning E_FAIL, so the refused download stops while
                            // no file has been created yet.
                            this.m_Binding.Abort();
                            MessageBox.Show(string.Format(Properties.Resources.msgNotDownload, m_FileName),
                                        Properties.Resources.dlgComTitle,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                            logger.WriteErrorLog("DL error.[no ext or not supported ext]");
                            return E_FAIL;
                        }
                    }
                    // The block above already rejects an empty extension without an allowed type,
                    // so this test only sees allowed types. Of those, an extensionless file passes
                    // only if the whole Content-Type value is application/octet-stream or
                    // application/x-unknown-octet-stream.
                    if (string.IsNullOrEmpty(ext) && kvContentType.Value.ToLower() != "application/octet-stream" && kvContentType.Value.ToLower() != "application/x-unknown-octet-stream")
                    {
                        this.m_Binding.Abort();
                        MessageBox.Show(string.Format(Properties.Resources.msgNotDownload, m_FileName),
                                    Properties.Resources.dlgComTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                        logger.WriteErrorLog("DL error.[no ext but type is invalid]");
                        return E_FAIL;
                    }

                }

                logger.WriteInfoLog("Download filename:{0}", this.m_FileName);

                // Stream medium: data arrives through an IStream, which the loop below drains into
                // a new file.
                if (pStgmed.tymed == TYMED.TYMED_ISTREAM)
                {
                    this.m_Stream = Marshal.GetObjectForIUnknown(pStgmed.unionmember) as IStream;
                    if (this.m_Stream != null)
                    {


                        // The final name is taken back from RenameDialogViewModel's FileName
                        // property before the path is built.
                        var dialog = new RenameDialogViewModel(m_FileName, false);
                        m_FileName = dialog.FileName;

                        // m_FilePath is what cancel cleanup deletes and what the file medium
                        // copies to.
                        m_FilePath = Path.Combine(DownloadDirPath, m_FileName);


                        if (this.m_DownloadItem != null)
                        {
                            this.m_DownloadItem.FileName = Path.GetFileName(this.m_FilePath);
                            this.m_DownloadItem.FilePath = this.m_FilePath;
                            this.m_DownloadItem.UpdateDate = DateTime.Now;
                            this.m_DownloadItem.SetIcon();
                        }

                        try
                        {
                            // FileMode.Create overwrites an existing file of the same name. If
                            // opening fails, the bind is aborted and the created event is not
                            // raised.
                            this.m_fStream = new System.IO.FileStream(this.m_FilePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                        }
                        catch (Exception e)
                        {
                            logger.WriteErrorLog(e.Message);
                            logger.WriteErrorLog(e.StackTrace);
                            this.m_Binding.Abort();
                            MessageBox.Show(string.Format(Properties.Resources.msgNotDownload, m_FileName),
                                            Properties.Resources.dlgComTitle,
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                            return E_FAIL;
                        }

                        // Raised only after the output file is open, so handlers receive an item
                        // with its FilePath set.
                        this.OnDownloadItemCreataed(new DownloadItemEventArgs(m_DownloadItem));
                    }
                }
                else if (pStgmed.tymed == TYMED.TYMED_FILE)
                {
                    
                    // File medium: urlmon has already stored the data in a cache file whose path
                    // is the unionmember string; the path is checked now and the file is copied
                    // only at the last notification.
                    var path = Marshal.PtrToStringUni(pStgmed.unionmember);
                    if (string.IsNullOrEmpty(path))
                    {
                        logger.WriteErrorLog("DL error.[TYMED_FILE][data null]");
                        return E_FAIL;
                    }
                    // A missing cache file is refused before the rename step, so no item event is
                    // raised.
                    if (!File.Exists(path))
                    {
                        logger.WriteErrorLog("DL error.[TYMED_FILE][cache not found]");
                        return E_FAIL;
                    }
                    var dialog = new RenameDialogViewModel(m_FileName, false);
                    m_FileName = dialog.FileName;

                    m_FilePath = Path.Combine(DownloadDirPath, m_FileName);


                    if (this.m_DownloadItem != null)
                    {
                        this.m_DownloadItem.FileName = Path.GetFileName(this.m_FilePath);
                        this.m_DownloadItem.FilePath = this.m_FilePath;
                        this.m_DownloadItem.UpdateDate = DateTime.Now;
                        this.m_DownloadItem.SetIcon();
                    }

                    var info = new FileInfo(path);


                    OnDownloadItemCreataed(new DownloadItemEventArgs(m_DownloadItem));

                    this.m_DownloadPath = path;
                    this.m_GotFile = true;
                    
                    
                }
                else
                {
                    // Any other medium is refused with E_FAIL without aborting the binding.
                    logger.WriteErrorLog("DL error.[not supported TYMED:{0}]", pStgmed.tymed.ToString());
                    return E_FAIL;
                }
            }

            // Runs on every notification, including the first. It does nothing for the file
            // medium, where m_Stream and m_fStream stay unset, and nothing when dwSize, the total
            // bytes available so far, does not exceed the bytes already copied.
            lock (DataWriteLocker)
            {
                if (this.m_Stream != null && this.m_fStream != null && dwSize > this.m_dwTotalRead)
                {

                    // The read size is the newly available amount, with a floor of 5120 bytes:
                    // dwSize 20000 after 8000 read gives 12000, while dwSize 9000 gives 1000,
                    // which is raised to 5120. The array is one byte larger than the requested
                    // count.
                    uint bufferSize = dwSize - this.m_dwTotalRead;
                    if (bufferSize < 1024 * 5)
                    {
                        bufferSize = 1024 * 5;
                    }
                    byte[] buffer = new byte[bufferSize + 1];

                    // Reads until the stream returns no bytes, so one call may copy more than
                    // dwSize announced; m_dwTotalRead counts all of it.
                    while (true)
                    {
                        IntPtr readByteSize = IntPtr.Zero;
                        try
                        {
                            int readsize = 0;
                            Array.Clear(buffer, 0, buffer.Length);
                            // Four bytes of COM memory receive the read count. They are zeroed
                            // first, so a Read that throws leaves a count of 0 and ends the loop,
                            // and they are freed in the finally block on every pass.
                            readByteSize = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)));
                            Marshal.WriteInt32(readByteSize, 0);
                            try { 
                                // IsCancel is checked before the read and again before the write,
                                // so a cancel seen right after a read drops those bytes instead of
                                // writing them.
                                if (IsCancel) break;
                                this.m_Stream.Read(buffer, (int)bufferSize, readByteSize);
                            }
                            catch (COMException)
                            {
                                // ストリームが完了していない可能性はあり。
                            }
                            readsize = Marshal.ReadInt32(readByteSize);

                            if (readsize <= 0) break;
                            this.m_dwTotalRead += (uint)readsize;
                            if (IsCancel) break;
                            this.m_fStream.Write(buffer, 0, readsize);
                            // Publishes the running total to the download item.
                            this.m_DownloadItem.m_ReadByte = this.m_dwTotalRead;
                        }
                        catch (Exception e)
                        {
                            // Any other failure, such as a write error, is logged and ends this
                            // drain only; the bind itself is not aborted here.
                            logger.WriteErrorLog(e.Message);
                            logger.WriteErrorLog(e.StackTrace);
                            break;
                        }
                        finally
                        {
                            if (readByteSize != IntPtr.Zero)
                                Marshal.FreeCoTaskMem(readByteSize);
                        }
                        
                    }
                }
            }

            // Last notification: the file is flushed and closed and the urlmon stream released
            // before the finished event is raised.
            if ((grfBSCF & BSCF_LASTDATANOTIFICATION) > 0)
            {
                if (this.m_fStream != null)
                {
                    this.m_fStream.Flush();
                    this.m_fStream.Close();
                    this.m_fStream = null;
                }

                if (this.m_Stream != null)
                {
                    Marshal.ReleaseComObject(this.m_Stream);
                    this.m_Stream = null;
                }

                // For the file medium, the reported size is the cache file's length, read before
                // the copy. A failed copy calls CancelDownload, which raises DownloadItemCanceled,
                // and DownloadItemFinished is still raised afterwards.
                if (m_GotFile)
                {
                    var info = new FileInfo(m_DownloadPath);
                    var args = new DownloadItemEventArgs(this.m_DownloadItem);
                    args.ResultReadByte = (uint)info.Length;
                    
                    try
                    {
                        File.Copy(m_DownloadPath, m_FilePath, true);
                    }
                    catch (Exception e)
                    {
                        logger.WriteErrorLog(e.Message);
                        logger.WriteErrorLog(e.StackTrace);
                        this.CancelDownload();

                    }
                    // Clears the file-medium state, so a repeated last-data notification does not
                    // copy again.
                    this.m_DownloadPath = "";

                    this.m_GotFile = false;

                    OnDownloadItemFinished(args);
                    logger.WriteInfoLog("Download end:{0}[{1}]", m_FileName, info.Length);


                }
                else
                {
                    // For the stream medium, the finished event carries the bytes actually copied,
                    // and it is skipped when no file name was ever set.
                    if (!string.IsNullOrEmpty(m_FileName))
                    {
                        var args = new DownloadItemEventArgs(this.m_DownloadItem);
                        args.ResultReadByte = this.m_dwTotalRead;
                        OnDownloadItemFinished(args);
                    }
                    
                    logger.WriteInfoLog("Download end:{0}[{1}]", m_FileName, this.m_dwTotalRead);
                }
                
                
            }

            return 0;       // S_OK
        }

        public int OnObjectAvailable(ref Guid riid, Object punk)
        {
            return 0;       // S_OK
        }
        /// <summary>
        /// Each raiser copies the delegate to a local before the null check, so a handler removed
        /// on another thread between the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnDownloadItemCreataed(DownloadItemEventArgs e)
        {
            EventHandler<DownloadItemEventArgs> handler = DownloadItemCreataed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnDownloadItemFinished(DownloadItemEventArgs e)
        {
            EventHandler<DownloadItemEventArgs> handler = DownloadItemFinished;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnDownloadItemCanceled(DownloadItemEventArgs e)
        {
            EventHandler<DownloadItemEventArgs> handler = DownloadItemCanceled;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Abort requests from the download item, subscribed in OnStartBinding, go straight to
        /// CancelDownload.
        /// </summary>
        void m_DownloadItem_DownloadAbort(object sender, EventArgs e)
        {
            this.CancelDownload();
        }
        /// <summary>
        /// Sets IsCancel, waits, and aborts the binding. If the wrapper is already detached from
        /// its COM object, the OnStopBinding cleanup is repeated here: release the binding, restore
        /// the previous callback, close and delete the partial file. Whichever path ran, the item
        /// is then marked ENDDOWNLOADDATA and DownloadItemCanceled is raised.
        /// </summary>
        public void CancelDownload()
        {
            this.IsCancel = true;

            System.Threading.Thread.Sleep(300);  //特にリミットのDLの時は数百ms掛かるので数百ms待機する必要がある

            if (this.m_Binding != null)
            {
                try
                {
                    this.m_Binding.Abort();
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException)
                {
                    if (this.m_Binding != null)
                    {
                        try
                        {
                            Marshal.ReleaseComObject(this.m_Binding);
                            this.m_Binding = null;
                            if (this.m_DownloadItem != null)
                            {
                                this.m_DownloadItem.BindSource = null;
                                this.m_DownloadItem.DownloadAbort -= (m_DownloadItem_DownloadAbort);
                                this.m_DownloadItem.StopTimer();
                            }
                        }
                        catch (Exception e)
                        {
                            logger.WriteErrorLog(e.Message);
                            logger.WriteErrorLog(e.StackTrace);
                        }
                    }

                    if (this.PreviousCallback != null && this.PreviousBinding != null)
                    {
                        try
                        {
                            this.PreviousBinding.RegisterObjectParam("_BSCB_Holder_", this.PreviousCallback);
                            Marshal.ReleaseComObject(this.PreviousCallback);
                            Marshal.ReleaseComObject(this.PreviousBinding);
                        }
                        catch (Exception e)
                        {
                            logger.WriteErrorLog(e.Message);
                            logger.WriteErrorLog(e.StackTrace);
                        }
                    }
                    try
                    {
                        if (this.IsCancel)
                        {
                            if (this.m_fStream != null)
                            {
                                this.m_fStream.Flush();
                                this.m_fStream.Close();
                                this.m_fStream = null;
                            }
                            if (File.Exists(this.m_FilePath))
                            {
                                File.Delete(this.m_FilePath);
                            }
                            if (this.m_Stream != null)
                            {
                                Marshal.ReleaseComObject(this.m_Stream);
                                this.m_Stream = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.WriteErrorLog(e.Message);
                        logger.WriteErrorLog(e.StackTrace);
                    }

                }
                catch (Exception e)
                {
                    logger.WriteErrorLog(e.Message);
                    logger.WriteErrorLog(e.StackTrace);
                }

            }

            this.m_DownloadItem.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
            OnDownloadItemCanceled(new DownloadItemEventArgs(m_DownloadItem));
        }
        #endregion // IBindStatusCallback のメンバ

        #region IServiceProvider のメンバ

        /// <summary>
        /// Hands out this object as IHttpNegotiate or IAuthenticate when either the service id or
        /// the requested interface id names it; anything else gets E_NOINTERFACE and a null
        /// pointer. GetComInterfaceForObject returns an AddRef'd pointer, which the caller
        /// releases.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            if (guidService == WebBrowserEx.Constants.IID_IHttpNegotiate ||
                riid == WebBrowserEx.Constants.IID_IHttpNegotiate)
            {
                ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IHttpNegotiate));
                return (int)WpfCommonLib.WebBrowserAPI.CONST_VALUES.S_OK;
            }

            if (guidService == WebBrowserEx.Constants.IID_IAuthenticate ||
                riid == WebBrowserEx.Constants.IID_IAuthenticate)
            {
                ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IAuthenticate));
                return (int)WpfCommonLib.WebBrowserAPI.CONST_VALUES.S_OK;
            }


            ppvObject = IntPtr.Zero;
            return (int)WpfCommonLib.WebBrowserAPI.CONST_VALUES.E_NOINTERFACE;
        }

        #endregion

        #region IHttpNegotiate メンバ

        /// <summary>
        /// Adds no request headers: returning a null pszAdditionalHeaders with S_OK sends the
        /// request unchanged, and the headers are only logged in trace mode.
        /// </summary>
        public int BeginningTransaction(string szURL, string szHeaders, uint dwReserved, out IntPtr pszAdditionalHeaders)
        {
            if (GrobalInfo.IsTraceMode)
            {
                logger.WriteInfoLog("BeginningTransaction : {0}", szURL);
                logger.WriteInfoLog("BeginningTransaction : {0}", szHeaders);
            }
            pszAdditionalHeaders = IntPtr.Zero;
            return 0;
        }

        /// <summary>
        /// Accepts every response code without adding headers; the headers themselves are parsed
        /// later in OnDataAvailable through IWinInetHttpInfo.
        /// </summary>
        public int OnResponse(uint dwResponseCode, string szResponseHeaders, string szRequestHeaders, out IntPtr pszAdditionalRequestHeaders)
        {
            if (GrobalInfo.IsTraceMode)
            {
                logger.WriteInfoLog("OnResponse : {0}", dwResponseCode.ToString());
                logger.WriteInfoLog("OnResponse : {0}", szResponseHeaders);
                logger.WriteInfoLog("OnResponse : {0}", szRequestHeaders);
            }
            pszAdditionalRequestHeaders = IntPtr.Zero;
            return (int)CONST_VALUES.S_OK;
        }
        /// <summary>
        /// Returns S_OK without touching the window handle or the credential pointers, so urlmon
        /// gets back the values it passed in.
        /// </summary>
        int IAuthenticate.Authenticate(ref IntPtr phwnd, ref IntPtr pszUsername, ref IntPtr pszPassword)
        {
            if (GrobalInfo.IsTraceMode)
            {
                logger.WriteInfoLog("IAuthenticate.Authenticate");
            }
            return 0;
        }
        #endregion // IHttpNegotiate メンバ

    }
}
