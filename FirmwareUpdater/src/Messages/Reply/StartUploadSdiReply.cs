using System;
using System.Text;

namespace FirmwareUpdater.Messages.Reply {
	public class StartUploadSdiReply : AbstractFirmwareReply {
		private const int EncodingLength = 0;
		
		/// <summary>
		/// Creates a "start program address" reply for SDI IO-Expander.
		/// </summary>
		public StartUploadSdiReply() : base(EncodingLength, CommandKind.StartUpload) { }
		
		protected override void SerializePayload(ArraySegment<byte> payloadSegment) {
		}
		
		internal static StartUploadSdiReply Deserialize(ArraySegment<byte> payloadSegment) {
			return new StartUploadSdiReply();
		}
		
		/// <summary>
		/// Converts the message to its string representaion.
		/// </summary>
		/// <returns>A string representation of the message</returns>
		public override string ToString() {
			var sb = new StringBuilder("Sending the SDI START PROGRAM ADDRESS reply ...\r\n");
			return sb.ToString();
		}
	}
}
