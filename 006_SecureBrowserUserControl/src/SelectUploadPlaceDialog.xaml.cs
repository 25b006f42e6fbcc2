/*
 * Asks the user where to upload, with a message set through SetNotifyMessage. OK or Enter closes
 * with WindowResult true, and Cancel or Escape closes with false. IsDownloadSelected then reports
 * whether rbDownload was chosen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SecureBrowserUserControl;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public partial class SelectUploadPlaceDialog : WindowBase
    {
        public bool IsDownloadSelected
        {
            get
            {
                // An indeterminate (null) rbDownload counts as not selected.
                if (!this.rbDownload.IsChecked.HasValue)
                {
                    return false;
                }
                return this.rbDownload.IsChecked.Value;
            }
        }

        public SelectUploadPlaceDialog()
        {
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.WindowResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.WindowResult = false;
            this.Close();
        }

        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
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
        /// Replaces txtMessage's text directly, so it can be called before the dialog is shown.
        /// </summary>
        public void SetNotifyMessage(string msg)
        {
            this.txtMessage.Text = msg;
        }
    }
}
