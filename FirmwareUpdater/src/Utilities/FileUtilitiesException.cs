/*
 * Wraps file-helper failures and keeps the cause as the inner exception; the message is fixed, so
 * ErrorMessage never carries the cause's text.
 */
namespace FirmwareUpdater.Utilities
{
    using System;

    public class FileUtilitiesException : Exception
    {
        public string ErrorMessage 
        { 
            get
            {
                return this.Message;
            }
        }
        public FileUtilitiesException(Exception e)
            : base("FileUtilitiesException", e)
        { }
    }
}
