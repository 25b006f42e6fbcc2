/*
 * Small edit dialog whose close paths all go through one helper, giving DialogResult true for OK
 * or Enter, false for Cancel and null for Escape.
 */
using System.Windows;
using System.Windows.Input;

namespace FenvaNia
{
    /// <summary>
    /// Interaction logic for SimpleEditDialog.xaml
    /// </summary>
    public partial class SimpleEditDialog : Window
    {
        public SimpleEditDialog()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CloseDialog(true);
            }
            // Escape passes null while Cancel passes false, so the two ways out set different
            // DialogResult values.
            if (e.Key == Key.Escape)
            {
                CloseDialog(null);
            }
        }

        private void CloseDialog(bool? save)
        {
            // The dialog must be opened with ShowDialog, because WPF throws when DialogResult is
            // set on a window that was not shown modally.
            DialogResult = save;
            Close();
        }
    }
}
