using System;

using System.Text;

using System.Runtime.InteropServices;

using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Device.Physical
{
    //Disabling missing XML comment warnings
#pragma warning disable 1591

    /// <summary>
    /// MaxCmdFramePayloadLen - Currently the frame size is fixed at 8192-bytes, based on the requirement. When the 
    /// product requirement changes, the frame size also has to be changed. On the device, LDcomm is re-compiled
    /// with new frame-size, and the application is re-compiled with new frame-size.
    /// 
    /// While transferring the data to the device, a separate command - DEVICE_INFO can be issued prior to issuing
    /// the BL_CMD_START_UPLOAD. With this command, the host can get the frame-size information from the device.
    /// 
    /// CommandLengthFieldSize - number bytes used for holding the command.
    /// DataLengthFieldSize - Length of the payload. There can be commands with no payload data. In such a case, the
    /// data length field will be zero. This size field contains the total length of the payload data.
    /// NOTE: Length *MUST* be transmitted in little-endian order (LSB first).
    /// 
    /// ChecksumFieldSize - Size of the checksum for the entire message.
    /// 
    /// CommandHeaderFieldSize - Command Header is never sent to the device separately. It is part of the packet to be 
    /// sent to the device, as a precondition.
    /// 
    /// Command Header consists of below fields,
    ///     CommandLengthFieldSize - (value = 1)
    ///     DataLengthFieldSize - (value = 2)
    /// 
    /// MaxPacketSize - Maximum size of one/complete packet, i.e. MaxCmdFramePayloadLen + ChecksumFieldSize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class PacketFormat
    {
        #region Packet Format Constants

        /// <summary>
        /// This field decides the maximum size of a transfer frame that can be handled between
        /// the Host and Target Device Firmware. When sending bulk data, the data is split into chunks
        /// that are less than or equal to MaxCmdFramePayloadLen.
        /// </summary>
        public const double MaxCmdFramePayloadLen = 8192;

        public const ushort CommandLengthFieldSize = 1;
        public const ushort DataLengthFieldSize = 2;

        public const ushort ChecksumFieldSize = 2;

        public const ushort CommandHeaderFieldSize = 2;

        /// <summary>
        /// The maximum count of bytes that can be prepared in an packet for transfer.
        /// </summary>
        public const double MaxPacketSize = 8194;

        public const ushort CommandFieldIdx = 0;
        public const ushort LowLenFieldIdx = 1;
        public const ushort HighLenFieldIdx = 2;

        #endregion

        /// <summary>
        /// Field holding the payload, i.e. data
        /// </summary>
        byte[] payload;

        /// <summary>
        /// Field holding the length of the payload.
        /// </summary>
        ushort payloadLength;

        /// <summary>
        /// Computed Checksum value
        /// </summary>
        ushort checksum;

        /// <summary>
        /// Property to Access Payload
        /// </summary>
        public byte[] Payload
        {
            get { return payload; }
            private set
            {
                payload = value;
            }
        }

        /// <summary>
        /// Property to Access Payload Length
        /// </summary>
        public ushort PayloadLength
        {
            get { return payloadLength; }
            private set
            {
                payloadLength = value;
            }
        }

        /// <summary>
        /// Property to Access Computed Checksum value
        /// </summary>
        public ushort Checksum
        {
            get { return checksum; }
            private set
            {
                checksum = value;
            }
        }

        /// <summary>
        /// Default constructor sets values to default state
        /// </summary>
        public PacketFormat()
            : this(null)
        {

        }

        /// <summary>
        /// Overloaded constructor that prepares the packet using the inputs
        /// </summary>
        /// <param name="bytePayload">Byte Array containing the payload data</param>
        public PacketFormat(byte[] bytePayload)
            : this(bytePayload, (ushort)(bytePayload != null ? bytePayload.Length : 0))
        {

        }

        /// <summary>
        /// Overloaded constructor that prepares the packet using the input parameters
        /// </summary>
        /// <param name="bytePayload">Byte Array containing the payload data</param>
        /// <param name="payloadLength">Length of the payload - </param>
        public PacketFormat(byte[] bytePayload, ushort payloadLength)
        {
            this.Payload = bytePayload;
            this.PayloadLength = payloadLength;
            this.Checksum = ComputeChecksum(bytePayload);
        }

        /// <summary>
        /// Compute the checksum of the payload and compare it with the received checksum.
        /// </summary>
        /// <param name="bytePayload">Payload</param>
        /// <param name="checksum">Receved Checksum</param>
        /// <returns>Success/Failure</returns>
        public static bool CompareChecksum(byte[] bytePayload, ushort checksum)
        {
            ushort previousChecksum = ComputeChecksum(bytePayload);            
            if (previousChecksum != checksum)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method modifies the existing buffer to include the checksum in its tail.
        /// </summary>
        /// <param name="bytePacket"></param>
        public static void SetChecksum(byte[] bytePacket)
        {
           ushort checksumValue = ComputeChecksum(bytePacket);

            //Take the checksum in bytes order and insert into the buffer.
            int tempIdx = bytePacket.Length - 2;

            if (tempIdx < 3)
            {
                throw new PacketFormatException("Invalid packet length - too small");
            }
            
            byte[] checksumBytes = BitConverter.GetBytes(checksumValue);
            Array.Copy(checksumBytes, 0, bytePacket, tempIdx, checksumBytes.Length);
        }        

        /// <summary>
        /// Computes the checksum of the byte array, by considering the array
        /// as an array of unsigned integers
        /// 
        /// i.e. A simple 16-bit summation of the payload content
        /// 
        /// </summary>
        /// <param name="bytePayload">payload content</param>
        /// <returns>If array is populated, returns the computed checksum else return zero.</returns>
        private static ushort ComputeChecksum(byte[] bytePayload)
        {
            if (bytePayload == null)
            {
                return 0;
            }

            uint checksum = 0;
            //------------------------------------------------
            // To compute 16-bit summation
            // walk through all the bytes in the payload
            //------------------------------------------------
            for (uint i = 0; i < bytePayload.Length; i++)
            {
                checksum += bytePayload[i];
            }
            //------------------------------------------------------
            // Checksum returned is 16-bit. The rest of the bits
            // are lost. 
            //------------------------------------------------------
            return (ushort)checksum;
        }

        /// <summary>
        /// Convert a command into a byte array for processing with the physical device interface.
        /// 
        ///  - The first 3 bytes are the command header, and should not be considered as part of 
        ///  the payload. 
        ///  
        ///  - First byte is the command field
        ///  - Bytes two and three are the data length field
        /// </summary>
        /// <param name="packet">Command Packet</param>
        /// <param name="byteChecksum">Checksum values output, depending on the configured checksum kind</param>
        /// <returns>Command encoded as byte array</returns>
        public static byte[] ConvertCommand(PacketFormat packet, out byte [] byteChecksum)
        {
            CheckPacket(packet);

            byteChecksum = 
                (Manager.Instance.Checksum == ChecksumState.Enabled) ? 
                    BitConverter.GetBytes(packet.Checksum) : null;

            return packet.Payload;
        }

        /// <summary>
        /// Convert a command byte array to a packet object
        /// </summary>
        /// <param name="byteMessage">Command byte array</param>
        /// <param name="packet">Command packet output</param>
        public static void ConvertCommand(byte[] byteMessage, out PacketFormat packet)
        {
            packet = new PacketFormat();
            int dataRemaining;

            int currentIndex = 0;

            dataRemaining = byteMessage.Length - 2;

            if (dataRemaining < 0)
            {
                throw new PacketFormatException(
                    string.Format("Invalid packet length: received={0}, expected={1} or more",
                                    byteMessage.Length, byteMessage.Length + 2));
            }

            if (dataRemaining == 0) //if there is no payload, this can happen
            {
                packet.Payload = null;
            }
            else
            {
                packet.Payload = new byte[dataRemaining];
                Array.Copy(byteMessage, currentIndex, packet.Payload, 0, dataRemaining);
            }

            currentIndex += dataRemaining;

            packet.Checksum = BitConverter.ToUInt16(byteMessage, currentIndex);
        }

        /// <summary>
        /// Check that the packet's payload length is inside a valid range.
        /// Throw if the length is invalid.
        /// </summary>
        /// <param name="packet">Command packet</param>
        static void CheckPacket(PacketFormat packet)
        {
            if (packet == null)
            {
                throw new ArgumentException("CheckPacket:packet");
            }
            CheckPacket(packet.PayloadLength);
        }

        /// <summary>
        /// Check a packet's length is in valid range.
        /// Throw if out of range.
        /// </summary>
        /// <param name="packetLength">length of the packet to be checked</param>
        static void CheckPacket(int packetLength)
        {
            if (packetLength < 3) 
            {
                throw new PacketFormatException(
                    string.Format("Invalid packet length: {0}, expected {1} or more", packetLength, 3)); 
            }
        }

        /// <summary>
        /// Overridden method to conver the class to string - Useful in diagnost
        /// </summary>
        /// <returns>Returns string version of the object</returns>
        public override string ToString()
        {
            StringBuilder sBuilder = new StringBuilder();
            if (Payload != null && PayloadLength > 0)
            {
                 sBuilder.Append("Payload : \r\n");
                foreach (byte checkSumByte in Payload)
                {
                    sBuilder.Append(checkSumByte.ToHexStr(4) + " ");
                }
            }
            sBuilder.Append("\r\n");
            sBuilder.Append("Checksum : ");
            sBuilder.Append(Checksum.ToHexStr(8) + " ");
            sBuilder.Append("\r\n");
            return sBuilder.ToString();
        }
    }//End of class
}//End of namespace FirmwareUpdater.Device.Physical
