/*
 * Checks the rules that hide ribbon tabs and commands for a given Options set and DocType. AllOn
 * turns on every option the tests use, and each test switches off what it needs. ShownTabs keeps
 * the ribbon of each tab item that isHidden lets through, and ShownCommands keeps the command
 * numbers of shown items, leaving out entries whose command is 0.
 */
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
            // Cast throws InvalidCastException if a tab bar holds any entry that is not a TabItem.
            return bar.Cast<TabItem>().Where(tab => !tab.isHidden(opts, docType)).Select(tab => tab.ribbon).ToList();
        }

        [Fact]
        public void ReadOnlyWordDocumentKeepsFileAndPagesTabsAndChangeNavigation()
        {
            Options readOnly = AllOn();
            readOnly.editingEnabled = false;

            // Editing off leaves two of the five tabs that AllOn shows for a DOCX.
            Assert.Equal(new[] { Ribbons.docFileRibbon, Ribbons.docPagesRibbon },
                ShownTabs(TabBars.docTabBar, readOnly, DocType.DocType_DOCX));
            Assert.Equal(5, ShownTabs(TabBars.docTabBar, AllOn(), DocType.DocType_DOCX).Count);
            // Assert.Equal compares in order, so these commands must also stand in this order in
            // the file ribbon.
            Assert.Equal(new[] { Commands.SAVEAS, Commands.SAVEASPDF, Commands.PRINT, Commands.SHARE },
                ShownCommands(Ribbons.docFileRibbon, readOnly, DocType.DocType_DOCX));
            // The review ribbon keeps change tracking and its navigation with editing off,
            // although its tab is not among the two shown above.
            Assert.Equal(new[] { Commands.TOGGLECHANGETRACKING, Commands.NEXTCHANGE, Commands.PREVIOUSCHANGE },
                ShownCommands(Ribbons.docReviewRibbon, readOnly, DocType.DocType_DOCX));
        }

        [Fact]
        public void XlsDocumentTradesAlignButtonsListsAndIndentsForTheAlignDialog()
        {
            // The same edit ribbon under both types: for XLSX the separate alignment, list and
            // indent buttons give way to ALIGNMENTDIALOG, which DOCX leaves hidden.
            List<int> xls = ShownCommands(Ribbons.docEditRibbon, AllOn(), DocType.DocType_XLSX);
            List<int> docx = ShownCommands(Ribbons.docEditRibbon, AllOn(), DocType.DocType_DOCX);
            int[] wordOnly = { Commands.ALIGNLEFT, Commands.ALIGNCENTER, Commands.ALIGNRIGHT, Commands.ALIGNFULL,
                Commands.NUMBERS, Commands.BULLETS, Commands.DECREASEINDENT, Commands.INCREASEINDENT };

            Assert.Equal(new[] { Commands.BOLD, Commands.ITALIC, Commands.UNDERLINE, Commands.COLOR, Commands.HIGHLIGHT,
                Commands.ALIGNMENTDIALOG, Commands.CUT, Commands.COPY, Commands.PASTE }, xls);
            Assert.All(wordOnly, command => Assert.Contains(command, docx));
            Assert.DoesNotContain(Commands.ALIGNMENTDIALOG, docx);
        }
    }
}
