namespace FirmwareUpdater.Messages.Reply
{
    using System.Text;

    /// <summary>
    /// Program Data OK Reply class
    /// </summary>
    public class ProgramDataOkReply : AbstractFirmwareReply
    {
        /// <summary>
        /// Initializes a new instance of the ProgramDataOkReply class
        /// </summary>
        public ProgramDataOkReply()
            : base(0, CommandKind.Unknown)
        {
        }

        /// <summary>
        /// Serialize the payload
        /// </summary>
        /// <param name="payloadSegment">Payload for the message</param>
        protected override void SerializePayload(System.ArraySegment<byte> payloadSegment)
        {
        }

        /// <summary>
        /// Allows you to return a string representation of an object.
        /// </summary>
        /// <returns>String representing an object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Sending the PROGRAM DONE reply ...\r\n");
            return sb.ToString();
        }
    }
}
