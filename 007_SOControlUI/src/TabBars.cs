/*
 * Builds one tab bar per document family from the lists in Ribbons. Each TabItem pairs a resource
 * label with a ribbon list and either a HiddenTester or null. The lists are passed by reference:
 * the four bars share one File list, and a change to any shared ribbon list shows in every bar
 * that holds it. Reading a Ribbons field runs Ribbons' static initialization, so those lists are
 * built before they are stored here.
 */
using System.Collections.Generic;

namespace SOControlUI
{ // TabDefs
	class TabBars
	{
        /// <summary>
        /// A second handle on the same module, separate from the one in Ribbons. It must stay above
        /// the lists for the same initialization-order reason.
        /// </summary>
        static private ResourceHandle _rscHandle = new ResourceHandle("SORscModule.dll");
		/// <summary>
		/// The Review predicate is true unless editing and the track-changes feature are both
		/// enabled and the document is DOCX. For example, an editable DOCX with the feature off
		/// still yields true.
		/// </summary>
		static public List<ControlDesc> docTabBar = new List<ControlDesc>()
		{
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_file), Ribbons.docFileRibbon, null), // File
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_edit), Ribbons.docEditRibbon, new HiddenTester(Tests.ReadOnly)), // Edit
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_insert), Ribbons.docInsertRibbon, new HiddenTester(Tests.NonEmptyInsertTab)), // Insert
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_review), Ribbons.docReviewRibbon, new HiddenTester( // Review
                    (Options opts, DocType docType) => { return !opts.editingEnabled || !opts.trackChangesFeatureEnabled || docType != DocType.DocType_DOCX; })),
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_pages), Ribbons.docPagesRibbon, null), // Page Navigation
		};

		static public List<ControlDesc> pptTabBar = new List<ControlDesc>()
		{
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_file), Ribbons.docFileRibbon, null), // File
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_edit), Ribbons.docEditRibbon, new HiddenTester(Tests.ReadOnly)), // Edit
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_insert), Ribbons.docInsertRibbon, new HiddenTester(Tests.ReadOnly)), // Insert
            new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_format), Ribbons.pptFormatRibbon, new HiddenTester(Tests.ReadOnly)), // Format
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_slides), Ribbons.pptSlidesRibbon, null), // Slides
		};

		static public List<ControlDesc> pdfTabBar = new List<ControlDesc>()
		{
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_file), Ribbons.docFileRibbon, null), // File
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_annotate), Ribbons.pdfAnnotateRibbon, new HiddenTester(Tests.ReadOnly)), // Annotate
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_pages), Ribbons.docPagesRibbon, null), // Page Navigation
		};

		/// <summary>
		/// This is the only bar whose Insert, Format and Formula tabs use the spreadsheet ribbons
		/// instead of the document ones.
		/// </summary>
		static public List<ControlDesc> xlsTabBar = new List<ControlDesc>()
		{
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_file), Ribbons.docFileRibbon, null), // File
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_edit), Ribbons.docEditRibbon, new HiddenTester(Tests.ReadOnly)), // Edit
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_insert), Ribbons.xlsInsertRibbon, new HiddenTester(Tests.ReadOnly)), // Insert
            new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_format), Ribbons.xlsFormatRibbon, new HiddenTester(Tests.ReadOnly)), // Format
			new TabItem(_rscHandle.GetStringResource((uint)ResourceStringIds.IDS_tab_formulas), Ribbons.xlsFormulaRibbon, new HiddenTester(Tests.ReadOnly)), // Formula
		};
	};
}
