/*
 * Command whose payload is: boot code version, revision, MaxFrameLength as two big-endian bytes,
 * the upgradable flag, then the device ID bytes. Deserialize also stores MaxFrameLength minus 5 in
 * Manager.Instance.ProgControl.MaxProgDataSize. It then throws FirmwareCommandException when that
 * value exceeds MaxPcProgDataSize.
 */
using System;
using FirmwareUpdater.Device;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Messages.Record;
using System.Text;

namespace FirmwareUpdater.Messages.Command
{
    /// <summary>
    /// Summary description for StartUploadSdiCommand.
    /// </summary>
    public class StartUploadSdiCommand : AbstractFirmwareCommand
    {
        private const double MaxPcProgDataSize = 8194;

        public StartUploadRecord Record { get; private set; }

        public StartUploadSdiCommand(StartUploadRecord record) :
            base(CommandKind.StartUploadSdi, GetEncodingLength(record))
        {
            Record = record;
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
            int i = payloadSegment.Offset;
            payloadSegment.Array[i++] = Record.BootCodeVersion.Version;
            payloadSegment.Array[i++] = Record.BootCodeVersion.Revision;
            // High byte first: a MaxFrameLength of 0x0405 is written as 0x04 then 0x05.
            payloadSegment.Array[i++] = (byte)((Record.MaxFrameLength & 0xFF00) >> 8);
            payloadSegment.Array[i++] = (byte)(Record.MaxFrameLength & 0x00FF);
            payloadSegment.Array[i++] = Record.IsBootCodeUpgradable;

            uint byteCount = (uint)Record.DeviceId.Length;
            for (int j = 0; j < byteCount; j++)
            {
                payloadSegment.Array[i++] = Record.DeviceId[j];
            }
        }

        internal static StartUploadSdiCommand Deserialize(ArraySegment<byte> payloadSegment)
        {
            int i = payloadSegment.Offset;
            byte version = payloadSegment.Array[i++];
            byte revision = payloadSegment.Array[i++];
            // C# evaluates the two i++ reads left to right, so the first byte is the high byte;
            // bytes 0x08, 0x07 give 0x0807 = 2055.
            uint maxFrameLen = (uint)((payloadSegment.Array[i++] << 8) + payloadSegment.Array[i++]);
            byte upgradeable = payloadSegment.Array[i++];

            // The device ID is every byte from here to the end of the underlying array.
            uint byteCount = (uint)(payloadSegment.Array.Length - i);
            byte[] devId = new byte[byteCount];

            for (int j = 0; j < byteCount; j++)
            {
                devId[j] = payloadSegment.Array[i++];
            }

            //
            // Maximum program bytes calculated by the device is: Payload size - header - CRC
            // length - device ID length - 5 ( = 4 bytes for address + 1 byte for record type)
            //
            ushort maxProgDataSize = (ushort)(maxFrameLen - 5);
            // The subtraction is done in uint and then cast, so 2055 stores 2050. A frame length
            // of 3 wraps to 65534, which then fails the check below.
            Manager.Instance.ProgControl.MaxProgDataSize = maxProgDataSize;

            // The check runs after the store, so ProgControl keeps the oversized value even when
            // the exception is thrown.
            if (MaxPcProgDataSize < Manager.Instance.ProgControl.MaxProgDataSize)
            {
                string error = "Maximum program data size error: device/PC = "
                            + Manager.Instance.ProgControl.MaxProgDataSize + '/' + MaxPcProgDataSize;
                throw new FirmwareCommandException(error);
            }
            
            StartUploadRecord record = new StartUploadRecord(version, revision, maxFrameLen, upgradeable, devId);
            return new StartUploadSdiCommand(record);
        }

		private static int GetEncodingLength(StartUploadRecord record)
		{
			// Five fixed bytes plus one per device ID byte; an 8-byte ID gives 13, and a null ID
			// counts as zero.
			int encodingLength = 5;
			if (record.DeviceId != null)
			{
				encodingLength += record.DeviceId.Length;
			}
			return encodingLength;
		}

		public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Received the SDI START PROGRAM REQUEST command\r\n");

            sb.Append(Record.ToString());

            return sb.ToString();
        }
    }
}
