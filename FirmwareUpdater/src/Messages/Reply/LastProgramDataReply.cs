namespace FirmwareUpdater.Messages.Reply
{
    using System;
    using System.Text;
    using FirmwareUpdater.Utilities;

    /// <summary>
    /// Carries the last block of program data.
    /// </summary>
    public class LastProgramDataReply : AbstractFirmwareReply
    {
        /// <summary>
        /// Initializes a new instance of the LastProgramDataReply class 
        /// with the program data and its length.
        /// </summary>
        /// <param name="programData">The program data.</param>
        /// <param name="programDataLength">The number of program data bytes.</param>
        public LastProgramDataReply(byte[] programData, int programDataLength)
            : base(programDataLength, CommandKind.LastProgramData)
        {
            this.ProgramData = programData;
        }

        public byte[] ProgramData { get; private set; }

        /// <summary>
        /// Serialize the payload
        /// </summary>
        /// <param name="payloadSegment">Payload for the message</param>
        protected override void SerializePayload(System.ArraySegment<byte> payloadSegment)
        {
            Array.Copy(this.ProgramData, 0, payloadSegment.Array, payloadSegment.Offset, this.DataLength);
        }

        /// <summary>
        /// Allows you to return a string representation of an object.
        /// </summary>
        /// <returns>String representing an object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Sending the LAST PROGRAM DATA reply ...\r\n");

            if (this.ProgramData != null && this.ProgramData.Length > 0)
            {
                sb.Append("Program Data : \r\n");

                foreach (byte b in this.ProgramData)
                {
                    sb.Append(b.ToHexStr(4) + " ");
                }

                sb.Append("\r\n");
            }
            else
            {
                sb.Append("  No Program Data\r\n");
            }

            return sb.ToString();
        }
    }
}
