/*
 * The first wizard page, shown only when the config asks for it: it says which model on which port
 * will be updated. A cancelled SetActive makes the sheet skip it.
 */
using System.Windows.Forms;
using Wizard;
using UpdaterUI.Utilities;

namespace UpdaterUI.Forms
{
    /// <summary>
    /// On each activation it either cancels itself, when the Context's ShowWelcomePage is false, or
    /// fills its single label from FormatWelcome with the Context's model and port.
    /// </summary>
    public class WelcomePage : InternalWizardPage
    {
        /// <summary>
        /// {0} receives the model and {1} the port.
        /// </summary>
        public const string FormatWelcome = "The {0} on port {1} will be updated.\r\nPress Next to continue.";

        private readonly Context _context;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblWelcome;

        public WelcomePage(Context context) : base()
        {
            InitializeComponent();
            _context = context;
        }

        private void WelcomePage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_context.ShowWelcomePage)
            {
                e.Cancel = true;
                // Returning early skips setting the caption, the text and the buttons, because the
                // page is not shown.
                return;
            }
            Caption = AppUtils.GetAssemblyTitle();
            // For a model M on port P, the label reads "The M on port P will be updated." followed
            // by the Next prompt on a new line.
            lblWelcome.Text = string.Format(FormatWelcome, _context.Model, _context.Port);
            // Only Next is offered, because this page is added first and nothing comes before it.
            SetWizardButtons(WizardButtons.Next);
        }

        #region Windows Forms Designer Generated Stuff
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.lblWelcome = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.wizardBanner1.Size = new System.Drawing.Size(320, 65);
            this.wizardBanner1.Subtitle = "";
            this.wizardBanner1.Title = "Welcome";
            // 
            // lblWelcome
            // 
            this.lblWelcome.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblWelcome.Location = new System.Drawing.Point(0, 75);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(318, 57);
            this.lblWelcome.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // WelcomePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblWelcome);
            this.Name = "WelcomePage";
            this.Size = new System.Drawing.Size(320, 205);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomePage_SetActive);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.Controls.SetChildIndex(this.lblWelcome, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
