using System;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Messages {
	public abstract class AbstractFirmwareReply : AbstractFirmwareMessage, IFirmwareReply {
		/// <summary>
		/// Creates a reply.
		/// </summary>
		/// <param name="payloadLength">Length of encoded payload</param>
		/// <param name="associatedCommandKind">Kind of command this reply is "attached to"</param>
		protected AbstractFirmwareReply(int payloadLength, CommandKind associatedCommandKind) : base(payloadLength) {
			AssociatedKind = associatedCommandKind;
		}
		
		/// <summary>
		/// Indicates the kind of command that initialized this reply.
		/// </summary>
		public CommandKind AssociatedKind { get; private set; }
		
		protected override void SerializeHeader(ArraySegment<byte> headerSegment) {
			headerSegment.Array[headerSegment.Offset] = (byte) AssociatedKind;
			headerSegment.Array[headerSegment.Offset + 1] = Extension.LowByte((ushort) DataLength);
			headerSegment.Array[headerSegment.Offset + 2] = Extension.HighByte((ushort) DataLength);
		}
	}
}
