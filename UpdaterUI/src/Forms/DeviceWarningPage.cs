/*
 * A wizard page that warns the user to disconnect other SDI devices from the port held in the
 * shared Context before the update goes on. When the page becomes active it sets the caption,
 * fills the warning from FormatDeviceWarning and the context port, and enables Back, Next and
 * Finish. Pressing Finish here records a cancelled upload in the Manager singleton, writes the
 * cancel message and notes into the context and jumps to the wizard's last page.
 */
using System.Windows.Forms;
using Wizard;
using FirmwareUpdater.Utilities;
using FirmwareUpdater.Firmware;
using UpdaterUI.Utilities;

namespace UpdaterUI.Forms
{
    public class DeviceWarningPage : InternalWizardPage
    {
        /// <summary>
        /// {0} receives the port name, and the \r\n splits the warning over two label lines.
        /// </summary>
        public const string FormatDeviceWarning = "All other SDI devices must be disconnected\r\nfrom {0} port before continuing!";
        
        private readonly Context _context;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblWarning;

        public DeviceWarningPage(Context context) : base()
        {
            InitializeComponent();
            _context = context;
        }

        private void DeviceWarningPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Caption = AppUtils.GetAssemblyTitle();
            lblWarning.Text = string.Format(FormatDeviceWarning, _context.Port);
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Finish);
        }

        private void DeviceWarningPage_WizardFinish(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Manager mgr = Manager.Instance;
            mgr.UploadResult = UploadResult.Cancelled;
            _context.Message = string.Format("Firmware update cancelled!");
            _context.Notes = "Firmware update has been cancelled by the user.";
            // Setting Cancel stops the default finish handling, so the jump to the last page below
            // takes effect instead.
            e.Cancel = true;
            // Pages.Count - 1 is the index of the final page; with five pages it is 4.
            int last = GetWizardSheet().Pages.Count - 1;
            GetWizardSheet().SetActivePage(last); // Goto last page...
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
            this.lblWarning = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.wizardBanner1.Size = new System.Drawing.Size(320, 65);
            this.wizardBanner1.Subtitle = "";
            this.wizardBanner1.Title = "Warning";
            // 
            // lblWarning
            // 
            this.lblWarning.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblWarning.ForeColor = System.Drawing.Color.Red;
            this.lblWarning.Location = new System.Drawing.Point(0, 75);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(318, 57);
            this.lblWarning.Text = "All other SDI devices must be disconnected from\r\n{0} port before continuing!";
            this.lblWarning.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // DeviceWarningPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblWarning);
            this.Name = "DeviceWarningPage";
            this.Size = new System.Drawing.Size(320, 205);
            this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.DeviceWarningPage_WizardFinish);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.DeviceWarningPage_SetActive);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.Controls.SetChildIndex(this.lblWarning, 0);
            this.ResumeLayout(false);
        }
		#endregion

    }
}
