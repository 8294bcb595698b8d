/*
 * Turns a raw command message into a command object. A three-byte header gives the command kind
 * and the payload length, and the length is checked against the array. The bytes after the header
 * then go to the matching command class's Deserialize. ParseCommand and GetMessageType share the
 * header parsing, so both reject arrays under three bytes with ArgumentException. Wrong lengths
 * and kinds with no case also end in ArgumentException, never a null result.
 */
using System;

namespace FirmwareUpdater.Messages
{
    public static class FirmwareMessageParser
    {
        /// <summary>
        /// Decoded form of the three header bytes, used between ParseHeader and the dispatch in
        /// ParseCommand.
        /// </summary>
        struct Header
        {
            CommandKind type;
            int dataLength;

            public CommandKind Type
            {
                get { return type; }
                set { type = value; }
            }

            public int DataLength
            {
                get { return dataLength; }
                set { dataLength = value; }
            }
        }

        /// <summary>
        /// Function to extract Header
        /// </summary>
        /// <param name="serializedMessage"></param>
        /// <returns></returns>
        private static Header ParseHeader(byte[] serializedMessage)
        {
            if (serializedMessage.Length < 3)
            {
                throw new ArgumentException();
            }

            int type = serializedMessage[0];
            // The length is little-endian: byte 1 is the low byte and byte 2 the high byte.
            // Example: bytes 0x10, 0x01 give 0x0110 = 272.
            int dataLength = (ushort)(serializedMessage[1] + (serializedMessage[2] << 8));

            Header retVal = new Header();
            // Any byte value is cast without a range check. Values with no matching case are
            // rejected later by the switch default.
            retVal.Type = (CommandKind)type;
            retVal.DataLength = dataLength;

            return retVal;
        }

        /// <summary>
        /// based on the Message type that has identified, uses the appropriate class library 
        /// to deserialize it.
        /// </summary>
        /// <param name="serializedMessage"></param>
        /// <returns></returns>
        public static IFirmwareCommand ParseCommand(byte[] serializedMessage)
        {
            //----------------------------------------
            //  Parse Command Header
            //----------------------------------------
            Header commandHeader = ParseHeader(serializedMessage);
            // The message must be exactly header plus payload, with no trailing bytes. With a
            // declared length of 272 the array must hold 275 bytes.
            if (serializedMessage.Length != 3 + commandHeader.DataLength)
            {
                throw new ArgumentException();
            }

            // The segment views the original array rather than a copy. It starts after the header
            // and is empty when the declared length is zero.
            ArraySegment<byte> bodySegment = new ArraySegment<byte>(serializedMessage, 3, serializedMessage.Length - 3);

            // Each case hands the body to one command type's static Deserialize. The default
            // throws, so an unrecognised kind never yields a command.
            switch (commandHeader.Type)
            {
                case CommandKind.StartUpload:
                    return Command.StartUploadCommand.Deserialize(bodySegment);
                case CommandKind.StartUploadSdi:
                    return Command.StartUploadSdiCommand.Deserialize(bodySegment);
                case CommandKind.DeviceInfo:
                    return Command.DeviceInfoCommand.Deserialize(bodySegment);
                case CommandKind.BootPassword:
                    return Command.BootPasswordCommand.Deserialize(bodySegment);
                case CommandKind.IdentifyFlashOk:
                    return Command.IdentifyFlashOkCommand.Deserialize(bodySegment);
                case CommandKind.IdentifyFlashError:
                    return Command.IdentifyFlashErrorCommand.Deserialize(bodySegment);
                case CommandKind.Unknown:
                    return Command.UnknownCommand.Deserialize(bodySegment);
                case CommandKind.ProgramDataChecksumError:
                    return Command.ProgramDataChecksumErrorCommand.Deserialize(bodySegment);
                case CommandKind.ProgramDataRetry:
                    return Command.ProgramDataRetryCommand.Deserialize(bodySegment);
                case CommandKind.Terminate:
                    return Command.TerminateCommand.Deserialize(bodySegment);
                //----------------------------
                // Handshake commands
                //----------------------------
                case CommandKind.MoreProgramData:
                    return Command.ProgramDataMoreCommand.Deserialize(bodySegment);
                case CommandKind.ProgramDataError:
                    return Command.ProgramDataErrorCommand.Deserialize(bodySegment);
                case CommandKind.ProgramDataOk:
                    return Command.ProgramDataOkCommand.Deserialize(bodySegment);
                case CommandKind.ProgramDataVerifyError:
                    return Command.ProgramDataVerifyErrorCommand.Deserialize(bodySegment);
                case CommandKind.ProgramDataAddressError:
                    return Command.ProgramDataAddressErrorCommand.Deserialize(bodySegment);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Reads only the header, so it accepts any array of three or more bytes without the
        /// exact-length check that ParseCommand applies.
        /// </summary>
        public static CommandKind GetMessageType(byte[] messagePacketPayload)
        {
            return ParseHeader(messagePacketPayload).Type;
        }
    }
}//End of namespace FirmwareUpdater.Messages
