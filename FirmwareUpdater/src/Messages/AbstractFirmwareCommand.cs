using System;

namespace FirmwareUpdater.Messages {
	public abstract class AbstractFirmwareCommand : AbstractFirmwareMessage, IFirmwareCommand {
		/// <summary>
		/// Indicates the command kind of this command.
		/// </summary>
		public CommandKind Kind { get; private set; }
		
		/// <summary>
		/// Creates a command.
		/// </summary>
		/// <param name="kind">Kind of the command</param>
		/// <param name="length">Length of the data (not the header)</param>
		protected AbstractFirmwareCommand(CommandKind kind, int length) : base(length) {
			Kind = kind;
		}
		
		protected override void SerializeHeader(ArraySegment<byte> headerSegment) {
			headerSegment.Array[headerSegment.Offset] = (byte) Kind;
			headerSegment.Array[headerSegment.Offset + 1] = (byte) ((DataLength & 0xff00) >> 8);
			headerSegment.Array[headerSegment.Offset + 2] = (byte) ((DataLength & 0x00ff));
		}
	}
}
