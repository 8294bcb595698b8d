/*
 * Represents the command built with CommandKind.ProgramDataChecksumError, which has a zero-length
 * payload. Serializing writes nothing into the payload segment, and ToString gives a fixed log
 * line ending in a newline.
 */
using System;

namespace FirmwareUpdater.Messages.Command
{
    public class ProgramDataChecksumErrorCommand : AbstractFirmwareCommand
    {
        #region "Constants and Class Variables"

        private const int PayloadLength = 0;

        #endregion


        #region "Constructors"

        public ProgramDataChecksumErrorCommand() 
            : base(CommandKind.ProgramDataChecksumError, PayloadLength)
        { }

        #endregion

        #region Overridden Methods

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
        internal static ProgramDataChecksumErrorCommand Deserialize(ArraySegment<byte> payload)
        {
            return new ProgramDataChecksumErrorCommand();
        }

        #endregion

        public override String ToString()
        {
            return "Received the CHECKSUM ERROR command" + Environment.NewLine;
        }  // public override string ToString()
    }  // public class ProgramDataChecksumErrorCommand
}
