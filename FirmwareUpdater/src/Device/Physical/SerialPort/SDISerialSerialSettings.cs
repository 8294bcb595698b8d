using FirmwareUpdater.Hardware;
using FirmwareUpdater.Logging;
using System.IO.Ports;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace FirmwareUpdater.Device.Physical.SerialPort
{
    /// <summary>
    /// The SDI-12 configuration information.
    /// </summary>
    public class SDISerialSerialSettings : SerialSettings, ISDISerialSettings
    {
        /// <summary>
        /// Gets the SDI-12 UART that controls the port.
        /// </summary>
        public SDIUART Uart { get; private set; }

        /// <summary>
        /// Gets the SDI-12 UART channel that communicates with the device.
        /// </summary>
        public byte UartCh { get; private set; }

        /// <summary>
        /// Gets the SDI-12 UART TX enable GPIO.
        /// </summary>
        public int TxEnableBit { get; private set; }

        /// <summary>
        /// Gets the SDI-12 power bit.
        /// </summary>
        public int PowerBit { get; private set; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The logical port name</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="uart">The associated SDI-12 UART</param>
        /// <param name="uartCh">The UART channel</param>
        /// <param name="txEnableBit">The UART TX Enable GPIO</param>
        /// <param name="pwrBit">The power GPIO</param>
        public SDISerialSerialSettings(string name, int baudRate, SDIUART uart, byte uartCh, int txEnableBit, int pwrBit)
            : base(name, baudRate)
        {
            Uart = uart;
            UartCh = uartCh;
            TxEnableBit = txEnableBit;
            PowerBit = pwrBit;
        }
    }
}
