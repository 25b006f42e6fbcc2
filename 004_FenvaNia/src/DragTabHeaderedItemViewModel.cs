/*
 * Bindable state for one tab: each property setter stores its value and raises PropertyChanged
 * with that property's name, so bound views refresh.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace FenvaNia
{
    /// <summary>
    /// タブ1つ分のヘッダーと中身（TabablzControlの項目）
    /// </summary>
    public class DragTabHeaderedItemViewModel : INotifyPropertyChanged
    {
        private object _header;
        private ImageSource _headerIcon;
        private object _content;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// タブとその中身（AppContainerBase）を結び付けるID
        /// </summary>
        public string uid { get; set; }

        /// <summary>
        /// タブのタイトル
        /// </summary>
        public object Header
        {
            get { return _header; }
            // Header, HeaderIcon and Content notify on every set, even when the new value equals
            // the old one.
            set { _header = value; OnPropertyChanged("Header"); }
        }

        /// <summary>
        /// タブのアイコン
        /// </summary>
        public ImageSource HeaderIcon
        {
            get { return _headerIcon; }
            set { _headerIcon = value; OnPropertyChanged("HeaderIcon"); }
        }

        /// <summary>
        /// タブの中身
        /// </summary>
        public object Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged("Content"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Unlike the other setters, IsSelected notifies only on an actual change, so
                // setting true twice raises a single event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first keeps a subscriber removed on another thread
            // between the null check and the call from causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
