// Stand-in for AxDWCTRLLib.AxDwCtrl, the generated WinForms wrapper of the DocuWorks viewer
// ActiveX control (a renderer, not rebuilt here). It is a plain WinForms Control, not an AxHost
// (Mono cannot host ActiveX), and holds only the members the project calls. It keeps the opened
// file and the toolbar and menu switches, and paints the opened file's name in place of the
// document. Every member works before the control has a window handle.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AxDWCTRLLib
{
    public class AxDwCtrl : Control, ISupportInitialize
    {
        private readonly Dictionary<int, int> toolBarButtons = new Dictionary<int, int>();

        public AxHost.State OcxState { get; set; }

        public string fullscreen { get; set; }

        /// <summary>The file LoadFile opened, or null.</summary>
        public string FilePath { get; private set; }

        public bool ContextMenuShown { get; private set; } = true;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public int SetContextMenuShow(bool bShow)
        {
            ContextMenuShown = bShow;
            return 0;
        }

        public bool LoadFile(string szFilePath)
        {
            if (string.IsNullOrEmpty(szFilePath) || !File.Exists(szFilePath))
            {
                return false;
            }
            FilePath = szFilePath;
            Invalidate();
            return true;
        }

        /// <summary>Answers 0 and one page for an opened file; -1 when none is open.</summary>
        public int GetDocumentInformation(int nType, ref int pnVal)
        {
            if (FilePath == null)
            {
                return -1;
            }
            pnVal = 1;
            return 0;
        }

        public bool CloseFile()
        {
            bool wasOpen = FilePath != null;
            FilePath = null;
            Invalidate();
            return wasOpen;
        }

        public int SetToolBarBtnShow(int nFuncID, int nState)
        {
            toolBarButtons[nFuncID] = nState;
            return 0;
        }

        public int UpdateToolBarBtn()
        {
            Invalidate();
            return 0;
        }

        public void PrintWithDialog()
        {
            using (var dialog = new PrintDialog())
            {
                dialog.ShowDialog(this);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, FilePath ?? string.Empty, Font, ClientRectangle, ForeColor);
        }
    }
}
