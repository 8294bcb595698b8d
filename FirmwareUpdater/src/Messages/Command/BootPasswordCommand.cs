/*
 * Command carrying a BootPasswordRecord. Its declared payload length is always 6: five bytes
 * counted for the boot code password plus one for the device ID. Only the device ID byte, at the
 * start of the payload, is written by SerializePayload and read by Deserialize.
 */
using System;
using FirmwareUpdater.Messages.Record;
using System.Text;
using FirmwareUpdater.Firmware;

namespace FirmwareUpdater.Messages.Command
{
    public class BootPasswordCommand : AbstractFirmwareCommand
    {
        public BootPasswordRecord Record { get; private set; }

        public BootPasswordCommand(BootPasswordRecord record) :
            base(CommandKind.BootPassword, GetEncodingLength(record))
        {
            Record = record;
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
			payloadSegment.Array[payloadSegment.Offset] = Record.DeviceId;
        }

        internal static BootPasswordCommand Deserialize(ArraySegment<byte> payloadSegment)
        {
            // The first payload byte is taken as the device ID, and the rest of the payload is not
            // read.
            byte deviceId = payloadSegment.Array[payloadSegment.Offset];
            BootPasswordRecord bootPasswordRecord = new BootPasswordRecord(deviceId);

            return new BootPasswordCommand(bootPasswordRecord);
        }

		private static int GetEncodingLength(BootPasswordRecord record)
		{
			const int passwordLength = 5;
			int encodingLength = passwordLength; // boot code password length
			++encodingLength; // device ID
			return encodingLength;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Received the PASSWORD REQUEST command\r\n");

            sb.Append("Attached device : " + Record + "\r\n");

            return sb.ToString();
        }
    }
}
