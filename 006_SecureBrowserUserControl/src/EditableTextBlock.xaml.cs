/*
 * Shows a text that can be switched into an inline editor and back, committing or reverting the
 * edit. IsInEditMode drives everything: its change callback saves the current Text when editing
 * starts and puts the saved text back if editing ends with an empty Text. The TextBox handlers end
 * editing on Return or lost focus, which keeps the typed text, and on Escape, which restores the
 * saved text. IsEditable gates edit mode, and TextFormat with FormattedText gives a formatted view
 * of Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// EditableTextBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
          "Text",
          typeof(string),
          typeof(EditableTextBlock),
          new PropertyMetadata(""));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
          "IsEditable",
          typeof(bool),
          typeof(EditableTextBlock),
          new PropertyMetadata(true));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
          "IsInEditMode",
          typeof(bool),
          typeof(EditableTextBlock),
          new PropertyMetadata(false, OnIsInEditModeChanged));

        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register(
          "TextFormat", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));

        public string oldText;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsInEditMode
        {
            get
            {
                // Reads false whenever IsEditable is false, even if the stored value is still
                // true.
                return IsEditable && (bool)GetValue(IsInEditModeProperty);
            }
            set
            {
                // The guard applies only through this wrapper; bindings and XAML call SetValue
                // directly and bypass it.
                if (IsEditable)
                {
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }

        private static void OnIsInEditModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock etb = obj as EditableTextBlock;
            if (etb != null)
            {
                if ((bool)e.NewValue)
                {
                    // This snapshot is the value that Escape and the empty-text rule fall back to.
                    etb.oldText = etb.Text;
                }
                else
                {
                    // Example: oldText "Home", the user clears the box and presses Return, so Text
                    // is put back to "Home" rather than left empty.
                    if (string.IsNullOrEmpty(etb.Text))
                        etb.Text = etb.oldText;
                }
            }
        }

        /// <summary>
        /// 文字列書式設定
        /// </summary>
        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // An empty format would make FormattedText always empty, so it falls back to
                // "{0}", the same as the default metadata.
                if (value == "")
                {
                    value = "{0}";
                }
                SetValue(TextFormatProperty, value);
            }
        }

        public string FormattedText
        {
            get
            {
                // Example: TextFormat "[{0}]" and Text "abc" give "[abc]"; a format that names {1}
                // throws FormatException, since only one argument is passed.
                return string.Format(TextFormat, Text);
            }
        }

        public EditableTextBlock()
        {
            this.InitializeComponent();
            Focusable = true;
            // Focusable lets the control itself take keyboard focus, and a null FocusVisualStyle
            // hides the dotted focus rectangle.
            FocusVisualStyle = null;
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.Focus();
            // Selecting everything when the editor appears lets the first keystroke replace the
            // old text.
            tb.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
             // Leaving the box commits the typed text, as Return does.
             IsInEditMode = false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Edit mode ends first, so the change callback runs on the edited text, and then
                // Text is overwritten with the snapshot, discarding the edit.
                IsInEditMode = false;
                Text = oldText;
                e.Handled = true;
            }
        }
    }
}
