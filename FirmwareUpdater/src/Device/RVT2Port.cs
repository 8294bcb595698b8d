/*
 * Port for one device type. It opens a GenericSerialPort at 115200 baud on the named port and
 * relies on the base class to start the device. Its device-information and command methods throw
 * NotImplementedException.
 */
using System;
using FirmwareUpdater.Device.Physical.SerialPort;

namespace FirmwareUpdater.Device
{
    public class RVT2Port : Port
    {
        public const int BaudRate = 115200;

        public const int MaxProgDataSize = 2048;

        /// <summary>
        /// The serial settings are built from the port name and BaudRate before the base
        /// constructor runs Start.
        /// </summary>
        public RVT2Port(string portName) : base(portName, new GenericSerialPort(new SerialSettings(portName, BaudRate)))
        {
        }

        public override bool GetDeviceInformation(out string serialNumber, out string firmwareVersion)
        {
            throw new NotImplementedException();
        }

        protected override string SendCommand(string command)
        {
            throw new NotImplementedException();
        }

        protected override string SendCommand(string command, int retries)
        {
            throw new NotImplementedException();
        }
    }
}
