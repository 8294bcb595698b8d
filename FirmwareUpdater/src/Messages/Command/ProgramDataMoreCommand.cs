using System;
using System.Text;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Messages.Command {
	public class ProgramDataMoreCommand : AbstractFirmwareCommand {
		/// <summary>
		/// Indicates the payload.
		/// </summary>
		public byte[] Payload { get; private set; }
		
		/// <summary>
		/// Creates a "program request" command.
		/// </summary>
		/// <param name="payload">Payload of the command</param>
		public ProgramDataMoreCommand(byte[] payload)
				: base(CommandKind.MoreProgramData, GetEncodingLength(payload)) {
			Payload = payload;
		}
		
		protected override void SerializePayload(ArraySegment<byte> payloadSegment) {
			Array.Copy(Payload, 0, payloadSegment.Array, payloadSegment.Offset, Payload.Length);
		}
		
		internal static ProgramDataMoreCommand Deserialize(ArraySegment<byte> payloadSegment) {
			var offset = payloadSegment.Offset;
			var length = (uint) payloadSegment.Array.Length - offset;
			var b = new byte[length];
			for (uint i = 0; i < length; i++)
				b[i] = payloadSegment.Array[offset++];
			return new ProgramDataMoreCommand(b);
		}
		
		private static int GetEncodingLength(byte[] payload) {
			var result = 0;
			if (payload != null)
				result += payload.Length;
			return result;
		}
		
		/// <summary>
		/// Converts the command to its string representaion.
		/// </summary>
		/// <returns>A string representation of the command</returns>
		public override string ToString() {
			var sb = new StringBuilder("Received the PROGRAM REQUEST command\r\n");
			if (Payload != null && Payload.Length > 0) {
				sb.Append("Payload : \r\n");
				foreach (var b in Payload)
					sb.Append(b.ToHexStr(4) + " ");
				sb.Append("\r\n");
			}
			return sb.ToString();
		}
	}
}
