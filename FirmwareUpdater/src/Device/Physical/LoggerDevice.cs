/*
 * Runs the firmware upload conversation with a device over a LoggerSerialPort on a background
 * worker. SetMessageHandlers stores the command handler and builds the Protocol on the port. When
 * updateFirmware is set, it then starts the worker. The worker starts the protocol and waits for a
 * start-upload command. After that it loops: it receives a command, passes it to the handler and
 * sends back the handler's reply. Every ending (done, timeout, error or thread abort) writes
 * CurState and UploadResult on Manager.Instance and raises OnFileUploadComplete.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Logging;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Messages.Reply;
using FirmwareUpdater.Proxy;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Device.Physical
{
    public class LoggerDevice : ILoggerDevice
    {
        /// <summary>
        /// Created only when updateFirmware is true, so it stays null otherwise; Dispose checks for
        /// that.
        /// </summary>
        private BootstrapCommunicationThread _bootstrapCommunicationThread;
        private Protocol _protocol;
        private readonly LoggerSerialPort _port;
        private readonly bool _updateFirmware;
        /// <summary>
        /// If this is null, every command gets a null reply, and a null reply ends the upload at
        /// the first command.
        /// </summary>
        private DeviceProxy.CommandHandler _commandHandler;        
        private bool _isDisposed;

        public LoggerDevice(LoggerSerialPort port, bool updateFirmware)
        {
            _port = port;
            _updateFirmware = updateFirmware;
        }

        public event RefreshProgressHandler OnRefreshProgress;

        public event FileUploadCompleteHandler OnFileUploadComplete;

        /// <summary>
        /// The protocol is assigned before the worker is constructed because the worker's
        /// constructor starts it at once and it reads _protocol immediately.
        /// </summary>
        public void SetMessageHandlers(DeviceProxy.CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
            _protocol = new Protocol(_port);

            if (_updateFirmware)
            {
                _bootstrapCommunicationThread = new BootstrapCommunicationThread(this);
            }
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose() is the only caller and passes true. The worker is stopped before the protocol
        /// it reads from is disposed. A second call does nothing because of _isDisposed.
        /// </summary>
        private void Dispose(bool callIsFromUserCode)
        {
            if (!_isDisposed)
            {
                if (callIsFromUserCode)
                {
                    if (_bootstrapCommunicationThread != null)
                    {
                        _bootstrapCommunicationThread.StopWorker();
                    }

                    if (_protocol != null)
                        _protocol.Dispose();
                }

                _isDisposed = true;
            }
        }

        #endregion

        #region Nested Types

        private class BootstrapCommunicationThread : WorkerThread
        {
            private readonly UpdaterLog _updaterLog = UpdaterLog.GetLogger("FirmwareSeltabexUpdater");
            /// <summary>
            /// Timeouts in milliseconds. The first goes to Protocol.Start, the next two to the
            /// start-upload wait and the per-command wait, and MaxWaitForCommandByteMs is passed as
            /// the second limit to both waits.
            /// </summary>
            private const int PortOffWaitTimeMs = 3000;
            private const int MaxWaitForUploadCommandMs = 5000;
            private const int MaxWaitForCommandMs = 1000;
            private const int MaxWaitForCommandByteMs = 30;
            /// <summary>
            /// With "retryCount++ &lt; MaxRetries" a phase gets up to four waits: failures one to
            /// three log retry attempts #1 to #3, and the fourth fails the upload with Timeout.
            /// </summary>
            private const int MaxRetries = 3;
            private readonly LoggerDevice _device;

            /// <summary>
            /// The current time is appended so each worker thread gets a separate name.
            /// </summary>
            public BootstrapCommunicationThread(LoggerDevice device) :
                base("BootstrapCommunicationThread-" + DateTime.Now)
            {
                _device = device;
                StartWorker();
            }

            protected override void WorkerThreadMain()
            {
                bool exitLoop = false;
                bool receivedStartUploadCommand = false;
                int retryCount = 0;

                // Progress is reported once before the port is started, so listeners see the
                // starting ProgControl values.
                if (_device.OnRefreshProgress != null)
                    _device.OnRefreshProgress(Firmware.Manager.Instance.ProgControl);

                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // If this throws, the upload is marked Terminated and exitLoop skips the whole
                    // receive loop.
                    _device._protocol.Start(PortOffWaitTimeMs);
                }
                catch (Exception ex)
                {
                    Manager.Instance.CurState = UploadState.Idle;
                    Manager.Instance.UploadResult = UploadResult.Terminated;

                    if (_device.OnFileUploadComplete != null)
                        _device.OnFileUploadComplete();

                    _updaterLog.AddError("Failed to open the port. Exception : " + ex);
                    exitLoop = true;
                }
                Cursor.Current = Cursors.Default;

                while (!exitLoop)
                {
                    try
                    {
                        CommandKind command;
                        // The first phase waits only for the start-upload command; once it
                        // arrives, the else branch waits for ordinary commands.
                        if (!receivedStartUploadCommand)
                        {
                            if (!_device._protocol.WasStartUploadCommandReceived(MaxWaitForUploadCommandMs,
                                MaxWaitForCommandByteMs, out command))
                            {
                                if (retryCount++ < MaxRetries)
                                {
                                    _updaterLog.AddError("Failed to receive start upload message from device. Retry attempt #" +
                                                        retryCount + ".");

                                    // In this phase each retry restarts the protocol before
                                    // waiting again; the command phase below retries without a
                                    // restart.
                                    _device._protocol.Start(PortOffWaitTimeMs);
                                    continue;
                                }

                                _updaterLog.AddError(
                                    "Failed to receive start upload message from device. Terminating communication.");

                                Manager.Instance.CurState = UploadState.Idle;
                                Manager.Instance.UploadResult = UploadResult.Timeout;

                                if (_device.OnFileUploadComplete != null)
                                    _device.OnFileUploadComplete();
                                break;
                            }

                            receivedStartUploadCommand = true;
                        }
                        else if (!_device._protocol.WasCommandReceived(MaxWaitForCommandMs, MaxWaitForCommandByteMs,
                            out command))
                        {
                            if (retryCount++ < MaxRetries)
                            {
                                _updaterLog.AddError("Failed to receive the next message from device. Retry attempt #" +
                                                    retryCount + ".");
                                continue;
                            }

                            _updaterLog.AddError("Failed to receive the next message from device. Terminating communication.");

                            Manager.Instance.CurState = UploadState.Idle;
                            Manager.Instance.UploadResult = UploadResult.Timeout;

                            if (_device.OnFileUploadComplete != null)
                                _device.OnFileUploadComplete();
                            break;
                        }

                        // Reached after any received command, so the retry budget is per message,
                        // and the start-upload retries do not carry over.
                        retryCount = 0;
                        IFirmwareMessage message = _device._protocol.ReceiveMessage(command);

                        // Messages that are not commands are dropped, and the loop goes back to
                        // waiting.
                        if (message is IFirmwareCommand)
                        {
                            IFirmwareCommand incomingCommand = (IFirmwareCommand) message;
                            IFirmwareReply outgoingReply = null;

                            if (_device._commandHandler != null)
                                _device._commandHandler(incomingCommand, out outgoingReply);

                            // A missing reply or ProgramDataOkReply ends the upload. This branch
                            // sets only CurState, not UploadResult.
                            if (outgoingReply == null || outgoingReply is ProgramDataOkReply)
                            {
                                Manager.Instance.CurState = UploadState.Idle;

                                if (_device.OnFileUploadComplete != null)
                                    _device.OnFileUploadComplete();

                                exitLoop = true;
                            }
                            else
                            {
                                _device._protocol.SendOutgoingReply(outgoingReply);
                            }

                            // Fires for every handled command, including the one that ends the
                            // upload.
                            if (_device.OnRefreshProgress != null)
                                _device.OnRefreshProgress(Firmware.Manager.Instance.ProgControl);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Stop has been called. Catch this exception to prevent it being wrapped
                        // in an AppDomainUnloadedException during an application shutdown.
                        // A Stop that comes after the upload has reached its result leaves it alone.
                        if (Manager.Instance.UploadResult != UploadResult.None)
                            break;
                        Manager.Instance.CurState = UploadState.Idle;
                        Manager.Instance.UploadResult = UploadResult.Cancelled;

                        if (_device.OnFileUploadComplete != null)
                            _device.OnFileUploadComplete();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure inside the loop, including a throwing handler or send,
                        // ends the upload as Terminated.
                        Manager.Instance.CurState = UploadState.Idle;
                        Manager.Instance.UploadResult = UploadResult.Terminated;

                        if (_device.OnFileUploadComplete != null)
                            _device.OnFileUploadComplete();

                        _updaterLog.AddError("Upload interrupted. Exception : " + ex);
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
