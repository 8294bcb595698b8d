using System;

namespace FirmwareUpdater.Messages.Command {
	public class ProgramDataErrorCommand : AbstractFirmwareCommand {
		private const int PayloadLength = 0;
		
		/// <summary>
		/// Creates a flash device not recognized command.
		/// </summary>
		public ProgramDataErrorCommand() : base(CommandKind.ProgramDataError, PayloadLength) {
		}
		
		protected override void SerializePayload(ArraySegment<byte> payloadSegment) {
			// no payload
		}
		
		internal static ProgramDataErrorCommand Deserialize(ArraySegment<byte> payload) { 
			return new ProgramDataErrorCommand();
		}
		
		/// <summary>
		/// Converts the command to its string representaion.
		/// </summary>
		/// <returns>A string representation of the command</returns>
		public override string ToString() {
			return "Received the FLASH DEVICE NOT RECOGNIZED command\r\n";
		}
	}
}
