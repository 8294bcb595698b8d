namespace FirmwareUpdater.Device.Physical.SerialPort
{
    using System;
    using System.IO.Ports;
    using System.Threading;

    /// <summary>
    /// A wrapper around the SerialPort class
    /// </summary>
    public class LoggerSerialPort
    {
        private const int OpenDriverWaitTimeMs = 50;
        private readonly ISerialPort _port;
        private bool _portIsOpen;
        private bool _isPortPowerOn;
        private bool _isPortDriverOn;

        public bool PowerOn
        {
            get
            {
                return _isPortPowerOn;
            }
            set
            {
                if (value == true)
                {
                    _port.TurnPortPowerOn();
                }
                else
                {
                    _port.TurnPortPowerOff();
                }
                _isPortPowerOn = value;
            }
        }

        public bool DriverOn
        {
            get
            {
                return _isPortDriverOn;
            }
            set
            {
                if (value == true)
                {
                    _port.TurnOnPortDriver();
                }
                else
                {
                    _port.TurnOffPortDriver();
                }
                _isPortDriverOn = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the LoggerSerialPort class
        /// </summary>
        public LoggerSerialPort(ISerialPort port)
        {
            _port = port;
        }

        /// <summary>
        /// Opens a new serial port connection, for the current port, using the
        /// current configuration settings.
        /// </summary>
        public void OpenPort(int portOffWaitTimeMs)
        {
            ClosePort(portOffWaitTimeMs);
            
            try
            {
                DriverOn = true;
                Thread.Sleep(OpenDriverWaitTimeMs);
                _port.Open();
                _portIsOpen = true;
                _port.DiscardOutBuffer();
                _port.DiscardInBuffer();
                var transmitThis = new byte[] { 0xFF };
                //Ensures that the Txd line is high. It does not in some cases.
                _port.Write(transmitThis, 0, 1);
                PowerOn = true;
            }
            catch (Exception)
            {
                PowerOn = false;
                DriverOn = false;
                throw;
            }
        }

        /// <summary>
        /// Closes the connection on the current serial port.
        /// </summary>
        public void ClosePort(int portOffWaitTimeMs)
        {
            PowerOn = false;
            DriverOn = false;
            Thread.Sleep(portOffWaitTimeMs);
            if (_portIsOpen)
            {
                if (_port != null)
                {
                    _port.Close();                    
                }
                _portIsOpen = false;
            }
        }

        public event SerialDataReceivedEventHandler DataReceived
        {
            add { _port.DataReceived += value; }
            remove { _port.DataReceived -= value; }
        }

        /// <summary>
        /// Synchronously reads one byte from the SerialPort input buffer.
        /// </summary>
        /// <returns>The byte read.</returns>
        public int ReadByte()
        {
            return _port.ReadByte();
        }

        /// <summary>
        /// Gets or sets the number of milliseconds before a time-out occurs when a read operation does not finish.
        /// </summary>
        public int ReadTimeout
        {
            get { return _port.ReadTimeout; }
            set { _port.ReadTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the size of the serial port's read buffer.
        /// </summary>
        public int ReadBufferSize
        {
            get { return _port.ReadBufferSize; }
            set { _port.ReadBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the size of the serial port's write buffer.
        /// </summary>
        public int WriteBufferSize
        {
            get { return _port.WriteBufferSize; }
            set { _port.WriteBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds before a time-out occurs when a write operation does not finish.
        /// </summary>
        public int WriteTimeout
        {
            get { return _port.WriteTimeout; }
            set { _port.WriteTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the serial baud rate.
        /// </summary>
        public int BaudRate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        /// <summary>
        /// Gets the number of bytes of data in the receive buffer.
        /// </summary>
        /// <returns>The number of bytes of data in the receive buffer.</returns>
        public int BytesToRead
        {
            get { return _port.BytesToRead; }
        }

        /// <summary>
        /// Reads a number of bytes from the SerialPort input buffer and writes those bytes into a byte array at the specified offset.
        /// </summary>
        /// <param name="buffer">The byte array to write the input to.</param>
        /// <param name="offset">The offset in the buffer array to begin writing.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>
        /// The number of bytes read.
        /// </returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            return _port.Read(buffer, offset, count);
        }

        /// <summary>
        /// Writes the specified number of bytes to the serial port using data from a buffer.
        /// </summary>
        /// <param name="buffer">The byte array that contains the data to write to the port.</param>
        /// <param name="offset">The zero-based byte offset in the buffer parameter at which to begin copying bytes to the port.</param>
        /// <param name="count">The number of bytes to write.</param>
        public void Write(byte[] buffer, int offset, int count)
        {
            _port.Write(buffer, offset, count);
        }

        /// <summary>
        /// Discards data from the serial driver's receive buffer.
        /// </summary>
        public void DiscardInBuffer()
        {
            _port.DiscardInBuffer();
        }

        /// <summary>
        /// Discards data from the serial driver's transmit buffer.
        /// </summary>
        public void DiscardOutBuffer()
        {
            _port.DiscardOutBuffer();
        }
    }
}
