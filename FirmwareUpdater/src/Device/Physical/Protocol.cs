using System;
using System.IO.Ports;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Messages;

namespace FirmwareUpdater.Device.Physical
{
    /// <summary>
    /// Provides communications with the external devices using Packet Level of Firmware Communication Protocol.
    /// </summary>
    public class Protocol
        : AbstractPacketProtocol, IDisposable
    {
        private readonly LoggerSerialPort _serialPort;

        /// <summary>
        /// The event object is signaled when incoming data is received.
        /// </summary>
        private readonly System.Threading.AutoResetEvent _dataIsReadyEvent
            = new System.Threading.AutoResetEvent(false);

        // The port I/O constants:
        private const int MaxReadBlockSize = 4096;
        private const int MinReadBlockTimeout = 1000; // ms
        private const int MaxWriteBlockSize = 4096;

        // Port I/O values:
        private int _readBlockSize; // block bytes
        private int _readBlockTimeout; // ms
        private int _writeBlockSize; // block bytes
        private int _writeBlockTimeout; // ms

        // Checks if this instance has been disposed.
        private bool _isDisposed;

        #region Constructor
        /// <summary>
        /// Constructor for Protocol.
        /// </summary>
        /// <param name="serialPort">COM port.</param>
        public Protocol(LoggerSerialPort serialPort)
        {
            if (null == serialPort)
            {
                throw new ArgumentException();
            }
            _serialPort = serialPort;

            // Set port I/O params:
            SetPortReadParams();
            SetPortWriteParams();

            _serialPort.DataReceived += DataReceivedHandler;
        }

        /// <summary>
        /// Destructor for Protocol.
        /// </summary>
        ~Protocol()
        {
            Dispose(false);
        }
        #endregion

        #region IProtocol Operations
        /// <summary>
        /// Open Port COM.
        /// </summary>
        public void Start(int portOffWaitTimeMs)
        {
            // Open the serial port:
            _serialPort.OpenPort(portOffWaitTimeMs);
        }

        /// <summary>
        /// Send Outgoing Reply.
        /// </summary>
        /// <param name="message"></param>
        public void SendOutgoingReply(IFirmwareMessage message)
        {
            var messageBytes = message.Serialize();
            var packetFormat = new PacketFormat(messageBytes);
            byte[] extraBytes;
            var packetBytes = PacketFormat.ConvertCommand(packetFormat, out extraBytes);
            if (null != packetBytes)
            {
                SendMessage(packetBytes);
                if (null != extraBytes && 0 < extraBytes.Length)
                {
                    SendMessage(extraBytes);
                }
            }
        }

        /// <summary>
        /// Receive an incoming message.
        /// </summary>
        /// <param name="receivedCommand">Expected incoming message type.</param>
        public IFirmwareMessage ReceiveMessage(CommandKind receivedCommand)
        {
            var packetBytes = base.ReceiveMessage(receivedCommand);
            PacketFormat packetFormat;
            PacketFormat.ConvertCommand(packetBytes, out packetFormat);
            return FirmwareMessageParser.ParseCommand(packetFormat.Payload);
        }
        #endregion

        #region Private data access helpers

        /// <summary>
        /// Signal data ready events.
        /// </summary>
        private void DataReceivedHandler(
                object sender,
                SerialDataReceivedEventArgs e
                )
        {
            var sp = (ISerialPort)sender;
            if (0 < sp.BytesToRead)
            {
                _dataIsReadyEvent.Set();
            }
        }

        /// <summary>
        /// Check if the receive buffer contains a minimum required number of bytes.
        /// </summary>
        private bool AreNBytesAvailable(int bytesToRead)
        {
            if (_serialPort.BytesToRead < bytesToRead)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wait for requested number of bytes to be received or time expiration.
        /// </summary>
        private bool IsDataReady(
            int bytesToRead,
            int timeMs
            )
        {
            var waitMs = Math.Min(100, timeMs); // ms
            if (AreNBytesAvailable(bytesToRead))
            {
                return true;
            }

            var start = new TimeSpan(DateTime.Now.Ticks);
            bool flagDone = false;
            do
            {
                var flagEvent = _dataIsReadyEvent.WaitOne(waitMs, false);
                if ((flagEvent) && (AreNBytesAvailable(bytesToRead)))
                {
                    flagDone = true;
                }
                else if (AreNBytesAvailable(bytesToRead))
                {
                    flagDone = true;
                }
                else if ((-1 != timeMs) &&
                    (timeMs <= (new TimeSpan(DateTime.Now.Ticks).Subtract(start)).TotalMilliseconds))
                {
                    flagDone = false;
                    break;
                }
            } while (!flagDone);

            return flagDone;
        }

        /// <summary>
        /// [AbstractPacketProtocol]
        /// Read incoming data of the desired length into the data buffer.
        /// If the data cannot be read, a timeout/protocol exception will be thrown by the low-level protocol functions.
        /// </summary>
        /// <param name="data">Data to be read.</param>
        protected override void ReadData(byte[] data)
        {
            var dataSize = data.Length;
            var recv = 0;
            do
            {
                // Set read timeout:
                _serialPort.ReadTimeout = 5000;

                // Check if there are data to be read for a specified time.
                if (IsDataReady(dataSize, 5000))
                {
                    var n = _serialPort.Read(data, recv, dataSize);
                    recv += n;
                    dataSize -= n;
                }
                else
                {
                    // The operation has failed
                    throw new FirmwareTimeoutException(
                        string.Format("ReadData() timedout: Expected={0}, Received={1}, read timeout={2}",
                            dataSize,
                            _serialPort.BytesToRead,
                            _serialPort.ReadTimeout
                            )
                        );
                }
            } while (0 < dataSize);
        }

        /// <summary>
        /// [AbstractPacketProtocol]
        /// Read a single byte of data.
        /// Similarly to the overloaded function "ReadData", if a byte cannot be read, caller will get an appropriate exception.
        /// </summary>
        /// <param name="timeoutMs">Pass Byte Wait Timeout</param>
        protected override byte ReadByte(int timeoutMs)
        {
            // Check if there are data to be read for a specified time.
            if (IsDataReady(1, timeoutMs))
            {
                var b = (byte)_serialPort.ReadByte();
                return b;
            }

            throw new FirmwareTimeoutException("ReadByte: failed; data not ready");
        }

        /// <summary>
        /// [AbstractPacketProtocol]
        /// Write all data. Break into multiple smaller writes.
        /// </summary>
        protected override void WriteData(byte[] data)
        {
            var bytesToSend = data.Length;
            var sent = 0;
            do
            {
                var bytesToWrite =
                    bytesToSend > _writeBlockSize ? _writeBlockSize : bytesToSend;
                
                bytesToSend -= bytesToWrite;

                // Write "write" subportion:
                _serialPort.Write(data, sent, bytesToWrite);
                
                sent += bytesToWrite;
            } while (0 < bytesToSend);
        }
        #endregion

        #region Other private stuff
        /// <summary>
        /// Set serial port timeout value.
        /// </summary>
        private void SetPortReadParams()
        {
            _readBlockSize = _serialPort.ReadBufferSize >> 1;
            if (0 == _readBlockSize)
            {
                // Be sure there is a minimum 
                _readBlockSize = 1;
            }
            else if (MaxReadBlockSize < _readBlockSize)
            {
                _readBlockSize = MaxReadBlockSize;
            }

            _readBlockTimeout = CalculateTransferTime(_readBlockSize);
            if (_readBlockTimeout < MinReadBlockTimeout)
            {
                _readBlockTimeout = MinReadBlockTimeout;
            }
            else
            {
                _readBlockTimeout <<= 1; // time * 2
            }

            _serialPort.ReadTimeout = _readBlockTimeout;
        }

        /// <summary>
        /// Set port Write operation timeout & block size values.
        /// </summary>
        private void SetPortWriteParams()
        {
            // Retrieve the current size of the write buffer of the port COM:
            var blockSize = _serialPort.WriteBufferSize >> 1;
            if (0 == blockSize)
            {
                // Be sure there is a minimum:
                blockSize = 1;
            }
            else if (MaxWriteBlockSize < blockSize)
            {
                blockSize = MaxWriteBlockSize;
            }

            _writeBlockSize = blockSize;

            // Determine the corresponding timeout:
            _writeBlockTimeout =
                CalculateTransferTime(_writeBlockSize);
            _writeBlockTimeout +=
                MinReadBlockTimeout;
            
            // Change the timeout of the port COM:
            _serialPort.WriteTimeout = _writeBlockTimeout;
        }

        /// <summary>
        /// Calculate the time to transfer n bytes: 10*n*1000/baudRate.
        /// </summary>
        private int CalculateTransferTime(
            int bytesToReadWrite
            )
        {
            var baudRate = _serialPort.BaudRate;
            var timeMs =
                10 * bytesToReadWrite * MinReadBlockTimeout / baudRate;

            return timeMs;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// [IDisposable]
        /// Releases all resources used by this Protocol.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes native and managed objects.
        /// </summary>
        /// <param name="disposing">
        /// 	<c>true</c>, if disposing both native and managed resources, otherwise <c>false</c>.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Dispose of managed resources:
                    if (null != _serialPort)
                    {
                        _serialPort.DataReceived -= DataReceivedHandler;
                        // Discard:
                        _serialPort.ClosePort(1);
                    }
                    _dataIsReadyEvent.Close();
                }

                // Mark as disposed:
                _isDisposed = true;
            }
        }
        #endregion
    }
}
