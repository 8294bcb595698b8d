/*
 * Reply carrying a flash load address as four big-endian bytes. The public constructor takes its
 * kind from the command being answered. The private one, used by Deserialize, fixes the kind to
 * StartUpload.
 */
using System;
using System.Text;

namespace FirmwareUpdater.Messages.Reply
{
	/// <summary>
	/// Summary description for StartUploadReply.
	/// </summary>
	public class StartUploadReply : AbstractFirmwareReply
	{
		private const int EncodingLength = 4;

		public StartUploadReply(IFirmwareCommand command, uint flashLoadAddress) : base(EncodingLength, command.Kind)
		{
			FlashLoadAddress = flashLoadAddress;
		}

		private StartUploadReply(uint flashLoadAddress)
			: base(EncodingLength, CommandKind.StartUpload)
		{
			FlashLoadAddress = flashLoadAddress;
		}

		public uint FlashLoadAddress { get; private set; }

		protected override void SerializePayload(ArraySegment<byte> payloadSegment)
		{
			int i = payloadSegment.Offset;
			// Most significant byte first: 0x12345678 is written as 0x12, 0x34, 0x56, 0x78.
			payloadSegment.Array[i++] = (byte) ((FlashLoadAddress & 0xFF000000) >> 24);
			payloadSegment.Array[i++] = (byte) ((FlashLoadAddress & 0x00FF0000) >> 16);
			payloadSegment.Array[i++] = (byte) ((FlashLoadAddress & 0x0000FF00) >> 8);
			payloadSegment.Array[i] = (byte) (FlashLoadAddress & 0x000000FF);
		}

		internal static StartUploadReply Deserialize(ArraySegment<byte> payloadSegment)
		{
			int i = payloadSegment.Offset;
			// The first byte starts the value, and each of the next three shifts it left by 8 and
			// adds the next byte, so 12 34 56 78 rebuilds 0x12345678.
			uint flashLoadAddress = payloadSegment.Array[i++];
			for (int j = 0; j < 3; j++)
			{
				flashLoadAddress = (flashLoadAddress << 8) + payloadSegment.Array[i++];
			}

			return new StartUploadReply(flashLoadAddress);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("Sending the START PROGRAM ADDRESS reply ...\r\n");
			sb.Append("FlashLoadAddress : " + FlashLoadAddress + "\r\n");

			return sb.ToString();
		}
	}
}
