/*
 * Wraps conversion failures; Message is always "IntelHexException", with the underlying error kept
 * as InnerException.
 */
using System;

namespace FirmwareUpdater.Utilities
{
    public class IntelHexException : Exception
    {
        public string ErrorMessage
        {
            get
            {
                return Message;
            }
        }

        public IntelHexException(Exception e)
            : base("IntelHexException", e)
        {
            
        }
    }
}
