/*
 * Hosts the designer-built ActiveX viewer in a UserControl, exposes it through a read-only
 * property, and hides its context menu on construction.
 */
using AxDWCTRLLib;
using System.Windows.Forms;

namespace JalraRia
{
    public partial class DocuWorksControl : UserControl
    {
        public AxDWCTRLLib.AxDwCtrl Viewer
        {
            get { return this.axDwCtrl1; }
        }
        /// <summary>
        /// InitializeComponent must run first, since it creates axDwCtrl1; calling Viewer before it
        /// would return null.
        /// </summary>
        public DocuWorksControl()
        {
            //Initialize UserControl
            InitializeComponent();
            //Turn off context menu
            Viewer.SetContextMenuShow(false);
        }
    }
}
