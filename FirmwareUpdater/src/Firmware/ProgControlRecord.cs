/*
 * Mutable record of firmware-update progress, reached through Manager.Instance.ProgControl.
 * StartUploadSdiCommand.Deserialize writes MaxProgDataSize. LoggerDevice passes the whole record
 * to OnRefreshProgress after each command.
 */
using System.Text;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Firmware
{
    /// <summary>
    /// Encapsulates the firmware update control variables.
    /// </summary>
    public class ProgControlRecord
    {
        public bool IsStartOfSegment;
        public bool IsReprogramming;

        public ushort TotalSegmentNbr;
        public ushort CurSegmentNbr;
        public int CurSegmentReadSize;
        public int CurSegmentTotalSize;

        /// <summary>Total data bytes for a program message</summary>
        public ushort CurProgDataSize;

		public ushort CurReadSize;
        public ushort MaxProgDataSize;
        public int TotalReadSize;
        public uint SentProgDataSize;
        public uint FileSizeB;
        public uint StartProgAddr;
        public uint CurProgAddr;

        public uint ProgFlag;

		public override string ToString()
		{
            StringBuilder sb = new StringBuilder();

            // The summary holds only the current address and data size, formatted through
            // ToHexStr, and ends with CRLF.
            sb.Append("  Address: 0x" + CurProgAddr.ToHexStr(16));
			sb.Append("; Data size: 0x" + CurProgDataSize.ToHexStr(16));
			sb.Append("\r\n");
			return sb.ToString();
		}
    }
}
