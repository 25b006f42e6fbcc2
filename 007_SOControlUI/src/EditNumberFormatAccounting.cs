/*
 * A popup that edits the current cell's accounting number format through
 * DelegateOffice.cellFormat. On construction, it deserialises a JSON currency list from the
 * embedded resources into two index-aligned lists: descriptions shown in firstListBox, and format
 * strings. It then preselects the entry matching the cell's current format. After that, every list
 * or checkbox change rebuilds the format and writes it back at once. The window closes when it
 * loses activation.
 */
using System;
using System.IO;
using SOControlUI.Properties;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using SOComUtils;
using System.Windows.Controls;

namespace SOControlUI {
    /// <summary>
    /// Interaction logic for EditNumberFormatAccounting.xaml
    /// </summary>
    public partial class EditNumberFormatAccounting : Window {

        private DelegateOffice _dgt;

        private bool _isClosing;
        private CurrencyRoot currItems;
        private List<string> cur_descriptions;
        private List<string> cur_formats;

        private static ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");

        public EditNumberFormatAccounting(DelegateOffice dgt) {
            _dgt = dgt;
            _isClosing = false;
            InitializeComponent();
            populateDialog();
        }

        private void setInitialValues() {
            var format = _dgt.cellFormat;
            // Two-decimal formats are reduced to their base form so they can match the stored
            // formats. A format containing "#,##0.00" becomes the same string with "#,##0", and
            // the checkbox is then ticked.
            var baseFormat = format.Replace("#,##0.00", "#,##0");
            var curIndex = cur_formats.FindIndex(item => (item.Equals(baseFormat)));
            // With no match, nothing is selected, and updateFormat does nothing until the user
            // picks an entry.
            if (curIndex != -1) {
                firstListBox.SelectedIndex = curIndex;
                twoPlacesChkBox.IsChecked = format.Contains("#,##0.00");
            }
        }


        private void updateFormat() {
            if (firstListBox.SelectedIndex < 0)
                return;

            // firstListBox shows cur_descriptions, which is built in step with cur_formats, so the
            // selected index picks the matching format.
            var finalString = cur_formats[firstListBox.SelectedIndex];
            if (twoPlacesChkBox.IsChecked == true) {
                // Replace changes every occurrence of "#,##0" in the format, not only the first.
                finalString = finalString.Replace("#,##0", "#,##0.00");
            }

            // The write only happens when the format actually differs from the cell's current one.
            if (!finalString.Equals(_dgt.cellFormat))
                _dgt.cellFormat = finalString;
        }

        private void scrollIntoViews() {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);

        }
        private void loadData() {
            // The currencies resource holds JSON bytes with a "currencies" array, whose item
            // fields map onto CurrencyItem by name.
            var stream = new MemoryStream(SOControlUI.Properties.Resources.currencies);
            var ser = new DataContractJsonSerializer(typeof(CurrencyRoot), new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
            currItems = (CurrencyRoot)ser.ReadObject(stream);
            // If deserialisation yields null, both lists are left unset.
            if (currItems == null)
                return;
            var initlist = currItems.currencies;
            cur_descriptions = new List<string>(initlist.Count);
            cur_formats = new List<string>(initlist.Count);
            // The two lists are filled in the same order, so index m refers to the same currency
            // in both.
            for (var m = 0; m < initlist.Count; m++) {

                var currItem = initlist[m];

                cur_descriptions.Add(currItem.description);
                cur_formats.Add(currItem.format);

            }
        }

        private void populateDialog() {
            twoPlacesDesc.Text = _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_two_decimal_places);
            // loadData must run before setInitialValues, because the initial match searches
            // cur_formats.
            loadData();
            setInitialValues();
            firstListBox.ItemsSource = cur_descriptions;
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


        /// <summary>
        /// Property names are lower-case to match the JSON keys read by DataContractJsonSerializer.
        /// </summary>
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
