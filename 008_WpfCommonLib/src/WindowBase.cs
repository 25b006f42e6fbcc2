using System;
using System.Windows;
using System.Windows.Interop;

namespace WpfCommonLib
{
    /// <summary>
    /// Base of the application's windows. The result is read from WindowResult after the window
    /// closes; when the DataContext asks to close (IRequestCloseViewModel) the window takes the
    /// result and closes itself, and window-state requests go to OnRequestWindowState.
    /// </summary>
    public class WindowBase : Window
    {
        public bool? WindowResult { get; set; }

        /// <summary>
        /// IntPtr.Zero until the native window has been created.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        public WindowBase()
        {
            this.DataContextChanged += OnViewModelChanged;
        }

        /// <summary>
        /// The panel that holds the window's content.
        /// </summary>
        public virtual FrameworkElement GetPanel()
        {
            return this.Content as FrameworkElement;
        }

        protected virtual void OnRequestWindowState(object sender, RequestWindowStateEventArgs e)
        {
            if (e.WindowState.HasValue)
            {
                this.WindowState = e.WindowState.Value;
            }
        }

        private void OnViewModelChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldClose = e.OldValue as IRequestCloseViewModel;
            if (oldClose != null)
            {
                oldClose.RequestClose -= ViewModel_RequestClose;
            }
            var oldState = e.OldValue as IRequestWindowStateViewModel;
            if (oldState != null)
            {
                oldState.RequestWindowState -= ViewModel_RequestWindowState;
            }
            var newClose = e.NewValue as IRequestCloseViewModel;
            if (newClose != null)
            {
                newClose.RequestClose += ViewModel_RequestClose;
            }
            var newState = e.NewValue as IRequestWindowStateViewModel;
            if (newState != null)
            {
                newState.RequestWindowState += ViewModel_RequestWindowState;
            }
        }

        private void ViewModel_RequestClose(object sender, RequestCloseEventArgs e)
        {
            this.WindowResult = e.Result;
            this.Close();
        }

        private void ViewModel_RequestWindowState(object sender, RequestWindowStateEventArgs e)
        {
            OnRequestWindowState(sender, e);
        }
    }
}
