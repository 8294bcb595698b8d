/*
 * Command with an empty payload. Serializing writes nothing, and Deserialize ignores the payload
 * it is given. ToString returns the log line for a failed flash verification.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    /// <summary>
    /// Summary description for ProgramDataVerifyErrorCommand.
    /// </summary>
    public class ProgramDataVerifyErrorCommand : AbstractFirmwareCommand
    {
        private const int PayloadLength = 0;

        public ProgramDataVerifyErrorCommand() : base(CommandKind.ProgramDataVerifyError, PayloadLength)
        {
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
        }

        /// <summary>
        /// Any payload, including a non-empty one, yields a new empty command.
        /// </summary>
        internal static ProgramDataVerifyErrorCommand Deserialize(ArraySegment<byte> payload)
        {
            return new ProgramDataVerifyErrorCommand();
        }

        public override string ToString()
        {
            return "Received the FLASH DEVICE FAILED VERIFICATION command\r\n";
        }
    }
}
