/*
 * Shows date and time formats grouped by country, loaded from a JSON resource, and writes the
 * chosen format into the delegate's cellFormat. The first list shows country names, translated
 * where a resource id is known. Picking a country swaps the second list to that country's formats,
 * and picking a format calls updateFormat_Changed. On opening, setInitialValues selects the first
 * country and format that exactly match the current cell format. FormatToUserFriendlyTextConverter
 * trims a format string for display by dropping a leading bracketed part and a trailing ";@". As
 * with the other format dialogs, the window closes when deactivated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SOControlUI
{
    /// <summary>
    /// Interaction logic for EditNumberFormatDateTime.xaml
    /// </summary>
    public partial class EditNumberFormatDateTime : Window
    {
        private DateTimeRoot dtItems;
        /// <summary>
        /// countries holds the JSON keys and countries_localized the displayed names, at the same
        /// indices, so a first-list index maps back to a key.
        /// </summary>
        private List<string> countries;
        private List<string> countries_localized;
        /// <summary>
        /// The format list of the country now shown, taken from dtItems.formats; secondListBox
        /// indices refer to it.
        /// </summary>
        private List<string> formats;
        /// <summary>
        /// Shape of the JSON data: formats maps each name in countries to its list of format
        /// strings.
        /// </summary>
        public class DateTimeRoot
        {
            public List<string> countries { get; set; }
            public Dictionary<string, List<string>> formats { get; set; }
        }
        /// <summary>
        /// Country names whose display text comes from the resource module; an id of 0 or a missing
        /// name keeps the JSON name.
        /// </summary>
        private static readonly Dictionary<string, int> country2resid = new Dictionary<string, int>
        {
            {"ISO", 0}, {"United Kingdom", 808}, {"United States", 809}, {"Local" , 1002}, 
            {"Australia", 604}, {"Canada", 609}, {"China", 623}, {"India", 687}, 
            {"Japan", 695}, {"Korea", 697}, {"New Zealand", 712}, {"Singapore", 779},
            {"South Africa", 782}
        };

        private static ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
        private DelegateOffice _dgt;
        private bool _isClosing;

        public EditNumberFormatDateTime(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;
            InitializeComponent();
            populateDialog();
        }
        private void setInitialValues()
        {
            string format = _dgt.cellFormat;
            // Countries are searched in JSON order and the first exact match wins, so a format
            // listed under two countries selects the earlier one.
            for (int k = 0; k < countries.Count; k++)
            {   // obtain all formats
                string country = countries[k];
                List<string> items;
                if (dtItems.formats.TryGetValue(country, out items))
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].Equals(format))
                        {
                            formats = items;
                            firstListBox.SelectedIndex = k;
                            secondListBox.SelectedIndex = i;
                            return;
                        }
                    }
                }
            }
            // No match leaves both lists unselected and shows the first country's formats.
            formats = dtItems.formats[countries[0]];
        }
        private void updateFormat_Changed()
        {
            int formatIndex = secondListBox.SelectedIndex;
            // -1 when the format list has no selection, for instance just after its items were
            // replaced.
            if (formatIndex < 0)
                return;
            string format = formats[formatIndex];
            if (!format.Equals(_dgt.cellFormat))
            {
                _dgt.cellFormat = format;
            }
        }
        private void scrollIntoViews()
        {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);
            if (secondListBox.SelectedIndex >= 0)
                secondListBox.ScrollIntoView(secondListBox.Items[secondListBox.SelectedIndex]);
        }

        private void loadData()
        {
            Stream jsonStream = new MemoryStream(Properties.Resources.date_time);
            // UseSimpleDictionaryFormat reads a JSON object as a dictionary keyed by its property
            // names, which is how formats is stored.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(DateTimeRoot),
                new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true});
            dtItems = (DateTimeRoot)jsonSerializer.ReadObject(jsonStream);
            if (dtItems == null)
                return;
            // "ISO", "United Kingdom", 
            List<string> countries_in_locale = dtItems.countries;
            countries = new List<string>(countries_in_locale.Count);
            countries_localized = new List<string>(countries_in_locale.Count);
            for (int x = 0; x < countries_in_locale.Count; x++)
            {
                string locale_external = countries_in_locale[x];
                countries.Add(locale_external);
                int ret_res_id;
                string country_localized = locale_external;
                // The name is translated only when it has a nonzero resource id.
                if (country2resid.TryGetValue(locale_external, out ret_res_id) && (ret_res_id != 0))
                    country_localized = _rscHandle.GetStringResource((uint)ret_res_id);
                countries_localized.Add(country_localized);
            }
        }
        private void populateDialog()
        {
            loadData();
            setInitialValues();
            firstListBox.ItemsSource = countries_localized;
            secondListBox.ItemsSource = formats;
            scrollIntoViews();
        }
        private void firstListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (firstListBox.SelectedIndex < 0)
                return;
            string key_locale = countries[firstListBox.SelectedIndex];
            // The lookup uses the untranslated key at the same index as the displayed name.
            formats = dtItems.formats[key_locale];
            secondListBox.ItemsSource = formats;
            updateFormat_Changed();
        }

        private void secondListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateFormat_Changed();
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

    public class FormatToUserFriendlyTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            string format = (string)value;
            // Example: "[Red]hh:mm" becomes "hh:mm", while "[h]:mm:ss" is kept whole because "[h]"
            // is at position 0.
            int index = format.LastIndexOf("]");
            if (index >= 0 && format.IndexOf("[h]") != 0) // [h]h:mm:ss , [h]:mm:ss, [m]:ss
                format = format.Substring(index + 1);
            // Example: "yyyy-mm-dd;@" becomes "yyyy-mm-dd".
            index = format.IndexOf(";@"); // yyyy-mm-dd;@
            if (index >= 0)
                format = format.Substring(0, index);
            return format;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way, for display only.
            throw new NotSupportedException();
        }
    }
}
