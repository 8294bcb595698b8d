/*
 * Abstracts a serial port with the same event, buffer, timeout, open, read, write and close
 * members that System.IO.Ports.SerialPort uses. It adds four methods that switch port power and
 * the line driver, so the hardware control can sit behind the same interface as the byte I/O.
 */
using System.IO.Ports;

namespace FirmwareUpdater.Device.Physical.SerialPort
{
    public interface ISerialPort
    {
        #region [ Events ]
        event SerialDataReceivedEventHandler DataReceived;
        #endregion

        #region [ Properties ]
        int ReadTimeout { get; set; }
        int ReadBufferSize { get; set; }
        int WriteBufferSize { get; set; }
        int WriteTimeout { get; set; }
        int BaudRate { get; set; }
        int BytesToRead { get; }
        string PortName { get; set; }
        #endregion

        #region [ Methods ]
        void Open();
        int Read(byte[] buffer, int offset, int count);
        int ReadByte();
        void Write(byte[] buffer, int offset, int count);
        void Close();
        /// <summary>
        /// Power and driver switching are separate methods, so each can be turned on or off
        /// independently.
        /// </summary>
        void TurnPortPowerOff();
        void TurnOffPortDriver();
        void TurnPortPowerOn();
        void TurnOnPortDriver();
        void DiscardOutBuffer();
        void DiscardInBuffer();
        #endregion
    }
}
