/*
 * Defines the exception that the command handlers throw when given the wrong command type.
 */
using System;

namespace FirmwareUpdater.Device
{
    public class FirmwareCommandException : Exception
    {
        public FirmwareCommandException(string message)
            : base(message)
        { }
    }
}
