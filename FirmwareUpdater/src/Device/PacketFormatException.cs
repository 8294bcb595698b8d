/*
 * Defines a message-only exception type derived directly from System.Exception.
 */
using System;

namespace FirmwareUpdater.Device
{
    public class PacketFormatException : Exception
    {
        public PacketFormatException(string message)
            : base(message)
        { }
    }
}
