using System.Collections.Generic;
using System.Linq;
using SOControlUI;
using Xunit;

namespace SecureBrowser.Tests.SOControlUI
{
    public class RibbonHideRuleTests
    {
        static Options AllOn()
        {
            return new Options
            {
                editingEnabled = true, saveEnabled = true, saveAsEnabled = true, saveAsPdfEnabled = true,
                pdfExportAsEnabled = true, printingEnabled = true, shareEnabled = true, openPdfInEnabled = true,
                imageInsertEnabled = true, photoInsertEnabled = true, trackChangesFeatureEnabled = true,
            };
        }

        static List<int> ShownCommands(List<ControlDesc> items, Options opts, DocType docType)
        {
            return items.Where(item => !item.isHidden(opts, docType) && item.command != 0)
                .Select(item => item.command).ToList();
        }

        static List<List<ControlDesc>> ShownTabs(List<ControlDesc> bar, Options opts, DocType docType)
        {
            return bar.Cast<TabItem>().Where(tab => !tab.isHidden(opts, docType)).Select(tab => tab.ribbon).ToList();
        }

        [Fact]
        public void ReadOnlyWordDocumentKeepsFileAndPagesTabsAndChangeNavigation()
        {
            Options readOnly = AllOn();
            readOnly.editingEnabled = false;

            Assert.Equal(new[] { Ribbons.docFileRibbon, Ribbons.docPagesRibbon },
                ShownTabs(TabBars.docTabBar, readOnly, DocType.DocType_DOCX));
            Assert.Equal(5, ShownTabs(TabBars.docTabBar, AllOn(), DocType.DocType_DOCX).Count);
            Assert.Equal(new[] { Commands.SAVEAS, Commands.SAVEASPDF, Commands.PRINT, Commands.SHARE, Commands.OPENINWEBAPP },
                ShownCommands(Ribbons.docFileRibbon, readOnly, DocType.DocType_DOCX));
            Assert.Equal(new[] { Commands.TOGGLECHANGETRACKING, Commands.NEXTCHANGE, Commands.PREVIOUSCHANGE },
                ShownCommands(Ribbons.docReviewRibbon, readOnly, DocType.DocType_DOCX));
        }

        [Fact]
        public void ReviewTabShowsOnlyForEditableDocxWithTrackChanges()
        {
            Options noTracking = AllOn();
            noTracking.trackChangesFeatureEnabled = false;

            Assert.Contains(Ribbons.docReviewRibbon, ShownTabs(TabBars.docTabBar, AllOn(), DocType.DocType_DOCX));
            Assert.DoesNotContain(Ribbons.docReviewRibbon, ShownTabs(TabBars.docTabBar, AllOn(), DocType.DocType_DOC));
            Assert.DoesNotContain(Ribbons.docReviewRibbon, ShownTabs(TabBars.docTabBar, noTracking, DocType.DocType_DOCX));
        }

        [Fact]
        public void XlsDocumentTradesAlignButtonsListsAndIndentsForTheAlignDialog()
        {
            List<int> xls = ShownCommands(Ribbons.docEditRibbon, AllOn(), DocType.DocType_XLSX);
            List<int> docx = ShownCommands(Ribbons.docEditRibbon, AllOn(), DocType.DocType_DOCX);
            int[] wordOnly = { Commands.ALIGNLEFT, Commands.ALIGNCENTER, Commands.ALIGNRIGHT, Commands.ALIGNFULL,
                Commands.NUMBERS, Commands.BULLETS, Commands.DECREASEINDENT, Commands.INCREASEINDENT };

            Assert.Equal(new[] { Commands.BOLD, Commands.ITALIC, Commands.UNDERLINE, Commands.COLOR, Commands.HIGHLIGHT,
                Commands.ALIGNMENTDIALOG, Commands.CUT, Commands.COPY, Commands.PASTE }, xls);
            Assert.All(wordOnly, command => Assert.Contains(command, docx));
            Assert.DoesNotContain(Commands.ALIGNMENTDIALOG, docx);
        }

        [Fact]
        public void PdfFileRibbonOffersExportInsteadOfSaveAsPdfAndOpenIn()
        {
            Assert.Equal(new[] { Commands.SAVE, Commands.SAVEAS, Commands.EXPORT_PDF, Commands.PRINT, Commands.SHARE },
                ShownCommands(Ribbons.docFileRibbon, AllOn(), DocType.DocType_PDF));
        }

        [Fact]
        public void WordInsertTabHidesWhenNoInsertButtonRemains()
        {
            Options noInsert = AllOn();
            noInsert.imageInsertEnabled = false;
            noInsert.photoInsertEnabled = false;
            Options photoOnly = AllOn();
            photoOnly.imageInsertEnabled = false;

            Assert.DoesNotContain(Ribbons.docInsertRibbon, ShownTabs(TabBars.docTabBar, noInsert, DocType.DocType_DOCX));
            Assert.Contains(Ribbons.docInsertRibbon, ShownTabs(TabBars.docTabBar, photoOnly, DocType.DocType_DOCX));
            Assert.Equal(new[] { Commands.INSERTPHOTO }, ShownCommands(Ribbons.docInsertRibbon, photoOnly, DocType.DocType_DOCX));
        }
    }
}
