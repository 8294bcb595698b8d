    /*
     * Command with an empty payload. Serializing writes nothing, and Deserialize ignores the
     * payload it is given. ToString returns the log line for this command.
     */
    using System;

namespace FirmwareUpdater.Messages.Command
{
    /// <summary>
    /// Summary description for ProgramDataAddressErrorCommand.
    /// </summary>
    public class ProgramDataAddressErrorCommand : AbstractFirmwareCommand
    {
        private const int PayloadLength = 0;

        public ProgramDataAddressErrorCommand() : base(CommandKind.ProgramDataAddressError, PayloadLength)
        {
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
        }

        /// <summary>
        /// Any payload, including a non-empty one, yields a new empty command.
        /// </summary>
        internal static ProgramDataAddressErrorCommand Deserialize(ArraySegment<byte> payload)
        {
            return new ProgramDataAddressErrorCommand();
        }

        public override string ToString()
        {
            return "Received the PROGRAM ADDRESS ERROR command\r\n";
        }
    }
}
