/*
 * Lets the user tick which kinds of data to delete (history, cookies, proxy authentication), then
 * closes with WindowResult true or false. Enter and the OK button confirm, and Escape and Cancel
 * decline. The three read-only properties expose the checkbox states so the caller can tell what
 * was chosen.
 */
using System.Windows.Controls;
using System.Windows.Input;
using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// 削除するデータを選択するウィンドウ
    /// </summary>
    public partial class SelectDeleteDataWindow : WindowBase
    {
        public SelectDeleteDataWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// キー操作のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private new void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            // The new modifier hides the base class handler of the same name, and keys other than
            // Return and Escape fall through the switch and leave the window open.
            switch (e.Key)
            {
                case Key.Return:
                    // WindowResult is set before Close so the result is already in place while the
                    // window closes.
                    WindowResult = true;
                    Close();
                    break;
                case Key.Escape:
                    WindowResult = false;
                    Close();
                    break;
            }
        }

        /// <summary>
        /// OKボタン押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowResult = true;
            Close();
        }

        /// <summary>
        /// Cancelボタン押下時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowResult = false;
            Close();
        }

        public bool DeleteHistoryChecked
        {
            // An indeterminate (null) checkbox state counts as unchecked, and the same holds for
            // the two properties below.
            get { return chkHistory.IsChecked.GetValueOrDefault(); }
        }

        public bool DeleteCookieChecked
        {
            get { return chkCookie.IsChecked.GetValueOrDefault(); }
        }

        public bool DeleteProxyAuthChecked
        {
            get { return chkProxyAuth.IsChecked.GetValueOrDefault(); }
        }
    }
}
