/*
 * Drives the host side of a firmware upload. A single runtime object wraps the connected device in
 * a DeviceProxy and registers static handlers, one per device command, and each handler turns a
 * command into the reply to send back. All handlers read and write shared upload state on
 * Manager.Instance: the open binary file, the ProgControl address and size counters, and the
 * current state and result. A start-upload command resets the counters. Each more-data or retry
 * command reads the next chunk, or the same chunk again, from the file. An unknown command rewinds
 * to a computed reprogramming address, and ok, terminate and error commands end the upload.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;

using FirmwareUpdater.Device.Physical;
using FirmwareUpdater.Device;
using FirmwareUpdater.Proxy;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Messages.Command;
using FirmwareUpdater.Messages.Reply;
using FirmwareUpdater.Messages.Record;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;
using FirmwareUpdater.Logging;

using System.Windows.Forms;

namespace FirmwareUpdater
{
    #region FirmwareUpdater

    public class DeviceRuntime
    {
        #region Fields

        /// <summary>
        /// Holds the single runtime; it is null until Create runs and again after Destroy, so
        /// Instance returns null outside that window.
        /// </summary>
        private static DeviceRuntime s_singleton = null;
        /// <summary>
        /// Shared diagnostic logger that receives the error messages from the helper methods and
        /// from ProcErrorCommand.
        /// </summary>
        private static readonly UpdaterLog s_updaterDiagLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");

        /// <summary>
        /// Subtracted from an absolute program address in CalcReprogStartAddress to get the offset
        /// that the reprogramming ranges are compared against.
        /// </summary>
        private const uint BaseOffsetAddress = 0x1000000;        

        #endregion

        #region Construction

        public static DeviceRuntime Instance
        {
            get
            {
                return s_singleton;
            }
        }

        DeviceProxy deviceProxy;
        public DeviceProxy DeviceProxy
        {
            get
            {
                return this.deviceProxy;
            }

            private set
            {
                this.deviceProxy = value;
            }
        }

        /// <summary>
        /// Builds the runtime exactly once; a second call without Destroy in between throws instead
        /// of replacing the instance. Start must still be called before any device traffic is
        /// handled.
        /// </summary>
        public static void Create()
        {
            if (s_singleton != null)
            {
                throw new ApplicationException("Runtime singleton instance already created.");
            }
            s_singleton = new DeviceRuntime();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calls Stop before dropping the instance, so the proxy reference is cleared too; it does
        /// nothing when no instance exists, and afterwards Create may be called again.
        /// </summary>
        public static void Destroy()
        {
            if (s_singleton != null)
            {
                s_singleton.Stop();
                s_singleton = null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private DeviceRuntime()
        {
        }

        public void Start(ILoggerDevice device)
        {
            // A new proxy is made on each Start, and any earlier proxy reference is simply
            // overwritten.
            DeviceProxy = new DeviceProxy(device);

            // The handlers are passed by position, so their order must match the parameter order
            // that SetMessageHandlers declares.
            DeviceProxy.SetMessageHandlers(
                OnStartUploadCommand, OnDeviceInfoCommand, OnBootPasswordCommand, 
                OnIdentifyFlashOkCommand, OnUnknownCommand, OnProgramDataRetryCommand, 
                OnTerminateCommand, OnProgramDataMoreCommand, OnProgramDataOkCommand,
                OnErrorCommand
            );
        }

        /// <summary>
        /// Only clears the proxy reference; the shared upload state in Manager.Instance is left as
        /// it is.
        /// </summary>
        public void Stop()
        {
            DeviceProxy = null;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Accepts either start-upload command form; any other type means a dispatch mistake and
        /// throws, rather than producing an error reply.
        /// </summary>
        private static IFirmwareReply OnStartUploadCommand(IFirmwareCommand command)
        {
            if (!((command is StartUploadCommand) || (command is StartUploadSdiCommand)))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            //clear the counter before uploading process
            Manager.Instance.ProgControl.SentProgDataSize = 0;

            //get the start time of the programming data
            Manager.Instance.ProgrammingStartTime = System.DateTime.Now;

            // Both command types carry the same record type, so one variable serves either form.
            StartUploadRecord rec = (command is StartUploadCommand) ? ((StartUploadCommand)command).Record : ((StartUploadSdiCommand)command).Record;
            // With no record, the device id and bootstrap checks are skipped and the upload starts
            // anyway.
            if (rec != null)
            {
                // Compared as strings against the id the user selected; a mismatch ends the upload
                // through ProcErrorCommand with IncompatibleType.
                if (rec.DeviceIdStr != Manager.Instance.SelectedDeviceIdStr)
                {
                    return ProcErrorCommand("Failed to start upload. Device Ids do not match! Expected " +
                        Manager.Instance.SelectedDeviceIdStr + ", received " + rec.DeviceIdStr,
                        UploadResult.Failed, UploadResultCode.IncompatibleType);
                }

                // Only bootstrap version 5 revision 5 is rejected here; any other version is
                // accepted and recorded below.
                if ((rec.BootCodeVersion.Version == 5) && (rec.BootCodeVersion.Revision == 5))
                {
                    return ProcErrorCommand("Cannot update devices with bootstrap version " +
                        rec.BootCodeVersion + ". Please contact Example Support at 1.800.555.0100 for support.", 
                        UploadResult.UnsupportedBootstrap, UploadResultCode.IncompatibleBootstrapVersion);
                }

                Manager.Instance.FromBootCodeVersion = rec.BootCodeVersion.ToString();
            }

            Manager.Instance.HasProgrammingStarted = true;
            // Marks the first chunk as a segment start, so the first PreprocProgramReq sends at
            // CurProgAddr instead of advancing past it.
            Manager.Instance.ProgControl.IsStartOfSegment = true; /* first segment */
            // A restart after OnUnknownCommand set Reprogramming goes back to normal programming;
            // other states are left untouched.
            if (Manager.Instance.CurState == UploadState.Reprogramming)
            {
                Manager.Instance.CurState = UploadState.Programming;
            }

            // SDI devices get a reply with no address; other devices are told the address the data
            // starts at, which after a reprogram is the recomputed CurProgAddr.
            IFirmwareReply reply = (Manager.Instance.SelectedDeviceType == DeviceType.SDI) ?
                (IFirmwareReply) new StartUploadSdiReply() :
                (IFirmwareReply) new StartUploadReply(command, Manager.Instance.ProgControl.CurProgAddr);

            return reply;
        }

        /// <summary>
        /// Rewinds the upload to the start of the address range holding CurProgAddr and moves the
        /// file pointer to match, ready for a fresh start-upload; the reply stays null on every
        /// path.
        /// </summary>
        private static IFirmwareReply OnUnknownCommand(IFirmwareCommand command)
        {
            if (!(command is UnknownCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            IFirmwareReply reply = null;

            //CalcReprogStartAddress is called to determine the
            //Address at which reprogramming should continue.
            if (!CalcReprogStartAddress(Manager.Instance.ProgControl.StartProgAddr, 
                Manager.Instance.ProgControl.CurProgAddr, ref Manager.Instance.ProgControl.CurProgAddr))
            {
                // Reached when the address lies below StartProgAddr or outside the ranges that
                // CalcReprogStartAddress knows, so the upload fails.
                reply = ProcErrorCommand("calculating reprogramming start address");
            }
            else
            {
                // Bytes already covered are derived from the new address; for example, start
                // 0x01000000 and current 0x01012345 give a reprog address of 0x01010000 and a sent
                // size of 0x10000.
                Manager.Instance.ProgControl.SentProgDataSize = Manager.Instance.ProgControl.CurProgAddr - Manager.Instance.ProgControl.StartProgAddr;
                // The 4 added bytes skip the first 4 bytes of the file, so in the example the seek
                // must return exactly 0x10004 or the upload fails.
                if (FileUtils.FileSeek(Manager.Instance.BinFileHandle, 4 + (int)Manager.Instance.ProgControl.SentProgDataSize, SeekOrigin.Begin) 
                    != (long)(4u + Manager.Instance.ProgControl.SentProgDataSize))
                {
                    reply = ProcErrorCommand("setting file pointer");
                }
                else
                {
                    // Reprogramming tells OnStartUploadCommand to switch back to Programming on
                    // the next start; until then the run counts as terminated and not started.
                    Manager.Instance.CurState = UploadState.Reprogramming;

                    Manager.Instance.HasProgrammingStarted = false;
                    Manager.Instance.UploadResult = UploadResult.Terminated;
                }
            }

            return reply;
        }

        /// <summary>
        /// This handler and the retry handler share ProcProgram, which chooses between advancing
        /// and rewinding from command.Kind.
        /// </summary>
        private static IFirmwareReply OnProgramDataMoreCommand(IFirmwareCommand command)
        {
            if (!(command is ProgramDataMoreCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            IFirmwareReply reply = ProcProgram(command);

            return reply;
        }

        /// <summary>
        /// Ends a successful upload: it bumps the ProgFlag counter, then sets state Idle and result
        /// Passed.
        /// </summary>
        private static IFirmwareReply OnProgramDataOkCommand(IFirmwareCommand command)
        {
              if (!(command is ProgramDataOkCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            Manager.Instance.ProgControl.ProgFlag++;
            // A result equal to either of these two values is bumped once more, so the counter is
            // not left on them; for example, 0x5A5A5A59 becomes 0x5A5A5A5A and then 0x5A5A5A5B.
            if ((Manager.Instance.ProgControl.ProgFlag == 0xFFFFFFFF)
                    || (Manager.Instance.ProgControl.ProgFlag == 0x5A5A5A5A))
            {
                Manager.Instance.ProgControl.ProgFlag++;
            }

            Manager.Instance.CurState = UploadState.Idle;
            Manager.Instance.HasProgrammingStarted = false;
            Manager.Instance.UploadResult = UploadResult.Passed;

            return new ProgramDataOkReply();
        }

        /// <summary>
        /// Only acknowledges the flash identification with a frame acknowledgement; no shared state
        /// changes.
        /// </summary>
        private static IFirmwareReply OnIdentifyFlashOkCommand(IFirmwareCommand command)
        {
            if (!(command is IdentifyFlashOkCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            IFirmwareReply reply = new FrameAckReply();

            return reply;
        }

        /// <summary>
        /// Retries reuse ProcProgram; a kind other than MoreProgramData makes it rewind the file by
        /// the last read size and resend the same chunk.
        /// </summary>
        private static IFirmwareReply OnProgramDataRetryCommand(IFirmwareCommand command)
        {
            if (!(command is ProgramDataRetryCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            IFirmwareReply reply = ProcProgram(command);

            return reply;
        }

        /// <summary>
        /// The command object is ignored; the message is logged and the upload fails with result
        /// Failed and no result code.
        /// </summary>
        private static IFirmwareReply OnErrorCommand(IFirmwareCommand command, string message)
        {
            return ProcErrorCommand(message);
        }

        private static IFirmwareReply OnTerminateCommand(IFirmwareCommand command)
        {
            if (!(command is TerminateCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            //Termination is not acknowledged, firmware aborts, 
            //this reply just terminates the C# task
            IFirmwareReply reply = null;

            //sent all the data now
            Manager.Instance.ProgControl.SentProgDataSize = Manager.Instance.ProgControl.FileSizeB;

            //set the state machine to idle and 
            //abort so C# tasks will stop
            Manager.Instance.CurState = UploadState.Terminate;
            // Unlike ProcErrorCommand, this leaves the state at Terminate rather than Idle and
            // does not change UploadResultCode.
            Manager.Instance.UploadResult = UploadResult.Terminated;

            return reply;
        }

        /// <summary>
        /// Checks the reported numeric device id against the selected DeviceType's enum value
        /// before answering with the device info reply.
        /// </summary>
        private static IFirmwareReply OnDeviceInfoCommand(IFirmwareCommand command)
        {
            if (!(command is DeviceInfoCommand))
            {
                throw new FirmwareCommandException("Incorrect command");
            }

            DeviceInfoRecord record = (command as DeviceInfoCommand).Record;

            if (record.DeviceId != (int)Manager.Instance.SelectedDeviceType)
            {
                return ProcErrorCommand("Failed to extract the device information. Device Ids do not match! Expected " +
                    Manager.Instance.SelectedDeviceType + ", received " + record.DeviceId);
            }

            IFirmwareReply reply = new DeviceInfoReply(command);

            return reply;
        }

        /// <summary>
        /// Answers the password request with the selected device type as one byte plus the ASCII
        /// bytes of a fixed password literal, after the same numeric device id check that
        /// OnDeviceInfoCommand makes.
        /// </summary>
        private static IFirmwareReply OnBootPasswordCommand(IFirmwareCommand command)
        {
            BootPasswordRecord rec = ((BootPasswordCommand)command).Record;
            if (rec.DeviceId != (int)Manager.Instance.SelectedDeviceType)
            {
              return ProcErrorCommand("Failed to send bootloader password. Device Ids do not match! Expected " +
                    Manager.Instance.SelectedDeviceIdStr + ", received " + rec.DeviceIdStr);
            }

            byte[] bootPwd = System.Text.Encoding.ASCII.GetBytes("FTSBT");

            return new BootPasswordReply(
                    (byte)Manager.Instance.SelectedDeviceType,
                    bootPwd
                );
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Advances ProgControl to the next chunk before ProcProgram reads it, and returns false
        /// only when an SDI segment header cannot be read in full. In SDI files each segment is a
        /// 4-byte big-endian address, then a 4-byte big-endian length, then that many data bytes.
        /// Other device types use fixed-size chunks at consecutive addresses.
        /// </summary>
        private static bool PreprocProgramReq()
        {
            // Scratch buffer for the 4-byte header fields; only its first 4 bytes are used.
            byte[] address = new byte[10];
            if (Manager.Instance.SelectedDeviceType == DeviceType.SDI)
            {
                // When the last segment is fully read, a size of 0 makes ProcProgram send only the
                // address as the final packet.
                if ((Manager.Instance.ProgControl.CurSegmentNbr == Manager.Instance.ProgControl.TotalSegmentNbr) &&
                    (Manager.Instance.ProgControl.CurSegmentTotalSize <= Manager.Instance.ProgControl.CurSegmentReadSize))
                {
                    Manager.Instance.ProgControl.CurProgDataSize = 0;
                    Manager.Instance.ProgControl.IsStartOfSegment = true;
                }
                else
                {
                    // The current segment is exhausted, so the next segment header is read and
                    // becomes the current segment.
                    if (Manager.Instance.ProgControl.CurSegmentTotalSize <= Manager.Instance.ProgControl.CurSegmentReadSize)
                    {
                        Manager.Instance.ProgControl.CurSegmentNbr++;

                        ushort size_read = FileUtils.FileRead(Manager.Instance.BinFileHandle, ref address, 0, 4);
                        Manager.Instance.ProgControl.TotalReadSize += size_read;
                        if (size_read != 4)
                        {
                            s_updaterDiagLog.AddError("Failed to read the address of the current segment from the file");
                            return false;
                        }
                        Manager.Instance.ProgControl.CurProgAddr = MiscUtils.ValueFromBytesInBigEndian(address, 4);
                        Manager.Instance.ProgControl.IsStartOfSegment = true;

                        size_read = FileUtils.FileRead(Manager.Instance.BinFileHandle, ref address, 0, 4);
                        Manager.Instance.ProgControl.TotalReadSize += size_read;
                        if (size_read != 4)
                        {
                            s_updaterDiagLog.AddError("Failed to read the length of the current segment from the file");
                            return false;
                        }

                        Manager.Instance.ProgControl.CurSegmentReadSize = 0;
                        Manager.Instance.ProgControl.CurSegmentTotalSize = (int)MiscUtils.ValueFromBytesInBigEndian(address, 4);
                    }
                    // At a segment start the header address is used as it is; otherwise the
                    // address moves past the previous chunk.
                    if (!Manager.Instance.ProgControl.IsStartOfSegment)
                    {
                        Manager.Instance.ProgControl.CurProgAddr += Manager.Instance.ProgControl.CurProgDataSize;
                    }
                    else
                    {
                        Manager.Instance.ProgControl.IsStartOfSegment = false;
                    }

                    // The chunk size is whatever remains of the segment, capped at
                    // MaxProgDataSize; for example, a 5000-byte segment with a 2048 maximum goes
                    // out as 2048, 2048 and 904 bytes.
                    Manager.Instance.ProgControl.CurProgDataSize = (ushort)(Manager.Instance.ProgControl.CurSegmentTotalSize - Manager.Instance.ProgControl.CurSegmentReadSize);
                    if (Manager.Instance.ProgControl.CurProgDataSize > Manager.Instance.ProgControl.MaxProgDataSize)
                    {
                        Manager.Instance.ProgControl.CurProgDataSize = Manager.Instance.ProgControl.MaxProgDataSize;
                    }
                    // Counts the bytes requested for progress, not the bytes actually read from
                    // the file.
                    Manager.Instance.ProgControl.SentProgDataSize += Manager.Instance.ProgControl.CurProgDataSize;
                }
            }
            else
            {
                // AirTalk chunks use MaxProgDataSize and every other non-SDI type uses 1024 bytes;
                // the size is the same for each chunk, so the address steps by that amount.
                Manager.Instance.ProgControl.CurProgDataSize = (ushort)((Manager.Instance.SelectedDeviceType == DeviceType.AirTalk) ?
                    Manager.Instance.ProgControl.MaxProgDataSize : 1024);
                if (!Manager.Instance.ProgControl.IsStartOfSegment)
                {
                    Manager.Instance.ProgControl.CurProgAddr += Manager.Instance.ProgControl.CurProgDataSize;
                }
                else
                {
                    Manager.Instance.ProgControl.IsStartOfSegment = false;
                }

                Manager.Instance.ProgControl.SentProgDataSize += Manager.Instance.ProgControl.CurProgDataSize;
            }

            return true;
        }

        /// <summary>
        /// Prepares a resend of the last chunk by moving the file pointer back over the bytes last
        /// read; CurProgAddr and CurProgDataSize stay as they were, so the same address and size go
        /// out again.
        /// </summary>
        private static bool PreprocRetryReq()
        {
            // With nothing sent yet there is no earlier read to undo, so the seek is skipped.
            if ((Manager.Instance.ProgControl.SentProgDataSize > 0) &&
                (FileUtils.FileSeek(Manager.Instance.BinFileHandle, -Manager.Instance.ProgControl.CurReadSize, SeekOrigin.Current) == -1))
            {
                s_updaterDiagLog.AddError("Failed to seek file on retry");
                return false;
            }

            if (Manager.Instance.SelectedDeviceType == DeviceType.SDI)
            {
                // The segment read count must still include the last read before it is rolled
                // back; otherwise the subtraction would make it negative.
                if (Manager.Instance.ProgControl.CurSegmentReadSize < Manager.Instance.ProgControl.CurReadSize)
                {
                    s_updaterDiagLog.AddError("The total segment read size is incorrect");
                    return false;
                }
                Manager.Instance.ProgControl.CurSegmentReadSize = 
                    Manager.Instance.ProgControl.CurSegmentReadSize - Manager.Instance.ProgControl.CurReadSize;
            }

            return true;
        }

        /// <summary>
        /// Builds the data reply for a more-data or retry request: the request kind picks
        /// PreprocProgramReq or PreprocRetryReq, then the chunk is read from the file at its
        /// current position. Any preprocessing failure ends the upload through ProcErrorCommand.
        /// </summary>
        private static IFirmwareReply ProcProgram(IFirmwareCommand command)
        {
            IFirmwareReply reply;
            // Sized 8192 + 2 + 1 = 8195 bytes for the non-SDI read below.
            byte[] dataBuf = new byte[Convert.ToInt32(8192.0 + 2.0) + 1]; /* data buffer to send to device */

            if (command.Kind == CommandKind.MoreProgramData)
            {
                if (!PreprocProgramReq())
                {
                    return ProcErrorCommand("pre-processing program request");
                }
            }
            else /* retry previous */
            {
                if (!PreprocRetryReq())
                {
                    return ProcErrorCommand("pre-processing retry request");                    
                }
            }

            if (Manager.Instance.SelectedDeviceType == DeviceType.SDI)
            {
                // SDI packets start with the 4-byte big-endian chunk address, followed by the data
                // read into the same buffer at offset 4; the length sent includes those 4 bytes.
                dataBuf = (Manager.Instance.ProgControl.CurProgAddr).ToBigEndianBytes(4);

                byte[] buffer = new byte[4 + Manager.Instance.ProgControl.CurProgDataSize];
                Array.Copy(dataBuf, 0, buffer, 0, 4);

                Manager.Instance.ProgControl.CurReadSize = FileUtils.FileRead(
                    Manager.Instance.BinFileHandle, ref buffer, 4, Manager.Instance.ProgControl.CurProgDataSize);
                Manager.Instance.ProgControl.CurSegmentReadSize += Manager.Instance.ProgControl.CurReadSize;

                // A zero size, set by PreprocProgramReq after the last segment, marks the
                // address-only final packet.
                if (Manager.Instance.ProgControl.CurProgDataSize == 0)
                {
                    reply = new LastProgramDataReply(buffer, buffer.Length);
                }
                else
                {
                    reply = new MoreProgramDataReply(command, buffer, buffer.Length);
                }
            }
            else
            {
                Manager.Instance.ProgControl.CurReadSize = FileUtils.FileRead(
                    Manager.Instance.BinFileHandle, ref dataBuf, 0, Manager.Instance.ProgControl.CurProgDataSize
                    );

                // A short read means the file has ended; the rest of the chunk is padded so the
                // last packet keeps the full chunk size, for example 300 bytes read of 1024 leaves
                // bytes 300 to 1023 filled.
                if (Manager.Instance.ProgControl.CurReadSize < Manager.Instance.ProgControl.CurProgDataSize)
                {
                    //we're done, no more data to send, 
                    //we send the fill character for the remaining requested bytes
                    for (ushort count = Manager.Instance.ProgControl.CurReadSize; count < Manager.Instance.ProgControl.CurProgDataSize; count++)
                    {
                        dataBuf[count] = 0x5A;  /* fill character */
                    }

                    reply = new LastProgramDataReply(dataBuf, Manager.Instance.ProgControl.CurProgDataSize);
                }
                else
                {
                    reply = new MoreProgramDataReply(command, dataBuf, Manager.Instance.ProgControl.CurProgDataSize);
                }
            }

            return reply;
        }
        
        /// <summary>
        /// Fails the upload with result Failed and no specific result code.
        /// </summary>
        private static IFirmwareReply ProcErrorCommand(string message)
        {
            return ProcErrorCommand(message, UploadResult.Failed , UploadResultCode.None);
        }

        /// <summary>
        /// Logs the message and ends the upload; setting SentProgDataSize to the file size makes
        /// progress read as complete. The reply is always null.
        /// </summary>
        private static IFirmwareReply ProcErrorCommand(string message, UploadResult result, UploadResultCode code)
        {
            s_updaterDiagLog.AddError(message);

            IFirmwareReply reply = null;

            //sent all the data now
            Manager.Instance.ProgControl.SentProgDataSize = Manager.Instance.ProgControl.FileSizeB;

            //set the state machine to idle and 
            //abort so C# tasks will stop
            Manager.Instance.CurState = UploadState.Idle;
            Manager.Instance.UploadResult = result;
            Manager.Instance.UploadResultCode = code;

            return reply;
        }

        /// <summary>
        /// Maps an address to the start of the range that holds it and writes that start to
        /// reprogAddress. It returns false, leaving reprogAddress unchanged, when the address is
        /// below startProgAddress or its offset from BaseOffsetAddress is below 0x4000 or at least
        /// 0x80000. For example, 0x01012345 has offset 0x12345, falls in 0x10000 to 0x1FFFF, and
        /// yields 0x01010000.
        /// </summary>
        private static bool CalcReprogStartAddress(uint startProgAddress, uint currProgAddress, ref uint reprogAddress)
        {
            if (currProgAddress < startProgAddress)
            {
                return false;
            }

            bool stsFlag = true;
            uint currRelativeAddress = currProgAddress - BaseOffsetAddress;
            // Offsets below 0x4000 are never rewound to; the ranges above it are two 0x2000 wide,
            // one 0x8000 wide, then 0x10000 wide up to 0x80000.
            if (currRelativeAddress < 0x4000)
            {
                stsFlag = false;
            }
            else if (currRelativeAddress < 0x6000)
            {
                reprogAddress = 0x01004000;
            }
            else if (currRelativeAddress < 0x08000)
            {
                reprogAddress = 0x01006000;
            }
            else if (currRelativeAddress < 0x10000)
            {
                reprogAddress = 0x01008000;
            }
            else if (currRelativeAddress < 0x20000)
            {
                reprogAddress = 0x01010000;
            }
            else if (currRelativeAddress < 0x30000)
            {
                reprogAddress = 0x01020000;
            }
            else if (currRelativeAddress < 0x40000)
            {
                reprogAddress = 0x01030000;
            }
            else if (currRelativeAddress < 0x50000)
            {
                reprogAddress = 0x01040000;
            }
            else if (currRelativeAddress < 0x60000)
            {
                reprogAddress = 0x01050000;
            }
            else if (currRelativeAddress < 0x70000)
            {
                reprogAddress = 0x01060000;
            }
            else if (currRelativeAddress < 0x80000)
            {
                reprogAddress = 0x01070000;
            }
            else
            {
                stsFlag = false;
            }

            return stsFlag;
        }

        #endregion
    }

    #endregion
}
