/*
 * Offers nine fixed fraction formats and writes the chosen one into the delegate's cellFormat.
 * loadData builds the displayed descriptions, mostly from the resource module. setInitialValues
 * selects the entry whose format exactly equals the current cell format. Each later selection
 * change writes that entry's format through updateFormat. The window closes itself when it loses
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SOControlUI
{
    /// <summary>
    /// Interaction logic for EditNumberFormatFraction.xaml
    /// </summary>
    public partial class EditNumberFormatFraction : Window
    {
        /// <summary>
        /// Defining dialog ItemSource. First = desc, Second = format
        /// </summary>
        public class FractionItem
        {
            /// <summary>
            /// A res_id of 0 makes loadData show desc; any other value is looked up in the resource
            /// module.
            /// </summary>
            public FractionItem(string desc, string format, int res_id) 
            { 
                ItemDesc = desc; ItemFormat = format; ItemDescResId = res_id;
            }
            public string ItemDesc { get; set; }
            public string ItemFormat { get; set; }
            public int ItemDescResId { get; set; }
        }
        private static ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
        /// <summary>
        /// List index i in the dialog is entry i here, since desc_localized is built in this order.
        /// </summary>
        private static readonly List<FractionItem> theFormats = new List<FractionItem>
        {
            new FractionItem("Up to One digit", "# ?/?", 1003),
            new FractionItem("Up to two digits", "# ??/??", 1005),
            new FractionItem("Up to three digits", "#\\ ???/???", 1004),
            new FractionItem("As Halves", "#\\ ?/2", 996),
            new FractionItem("As Quarters", "#\\ ?/4", 998), 
            new FractionItem("As Eighths", "#\\ ?/8", 995), 
            new FractionItem("As Sixteenths", "#\\ ?/16", 999),
            new FractionItem("As Tenths", "#\\ ?/10", 1000), 
            new FractionItem("As Hundredths", "#\\ ?/100", 997),
        };
        private DelegateOffice _dgt;
        private bool _isClosing;
        /// <summary>
        /// Unlike the custom-format dialog, this list belongs to each instance and is rebuilt every
        /// time the dialog opens.
        /// </summary>
        private List<string> desc_localized;

        public EditNumberFormatFraction(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;
            InitializeComponent();
            populateDialog();
        }

        private void setInitialValues()
        {
            String format = _dgt.cellFormat;
            // A cell format that matches none of the nine entries leaves the list unselected, and
            // nothing is written until the user picks one.
            int index = theFormats.FindIndex(
                item => item.ItemFormat.Equals(format)
                );
            if (index != -1)
            {
                firstListBox.SelectedIndex = index;
            }
        }
        private void updateFormat()
        {
            int idxLeft = firstListBox.SelectedIndex;
            if (idxLeft < 0)
                return;
            // The format comes straight from theFormats, so what is written never depends on the
            // translated text.
            string format = theFormats[idxLeft].ItemFormat;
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
        private void loadData()
        {
            desc_localized = new List<string>(theFormats.Count);
            for (int x = 0; x < theFormats.Count; x++)
            {
                string txt;
                int res_id = theFormats[x].ItemDescResId;
                if (res_id != 0)
                    txt = _rscHandle.GetStringResource((uint)res_id);
                else
                    txt = theFormats[x].ItemDesc;
                desc_localized.Add(txt);
            }
        }
        private void populateDialog()
        {
            loadData();
            // The selection is set after ItemsSource, since a list box with no items rejects any
            // SelectedIndex, and scrollIntoViews then shows it.
            firstListBox.ItemsSource = desc_localized;
            setInitialValues();
            scrollIntoViews();
        }
        private void firstListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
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

            // Focus moving away closes the dialog; the flag stops Close from being called during
            // an ongoing close.
            if (!_isClosing)
                this.Close();
        }
    }
}
