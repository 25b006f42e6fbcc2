/*
 * Carries the details of one tab state change to handlers of the tab event: the tab number, new
 * state and browser kind, plus an optional URL, browser object, bookmark flag, PDF flag and
 * document source. Four constructors cover the common cases. Each sets the same defaults for the
 * flags it does not take: IsActive true, IsLastTab, IsUserAction and IsDlClose false, and
 * BackupTabNo -1. Every property stays settable, so whoever raises the event can adjust flags
 * after construction.
 */
using System;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// タブの状態変更イベント用の引数クラス
    /// </summary>
    public class ChangeTabStateEventArgs : EventArgs
    {
        /// <summary>
        /// Used when a browser object is at hand; Url starts as an empty string rather than null,
        /// and IsPdf and Source keep the language defaults false and null.
        /// </summary>
        public ChangeTabStateEventArgs(int no, TabState state, AppType type, object app = null)
        {
            TabNo = no;
            State = state;
            AppType = type;
            Url = "";
            App = app;
            IsEditBookmark = false;
            IsActive = true;
            IsLastTab = false;
            IsUserAction = false;
            IsDlClose = false;
            // Stays -1 unless the caller sets BackupTabNo afterwards, since no constructor takes a
            // value for it.
            BackupTabNo = -1;
        }

        public ChangeTabStateEventArgs(int no, TabState state, AppType type, string url)
        {
            TabNo = no;
            State = state;
            AppType = type;
            Url = url;
            App = null;
            IsEditBookmark = false;
            IsActive = true;
            IsLastTab = false;
            IsUserAction = false;
            IsDlClose = false;
            BackupTabNo = -1;
        }

        /// <summary>
        /// Chosen when only the bookmark flag matters: new ChangeTabStateEventArgs(2, state, type,
        /// true) marks tab 2's change as a bookmark operation with an empty URL and no browser
        /// object.
        /// </summary>
        public ChangeTabStateEventArgs(int no, TabState state, AppType type, bool isBook)
        {
            TabNo = no;
            State = state;
            AppType = type;
            IsEditBookmark = isBook;
            Url = "";
            App = null;
            IsActive = true;
            IsLastTab = false;
            IsUserAction = false;
            IsDlClose = false;
            BackupTabNo = -1;
        }
        /// <summary>
        /// The only constructor that sets IsActive, IsPdf and Source; IsEditBookmark is always
        /// false here.
        /// </summary>
        public ChangeTabStateEventArgs(int no, TabState state, AppType type, string url, bool isAct, bool isPdf, string source, object app = null)
        {
            TabNo = no;
            State = state;
            AppType = type;
            Url = url;
            IsActive = isAct;
            App = app;
            IsEditBookmark = false;
            IsPdf = isPdf;
            Source = source;
            IsLastTab = false;
            IsUserAction = false;
            IsDlClose = false;
            BackupTabNo = -1;
        }

        /// <summary>
        /// 参照を解放します。
        /// </summary>
        ~ChangeTabStateEventArgs()
        {
            Url = null;
            Source = null;
            App = null;
        }

        /// <summary>
        /// タブ番号
        /// </summary>
        public int TabNo { get; set; }

        /// <summary>
        /// タブの状態
        /// </summary>
        public TabState State { get; set; }

        /// <summary>
        /// ブラウザの種類
        /// </summary>
        public AppType AppType { get; set; }

        /// <summary>
        /// タブのURL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// ブックマーク操作かどうか
        /// </summary>
        public bool IsEditBookmark { get; set; }

        /// <summary>
        /// ブラウザオブジェクト
        /// </summary>
        public object App { get; set; }

        /// <summary>
        /// 有効（表示）なタブであるかどうか
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// PDFを表示しているタブかどうか
        /// </summary>
        public bool IsPdf { get; set; }

        /// <summary>
        /// 文書ソース
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// NewWindowRequestedイベントで開かれたかどうか
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsCreatedByNewWindowEvent { get; set; }

        /// <summary>
        /// ユーザアクションかどうか
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsUserAction { get; set; }

        /// <summary>
        /// 最終タブかどうか
        /// </summary>
        public bool IsLastTab { get; set; }

        /// <summary>
        /// ダウンロードクローズかどうか
        /// </summary>
        public bool IsDlClose { get; set; }

        /// <summary>
        /// 問い合わせ元タブ番号
        /// </summary>
        public int BackupTabNo { get; set; }
    }
}
