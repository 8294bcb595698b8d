/*
 * Defines a command kind with no payload: it declares a zero payload length, writes nothing on
 * serialize, and deserializes to a new instance without reading the segment.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    /// <summary>
    /// This command is the FlashOkCommand.
    /// </summary>
    public class IdentifyFlashOkCommand : AbstractFirmwareCommand
    {
        const int PayloadLength = 0;

        public IdentifyFlashOkCommand() : base(CommandKind.IdentifyFlashOk, PayloadLength) { }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        { }

        internal static IdentifyFlashOkCommand Deserialize(ArraySegment<byte> payloadSegment)
        {
            return new IdentifyFlashOkCommand();
        }

        public override string ToString()
        {
            return "Received the FLASH RECOGNISED REPORT command\r\n";
        }
    }
}
