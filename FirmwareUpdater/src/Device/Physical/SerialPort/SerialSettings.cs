namespace FirmwareUpdater.Device.Physical.SerialPort
{
    using System.IO.Ports;

    /// <summary>
    /// Represents the settings for a serial port
    /// </summary>
    public class SerialSettings : ISerialSettings
    {
        /// <summary>
        /// Initializes a new instance of the SerialSettings class
        /// </summary>
        /// <param name="name">Name for this serial port</param>
        /// <param name="baudRate">Baud rate for this serial port</param>
        public SerialSettings(string name, int baudRate)
        {
            this.Name = name;
            this.BaudRate = baudRate;
        }

        /// <summary>
        /// Gets the port name
        /// </summary>
        /// <value>Value for the port name</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the baud rate for this serial port
        /// </summary>
        /// <value>Value for the baud rate</value>
        public int BaudRate { get; private set; }

        /// <summary>
        /// Gets the number of bits per byte
        /// </summary>
        /// <value>Number of bits per byte</value>
        public int DataBits
        {
            get { return 8; }
        }

        /// <summary>
        /// Gets the stop bits setting
        /// </summary>
        /// <value>Value for the stop bits</value>
        public StopBits StopBits
        {
            get { return StopBits.One; }
        }

        /// <summary>
        /// Gets the Parity setting
        /// </summary>
        /// <value>Value for the Parity</value>
        public Parity Parity
        {
            get { return Parity.None; }
        }

        /// <summary>
        /// Gets the hand-shake setting
        /// </summary>
        /// <value>Value for the hand-shake</value>
        public Handshake HandShake
        {
            get { return Handshake.None; }
        }

        /// <summary>
        /// Gets the value for DTR enable / disable
        /// </summary>
        /// <value>Whether or not DTR should be enabled (true for enable)</value>
        public bool DtrEnable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the value for RTS enable / disable
        /// </summary>
        /// <value>Whether or not RTS should be enabled (true for enable)</value>
        public bool RtsEnable
        {
            get { return false; }
        }
    }
}
