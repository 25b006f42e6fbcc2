/*
 * Contract exposing RequestStatusTextChanged, raised with RequestStatusTextChangedEventArgs for
 * its subscribers.
 */
using System;

namespace SecureBrowserUserControl
{
    public interface IRequestStatusTextChangedViewModel
    {
        event EventHandler<RequestStatusTextChangedEventArgs> RequestStatusTextChanged;
    }
}
