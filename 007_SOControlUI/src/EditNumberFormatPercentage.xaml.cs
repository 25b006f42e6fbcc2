/*
 * Shows a fixed list of percentage number formats, pre-selects the one equal to the delegate's
 * current cellFormat and writes each new selection straight back to cellFormat. The constructor
 * builds the window, then populateDialog binds the static list, selects the match and scrolls to
 * it. After that, every SelectionChanged runs updateFormat. The window also closes itself when it
 * loses activation, and _isClosing keeps that from calling Close a second time once closing has
 * begun.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace SOControlUI
{
    //
    // Code behind for Edit Number Format > Percentage
    //--------------------------------------------------
    public partial class EditNumberFormatPercentage : Window
    {
        /// <summary>
        /// InitializeComponent has to run before populateDialog, because firstListBox is only
        /// assigned once the generated component code has built the window.
        /// </summary>
        public EditNumberFormatPercentage(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;

            InitializeComponent();
            populateDialog();
        }

        #region Private
        private void setInitialValues()
        {
            string format = _dgt.cellFormat;

            // Find the format, and pre-select it
            //--------------------------------------
            int i = theFormats.FindIndex(delegate (PercentItem item)
            {
                // Plain case-sensitive string comparison, so a null or unknown cellFormat matches
                // nothing and FindIndex returns -1.
                return item.ItemFormat.Equals(format);
            });

            // With no match the list is left unselected rather than showing a wrong format.
            if (i != -1)
                firstListBox.SelectedIndex = i;
        }

        // updateFormat() - If changes, will update the currently selected cell
        //--------------------------------------------------------------------
        private void updateFormat()
        {
            // -1 means nothing is selected, and returning here keeps that value from being used as
            // an index into theFormats.
            if (firstListBox.SelectedIndex < 0)
                return;

            // The list box index doubles as the index into theFormats, which holds because
            // theFormats is the ItemsSource.
            string selectedFormat = theFormats[firstListBox.SelectedIndex].ItemFormat;

            // Comparing first means that reselecting the format already in effect writes nothing
            // back to the delegate.
            if (!selectedFormat.Equals(_dgt.cellFormat))
                _dgt.cellFormat = selectedFormat;
        }

        private void scrollIntoViews()
        {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);
        }

        private void loadData()
        {
        }

        // populateDialog() - fill the list and pre-select the current format
        //--------------------------------------------------------------------
        private void populateDialog()
        {
            // ItemsSource is assigned before the initial selection, since a list box with no
            // items rejects any SelectedIndex. Scrolling comes last so there is a selected item
            // to scroll to.
            loadData();
            firstListBox.ItemsSource = theFormats;
            setInitialValues();
            scrollIntoViews();
        }
        #endregion


        #region Class "PercentItem"
        //-------------------------------------------------------------------
        // Class "PercentItem" - Pair : item description , value 
        //-------------------------------------------------------------------
        public class PercentItem
        {
            public PercentItem(string desc, string format)
            {
                ItemDesc = desc;
                ItemFormat = format;
            }

            // These will be the source of our DataBinding
            //---------------------------------------------
            public string ItemDesc { get; set; }
            /// <summary>
            /// ItemFormat is the format string handed to cellFormat, and ItemDesc is a sample of
            /// how it renders; for example "0.00%" is described as "0.12%".
            /// </summary>
            public string ItemFormat { get; set; }
        }
        #endregion


        #region Member Variables
        //
        // Private Members
        //------------------
        private DelegateOffice _dgt;
        /// <summary>
        /// Becomes true once OnClosing runs and is never reset, so OnDeactivated can tell an
        /// ordinary loss of focus from deactivation during closing.
        /// </summary>
        private bool _isClosing;

        // Percentage Items
        //-----------------------------------------------------
        private static readonly List<PercentItem> theFormats = new List<PercentItem>
        {
            new PercentItem("0%"          , "0%"),
            new PercentItem("0.1%"        , "0.0%"),
            new PercentItem("0.12%"       , "0.00%"),
            new PercentItem("0.123%"      , "0.000%"),
            new PercentItem("0.1234%"     , "0.0000%"),
            new PercentItem("0.12345%"    , "0.00000%"),
            new PercentItem("0.123456%"   , "0.000000%"),
            new PercentItem("0.1234567%"  , "0.0000000%"),
            new PercentItem("0.12345678%" , "0.00000000%"),
            new PercentItem("0.123456789%" , "0.000000000%"),
            new PercentItem("0.1234567890%" , "0.0000000000%")
        };
        #endregion


        #region Overrides
        //
        // Overrides --
        //-------------

        // Closing
        //---------
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Set right after base.OnClosing so the flag is already true when the window
            // deactivates on its way out.
            _isClosing = true;
        }

        // Deactivating
        //--------------
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // Clicking elsewhere dismisses the dialog like a popup; skipping Close while already
            // closing avoids calling Close on a closing window, which WPF rejects.
            if (!_isClosing)
                Close();
        }
        #endregion

        #region Event Handlers
        private void firstListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change goes through updateFormat, so the cell format changes as soon
            // as the selection does.
            updateFormat();
        }
        #endregion
    }
}
