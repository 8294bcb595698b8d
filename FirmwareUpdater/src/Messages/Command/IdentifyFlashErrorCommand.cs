/*
 * Models the device's flash-not-recognised report, a command with an empty payload: serializing
 * writes nothing, and deserializing ignores the payload bytes and returns a new instance;
 * DeviceProxy routes it to the error handler.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    public class IdentifyFlashErrorCommand : AbstractFirmwareCommand
    {
        private const int PayloadLength = 0;

        public IdentifyFlashErrorCommand() :
            base(CommandKind.IdentifyFlashError, PayloadLength)
        {
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
        }

        internal static IdentifyFlashErrorCommand Deserialize(ArraySegment<byte> payload)
        {
            return new IdentifyFlashErrorCommand();
        }

        public override string ToString()
        {
            return "Received the FLASH NOT RECOGNISED REPORT command\r\n";
        }
    }
}
