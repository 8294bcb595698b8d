/*
 * Defines a message-only exception type derived directly from System.Exception.
 */
using System;

namespace FirmwareUpdater.Device
{
    public class ProtocolException : Exception
    {
        public ProtocolException(string message)
            : base(message)
        { }
    }
}
