/*
 * Carries a device id and a boot code version as a three-byte command payload, in the order device
 * id, version, revision. The constructor reports that fixed length to the base command,
 * SerializePayload writes the bytes into the segment the base provides, and Deserialize reads them
 * back in the same order to rebuild the record.
 */
using System;
using System.Text;
using FirmwareUpdater.Messages.Record;

namespace FirmwareUpdater.Messages.Command
{
    /// <summary>
    /// This command responds a boot code information.
    /// </summary>
    public class DeviceInfoCommand : AbstractFirmwareCommand
    {
        public DeviceInfoRecord Record { get; private set; }
        public DeviceInfoCommand(DeviceInfoRecord record)
            : base(CommandKind.DeviceInfo, GetEncodingLength(record))
        {
            this.Record = record;
        }

        /// <summary>
        /// Writes from the segment's Offset, not index zero, so the payload lands where the base
        /// class placed it inside the shared array.
        /// </summary>
        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
            int currentIndex = payloadSegment.Offset;
            payloadSegment.Array[currentIndex++] = Record.DeviceId;
            payloadSegment.Array[currentIndex++] = Record.BootCodeVersion.Version;
            payloadSegment.Array[currentIndex] = Record.BootCodeVersion.Revision;
        }

        /// <summary>
        /// Expects at least three bytes from Offset; for example bytes 05 01 02 give device 5,
        /// version 1, revision 2.
        /// </summary>
        internal static DeviceInfoCommand Deserialize(ArraySegment<byte> payloadSegment)
        {
            int currentIndex = payloadSegment.Offset;
            byte deviceId = payloadSegment.Array[currentIndex++];
            byte version = payloadSegment.Array[currentIndex++];
            byte revision = payloadSegment.Array[currentIndex];

            DeviceInfoRecord record = new DeviceInfoRecord(deviceId, version, revision);
            return new DeviceInfoCommand(record);
        }

        private static int GetEncodingLength(DeviceInfoRecord record)
        {
            // Fixed at three bytes, one for the device id and two for the boot code version and
            // revision, matching what SerializePayload writes.
            return 3; /*deviceId + BootCodeVersion(2byte)  */
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Received the DEVICE INFO command\r\n");
            sb.Append("Attached device : " + this.Record.DeviceId + "\r\n");
            sb.Append("Boot code firmware version : " + this.Record.BootCodeVersion + "\r\n");

            return sb.ToString();
        }
    }
}
