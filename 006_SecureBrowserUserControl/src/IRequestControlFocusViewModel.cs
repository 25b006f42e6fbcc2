/*
 * Contract for types that raise RequestControlFocus with RequestControlFocusEventArgs to
 * subscribers.
 */
using System;

namespace SecureBrowserUserControl
{
    public interface IRequestControlFocusViewModel
    {
        event EventHandler<RequestControlFocusEventArgs> RequestControlFocus;
    }
}
