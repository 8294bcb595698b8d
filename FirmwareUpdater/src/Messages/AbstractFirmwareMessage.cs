using System;

namespace FirmwareUpdater.Messages {
	public abstract class AbstractFirmwareMessage : IFirmwareMessage {
		public const int HeaderLength = 3;
		
		protected abstract void SerializeHeader(ArraySegment<byte> headerSegment);
		
		protected abstract void SerializePayload(ArraySegment<byte> payloadSegment);
		
		/// <summary>
		/// Creates a message.
		/// </summary>
		/// <param name="length">Length of message</param>
		protected AbstractFirmwareMessage(int length) {
			DataLength = length;
		}
		
		/// <summary>
		/// Indicates the data length of this message.
		/// </summary>
		public int DataLength { get; private set; }
		
		/// <summary>
		/// Serializes message as byte stream.
		/// </summary>
		public byte[] Serialize() {
			var bytes = new byte[HeaderLength + DataLength];
			SerializeHeader(new ArraySegment<byte>(bytes, 0, HeaderLength));
			SerializePayload(new ArraySegment<byte>(bytes, HeaderLength, DataLength));
			return bytes;
		}
		
		protected string MessageName {
			get {
				var fullClassName = this.GetType().Name;
				var pos = fullClassName.LastIndexOf('.');
				var className = fullClassName.Substring(pos + 1);
				return className;
			}
		}
		
		/// <summary>
		/// Converts the message to its string representaion.
		/// </summary>
		/// <returns>A string representation of the command</returns>
		public override string ToString() {
			return MessageName;
		}
	}
}
