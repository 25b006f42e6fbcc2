/*
 * Offers a short list of built-in number formats plus any custom formats the user adds, and writes
 * the chosen format string into the delegate's cellFormat. The list contents live in two static
 * parallel lists, desc_localized for display and format_localized for the format strings. They are
 * filled once by loadData and extended by appendToArray, so custom entries stay available to later
 * dialogs in the same process. Selecting an entry calls updateFormat. An inline edit frame, driven
 * by the two option buttons and editOk_Click, adds a new entry or rewrites a custom one. The
 * window closes itself as soon as it loses activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SOControlUI
{
    /// <summary>
    /// Interaction logic for EditNumberFormatCustom.xaml
    /// </summary>
    public partial class EditNumberFormatCustom : Window
    {
        /// <summary>
        /// Defining dialog ItemSource. First = desc, Second = format
        /// </summary>
        public class CustomItem
        {
            /// <summary>
            /// A description resource id of 0 makes loadData fall back to desc; a nonzero id is
            /// looked up in the resource module instead.
            /// </summary>
            public CustomItem(string desc, string format, int des_rsc_id)
            {
                ItemDesc = desc; ItemFormat = format; ItemDescResId = des_rsc_id;
            }
            public string ItemDesc { get; set; }
            public string ItemFormat { get; set; }
            public int ItemDescResId { get; set; }
        }
        private static ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
        /// <summary>
        /// Entry i here matches entry i of desc_localized and format_localized, so any list index
        /// at or past theFormats.Count (5) is a custom entry.
        /// </summary>
        private static readonly List<CustomItem> theFormats = new List<CustomItem>
        {
            new CustomItem("General", "General", 679),
            new CustomItem("Number", "0", 680),
            new CustomItem("Currency", "[$£-809]#,##0", 675),
            new CustomItem("Date", "yyyy-mm-dd;@", 1001), // "YYYY-MM-DD"
            new CustomItem("Fraction", "# ?/?", 678),
        };

        private DelegateOffice _dgt;
        /// <summary>
        /// Set once closing starts, so OnDeactivated does not call Close on a window that is
        /// already closing.
        /// </summary>
        private bool _isClosing;

        public EditNumberFormatCustom(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;
            InitializeComponent();
            populateDialog();
        }

        private void setInitialValues()
        {
            string format = _dgt.cellFormat;
            // The cell format is matched against format strings, not descriptions, and only by
            // exact, case-sensitive equality.
            int index = format_localized.FindIndex(
                item => item.Equals(format)
                );
            if (index != -1)
            {
                firstListBox.SelectedIndex = index;
                // Only custom entries can be edited, so the edit option is enabled only for them.
                if (index >= theFormats.Count)
                {   // original list + custom
                    secondOption.IsEnabled = true;
                }
            }
            else // add a custom format
            {
                // A format not in the list becomes a custom entry whose description and format are
                // the same text; because the lists are static, it is still there when the dialog
                // is opened again.
                appendToArray(format);
                firstListBox.SelectedIndex = format_localized.Count - 1; // last added value
                secondOption.IsEnabled = true;
            }
        }
        /// <summary>
        /// Adds the value to both lists so they keep the same length and matching indices.
        /// </summary>
        private void appendToArray(string value)
        {
            desc_localized.Add(value);
            format_localized.Add(value);
        }
        /// <summary>
        /// Out-of-range indices are ignored; a valid one gets the same text as both description and
        /// format, as custom entries keep them equal.
        /// </summary>
        private void updateData(int index, string value)
        {
            if (index < 0)
                return;
            if (index >= desc_localized.Count)
                return;
            if (index >= format_localized.Count)
                return;
            desc_localized[index] = value;
            format_localized[index] = value;
        }
        private void updateFormat()
        {
            int index = firstListBox.SelectedIndex;
            if (index < 0)
                return;
            string format = format_localized[index];
            // The cell is written only when the format actually differs, so a repeated call with
            // the same selection changes nothing.
            if (!format.Equals(_dgt.cellFormat))
            {
                _dgt.cellFormat = format;
            }
        }
        private void scrollIntoViews()
        {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);
        }

        /// <summary>
        /// Static, shared by every instance of the dialog, and built only when still null.
        /// </summary>
        static List<string> desc_localized;
        static List<string> format_localized;
        private void loadData()
        {
            if (desc_localized == null)
            {
                desc_localized = new List<string>(theFormats.Count);
                for (int x = 0; x < theFormats.Count; x++)
                {
                    string txt;
                    int res_id = theFormats[x].ItemDescResId;
                    // A resource id of 0 keeps the built-in English description.
                    if (res_id != 0)
                        txt = _rscHandle.GetStringResource((uint)res_id);
                    else
                        txt = theFormats[x].ItemDesc;
                    desc_localized.Add(txt);
                }
            }
            if (format_localized == null)
            {
                format_localized = new List<string>(theFormats.Count);
                for (int x = 0; x < theFormats.Count; x++)
                {
                    string txt;
                    // Every branch takes ItemFormat as is, so format_localized starts as a copy of
                    // the built-in format strings.
                    if (theFormats[x].ItemDesc.Equals("Currency"))
                    {
                        txt = theFormats[x].ItemFormat;
                    }
                    else if (theFormats[x].ItemDesc.Equals("Date"))
                    {
                        txt = theFormats[x].ItemFormat;
                    }
                    else
                    {
                        txt = theFormats[x].ItemFormat;
                    }
                    format_localized.Add(txt);
                }
            }
        }
        private void populateDialog()
        {
            loadData();
            setInitialValues();
            thousandDesc.Text = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_create_new);
            scienttificDesc.Text = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_edit_function);

            firstListBox.ItemsSource = desc_localized;
            EditCancel.Content = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_cancel);
            EditOK.Content = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_OK);
        }

        private void firstListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateFormat();
            // With five built-ins, index 5 is the first custom entry, and only from there on is
            // editing allowed.
            secondOption.IsEnabled = (firstListBox.SelectedIndex >= theFormats.Count);
        }

        private void firstOption_Click(object sender, RoutedEventArgs e)
        {
            // -1 tells editOk_Click to add a new entry rather than replace one.
            editIndex = -1;
            editFormatFrame.Visibility = Visibility.Visible;
            EditFormat.Text = "";
            EditFormat.Focus();
        }
        private void secondOption_Click(object sender, RoutedEventArgs e)
        {
            // The edit box is prefilled with the entry's displayed text, which for a custom entry
            // equals its format, and the caret is put at its end.
            editIndex = firstListBox.SelectedIndex;
            editFormatFrame.Visibility = Visibility.Visible;
            EditFormat.Text = firstListBox.SelectedItem.ToString();
            EditFormat.Focus();
            EditFormat.CaretIndex = EditFormat.Text.Length;
        }

        private void editCancel_Click(object sender, RoutedEventArgs e)
        {
            editFormatFrame.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Index being edited, or -1 when adding; set by the option buttons and read by
        /// editOk_Click.
        /// </summary>
        int editIndex;
        private void editOk_Click(object sender, RoutedEventArgs e)
        {
            int selectIndex = editIndex;
            editFormatFrame.Visibility = Visibility.Hidden;
            string newFormat = EditFormat.Text;
            // An empty entry only hides the frame and changes nothing.
            if (newFormat.Equals(string.Empty))
                return;
            if (editIndex == -1) // new
            {
                int index = format_localized.FindIndex(
                    item => item.Equals(newFormat)
                    );
                // A format already in the list is not added again, and the selection stays as it
                // was.
                if (index != -1) // the new value is existed
                    return;
                appendToArray(newFormat);
                selectIndex = format_localized.Count - 1; // last added value
                secondOption.IsEnabled = true;
            }
            else // original or modified value
            {
                // Saving unchanged text returns without refreshing the list.
                if (desc_localized[editIndex].Equals(newFormat))
                    return; // the old value is not changed           
                updateData(editIndex, newFormat);
            }
            // The list is a plain List<string> with no change notifications, and assigning the
            // same instance again would not refresh the box, so it is cleared first; this also
            // drops the selection, which the next lines restore.
            firstListBox.ItemsSource = null;
            firstListBox.ItemsSource = desc_localized;
            firstListBox.SelectedIndex = selectIndex;
            scrollIntoViews();
            // Setting SelectedIndex may already have written the format through SelectionChanged;
            // the equality check in updateFormat keeps this call from writing it twice.
            updateFormat();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            _isClosing = true;
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // The dialog behaves like a popup that goes away when focus moves elsewhere; WPF does
            // not allow Close while the window is already closing, hence the flag.
            if (!_isClosing)
                this.Close();
        }
    }
}
