using System;
using System.Text;
using FirmwareUpdater.Utilities;


namespace FirmwareUpdater.Messages.Record {
	public class StartUploadRecord {
		public const uint MinPayloadLength = 5;
		
		public StartUploadRecord(byte version, byte revision, uint maxFrameLength, byte isBootCodeUpgradable,
				byte[] deviceId) {
			// Version & revision
			BootCodeVersion = new BootCodeVersion(version, revision);
	
			// maximum length of a frame
			MaxFrameLength = maxFrameLength;
			
			// boot code update ability
			IsBootCodeUpgradable = isBootCodeUpgradable;
			
			// device ID
			
			DeviceId = deviceId;
			int l = DeviceId.Length;
			if(DeviceId[DeviceId.Length-1] == 0)
				l = DeviceId.Length-1;
			DeviceIdStr = Encoding.ASCII.GetString(DeviceId, 0, l).ToUpper();
		}
		
		/// <summary>
		/// Indicates the version and revision of boot-code.
		/// </summary>
		public BootCodeVersion BootCodeVersion { get; private set; }
		
		/// <summary>
		/// Indicates maximum length of a frame allowable by the boot-loader.
		/// </summary>
		public uint MaxFrameLength { get; private set; }
		
		/// <summary>
		/// Indicates whether (1) or not (0) this new boot code is upgradeable.
		/// </summary>
		public byte IsBootCodeUpgradable { get; private set; }
		
		/// <summary>
		/// Indicates the device ID
		/// </summary>
		public byte[] DeviceId { get; private set; }
		
		/// <summary>
		/// Indicates the device ID in ASCII format
		/// </summary>
		public string DeviceIdStr { get; private set; }
		
		/// <summary>
		/// Converts the record to its string representaion.
		/// </summary>
		/// <returns>A string representation of the command</returns>
		public override string ToString() {
			var sb = new StringBuilder("");
			sb.Append("Attached device : " + DeviceIdStr + "\r\n");
			sb.Append("Boot code version : " + BootCodeVersion + "\r\n");
			sb.Append("Maximum frame length : " + MaxFrameLength + "\r\n");
			sb.Append("Is boot code upgradeable? : " + ((IsBootCodeUpgradable == 1)) + "\r\n");
			return sb.ToString();
		}
	}
}
