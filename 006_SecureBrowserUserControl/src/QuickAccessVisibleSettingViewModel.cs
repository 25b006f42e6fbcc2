/*
 * Backs a dialog where the user picks which quick access items are shown. Each item has two flags:
 * ...Visible decides whether the item's option is offered, and ...Checked holds whether it is
 * switched on. Every setter raises PropertyChanged, even when the value is unchanged. The caller
 * fills QuickAccessDataList and sets IsSsdExists, IsSsfExists and IsSsmExists before calling
 * SetQaVisible, which derives both flags for each item from that list and the shared
 * GrobalSettingInfo singleton. The dialog closes through OnRequestClose: true for Enter or the OK
 * button, false for Escape or Cancel.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public class QuickAccessVisibleSettingViewModel : WpfCommonLib.ViewModelBase
    {
        /// <summary>
        /// DB接続情報(共通設定情報)
        /// </summary>
        private WpfCommonLib.GrobalSettingInfo GrobalInfo = WpfCommonLib.GrobalSettingInfo.GetInstance();

        #region プロパティ
        //ホーム ユーザービリティ
        private bool _HomeVisible = true;
        public bool HomeVisible
        {
            get
            {
                return this._HomeVisible;
            }
            set
            {
                this._HomeVisible = value;
                this.OnPropertyChanged("HomeVisible");
            }
        }
        //ホーム 表示状態
        private bool _HomeChecked = true;
        /// <summary>
        /// Starts true. SetQaVisible can only clear it and never sets it back, so a true value
        /// survives only while a visible home entry keeps being found.
        /// </summary>
        public bool HomeChecked
        {
            get
            {
                return this._HomeChecked;
            }
            set
            {
                this._HomeChecked = value;
                this.OnPropertyChanged("HomeChecked");
            }
        }

        //共通ブックマーク ユーザービリティ
        private bool _CommonBookmarkVisible = true;
        public bool CommonBookmarkVisible
        {
            get
            {
                return this._CommonBookmarkVisible;
            }
            set
            {
                this._CommonBookmarkVisible = value;
                this.OnPropertyChanged("CommonBookmarkVisible");
            }
        }
        //共通ブックマーク 表示状態
        private bool _CommonBookmarkChecked = true;
        /// <summary>
        /// Like HomeChecked, this starts true and SetQaVisible can only clear it.
        /// </summary>
        public bool CommonBookmarkChecked
        {
            get
            {
                return this._CommonBookmarkChecked;
            }
            set
            {
                this._CommonBookmarkChecked = value;
                this.OnPropertyChanged("CommonBookmarkChecked");
            }
        }

        //個人ブックマーク ユーザービリティ
        private bool _PersonalBookmarkVisible;
        /// <summary>
        /// Defaults to false, unlike home and common bookmark; SetQaVisible sets it from
        /// AllowPrivateBookmark.
        /// </summary>
        public bool PersonalBookmarkVisible
        {
            get
            {
                return this._PersonalBookmarkVisible;
            }
            set
            {
                this._PersonalBookmarkVisible = value;
                this.OnPropertyChanged("PersonalBookmarkVisible");
            }
        }
        //個人ブックマーク 表示状態
        private bool _PersonalBookmarkChecked;
        public bool PersonalBookmarkChecked
        {
            get
            {
                return this._PersonalBookmarkChecked;
            }
            set
            {
                this._PersonalBookmarkChecked = value;
                this.OnPropertyChanged("PersonalBookmarkChecked");
            }
        }

        //ダウンロード ユーザービリティ
        private bool _DownloadVisible = true;
        public bool DownloadVisible
        {
            get
            {
                return this._DownloadVisible;
            }
            set
            {
                this._DownloadVisible = value;
                this.OnPropertyChanged("DownloadVisible");
            }
        }
        //ダウンロード 表示状態
        private bool _DownloadChecked = true;
        public bool DownloadChecked
        {
            get
            {
                return this._DownloadChecked;
            }
            set
            {
                this._DownloadChecked = value;
                this.OnPropertyChanged("DownloadChecked");
            }
        }

        //SecureDesktop ユーザービリティ
        private bool _SsdVisible = false;
        /// <summary>
        /// Starts false and becomes true only when SetQaVisible runs with IsSsdExists set to true.
        /// </summary>
        public bool SsdVisible
        {
            get
            {
                return this._SsdVisible;
            }
            set
            {
                this._SsdVisible = value;
                this.OnPropertyChanged("SsdVisible");
            }
        }
        //SecureDesktop 表示状態
        public bool IsSsdExists { get; set; }
        /// <summary>
        /// SetQaVisible does not write this when IsSsdExists is false, so it keeps whatever value
        /// it had before.
        /// </summary>
        private bool _SsdChecked;
        public bool SsdChecked
        {
            get
            {
                return this._SsdChecked;
            }
            set
            {
                this._SsdChecked = value;
                this.OnPropertyChanged("SsdChecked");
            }
        }

        //SecureFile ユーザービリティ
        private bool _SsfVisible = false;
        public bool SsfVisible
        {
            get
            {
                return this._SsfVisible;
            }
            set
            {
                this._SsfVisible = value;
                this.OnPropertyChanged("SsfVisible");
            }
        }
        //SecureFile 表示状態
        public bool IsSsfExists { get; set; }
        private bool _SsfChecked;
        public bool SsfChecked
        {
            get
            {
                return this._SsfChecked;
            }
            set
            {
                this._SsfChecked = value;
                this.OnPropertyChanged("SsfChecked");
            }
        }

        //SecureMail ユーザービリティ
        private bool _SsmVisible = false;
        public bool SsmVisible
        {
            get
            {
                return this._SsmVisible;
            }
            set
            {
                this._SsmVisible = value;
                this.OnPropertyChanged("SsmVisible");
            }
        }
        //SecureMail 表示状態
        public bool IsSsmExists { get; set; }
        private bool _SsmChecked;
        public bool SsmChecked
        {
            get
            {
                return this._SsmChecked;
            }
            set
            {
                this._SsmChecked = value;
                this.OnPropertyChanged("SsmChecked");
            }
        }

        //お気に入り表示データ
        public ObservableCollection<QuickAccessDataViewModel> QuickAccessDataList { get; set; }

        //ブックマーク表示データ
        public ObservableCollection<TreeDataViewModel> BookmarkDataList { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public QuickAccessVisibleSettingViewModel()
        {
        }

        /// <summary>
        /// クイックアクセス設定
        /// </summary>
        public void SetQaVisible()
        {
            #region ホーム
            //表示状態
            HomeVisible = true;
            // Entries are matched by Uid against the GUID the settings hold for this item. If a
            // Uid repeats, the first match wins. FirstOrDefault throws when QuickAccessDataList
            // has not been assigned, so the list must be set before this method runs.
            var qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaHomeGUID);
            // A missing entry counts the same as an entry whose Visible is false.
            if (qaEntry == null || qaEntry.Visible == false)
            {
                // Only the false case is written, so a HomeChecked that is already false stays
                // false even when a visible entry is found.
                HomeChecked = false;
            }
            #endregion

            #region 共通ブックマーク
            //表示状態
            CommonBookmarkVisible = true;
            // Same one-way rule as home: a missing or hidden entry clears the flag, and nothing
            // here sets it to true.
            qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaCmBkGUID);
            if (qaEntry == null || qaEntry.Visible == false)
            {
                CommonBookmarkChecked = false;
            }
            #endregion


            #region 個人ブックマーク
            //表示状態
            if (GrobalInfo.AllowPrivateBookmark)
            {
                PersonalBookmarkVisible = true;
                // Looked up only when private bookmarks are allowed. When they are not,
                // PersonalBookmarkChecked keeps its previous value.
                qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaPsBkGUID);
                if (qaEntry == null || qaEntry.Visible == false)
                {
                    PersonalBookmarkChecked = false;
                }
                else
                {
                    // Unlike home and common bookmark, both outcomes are written, so the result
                    // depends on the list alone.
                    PersonalBookmarkChecked = true;
                }
            }
            else
            {
                PersonalBookmarkVisible = false;
            }
            #endregion

            #region ダウンロード
            if (!GrobalInfo.AllowFileDownload)
            {
                //表示状態
                DownloadVisible = true;
                qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaDlGUID);
                if (qaEntry == null || qaEntry.Visible == false)
                {
                    DownloadChecked = false;
                }
                else
                {
                    DownloadChecked = true;
                }
            }
            else
            {
                // In this branch DownloadChecked is left as it was.
                DownloadVisible = false;
            }
            #endregion

            #region SSD
            // IsSsdExists must be set before this call. For example, with IsSsdExists true and no
            // entry whose Uid equals QaSsdGUID, the result is SsdVisible true and SsdChecked
            // false.
            if (IsSsdExists == true)
            {
                //表示状態
                SsdVisible = true;
                qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaSsdGUID);
                if (qaEntry == null || qaEntry.Visible == false)
                {
                    SsdChecked = false;
                }
                else
                {
                    SsdChecked = true;
                }
            }
            else
            {
                // The hidden case leaves SsdChecked unchanged.
                SsdVisible = false;
            }
            #endregion

            #region SSF
            // Same pattern as SSD, gated by IsSsfExists and matched on QaSsfGUID; when hidden,
            // SsfChecked is left as it was.
            if (IsSsfExists == true)
            {
                //表示状態
                SsfVisible = true;
                qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaSsfGUID);
                if (qaEntry == null || qaEntry.Visible == false)
                {
                    SsfChecked = false;
                }
                else
                {
                    SsfChecked = true;
                }
            }
            else
            {
                SsfVisible = false;
            }
            #endregion

            #region SSM
            // Same pattern, gated by IsSsmExists and matched on QaSsmGUID; when hidden, SsmChecked
            // is left as it was.
            if (IsSsmExists == true)
            {
                //表示状態
                SsmVisible = true;
                qaEntry = this.QuickAccessDataList.FirstOrDefault(p => p.Uid == GrobalInfo.QaSsmGUID);
                if (qaEntry == null || qaEntry.Visible == false)
                {
                    SsmChecked = false;
                }
                else
                {
                    SsmChecked = true;
                }
            }
            else
            {
                SsmVisible = false;
            }
            #endregion

        }

        /// <summary>
        /// 入力画面キーボードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // EnterKey押下：決定
            if (e.Key == Key.Return)
            {
                // Enter closes with a true result and runs no further checks, exactly like
                // OkButtonClick.
                this.OnRequestClose(true);
            }
            // ESCキー押下：キャンセル
            else if (e.Key == Key.Escape)
            {
                // Escape gives the same false result as CancelButtonClick. Any other key is
                // ignored.
                this.OnRequestClose(false);
            }
        }

        /// <summary>
        /// 決定ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // The Checked flags are not touched on closing; they already hold whatever the
            // bindings last wrote.
            this.OnRequestClose(true);
        }

        /// <summary>
        /// キャンセルボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing with false does not undo changes already made to the Checked properties.
            this.OnRequestClose(false);
        }

    }
}
