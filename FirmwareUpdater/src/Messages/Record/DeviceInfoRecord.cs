using System;
using System.Text;

namespace FirmwareUpdater.Messages.Record
{
    public class DeviceInfoRecord
    {
        /// <summary>
        /// Boot device type - known as flash-type earlier.
        /// The device ID is 8-bit that describes the the device characteristics w.r.t to flash
        /// </summary>
        private byte deviceId;

        /// <summary>
        /// 
        /// The boot software version ( stored as firmware version in product documents)
        /// 
        /// Version is the upgrade to the boot software module (e.g., when new device is supported or
        /// some enhancements are done to the boot module)
        ///      
        /// The Revision portion is to indicate the some modification in the boot code that were just for
        /// SPR purpose
        /// 
        /// Both Version and Revision is 4-bit wide that specify the version/revision information
        /// 
        /// </summary>
        private BootCodeVersion bootCodeVersion;

        /// <summary>
        /// 
        /// Constructor that accepts DeviceId and version, revision 
        /// 
        /// </summary>
        /// <param name="deviceId">Target Device ID</param>
        /// <param name="version">Version of the boot code</param>
        /// <param name="revision">Revision of the Boot code</param>
        public DeviceInfoRecord(byte deviceId, byte version, byte revision)
        {
            this.DeviceId = deviceId;
            this.BootCodeVersion = new BootCodeVersion(version, revision); 
        }

        /// <summary>
        /// Device Type or flash ID access
        /// </summary>
        public byte DeviceId
        {
            get { return deviceId; }
            private set { deviceId = value; }
        }

        /// <summary>
        /// Boot Code Version for Access
        /// </summary>
        public BootCodeVersion BootCodeVersion
        {
            get { return bootCodeVersion; }
            private set { bootCodeVersion = value; }
        }

        /// <summary>
        /// Display the object as string
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append("Device Type : " + DeviceId + "\r\n");
            sb.Append("Boot code version : " + BootCodeVersion + "\r\n");

            return sb.ToString();
        }

        public static uint MinPayloadLength = 3;
    }
}
