using System;
using System.ComponentModel;

namespace WpfCommonLib
{
    /// <summary>
    /// Base of the view models. View is the window the view model drives; OnRequestClose asks
    /// that window (through RequestClose) to close with the given result.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IRequestCloseViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<RequestCloseEventArgs> RequestClose;

        public WindowBase View { get; set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnRequestClose(bool? result)
        {
            EventHandler<RequestCloseEventArgs> handler = RequestClose;
            if (handler != null)
            {
                handler(this, new RequestCloseEventArgs(result));
            }
        }
    }
}
