/*
 * Declares the contents of each ribbon as static lists of control descriptions: buttons, toggles,
 * labels, composite controls and separators, each tied to an icon name and a command value. Label
 * text is read from the resource module through one shared ResourceHandle. Many entries carry a
 * HiddenTester whose predicate takes the current Options and DocType, so one list can serve
 * several document types and option sets. Static field initializers build all the lists, and
 * TabBars stores these same list instances, so one list can appear in more than one tab bar.
 */
using System;
using System.Collections.Generic;

namespace SOControlUI
{
	#region RibbonDefs
	/// <summary>
	/// Holds only static fields, and their initializers run in the order written, so _rscHandle
	/// must stay above every list that calls it; otherwise those calls would run on a null field
	/// and throw.
	/// </summary>
	class Ribbons
	{
        /// <summary>
        /// One handle for the whole class, opened on the resource module by name; each label string
        /// below is looked up once, while the lists are being built.
        /// </summary>
        static private ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
		/// <summary>
		/// Every tab bar in TabBars uses this list as its File tab. Each predicate is true when its
		/// option is off, and Save's is also true when editing is off. Save As PDF and Export test
		/// DocType_PDF in opposite ways: for a PDF with both options on, the Save As PDF predicate
		/// is true and the Export predicate is false, and for a DOCX it is the other way round, so
		/// at most one of the two is false for any document. Open In is false only for a PDF with
		/// openPdfInEnabled set.
		/// </summary>
		static public List<ControlDesc> docFileRibbon = new List<ControlDesc>()
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_save_upper), "icon_save", Commands.SAVE, new HiddenTester((Options opts, DocType docType) => { return !opts.editingEnabled || !opts.saveEnabled; })), // Save
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_save_as_upper), "icon_save_as", Commands.SAVEAS, new HiddenTester((Options opts, DocType docType) => { return !opts.saveAsEnabled; })), // Save As
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_save_pdf_upper), "icon_save_pdf", Commands.SAVEASPDF, new HiddenTester((Options opts, DocType docType) => { return !opts.saveAsPdfEnabled || docType == DocType.DocType_PDF; })), // Save As PDF
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_export_upper), "icon_pdf_export_as", Commands.EXPORT_PDF, new HiddenTester((Options opts, DocType docType) => { return !opts.pdfExportAsEnabled || docType != DocType.DocType_PDF; })), // Export File as PDF

			new Separator(),

			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_print_upper), "icon_print", Commands.PRINT, new HiddenTester((Options opts, DocType docType) => { return !opts.printingEnabled; })), // Print
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_share_upper), "icon_share", Commands.SHARE, new HiddenTester((Options opts, DocType docType) => { return !opts.shareEnabled; })), // Share
            new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_open_pdf_in_upper), "icon_open_pdf_in", Commands.OPENINWEBAPP, new HiddenTester((Options opts, DocType docType) => { return !opts.openPdfInEnabled || docType != DocType.DocType_PDF; })), // Open File In
		};

		/// <summary>
		/// No tab bar in TabBars refers to this list. The page-jump predicates test only the
		/// document type and are true for any type other than DocType_TXT, while Print tests only
		/// printingEnabled and reuses the File ribbon's Print label, icon and command.
		/// </summary>
		static public List<ControlDesc> simpleFileRibbon = new List<ControlDesc>() // TXT viewer
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_first_page_upper), "icon_first_page", Commands.MOVETOFIRSTPAGE, new HiddenTester((Options opts, DocType docType) => { return docType != DocType.DocType_TXT; })), // FirstPage
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_last_page_upper), "icon_last_page", Commands.MOVETOLASTPAGE, new HiddenTester((Options opts, DocType docType) => { return docType != DocType.DocType_TXT; })), // LastPage
			new Separator(),
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_print_upper), "icon_print", Commands.PRINT, new HiddenTester((Options opts, DocType docType) => { return !opts.printingEnabled; })), // Print
		};


		/// <summary>
		/// Serves as the Edit tab of the doc, ppt and xls tab bars, and each of those bars gates
		/// the whole tab with Tests.ReadOnly. Icon-only entries pass a bare integer between the
		/// icon name and the command. These integers run from 964 to 976 here, from 978 to 983 in
		/// xlsInsertRibbon and from 984 to 991 in pptFormatRibbon, and no value repeats. The
		/// alignment toggles use Tests.Xls and the alignment dialog button uses Tests.NotXls, while
		/// cut, copy, paste and the font and style controls have no tester.
		/// </summary>
		static public List<ControlDesc> docEditRibbon = new List<ControlDesc>()
		{
			new FontInfoControl(),

            new OneIconToggleButtonDesc("icon_bold", 964, Commands.BOLD), // Bold
			new OneIconToggleButtonDesc("icon_italic", 965, Commands.ITALIC), // Italic
            new OneIconToggleButtonDesc("icon_underline", 966, Commands.UNDERLINE), // Underline
			new IconButtonDesc("icon_text_color", 967, Commands.COLOR), // Text color
            new IconButtonDesc("icon_text_background_color", 968, Commands.HIGHLIGHT), // Text background color

			new Separator(),

            new OneIconToggleButtonDesc("icon_align_text_left", 969, Commands.ALIGNLEFT, new HiddenTester(Tests.Xls)), // Align Text Left
            new OneIconToggleButtonDesc("icon_align_text_center", 970, Commands.ALIGNCENTER, new HiddenTester(Tests.Xls)), // Center
            new OneIconToggleButtonDesc("icon_align_text_right", 971, Commands.ALIGNRIGHT, new HiddenTester(Tests.Xls)), // Align Text Right
            new OneIconToggleButtonDesc("icon_align_text_full", 972, Commands.ALIGNFULL, new HiddenTester(Tests.Xls)), // Align Full

            new OneIconToggleButtonDesc("icon_list_numbers", 973, Commands.NUMBERS, new HiddenTester(Tests.NotDoc)), // Numbers
            new OneIconToggleButtonDesc("icon_list_bullet", 974, Commands.BULLETS, new HiddenTester(Tests.NotDoc)), // Bullets
			new IconButtonDesc("icon_indent_text_left", 975, Commands.DECREASEINDENT, new HiddenTester(Tests.NotDoc)), // Decrease Indent
			new IconButtonDesc("icon_indent_text_right", 976, Commands.INCREASEINDENT, new HiddenTester(Tests.NotDoc)), // Increase Indent

			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_alignment_upper), "icon_alignment", Commands.ALIGNMENTDIALOG, new HiddenTester(Tests.NotXls)), // Align...

			new Separator(),
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_cut_upper), "icon_cut", Commands.CUT), // Cut
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_copy_upper), "icon_copy", Commands.COPY), // Copy
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_paste_upper), "icon_paste", Commands.PASTE), // Paste
		};


		/// <summary>
		/// The Image and Photo predicates are true when their option is off or the document is a
		/// PDF, and Shape uses Tests.NotPpt. The doc tab bar gates this tab with
		/// Tests.NonEmptyInsertTab but the ppt tab bar gates it with Tests.ReadOnly, so the same
		/// list sits under different conditions.
		/// </summary>
		static public List<ControlDesc> docInsertRibbon = new List<ControlDesc>()
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_image_upper), "icon_insert_image", Commands.INSERTIMAGE, new HiddenTester((Options opts, DocType docType) => { return !opts.imageInsertEnabled || docType == DocType.DocType_PDF; })), // Insert Image
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_photo_upper), "icon_insert_photo", Commands.INSERTPHOTO, new HiddenTester((Options opts, DocType docType) => { return !opts.photoInsertEnabled || docType == DocType.DocType_PDF; })), // Insert Photo
            new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_shape_upper), "icon_insert_shape", Commands.INSERTSHAPE, 
                new HiddenTester(Tests.NotPpt)), // Insert Shape
		};


		/// <summary>
		/// Only the doc tab bar reaches this list, through a Review tab whose predicate already
		/// tests editing, the track-changes feature and DOCX. The two toggles each take an off icon
		/// and an on icon. TOGGLECHANGETRACKING, NEXTCHANGE and PREVIOUSCHANGE carry no tester, and
		/// neither does the first separator, whereas the other two separators share Tests.ReadOnly
		/// with the controls they divide.
		/// </summary>
		static public List<ControlDesc> docReviewRibbon = new List<ControlDesc>()
		{
			new TwoIconToggleOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_track_changes_upper), "icon_toggle_off", "icon_toggle_on", Commands.TOGGLEEDITING, new HiddenTester(Tests.ReadOnly)), // Toggle On/Off Editing
			new TwoIconToggleOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_show_changes_upper), "icon_toggle_off", "icon_toggle_on", Commands.TOGGLECHANGETRACKING), // Toggle On/Off Tracking

			new Separator(),

			new IconOverTextButton2Desc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_comment_upper), "icon_highlight", Commands.HIGHLIGHTALLCHANGES, new HiddenTester(Tests.ReadOnly)), // Highlight
			new IconOverTextButton2Desc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_delete_upper), "icon_delete", Commands.REMOVEALLHIGHLIGHTEDCHANGES, new HiddenTester(Tests.ReadOnly)), // Delete

			new Separator(new HiddenTester(Tests.ReadOnly)),

			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_accept_upper), "icon_accept_change", Commands.ACCEPTCHANGE, new HiddenTester(Tests.ReadOnly)), // Accept
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_reject_upper), "icon_reject_change", Commands.REJECTCHANGE, new HiddenTester(Tests.ReadOnly)), // Reject
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_next_upper), "icon_next_change", Commands.NEXTCHANGE), // Next
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_previous_upper), "icon_previous_change", Commands.PREVIOUSCHANGE), // Previous

			new Separator(new HiddenTester(Tests.ReadOnly)),

			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_author_upper), "icon_author", Commands.SETUSERNAME, new HiddenTester(Tests.ReadOnly)), // New Author
		};


		/// <summary>
		/// Neither button has a tester, and the doc and pdf tab items holding this list pass null.
		/// The page buttons in simpleFileRibbon, by contrast, are tested against DocType_TXT.
		/// </summary>
		static public List<ControlDesc> docPagesRibbon = new List<ControlDesc>()
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_first_page_upper), "icon_first_page", Commands.MOVETOFIRSTPAGE), // FirstPage
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_last_page_upper), "icon_last_page", Commands.MOVETOLASTPAGE), // LastPage
		};


		/// <summary>
		/// Two groups, each opened by a label bound to its own command (MOREFORMATS, ARRANGE) and
		/// followed by icon buttons. No entry has a tester; the ppt tab bar gates the whole Format
		/// tab with Tests.ReadOnly.
		/// </summary>
		static public List<ControlDesc> pptFormatRibbon = new List<ControlDesc>()
		{
            new LabelDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_shape_and_line_upper), Commands.MOREFORMATS),

            new IconButtonDesc("icon_shape_color", 984, Commands.FORMAT_SHAPE_COLOR), // Format Shape
			new IconButtonDesc("icon_line_color", 985, Commands.FORMAT_LINE_COLOR), // Line Color
			new IconButtonDesc("icon_line_thickness", 986, Commands.FORMAT_LINE_THICKNESS), // Line Thickness
			new IconButtonDesc("icon_line_style", 987, Commands.FORMAT_LINE_STYLE), // Line Style

			new Separator(),

			new LabelDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_arrange_upper), Commands.ARRANGE),
			new IconButtonDesc("icon_arrange_back", 988, Commands.FORMAT_ARRANGE_BACK), // Send to Back
			new IconButtonDesc("icon_arrange_backward", 989, Commands.FORMAT_ARRANGE_BACKWARD), // Send Backward
			new IconButtonDesc("icon_arrange_forward", 990, Commands.FORMAT_ARRANGE_FORWARD), // Bring Forward
			new IconButtonDesc("icon_arrange_front", 991, Commands.FORMAT_ARRANGE_FRONT), // Bring to Front
		};


		/// <summary>
		/// Both buttons share the play icon and differ only in label and command; their resource
		/// IDs lack the _upper suffix used by most other labels.
		/// </summary>
		static public List<ControlDesc> pptSlidesRibbon = new List<ControlDesc>()
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_from_start), "icon_play_slideshow", Commands.PLAY_SLIDESHOW_FROM_BEGINNING), // Play From Beginning
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_current_slide), "icon_play_slideshow", Commands.PLAY_SLIDESHOW_FROM_CURRENT), // Play From Current Slide
		};


		/// <summary>
		/// Separators divide the highlighter, the ink control (built from a label alone), the note
		/// toggle and delete. No entry has a tester; the pdf tab bar gates the whole Annotate tab
		/// with Tests.ReadOnly.
		/// </summary>
		static public List<ControlDesc> pdfAnnotateRibbon = new List<ControlDesc>()
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_highlight_upper), "icon_highlight", Commands.COMMENTHIGHLIGHTER), // Highlighter
			new Separator(),

			new InkAnnotationControl(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_draw_upper)),

			new Separator(),

			new OneIconToggleOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_note_upper), "icon_note", Commands.COMMENTNOTE), // Note
			new Separator(),

			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_delete_upper), "icon_delete", Commands.COMMENTDELETE), // Delete
		};


		/// <summary>
		/// Row inserts and column inserts come first, then a separator, then the deletes. None has
		/// a tester, and the xls tab bar gates the tab with Tests.ReadOnly.
		/// </summary>
		static public List<ControlDesc> xlsInsertRibbon = new List<ControlDesc>()
		{
            new IconButtonDesc("icon_insert_row_above", 978, Commands.INSERT_ROW_ABOVE), // Insert row above
			new IconButtonDesc("icon_insert_row_below", 979, Commands.INSERT_ROW_BELOW), // Insert row below
			new IconButtonDesc("icon_insert_column_left", 980, Commands.INSERT_COLUMN_LEFT), // Insert column left					
            new IconButtonDesc("icon_insert_column_right", 981, Commands.INSERT_COLUMN_RIGHT), // Insert column right
												
			new Separator(),
											
			new IconButtonDesc("icon_delete_row", 982, Commands.DELETE_ROW), // Delete row
            new IconButtonDesc("icon_delete_column", 983, Commands.DELETE_COLUMN), // Delete column
		};


		/// <summary>
		/// Unlike the other lists, these entries pass bare integers where other lists pass a
		/// Commands member. Both labels share 50000, while the two CellSizeControls and the two
		/// buttons each get a distinct value. Each label sits directly before a CellSizeControl.
		/// The merge button takes two label strings, one for merge and one for unmerge.
		/// </summary>
		static public List<ControlDesc> xlsFormatRibbon = new List<ControlDesc>()
		{
			new LabelDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_cell_width_upper), 50000),
			new CellSizeControl(42064),
            new LabelDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_cell_height_upper), 50000),
			new CellSizeControl(42067),
			new IconOverTextButton3Desc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_merge_cells_upper), _rscHandle.GetStringResource((uint)ResourceStringIds.IDS_unmerge_cells_upper), "icon_merge_cells", 42070), // Toggle Merge Cells
			new Separator(),
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_number_format_upper), "icon_number_format", 42071), // Number format
		};


		/// <summary>
		/// A separator sets AutoSum apart from nine category buttons, each with its own icon and
		/// GET_..._FORMULAS command. No entry has a tester; the xls tab bar gates the tab with
		/// Tests.ReadOnly.
		/// </summary>
		static public List<ControlDesc> xlsFormulaRibbon = new List<ControlDesc>()
		{
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_autosum_text), "icon_formula_autosum", Commands.INSERT_FORMULA), // AutoSum
			new Separator(),

			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_datetime_upper), "icon_formula_date_time", Commands.GET_DATE_TIME_FORMULAS), // Date&Time Functions
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_engineering_upper), "icon_formula_engineering", Commands.GET_ENGINEERING_FORMULAS), // Engineering Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_financial_upper), "icon_formula_financial", Commands.GET_FINANCIAL_FORMULAS), // Financial Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_information_upper), "icon_formula_information", Commands.GET_INFORMATION_FORMULAS), // Information Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_logical_upper), "icon_formula_logical", Commands.GET_LOGICAL_FORMULAS), // Logical Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_lookup_upper), "icon_formula_lookup", Commands.GET_LOOKUP_FORMULAS), // Lookup&Reference Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_maths_upper), "icon_formula_maths", Commands.GET_MATH_FORMULAS), // Math Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_statistical_upper), "icon_formula_statistical", Commands.GET_STATISTICAL_FORMULAS), // Statistical Formulas
			new IconOverTextButtonDesc(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_text_upper), "icon_formula_text", Commands.GET_TEXT_FORMULAS), // Text Formulas
		};
	};
	#endregion
}
