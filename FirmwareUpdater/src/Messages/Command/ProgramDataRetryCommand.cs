using System;

namespace FirmwareUpdater.Messages.Command {
	public class ProgramDataRetryCommand : AbstractFirmwareCommand {
		private const int PayloadLength = 0;
		
		/// <summary>
		/// Creates a retry command.
		/// </summary>
		public ProgramDataRetryCommand() : base(CommandKind.ProgramDataRetry, PayloadLength) {
		}
		
		protected override void SerializePayload(ArraySegment<byte> payloadSegment) {
			// no payload
		}
		
		internal static ProgramDataRetryCommand Deserialize(ArraySegment<byte> payload) { 
			return new ProgramDataRetryCommand();
		}
		
		/// <summary>
		/// Converts the command to its string representaion.
		/// </summary>
		/// <returns>A string representation of the command</returns>
		public override string ToString() {
			return "Received the RETRY command\r\n";
		}
	}
}
