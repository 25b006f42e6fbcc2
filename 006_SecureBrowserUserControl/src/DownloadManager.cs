using WpfCommonLib;
using Microsoft.Win32;
using System.Windows;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// Has no members beyond an empty constructor, so creating one does nothing.
    /// </summary>
    public class DownloadManager
    {
        public DownloadManager()
        {
        }
    }
}
