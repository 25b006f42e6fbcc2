/*
 * A popup that edits a cell's currency number format through DelegateOffice.cellFormat. The result
 * combines a currency format from the embedded JSON list with one of five negative-number
 * templates, in which every "DEC" is replaced by the currency format. On open, the current format
 * is parsed back into a currency entry, a template and the two-decimal flag. Any later change in
 * either list or the checkbox writes the rebuilt format immediately. The window closes when it
 * loses activation.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using SOComUtils;
using System.Text.RegularExpressions;

namespace SOControlUI {

    /// <summary>
    /// Interaction logic for EditNumberFormatCurrency.xaml
    /// </summary>
    public partial class EditNumberFormatCurrency : Window {

        private DelegateOffice _dgt;

        private bool _isClosing;
        private CurrencyRoot currItems;
        private List<string> cur_descriptions;
        private List<string> cur_formats;

        private static ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
        /// <summary>
        /// Each item holds the text to display, a template and a display colour. Templates with ";"
        /// use a second section for negatives, and "[Red]" colours that section. "_)" pads
        /// positives by the width of ")" so they line up with the parenthesised negatives.
        /// </summary>
        static readonly List<NumberItem> negRepListItems = new List<NumberItem>() {
            new NumberItem("-1234.10", "DEC", Color.FromRgb(0, 0, 0)),
            new NumberItem("1234.10", "DEC;[Red]DEC", Color.FromRgb(255,0,0)),
            new NumberItem("-1234.10", "DEC;[Red]\\-DEC", Color.FromRgb(255,0,0)),
            new NumberItem("(1234.10)", "DEC_);(DEC)", Color.FromRgb(0,0,0)),
            new NumberItem("(1234.10)", "DEC_);[Red](DEC)", Color.FromRgb(255,0,0))
        };

        public EditNumberFormatCurrency(DelegateOffice dgt) {
            _dgt = dgt;
            _isClosing = false;
            InitializeComponent();
            populateDialog();
        }

        private void setInitialValues() {
            var fullFormat = _dgt.cellFormat;
            // Only the positive section is kept, and a trailing "_)" is stripped. For example,
            // "F_);[Red](F)" becomes F, where F is the currency format. The decimals are then
            // reduced to "#,##0" for the lookup.
            var format = fullFormat.Split(';')[0];
            format = Regex.Replace(format, "_\\)$", string.Empty);
            var baseFormat = format.Replace("#,##0.00", "#,##0");

            var curIndex = cur_formats.FindIndex(item => (item.Equals(baseFormat)));
            if (curIndex != -1) {
                // Each template is rebuilt with the parsed section, decimals kept, and compared
                // with the full format. Template "DEC_);(DEC)" gives "F_);(F)". Both lists must
                // match, or nothing is preselected.
                var negIndex = negRepListItems.FindIndex(item => (item.ItemFormat.Replace("DEC", format).Equals(fullFormat)));
                if (negIndex != -1) {
                    firstListBox.SelectedIndex = curIndex;
                    secondListBox.SelectedIndex = negIndex;
                    twoPlacesChkBox.IsChecked = fullFormat.Contains("#,##0.00");
                }
            }
        }

        private void updateFormat() {
            if (firstListBox.SelectedIndex < 0)
                return;
            // A format is built only when both a currency and a negative style are chosen.
            if (secondListBox.SelectedIndex < 0)
                return;
            var currencyFormat = cur_formats[firstListBox.SelectedIndex];
            if (twoPlacesChkBox.IsChecked == true) {
                currencyFormat = currencyFormat.Replace("#,##0", "#,##0.00");
            }
            var negFormat = negRepListItems[secondListBox.SelectedIndex].ItemFormat;
            // For example, currency C with the box ticked, plus template index 3, gives
            // "C2_);(C2)", where C2 is C with "#,##0.00" in place of "#,##0".
            var finalString = negFormat.Replace("DEC", currencyFormat);

            if (!finalString.Equals(_dgt.cellFormat))
                _dgt.cellFormat = finalString;
        }

        private void scrollIntoViews() {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);
            if (secondListBox.SelectedIndex >= 0)
                secondListBox.ScrollIntoView(secondListBox.Items[secondListBox.SelectedIndex]);
        }
        private void loadData() {
            var stream = new MemoryStream(SOControlUI.Properties.Resources.currencies);
            var ser = new DataContractJsonSerializer(typeof(CurrencyRoot), new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
            currItems = (CurrencyRoot)ser.ReadObject(stream);
            if (currItems == null)
                return;
            var initlist = currItems.currencies;
            cur_descriptions = new List<string>(initlist.Count);
            cur_formats = new List<string>(initlist.Count);
            for (var m = 0; m < initlist.Count; m++) {

                var currItem = initlist[m];

                cur_descriptions.Add(currItem.description);
                cur_formats.Add(currItem.format);

            }
        }

        private void populateDialog() {
            twoPlacesDesc.Text = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_two_decimal_places);
            loadData();
            setInitialValues();
            firstListBox.ItemsSource = cur_descriptions;
            // The items are the NumberItem objects themselves, so the selected index lines up with
            // negRepListItems.
            secondListBox.ItemsSource = negRepListItems;
            scrollIntoViews();
        }

        private void firstListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            updateFormat();
        }

        private void secondListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            updateFormat();
        }

        private void twoPlacesChkBox_Click(object sender, System.Windows.RoutedEventArgs e) {
            updateFormat();
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            _isClosing = true;
        }
        protected override void OnDeactivated(EventArgs e) {
            base.OnDeactivated(e);
            if (!_isClosing)
                Close();
        }


        public class CurrencyItem {
            public String description { get; set; }
            public String token { get; set; }
            public string format { get; set; }
        }

        public class CurrencyRoot {
            public List<CurrencyItem> currencies { get; set; }
        }

    }
}
