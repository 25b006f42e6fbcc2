using WpfCommonLib;
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// Takes the downloads the browser tabs start (CoreWebView2.DownloadStarting), saves each one
    /// under DownloadDirPath with a free file name and reports it through DownloadItemCreataed.
    /// The tabs hand their downloads to the manager created last: one main window per process.
    /// Progress, completion and cancellation of a started download come from the
    /// DownloadItemViewModel the receiver builds on e.DownloadOperation (UpdateProgress), which
    /// raises its own DownloadItemFinished/DownloadItemCanceled; the manager raises
    /// DownloadItemCanceled itself only for a download it could not start, with an item as sender.
    /// </summary>
    public class DownloadManager
    {
        private static DownloadManager s_Current;

        private Logger logger = Logger.Instance;

        /// <summary>
        /// 保存先フォルダ（未設定時は共通設定のダウンロードフォルダ）
        /// </summary>
        public string DownloadDirPath { get; set; }

        public event EventHandler<DownloadItemEventArgs> DownloadItemCreataed;
        public event EventHandler<DownloadItemEventArgs> DownloadItemFinished;
        public event EventHandler<DownloadItemEventArgs> DownloadItemCanceled;

        public DownloadManager()
        {
            s_Current = this;
        }

        /// <summary>
        /// Called by a browser tab for each download it starts.
        /// </summary>
        internal static void StartDownload(BrowserControl browser, CoreWebView2DownloadStartingEventArgs e)
        {
            s_Current.OnDownloadStarting(browser, e);
        }

        private void OnDownloadStarting(BrowserControl browser, CoreWebView2DownloadStartingEventArgs e)
        {
            // 既定のダウンロードUIは使用しない
            e.Handled = true;

            string dir = string.IsNullOrEmpty(DownloadDirPath) ? GrobalSettingInfo.GetInstance().DownloadDir : DownloadDirPath;
            string name = SysUtil.ReplaceInvalidFileNameChars(Path.GetFileName(e.ResultFilePath), "_");
            if (string.IsNullOrEmpty(name))
            {
                name = "download";
            }
            var args = new DownloadItemEventArgs(e.DownloadOperation);
            args.Uid = browser.uid;
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // 名称重複時は連番を付与する
                name = new RenameDialogViewModel(name, false).FileName;
                e.ResultFilePath = Path.Combine(dir, name);
            }
            catch (Exception ex)
            {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
                e.Cancel = true;
                var item = new DownloadItemViewModel(e.DownloadOperation);
                item.BrowserUid = browser.uid;
                item.FileName = name;
                item.Status = WebBrowserAPI.BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                args.FileName = name;
                args.IsCanceled = true;
                args.DownloadInterruptReason = CoreWebView2DownloadInterruptReason.FileFailed;
                OnDownloadItemCanceled(item, args);
                browser.CheckBlankClose();
                return;
            }
            args.FileName = name;
            args.FilePath = e.ResultFilePath;
            args.IsCanceled = e.Cancel;
            logger.WriteInfoLog("Download start:{0}", args.FilePath);
            OnDownloadItemCreataed(args);

            // ダウンロードのためだけに開かれた空白タブを閉じる
            browser.CheckBlankClose();
        }

        protected virtual void OnDownloadItemCreataed(DownloadItemEventArgs e)
        {
            DownloadItemCreataed?.Invoke(this, e);
        }

        protected virtual void OnDownloadItemCanceled(DownloadItemViewModel item, DownloadItemEventArgs e)
        {
            DownloadItemCanceled?.Invoke(item, e);
        }
    }
}
