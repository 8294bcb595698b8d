/*
 * Command with an empty payload. Serializing writes nothing, and Deserialize ignores its payload.
 * ToString returns the log line.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    /// <summary>
    /// Summary description for TerminateCommand.
    /// </summary>
    public class TerminateCommand : AbstractFirmwareCommand
    {
        private const int PayloadLength = 0;

        public TerminateCommand() : base(CommandKind.Terminate, PayloadLength)
        {
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
        }

        /// <summary>
        /// Any payload yields a new empty command.
        /// </summary>
        internal static TerminateCommand Deserialize(ArraySegment<byte> payload)
        {
            return new TerminateCommand();
        }

        public override string ToString()
        {
            return "Received the TERMINATE command\r\n";
        }
    }
}
