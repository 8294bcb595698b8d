namespace FirmwareUpdater.Device.Physical.SerialPort
{
    using System;
    using System.Threading;
    using System.IO.Ports;
    using FirmwareUpdater.Hardware;

    /// <summary>
    /// Serial port on an SDI UART channel
    /// </summary>
    public class SDISerialPort : ISerialPort
    {
        private static readonly ManualResetEvent s_startWorkersEvent = new ManualResetEvent(false);
        private Thread _dataRecieved;

        /// <summary>Represents the method that will handle the serial port's <see cref='ISerialPort.DataReceived'/> event.</summary>
        public event SerialDataReceivedEventHandler DataReceived;

        /// <summary>Gets or sets the port name.</summary>
        /// <value>The port name.</value>
        public string PortName { get; set; }

        /// <summary>Gets or sets the serial baud rate.</summary>
        /// <value>The baud rate.</value>
        public int BaudRate { get; set; }
        
        /// <summary>Gets or sets the data bits.</summary>
        /// <value>The data bits.</value>
        private int DataBits { get; set; }

        /// <summary>Gets or sets the stop bits.</summary>
        /// <value>The stop bits.</value>
        private StopBits StopBits { get; set; }

        /// <summary>Gets or sets the Parity.</summary>
        /// <value>The Parity.</value>
        private Parity Parity { get; set; }

        private readonly object _syncLock = new object();
        private int _readBufferSize = 64;
        private int _writeBufferSize = 64;

        /// <summary>Gets or sets the size of the serial port's read buffer.</summary>
        public int ReadBufferSize
        {
            get { lock (_syncLock) { return _readBufferSize; } }
            set { lock (_syncLock) { _readBufferSize = value; } }
        }
        
        /// <summary>Gets or sets the size of the serial port's write buffer.</summary>
        public int WriteBufferSize
        {
            get { lock (_syncLock) { return _writeBufferSize; } }
            set { lock (_syncLock) { _writeBufferSize = value; } }
        }

        /// <summary>Gets or sets the number of milliseconds before a timeout when a read operation does not finish.</summary>
        /// <value>The read timeout.</value>
        public int ReadTimeout { get; set; }

        /// <summary>Gets or sets the write timeout.</summary>
        /// <value>The write timeout.</value>
        public int WriteTimeout { get; set; }


        /// <summary>Gets the number of bytes available in the UART receiver.</summary>
        /// <value>The number of bytes of data in the receive buffer.</value>
        public int BytesToRead
        {
            get 
            {
                int bytesToRead;
                lock (_syncLock)
                {
                    var bytesAvailable = Uart.RxBytesAvailable(UartCh);
                    bytesToRead = bytesAvailable;
                }
                return bytesToRead; 
            }
        }

        /// <summary>
        /// Gets the port name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the port UART.
        /// </summary>
        public SDIUART Uart { get; private set; }
        /// <summary>
        /// Gets the UART channel.
        /// </summary>
        public byte UartCh { get; private set; }
        /// <summary>
        /// Gets the GPIO pin for this UART channel's transmit driver.
        /// </summary>
        public int TxEnableBit { get; private set; }
        /// <summary>
        /// Gets the GPIO pin for this UART's power state.
        /// </summary>
        public int PowerBit { get; private set; }

        /// <summary>
        /// Initializes a new instance of the SDISerialPort class.
        /// </summary>
        public SDISerialPort(ISDISerialSettings settings)
        {
            Name = settings.Name;
            Uart = settings.Uart;
            UartCh = settings.UartCh;
            TxEnableBit = settings.TxEnableBit;
            PowerBit = settings.PowerBit;

            ValidatePortName(settings.Name);

            PortName = settings.Name;

            BaudRate = settings.BaudRate;
            DataBits = settings.DataBits;
            StopBits = settings.StopBits;
            Parity = settings.Parity;
            Sleep(false);
            SetSerialSettings();
            SetToReceive();
            TurnPortPowerOff();
        }

        private static void ValidatePortName(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentException("Missing port name");
            }

            if(!(DoesPortExist(portName)))
            {
                throw new ArgumentException(string.Format("The port {0} does not exist", portName));
            }
        }

        private static bool DoesPortExist(string portName)
        {
            string[] portNames = SDIPortMgr.GetPortNames();
            foreach (string port in portNames)
            {
                if (port == portName)
                {
                    return true;
                }
            }
            return false;
        }

        public void TurnPortPowerOff()
        {
            Power(false);
        }
        public void TurnOffPortDriver()
        {
            SetToTransmit();
        }
        public void TurnPortPowerOn()
        {
            Power(true);
            s_startWorkersEvent.Set();
        }
        public void TurnOnPortDriver()
        {
            SetToReceive();
        }

        /// <summary>Opens a new serial port connection.</summary>
        public void Open()
        {
            _dataRecieved = new Thread(MonitorDataReceived) { IsBackground = true };
            _dataRecieved.Start();
        }
        /// <summary>Closes the port connection and stops the receive monitor thread.</summary>
        public void Close()
        {
            if(_dataRecieved != null)
            {
                _dataRecieved.Abort();
                _dataRecieved.Join();
                _dataRecieved = null;
            }
        }
        
        private void MonitorDataReceived()
        {
            s_startWorkersEvent.WaitOne();

            try
            {
                while (true)
                {
                    var handler = DataReceived;
                    if (handler != null && IsDataInReceiver())
                    {
                        handler(this, null);
                    }
                    Thread.Sleep(1);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>Reads a number of characters from the SerialPort input buffer and writes them into an array of characters at a given offset.</summary>
        /// <param name="buffer">The byte array to write the input to.</param>
        /// <param name="offset">The offset in the buffer array to begin writing.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (buffer.Length - offset < count)
            {
                throw new ArgumentException("Invalid offset");
            }

            int n;
            for (n = 0; n < count; n++)
            {
                lock(_syncLock)
                {
                    buffer[offset + n] = Uart.ReadRxFIFO(UartCh);
                }
                Thread.Sleep(1);
            }

            return n;
        }
        /// <summary>Synchronously reads one byte from the SerialPort input buffer. </summary>
        /// <returns>The byte, cast to an Int32.</returns>
        public int ReadByte()
        {
            byte[] readBuffer = new byte[1] { 0x00 };
            Read(readBuffer, 0, readBuffer.Length);
            return readBuffer[0];
        }
        
        /// <summary>Writes a number of bytes to the serial port using data from a buffer.</summary>
        /// <param name="buffer">The byte array that contains the data to write to the port.</param>
        /// <param name="offset">The zero-based byte offset in the buffer parameter at which to begin copying bytes to the port.</param>
        /// <param name="count">The number of bytes to write.</param>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            
            byte[] recBuffer;
            // We allocated the byte array to store the data to be transmitted
            // on the SDI port, so we read the data we transmitted.
            lock (_syncLock)
            {
                Uart.SendBuffer(UartCh, buffer, offset, count);
            }
            recBuffer = new byte[count];
            Read(recBuffer, 0, count);
        }

        /// <summary>Discards data from the serial driver's transmit buffer.</summary>
        public void DiscardOutBuffer()
        {
            Uart.ClearTxFIFO(UartCh); 
        }
        /// <summary>Discards data from the serial driver's receive buffer.</summary>
        public void DiscardInBuffer()
        {
            Uart.ClearRxFIFO(UartCh);
        }
        
        private void Sleep(bool enable)
        {
            lock(_syncLock)
            {
                if(enable)
                {
                    Uart.EnableSleep(UartCh);
                }
                else
                {
                    Uart.DisableSleep(UartCh);
                }
            }
        }
        
        private void Power(bool enable)
        {
            lock(_syncLock)
            {
                if(enable)
                {
                    Uart.ClearGPIO(UartCh, PowerBit);
                }
                else
                {
                    Uart.SetGPIO(UartCh, PowerBit);
                }
            }
        }

        private void SetToTransmit()
        {
            lock (_syncLock)
            {
                Uart.ClearGPIO(UartCh, TxEnableBit);
            }
        }
        
        private void SetToReceive()
        {
            lock (_syncLock)
            {
                Uart.SetGPIO(UartCh, TxEnableBit);
            }
        }

        private bool IsDataInReceiver()
        {
            bool isDataInReceiver;
            lock(_syncLock)
            {
                isDataInReceiver = Uart.DataInReceiver(UartCh);
            }
            return isDataInReceiver;
        }

        private void SetSerialSettings()
        {
            lock(_syncLock)
            {
                Uart.SetSerialSettings(UartCh, BaudRate, Parity, StopBits, DataBits);
            }
        }
    }
}
