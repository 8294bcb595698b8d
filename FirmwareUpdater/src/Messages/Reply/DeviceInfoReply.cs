/*
 * Models a device-info reply with an empty payload: serializing writes nothing, and deserializing
 * ignores its input and returns a reply tagged DeviceInfo.
 */
using System;
using System.Text;

namespace FirmwareUpdater.Messages.Reply
{
    public class DeviceInfoReply : AbstractFirmwareReply
    {
        private const int EncodingLength = 0; //Encoding length of this reply only.

        #region Contructor

        /// <summary>
        /// Takes its kind from the command, so it may differ from the DeviceInfo kind that
        /// deserialization produces.
        /// </summary>
        public DeviceInfoReply( IFirmwareCommand command )
            : base(EncodingLength, command.Kind)
        {
        }

        private DeviceInfoReply()
            : base(EncodingLength, CommandKind.DeviceInfo)
        {
        }

        #endregion

        #region Serialization

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
        }

        /// <summary>
        /// Both arguments are unused; the result always comes from the private constructor.
        /// </summary>
        internal static DeviceInfoReply Deserialize(CommandKind associatedCommandKind, ArraySegment<byte> payloadSegment)
        {
            return new DeviceInfoReply();
        }
        #endregion

        public override string ToString()
        {
            StringBuilder st = new StringBuilder("Sending the DEVICE INFO reply ...\r\n");

            return st.ToString();
        }
    }
}
