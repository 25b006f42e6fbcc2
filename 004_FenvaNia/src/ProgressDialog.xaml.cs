/*
 * Progress window that takes its cancel button caption from the resource strings and, once loaded,
 * supplies a default loading image only when no icon source was set beforehand.
 */
using System.Windows;
using System.Windows.Media;

namespace FenvaNia
{
    /// <summary>
    /// ProgressDialog.xaml 
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            InitializeComponent();

            // メッセージリソースの反映
            btnCancel.Content = Properties.Resources.dlgCancelBtn;
        }

        /// <summary>
        /// ロード後のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An icon source assigned before Loaded fires is kept, and only an empty image gets
            // the packaged loading image.
            if (imgIcon.Source == null)
            {
                var image = new ImageSourceConverter().ConvertFrom(
                    $"pack://application:,,,/{"Resources/loading.gif"}") as ImageSource;
                imgIcon.Source = image;
            }
        }
    }
}
