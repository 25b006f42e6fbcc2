/*
 * Backs a dialog that edits the quick-access list. The user can reorder entries with up/down
 * buttons or a move call, show or hide default links and personal bookmarks through a second
 * visibility dialog, and reset to the defaults. The host creates it with the list constructor,
 * then calls SetDefaultQaDataList and SetBookmrkData. SetBookmrkData loads the bookmark tree from
 * a local XML file or from server data and remembers which source it used, so a cancelled
 * visibility dialog can reload from the same one. The button handlers and MoveQuickAccessData
 * finish with ResetOrder, which renumbers visible entries and replaces QuickAccessDataList with a
 * sorted new collection. OK/Enter and Cancel/Escape close through OnRequestClose with true or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WpfCommonLib;
using System.Xml;
using static SecureBrowserUserControl.Properties.Resources;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// QuickAccess編集 ビューモデル
    /// </summary>
    public class QuickAccessCustomizeViewModel : ViewModelBase
    {

        #region プライベート
        //ロガー
        private Logger logger = Logger.Instance;
        /// <summary>
        /// Shared settings object that supplies the touch-icon and favicon cache directories, plus
        /// the GUIDs used for the personal bookmark root and the bookmark bar folder.
        /// </summary>
        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
        /// <summary>
        /// Set only while the visibility dialog is open. DialogClosing closes it if this dialog
        /// closes first, and AddDelButtonClick clears it once ShowDialog returns.
        /// </summary>
        private QuickAccessVisibleSettingDialog QuickAccessVisibleSettingDlg = null;
        /// <summary>
        /// Holds the clones made by SetDefaultQaDataList whose source was flagged IsDefaultBoomark.
        /// These are the same instances held in DefaultQuickAccessDataList. AddDelButtonClick
        /// clones a template from here when a checked name is not yet in QuickAccessDataList.
        /// </summary>
        private List<QuickAccessDataViewModel> DefaultQaBookmarkList = new List<QuickAccessDataViewModel>();
        //UserData
        private SSGUserData m_UserData = null;

        #endregion

        #region プロパティ
        #region クイックアクセスリスト

        private ObservableCollection<QuickAccessDataViewModel> _QuickAccessDataList;
        public ObservableCollection<QuickAccessDataViewModel> QuickAccessDataList
        {
            get
            {
                return _QuickAccessDataList;
            }
            set
            {
                // The setter raises change notification because ResetOrder assigns a whole new
                // collection instead of rearranging the old one. Bindings must follow the property
                // rather than keep a reference to an earlier collection.
                _QuickAccessDataList = value;
                OnPropertyChanged("QuickAccessDataList");
            }
        }

        #endregion

        #region 選択中のリスト

        private QuickAccessDataViewModel _SelectedData;
        public QuickAccessDataViewModel SelectedData
        {
            get
            {
                return _SelectedData;
            }
            set
            {
                _SelectedData = value;
                OnPropertyChanged("SelectedData");

                // A null selection disables both move buttons. A non-null selection leaves the
                // button states to SelectedDataIndex.
                if (value == null)
                {
                    UpButtonEnabled = false;
                    DownButtonEnabled = false;
                }
            }
        }

        #endregion

        #region 選択中のインデックス

        private int _SelectedDataIndex;
        public int SelectedDataIndex
        {
            get
            {
                return _SelectedDataIndex;
            }
            set
            {
                // Button states are computed against the count of entries that have an Order, not
                // the full list. For example, with three ordered entries: index 0 gives Up off and
                // Down on, index 2 gives Up on and Down off, and index 1 enables both.
                _SelectedDataIndex = value;
                OnPropertyChanged("SelectedDataIndex");

                //選択無し
                if (value < 0)
                {
                    // A negative index means nothing is selected, so there is nothing to move.
                    UpButtonEnabled = false;
                    DownButtonEnabled = false;
                }

                else if (_QuickAccessDataList != null)
                {
                    //有効な件数を取得
                    IEnumerable<QuickAccessDataViewModel> enableData = _QuickAccessDataList.Where(p => p.Order != null);

                    //件数が0以下 もしくは 1
                    if (enableData == null || enableData.Count() < 2)
                    {
                        // With fewer than two ordered entries there is no neighbour to swap with.
                        UpButtonEnabled = false;
                        DownButtonEnabled = false;
                    }
                    //先頭
                    else if (value == 0)
                    {
                        UpButtonEnabled = false;
                        DownButtonEnabled = true;
                    }
                    //末尾
                    else if (value == enableData.Count() - 1)
                    {
                        // Last ordered entry: it can only move up.
                        DownButtonEnabled = false;
                        UpButtonEnabled = true;
                    }
                    //その他
                    else
                    {
                        UpButtonEnabled = true;
                        DownButtonEnabled = true;
                    }
                }
            }
        }

        #endregion

        #region 上ボタン活性状態

        private bool _UpButtonEnabled;
        public bool UpButtonEnabled
        {
            get
            {
                return _UpButtonEnabled;
            }
            set
            {
                _UpButtonEnabled = value;
                OnPropertyChanged("UpButtonEnabled");
            }
        }

        #endregion

        #region 下ボタン活性状態

        private bool _DownButtonEnabled;
        public bool DownButtonEnabled
        {
            get
            {
                return _DownButtonEnabled;
            }
            set
            {
                _DownButtonEnabled = value;
                OnPropertyChanged("DownButtonEnabled");
            }
        }

        #endregion

        #region 個人ブックマークデータ

        /// <summary>
        /// Top-level nodes of the personal bookmark tree. SetBookmrkData replaces the tree
        /// wholesale, and so does a cancelled visibility dialog. SetBookmarkVisible and
        /// FindAddBookmarkData walk it recursively.
        /// </summary>
        public ObservableCollection<TreeDataViewModel> BookmarkDataList
        {
            get;
            set;
        }
        #endregion

        #region ローカルブックマークファイルPath

        /// <summary>
        /// XML file read by CreateLoalBookmarkData when SetBookmrkData was given no user data. It
        /// must be assigned before that read.
        /// </summary>
        public string LocalBookmarkFilePath
        {
            get;
            set;
        }

        #endregion

        #region デフォルトブックマークデータ

        /// <summary>
        /// Clones made by SetDefaultQaDataList. A reset puts fresh clones of these back into
        /// QuickAccessDataList. AddDelButtonClick rewrites their Visible flags to mirror the
        /// current list before opening the visibility dialog. Both handlers iterate this list, so
        /// it must be set first.
        /// </summary>
        public List<QuickAccessDataViewModel> DefaultQuickAccessDataList
        {
            get;
            set;
        }

        #endregion

        #region 順序リセットボタン表示状態

        /// <summary>
        /// Starts true and stays so until SetResetButtonVisible recomputes it.
        /// </summary>
        private bool _IsResetVisible = true;
        public bool IsResetVisible
        {
            get
            {
                return _IsResetVisible;
            }
            set
            {
                _IsResetVisible = value;
                OnPropertyChanged("IsResetVisible");
            }
        }

        #endregion

        #region SSdリンク有無フラグ
        public bool IsSsdExists { get; set; }

        #endregion

        #region SSfリンク有無フラグ
        public bool IsSsfExists { get; set; }

        #endregion

        #region SSmリンク有無フラグ
        public bool IsSsmExists { get; set; }

        #endregion

        #region ポータルURL

        public string PortalUrl { get; set; }

        #endregion

        #region SSmURL

        public string SsmUrl { get; set; }

        #endregion

        #region SSfURL

        public string SsfUrl { get; set; }

        #endregion

        #endregion

        #region コンストラクタ

        public QuickAccessCustomizeViewModel()
        {
            // DefaultQuickAccessDataList stays null until SetDefaultQaDataList runs.
            QuickAccessDataList = new ObservableCollection<QuickAccessDataViewModel>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public QuickAccessCustomizeViewModel(List<QuickAccessDataViewModel> list)
        {
            QuickAccessDataList = new ObservableCollection<QuickAccessDataViewModel>();
            // Each entry is added as the object returned by its Clone(), not as the caller's
            // reference. Reorders and flag changes made here therefore act on those objects.
            foreach (QuickAccessDataViewModel data in list)
            {
                var wkData = (QuickAccessDataViewModel)data.Clone();
                QuickAccessDataList.Add(wkData);
            }

        }

        #endregion

        #region メソッド
        #region 上ボタン押下

        public void UpButtonClick(object sender, RoutedEventArgs e)
        {
            // Guarded by index > 0, so the first row cannot move up.
            if (SelectedDataIndex > 0)
            {
                int index = SelectedDataIndex;
                QuickAccessDataViewModel bufData = QuickAccessDataList[index];
                // Remove followed by Insert shifts the entry one slot. For example, index 2 in
                // [A,B,C] gives [A,C,B] and selection 1.
                QuickAccessDataList.Remove(bufData);
                QuickAccessDataList.Insert(index - 1, bufData);
                // Setting the index again recomputes the Up/Down enabled states for the entry's
                // new position.
                SelectedDataIndex = index - 1;

                // Renumbers Order to match the new positions and rebuilds the bound collection.
                ResetOrder();
            }
        }

        #endregion

        #region 下ボタン押下

        public void DownButtonClick(object sender, RoutedEventArgs e)
        {
            // Guarded by the full list count, so the last row cannot move down.
            if (SelectedDataIndex < QuickAccessDataList.Count - 1)
            {
                int index = SelectedDataIndex;
                QuickAccessDataViewModel bufData = QuickAccessDataList[index];
                QuickAccessDataList.Remove(bufData);
                // For example, index 0 in [A,B,C] gives [B,A,C] and selection 1.
                QuickAccessDataList.Insert(index + 1, bufData);
                SelectedDataIndex = index + 1;

                ResetOrder();
            }
        }

        #endregion

        #region 追加・削除ボタン押下

        /// <summary>
        /// 追加・削除ボタン押下
        /// </summary>
        public void AddDelButtonClick(object sender, RoutedEventArgs e)
        {
            //表示設定
            foreach (var item in DefaultQuickAccessDataList)
            {
                // Entries are matched by Name. A default is marked visible only when the list
                // holds an entry with that name that is currently visible, so the dialog's
                // checkboxes start from the list's present state.
                if (QuickAccessDataList.FirstOrDefault(p => p.Name == item.Name) is QuickAccessDataViewModel select && select.Visible)
                {
                    item.Visible = true;
                }
                else
                {
                    item.Visible = false;
                }
            }

            // A new dialog is built on each click and owned by this window so it stays above it.
            QuickAccessVisibleSettingDlg = new QuickAccessVisibleSettingDialog();
            QuickAccessVisibleSettingDlg.Owner = (Window)View;
            var viewModel = new QuickAccessVisibleSettingViewModel();
            viewModel.View = QuickAccessVisibleSettingDlg;
            // New collections are built over the same item objects. The child view model can
            // change membership without affecting this list, but flag changes on shared nodes show
            // through. The cancel branch reloads the bookmark tree for that reason.
            viewModel.QuickAccessDataList = new ObservableCollection<QuickAccessDataViewModel>(QuickAccessDataList);
            viewModel.BookmarkDataList = new ObservableCollection<TreeDataViewModel>(BookmarkDataList);
            viewModel.SetQaVisible();
            QuickAccessVisibleSettingDlg.DataContext = viewModel;
            //登録ブックマークの設定
            QuickAccessVisibleSettingDlg.SetDefaultBookmarkItem(DefaultQuickAccessDataList);
            //ダイアログ表示
            QuickAccessVisibleSettingDlg.ShowDialog();
            // WindowResult true means the user accepted. Each checkbox is then applied to the
            // entry whose Name equals the checkbox Tag.
            if (QuickAccessVisibleSettingDlg != null && QuickAccessVisibleSettingDlg.WindowResult == true)
            {
                foreach (var data in QuickAccessVisibleSettingDlg.DefaultBookmarkVisibleList)
                {
                    //標準ブックマークとデフォルトリンクを取得
                    var findData = QuickAccessDataList.FirstOrDefault(p => p.Name == data.Tag.ToString());
                    //QAにある
                    if (findData != null)
                    {
                        // A checked entry becomes visible. If it has no Order, it is appended
                        // after the current ordered count; for example, 4 ordered entries give it
                        // Order 5. ResetOrder renumbers everything afterwards anyway.
                        if (data.IsChecked == true)
                        {
                            findData.Visible = true;
                            if (findData.Order == null)
                            {
                                var orderData = QuickAccessDataList.Where(p => p.Order != null);
                                if (orderData != null)
                                {
                                    findData.Order = orderData.Count() + 1;
                                }
                                else
                                {
                                    findData.Order = 1;
                                }
                            }
                        }
                        else
                        {
                            // An unchecked entry is hidden and its Order cleared, so ResetOrder
                            // sorts it to the tail.
                            findData.Visible = false;
                            findData.Order = null;
                        }
                    }
                    else
                    {
                        // The name is not in the list yet, so the template is taken from the
                        // default bookmark set. Names found in neither list are ignored.
                        var findData2 = DefaultQaBookmarkList.FirstOrDefault(p => p.Name == data.Tag.ToString());
                        if (findData2 != null)
                        {
                            //一覧に追加
                            var newData = (QuickAccessDataViewModel)findData2.Clone();

                            if (data.IsChecked == true)
                            {
                                newData.Visible = true;
                                if (newData.Order == null)
                                {
                                    var orderData = QuickAccessDataList.Where(p => p.Order != null);
                                    if (orderData != null)
                                    {
                                        newData.Order = orderData.Count() + 1;
                                    }
                                    else
                                    {
                                        newData.Order = 1;
                                    }
                                }
                            }
                            else
                            {
                                newData.Visible = false;
                                newData.Order = null;
                            }
                            // The new entry is added even when unchecked, as a hidden entry
                            // without an Order.
                            QuickAccessDataList.Add(newData);
                        }
                    }
                }

                //ブックマーク追加の表示を取得
                if (viewModel.PersonalBookmarkVisible)
                {
                    //ブックマークはビューモデルを使わないので、直接追加
                    foreach (var data in BookmarkDataList)
                    {
                        // Personal bookmarks are applied only when the child dialog reports them
                        // visible. Otherwise existing bookmark-link entries are left as they are.
                        SetBookmarkVisible(data);
                    }
                }
                //並び順をリセット
                ResetOrder();

            }
            else
            {
                //ブックマークファイルを再読込
                TreeDataViewModel model = null;
                // Rejected or closed: the tree is reloaded from the source chosen in
                // SetBookmrkData. A null user data means the local file.
                if(m_UserData == null)
                {
                    model = CreateLoalBookmarkData();
                }
                else
                {
                    model = CreateServerBookmarkData(m_UserData.personalbookmark);
                }

                // The previous tree is kept if the reload yields no nodes.
                if(model != null && model.Nodes != null)
                {
                    BookmarkDataList = model.Nodes;
                }
            }
            // Cleared so DialogClosing does not try to close a dialog that has already returned.
            QuickAccessVisibleSettingDlg = null;

        }

        #endregion

        #region 順序リセットボタン押下

        /// <summary>
        /// After confirmation, the list is rebuilt as the defaults followed by the bookmark links.
        /// Any other entries present before the reset are dropped.
        /// </summary>
        public void ResetButtonClick(object sender, RoutedEventArgs e)
        {

            //順序リセットする
            MessageBoxResult result = MessageBox.Show((Window)View, msgResetOrder, dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
            // Any answer other than OK leaves the list untouched.
            if (result != MessageBoxResult.OK)
            {
                return;
            }
            //ブックマークリンク保存用
            ObservableCollection<QuickAccessDataViewModel> SaveDataList = new ObservableCollection<QuickAccessDataViewModel>();
            foreach (QuickAccessDataViewModel data in QuickAccessDataList)
            {
                // Bookmark-link entries are set aside before Clear so the same objects, with their
                // current flags, can be re-added.
                if (data.IsBoomarkLink)
                {
                    SaveDataList.Add(data);
                }
            }

            QuickAccessDataList.Clear();
            //デフォルトのものを追加
            foreach (var data in DefaultQuickAccessDataList)
            {
                // Visible is set on the stored default itself, so later AddDelButtonClick syncs
                // also start from that object.
                data.Visible = true;
                // Clones go in, so later edits in this dialog (reordering renumbers Order) leave
                // the default list as it is for the next reset.
                QuickAccessDataList.Add((QuickAccessDataViewModel)data.Clone());
            }
            //ブックマークからリンクを追加
            if (SaveDataList.Count > 0)
            {
                // Saved bookmark links are added back in bookmark-tree order, not their earlier
                // quick-access order. Links whose Uid is no longer in the tree are dropped.
                FindAddBookmarkData(BookmarkDataList, SaveDataList);
            }
            SaveDataList.Clear();
            SaveDataList = null;
            //並び順をリセット
            ResetOrder();
        }

        #endregion

        #region ブックマークデータから検索

        /// <summary>
        /// ブックマークデータから検索
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="list"></param>
        private void FindAddBookmarkData(ObservableCollection<TreeDataViewModel> dataList, ObservableCollection<QuickAccessDataViewModel> list)
        {
            // Depth-first, pre-order walk: a folder is matched before its children. Tree ItemUid
            // and saved Uid are compared case-insensitively.
            foreach (TreeDataViewModel data in dataList)
            {
                var findData = list.FirstOrDefault(p => (string.Compare(p.Uid, data.ItemUid, true) == 0));
                if (findData != null)
                {
                    QuickAccessDataList.Add(findData);
                }

                // Folders are descended through their Nodes collection whether or not the folder
                // itself matched.
                if (data.IsDirectory)
                {
                    //すべてのノード
                    FindAddBookmarkData(data.Nodes, list);
                }
            }
        }

        #endregion

        #region ボタンをEnter又は ESC押下

        /// <summary>
        /// ボタンをEnter又は ESC押下
        /// </summary>
        public void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return accepts and Escape cancels. Other keys are ignored.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                OnRequestClose(true);
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                OnRequestClose(false);
            }
        }

        #endregion

        #region OKボタン押下

        /// <summary>
        /// OKボタン押下
        /// </summary>
        public void OkButtonClick(object sender, RoutedEventArgs e)
        {
            OnRequestClose(true);
        }
        #endregion

        #region キャンセルボタン押下

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        public void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            OnRequestClose(false);
        }

        #endregion

        #region ダイアログ閉じる時

        /// <summary>
        /// ダイアログ閉じる時
        /// </summary>
        public void DialogClosing(object sender, CancelEventArgs e)
        {
            // If this dialog closes while the visibility dialog is still open, the child is closed
            // and released first.
            if (QuickAccessVisibleSettingDlg != null)
            {
                QuickAccessVisibleSettingDlg.Close();
                QuickAccessVisibleSettingDlg = null;
            }
        }

        #endregion

        /// <summary>
        /// 追加メソッド(複製用)
        /// </summary>
        /// <param name="list"></param>
        public void SetDefaultQaDataList(List<QuickAccessDataViewModel> list)
        {
            // Each call replaces DefaultQuickAccessDataList, but DefaultQaBookmarkList is only
            // appended to. After repeated calls, the FirstOrDefault lookups in AddDelButtonClick
            // find the earliest matching clone.
            DefaultQuickAccessDataList = new List<QuickAccessDataViewModel>();
            foreach (QuickAccessDataViewModel data in list)
            {
                //複製
                var newData = (QuickAccessDataViewModel)data.Clone();
                DefaultQuickAccessDataList.Add(newData);
                // The flag is read from the source entry. The clone is what both lists share.
                if (data.IsDefaultBoomark)
                {
                    DefaultQaBookmarkList.Add(newData);
                }
            }
        }
        /// <summary>
        /// 追加メソッド(複製用)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        public void MoveQuickAccessData(QuickAccessDataViewModel data, int index)
        {
            // Entries not in the list are ignored. The index refers to the list after removal; for
            // example, moving A to 2 in [A,B,C] gives [B,C,A]. Insert throws
            // ArgumentOutOfRangeException when the index exceeds the remaining count.
            if (QuickAccessDataList.Contains(data))
            {
                QuickAccessDataList.Remove(data);
                QuickAccessDataList.Insert(index, data);
                ResetOrder();
            }
        }

        /// <summary>
        /// 追加メソッド
        /// </summary>
        /// <param name="path"></param>
        /// <param name="userData"></param>
        public void SetBookmrkData(string path, SSGUserData userData)
        {
            // The path is stored first because CreateLoalBookmarkData reads it during this call.
            LocalBookmarkFilePath = path;
            TreeDataViewModel model = null;
            //ブックマークファイルを再読込
            if (userData == null)
            {
                model = CreateLoalBookmarkData();
            }
            else
            {
                model = CreateServerBookmarkData(userData.personalbookmark);
            }

            if (model != null && model.Nodes != null)
            {
                BookmarkDataList = model.Nodes;
            }
            // Stored last. AddDelButtonClick uses it to choose between the local file and the
            // server data when it reloads.
            m_UserData = userData;
        }

        /// <summary>
        /// 表示設定　ブックマークのノードは再帰呼出し
        /// </summary>
        /// <param name="data"></param>
        private void SetBookmarkVisible(TreeDataViewModel data)
        {
            // The tree node's flag decides the entry. A node flagged shown with no entry gets a
            // new one. A node not flagged removes an existing entry matched case-insensitively by
            // Uid. An existing entry for a shown node is left untouched.
            var findData = QuickAccessDataList.FirstOrDefault(p => (string.Compare(p.Uid, data.ItemUid, true) == 0));
            if (data.IsShowQuickAccess)
            {
                if (findData == null)
                {
                    //存在しないので、作成
                    if (data.IsDirectory)
                    {
                        //フォルダ場合
                        QuickAccessDataViewModel model = new QuickAccessDataViewModel();
                        model.Uid = data.ItemUid;
                        model.Name = data.ItemTitle;
                        // Folder entries use a fixed folder image and a script command that
                        // carries the folder's Uid. Link entries instead keep the raw URL as their
                        // command.
                        model.ImagePath = "image/qa_folder_256px.png";
                        model.ImageData = data.ItemIcon;
                        model.Command = string.Format("ClickItem('ssbp:dir/{0}');", data.ItemUid);
                        model.IsBoomarkLink = true;
                        model.Visible = true;
                        model.Type = 1;

                        //リストに追加
                        QuickAccessDataList.Add(model);
                    }
                    else
                    {
                        bool isTouchIcon = true;
                        string faviconPath = "";
                        //リンクの場合
                        if (!string.IsNullOrEmpty(data.ItemUrl))
                        {
                            try
                            {
                                // A touch icon is looked for first. If there is none, the favicon
                                // cache is tried and isTouchIcon is set false: no touch icon was
                                // found. Lookup errors are ignored, and the entry is still added
                                // without an image path.
                                if (!SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, data.ItemUrl, out faviconPath, true))
                                {
                                    SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out faviconPath, true);

                                    isTouchIcon = false;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // Without a URL there is nothing to look up an icon for.
                            isTouchIcon = false;
                        }

                        QuickAccessDataViewModel model = new QuickAccessDataViewModel();
                        model.Uid = data.ItemUid;
                        model.Name = data.ItemTitle;
                        // A found touch icon gives "../touchicon/" plus its file name. Otherwise a
                        // cached favicon gives "../favicon/" plus its file name, and if there is
                        // neither the path is null. Only the file name is kept, so the path is
                        // relative to the page that shows the entry.
                        model.ImagePath = (isTouchIcon) ? "../touchicon/" + Path.GetFileName(faviconPath) : string.IsNullOrEmpty(faviconPath) ? null : "../favicon/" + Path.GetFileName(faviconPath);
                        model.ImageData = data.ItemIcon;
                        model.Command = data.ItemUrl;
                        model.IsBoomarkLink = true;
                        model.Visible = true;
                        model.Type = 1;

                        //リストに追加
                        QuickAccessDataList.Add(model);
                    }
                }
            }
            //非表示
            else
            {
                if (findData != null)
                {
                    QuickAccessDataList.Remove(findData);
                }
            }
            // Folders are recursed whether shown or hidden, so each child is shown or hidden by
            // its own flag.
            if (data.IsDirectory)
            {
                foreach (var node in data.Nodes)
                {
                    SetBookmarkVisible(node);
                }
            }
        }

        /// <summary>
        /// 順序変更のメソッド
        /// </summary>
        public void ResetOrder()
        {
            // Visible entries are numbered 1, 2, 3 in their current list order. Hidden entries
            // keep whatever Order they already had. The collection is then rebuilt with ordered
            // entries first, sorted ascending, and unordered ones after them. LINQ ordering is
            // stable, so ties keep their list order.
            int count = 1;
            foreach (var data in QuickAccessDataList)
            {
                // For example, [A visible, B hidden with no Order, C visible] becomes A=1, C=2 and
                // sorts to [A,C,B].
                if (data.Visible)
                {
                    data.Order = count;
                    count++;
                }
            }

            //整列
            QuickAccessDataList = new ObservableCollection<QuickAccessDataViewModel>(
                                                    this.QuickAccessDataList
                                                        .OrderByDescending(
                                                p => p.Order.HasValue)
                                                        .ThenBy(p => p.Order)
                                                   );

        }

        /// <summary>
        /// 順序リセットボタンの表示設定
        /// </summary>
        public void SetResetButtonVisible()
        {
            // The reset button is hidden when there is no list or fewer than two visible entries,
            // since a one-item order has nothing to reset.
            if (QuickAccessDataList == null || QuickAccessDataList.Where(p => p.Visible == true).Count() < 2)
            {
                IsResetVisible = false;
                return;
            }
            IsResetVisible = true;
        }


        #region ブックマークファイル処理
        #region ブックマークファイルから作成
        /// <summary>
        /// ブックマークファイルから作成
        /// </summary>
        /// <returns></returns>
        TreeDataViewModel CreateLoalBookmarkData()
        {
            // With no file, the root is a childless placeholder titled from the tabBookmark
            // resource and given the fixed personal-bookmark GUID. Callers get an empty Nodes
            // collection.
            if (!File.Exists(LocalBookmarkFilePath))
            {
                var DummyNode = new TreeDataViewModel(tabBookmark, "", true, false, false, false);
                DummyNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaPsBk");
                DummyNode.ItemUid = GrobalInfo.QaPsBkGUID;
                return DummyNode;
            }


            XmlDocument xmldoc = new XmlDocument();
            try
            {
                xmldoc.Load(LocalBookmarkFilePath);
            }
            catch
            {
                // A file that fails to load gives an empty root with a fresh GUID, not the fixed
                // one.
                var model = new TreeDataViewModel(tabBookmark, "", true, false, false, false);
                model.ItemUid = Guid.NewGuid().ToString();
                return model;
            }

            // ドキュメント要素を取得する
            XmlNode xno = xmldoc.DocumentElement;
            // The root title comes from the document element's "name" attribute. Its uid falls
            // back to the fixed personal-bookmark GUID when the attribute is missing or empty.
            TreeDataViewModel RootNode = new TreeDataViewModel(((XmlElement)xno).GetAttribute("name"), "", true, false, false, false);
            RootNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaPsBk");
            RootNode.ItemUid = ((XmlElement)xno).GetAttribute("uid");
            if (string.IsNullOrEmpty(RootNode.ItemUid))
            {
                RootNode.ItemUid = GrobalInfo.QaPsBkGUID;
            }
            // Reading starts at level 0. Each recursion increments it and passes it down.
            RecursiveXmlToData(xno, RootNode, 0);

            return RootNode;
        }
        /// <summary>
        /// ファイルの内容を再帰呼出しで読み込む
        /// </summary>
        /// <param name="Parentnode"></param>
        /// <param name="ParenttreeNode"></param>
        /// <param name="level"></param>
        void RecursiveXmlToData(XmlNode Parentnode, TreeDataViewModel ParenttreeNode, int level)
        {
            level++;
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                // Text children are skipped. Every other child is read as an element and becomes a
                // tree node.
                if (node.Name != "#text")
                {
                    TreeDataViewModel trNode = new TreeDataViewModel();
                    trNode.ItemUid = ((XmlElement)node).GetAttribute("uid");

                    //個人データは編集可能
                    trNode.IsEditable = true;
                    //互換性のために、uuid削除。旧データのためにIDが設定されていない場合
                    if (string.IsNullOrEmpty(trNode.ItemUid))
                    {
                        // A missing uid gets a new GUID on every load, so such a node's id differs
                        // between reads and cannot be matched to a saved quick-access Uid later.
                        trNode.ItemUid = Guid.NewGuid().ToString();
                    }
                    // Only "group" and "item" receive folder or link settings. Other element names
                    // are still added with the constructor's defaults.
                    switch (node.Name)
                    {
                        case "group":
                            trNode.IsDirectory = true;
                            //フォルダーの場合は、常に該当フォルダを表示
                            trNode.TooltipEnabled = false;
                            // The bookmark bar folder is locked against editing and its context
                            // menu is disabled.
                            if (trNode.ItemUid == GrobalInfo.QaBarGUID)
                            {
                                //ブックマークバーの場合は編集できないように
                                trNode.IsEditable = false;
                                trNode.IsEnabledContextMenu = false;
                                trNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("PrivateDirImage");
                            }
                            else
                            {
                                trNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaCommBk");
                            }
                            break;
                        case "item":
                            trNode.IsDirectory = false;
                            trNode.TooltipEnabled = true;
                            trNode.ItemUrl = ((XmlElement)node).GetAttribute("url");

                            // A cached favicon is read into memory first so the file handle is
                            // released. The bitmap uses OnLoad caching and is frozen, so it no
                            // longer depends on the stream and can be shared across threads.
                            if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, trNode.ItemUrl, out string iconPath, true))
                            {
                                try
                                {
                                    using (FileStream fs = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        Byte[] bs = new Byte[fs.Length];
                                        fs.Read(bs, 0, bs.Length);
                                        fs.Close();
                                        MemoryStream ms = new MemoryStream(bs);

                                        var image = new BitmapImage();
                                        image.BeginInit();
                                        image.CacheOption = BitmapCacheOption.OnLoad;
                                        image.CreateOptions = BitmapCreateOptions.None;
                                        image.StreamSource = ms;
                                        image.EndInit();
                                        image.Freeze();

                                        trNode.ItemIcon = image;
                                        trNode.IsGetFavion = true;
                                    }
                                }
                                catch
                                {
                                    //2019.6.6 ごみ処理
                                    try
                                    {
                                        // A cached icon that cannot be read or decoded is deleted
                                        // and the default link icon is used instead.
                                        File.Delete(iconPath);
                                    }
                                    catch
                                    {
                                    }
                                    trNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaDfBk");
                                }
                            }
                            else
                            {
                                trNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaDfBk");
                            }
                            break;
                        default:
                            break;
                    }
                    //クイックアクセス追加の有無
                    var isAdd = ((XmlElement)node).GetAttribute("quickaccess");
                    // Only the value "true", in any letter case, shows the node in quick access. A
                    // missing or other value hides it.
                    if (string.IsNullOrEmpty(isAdd))
                    {
                        trNode.IsShowQuickAccess = false;
                    }
                    else if (isAdd.ToLower() == "true")
                    {
                        trNode.IsShowQuickAccess = true;
                    }
                    else
                    {
                        trNode.IsShowQuickAccess = false;
                    }

                    trNode.ItemTitle = ((XmlElement)node).GetAttribute("name");
                    trNode.Parent = ParenttreeNode;
                    // The node is attached before recursing, so its children link to a parent that
                    // is already in the tree.
                    ParenttreeNode.Nodes.Add(trNode);
                    RecursiveXmlToData(node, trNode, level);
                }
            }
        }
        #endregion

        #region サーバーから作成
        /// <summary>
        /// サーバーから作成
        /// </summary>
        /// <returns></returns>
        TreeDataViewModel CreateServerBookmarkData(SSGPolicy.CommonBookmark data)
        {
            // Server data hangs under a throwaway root that has a fresh GUID. A failure partway
            // through is logged as a warning and the partial tree is still returned.
            var DummyNode = new TreeDataViewModel("Dummy", "", true, false, false, false);
            DummyNode.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaPsBk");
            DummyNode.ItemUid = Guid.NewGuid().ToString();
            try
            {
                if (data != null && data.item != null)
                {
                    //json取得したものを、OutputBookmarkData形式に変換し保存
                    ReadJsonToTreeViewModel(DummyNode, data.item, DummyNode.Level);
                }
            }
            catch (Exception ex)
            {
                logger.WriteWarnLog("Private Bookmark Add Failed.[{0}]", ex.Message);
            }
            return DummyNode;
        }
        /// <summary>
        /// jsonをオブジェクトに変換
        /// </summary>
        /// <param name="parant"></param>
        /// <param name="json"></param>
        /// <param name="level"></param>
        void ReadJsonToTreeViewModel(TreeDataViewModel parant, SSGPolicy.CommonBookmark.Item[] json, int level)
        {
            level++;
            foreach (var item in json)
            {
                // Type 0 is a folder and any other type is a link. Items with a non-empty id keep
                // it and are flagged for quick access. Items without one get a fresh GUID and no
                // flag.
                if (item.type == 0)
                {
                    //ディレクトリ
                    var model = new TreeDataViewModel(item.label, "", true, false, false, true);
                    model.Parent = parant;
                    model.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaCommBk");
                    if (!string.IsNullOrEmpty(item.id))
                    {
                        model.ItemUid = item.id;
                        //クイックアクセスの表示ON
                        model.IsShowQuickAccess = true;
                    }
                    else
                    {
                        model.ItemUid = Guid.NewGuid().ToString();
                    }
                    parant.Nodes.Add(model);
                    // A folder with no child array is added empty.
                    if (item.item != null)
                    {
                        ReadJsonToTreeViewModel(model, item.item, level);
                    }
                }
                else
                {
                    //URL
                    var model = new TreeDataViewModel(item.label, item.URL, false, false, false, true);
                    model.Parent = parant;
                    if (!string.IsNullOrEmpty(item.id))
                    {
                        model.ItemUid = item.id;
                        //クイックアクセスの表示ON
                        model.IsShowQuickAccess = true;
                    }
                    else
                    {
                        model.ItemUid = Guid.NewGuid().ToString();
                    }
                    // The favicon handling is the same as for the local file: the bytes go into
                    // memory, the bitmap is frozen, and an unreadable cache file is deleted.
                    if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, model.ItemUrl, out string iconPath, true))
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                Byte[] bs = new Byte[fs.Length];
                                fs.Read(bs, 0, bs.Length);
                                fs.Close();
                                MemoryStream ms = new MemoryStream(bs);

                                var image = new BitmapImage();
                                image.BeginInit();
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.CreateOptions = BitmapCreateOptions.None;
                                image.StreamSource = ms;
                                image.EndInit();
                                image.Freeze();

                                model.ItemIcon = image;
                                model.IsGetFavion = true;
                            }
                        }
                        catch
                        {
                            model.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaDfBk");

                            //2019.6.6 ごみ処理
                            try
                            {
                                File.Delete(iconPath);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        model.ItemIcon = (BitmapImage)((FrameworkElement)View).TryFindResource("QaDfBk");
                    }
                    // The link is added after its icon is settled, so a failed lookup still leaves
                    // the node in the tree.
                    parant.Nodes.Add(model);
                }
            }
        }
        #endregion
        #endregion

        #endregion
    }
}
