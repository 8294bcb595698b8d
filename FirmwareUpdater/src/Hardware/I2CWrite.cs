using System;

namespace FirmwareUpdater.Hardware
{
	public static partial class I2C
	{
		/// <summary>
		/// Write: writes data to the port at a specified address.
		/// </summary>
		/// <param name="deviceAddress">Device address</param>
		/// <param name="subAddress">Sub address. Value &lt; 0x100 for single byte write. &gt; 0x100 for 2 bytes.</param>
		/// <param name="subAddSize">Either 1: 1 byte or 2: 2 bytes.</param>
		/// <param name="buffer">Buffer holding the data to write.</param>
		/// <param name="bufLen">Number of bytes to write.</param>
		public static void Write(
			byte deviceAddress,
			int subAddress,
			int subAddSize,
			byte[] buffer,
			int bufLen)
		{
			Transfer("write", "to", () => WriteImpl(
						deviceAddress,
						subAddress,
						subAddSize,
						buffer,
						bufLen));
		}

		/// <summary>
		/// Reads bufLen bytes from the device register into buffer; returns 0 on success, else the error.
		/// </summary>
		private static unsafe int ReadImpl(byte deviceAddress, int subAddress, int subAddSize, byte[] buffer, int bufLen)
		{
			I2CIOCTL_READ read;
			read.dwDeviceAddr = deviceAddress << 1;
			read.dwRegAddress = subAddress;
			read.eAddressSize = subAddSize;
			read.bDisableInterrupt = 0;
			int bytesReturned;

			fixed (byte* pBuffer = buffer)
			{
				if (Win32M.DeviceIoControl(hI2CPort, IOCTL_I2C_READ, &read, sizeof(I2CIOCTL_READ),
					pBuffer, bufLen, &bytesReturned, 0))
				{
					return 0;
				}
			}
			return Win32M.GetLastError();
		}

		/// <summary>
		/// Writes bufLen bytes from buffer to the device register; returns 0 on success, else the error.
		/// </summary>
		private static unsafe int WriteImpl(byte deviceAddress, int subAddress, int subAddSize, byte[] buffer, int bufLen)
		{
			I2CIOCTL_WRITE write;
			write.dwDeviceAddr = deviceAddress << 1;
			write.dwRegAddress = subAddress;
			write.eAddressSize = subAddSize;
			write.dwBufferSize = bufLen;
			write.bDisableInterrupt = 0;
			int bytesReturned;

			fixed (byte* pBuffer = buffer)
			{
				write.pBuffer = pBuffer;
				if (Win32M.DeviceIoControl(hI2CPort, IOCTL_I2C_WRITE, &write, sizeof(I2CIOCTL_WRITE),
					(void*)0, 0, &bytesReturned, 0))
				{
					return 0;
				}
			}
			return Win32M.GetLastError();
		}
	}
}
