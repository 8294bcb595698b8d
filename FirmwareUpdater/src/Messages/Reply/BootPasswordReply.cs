/*
 * Reply with a six-byte payload: the device ID byte followed by exactly five password bytes.
 * SerializePayload writes them in that order, and Deserialize reads them back the same way. Its
 * kind is always BootPassword.
 */
using System;
using System.Text;

namespace FirmwareUpdater.Messages.Reply
{
    /// <summary>
    /// Summary description for BootPasswordReply.
    /// </summary>
    public class BootPasswordReply : AbstractFirmwareReply
    {
        private const int EncodingLength = 6;
        private const int BootPasswordLength = 5;
        public const string BootPassword = "FTSBT";

        public BootPasswordReply(byte deviceId, byte[] password) :
            base(EncodingLength, CommandKind.BootPassword)
        {
            DeviceId = deviceId;
            Password = password;
        }

        public byte DeviceId { get; private set; }

        public byte[] Password { get; private set; }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
            int i = payloadSegment.Offset;
            payloadSegment.Array[i++] = DeviceId;
            // Exactly five bytes are copied. A shorter Password makes Array.Copy throw, and bytes
            // beyond the fifth are not sent.
            Array.Copy(Password, 0, payloadSegment.Array, i, BootPasswordLength);
        }

        internal static BootPasswordReply Deserialize(ArraySegment<byte> payloadSegment)
        {
            int i = payloadSegment.Offset;
            byte deviceId = payloadSegment.Array[i++];
            byte[] password = new byte[BootPasswordLength];
            // Copies the five bytes after the device ID into a new array, so the reply does not
            // share the payload buffer.
            Array.Copy(payloadSegment.Array, i, password, 0, BootPasswordLength);

            return new BootPasswordReply(deviceId, password);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Sending the PASSWORD REPLY reply ...\r\n");

            sb.Append("Device : " + DeviceId + "\r\n");
            sb.Append("Password : " + Password + "\r\n");

            return sb.ToString();
        }
    }
}
