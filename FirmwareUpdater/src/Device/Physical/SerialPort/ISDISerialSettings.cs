/*
 * Adds to the general serial settings the UART, its channel, and the transmit-enable and power
 * bits.
 */
using FirmwareUpdater.Hardware;

namespace FirmwareUpdater.Device.Physical.SerialPort
{
    public interface ISDISerialSettings : ISerialSettings
    {
        SDIUART Uart { get; }
        byte UartCh { get; }
        int TxEnableBit { get; }
        int PowerBit { get; }
    }
}
