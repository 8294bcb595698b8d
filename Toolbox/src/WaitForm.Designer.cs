using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Toolbox
{
    public sealed partial class WaitForm : Form
    {
        private IContainer components;
        private Timer timer1;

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
            timer1 = new System.Windows.Forms.Timer();
            SuspendLayout();
            //'Timer1
            timer1.Enabled = true;
            timer1.Interval = 1000;
            timer1.Tick += timer1_Tick;
            //'WaitForm
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new System.Drawing.SizeF(96.0f, 96.0f);
            AutoScroll = true;
            BackColor = Color.FromArgb(192, 192, 192);
            ClientSize = new Size(92, 93);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Location = new Point(70, 70);
            Name = "WaitForm";
            TopMost = true;
            Paint += WaitForm_Paint;
            ResumeLayout(false);
        }
    }
}
