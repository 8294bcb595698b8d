/*
 * Models the device's program-done report, a command with no payload: serializing writes nothing,
 * and deserializing ignores the payload and returns a new instance, which DeviceProxy passes to
 * its program-data-ok handler.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    public class ProgramDataOkCommand : AbstractFirmwareCommand
    {
        private const int PayloadLength = 0;

        public ProgramDataOkCommand() :
            base(CommandKind.ProgramDataOk, PayloadLength)
        {
        }

        protected override void SerializePayload(ArraySegment<byte> payloadSegment)
        {
        }

        internal static ProgramDataOkCommand Deserialize(ArraySegment<byte> payload)
        {
            return new ProgramDataOkCommand();
        }

        public override string ToString()
        {
            return "Received the PROGRAM DONE command\r\n";
        }
    }
}
