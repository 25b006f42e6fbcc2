/*
 * Code-behind for a WPF settings dialog: it loads the XAML, marks the title in global trace mode,
 * reads and writes the scale-out checkbox, and passes each button, key and closing event wired in
 * XAML to a SettingDialogViewModel held in DataContext. DataContext must hold that view model
 * before the user acts, or those events are dropped.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfCommonLib;
using System.Windows.Markup;

namespace FenvaNia
{
    /// <summary>
    /// settingdialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SSBProSettingDialog : WindowBase
    {
        /// <summary>
        /// Shared settings object fetched through GetInstance when the dialog is built; only
        /// IsTraceMode is read here.
        /// </summary>
        WpfCommonLib.GrobalSettingInfo GrobalInfo = WpfCommonLib.GrobalSettingInfo.GetInstance();

        public SSBProSettingDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the suffix is added to any title the XAML sets
            // instead of being overwritten by it.
            if (GrobalInfo.IsTraceMode)
            {
                Title += " (Debug)";
            }
        }

        public bool GetIgnoreScaleout()
        {
            // IsChecked is nullable, so an indeterminate (null) state counts as false.
            if (chkScaleout.IsChecked.GetValueOrDefault())
            { return (true); }
            else
            { return (false); }
        }

        public void SetIgnoreScaleout(bool isChecked)
        {
            chkScaleout.IsChecked = isChecked;
        }

        #region ビューモデルのイベントハンドラへの中継（XAMLから）

        /// <summary>
        /// Re-read on each access; if DataContext is null or another type, the cast yields null and
        /// the ?. calls below do nothing.
        /// </summary>
        private SettingDialogViewModel ViewModel => DataContext as SettingDialogViewModel;

        private void OkClick(object sender, RoutedEventArgs e) => ViewModel?.OkClick(sender, e);
        private void CancelClick(object sender, RoutedEventArgs e) => ViewModel?.CancelClick(sender, e);
        private void ClientAuthClearClick(object sender, RoutedEventArgs e) => ViewModel?.ClientAuthClearClick(sender, e);
        private void CompatiClick(object sender, RoutedEventArgs e) => ViewModel?.CompatiClick(sender, e);
        private void ServerAddClick(object sender, RoutedEventArgs e) => ViewModel?.ServerAddClick(sender, e);
        private void ServerEditClick(object sender, RoutedEventArgs e) => ViewModel?.ServerEditClick(sender, e);
        private void ServerDelClick(object sender, RoutedEventArgs e) => ViewModel?.ServerDelClick(sender, e);
        private void DelHistoryClick(object sender, RoutedEventArgs e) => ViewModel?.DelHistoryClick(sender, e);
        private void VersionInfoClick(object sender, RoutedEventArgs e) => ViewModel?.VersionInfoClick(sender, e);
        private void LibraryClick(object sender, RoutedEventArgs e) => ViewModel?.LibraryClick(sender, e);
        private void MakeInfoClick(object sender, RoutedEventArgs e) => ViewModel?.MakeInfoClick(sender, e);
        private void ExportClick(object sender, RoutedEventArgs e) => ViewModel?.ExportClick(sender, e);
        private void SettingKeyDown(object sender, System.Windows.Input.KeyEventArgs e) => ViewModel?.SettingKeyDown(sender, e);
        /// <summary>
        /// The view model receives the CancelEventArgs, so setting Cancel there keeps the dialog
        /// open.
        /// </summary>
        private void DialogClosing(object sender, System.ComponentModel.CancelEventArgs e) => ViewModel?.DialogClosing(sender, e);

        #endregion
    }
}
