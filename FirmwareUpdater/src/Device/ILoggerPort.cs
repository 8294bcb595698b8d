/*
 * Exposes one logger's device and power state, with start, stop, reset and an identity query.
 */
using FirmwareUpdater.Device.Physical;

namespace FirmwareUpdater.Device
{
    public interface ILoggerPort
    {
         /// <summary>
         /// GetDeviceInformation returns success as a bool and gives the serial number and firmware
         /// version through out parameters.
         /// </summary>
         ILoggerDevice Device { get; }
         bool PowerOn { get; }

         void Stop();
         void Start();
         void Reset();
         bool GetDeviceInformation(out string serialNumber, out string firmwareVersion);
    }
}
