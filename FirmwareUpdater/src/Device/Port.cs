/*
 * Base class for a device port. It wraps the given ISerialPort in a LoggerSerialPort and owns the
 * current LoggerDevice. The static constructor creates the DeviceRuntime once for the type. Each
 * instance starts a device as soon as it is built. Start hands a new LoggerDevice to
 * DeviceRuntime.Instance. Stop disposes the device and stops the runtime, and Reset runs Stop then
 * Start.
 */
using System;
using FirmwareUpdater.Device.Physical;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Logging;

namespace FirmwareUpdater.Device
{
    /// <summary>
    /// Represents a serial communications port.
    /// </summary>
    public abstract class Port : ILoggerPort
    {
        protected readonly UpdaterLog _updaterLog = UpdaterLog.GetLogger("FirmwareSeltabexUpdater");
        private readonly Object _syncLock = new Object();
        private readonly LoggerSerialPort _loggerSerialPort;
        private readonly ISerialPort _serialPort;
        private readonly string _portName;
        /// <summary>
        /// Passed to every LoggerDevice this port creates; the two-argument constructor sets it to
        /// true.
        /// </summary>
        private readonly bool _updateFirmware;

        private ILoggerDevice _device;

        /// <summary>
        /// Runs before the first Port is constructed, so DeviceRuntime.Instance exists by the time
        /// the constructor calls Start.
        /// </summary>
        static Port()
        {
            DeviceRuntime.Create();
        }

        /// <summary>
        /// Initializes a new logical transport port object.
        /// </summary>
        /// <param name="portName">The name of the serial port.</param>
        /// <param name="serialPort" />
        protected Port(string portName, ISerialPort serialPort) :
            this(portName, serialPort, true)
        {
        }

        protected Port(string portName, ISerialPort serialPort, bool updateFirmware)
        {
            _portName = portName;
            _serialPort = serialPort;
            _updateFirmware = updateFirmware;

            _loggerSerialPort = new LoggerSerialPort(_serialPort);
            // Start runs from the base constructor, before any derived constructor body runs.
            Start();
        }

        #region Port Control

        public bool PowerOn
        {
            get
            {
                lock (_syncLock)
                {
                    return _loggerSerialPort.PowerOn;
                }
            }

            set
            {
                // The lock keeps the read, the compare and the write together. The serial port is
                // written only when the requested state differs, so setting the current value is a
                // no-op.
                lock (_syncLock)
                {
                    bool power = _loggerSerialPort.PowerOn;
                    if (value != power)
                    {
                        _loggerSerialPort.PowerOn = value;
                    }
                }
            }
        }
        #endregion
        #region Device info

        /// <summary>
        /// Delivers device type/serial/revision information.
        /// This method blocks until complete.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="firmwareVersion"></param>
        /// <returns></returns>
        public abstract bool GetDeviceInformation(out string serialNumber, out string firmwareVersion);

        public ILoggerDevice Device
        {
            get { return _device; }
        }

        public LoggerSerialPort SerialPort
        {
            get { return _loggerSerialPort; }
        }

        #endregion
        #region Device commands

        /// <summary>
        /// The device is disposed (stopping its worker) before the runtime is stopped; afterwards
        /// Device returns null until Start runs again.
        /// </summary>
        public void Stop()
        {
            if (_device != null)
            {
                _device.Dispose();
            }

            _device = null;
            DeviceRuntime.Instance.Stop();
        }

        public void Start()
        {
            // Each call builds a fresh LoggerDevice on the same LoggerSerialPort.
            _device = new LoggerDevice(_loggerSerialPort, _updateFirmware);
            DeviceRuntime.Instance.Start(_device);
        }

        public void Reset()
        {
            Stop();
            Start();
        }

        protected abstract string SendCommand(string command);

        protected abstract string SendCommand(string command, int retries);

        #endregion
    }
}
