/*
 * Code-behind for a bookmark dialog: it selects any prefilled title once the window loads and
 * passes OK and Cancel clicks to the view model when that model is the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// AddBookmarkDialog.xaml について
    /// </summary>
    public partial class AddBookmarkDialog : WindowBase
    {
        public AddBookmarkDialog()
        {
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting a prefilled title lets the first keystroke replace it, and an empty box is
            // left alone.
            if (!string.IsNullOrEmpty(txtTitle.Text)) txtTitle.SelectAll();
        }

        // The buttons go to the view model, which closes the dialog.
        private void OkClick(object sender, RoutedEventArgs e) => (DataContext as AddBookmarkDialogViewModel)?.OkClick(sender, e);

        /// <summary>
        /// If the DataContext is not this view model, the click does nothing.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e) => (DataContext as AddBookmarkDialogViewModel)?.CancelClick(sender, e);

        /// <summary>
        /// Reads the OK button's live enabled state, whatever set it.
        /// </summary>
        public bool GetOkButtonEnabled()
        {
            return btnOk.IsEnabled;
        }
    }
}
