/*
 * Holds the integer command ids that ribbon items keep in ControlDesc.command and send to the
 * editor host, which tells commands apart by value alone. Because they are public constants, each
 * value is copied into every assembly compiled against it, so changing one means rebuilding those
 * assemblies. Each id must also stay distinct from the others and from the plain numbers used in
 * Ribbons.
 */
namespace SOControlUI
{
    /// <summary>
    /// Command ids the ribbon items send to the editor host. The formula categories are the ids
    /// FormulaPicker.getFormulaCatIndex maps; 42064, 42067, 42070 and 42071 (cell width, cell height,
    /// merge, number format) and 50000 (no command) are used as plain numbers in Ribbons.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Ids start at 42000 and run in steps of one from SAVE through ARRANGE (42043).
        /// </summary>
        public const int SAVE = 42000;
        public const int SAVEAS = 42001;
        public const int SAVEASPDF = 42002;
        public const int EXPORT_PDF = 42003;
        public const int PRINT = 42004;
        public const int SHARE = 42005;
        public const int OPENINWEBAPP = 42006;
        public const int MOVETOFIRSTPAGE = 42007;
        public const int MOVETOLASTPAGE = 42008;
        public const int BOLD = 42009;
        public const int ITALIC = 42010;
        public const int UNDERLINE = 42011;
        public const int COLOR = 42012;
        public const int HIGHLIGHT = 42013;
        public const int ALIGNLEFT = 42014;
        public const int ALIGNCENTER = 42015;
        public const int ALIGNRIGHT = 42016;
        public const int ALIGNFULL = 42017;
        public const int NUMBERS = 42018;
        public const int BULLETS = 42019;
        public const int DECREASEINDENT = 42020;
        public const int INCREASEINDENT = 42021;
        public const int ALIGNMENTDIALOG = 42022;
        public const int CUT = 42023;
        public const int COPY = 42024;
        public const int PASTE = 42025;
        public const int INSERTIMAGE = 42026;
        public const int INSERTPHOTO = 42027;
        public const int INSERTSHAPE = 42028;
        public const int TOGGLEEDITING = 42029;
        public const int TOGGLECHANGETRACKING = 42030;
        public const int HIGHLIGHTALLCHANGES = 42031;
        public const int REMOVEALLHIGHLIGHTEDCHANGES = 42032;
        public const int ACCEPTCHANGE = 42033;
        public const int REJECTCHANGE = 42034;
        public const int NEXTCHANGE = 42035;
        public const int PREVIOUSCHANGE = 42036;
        public const int SETUSERNAME = 42037;
        public const int MOREFORMATS = 42038;
        public const int FORMAT_SHAPE_COLOR = 42039;
        public const int FORMAT_LINE_COLOR = 42040;
        public const int FORMAT_LINE_THICKNESS = 42041;
        public const int FORMAT_LINE_STYLE = 42042;
        public const int ARRANGE = 42043;
        /// <summary>
        /// The arrange ids resume at 42048 because 42044 to 42047 belong to the first four formula
        /// categories below.
        /// </summary>
        public const int FORMAT_ARRANGE_BACK = 42048;
        public const int FORMAT_ARRANGE_BACKWARD = 42049;
        public const int FORMAT_ARRANGE_FORWARD = 42050;
        public const int FORMAT_ARRANGE_FRONT = 42051;
        public const int PLAY_SLIDESHOW_FROM_BEGINNING = 42052;
        public const int PLAY_SLIDESHOW_FROM_CURRENT = 42053;
        public const int COMMENTHIGHLIGHTER = 42054;
        public const int COMMENTNOTE = 42055;
        public const int COMMENTDELETE = 42056;
        /// <summary>
        /// Row and column ids are not contiguous. INSERT_ROW_ABOVE takes 42057, and its neighbours
        /// resume at 42072, after the formula run 42058 to 42062 and the cell ids at 42064 to
        /// 42071.
        /// </summary>
        public const int INSERT_ROW_ABOVE = 42057;
        public const int INSERT_ROW_BELOW = 42072;
        public const int INSERT_COLUMN_LEFT = 42073;
        public const int INSERT_COLUMN_RIGHT = 42074;
        public const int DELETE_ROW = 42075;
        public const int DELETE_COLUMN = 42076;
        public const int INSERT_FORMULA = 42077;
        /// <summary>
        /// Formula category ids fall in two runs, 42044 to 42047 and 42058 to 42062, so a new
        /// command id has to avoid both.
        /// </summary>
        public const int GET_DATE_TIME_FORMULAS = 42044;
        public const int GET_ENGINEERING_FORMULAS = 42045;
        public const int GET_FINANCIAL_FORMULAS = 42046;
        public const int GET_INFORMATION_FORMULAS = 42047;
        /// <summary>
        /// The second formula run starts here, just after COMMENTDELETE and INSERT_ROW_ABOVE took
        /// 42056 and 42057.
        /// </summary>
        public const int GET_LOGICAL_FORMULAS = 42058;
        public const int GET_LOOKUP_FORMULAS = 42059;
        public const int GET_MATH_FORMULAS = 42060;
        public const int GET_STATISTICAL_FORMULAS = 42061;
        public const int GET_TEXT_FORMULAS = 42062;
    }
}
