/*
 * Shows a message box with the system warning icon, where only OK sets WindowResult to true before
 * closing.
 */
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// チェック付きメッセージボックスクラス
    /// </summary>
    public partial class CheckMessageBox : WindowBase
    {
        #region コントロールイベント

        /// <summary>
        /// 初期化します。
        /// </summary>
        public CheckMessageBox()
        {
            InitializeComponent();
            Icon warningIcon = SystemIcons.Warning;
            // Converts the system warning icon's handle into a WPF image source at its native
            // size; the Icon object is disposed once the bitmap source is built.
            imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(warningIcon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            warningIcon.Dispose();
        }

        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel closes without touching WindowResult, so it keeps whatever value it already
            // had.
            this.Close();
        }

        #endregion
    }
}
