/*
 * The wizard page that shows the firmware file to send, starting with the one in the config. Browse
 * opens BrowseFileDialog on \NandFlash\FW, where FlashRun puts the firmware, and saves the choice
 * back to config.ini. Next hands the file to the Manager and checks it: its name, its conversion to
 * binary and the binary itself; a Ubicom file is sent as it is, so it only has to exist. On failure
 * the page says why and stays.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Wizard;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;
using UpdaterUI.Utilities;

namespace UpdaterUI.Forms
{
    /// <summary>
    /// Keeps the chosen firmware path in the shared Context and in the Manager singleton, and
    /// decides on Next whether the sheet may move on. SetActive reloads the label from the Context
    /// and clears any old error. Browse updates the Context, the label and config.ini together.
    /// WizardNext calls CheckFirmware, shows the text it returns, and cancels the move when that
    /// text is not null. CheckFirmware works on Manager.Instance and closes any earlier stream
    /// before each new check, so a stream it opens stays open after the page is left.
    /// </summary>
    public class FirmwarePage : InternalWizardPage
    {
        public const string FirmwareDirectory = @"\NandFlash\FW";
        /// <summary>
        /// Each of these four texts is what CheckFirmware returns for one failed check, and
        /// WizardNext shows it in lblError.
        /// </summary>
        public const string FileNotFound = "The file could not be found.";
        public const string BadFilename = "The file name does not follow the firmware naming rules (DEVICE_APP_Vx.xx).";
        public const string ConversionFailed = "The file could not be converted to binary.";
        public const string InvalidBinary = "The file is not a valid firmware image for this device.";

        private readonly Context _context;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.Label lblError;
        private Toolbox.ImgButton btnBrowse;

        public FirmwarePage(Context context) : base()
        {
            InitializeComponent();
            _context = context;
        }

        private void FirmwarePage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Caption = AppUtils.GetAssemblyTitle();
            lblFile.Text = _context.HexFilename;
            lblError.Text = string.Empty;
            // Back and Next are both enabled, and Next is the button that runs the check.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new BrowseFileDialog())
            {
                dialog.InitialDirectory = FirmwareDirectory;
                // Builds three patterns, one for each Manager extension, joined by '|';
                // BrowseFileDialog splits them and searches each in turn.
                dialog.Filter = "*" + Manager.IntelHexFileExtension + "|*" + Manager.IntelA79FileExtension + "|*" + Manager.TrueBinaryFileExtension;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Only an OK result reaches this point, so Cancel or Abort leave the Context,
                    // the label and config.ini unchanged.
                    _context.HexFilename = dialog.FileName;
                    lblFile.Text = dialog.FileName;
                    IniFileUtils.SaveConfigIni(IniFileConst.LoggerSectionName, IniFileConst.HexFilenameTag, dialog.FileName);
                }
            }
        }

        private void FirmwarePage_WizardNext(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string error = CheckFirmware();
            // A null result clears any message left by an earlier failed Next.
            lblError.Text = error ?? string.Empty;
            // Cancelling the event keeps the sheet on this page.
            e.Cancel = error != null;
        }

        /// <summary>
        /// Hands the file to the Manager; returns null when it can be sent, else why not.
        /// </summary>
        private string CheckFirmware()
        {
            Manager manager = Manager.Instance;
            // Closed first so that a stream opened by an earlier successful Next, for example
            // after the user went Back, does not stay open while the path changes.
            manager.CloseBinaryFileStream();
            // The path is handed over before the existence check, so the Manager holds it even
            // when the file is missing.
            manager.HexFilenameAndPath = _context.HexFilename;
            if (!File.Exists(_context.HexFilename))
                return FileNotFound;
            // A Ubicom file returns success here, before the naming and binary checks, and no
            // stream is opened.
            if (_context.Device == DeviceType.Ubicom)
                return null;

            if (!manager.IsHexFilenameAndPathValid)
                return BadFilename;
            try
            {
                if (!manager.ConvertAndOpenBinaryFileStream())
                    return ConversionFailed;
                // On success the stream stays open in the Manager after this method returns.
                if (manager.IsValidBinaryFile())
                    return null;
                manager.CloseBinaryFileStream();
                return InvalidBinary;
            }
            catch (ManagerException)
            {
                // Any ManagerException from converting or validating closes the stream and is
                // reported as a failed conversion; other exception types are not caught here.
                manager.CloseBinaryFileStream();
                return ConversionFailed;
            }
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
            this.lblFile = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.btnBrowse = new Toolbox.ImgButton();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            this.wizardBanner1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.wizardBanner1.Size = new System.Drawing.Size(320, 65);
            this.wizardBanner1.Subtitle = "Choose the firmware file";
            this.wizardBanner1.Title = "Firmware";
            // 
            // lblFile
            // 
            this.lblFile.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblFile.Location = new System.Drawing.Point(4, 75);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(250, 40);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Caption = "...";
            this.btnBrowse.Location = new System.Drawing.Point(260, 75);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(54, 30);
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblError
            // 
            this.lblError.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(4, 120);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(312, 80);
            this.lblError.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FirmwarePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblError);
            this.Name = "FirmwarePage";
            this.Size = new System.Drawing.Size(320, 205);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.FirmwarePage_SetActive);
            this.WizardNext += new System.ComponentModel.CancelEventHandler(this.FirmwarePage_WizardNext);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
