/*
 * Contract for types raising RequestLocationChanged, passing RequestLocationChangedEventArgs to
 * each subscriber.
 */
using System;

namespace SecureBrowserUserControl
{
    public interface IRequestLocationChangedViewModel
    {
        event EventHandler<RequestLocationChangedEventArgs> RequestLocationChanged;
    }
}
