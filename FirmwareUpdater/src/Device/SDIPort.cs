using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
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
        public SDIPort(string portName) : base(portName, new SDISerialPort(FirmwareUpdater.Hardware.SDIPortMgr.GetSetting(portName)))
        {
            _setting = FirmwareUpdater.Hardware.SDIPortMgr.GetSetting(portName);
        }

        /// <summary>
        /// Time in ms to wait for the whole reply line of an SDI-12 command.
        /// </summary>
        private const int ReplyTimeoutMs = 1000;

        private readonly SDISerialSerialSettings _setting;

        /// <summary>
        /// Get the device info from the SDI-12 identify command (one device on the port):
        /// address, SDI-12 version (2), vendor (8), model (6), firmware version (3), serial number.
        /// </summary>
        public override bool GetDeviceInformation(out string serialNumber, out string firmwareVersion)
        {
            serialNumber = string.Empty;
            firmwareVersion = null;

            string reply = SendCommand("?I!");
            if (reply == null || reply.Length < 20)
            {
                _updaterLog.AddError("GetDeviceInformation(): SDI identify reply not understood: " + reply);
                return false;
            }

            firmwareVersion = reply.Substring(17, 3);
            serialNumber = reply.Substring(20).Trim();
            return true;
        }

        protected override string SendCommand(string command)
        {
            return SendCommand(command, 0);
        }

        /// <summary>
        /// Send an SDI-12 command with a break and return the reply line without its CR LF.
        /// The one-wire line echoes the command into the receiver, so it is skipped first.
        /// </summary>
        protected override string SendCommand(string command, int retry)
        {
            var reply = new StringBuilder();
            try
            {
                PowerOn = true;
                _setting.Uart.ClearRxFIFO(_setting.UartCh);
                if (!_setting.Uart.SendSDICommand(_setting.UartCh, command, true))
                    throw new TimeoutException("Could not send the SDI-12 command");

                int echo = command.Length;
                DateTime finishTime = DateTime.Now.AddMilliseconds(ReplyTimeoutMs);
                while (!reply.ToString().EndsWith("\r\n"))
                {
                    if (DateTime.Now > finishTime)
                        throw new TimeoutException();
                    if (SerialPort.BytesToRead == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    char ch = (char)SerialPort.ReadByte();
                    if (echo > 0)
                        echo--;
                    else
                        reply.Append(ch);
                }
            }
            catch (TimeoutException)
            {
                if (retry < 2)
                {
                    return SendCommand(command, retry + 1);
                }

                _updaterLog.AddError("SDI command " + command + " timeout; received: " + reply);
                return null;
            }

            return reply.ToString().TrimEnd('\r', '\n');
        }
    }
}
