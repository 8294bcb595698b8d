using System;
using System.Text;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Messages.Reply {
	public class MoreProgramDataReply : AbstractFirmwareReply {
		/// <summary>
		/// Creates a "program data" reply.
		/// </summary>
		/// <param name="command">Command that this reply is linked to</param>
		/// <param name="programData">Program data</param>
		/// <param name="programDataLength">Length of the program data</param>
		public MoreProgramDataReply(IFirmwareCommand command, byte[] programData, int programDataLength)
				: base(programDataLength, command.Kind) { ProgramData = programData; }	
		
		private MoreProgramDataReply(byte[] programData)
				: base(GetEncodingLength(programData), CommandKind.MoreProgramData) {
			ProgramData = programData;
		}
		
		/// <summary>
		/// Indicates the program data.
		/// </summary>
		public byte[] ProgramData { get; private set; }
		
		
		protected override void SerializePayload(ArraySegment<byte> payloadSegment) {
			Array.Copy(ProgramData, 0, payloadSegment.Array, payloadSegment.Offset, DataLength);
		}
		
		internal static MoreProgramDataReply Deserialize(ArraySegment<byte> payloadSegment) {
			var programData = new byte[payloadSegment.Count];
			Array.Copy(payloadSegment.Array, payloadSegment.Offset, programData, 0, payloadSegment.Count);
			return new MoreProgramDataReply(programData);
		}
		
		/// <summary>
		/// Calculates the length of the serialized payload.
		/// </summary>
		/// <param name="programData">Program data of this command</param>
		/// <returns>Length of payload</returns>
		private static int GetEncodingLength(byte[] programData) {
			return programData != null ? programData.Length : 0;
		}
		
		/// <summary>
		/// Converts the message to its string representaion.
		/// </summary>
		/// <returns>A string representation of the message</returns>
		public override string ToString() {
			var sb = new StringBuilder("Sending the PROGRAM DATA reply ...\r\n");
			if (ProgramData != null && ProgramData.Length > 0) {
				sb.Append("Program Data : \r\n");
				foreach (var b in ProgramData)
					sb.Append(b.ToHexStr(4) + " ");
				sb.Append("\r\n");
			} else {
				sb.Append("  No Program Data\r\n");
			}
			return sb.ToString();
		}
	}
}
