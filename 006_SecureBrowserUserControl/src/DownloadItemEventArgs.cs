/*
 * Event data for one download: its name, its path, the bytes received, the WebView2 operation and,
 * for an interrupted download, the reason it stopped. A handler can set IsCanceled. Both
 * constructors start with zero bytes and not canceled, and only the second one attaches an
 * operation.
 */
using Microsoft.Web.WebView2.Core;
using System;

namespace SecureBrowserUserControl
{
    public class DownloadItemEventArgs : EventArgs
    {
        /// <summary>
        /// ダウンロードをキャンセルするかどうか
        /// </summary>
        public bool IsCanceled { get; set; }

	    /// <summary>
	    /// ダウンロードされたサイズ
	    /// </summary>
	    public ulong ResultReadByte { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// ファイルのパス
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// ブラウザのID
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// Microsoft WebView2 用
        /// ダウンロードをキャンセルするときに使用する
        /// </summary>
        public CoreWebView2DownloadOperation DownloadOperation { get; set; }

        /// <summary>
        /// ダウンロードが終了しないイベントが発生したときに使用する
        /// </summary>
        public CoreWebView2DownloadInterruptReason DownloadInterruptReason { get; set; }
    
        public DownloadItemEventArgs()
        {
            ResultReadByte = 0;
            IsCanceled = false;
        }
				/// <summary>
				/// DownloadItemViewModel uses this form when a WebView2 download completes or is
				/// interrupted, and then fills the name, path and byte count or reason itself.
				/// </summary>
				public DownloadItemEventArgs(CoreWebView2DownloadOperation dOpe)
        {
		    ResultReadByte = 0;
		    DownloadOperation = dOpe;
            IsCanceled = false;
	    }
    }
}
