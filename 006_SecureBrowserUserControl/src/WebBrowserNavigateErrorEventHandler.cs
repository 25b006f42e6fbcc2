/*
 * Event delegate passing WebBrowserNavigateErrorEventArgs, a type taken from WpfCommonLib.
 */
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);
}
