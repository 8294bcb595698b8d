/*
 * Reply of kind FrameAck with no payload; serializing writes nothing, and Deserialize ignores both
 * its arguments.
 */
using System;

namespace FirmwareUpdater.Messages.Reply
{
	/// <summary>
	/// Summary description for FrameAckReply.
	/// </summary>
	public class FrameAckReply : AbstractFirmwareReply
	{
		private const int EncodingLength = 0;

		public FrameAckReply() : base(EncodingLength, CommandKind.FrameAck)
		{
		}

		protected override void SerializePayload(ArraySegment<byte> payloadSegment)
		{
		}

		internal static FrameAckReply Deserialize(CommandKind associatedCommandKind,
			ArraySegment<byte> payloadSegment)
		{
			return new FrameAckReply();
		}

		public override string ToString()
		{
			return "Sending the ACK reply\r\n";
		}
	}
}
