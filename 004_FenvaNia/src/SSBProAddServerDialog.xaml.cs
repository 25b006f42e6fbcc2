/*
 * Code-behind for a dialog that adds a server: it forwards button clicks and key presses to the
 * view model in its data context, and it moves keyboard focus when that view model asks. Focus
 * starts on the alias box at load, and later focus requests choose alias, name or port by index.
 */
using SecureBrowserUserControl;
using System.Windows;
using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// Interaction logic for SSBProAddServerDialog.xaml
    /// </summary>
    public partial class SSBProAddServerDialog : WindowBase
    {
        public SSBProAddServerDialog()
        {
            InitializeComponent();
        }

        private void WindowBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes only when the new data context can raise focus requests, and does so on
            // every such data context change.
            if (e.NewValue is IRequestControlFocusViewModel viewModel)
            {
                viewModel.RequestControlFocus += SSBProAddServerDialog_RequestControlFocus;
            }
        }

        private void SSBProAddServerDialog_RequestControlFocus(object sender, RequestControlFocusEventArgs e)
        {
            // Index 0 maps to alias, 1 to name and 2 to port, and any other index leaves focus
            // where it is.
            if (e.Index == 0)
                txtAlias.Focus();
            else if (e.Index == 1)
                txtName.Focus();
            else if (e.Index == 2)
                txtPort.Focus();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtAlias.Focus();
        }

        /// <summary>
        /// This is null when the data context has another type, so the ?. forwarding handlers below
        /// then do nothing.
        /// </summary>
        private SSBProAddServerWindowViewModel ViewModel => DataContext as SSBProAddServerWindowViewModel;

        private void OkClick(object sender, RoutedEventArgs e) => ViewModel?.OkClick(sender, e);
        private void CancelClick(object sender, RoutedEventArgs e) => ViewModel?.CancelClick(sender, e);
        private void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e) => ViewModel?.WindowKeyDown(sender, e);
    }
}
