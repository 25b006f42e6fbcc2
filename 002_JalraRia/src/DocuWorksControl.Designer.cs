using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalraRia
{
    public partial class DocuWorksControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private AxDWCTRLLib.AxDwCtrl axDwCtrl1;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {        
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocuWorksControl));
            this.axDwCtrl1 = new AxDWCTRLLib.AxDwCtrl();
            ((System.ComponentModel.ISupportInitialize)(this.axDwCtrl1)).BeginInit();
            this.SuspendLayout();
            this.axDwCtrl1.Dock = DockStyle.Fill;
            this.axDwCtrl1.Enabled = true;
            this.axDwCtrl1.Location = new System.Drawing.Point(0, 0);
            this.axDwCtrl1.Name = "axDwCtrl1";
            this.axDwCtrl1.OcxState = ((AxHost.State)(resources.GetObject("axDwCtrl1.OcxState")));
            this.axDwCtrl1.Size = new System.Drawing.Size(150, 150);
            this.axDwCtrl1.TabIndex = 0;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.axDwCtrl1);
            this.Name = "DocuWorksControl";
            ((System.ComponentModel.ISupportInitialize)(this.axDwCtrl1)).EndInit();
            this.ResumeLayout(false);


        }
    }
}
