/*
 * Shows the application version and the WebView2 runtime version in a dialog that closes on OK,
 * Enter or Escape. Webview2RTVersion must be set before the window loads, because the Loaded
 * handler reads it once.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// VersionInfoDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoDialog : Window
    {
        public VersionInfoDialog()
        {
            InitializeComponent();
            
            this.Title = Properties.Resources.verTitle;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {

            System.Reflection.Assembly asmbly = System.Reflection.Assembly.GetExecutingAssembly();
            if (GrobalSettingInfo.GetInstance().InstallMode == (int)ClientInstallMode.INSTALL_MODE_ADMIN)
            {
                string ver = GrobalSettingInfo.GetInstance().AppVersion;
                this.lblVersion.Content += ver.Substring(0, ver.LastIndexOf("."));
            }
            else
            {
                Version version = asmbly.GetName().Version;
                this.lblVersion.Content += $"{version.Major}.{version.Minor}.{version.Build}";
            }
            // Labels are appended to, so their XAML text acts as a prefix; a null or empty runtime
            // version shows Unknown.
            if (!String.IsNullOrEmpty(this.Webview2RTVersion))
            {
                this.lblWebview2Version.Content += this.Webview2RTVersion;
            }
            else
            {
                this.lblWebview2Version.Content += "Unknown";
            }
        }


        public String Webview2RTVersion { get; set; }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();            
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
