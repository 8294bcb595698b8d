/*
 * Converts the start-upload command to and from its payload bytes and, when decoding, sets the
 * program data block size used later in the upload. The payload holds five fixed bytes, then a
 * device ID: boot code version, revision, a big-endian maximum frame length and a
 * boot-code-upgradable flag. A payload whose offset is already at the end of its array stands for
 * an empty command. In that case no record is kept and the block size is fixed at 1024.
 * Deserialize writes MaxProgDataSize on the shared Manager instance before building the command,
 * so calling it changes global upload state even if it then throws.
 */
using FirmwareUpdater.Device;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Messages.Record;
using System;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Messages.Command
{
    public class StartUploadCommand : AbstractFirmwareCommand
    {
        /// <summary>
        /// Byte count of the fixed fields that come before the device ID in the payload.
        /// </summary>
        private const int STARTUPLOADCOMMANDSIZENOID = 5;
        private const ushort NEWDEVICE_BLOCKSIZE = 1024;
        private const double HARDWARE_BLOCKSIZE = 8194d;
        /// <summary>
        /// Subtracted from the device's reported maximum frame length to get the program data size
        /// per block.
        /// </summary>
        private const uint ADDITIONAL_FIRMWAREFRAME_LENGTH = 5;

        public StartUploadRecord Record
        {
            get;
            private set;
        }

        /// <summary>
        /// The base class receives the payload length computed from the record, so the record must
        /// be non-null here.
        /// </summary>
        public StartUploadCommand(
                StartUploadRecord record
                ) : base(CommandKind.StartUpload, GetEncodingLength(record))
        {
            Record = record;
        }

        /// <summary>
        /// Builds the empty form of the command, with a zero-length payload and no record.
        /// </summary>
        private StartUploadCommand() : base(CommandKind.StartUpload, 0)
        {
            Record = null;
        }
        #region ACTScommandMessage Members
        /// <summary>
        /// Calculates the length of the given command.
        /// Should be used in SerializePayload function to immediately check for buffer size.
        /// </summary>
        private static int GetEncodingLength(
                StartUploadRecord record
                )
        {
            // For example, an 8-byte device ID gives 5 + 8 = 13 bytes.
            int length = STARTUPLOADCOMMANDSIZENOID;
            if (null != record.DeviceId)
            {
                length += record.DeviceId.Length;
            }

            return length;
        }

        protected override void SerializePayload(
                ArraySegment<byte> payloadSegment
                )
        {
            // Flash Up keeps this command empty:
            if (payloadSegment.Array.Length == payloadSegment.Offset)
            {
                return;
            }

            var j = payloadSegment.Offset;
            payloadSegment.Array[j++] = Record.BootCodeVersion.Version;
            payloadSegment.Array[j++] = Record.BootCodeVersion.Revision;
            // Writes the frame length high byte first; 0x0200 becomes 0x02 then 0x00.
            payloadSegment.Array[j++] = (byte)((Record.MaxFrameLength & 0xFF00) >> 8);
            payloadSegment.Array[j++] = (byte)(Record.MaxFrameLength & 0xFF);
            payloadSegment.Array[j++] = Record.IsBootCodeUpgradable;

            for (var i = 0; i < Record.DeviceId.Length; i++)
            {
                payloadSegment.Array[j++] = Record.DeviceId[i];
            }
        }
        #endregion ACTScommandMessage Members

        /// <summary>
        /// Decodes the reply and sets the block size before returning, throwing
        /// FirmwareCommandException if that size exceeds HARDWARE_BLOCKSIZE.
        /// </summary>
        internal static StartUploadCommand Deserialize(ArraySegment<byte> payloadSegment)
        {
            // Flash Up keeps this command empty:
            if (payloadSegment.Array.Length == payloadSegment.Offset)
            {
                Manager.Instance.ProgControl.MaxProgDataSize = NEWDEVICE_BLOCKSIZE;
                if (HARDWARE_BLOCKSIZE < Manager.Instance.ProgControl.MaxProgDataSize)
                {
                    var message = string.Format(
                        "Maximum program data size error: device/PC = {0}/{1}",
                        Manager.Instance.ProgControl.MaxProgDataSize,
                        HARDWARE_BLOCKSIZE
                        );
                    throw new FirmwareCommandException(message);
                }
                return new StartUploadCommand();
            }

            var i = payloadSegment.Offset;
            var bcMajorVer = payloadSegment.Array[i++];
            var bcMinorVer = payloadSegment.Array[i++];
            // Rebuilds the frame length high byte first, so 0x02, 0x00 gives 512.
            var maxFrameLen = (uint)((payloadSegment.Array[i++] << 8) + payloadSegment.Array[i++]);
            var isBootCodeUpgradable = payloadSegment.Array[i++];

            // The device ID runs to the end of the underlying array, not to the segment's Count.
            var deviceIdLen = (uint)(payloadSegment.Array.Length - i);
            var deviceId = new byte[deviceIdLen];

            for (var j = 0; j < deviceIdLen; j++)
            {
                deviceId[j] = payloadSegment.Array[i++];
            }

            // The selected device type decides the block size: the frame length minus 5 (512 gives
            // 507) or the fixed 1024.
            var maxProgDataSize = Manager.Instance.SelectedDeviceType == DeviceType.AirTalk
                    ? (ushort)(maxFrameLen - ADDITIONAL_FIRMWAREFRAME_LENGTH) :
                     NEWDEVICE_BLOCKSIZE;

            Manager.Instance.ProgControl.MaxProgDataSize = maxProgDataSize;
            if (HARDWARE_BLOCKSIZE < Manager.Instance.ProgControl.MaxProgDataSize)
            {
                var message = string.Format(
                    "Maximum program data size error: device/PC = {0}/{1}",
                    Manager.Instance.ProgControl.MaxProgDataSize,
                    HARDWARE_BLOCKSIZE
                    );
                throw new FirmwareCommandException(message);
            }

            var record = new StartUploadRecord(bcMajorVer, bcMinorVer, maxFrameLen, isBootCodeUpgradable, deviceId);
            return new StartUploadCommand(record);
        }

        /// <summary>
        /// Gives a header line, followed by the record's own text when a record is present.
        /// </summary>
        public override string ToString()
        {
            var s =
                new System.Text.StringBuilder(
                    "Received the START PROGRAM REQUEST command\r\n"
                    );
            if (null != Record)
            {
                s.Append(Record.ToString());
            }

            return s.ToString();
        }
    }
}
