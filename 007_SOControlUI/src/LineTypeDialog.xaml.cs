/*
 * Lets the user choose one of eleven line types and writes the chosen integer straight to the
 * delegate's lineType. populateDialog binds the static list, pre-selects the entry whose value
 * equals the current lineType and scrolls to it. Each later selection change runs updateFormat.
 * The window closes itself on losing activation unless it is already closing, which _isClosing
 * records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace SOControlUI
{
    public partial class LineTypeDialog : Window
    {
        /// <summary>
        /// populateDialog relies on firstListBox, which exists only after InitializeComponent.
        /// </summary>
        public LineTypeDialog(DelegateOffice dgt)
        {
            _dgt = dgt;
            _isClosing = false;

            InitializeComponent();
            populateDialog();
        }

        #region Private
        private void setInitialValues()
        {
            int format = _dgt.lineType;

            // Find the format, and pre-select it
            //--------------------------------------
            int i = theFormats.FindIndex(delegate (LineType item)
            {
                // Integer comparison, so a lineType outside 0 to 10 matches nothing and the list
                // stays unselected.
                return item.ItemFormat.Equals(format);
            });

            if (i != -1)
                firstListBox.SelectedIndex = i;
        }

        // updateFormat() - If changes, will update the current line type
        //--------------------------------------------------------------------
        private void updateFormat()
        {
            if (firstListBox.SelectedIndex < 0)
                return;

            // Each entry's ItemFormat equals its position, 0 to 10, so the value written is the
            // selected index; for example the fifth row "4,3" gives 4.
            int newFormat = theFormats[firstListBox.SelectedIndex].ItemFormat;

            // Writing only on change means that reselecting the current type leaves the delegate
            // untouched.
            if (newFormat != _dgt.lineType)
                _dgt.lineType = newFormat;
        }

        private void scrollIntoViews()
        {
            if (firstListBox.SelectedIndex >= 0)
                firstListBox.ScrollIntoView(firstListBox.Items[firstListBox.SelectedIndex]);
        }

        private void loadData()
        {
        }

        // populateDialog() - fill the list and pre-select the current line type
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

        #region Class "LineType"
        //-------------------------------------------------------------------
        // Class "LineType" - Pair : item description , value 
        //-------------------------------------------------------------------
        public class LineType
        {
            public LineType(string desc, int format)
            {
                ItemDesc = desc;
                ItemFormat = format;
            }

            // These will be the source of our DataBinding
            //---------------------------------------------
            public string ItemDesc { get; set; }
            /// <summary>
            /// ItemFormat is the value given to lineType, and ItemDesc is its label.
            /// </summary>
            public int ItemFormat { get; set; }
        }
        #endregion

        #region Member Variables
        //
        // Private Members
        //-----------------
        private DelegateOffice _dgt;
        /// <summary>
        /// Set in OnClosing and never cleared, it stops OnDeactivated from calling Close on a
        /// window that is already closing.
        /// </summary>
        private bool _isClosing;

        // Line Type Items
        //-----------------------------------------------------
        private static readonly List<LineType> theFormats = new List<LineType>
        {
            new LineType("1,0", 0),
            new LineType("1,1", 1),
            new LineType("1,3", 2),
            new LineType("3,1", 3),
            new LineType("4,3", 4),
            new LineType("8,3", 5),
            new LineType("3,1,1,1", 6),
            new LineType("4,3,1,3", 7),
            new LineType("8,3,1,3", 8),
            new LineType("3,1,1,1,1,1", 9),
            new LineType("8,3,1,3,1,3", 10),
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

            // Losing focus dismisses the dialog, and any choice already applied by updateFormat
            // stays in effect.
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
