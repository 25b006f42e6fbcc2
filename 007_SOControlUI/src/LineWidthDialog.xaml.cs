/*
 * Lets the user pick a line width in points from eleven fixed sizes and writes the chosen float to
 * the delegate's lineWidth. After InitializeComponent, populateDialog binds the static list,
 * selects the entry equal to the current width and scrolls to it. Every later selection change
 * runs updateFormat. Losing activation closes the window unless _isClosing shows it is already
 * closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace SOControlUI
{
    public partial class LineWidthDialog : Window
    {
        public LineWidthDialog(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;

            InitializeComponent();
            populateDialog();
        }

        #region Private
        private void setInitialValues()
        {
            float format = _dgt.lineWidth;

            // Find the format, and pre-select it
            //--------------------------------------
            int i = theFormats.FindIndex(delegate (LineWidthType item)
            {
                // Exact float comparison: every listed width is exactly representable, so a stored
                // 0.25f matches the first row, but a width such as 0.3 or 2 matches none and the
                // list stays unselected.
                return item.ItemFormat.Equals(format);
            });

            if (i != -1)
                firstListBox.SelectedIndex = i;
        }

        // updateFormat() - If changes, will update the current line width
        //--------------------------------------------------------------------
        private void updateFormat()
        {
            if (firstListBox.SelectedIndex < 0)
                return;

            // The selected row indexes theFormats directly because that list is the ItemsSource.
            float newFormat = theFormats[firstListBox.SelectedIndex].ItemFormat;

            // The value comes unchanged from the table, so exact inequality is enough to skip
            // writing a width that is already set.
            if (newFormat != _dgt.lineWidth)
                _dgt.lineWidth = newFormat;
        }

        private void scrollIntoViews()
        {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);
        }

        private void loadData()
        {
        }

        // populateDialog() - fill the list and pre-select the current line width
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

        #region Class "LineWidthType"
        //-------------------------------------------------------------------
        // Class "LineWidthType" - Pair : item description , value 
        //-------------------------------------------------------------------
        public class LineWidthType
        {
            public LineWidthType(string desc, float format)
            {
                ItemDesc = desc;
                ItemFormat = format;
            }

            // These will be the source of our DataBinding
            //---------------------------------------------
            public string ItemDesc { get; set; }
            /// <summary>
            /// Width in points given to lineWidth; ItemDesc is its label, for example 1.5f is
            /// labelled "1.5 pt".
            /// </summary>
            public float ItemFormat { get; set; }
        }
        #endregion

        #region Private Members
        private DelegateOffice _dgt;
        /// <summary>
        /// _isClosing goes true in OnClosing and stays true, so the deactivation that comes with
        /// closing does not call Close again.
        /// </summary>
        private bool _isClosing;

        // Line Width
        //-----------------------------------------------------
        private static readonly List<LineWidthType> theFormats = new List<LineWidthType>
        {
            new LineWidthType("0.25 pt", 0.25f),
            new LineWidthType("0.5 pt" , 0.5f),
            new LineWidthType("1 pt"   , 1.0f),
            new LineWidthType("1.5 pt" , 1.5f),
            new LineWidthType("3 pt"   , 3.0f),
            new LineWidthType("4.5 pt" , 4.5f),
            new LineWidthType("6 pt"   , 6.0f),
            new LineWidthType("8 pt"   , 8.0f),
            new LineWidthType("12 pt"  , 12.0f),
            new LineWidthType("18 pt"  , 18.0f),
            new LineWidthType("24 pt"  , 24.0f),
        };
        #endregion

        #region Overrides
        //
        // Overrides --
        //-------------
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            _isClosing = true;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // Clicking outside dismisses the dialog, and the width chosen so far has already been
            // applied.
            if (!_isClosing)
                Close();
        }
        #endregion

        #region Event Handlers
        private void firstListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateFormat();
        }
        #endregion
    }
}
