using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace WpfCommonLib
{
    /// <summary>
    /// Carries the result the window closes with (WindowBase.WindowResult).
    /// </summary>
    public class RequestCloseEventArgs : EventArgs
    {
        public bool? Result { get; private set; }

        public RequestCloseEventArgs(bool? result)
        {
            Result = result;
        }
    }

    public class RequestErrorEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Asks the view to change its state: WindowState when set, and the effect drawn over the
    /// window (null removes it).
    /// </summary>
    public class RequestWindowStateEventArgs : EventArgs
    {
        public WindowState? WindowState { get; set; }
        public Effect Effect { get; set; }
    }
}
