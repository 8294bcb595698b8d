/*
 * Plays the device side of a firmware upload. Once a command handler is supplied, a background
 * worker builds firmware commands based on the kind and error flag of the given MockCommand. It
 * passes each command to the handler and compares the reply's associated kind with the one it
 * expects. The selected device type and id string from Manager.Instance shape the start-upload,
 * boot password and device info records. After sending, the worker raises the refresh-progress
 * event, resets Manager's upload state to Idle and raises the upload-complete event; aborts and
 * failures also record a Cancelled or Terminated result. Nothing runs until SetMessageHandlers is
 * called, and Dispose stops the worker that call created.
 */
namespace FirmwareUpdater.Device.Mock
{
    using System;
    using System.Text;
    using System.Threading;

    using FirmwareUpdater.Device.Physical;
    using FirmwareUpdater.Firmware;
    using FirmwareUpdater.Messages;
    using FirmwareUpdater.Messages.Record;
    using FirmwareUpdater.Messages.Command;
    using FirmwareUpdater.Proxy;
    using FirmwareUpdater.Utilities;

    public class MockDevice : ILoggerDevice, IDisposable
    {
        /// <summary>
        /// Delegate that every built command goes through; while it is null, SendReceive sends
        /// nothing and reports no match.
        /// </summary>
        private DeviceProxy.CommandHandler _commandHandler = null;
        /// <summary>
        /// Stays null until SetMessageHandlers runs, in which case Dispose has no worker to stop.
        /// </summary>
        private CommunicationThread _communicationThread = null;

        /// <summary>
        /// Its Kind and SendAsError flag decide which commands the worker builds and which reply
        /// kind it expects.
        /// </summary>
        private readonly MockCommand _mockCommand;

        // Notify subscribers of the current states.
        private RefreshProgressHandler _onRefreshProgress;
        public event RefreshProgressHandler OnRefreshProgress
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a delegate while combining.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _onRefreshProgress += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _onRefreshProgress -= value;
            }
        }

        /// <summary>
        /// Raised on every exit from the worker, whether normal, aborted or failed, and always
        /// after Manager's state is set to Idle.
        /// </summary>
        private FileUploadCompleteHandler _onFileUploadComplete;
        public event FileUploadCompleteHandler OnFileUploadComplete
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _onFileUploadComplete += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _onFileUploadComplete -= value;
            }
        }

        public MockDevice(MockCommand mockCommand)
        {
            _mockCommand = mockCommand;
        }

        /// <summary>
        /// The handler must be stored before the thread is created, because the CommunicationThread
        /// constructor starts the worker at once. With the order reversed, the worker could read a
        /// null handler and send nothing.
        /// </summary>
        public void SetMessageHandlers(DeviceProxy.CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;

            _communicationThread = new CommunicationThread(this);
        }

        private class CommunicationThread : WorkerThread
        {
            private readonly MockDevice _device;

            /// <summary>
            /// The thread name carries the local time at which the worker was created.
            /// </summary>
            public CommunicationThread(MockDevice device)
                : base("CommunicationThread-" + System.DateTime.Now)
            {
                _device = device;

                // Starting here means that constructing the object alone launches the command
                // sequence.
                StartWorker();
            }

            /// <summary>
            /// Runs once per worker: it builds the command for the mock kind, sends it and then
            /// reports completion; only MoreProgramData repeats a send.
            /// </summary>
            protected override void WorkerThreadMain()
            {
                try
                {

                    IFirmwareCommand command = null;

                    switch (_device._mockCommand.Kind)
                    {
                        // Handshake.
                        case CommandKind.StartUploadSdi:
                        // MST.
                        case CommandKind.StartUpload:
                            {
                                // With SendAsError, the id gets an "_Error" suffix, so a selected
                                // id "X" is sent as "X_Error" and no longer matches the selected
                                // one.
                                string flashId = Manager.Instance.SelectedDeviceIdStr;
                                if (_device._mockCommand.SendAsError)
                                {
                                    flashId += "_Error";
                                }

                                // AirTalk is the only type given a different set of record
                                // arguments; GOES and every other type share the same values.
                                if (Utilities.DeviceType.GOES == Manager.Instance.SelectedDeviceType)
                                    command = new StartUploadCommand(
                                        new StartUploadRecord(5, 6, 0x405, 1, Encoding.ASCII.GetBytes(flashId))
                                    );
                                else if (Manager.Instance.SelectedDeviceType == Utilities.DeviceType.AirTalk)
                                    command = new StartUploadCommand(
                                        new StartUploadRecord(1, 0, 0x805, 1, Encoding.ASCII.GetBytes(flashId))
                                    );
                                else
                                    command = new StartUploadCommand(
                                        new StartUploadRecord(5, 6, 0x405, 1, Encoding.ASCII.GetBytes(flashId))
                                    );
                            } break;

                        case CommandKind.MoreProgramData:
                            {
                                // A two-byte, zero-filled record is the whole payload, and the
                                // same command object is resent on each pass of the loop below.
                                byte[] programDataRecord = new byte[2];

                                IFirmwareReply reply;

                                command = new ProgramDataMoreCommand(programDataRecord);

                                // Resends while the reply's kind is MoreProgramData, pausing 10 ms
                                // between sends. The loop ends on any other reply kind, a null
                                // reply or a missing handler. For example, three MoreProgramData
                                // replies followed by a ProgramDataOk reply give four sends.
                                while (SendReceive(command, _device._mockCommand.Kind, out reply))
                                {
                                    Thread.Sleep(10);
                                }
                            } break;

                        case CommandKind.ProgramDataRetry:
                            {
                                byte[] programDataRecord = new byte[2];

                                IFirmwareReply reply;

                                command = new ProgramDataMoreCommand(programDataRecord);

                                // Forces a retry.
                                SendReceive(command, (_device._mockCommand.SendAsError ? CommandKind.ProgramDataRetry :
                                    CommandKind.MoreProgramData), out reply);

                                // Both sends go out in this order whatever the first reply is.
                                // Their match results are not read, so SendAsError changes only
                                // the expected kind passed in, not which commands are sent.
                                command = new ProgramDataRetryCommand();

                                SendReceive(command, (_device._mockCommand.SendAsError ? CommandKind.ProgramDataRetry :
                                    CommandKind.MoreProgramData), out reply);
                            } break;

                        case CommandKind.ProgramDataChecksumError:
                            {
                                command = new ProgramDataChecksumErrorCommand();
                            } break;

                        case CommandKind.ProgramDataAddressError:
                            {
                                command = new ProgramDataAddressErrorCommand();
                            } break;

                        case CommandKind.ProgramDataVerifyError:
                            {
                                command = new ProgramDataVerifyErrorCommand();
                            } break;

                        case CommandKind.ProgramDataError:
                            {
                                command = new ProgramDataErrorCommand();
                            } break;

                        case CommandKind.IdentifyFlashError:
                            {
                                command = new IdentifyFlashErrorCommand();
                            } break;

                        case CommandKind.ProgramDataOk:
                            {
                                command = new ProgramDataOkCommand();
                            } break;

                        case CommandKind.Unknown:
                            {
                                command = new UnknownCommand();
                            } break;

                        case CommandKind.IdentifyFlashOk:
                            {
                                command = new IdentifyFlashOkCommand();
                            } break;

                        case CommandKind.Terminate:
                            {
                                command = new TerminateCommand();
                            } break;

                        // Non-MST.
                        case CommandKind.BootPassword:
                            {
                                // The board id is the selected device type's enum value cast to
                                // byte; SendAsError replaces it with the byte value of
                                // DeviceType.Undefined.
                                byte boardId = (byte)Manager.Instance.SelectedDeviceType;
                                if (_device._mockCommand.SendAsError)
                                {
                                    boardId = (byte)DeviceType.Undefined;
                                }
                                command = new BootPasswordCommand(new BootPasswordRecord(boardId));

                            } break;

                        // Non-MST.
                        case CommandKind.DeviceInfo:
                            {
                                // The record carries the selected type's byte value plus fixed
                                // numeric fields that SendAsError does not affect.
                                DeviceInfoRecord record = new DeviceInfoRecord((byte)Manager.Instance.SelectedDeviceType,
                                    5, 6);
                                command = new DeviceInfoCommand(record);
                            } break;
                    }

                    // The program data kinds have sent their commands; every other command is sent here.
                    if (_device._mockCommand.Kind != CommandKind.MoreProgramData && _device._mockCommand.Kind != CommandKind.ProgramDataRetry)
                    {
                        IFirmwareReply reply;
                        // A kind with no case above leaves command null, and null is what the
                        // handler receives. The reply and match result are not used here; only an
                        // exception from the handler changes the outcome, by reaching a catch
                        // below.
                        SendReceive(command, _device._mockCommand.Kind, out reply);
                    }

                    {
                        // Progress is reported with Manager's current ProgControl before the state
                        // is reset; this path leaves UploadResult unchanged.
                        if (_device._onRefreshProgress != null)
                            _device._onRefreshProgress(Firmware.Manager.Instance.ProgControl);

                        // Reset the state variable.
                        Manager.Instance.CurState = UploadState.Idle;

                        if (_device._onFileUploadComplete != null)
                            _device._onFileUploadComplete();
                    }
                }
                catch (ThreadAbortException)
                {
                    // Reached when the worker thread is aborted; the upload is recorded as
                    // Cancelled, and subscribers still get the completion event.
                    Manager.Instance.CurState = UploadState.Idle;
                    Manager.Instance.UploadResult = UploadResult.Cancelled;

                    if (_device._onFileUploadComplete != null)
                        _device._onFileUploadComplete();
                }
                catch (Exception)
                {
                    // Any other failure, including an exception thrown by the command handler,
                    // ends as Terminated with the same completion event.
                    Manager.Instance.CurState = UploadState.Idle;
                    Manager.Instance.UploadResult = UploadResult.Terminated;

                    if (_device._onFileUploadComplete != null)
                        _device._onFileUploadComplete();
                }
            }

            /// <summary>
            /// Returns true only when the handler produced a non-null reply whose AssociatedKind
            /// equals replyKind; a missing handler or a null reply gives false.
            /// </summary>
            private bool SendReceive(IFirmwareCommand command, CommandKind replyKind, out IFirmwareReply reply)
            {
                bool match = false;
                reply = null;

                try
                {
                    if (_device._commandHandler != null)
                    {
                        _device._commandHandler(command, out reply);
                    }

                }
                finally
                {
                    // The finally block computes match even when the handler throws, but the
                    // exception still propagates, so the caller never receives that value.
                    if (reply != null)
                    {
                        match = (replyKind == reply.AssociatedKind);
                    }
                }

                return match;
            }

        }

        /// <summary>
        /// Set once the first Dispose call runs, so later calls do nothing.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Disposes lower tier's worker thread.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the user-code path stops the worker, while the flag is set either way, so the
        /// worker is stopped at most once.
        /// </summary>
        private void Dispose(bool callIsFromUserCode)
        {
            if (!_isDisposed)
            {
                if (callIsFromUserCode && _communicationThread != null)
                {
                    _communicationThread.StopWorker();
                }

                _isDisposed = true;
            }
        }
    }
}
