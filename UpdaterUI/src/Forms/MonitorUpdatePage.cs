/*
 * Drives one firmware upload from a wizard page and reports progress and the outcome. When the
 * page becomes active, it starts a background thread that blocks on a reset event and then starts
 * the upload on the UI thread. AirTalk, GOES and SDI devices upload through a logger port whose
 * device raises progress and completion callbacks. Ubicom devices upload through a YModem transfer
 * that raises its own progress, status, error and stop events. Each path ends in
 * FileUploadComplete, which sets the event; the waiting thread then tidies up, writes the result
 * message and notes into the shared context, and presses Next.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using Wizard;
using Toolbox;
using UpdaterUI.Forms;
using UpdaterUI.Utilities;
using FirmwareUpdater;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Device;
using FirmwareUpdater.Utilities;
using FirmwareUpdater.Logging;
using FirmwareUpdater.Device.Ubicom;
using FirmwareUpdater.Device.Physical;

namespace UpdaterUI.Forms
{
    public class MonitorUpdatePage : InternalWizardPage
    {
        #region Constants
        /// <summary>
        /// Shown in the status label on each progress refresh of a port-based upload; it matches
        /// the label's designer text.
        /// </summary>
        public const string FormatUploadStarting = @"Upload in progress, please wait...";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Shared with the wizard: supplies the device, port and model, and receives the Message
        /// and Notes that describe the outcome.
        /// </summary>
        private readonly Context _context;
        private readonly UpdaterLog _updaterLog = UpdaterLog.GetLogger("FirmwareUpdater");
        /// <summary>
        /// Receives exception details, which are kept apart from the user-facing upload log.
        /// </summary>
        private readonly UpdaterLog _updaterDiagLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");

        /// <summary>
        /// Port chosen by device type for non-Ubicom uploads; UpdateComplete stops it when it is
        /// not null.
        /// </summary>
        private ILoggerPort _port;
        /// <summary>
        /// Created only for Ubicom uploads.
        /// </summary>
        private YModem _yModem;

        /// <summary>
        /// Background thread that waits on _updateCompleteEvent, so the end-of-upload work runs off
        /// the UI thread.
        /// </summary>
        private Thread _updateComplete;
        /// <summary>
        /// Starts unsignalled and is set once by FileUploadComplete; this releases the
        /// UpdateComplete thread.
        /// </summary>
        private ManualResetEvent _updateCompleteEvent;

        /// <summary>
        /// Maps each handled upload result to the note shown to the user; None maps to an empty
        /// note, and any result not listed makes GetAcknowledgementValue throw.
        /// </summary>
        private static readonly Dictionary<UploadResult, String> s_uploadResultMap;
        /// <summary>
        /// Bytes represented by one progress-bar step; starts at 1024 and follows the record's
        /// MaxProgDataSize when that is nonzero.
        /// </summary>
        private ushort _currentMaxProgSize;
        /// <summary>
        /// Sent byte count from the previous progress callback, used to detect forward progress or
        /// a restart.
        /// </summary>
        private uint _oldSentProgSize;
        /// <summary>
        /// Set when progress is initialised; elapsed time is measured from here.
        /// </summary>
        private DateTime _startTime;
        private DateTime _currentTime;
        #endregion Fields

        /// <summary>
        /// Fills the result-to-note map once for all instances. The map holds seven entries, and
        /// Add throws if any key repeats.
        /// </summary>
        static MonitorUpdatePage()
        {
            s_uploadResultMap = new Dictionary<UploadResult, string>();
            s_uploadResultMap.Add(UploadResult.Passed, @"Firmware update successful.");
            s_uploadResultMap.Add(UploadResult.Failed, @"Firmware update failed!");
            s_uploadResultMap.Add(UploadResult.Cancelled, @"Firmware update cancelled!");
            s_uploadResultMap.Add(UploadResult.Terminated, @"Firmware update terminated!");
            s_uploadResultMap.Add(UploadResult.Timeout, @"Device not detected. Firmware update cancelled!");
            s_uploadResultMap.Add(UploadResult.UnsupportedBootstrap, @"Device bootstrap version is not supported. Firmware update cancelled!");

            s_uploadResultMap.Add(UploadResult.None, @"");
        }
       
        /// <summary>
        /// Stores the shared context; the port is created later, per upload.
        /// </summary>
        public MonitorUpdatePage(Context context)
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            _context = context;
            _port = null;
        }
       
        /// <summary>
        /// Runs when the wizard shows the page. The waiting thread has to exist before StartUpdate
        /// runs, because StartUpdate can complete synchronously and set the event.
        /// </summary>
        private void MonitorUpdatePage_SetActive(Object sender, CancelEventArgs e)
        {
            this.Caption = AppUtils.GetAssemblyTitle();
            lblElapsedTime.Text = String.Empty;

            // Resets the shared manager state for a new upload.
            Manager.Instance.CurState = UploadState.NoBinaryHex;
            // Disables wizard navigation while the upload runs; UpdateComplete presses Next when
            // it is done.
            SetWizardButtons(WizardButtons.None);

            _updateCompleteEvent = new ManualResetEvent(false);
            // Made a background thread so it does not keep the process alive if the app closes
            // while it is still waiting.
            _updateComplete = new Thread(UpdateComplete);
            _updateComplete.IsBackground = true;
            _updateComplete.Name = @"UpdateCompleteThread" + DateTime.Now;
            _updateComplete.Start();
            StartUpdate();
        }

        /// <summary>
        /// Resets progress counters and result flags, builds the transport for the selected device,
        /// and starts the worker threads. Any exception marks the upload Failed and completes it,
        /// so the waiting thread is always released on this path.
        /// </summary>
        private void StartUpdate()
        {
            try
            {
                ControlUtilities.ShowWaitScreen();
                // Paired with IdleDetection.Resume in UpdateComplete.
                IdleDetection.Pause();    // make sure idle detection doesn't interfere with upload
                Manager.Instance.ProgControl.SentProgDataSize = 0;
                ClearProgress();
                
                // SDI uploads track segments, so their segment and size counters are cleared as
                // well.
                if (Manager.Instance.SelectedDeviceType == DeviceType.SDI)
                {
                    Manager.Instance.ProgControl.TotalSegmentNbr = 0;
                    Manager.Instance.ProgControl.CurSegmentNbr = 0;
                    Manager.Instance.ProgControl.CurSegmentReadSize = 0;
                    Manager.Instance.ProgControl.MaxProgDataSize = 0;
                    Manager.Instance.ProgControl.TotalReadSize = 0;
                }

                Manager.Instance.UploadResult = UploadResult.None;
                Manager.Instance.ProgControl.IsReprogramming = false;
                // UpdateComplete reads this to warn that the device may be left unusable after a
                // failure part way through.
                Manager.Instance.HasProgrammingStarted = false;

                if (_context.Device != DeviceType.Ubicom)
                {
                    // Called before LoadProgramControl, so the bar maximum uses the FileSizeB
                    // value present at this moment.
                    InitializeProgress();
                    Manager.Instance.LoadProgramControl();
                    _updaterLog.Add(@"*** Starting Upload ***");
                    _updaterLog.Add(@"Device: " + _context.Device);
                    _updaterLog.Add(@"Port: " + _context.Port);

                    StatusMessage(@"Listening on " + _context.Port + @" for " + _context.Model + @" ...");
                    Thread.Sleep(200);

                    switch (_context.Device)
                    {
                        case DeviceType.AirTalk:
                            Manager.Instance.Checksum = ChecksumState.NotUsed;
                            _port = new RVT2Port(_context.PortName);
                            break;
                        case DeviceType.GOES:
                            Manager.Instance.Checksum = ChecksumState.NotUsed;
                            _port = new G5Port(_context.PortName);
                            break;
                        case DeviceType.SDI:
                            Manager.Instance.Checksum = ChecksumState.NotUsed;
                            _port = new SDIPort(_context.PortName);
                            break;
                        // For an unsupported device the upload ends at once with result None: the
                        // note becomes empty and no message is set by UpdateComplete.
                        default:
                            StatusMessage(@"Device " + _context.Device + " cannot be programmed at this time.");
                            FileUploadComplete();
                            return;
                    }

                    // Progress and completion are driven from here on by the device's callbacks.
                    _port.Device.OnRefreshProgress += RefreshUpdateProgress;
                    _port.Device.OnFileUploadComplete += FileUploadComplete;
                }
                else
                {
                    // The Ubicom path scales the bar to percent and leaves its steps to the YModem
                    // events below.
                    InitializeProgressUbicom();
                    _updaterLog.Add(@"*** Starting Upload ***");
                    _updaterLog.Add(@"Device: " + _context.Device);
                    _updaterLog.Add(@"Port: " + _context.Port);
                    StatusMessage(@"Starting communications with Ubicom");
                    _yModem = new YModem(Manager.Instance.HexFilenameAndPath, _context.PortName);
                    _yModem.ProgressIncremented += OnIncrementProgress;
                    _yModem.ProgressReset += OnSetProgress;
                    _yModem.ProgramStopped += OnCompleted;
                    _yModem.ErrorAdded += OnAddError;
                    _yModem.StatusChanged += OnSetStatus;
                    _yModem.ProgressUpdated += OnRefreshProgress;
                    // The seven subscriptions here are removed in OnCompleted.
                    _yModem.MaxSet += OnSetMax;
                }

                WorkerThread.GoWorkerThreads();
            }
            catch (Exception ex)
            {
                // Logs the exception type and full text to the diagnostic log.
                _updaterDiagLog.AddError(String.Format(@"Exception : {0} {1}", ex.GetType().FullName, ex));
                Manager.Instance.UploadResult = UploadResult.Failed;
                FileUploadComplete();
            }
            finally
            {
                // Runs on success and on failure, so the wait screen never stays up.
                ControlUtilities.HideWaitScreen();
            }
        }

        /// <summary>
        /// Blocks until the upload signals completion, records the end time, and releases the port
        /// and the binary file stream. It then turns UploadResult into the context's Message and
        /// Notes and moves the wizard on.
        /// </summary>
        private void UpdateComplete()
        {
            if (_updateCompleteEvent != null)
            {
                _updateCompleteEvent.WaitOne();
            }
            Manager.Instance.ProgrammingEndTime = DateTime.Now;
            IdleDetection.Resume();
            
            try
            {
                if (_port != null)
                {
                    _port.Stop();
                }
                
                Manager.Instance.CloseBinaryFileStream();

                // Passed and UnsupportedBootstrap replace the note set by FileUploadComplete. The
                // four failure results replace it only if programming had started or the firmware
                // type was incompatible, and otherwise keep the note from the map. None leaves
                // both fields untouched.
                switch (Manager.Instance.UploadResult)
                {
                    case UploadResult.Passed:
                        _context.Message = String.Format(@"{0} has been successfully updated to {1}.",
                                                         _context.Model, Manager.Instance.ToFirmwareVersion);
                        _context.Notes = String.Empty;
                        break;
                        
                    case UploadResult.UnsupportedBootstrap:
                        _context.Message = String.Format(@"Unable to update the {0} to {1}.",
                                                         _context.Model, Manager.Instance.ToFirmwareVersion);
                        _context.Notes = String.Format(
                                         @"The selected model {0} cannot be programmed in the field. Please contact GARRERIA at 1.800.555.0100 for support.",
                                         _context.Model);
                        break;
                        
                    case UploadResult.Failed:
                    case UploadResult.Cancelled:
                    case UploadResult.Terminated:
                    case UploadResult.Timeout:
                        _context.Message = String.Format(@"Failed to update the {0} to {1}.",
                                                         _context.Model, Manager.Instance.ToFirmwareVersion);
                        if (Manager.Instance.HasProgrammingStarted)
                            _context.Notes = @"The device may not be useable by the datalogger until a successful firmware update is performed.";
                        else if (Manager.Instance.UploadResultCode == UploadResultCode.IncompatibleType)
                            _context.Notes = @"Incompatible firmware for selected model " + _context.Model + ". Please try again.";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors during cleanup are only logged, so the wizard still advances below.
                _updaterDiagLog.AddError(String.Format(@"Exception : {0} {1}", ex.GetType().FullName, ex));
            }

            // Always reached, so the page never stays with navigation disabled.
            PressNextButton(WizardButtons.Next);
        }

        /// <summary>
        /// Called from the background thread, so it re-posts itself to the UI thread before
        /// touching the wizard.
        /// </summary>
        private void PressNextButton(WizardButtons buttons)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { buttons };
                BeginInvoke(new PressButtonHandler(PressNextButton), args);
                return;
            }

            PressButton(buttons);
        }

        /// <summary>
        /// Safe to call from any thread; calls from other threads are queued to the UI thread with
        /// BeginInvoke.
        /// </summary>
        private void StatusMessage(String message)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { message };
                BeginInvoke(new StatusMessageHandler(StatusMessage), args);
                return;
            }

            lblMessage.Text = message;
        }

        /// <summary>
        /// Marshals to the UI thread, then sets the result note and the event. It can be reached
        /// from a device callback, from the YModem stop event or from the error path in
        /// StartUpdate.
        /// </summary>
        private void FileUploadComplete()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new FileUploadCompleteHandler(FileUploadComplete));
                return;
            }

            _context.Notes = GetAcknowledgementValue(Manager.Instance.UploadResult);
            if (_updateCompleteEvent != null)
            {
                _updateCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Throws ArgumentException for any result that is not in the map.
        /// </summary>
        private static String GetAcknowledgementValue(UploadResult resultType)
        {
            if (s_uploadResultMap.ContainsKey(resultType))
            {
                return s_uploadResultMap[resultType];
            }

            throw new ArgumentException(@"Invalid upload result!");
        }

        private void ClearProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ClearProgressHandler(ClearProgress));
                return;
            }

            pbUpload.Value = 0;
        }

        /// <summary>
        /// Example: a 5000-byte integer file size gives 5000 / 1024 = 4 steps, plus 1, so the
        /// maximum is 5.
        /// </summary>
        private void InitializeProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new InitializeProgressHandler(InitializeProgress));
                return;
            }

            // Show progress bar adjusted for 1 kb file progress increment, must be adjusted if
            // MaxProgDataSize differs in subsequent record(s).
            // Default is Maximum progress value. Programmer with nonzero MaxProgDataSize will adjust
            // progress.
            _currentMaxProgSize = 1024;
            pbUpload.Minimum = 0;
            pbUpload.Maximum = (int)(Manager.Instance.ProgControl.FileSizeB / _currentMaxProgSize) + 1;
            pbUpload.Value = 0;
            lblElapsedTime.Text = String.Empty;
            // Starts from the count that StartUpdate just cleared, so the first callback with any
            // bytes sent counts as progress.
            _oldSentProgSize = Manager.Instance.ProgControl.SentProgDataSize;

            // Stopwatch start
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Touches controls directly, so it must be called on the UI thread, as StartUpdate does.
        /// </summary>
        private void InitializeProgressUbicom()
        {
            // Show progress bar to 100 percent (default)
            pbUpload.Minimum = 0;
            pbUpload.Maximum = 100;
            pbUpload.Value = 0;
            lblElapsedTime.Text = String.Empty;
            // Stopwatch start
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Handles one progress record from the device and rescales the bar if the record's chunk
        /// size differs. If the sent count fell back by more than one chunk, the bar jumps to sent
        /// / chunk. Otherwise any forward progress moves the bar one step, whatever the number of
        /// bytes sent.
        /// </summary>
        private void RefreshUpdateProgress(ProgControlRecord record)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { record };
                BeginInvoke(new RefreshProgressHandler(RefreshUpdateProgress), args);
                return;
            }

            StatusMessage(FormatUploadStarting);

            // Example: a record with MaxProgDataSize 512 and FileSizeB 5000 resets the bar to 0
            // with maximum 5000 / 512 + 1 = 10.
            if (record.MaxProgDataSize > 0 && record.MaxProgDataSize != _currentMaxProgSize)
            {
                _currentMaxProgSize = record.MaxProgDataSize;
                int maxValue = (int)(record.FileSizeB / _currentMaxProgSize) + 1;

                pbUpload.Value = 0;
                pbUpload.Maximum = maxValue;
            }

            _currentTime = DateTime.Now;
            TimeSpan elapsedTime = _currentTime - _startTime;
            lblElapsedTime.Text = elapsedTime.ToStrInSec() + @" seconds";

            // Example: with a 1024-byte chunk, old 10240 and new 4096, 10240 > 5120, so the bar
            // shows 4096 / 1024 = 4.
            if (_oldSentProgSize > record.SentProgDataSize + _currentMaxProgSize)
            {
                pbUpload.Value = (int)(record.SentProgDataSize / _currentMaxProgSize);
                _oldSentProgSize = record.SentProgDataSize;
            }
            else if (record.SentProgDataSize > _oldSentProgSize)
            {
                // The step stops once the full file size has been sent; the count is still
                // recorded below.
                if (record.SentProgDataSize < record.FileSizeB)
                {
                    // Grows the maximum instead of setting Value past it, because more callbacks
                    // can arrive than the bar estimated.
                    if (pbUpload.Value >= pbUpload.Maximum)
                    {
                        pbUpload.Maximum = pbUpload.Maximum + 1;
                    }
                    pbUpload.Value = pbUpload.Value + 1;
                }
                _oldSentProgSize = record.SentProgDataSize;
            }
        }

        /// <summary>
        /// Updates only the elapsed-time label; the bar is moved by the other YModem events.
        /// </summary>
        private void OnRefreshProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new YModem.RefreshHandler(OnRefreshProgress));
                return;
            }
            _currentTime = DateTime.Now;
            TimeSpan elapsedTime = _currentTime - _startTime;
            lblElapsedTime.Text = elapsedTime.ToStrInSec() + @" seconds";
        }

        private void OnIncrementProgress(int increment)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { increment };
                BeginInvoke(new YModem.ProgressHandler(OnIncrementProgress), args);
                return;
            }

            // Ignores an increment that would pass Maximum rather than clamping to it, because a
            // ProgressBar throws when Value exceeds Maximum.
            if (pbUpload.Value + increment <= pbUpload.Maximum)
            {
                pbUpload.Value += increment;
            }
        }

        private void OnSetMax(int value)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { value };
                BeginInvoke(new YModem.ProgressHandler(OnSetMax), args);
                return;
            }
            pbUpload.Maximum = value;
        }

        private void OnSetProgress(int value)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { value };
                BeginInvoke(new YModem.ProgressHandler(OnSetProgress), args);
                return;
            }

            pbUpload.Value = value;
        }

        /// <summary>
        /// Removes all seven YModem subscriptions before completing, so later events from the
        /// transfer no longer reach this page.
        /// </summary>
        private void OnCompleted(int value)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] { value };
                BeginInvoke(new YModem.ProgressHandler(OnCompleted), args);
                return;
            }

            _yModem.ProgressIncremented -= OnIncrementProgress;
            _yModem.ProgressReset -= OnSetProgress;
            _yModem.ProgramStopped -= OnCompleted;
            _yModem.ErrorAdded -= OnAddError;
            _yModem.StatusChanged -= OnSetStatus;
            _yModem.ProgressUpdated -= OnRefreshProgress;
            _yModem.MaxSet -= OnSetMax;

            FileUploadComplete();
        }

        /// <summary>
        /// Shows the error as the status line and also writes it to the upload log.
        /// </summary>
        private void OnAddError(String error)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] {error};
                BeginInvoke(new YModem.StatusErrorHandler(OnAddError), args);
                return;
            }

            StatusMessage(error);
            _updaterLog.AddError(error);
        }

        private void OnSetStatus(String currentStatus)
        {
            if (InvokeRequired)
            {
                Object[] args = new Object[] {currentStatus};
                BeginInvoke(new YModem.StatusErrorHandler(OnSetStatus), args);
                return;
            }

            StatusMessage(currentStatus);
        }

        #region IDisposable implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's components container, then lets the base class release the
            // rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable implementation

        #region Window Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.pbUpload = new System.Windows.Forms.ProgressBar();
            this.lblElapsedTimeTitle = new System.Windows.Forms.Label();
            this.lblElapsedTime = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // WizardBanner
            // 
            this.wizardBanner1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizardBanner1.Subtitle = "";
            this.wizardBanner1.Title = "Monitor Update";
            this.wizardBanner1.Size = new System.Drawing.Size(320, 65);
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.Black;
            this.lblMessage.Location = new System.Drawing.Point(0, 131);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(318, 30);
            this.lblMessage.Text = "Upload in progress, please wait...\r\n";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pbUpload
            // 
            this.pbUpload.Location = new System.Drawing.Point(12, 182);
            this.pbUpload.Name = "pbUpload";
            this.pbUpload.Size = new System.Drawing.Size(297, 20);
            // 
            // lblElapsedTimeTitle
            // 
            this.lblElapsedTimeTitle.Location = new System.Drawing.Point(12, 164);
            this.lblElapsedTimeTitle.Name = "lblElapsedTimeTitle";
            this.lblElapsedTimeTitle.Size = new System.Drawing.Size(103, 20);
            this.lblElapsedTimeTitle.Text = "Elapsed time:";
            this.lblElapsedTimeTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // lblElapsedTime
            // 
            this.lblElapsedTime.Location = new System.Drawing.Point(118, 164);
            this.lblElapsedTime.Name = "lblElapsedTime";
            this.lblElapsedTime.Size = new System.Drawing.Size(191, 20);
            this.lblElapsedTime.Text = "hh:mm:ss seconds";
            this.lblElapsedTime.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(0, 75);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(318, 50);
            this.label1.Text = "Device firmware update in progress.\r\nDO NOT remove power from the device or datalogger.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // MonitorUpdatePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pbUpload);
            this.Controls.Add(this.lblElapsedTimeTitle);
            this.Controls.Add(this.lblElapsedTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblMessage);
            this.Name = "MonitorUpdatePage";
            this.Size = new System.Drawing.Size(320, 205);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.MonitorUpdatePage_SetActive);
            this.Controls.SetChildIndex(this.lblMessage, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.wizardBanner1, 0);
            this.Controls.SetChildIndex(this.lblElapsedTime, 0);
            this.Controls.SetChildIndex(this.lblElapsedTimeTitle, 0);
            this.Controls.SetChildIndex(this.pbUpload, 0);
            this.ResumeLayout(false);
        }

        #endregion Window Designer generated code

        #region Window Designer Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar pbUpload;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblElapsedTimeTitle;
        private System.Windows.Forms.Label lblElapsedTime;
        /// <summary>
        /// Red warning label telling the user not to remove power during the update.
        /// </summary>
        private System.Windows.Forms.Label label1;

        #endregion Window Designer Fields

        #region Delegates

        /// <summary>
        /// Delegate types that let the handlers above re-post themselves to the UI thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void StatusMessageHandler(String message);

        private delegate void PressButtonHandler(WizardButtons buttons);

        private delegate void ClearProgressHandler();

        private delegate void InitializeProgressHandler();

        #endregion Delegates
    }
}
