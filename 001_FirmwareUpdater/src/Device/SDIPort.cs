using System.IO.Ports;
using FirmwareUpdater.Logging;
using FirmwareUpdater.Device.Physical;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Messages.Command;
using FirmwareUpdater.Messages.Record;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Device
{
    public class SDIPort : Port
    {
        /// <summary>
        /// SDI-12 BaudRate = 4800.
        /// </summary>
        public const int BaudRate = 4800;

        /// <summary>
        /// The max data size that you can send with the prog command.
        /// </summary>
        public const int MaxProgDataSize = 64;

        /// <summary>
        /// Create SDIPort instance.
        /// </summary>
        public SDIPort(string portName) : base(portName, new SDISerialPort(FirmwareUpdater.Hardware.SDIPortMgr.GetSetting(portName))){}
    }
}
