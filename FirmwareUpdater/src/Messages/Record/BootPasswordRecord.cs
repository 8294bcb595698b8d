using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Messages.Record {
	public class BootPasswordRecord {
		public const uint MinPayloadLength = 5;
		
		public BootPasswordRecord(byte deviceId) {
			DeviceId = deviceId;
			DeviceIdStr = ((DeviceType)deviceId).ToString();
		}
		
		/// <summary>
		/// Indicates the device id code.
		/// </summary>
		public byte DeviceId { get; private set; }
		
		/// <summary>
		/// Indicates the device id code.
		/// </summary>
		public string DeviceIdStr { get; private set; }
	}
}
