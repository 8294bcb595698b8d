/*
 * Routes commands that an ILoggerDevice receives to handlers supplied by the caller, and passes
 * each handler's return value back to the device as the reply. SetMessageHandlers must be called
 * first: it stores the handlers and registers IncomingCommandHandler with the device. Each command
 * kind is cast to its concrete type and given to its handler, while five error kinds share one
 * handler that also receives a readable message. While DeviceRuntime.Instance is null, no handler
 * runs and the reply stays null. Any exception during dispatch is logged and rethrown to the
 * device.
 */
using FirmwareUpdater.Device;
using FirmwareUpdater.Device.Physical;
using FirmwareUpdater.Logging;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Messages.Command;

namespace FirmwareUpdater.Proxy
{
    public class DeviceProxy
    {
        /// <summary>
        /// The shape the device calls back with: the reply is returned through the out parameter,
        /// and null means no reply.
        /// </summary>
        public delegate void CommandHandler(IFirmwareCommand command, out IFirmwareReply reply);

        /// <summary>
        /// Used for the error kinds; it receives the command together with the text chosen for it
        /// in IncomingCommandHandler.
        /// </summary>
        public delegate IFirmwareReply UploadErrorHandler(
            IFirmwareCommand command, string message);

        public delegate IFirmwareReply UploadHandler(IFirmwareCommand command);

        private readonly ILoggerDevice _device;

        private readonly UpdaterLog _updaterDiagLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");

        private UploadErrorHandler _errorHandler;
        private UploadHandler _idFlashOkHandler;
        private UploadHandler _moreProgramDataHandler;
        private UploadHandler _programDataOkHandler;
        private UploadHandler _retryHandler;
        private UploadHandler _startUploadHandler;
        private UploadHandler _terminateHandler;
        private UploadHandler _unknownHandler;
        private UploadHandler _deviceInfoHandler;
        private UploadHandler _bootPasswordHandler;

        public DeviceProxy(ILoggerDevice device)
        {
            _device = device;
        }

        public void SetMessageHandlers(UploadHandler startUploadHandler, UploadHandler deviceInfoHandler,
                                       UploadHandler bootPasswordHandler, UploadHandler idFlashOkHandler,
                                       UploadHandler unknownHandler, UploadHandler retryHandler,
                                       UploadHandler terminateHandler, UploadHandler moreProgramDataHandler,
                                       UploadHandler programDataOkHandler, UploadErrorHandler errorHandler)
        {
            _startUploadHandler = startUploadHandler;
            _deviceInfoHandler = deviceInfoHandler;
            _bootPasswordHandler = bootPasswordHandler;
            _idFlashOkHandler = idFlashOkHandler;
            _unknownHandler = unknownHandler;
            _retryHandler = retryHandler;
            _terminateHandler = terminateHandler;
            _moreProgramDataHandler = moreProgramDataHandler;
            _programDataOkHandler = programDataOkHandler;
            _errorHandler = errorHandler;

            // Registration happens only after every handler field is set, so a command delivered
            // once this call completes finds all handlers in place.
            _device.SetMessageHandlers(
                new CommandHandler(IncomingCommandHandler));

        }

        private void IncomingCommandHandler(IFirmwareCommand command, out IFirmwareReply reply)
        {
            // A null reply is what the device gets when DeviceRuntime.Instance is null.
            reply = null;
            try
            {
                switch (command.Kind)
                {
                    case CommandKind.StartUploadSdi:
                        if (DeviceRuntime.Instance != null)
                        {
                            // If a command's runtime type does not match its Kind, the cast throws
                            // InvalidCastException, which is logged and rethrown.
                            var c = (StartUploadSdiCommand) command;
                            reply = _startUploadHandler(c);
                        }
                        break;
                    case CommandKind.StartUpload:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (StartUploadCommand)command;
                            // StartUpload and StartUploadSdi both go to the same start handler.
                            reply = _startUploadHandler(c);
                        }
                        break;
                        

                    case CommandKind.MoreProgramData:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (ProgramDataMoreCommand) command;
                            reply = _moreProgramDataHandler(c);
                        }
                        break;
                    case CommandKind.IdentifyFlashOk:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (IdentifyFlashOkCommand) command;
                            reply = _idFlashOkHandler(c);
                        }
                        break;
                    case CommandKind.ProgramDataOk:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (ProgramDataOkCommand) command;
                            reply = _programDataOkHandler(c);
                        }
                        break;
                    case CommandKind.Unknown:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (UnknownCommand) command;
                            reply = _unknownHandler(c);
                        }
                        break;

                    case CommandKind.BootPassword:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (BootPasswordCommand)command;
                            reply = _bootPasswordHandler(c);
                        }
                        break;

                    case CommandKind.DeviceInfo:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (DeviceInfoCommand)command;
                            reply = _deviceInfoHandler(c);
                        }
                        break;


                    case CommandKind.ProgramDataChecksumError:
                    case CommandKind.ProgramDataAddressError:
                    case CommandKind.ProgramDataVerifyError:
                    case CommandKind.IdentifyFlashError:
                    case CommandKind.ProgramDataError:
                        if (DeviceRuntime.Instance != null)
                        {
                            string message = string.Empty;
                            // The message is chosen by runtime type rather than by Kind, and a
                            // command matching none of these types is passed on with an empty
                            // message.
                            if (command is IdentifyFlashErrorCommand)
                                message = "Flash unrecognizable";
                            else if (command is ProgramDataAddressErrorCommand)
                                message = "Upload address incorrect";
                            else if (command is ProgramDataVerifyErrorCommand)
                                message = "Verifying failed";
                            else if (command is ProgramDataErrorCommand)
                                message =
                                    "The flash device is not recognised. Please check that flash type and load address are correct";
                            else if (command is ProgramDataChecksumErrorCommand)
                                message = "Checksum error";

                            reply = _errorHandler(command, message);
                        }
                        break;
                    case CommandKind.ProgramDataRetry:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (ProgramDataRetryCommand) command;
                            reply = _retryHandler(c);
                        }
                        break;
                    case CommandKind.Terminate:
                        if (DeviceRuntime.Instance != null)
                        {
                            var c = (TerminateCommand) command;
                            reply = _terminateHandler(c);
                        }
                        break;
                    default:
                        // Any kind not listed above throws here, and the catch below logs it
                        // before rethrowing.
                        throw new ProtocolException("Unknown command " + command);
                }
                
            }
            catch (System.Exception e)
            {

                // The log records the command kind, the exception's full type name and its
                // message. The bare throw then rethrows the same exception with its stack trace
                // intact.
                _updaterDiagLog.AddError("IncomingCommandHandler : " + command.Kind + " triggered a " + e.GetType().FullName
                                        + "; Reason: " + e.Message);
                throw;
            }
        }
    }
}
