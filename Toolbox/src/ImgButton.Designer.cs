using System.Diagnostics;
using System.Windows.Forms;

namespace Toolbox
{
    public sealed partial class ImgButton : UserControl
    {
        private System.ComponentModel.IContainer components;

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            //ImgButton
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96.0F, 96.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "ImgButton";
            this.Size = new System.Drawing.Size(86, 69);
            this.ResumeLayout(false);
        }
    }
}
