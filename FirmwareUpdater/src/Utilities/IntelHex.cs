/*
 * Converts an Intel HEX text image into a binary image, checking each record's checksum and line
 * ending before acting on it. Each record is read twice: once to verify it, then again after
 * seeking back to its data field, to act on its record type. ProtocolType.Standard output is a
 * 4-byte start address followed by contiguous data, with gaps filled with 0xFF.
 * ProtocolType.Enhanced output is a segment count followed by address–length–data segments, whose
 * length fields start as zero placeholders and are patched later by seeking. Base addresses from
 * extended-address records carry over into every later data record, and failures inside the
 * conversion are logged to a shared diagnostic log and reported as false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using FirmwareUpdater.Logging;
using UpdaterLog = FirmwareUpdater.Logging.UpdaterLog;

namespace FirmwareUpdater.Utilities
{
    public sealed class IntelHex
    {
        #region IntelHex file record 

        #region Bianry File Data Structures 

        /// <summary>
        /// Holds the two bytes of the big-endian segment count written at the start of an Enhanced
        /// image.
        /// </summary>
        public struct ProgFileRecord
        {
            public byte SegmentNbrHigh;
            public byte SegmentNbrLow;
            public ProgSegmentRecord[] Segment;
        }

        //This structure is used While Enhanced Bootloader protocol is used.
        public struct ProgSegmentRecord
        {
            /// <summary>
            /// Each Enhanced segment is a 4-byte big-endian address, a 4-byte big-endian length and
            /// then the data bytes. The conversion writes these fields straight to the file and
            /// fills Length here as a scratch buffer.
            /// </summary>
            public byte[] Adddr;          //Starting physical address for this segment. 
            public byte[] Length;               //Length in bytes of the upload data section 
            public byte[] Data;                   //Variable length data, byte 0 corresponds to program memory [Adddr]
        }
        #endregion

        /// <summary>
        /// Record type codes, read from the two hex digits after the address field. Any other value
        /// makes the conversion return false.
        /// </summary>
        private const ushort DataRecord = 0;
        private const ushort EndFileRecord = 1;
        private const ushort ExtSegAddrRecord = 2;
        private const ushort StartSegAddrRecord = 3;
        private const ushort ExtLinearAddrRecord = 4;
        private const ushort StartLinearAddrRecord = 5;

        /// <summary>
        /// Size of the scratch buffer each record is read into. Every read lands at the start of
        /// the buffer.
        /// </summary>
        private const int IntelHexMaxLineLen = 100;
        /// <summary>
        /// A record header is nine characters: the ':' mark, then two hex digits each for byte
        /// count, address high byte, address low byte and record type.
        /// </summary>
        private const int IntelHexHeaderLen = 9;

        private const char IntelHexStartOfRecord = ':';
        /// <summary>
        /// 0xFF is both the byte used for gap filling and padding, and the mask SetSegmentNumber
        /// uses to take the low byte.
        /// </summary>
        private const int ProgFillChar = 0xFF;
        #endregion

        /// <summary>
        /// Shared logger. GetLogger returns the same instance for this name, and conversion errors
        /// are added to it with the [ERROR] prefix.
        /// </summary>
        static readonly UpdaterLog s_updaterDiagLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");

        /// <summary>
        /// 
        /// Convert the given INTEL Hex file to the binary file format as per user desired protocol
        /// once done verify, the generated Image can be programmed directly into devices memory. 
        /// 
        /// </summary>
        /// <param name="intelImageFilenameAndPath">INTEL Hex Image File to convert</param>
        /// <param name="binaryImageFilenameAndPath">Output Binary Image File</param>
        /// <param name="protocol">User desired protocol</param>
        /// <returns>On success true else false</returns>
        public static bool ConvertFileFromIntelToBinary(string intelImageFilenameAndPath,
                                                            string binaryImageFilenameAndPath, ProtocolType protocol)
        {
            // Both paths need a non-empty extension. The ArgumentException thrown here is wrapped
            // into an IntelHexException by the catch below, like any other exception that is not
            // already an IntelHexException.
            try
            {
                string intelExtension = Path.GetExtension(intelImageFilenameAndPath);
                if (String.IsNullOrEmpty(intelExtension))
                    throw new ArgumentException("Filename is not valid.", "intelImageFilenameAndPath");

                string binaryExtension = Path.GetExtension(binaryImageFilenameAndPath);
                if (String.IsNullOrEmpty(binaryExtension))
                    throw new ArgumentException("Filename is not valid.", "binaryImageFilenameAndPath");

                return ConvertImageFileFromIntelToBinaryImpl(intelImageFilenameAndPath,
                                    binaryImageFilenameAndPath, protocol);
            }
            catch (IntelHexException)
            {
                // Already the expected type, so it is rethrown unchanged with its stack.
                throw;
            }
            catch (Exception ex)
            {
                throw new IntelHexException(ex);
            }
        }

        /// <summary>
        /// The binary file is created or truncated before any record is read, so a conversion that
        /// returns false can leave a partial or empty output file.
        /// </summary>
        private static bool ConvertImageFileFromIntelToBinaryImpl(string intelImageFilenameAndPath,
                                                                string binaryImageFilenameAndPath, ProtocolType protocol)
        {
            FileStream hexFileHandle = null;
            FileStream binaryFileHandle = null;
            byte fill = 0;
            int arraySize = 0;
            // index counts Enhanced segments, arraySize counts data and gap bytes for the Standard
            // end padding, and lengthCount counts the bytes of the open Enhanced segment.
            ushort index = 0;

            uint currentAddress = 0;
            // Base added to each data record's 16-bit offset. It is the sum of the latest extended
            // segment address and extended linear address.
            uint currentSegmentBaseAddress = 0;
            // One past the last address written. A data record starting above it marks a gap.
            uint currentEndAddress = 0;
            uint sWAddress = 0;
            uint extendedSegmentAddress = 0;
            uint extendedLinearAddress = 0;

            bool done = false;
            // init turns true at the first data record, which is when the image start header gets
            // written.
            bool init = false;

            int lengthCount = 0;

            const int adddrByteSize = 4;

            try
            {
                arraySize = 0;
                index = 0;

                hexFileHandle = File.OpenRead(intelImageFilenameAndPath);
                binaryFileHandle = File.Open(binaryImageFilenameAndPath, FileMode.Create, FileAccess.Write);

                currentSegmentBaseAddress = 0x00000000;
                extendedLinearAddress = 0x00000000;
                extendedSegmentAddress = 0x00000000;

                currentEndAddress = 0x00000000;

                done = false;
                init = false;

                lengthCount = 0;

                while (!done)
                {
                    byte[] recBuffer = new byte[IntelHexMaxLineLen];

                    // Reads the nine-character header into the start of the buffer.
                    FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, IntelHexHeaderLen);

                    // This is the one malformed-record exit that writes a log entry; the other
                    // false returns below log nothing.
                    if (recBuffer[0] != IntelHexStartOfRecord)
                    {
                        s_updaterDiagLog.AddError("Invalid Intel Hex file");
                        return false;
                    }

                    //localByte is of type byte so no need to ANDF the data to mask off top 8 bits
                    byte localByte = Ascii2Hex(recBuffer[1], recBuffer[2]);
                    //Byte count 
                    ushort byteCount = localByte;
                    // The checksum is a byte, so it wraps mod 256 as the count, both address
                    // bytes, the type and the data are added.
                    byte checkSum = localByte;

                    localByte = Ascii2Hex(recBuffer[3], recBuffer[4]);
                    //ADDRESS (1) ADDRESS(2)
                    uint localUint = localByte;
                    // The address field is big-endian: the first byte is the high byte of the
                    // 16-bit load offset.
                    localUint <<= 8;
                    checkSum += localByte;

                    localByte = Ascii2Hex(recBuffer[5], recBuffer[6]);
                    localUint += localByte;
                    checkSum += localByte;

                    localByte = Ascii2Hex(recBuffer[7], recBuffer[8]);
                    ushort recordType = localByte;
                    checkSum += localByte;

                    //process all the bytes
                    if (byteCount > 0)
                    {
                        // First pass over the data: the values only feed the checksum, and each
                        // byte takes two characters.
                        for (ushort i = 0; i < byteCount; i++)
                        {
                            if (FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, 2) != 2)
                            {
                                return false;
                            }
                            localByte = Ascii2Hex(recBuffer[0], recBuffer[1]);
                            checkSum += localByte;
                        }
                    }

                    // The two's complement of the wrapped sum must equal the stored checksum byte.
                    // Example: ':020000040001F9' sums 02+00+00+04+00+01 = 0x07, and (byte)(~0x07 +
                    // 1) = 0xF9, which matches.
                    checkSum = (byte)(~checkSum + 1);

                    if (FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, 2) != 2)
                    {
                        return false;
                    }

                    byte lcCheck = Ascii2Hex(recBuffer[0], recBuffer[1]);

                    if (lcCheck != checkSum)
                    {
                        return false;
                    }

                    if (FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, 2) != 2)
                    {
                        return false;
                    }

                    // Each record must end with CR LF, so a file with bare LF line endings fails
                    // here.
                    if (recBuffer[0] != 0x0D || recBuffer[1] != 0x0A)
                    {
                        return false;
                    }

                    //Move back by the number of characters read to get back to read the record header.
                    if (hexFileHandle.Seek(-2 * (byteCount + 2), SeekOrigin.Current) == -1)
                    {
                        return false;
                    }

                    // The seek above moves back 2 × byteCount data characters plus 2 checksum and
                    // 2 line-end characters. That lands just after the header, at the data field,
                    // so each case below rereads the data and then consumes the checksum and CR LF
                    // itself.
                    switch (recordType)
                    {
                        /*
                         * 00 record type corresponds to Data record, and this record
                         * contains LOADOFFSET, LENGTH and DATA fields as part of the record.
                         */
                        case DataRecord:

                            #region DataRecord

                            // Absolute address of the record: its 16-bit offset plus the base from
                            // extended-address records.
                            currentAddress = localUint + currentSegmentBaseAddress;
                            fill = ProgFillChar;
                            if (!init)
                            {
                                // The first data record fixes the image start. Nothing is written
                                // before it, so addresses below it are never filled.
                                currentEndAddress = currentAddress;

                                sWAddress = currentAddress;
                                init = true;
                                if (protocol == ProtocolType.Enhanced)
                                {
                                    //Fill Segment Number						
                                    index = 1;
                                    // Enhanced header: the segment count is written as 1 and
                                    // patched at end of file, followed by the 4-byte start address
                                    // and a zero length placeholder.
                                    SetSegmentNumber(binaryFileHandle, index);

                                    //Fill Starting Address
                                    SetProgramAddress(binaryFileHandle, sWAddress, adddrByteSize);

                                    //Fill Data Length
                                    ClearLengthField(binaryFileHandle);
                                    lengthCount = 0;
                                }

                                else
                                {
                                    // A Standard image starts with the 4-byte big-endian start
                                    // address and has no length field.
                                    SetProgramAddress(binaryFileHandle, sWAddress, adddrByteSize);
                                }
                            }

                            if (protocol == ProtocolType.Standard)
                            {
                                if (currentAddress > 0)
                                {
                                    // Standard gap filling: each missing address between the last
                                    // byte written and this record gets 0xFF. Example: with the
                                    // end at 0x100 and a record at 0x108, 8 fill bytes are
                                    // written. A record at or below the end address writes no
                                    // fill, and an address of zero skips this step.
                                    for (uint i = currentEndAddress; i < currentAddress; i++)
                                    {
                                        currentEndAddress++;
                                        arraySize++;

                                        //Fill H file with fill
                                        FileUtils.FileWrite(binaryFileHandle, fill);
                                    }
                                }
                            }
                            else
                            {
                                if (currentAddress > 0)
                                {
                                    // In Enhanced mode a gap closes the open segment instead of
                                    // being filled. Its length is patched, a new address and a
                                    // zero placeholder follow, and index counts the new segment. A
                                    // record at or below the end address continues the current
                                    // segment.
                                    if (currentEndAddress < currentAddress)
                                    {
                                        index++;

                                        //Fill Length Field
                                        SetLengthField(binaryFileHandle, (uint)lengthCount);

                                        //Fill Start Pgm Address Field
                                        SetProgramAddress(binaryFileHandle, currentAddress, adddrByteSize);

                                        // Clear Length Field
                                        ClearLengthField(binaryFileHandle);
                                        lengthCount = 0;
                                        currentEndAddress = currentAddress;
                                    }
                                }
                            }

                            //At this point we shd be ready to process Data
                            if (byteCount > 0)
                            {
                                for (ushort i = 0; i < byteCount; i++)
                                {
                                    currentEndAddress++;

                                    FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, 2);
                                    fill = Ascii2Hex(recBuffer[0], recBuffer[1]);
                                    arraySize++;

                                    // Marshal.SizeOf of a byte is 1, so the segment length grows
                                    // by one per data byte.
                                    lengthCount += Marshal.SizeOf(fill);
                                    FileUtils.FileWrite(binaryFileHandle, fill);
                                }
                            }

                            //This reads the final check sum value. Do not process this any further.
                            FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, IntelHexHeaderLen - 5);

                            #endregion

                            break;

                        case EndFileRecord:

                            #region EndFileRecord

                            /*
                             * If Legacy protocol, fill the hanging data till word bounary/ block boundary
                             */
                            if (protocol == ProtocolType.Standard)
                            {
                                // Standard images pad the data, gaps included but not the address
                                // header, to a multiple of four with 0xFF. Example: arraySize 10
                                // gives remainder 2, so 4 - 2 = 2 fill bytes are requested.
                                uint currFill = (uint)(arraySize % 4);
                                if (currFill != 0)
                                {
                                    FileUtils.FileWrite(binaryFileHandle, ProgFillChar, (4 - (int)(currFill)));
                                }
                            }
                            else
                            {
                                // Patching the last segment's length relies on the file position
                                // still being right after that segment's final data byte.
                                SetLengthField(binaryFileHandle, (uint)lengthCount);

                                // After this rewind the final segment count overwrites the initial
                                // 1, and the file position goes back to the end.
                                binaryFileHandle.Seek(0, SeekOrigin.Begin);
                                
                                //Overwrite the segment number at the start of the file with the final
                                //count of segments written.
                                SetSegmentNumber(binaryFileHandle, index);
                                binaryFileHandle.Seek(0, SeekOrigin.End);
                            }

                            done = true;
                            // These handles are closed here and again in the finally block.
                            FileUtils.FileClose(hexFileHandle);
                            FileUtils.FileClose(binaryFileHandle);

                            #endregion

                            break;

                        case ExtSegAddrRecord:

                            #region ExtSegAddrRecord

                            // Reads the data, checksum and CR LF. The byte-count check comes after
                            // the read.
                            FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, (2 * byteCount) + 2 + 2);
                            //Check whether the length of record is 2 bytes at-least
                            if (byteCount < 2)
                            {
                                return false;
                            }

                            // Extended segment address: the 16-bit big-endian value times 16.
                            // Example: data 1000 gives 0x1000 << 4 = 0x10000.
                            extendedSegmentAddress = Ascii2Hex(recBuffer[0], recBuffer[1]);
                            extendedSegmentAddress <<= 8;
                            extendedSegmentAddress += Ascii2Hex(recBuffer[2], recBuffer[3]);
                            extendedSegmentAddress <<= 4;

                            // Both extended values are kept and summed, so a later record of
                            // either type updates the base without clearing the other.
                            currentSegmentBaseAddress = extendedSegmentAddress + extendedLinearAddress;

                            break;

                            #endregion

                        case StartSegAddrRecord:

                            #region StartSegAddrRecord

                            // Start addresses are only consumed and length-checked; their values
                            // do not reach the output.
                            FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, (2 * byteCount) + 2 + 2);
                            //Check whether the length of record is 2 bytes at-least
                            if (byteCount < 2)
                            {
                                return false;
                            }

                            break;
                        #endregion

                        case ExtLinearAddrRecord:

                            #region ExtLinearAddrRecord

                            FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, (2 * byteCount) + 2 + 2);
                            //Check whether the length of record is 2 bytes at-least
                            if (byteCount < 2)
                            {
                                return false;
                            }

                            // Extended linear address: the 16-bit value becomes the upper half of
                            // the address. Example: data 0001, as in ':020000040001F9', gives
                            // 0x00010000.
                            extendedLinearAddress = Ascii2Hex(recBuffer[0], recBuffer[1]);
                            extendedLinearAddress <<= 8;
                            extendedLinearAddress += Ascii2Hex(recBuffer[2], recBuffer[3]);
                            extendedLinearAddress <<= 16;

                            currentSegmentBaseAddress = extendedSegmentAddress + extendedLinearAddress;

                            break;

                            #endregion

                        case StartLinearAddrRecord:

                            #region StartLinearAddrRecord

                            FileUtils.FileRead(hexFileHandle, ref recBuffer, 0, (2 * byteCount) + 2 + 2);
                            //Check whether the length of record is 2 bytes at-least
                            if (byteCount < 2)
                            {
                                return false;
                            }

                            break;

                            #endregion

                        // Record types above 5 end the conversion with false.
                        default:
                            return false;
                    }

                }// End of while
                return true;
            }
            catch (Exception tempEx)
            {
                // Exceptions from the conversion body are logged here and reach the caller as
                // false, not as IntelHexException.
                s_updaterDiagLog.AddError("Converting the image file from intel to binary failed. Exception " + tempEx);
                return false;
            }
            finally
            {
                // Runs on every exit path, early false returns included.
                FileUtils.FileClose(binaryFileHandle);
                FileUtils.FileClose(hexFileHandle);
            }

        }//End of function ConvertImageFileFromIntelToBinaryImpl

        /// <summary>
        /// Patches the 4-byte big-endian length placeholder of the segment just written. This
        /// requires the file position to be right after the segment's last data byte, with the
        /// placeholder directly before the data. Example: for 16 data bytes it seeks back 20,
        /// writes 4 bytes, then seeks forward 16 to return to the end.
        /// </summary>
        static void SetLengthField(FileStream fileHandle, uint segmentDataSize)
        {

            ProgSegmentRecord segRec = new ProgSegmentRecord();
            segRec.Length = new byte[4];

            segRec.Length[0] = (byte)((segmentDataSize & 0xFF000000) >> 24);
            segRec.Length[1] = (byte)((segmentDataSize & 0x00FF0000) >> 16);
            segRec.Length[2] = (byte)((segmentDataSize & 0x0000FF00) >> 8);
            segRec.Length[3] = (byte)((segmentDataSize & 0x000000FF));

            Int64 seekPos = -1L * (segmentDataSize + 4);
            fileHandle.Seek(seekPos, SeekOrigin.Current);

            FileUtils.FileWrite(fileHandle, segRec.Length, 4);

            seekPos = segmentDataSize;
            fileHandle.Seek(seekPos, SeekOrigin.Current);

            return;
        }

        /// <summary>
        /// Writes four zero bytes at the current position, as a placeholder that SetLengthField
        /// later overwrites.
        /// </summary>
        static void ClearLengthField(FileStream fileHandle)
        {

            ProgSegmentRecord segRec = new ProgSegmentRecord();
            segRec.Length = new byte[4];

            segRec.Length[0] = 0;
            segRec.Length[1] = 0;
            segRec.Length[2] = 0;
            segRec.Length[3] = 0;

            FileUtils.FileWrite(fileHandle, segRec.Length, 4);

            return;
        }

        /// <summary>
        /// Writes the top uploadAddressSize bytes of the address, most significant first. With a
        /// size of 4 the full address is written big-endian, e.g. 0x08001000 becomes 08 00 10 00.
        /// </summary>
        static void SetProgramAddress(FileStream fileHandle, uint address,
                                                int uploadAddressSize)
        {
            uint localAddress = address;
            for (int i = 0; i < uploadAddressSize; i++)
            {
                byte dataToWrite = (byte)((localAddress & 0xFF000000) >> 24);
                localAddress <<= 8;
                FileUtils.FileWrite(fileHandle, dataToWrite );
            }
            return;
        }

        /// <summary>
        /// Writes the count as two bytes, high byte first.
        /// </summary>
        static void SetSegmentNumber(FileStream fileHandle, ushort number)
        {

            ProgFileRecord fileRec = new ProgFileRecord();

            fileRec.SegmentNbrHigh = (byte)((0xFF00 & number) >> 8);
            fileRec.SegmentNbrLow = (byte)(ProgFillChar & number);

            FileUtils.FileWrite(fileHandle, fileRec.SegmentNbrHigh );
            FileUtils.FileWrite(fileHandle, fileRec.SegmentNbrLow );

            return;
        }

        /// <summary>
        /// Turns two ASCII hex characters into one byte. Digits subtract '0', and anything above
        /// '9' subtracts '7' (0x37), so 'A'..'F' map to 10..15. Example: 'A','F' give 0xA0 | 0x0F =
        /// 0xAF. Lowercase letters do not map to their hex values, and no character is checked.
        /// </summary>
        private static byte Ascii2Hex(int highCode, int lowCode)
        {
            byte retVal;
            if (highCode <= '9')
            {
                retVal = (byte)((highCode - '0') << 4);
            }
            else
            {
                retVal = (byte)((highCode - '7') << 4);
            }

            if (lowCode <= '9')
            {
                retVal |= (byte)(lowCode - '0');
            }
            else
            {
                retVal |= (byte)(lowCode - '7');
            }

            return retVal;
        }//End of function Ascii2Hex
    }
}
