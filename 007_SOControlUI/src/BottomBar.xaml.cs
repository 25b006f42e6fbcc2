/*
 * A WPF bottom bar that forwards zoom, page count and current page to the object passed to its
 * constructor and raises change notifications so bindings refresh. It also builds a page label
 * from a string resource and shows version strings after five quick clicks. close() drops that
 * object, so the forwarding members must not be used afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.Generic;

namespace SOControlUI
{
    public partial class BottomBar : UserControl, INotifyPropertyChanged
    {
        Delegate _dgt = null;
        ResourceHandle _rscHandle = null;

        public BottomBar(Delegate dgt)
        {
            _dgt = dgt;
            _rscHandle = new ResourceHandle("SORscModule.dll");
            InitializeComponent();
        }
        public void close()
        {
            _dgt = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public double zoom
        {
            get { return _dgt.zoom; }
            set
            {
                _dgt.zoom = value;
                // Raised after the write, so bindings read the value the object now holds.
                NotifyPropertyChanged("zoom");
            }
        }

        public int pageCount { get { return _dgt.pageCount; } }
        public int currentPage { get { return _dgt.currentPage; } }
        public void refresh()
        {
            // An empty property name tells WPF bindings that every property changed, so
            // pageDisplay and the page values are all re-read.
            NotifyPropertyChanged("");
        }

        public string pageDisplay
        {
            // currentPage is zero-based, so one is added: index 0 of 3 pages gives a label with 1
            // and 3.
            get { return _rscHandle.sprintf(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_page_d_of_d), currentPage + 1, pageCount); }
        }
        private DateTime lastClickTime = DateTime.Now;
        private int clickCount = 0;
        private void BottomBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DateTime now = DateTime.Now;
            // A click 300 ms or more after the previous one restarts the count at 1; faster clicks
            // add to it.
            if (now.Subtract(lastClickTime).TotalMilliseconds >= 300)
                clickCount = 1;
            else
                ++clickCount;
            lastClickTime = now;
            if (clickCount >= 5)
            {
                // Reset to zero so that another run of five rapid clicks is needed before the
                // dialog shows again.
                clickCount = 0;
                List<string> versionStrings = _dgt.VersionStrings;
                // The format takes four strings; with fewer, an error message shows instead.
                if (versionStrings.Count >= 4)
                {
                    MessageBox.Show(_rscHandle.sprintf(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_version_format),
                        versionStrings[0], versionStrings[1], versionStrings[2], versionStrings[3]),
                        _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_version_title));
                }
                else
                {
                    MessageBox.Show(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_error),
                        _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_version_title));
                }
            }
        }
    }
}
