/*
 * Describes one logger serial port: its name, UART, UART channel, and transmit-enable and power
 * bit numbers.
 */
using FirmwareUpdater.Hardware;

namespace FirmwareUpdater.Device.Physical.SerialPort
{
    public interface ILoggerSerialSettings
    {
        string Name { get; }
        SDIUART Uart { get; }
        byte UartCh { get; }
        int TransmitEnableBit { get; }
        int PowerBit { get; }
    }
}
