/*
 * Builds a number format from three parts and writes it into the delegate's cellFormat. The second
 * list chooses the decimal places. The first list chooses how negatives look, through a template
 * whose "DEC" placeholder is replaced by the number part. Two check options add a "#,##" thousands
 * prefix and an "E+00" scientific suffix. setInitialValues takes the current cell format apart the
 * same way to restore the selections, and every list or option change recomposes the string in
 * updateFormat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SOControlUI
{
    /// <summary>
    /// Interaction logic for EditNumberFormatNumber.xaml
    /// </summary>
    public partial class EditNumberFormatNumber : Window
    {
        private static ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
        /// <summary>
        /// Each template has DEC in one or both sections; for example "DEC;[Red]\\-DEC" with "0.00"
        /// gives the positive section 0.00 and the negative section [Red]\-0.00.
        /// </summary>
        private static readonly List<NumberItem> leftListItems = new List<NumberItem>
        {
            new NumberItem("-1234.10", "DEC", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("1234.10", "DEC;[Red]DEC", System.Windows.Media.Color.FromRgb(255,0,0)),
            new NumberItem("-1234.10", "DEC;[Red]\\-DEC", System.Windows.Media.Color.FromRgb(255,0,0)),
            new NumberItem("(1234.10)", "DEC_);(DEC)", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("(1234.10)", "DEC_);[Red](DEC)", System.Windows.Media.Color.FromRgb(255,0,0)),
        };
        /// <summary>
        /// Entry x gives x decimal places, from "0" up to ten zeros after the point.
        /// </summary>
        private static readonly List<NumberItem> rightListItems = new List<NumberItem>
        {
            new NumberItem("0", "0", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.1", "0.0", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.12", "0.00", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.123", "0.000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.1234", "0.0000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.12345", "0.00000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.123456", "0.000000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.1234567", "0.0000000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.12345678", "0.00000000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.123456789", "0.000000000", System.Windows.Media.Color.FromRgb(0,0,0)),
            new NumberItem("0.1234567890", "0.0000000000", System.Windows.Media.Color.FromRgb(0,0,0)),
        };
        private DelegateOffice _dgt;
        private bool _isClosing;

        public EditNumberFormatNumber(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;
            InitializeComponent();
            populateDialog();
        }
        
        private void setInitialValues()
        {   // thousadSep + leftFormat + rightFormat + minusFormat
            string format = _dgt.cellFormat;
            // Each marker is checked, then removed everywhere, so the rest can be matched against
            // the list pairs.
            firstOption.IsChecked = format.Contains("#,##");
            format = format.Replace("#,##", "");
            secondOption.IsChecked = format.Contains("E+00");
            format = format.Replace("E+00", "");
            // Tries every pair of list entries and selects the first whose composed format equals
            // the remainder; no match leaves both lists unselected.
            for (int x = 0; x < rightListItems.Count; x++)
            {
                NumberItem right = rightListItems[x];
                for (int y = 0; y < leftListItems.Count; y++)
                {
                    NumberItem left = leftListItems[y];
                    // Example: "#,##0.00;[Red]\-#,##0.00" checks the thousands option, leaves
                    // "0.00;[Red]\-0.00", and matches left entry 2 with right entry 2.
                    if (left.ItemFormat.Replace("DEC", right.ItemFormat).Equals(format)) // DEC !=dec
                    {
                        firstListBox.SelectedIndex = y;
                        secondListBox.SelectedIndex = x;
                        return;
                    }
                }
            }
        }
        private void updateFormat()
        {   // thousadSep + leftFormat + rightFormat + minusFormat
            int idxLeft = firstListBox.SelectedIndex;
            int idxRight = secondListBox.SelectedIndex;
            // Both halves are needed; with only one list selected nothing is written.
            if (idxLeft < 0)
                return;
            if (idxRight < 0)
                return;
            string right = rightListItems[idxRight].ItemFormat;
            // Example: right "0.0" with thousands checked gives "#,##0.0"; with template
            // "DEC_);(DEC)" the result is "#,##0.0_);(#,##0.0)".
            if (firstOption.IsChecked == true)
                right = "#,##" + right;
            if (secondOption.IsChecked == true)
                right += "E+00";
            NumberItem left = leftListItems[idxLeft];
            string format = left.ItemFormat.Replace("DEC", right);
            if (!format.Equals(_dgt.cellFormat))
            {
                _dgt.cellFormat = format;
            }
        }
        private void populateDialog()
        {   // column
            thousandDesc.Text = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_thousand_separator);
            scienttificDesc.Text = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_scientific);
            // double update
            firstListBox.ItemsSource = leftListItems;
            secondListBox.ItemsSource = rightListItems;
            // set selection
            setInitialValues();
        }

        private void firstListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselections and non-item changes are ignored.
            if (e.AddedItems.Count == 0 || !(e.AddedItems[0] is NumberItem))
                return;
            updateFormat();
        }
        private void secondListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0 || !(e.AddedItems[0] is NumberItem))
                return;
            updateFormat();
        }

        private void firstOption_Click(object sender, RoutedEventArgs e)
        {
            // Ticking or clearing an option recomposes the format from the current selections.
            updateFormat();
        }

        private void secondOption_Click(object sender, RoutedEventArgs e)
        {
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

            if (!_isClosing)
                this.Close();
        }
    }
}
