using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace WpfCommonLib
{
    /// <summary>
    /// One node of the bookmark, history and quick-access trees: a folder (IsDirectory) holding
    /// child Nodes, or a link with its URL.
    /// </summary>
    public class TreeDataViewModel : ViewModelBase
    {
        private string _ItemTitle;
        private string _ItemUrl;
        private BitmapImage _ItemIcon;
        private bool _IsEnabled = true;
        private bool _IsSelected;
        private bool _ItemExpanded;
        private bool _IsInEditMode;
        private ObservableCollection<TreeDataViewModel> _Nodes = new ObservableCollection<TreeDataViewModel>();

        public TreeDataViewModel()
        {
        }

        public TreeDataViewModel(string title, string url = "", bool isDirectory = false)
        {
            _ItemTitle = title;
            _ItemUrl = url;
            IsDirectory = isDirectory;
        }

        public TreeDataViewModel(string title, string url, bool isDirectory, BitmapImage icon)
            : this(title, url, isDirectory)
        {
            _ItemIcon = icon;
        }

        public TreeDataViewModel(string title, string url, bool isDirectory, bool isEditable, bool isEnabledContextMenu, bool tooltipEnabled)
            : this(title, url, isDirectory)
        {
            IsEditable = isEditable;
            IsEnabledContextMenu = isEnabledContextMenu;
            TooltipEnabled = tooltipEnabled;
        }

        public TreeDataViewModel Parent { get; set; }

        public ObservableCollection<TreeDataViewModel> Nodes
        {
            get { return _Nodes; }
            set
            {
                if (_Nodes != value)
                {
                    _Nodes = value;
                    OnPropertyChanged("Nodes");
                    OnPropertyChanged("HasItem");
                }
            }
        }

        /// <summary>
        /// True when the node has children (an empty folder's disabled placeholder counts).
        /// </summary>
        public bool HasItem
        {
            get { return _Nodes != null && _Nodes.Count > 0; }
        }

        /// <summary>
        /// Tells bindings that HasItem may have changed after children were added or removed.
        /// </summary>
        public void ChangeHasChiledProperty()
        {
            OnPropertyChanged("HasItem");
        }

        public string ItemTitle
        {
            get { return _ItemTitle; }
            set
            {
                if (_ItemTitle != value)
                {
                    _ItemTitle = value;
                    OnPropertyChanged("ItemTitle");
                }
            }
        }

        public string ItemUrl
        {
            get { return _ItemUrl; }
            set
            {
                if (_ItemUrl != value)
                {
                    _ItemUrl = value;
                    OnPropertyChanged("ItemUrl");
                    OnPropertyChanged("ItemUrlObj");
                }
            }
        }

        /// <summary>
        /// ItemUrl as an absolute URI, or null when it is not one.
        /// </summary>
        public Uri ItemUrlObj
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(_ItemUrl, UriKind.Absolute, out uri) ? uri : null;
            }
        }

        public string ItemUid { get; set; }

        public BitmapImage ItemIcon
        {
            get { return _ItemIcon; }
            set
            {
                if (_ItemIcon != value)
                {
                    _ItemIcon = value;
                    OnPropertyChanged("ItemIcon");
                }
            }
        }

        public bool IsDirectory { get; set; }

        /// <summary>
        /// Depth of the node in its tree (top-level folders are 1).
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// When the page was viewed (history entries and their day folders).
        /// </summary>
        public DateTime? ViewDate { get; set; }

        public bool IsEditable { get; set; }

        public bool IsEnabledContextMenu { get; set; }

        public bool TooltipEnabled { get; set; }

        /// <summary>
        /// Whether the favicon has already been fetched (or needs no fetching).
        /// </summary>
        public bool IsGetFavion { get; set; }

        public bool IsShowQuickAccess { get; set; }

        /// <summary>
        /// False for the placeholder row of an empty folder.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool ItemExpanded
        {
            get { return _ItemExpanded; }
            set
            {
                if (_ItemExpanded != value)
                {
                    _ItemExpanded = value;
                    OnPropertyChanged("ItemExpanded");
                }
            }
        }

        public bool IsInEditMode
        {
            get { return _IsInEditMode; }
            set
            {
                if (_IsInEditMode != value)
                {
                    _IsInEditMode = value;
                    OnPropertyChanged("IsInEditMode");
                }
            }
        }
    }
}
