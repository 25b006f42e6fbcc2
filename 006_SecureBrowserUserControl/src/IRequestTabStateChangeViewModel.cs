/*
 * Contract for types raising RequestTabStateChange with RequestTabStateChangeEventArgs to
 * subscribers.
 */
using System;

namespace SecureBrowserUserControl
{
    public interface IRequestTabStateChangeViewModel
    {
        event EventHandler<RequestTabStateChangeEventArgs> RequestTabStateChange;
    }
}
