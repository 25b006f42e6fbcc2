/*
 * Lists the formulas of one category fetched from the delegate and reports the one the user picks
 * through the FormulaPicked event. getFormulae returns the category title first, then one
 * "name|description" string per formula, and populateDialog splits these into FormulaItem objects
 * bound to fxListBox. Selecting an entry raises FormulaPicked with the formula name and closes the
 * window, which also closes when it loses activation. The static getFormulaCatIndex turns a
 * command id into the category index the constructor takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SOControlUI
{
    // FormulaPicker
    //
    // Shows the formulas of one Formula Category
    //---------------------------------
    public partial class FormulaPicker : Window
    {
        /// <summary>
        /// _fxCatIndex must be stored before populateDialog, which reads it to choose the category.
        /// </summary>
        public FormulaPicker(DelegateOffice dgt, int fxCatIndex)
        {
            _dgt = dgt;
            _isClosing = false;
            _fxCatIndex = fxCatIndex;

            InitializeComponent();
            populateDialog();
        }

        // Events
        //---------------
        public event FormulaPickedEventHandler FormulaPicked;

        //------------------------------
        #region Private
        private void populateDialog()
        {
            // List of Formula List Objects
            //------------------------------
            List<FormulaItem> fxlist = new List<FormulaItem>();

            List<string> catItems = _dgt.getFormulae(_fxCatIndex);

            // An empty result leaves both the title and the list empty, and the window still
            // opens.
            if (catItems.Count <= 0)
                return;

            // Title and Formula Items
            //------------------------
            fxListTitle.Text = catItems[0];

            // Formula List Objects --> fxlist
            //---------------------------------
            for (int i = 1; i < catItems.Count; i++)
            {
                // For example "SUM|Adds numbers" splits into two tokens; any tokens past the
                // second are ignored.
                string[] tokens = catItems[i].Split('|');

                try
                {
                    // A string without a '|' gives one token, so tokens[1] throws and is rethrown
                    // as ArgumentException, which aborts the whole constructor instead of skipping
                    // that entry.
                    FormulaItem item = new FormulaItem(tokens[0], tokens[1]);
                    fxlist.Add(item);
                }
                catch (Exception)
                {
                    throw new ArgumentException("Unexpected formula");
                }
            }
            fxListBox.ItemsSource = fxlist;
        }
        #endregion

        // Static
        //------------
        public static int getFormulaCatIndex(int btnid)
        {
            // *This decides the Formula Category -- Crucial
            switch (btnid)
            {
                // Returns 0 to 8 for the nine listed command ids; a picker created with this value
                // passes it unchanged to getFormulae.
                case Commands.GET_DATE_TIME_FORMULAS: return 0;
                case Commands.GET_ENGINEERING_FORMULAS: return 1;
                case Commands.GET_FINANCIAL_FORMULAS: return 2;
                case Commands.GET_INFORMATION_FORMULAS: return 3;
                case Commands.GET_LOGICAL_FORMULAS: return 4;
                case Commands.GET_LOOKUP_FORMULAS: return 5;
                case Commands.GET_MATH_FORMULAS: return 6;
                case Commands.GET_STATISTICAL_FORMULAS: return 7;
                case Commands.GET_TEXT_FORMULAS: return 8;
                // Any id not listed falls into category 8, the same as GET_TEXT_FORMULAS.
                default: return 8;
            }
        }

        //------------------------------
        #region "Event Handlers"
        private void fxListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The 'as' cast yields null for anything that is not a FormulaItem, and the handler
            // then does nothing.
            FormulaItem item = e.AddedItems[0] as FormulaItem;
            if (item == null)
                return;

            // Raise Event "FormulaPicked" (event holds selected formula)
            //------------------------------------------------------------
            FormulaPickedEventHandler handler = this.FormulaPicked;
            // The formula name travels as the first argument; with no subscribers the
            // null-conditional call does nothing and the window still closes.
            handler?.Invoke(item.Name, EventArgs.Empty);

            // Close Dialog
            //------------------------------------------
            this.Close();
        }
        #endregion


        #region Overrides

        // Overrides ---
        //---------------
        // OnClosing
        //----------
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            _isClosing = true;
        }

        // OnDeactivated
        //--------------
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // When a pick closes the window, OnClosing has already set _isClosing, so the
            // deactivation that follows does not call Close again.
            if (!_isClosing)
                Close();
        }
        #endregion

        #region Member Variables
        //
        // Private Variables
        //-------------------
        private int _fxCatIndex; // The Formula Category index
        private DelegateOffice _dgt;
        private bool _isClosing;
        #endregion
    }

    // Class "FormulaItem" - a helper class
    //-------------------------------------------------
    // Holds the formula name and its description
    //-----------------------------------------------
    public class FormulaItem
    {
        /// <summary>
        /// Name is the text before the first '|' and is what FormulaPicked reports; Desc is the
        /// text after it.
        /// </summary>
        public FormulaItem(string name, string description)
        {
            Name = name;
            Desc = description;
        }

        public string Name { get; set; }
        public string Desc { get; set; }
    }
}
