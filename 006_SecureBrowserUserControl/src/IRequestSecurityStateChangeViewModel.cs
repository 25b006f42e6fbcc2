/*
 * Contract for raising RequestSecurityStateChanged with RequestSecurityStateChangedEventArgs to
 * subscribed handlers.
 */
using System;

namespace SecureBrowserUserControl
{
    public interface IRequestSecurityStateChangeViewModel
    {
        event EventHandler<RequestSecurityStateChangedEventArgs> RequestSecurityStateChanged;
    }
}
