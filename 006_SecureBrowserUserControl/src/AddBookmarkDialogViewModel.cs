/*
 * Backs the dialog that adds or edits a bookmark or a folder. It holds the title, the URL, the
 * quick-access flag and the folder the item is saved under. The constructor builds the folder list
 * by walking the bookmark tree depth-first from the root. The walk keeps only directory nodes and
 * leaves out the item being edited, together with everything below it. Setters raise change
 * notifications through the base class. The OK and Cancel handlers close the dialog with true or
 * false. Nothing is written back to the tree here.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// ブックマーク（またはフォルダ）の追加・編集ダイアログのViewModel
    /// Holds the title, URL and target folder the dialog edits, with the item's icon (the dialog's
    /// icon) and the edited item (not offered as its own folder). OK closes the dialog with true;
    /// the caller then reads Title, Url, SelectedData and IsShowQuickAccess.
    /// </summary>
    public class AddBookmarkDialogViewModel : ViewModelBase
    {
        private string _Title = "";
        private string _Url = "";
        private string _WindowTitle = Properties.Resources.titleAddBookmark;
        private bool _IsBookmark = true;
        private bool _IsShowQuickAccess = false;
        private bool _IsTouchIcon = false;
        private TreeDataViewModel _SelectedData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="root">ブックマークのルート（保存先フォルダの一覧の元）</param>
        /// <param name="title">タイトル</param>
        /// <param name="url">URL</param>
        /// <param name="icon">アイコン</param>
        /// <param name="data">編集対象（新規追加は null）</param>
        public AddBookmarkDialogViewModel(TreeDataViewModel root, string title, string url, ImageSource icon, TreeDataViewModel data = null)
        {
            this.Title = title ?? "";
            this.Url = url ?? "";
            this.Icon = icon;
            // Data must be set before AddFolders runs, because AddFolders compares each node
            // against it to drop the edited folder. If Data were still null at that point, every
            // directory would be offered.
            this.Data = data;
            this.Folders = new ObservableCollection<TreeDataViewModel>();
            AddFolders(root);
            // SelectedData starts at the root node itself, so a dialog closed without a choice
            // reports the root as the target folder.
            this.SelectedData = root;
        }

        /// <summary>
        /// 保存先に選べるフォルダ（ルートから順に、階層をたどった並び）
        /// </summary>
        public ObservableCollection<TreeDataViewModel> Folders { get; private set; }

        /// <summary>
        /// アイコン
        /// </summary>
        public ImageSource Icon { get; private set; }

        /// <summary>
        /// 編集対象（新規追加は null）
        /// </summary>
        public TreeDataViewModel Data { get; private set; }

        public string Title
        {
            get { return _Title; }
            set
            {
                // PropertyChanged is raised only on a real change, so writing the same text back
                // (for example from a two-way binding) raises no event.
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string Url
        {
            get { return _Url; }
            set
            {
                // The same rule holds for Url: an unchanged value raises no notification.
                if (_Url != value)
                {
                    _Url = value;
                    OnPropertyChanged("Url");
                }
            }
        }

        /// <summary>
        /// ダイアログのタイトル
        /// </summary>
        public string WindowTitle
        {
            get { return _WindowTitle; }
            // Unlike Title and Url, this setter and the flag setters below raise PropertyChanged
            // even when the value is unchanged.
            set
            {
                _WindowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// ブックマークか（false はフォルダで、URLは使わない）
        /// </summary>
        public bool IsBookmark
        {
            get { return _IsBookmark; }
            set
            {
                _IsBookmark = value;
                OnPropertyChanged("IsBookmark");
                // UrlVisible is computed from _IsBookmark and has no setter, so its change must be
                // announced here for the URL row to show or hide.
                OnPropertyChanged("UrlVisible");
            }
        }

        /// <summary>
        /// Collapsed, not Hidden, so the URL row takes no layout space when IsBookmark is false.
        /// </summary>
        public Visibility UrlVisible
        {
            get { return _IsBookmark ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// クイックアクセスに表示するか
        /// </summary>
        public bool IsShowQuickAccess
        {
            get { return _IsShowQuickAccess; }
            set
            {
                _IsShowQuickAccess = value;
                OnPropertyChanged("IsShowQuickAccess");
            }
        }

        /// <summary>
        /// アイコンがタッチアイコン（大きい画像）か
        /// </summary>
        public bool IsTouchIcon
        {
            get { return _IsTouchIcon; }
            set
            {
                _IsTouchIcon = value;
                OnPropertyChanged("IsTouchIcon");
            }
        }

        /// <summary>
        /// 保存先フォルダ
        /// </summary>
        public TreeDataViewModel SelectedData
        {
            get { return _SelectedData; }
            set
            {
                _SelectedData = value;
                OnPropertyChanged("SelectedData");
            }
        }

        /// <summary>
        /// Adds a node and then its child folders recursively, in order, giving a pre-order list.
        /// For root R with folder A (containing A1) and folder B, the list is R, A, A1, B.
        /// </summary>
        private void AddFolders(TreeDataViewModel data)
        {
            // 編集するフォルダ自身とその下は保存先にできない
            if (data == null || !data.IsDirectory || data == Data)
            {
                // Returning before the recursion also skips the whole subtree, so no folder inside
                // the edited one can be chosen either. Plain bookmarks are skipped as
                // non-directories.
                return;
            }
            Folders.Add(data);
            foreach (var node in data.Nodes)
            {
                AddFolders(node);
            }
        }

        public void OkClick(object sender, RoutedEventArgs e)
        {
            // No validation happens here; an empty title or URL still closes the dialog with true.
            OnRequestClose(true);
        }

        public void CancelClick(object sender, RoutedEventArgs e)
        {
            // Closing with false leaves the edited values in the properties; ignoring them is up
            // to the caller.
            OnRequestClose(false);
        }
    }
}
