using System.Collections.Generic;

namespace SOControlUI
{
    /// <summary>
    /// A hide rule of a ribbon item or tab: returns true when the item must not be shown for the
    /// given options and document type.
    /// </summary>
    public delegate bool HiddenTester(Options opts, DocType docType);

    /// <summary>The kinds of document the editor opens.</summary>
    public enum DocType
    {
        DocType_DOC,
        DocType_DOCX,
        DocType_XLS,
        DocType_XLSX,
        DocType_PPT,
        DocType_PPTX,
        DocType_PDF,
        DocType_TXT
    }

    /// <summary>The features the host allows for the open document; the hide rules read them.</summary>
    public class Options
    {
        public bool editingEnabled;
        public bool saveEnabled;
        public bool saveAsEnabled;
        public bool saveAsPdfEnabled;
        public bool pdfExportAsEnabled;
        public bool printingEnabled;
        public bool shareEnabled;
        public bool openPdfInEnabled;
        public bool imageInsertEnabled;
        public bool photoInsertEnabled;
        public bool trackChangesFeatureEnabled;
    }

    /// <summary>Hide rules shared by several ribbon items and tabs; each returns true to hide.</summary>
    public static class Tests
    {
        public static bool ReadOnly(Options opts, DocType docType)
        {
            return !opts.editingEnabled;
        }
        public static bool Xls(Options opts, DocType docType)
        {
            return docType == DocType.DocType_XLS || docType == DocType.DocType_XLSX;
        }
        public static bool NotXls(Options opts, DocType docType)
        {
            return !Xls(opts, docType);
        }
        public static bool NotDoc(Options opts, DocType docType)
        {
            return docType != DocType.DocType_DOC && docType != DocType.DocType_DOCX;
        }
        public static bool NotPpt(Options opts, DocType docType)
        {
            return docType != DocType.DocType_PPT && docType != DocType.DocType_PPTX;
        }
        /// <summary>
        /// The word Insert tab shows only when editing and at least one of its buttons shows.
        /// </summary>
        public static bool NonEmptyInsertTab(Options opts, DocType docType)
        {
            return ReadOnly(opts, docType) || Ribbons.docInsertRibbon.TrueForAll(item => item.isHidden(opts, docType));
        }
    }

    /// <summary>
    /// One item of a ribbon or tab bar: the command it sends to the host (0 for none) and its
    /// optional hide rule.
    /// </summary>
    public abstract class ControlDesc
    {
        public readonly int command;
        public readonly HiddenTester hiddenTester;

        protected ControlDesc(int command, HiddenTester hiddenTester)
        {
            this.command = command;
            this.hiddenTester = hiddenTester;
        }

        public bool isHidden(Options opts, DocType docType)
        {
            return hiddenTester != null && hiddenTester(opts, docType);
        }
    }

    /// <summary>A tab of a tab bar and the ribbon it opens.</summary>
    public class TabItem : ControlDesc
    {
        public readonly List<ControlDesc> ribbon;
        public TabItem(string text, List<ControlDesc> ribbon, HiddenTester hiddenTester)
            : base(0, hiddenTester)
        {
            this.ribbon = ribbon;
        }
    }

    /// <summary>Large button: icon above its text. Icons are PNGs under icons/ named as given.</summary>
    public class IconOverTextButtonDesc : ControlDesc
    {
        public IconOverTextButtonDesc(string text, string icon, int command, HiddenTester hiddenTester = null)
            : base(command, hiddenTester) { }
    }

    /// <summary>Large button drawn in the second (review) style.</summary>
    public class IconOverTextButton2Desc : IconOverTextButtonDesc
    {
        public IconOverTextButton2Desc(string text, string icon, int command, HiddenTester hiddenTester = null)
            : base(text, icon, command, hiddenTester) { }
    }

    /// <summary>Large button whose text switches to text2 in its second state (merge/unmerge).</summary>
    public class IconOverTextButton3Desc : IconOverTextButtonDesc
    {
        public IconOverTextButton3Desc(string text, string text2, string icon, int command)
            : base(text, icon, command) { }
    }

    /// <summary>Large toggle button with one icon.</summary>
    public class OneIconToggleOverTextButtonDesc : IconOverTextButtonDesc
    {
        public OneIconToggleOverTextButtonDesc(string text, string icon, int command)
            : base(text, icon, command) { }
    }

    /// <summary>Large toggle button showing icon when off and iconOn when on.</summary>
    public class TwoIconToggleOverTextButtonDesc : IconOverTextButtonDesc
    {
        public TwoIconToggleOverTextButtonDesc(string text, string icon, string iconOn, int command, HiddenTester hiddenTester = null)
            : base(text, icon, command, hiddenTester) { }
    }

    /// <summary>Small icon button; tooltipId is the string id of its tooltip.</summary>
    public class IconButtonDesc : ControlDesc
    {
        public IconButtonDesc(string icon, uint tooltipId, int command, HiddenTester hiddenTester = null)
            : base(command, hiddenTester) { }
    }

    /// <summary>Small icon toggle button.</summary>
    public class OneIconToggleButtonDesc : IconButtonDesc
    {
        public OneIconToggleButtonDesc(string icon, uint tooltipId, int command, HiddenTester hiddenTester = null)
            : base(icon, tooltipId, command, hiddenTester) { }
    }

    /// <summary>A text label heading the items after it.</summary>
    public class LabelDesc : ControlDesc
    {
        public LabelDesc(string text, int command)
            : base(command, null) { }
    }

    /// <summary>Spin box for a cell width or height; command tells which.</summary>
    public class CellSizeControl : ControlDesc
    {
        public CellSizeControl(int command)
            : base(command, null) { }
    }

    /// <summary>Ink annotation (pen) control with its caption.</summary>
    public class InkAnnotationControl : ControlDesc
    {
        public InkAnnotationControl(string text)
            : base(0, null) { }
    }

    /// <summary>Font name and size boxes.</summary>
    public class FontInfoControl : ControlDesc
    {
        public FontInfoControl()
            : base(0, null) { }
    }

    /// <summary>A divider between groups of a ribbon.</summary>
    public class Separator : ControlDesc
    {
        public Separator(HiddenTester hiddenTester = null)
            : base(0, hiddenTester) { }
    }
}
