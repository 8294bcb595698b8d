using System;

using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Device.Mock
{
    /// <summary>
    /// Describes a command known from the Mock device
    /// </summary>
    public class MockCommand
    {
        string name;
        Messages.CommandKind kind;
        bool sendAsError;

        /// <summary>
        /// A user friendly name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The type of command that is associated with
        /// </summary>
        public Messages.CommandKind Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        /// <summary>
        /// sets whether the acknowledgement is to be sent as an error
        /// </summary>
        public bool SendAsError
        {
            get { return sendAsError; }
            set { sendAsError = value; }
        }

        /// <summary>
        /// 
        /// Constructor to create a mock command with the below parameters.
        /// 
        /// THIS IS USED EXTENSIVELY FOR EMULATING MOCK INTERFACE - FOR UNIT TESTING.
        /// 
        /// </summary>
        /// <param name="name">Command Name</param>
        /// <param name="kind">KIND/Type of command - refer CommandKind enum for a list of acceptable values.</param>
        /// <param name="sendAsError">Type of device error - something like a bank-sector error, flash authentication, during writing data etc. etc.</param>
        public MockCommand(string name, Messages.CommandKind kind, bool sendAsError)
        {
            this.Name = name;
            this.Kind = kind;
            this.SendAsError = sendAsError;
        }

        /// <summary>
        /// 
        /// Constructor to create a mock command with the below parameters.
        /// 
        /// THIS IS USED EXTENSIVELY FOR EMULATING MOCK INTERFACE - FOR UNIT TESTING.
        /// 
        /// </summary>
        /// <param name="name">Command Name</param>
        /// <param name="kind">KIND/Type of command - refer CommandKind enum for a list of acceptable values.</param>
        public MockCommand(string name, Messages.CommandKind kind)
        {
            this.Name = name;
            this.Kind = kind;
            this.SendAsError = false;
        }

        public override string ToString()
        {
            return Kind + " (0x" + ((byte)Kind).ToHexStr(4) + ")";
        }
    }
}
