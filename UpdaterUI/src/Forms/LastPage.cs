/*
 * The last wizard page: it shows the outcome that MonitorUpdatePage or DeviceWarningPage left in
 * the Context, and asks to restart the datalogger when the config says so. Finish closes the
 * wizard.
 */
using Wizard;
using UpdaterUI.Utilities;

namespace UpdaterUI.Forms
{
    /// <summary>
    /// Each time it becomes active it reads Message, Notes and RestartDatalogger from the shared
    /// Context again, so it shows whatever the earlier pages last stored there.
    /// </summary>
    public class LastPage : InternalWizardPage
    {
        /// <summary>
        /// Shown in red in lblRestart, and only when the Context asks for a restart.
        /// </summary>
        public const string RestartAdvice = "Please restart the datalogger.";

        private readonly Context _context;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblNotes;
        private System.Windows.Forms.Label lblRestart;

        public LastPage(Context context) : base()
        {
            InitializeComponent();
            _context = context;
        }

        private void LastPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Caption = AppUtils.GetAssemblyTitle();
            lblMessage.Text = _context.Message;
            lblNotes.Text = _context.Notes;
            // When RestartDatalogger is false, the label is emptied rather than hidden.
            lblRestart.Text = _context.RestartDatalogger ? RestartAdvice : string.Empty;
            // Only Finish is offered, so the user cannot go Back from this page.
            SetWizardButtons(WizardButtons.Finish);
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
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblNotes = new System.Windows.Forms.Label();
            this.lblRestart = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.wizardBanner1.Size = new System.Drawing.Size(320, 65);
            this.wizardBanner1.Subtitle = "";
            this.wizardBanner1.Title = "Update Finished";
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblMessage.Location = new System.Drawing.Point(0, 75);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(318, 40);
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblNotes
            // 
            this.lblNotes.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.lblNotes.Location = new System.Drawing.Point(0, 117);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(318, 56);
            this.lblNotes.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblRestart
            // 
            this.lblRestart.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblRestart.ForeColor = System.Drawing.Color.Red;
            this.lblRestart.Location = new System.Drawing.Point(0, 177);
            this.lblRestart.Name = "lblRestart";
            this.lblRestart.Size = new System.Drawing.Size(318, 24);
            this.lblRestart.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // LastPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblNotes);
            this.Controls.Add(this.lblRestart);
            this.Name = "LastPage";
            this.Size = new System.Drawing.Size(320, 205);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LastPage_SetActive);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
