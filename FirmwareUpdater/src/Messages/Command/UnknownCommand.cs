/*
 * Represents the command built with CommandKind.Unknown, which has a zero-length payload.
 * Serializing writes nothing, and ToString gives a fixed log line ending in a newline.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    public class UnknownCommand : AbstractFirmwareCommand
    {

        #region "Constants and Class Variables"

        private const int PayloadLength = 0;

        #endregion

        #region "Constructors"

        public UnknownCommand()
            : base(CommandKind.Unknown, PayloadLength)
        {
        }

        #endregion

        #region Overridden Virtual Methods

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
            // no payload
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// The payload segment is not read, since this command carries no payload bytes; each call
        /// returns a new instance.
        /// </summary>
        internal static UnknownCommand Deserialize(ArraySegment<byte> payload)
        {
            return new UnknownCommand();
        }

        #endregion

        public override String ToString()
        {
            return "Received the UNKNOWN command" + Environment.NewLine;
        }  // public override string ToString()
    }  // public class UnknownCommand
}
