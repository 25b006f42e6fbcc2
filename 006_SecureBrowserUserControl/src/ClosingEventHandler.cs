/*
 * Event delegate with sender and plain EventArgs, carrying no extra data.
 */
using System;

namespace SecureBrowserUserControl
{
    public delegate void ClosingEventHandler(object sender, EventArgs e);
}
