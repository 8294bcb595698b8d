/*
 * Defines a message-only exception type derived directly from System.Exception.
 */
using System;

namespace FirmwareUpdater.Device
{
    public class FirmwareTimeoutException : System.Exception
    {
        public FirmwareTimeoutException(string message)
            : base(message)
        { }
    }
}
