/*
 * Asks for a new name in txtFileName and, when chkPass is ticked, an optional password. On load it
 * selects the name without its extension, so typing replaces only the base name. If SetTitle has
 * run first, it selects the whole text instead. Checking the name and closing are left to
 * RenameDialogViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using SecureBrowserUserControl;
using System.Collections.Generic;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public partial class RenameDialog : WindowBase
    {
        /// <summary>
        /// Set only by SetTitle, so a custom title changes the selection only if SetTitle is called
        /// before the window loads.
        /// </summary>
        private bool isChangeTitle = false;

        public RenameDialog()
        {
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtFileName.Text))
            {
                if (isChangeTitle)
                {
                    this.txtFileName.SelectAll();
                    return;
                }
                // For "report.tar.gz" the last dot is at index 10, so Select(0, 10) selects
                // "report.tar". For ".bashrc" pos is 0 and nothing is selected.
                int pos = txtFileName.Text.LastIndexOf(".");

                if (pos >= 0)
                {
                    
                    this.txtFileName.Select(0, pos);
                }
                else
                {
                    this.txtFileName.SelectAll();
                }
            }

         

        }

        // The buttons and keys go to the view model, which checks the name and closes the dialog.
        private void OkClick(object sender, RoutedEventArgs e) => (DataContext as RenameDialogViewModel)?.OkClick(sender, e);

        private void CancelClick(object sender, RoutedEventArgs e) => (DataContext as RenameDialogViewModel)?.CancelClick(sender, e);

        private void WindowBase_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) => (DataContext as RenameDialogViewModel)?.KeyDown(sender, e);

        public void SetItemLabel(string label)
        {
            // A null, empty or whitespace label is ignored, and the label keeps its existing
            // content.
            if (!string.IsNullOrWhiteSpace(label))
            {
                lblItemLabel.Content = label;
            }
        }


        public void SetTitle(string label)
        {
            if (!string.IsNullOrWhiteSpace(label))
            {
                this.Title = label;
                isChangeTitle = true;
            }
        }

        public string GetPassword()
        {
            // An unchecked or indeterminate (null) chkPass returns an empty string, whatever was
            // typed in psPass.
            if (!chkPass.IsChecked.GetValueOrDefault())
            {
                return "";
            }
            return psPass.Password;
        }
    }
}
