/*
 * Lists the quick access items as checkboxes so the user can choose which ones are visible.
 * SetDefaultBookmarkItem builds one checkbox per item, showing its image and name, and puts it
 * both in the panel spQaList and in DefaultBookmarkVisibleList. The caller can then read each
 * box's IsChecked from that list. Each call appends boxes and never clears the ones already there.
 * The OK, Cancel and key handlers do nothing unless DataContext is a
 * QuickAccessVisibleSettingViewModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public partial class QuickAccessVisibleSettingDialog : WindowBase
    {
        /// <summary>
        /// Holds the same CheckBox instances that sit in spQaList, so a tick in the UI shows up
        /// here; each box's Tag is its item's Name, so a reader can match boxes back to items.
        /// </summary>
        public List<CheckBox> DefaultBookmarkVisibleList = new List<CheckBox>();
        public QuickAccessVisibleSettingDialog()
        {
            InitializeComponent();

        }

        // OK, Cancel and the Enter/Escape keys go to the view model, which closes the dialog.
        private void OkButtonClick(object sender, RoutedEventArgs e) => (DataContext as QuickAccessVisibleSettingViewModel)?.OkButtonClick(sender, e);

        private void CancelButtonClick(object sender, RoutedEventArgs e) => (DataContext as QuickAccessVisibleSettingViewModel)?.CancelButtonClick(sender, e);

        private void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e) => (DataContext as QuickAccessVisibleSettingViewModel)?.WindowKeyDown(sender, e);

        public void SetDefaultBookmarkItem(List<QuickAccessDataViewModel> list)
        {
            // An empty list adds nothing, and a null list throws when the foreach starts.
            foreach (var item in list)
            {
                // 20221208 画面左のお気に入り項目に表示・非表示テキストを表示します。
                var cb = new CheckBox()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    IsChecked = item.Visible,
                    Tag = item.Name,
                    Margin = new Thickness(0, 7, 0, 0),
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                // The box's content is a panel, not plain text, so the item name is set here as
                // its automation name for screen readers.
                AutomationProperties.SetName(cb, item.Name);

                DefaultBookmarkVisibleList.Add(cb);
                var tbp = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };
                // Neither the image nor the text can take focus, so the keyboard lands only on the
                // checkbox itself.
                var img = new Image()
                {
                    UseLayoutRounding = true,
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(2, 0, 0, 0),
                    Source = item.ImageData,
                    Focusable = false
                };
                // Names wider than 250 pixels are cut with an ellipsis, and the tooltip still
                // shows the full name.
                var tb = new TextBlock()
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    Text = item.Name,
                    ToolTip = item.Name,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 250,
                    Focusable = false
                };
                tbp.Children.Add(img);
                tbp.Children.Add(tb);
                cb.Content = tbp;


                spQaList.Children.Add(cb);

            }
        }
    }
}
