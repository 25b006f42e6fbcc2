/*
 * Lets the user pick download, upload or integrate for saving user data. Picking a radio button
 * enables OK and shows a matching explanation in tbText. OK or Enter closes with WindowResult
 * true, and Cancel or Escape closes with false. GetSaveMode reads the radio buttons apart from
 * WindowResult, so a caller needs both values.
 */
using SecureBrowserUserControl.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public partial class SelectSaveUserdataModeDialog : WindowBase
    {

        public SelectSaveUserdataModeDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Checks download, then upload, then integrate, and returns CANCEL when none is checked.
        /// </summary>
        public SaveMode GetSaveMode()
        {
            if (rbDownload.IsChecked.GetValueOrDefault())
            {
                return SaveMode.DOWNLOAD;
            }
            if (rbUpload.IsChecked.GetValueOrDefault())
            {
                return SaveMode.UPLOAD;
            }
            if (rbIntegrate.IsChecked.GetValueOrDefault())
            {
                return SaveMode.INTEGRATE;
            }
            return SaveMode.CANCEL;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowResult = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.WindowResult = false;
            this.Close();
        }

        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter does not check btnOk.IsEnabled. If no mode is chosen, it still closes with
            // true and GetSaveMode returns CANCEL.
            if (e.Key == Key.Return)
            {
                this.WindowResult = true;
                this.Close();
            }
            else if (e.Key == Key.Escape)
            {
                this.WindowResult = false;
                this.Close();
            }
        }

        /// <summary>
        /// Compares sender against each of the three radio buttons, so one handler can serve all of
        /// them.
        /// </summary>
        private void rbDownload_Checked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            if (button != null)
            {
                // Nothing in this code disables OK again once any button has been checked.
                btnOk.IsEnabled = true;
                if (button == rbDownload)
                {
                    tbText.Text = Properties.Resources.msgDownload;
                }
                else if (button == rbUpload)
                {
                    tbText.Text = Properties.Resources.msgUpload;
                }
                else if (button == rbIntegrate)
                {
                    tbText.Text = Properties.Resources.msgIntegrate;
                }
            }
        }
    }
}
