/*
 * Contract exposing RequestPasswordChange, whose handlers receive RequestPasswordChangedEventArgs
 * when it fires.
 */
using System;

namespace SecureBrowserUserControl
{
    public interface IRequestPasswordChangeViewModel
    {
        event EventHandler<RequestPasswordChangedEventArgs> RequestPasswordChange;
    }
}
