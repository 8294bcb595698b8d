/*
 * Lists what is needed to open a serial line: name, baud rate, data bits, stop bits, parity,
 * handshake, and the DTR and RTS line states.
 */
using System.IO.Ports;

namespace FirmwareUpdater.Device.Physical.SerialPort
{
    public interface ISerialSettings
    {
        string Name { get; }
        int BaudRate { get; }
        int DataBits { get; }
        StopBits StopBits { get; }
        Parity Parity { get; }
        Handshake HandShake { get; }

        bool DtrEnable { get; }
        bool RtsEnable { get; }
    }
}
