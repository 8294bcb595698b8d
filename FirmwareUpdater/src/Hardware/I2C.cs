using System;
using FirmwareUpdater.Logging;
using System.Threading;

namespace FirmwareUpdater.Hardware
{
	public static partial class I2C
	{
		#region Private Members
		private static readonly UpdaterLog s_updaterLog = UpdaterLog.GetLogger("FirmwareSeltabexUpdater");
		private const int I2C_FUNCTION_READ = 0x800;  // 2048
		private const int I2C_FUNCTION_WRITE = 0x801; // 2049
		private const int I2C_FUNCTION_TRANSFERT_RATE = 0x802; // 2050
		private const int I2C_FUNCTION_LOCK = 0x803; // 2051
		private const int I2C_FUNCTION_UNLOCK = 0x804; // 2052
		private const int ClockRate = 100000;

		internal static object I2CLock = new object();
		private static int hI2CPort = Win32M.INVALID_HANDLE_VALUE;
		private const string iPort = "I2C1:";



		#region I2C'
		private static int
			IOCTL_I2C_READ = Win32M.CTL_CODE(Win32M.FILE_DEVICE_DATALINK, I2C_FUNCTION_READ, Win32M.METHOD_BUFFERED, Win32M.FILE_READ_ACCESS),
			IOCTL_I2C_WRITE = Win32M.CTL_CODE(Win32M.FILE_DEVICE_DATALINK, I2C_FUNCTION_WRITE, Win32M.METHOD_BUFFERED, Win32M.FILE_WRITE_ACCESS),
			IOCTL_I2C_TRANSFERT_RATE = Win32M.CTL_CODE(Win32M.FILE_DEVICE_DATALINK, I2C_FUNCTION_TRANSFERT_RATE, Win32M.METHOD_BUFFERED, Win32M.FILE_WRITE_ACCESS);
		#endregion
		#endregion
		#region I2C Structs

		//The following structure is used to pass the I2C write data to the driver
		private struct I2CIOCTL_WRITE
		{
			//I2C device address.  This is an 8-bit address where the lsb is always 0 for write operations
			public int dwDeviceAddr;

			//I2C register address.
			public int dwRegAddress;

			//I2C register address size in bytes.  The I2C is always either 0, 1 or 2;
			//0xFF indicates no register address is to be used and is the norm for most
			//I2C devices.
			public int eAddressSize;

			//I2C buffer length
			public int dwBufferSize;

			unsafe public byte* pBuffer;

			//dwDisableInterrupt(disables the AIC line during I2C reads), bit 0 of this
			//value determines whether the interrupt is disabled.  0 - keep interrupt
			//enabled (normal behavior)  1 - disable the interrupt (workaround for
			//interrupt hog) All upper bits are reserved and most be 0.
			public int bDisableInterrupt;
		};

		//The following structure is used to pass the I2C read data to the driver
		private struct I2CIOCTL_READ
		{
			//I2C device address.  This is an 8-bit address where the lsb is always 0 for write operations
			public int dwDeviceAddr;

			//dwRegAddress
			//I2C register address.
			public int dwRegAddress;

			//eAddressSize
			/// <summary>
			/// I2C register address size in bytes.  The I2C is always either 0, 1 or 2;
			/// 0xFF indicates no register address is to be used and is the norm for most
			/// I2C devices.
			/// </summary>
			public int eAddressSize;

			//dwDisableInterrupt(disables the AIC line during I2C reads), bit 0 of this
			//value determines whether the interrupt is disabled.  0 - keep interrupt
			//enabled (normal behavior)  1 - disable the interrupt (workaround for
			//interrupt hog) All upper bits are reserved and most be 0.
			public int
				bDisableInterrupt;
		}
		#endregion

		static I2C()
		{
			Open(ClockRate);
		}

		/// <summary>
		/// Opens the Serial Port with the given clock frequency.
		/// </summary>
		/// <param name="fClock">Clock frequency (in Hz)</param>
		/// <returns>True if it succeeds.</returns>
		public static unsafe bool Open(int fClock)
		{
			lock (I2CLock)
			{
				byte bytesReturned;
				int retValue;

				if (false == PortIsOpen())
				{
					try
					{
						hI2CPort = Win32M.CreateFile(iPort, //fileName
							Win32M.GENERIC_READ | Win32M.GENERIC_WRITE, //desiredAccess
							Win32M.FILE_SHARE_READ | Win32M.FILE_SHARE_WRITE,// shareMode
							(void*)0, //securityAttributes
							Win32M.OPEN_EXISTING, //creationDisposition
							0, //flagsAndAttributes
							0); //templateFile

						if (hI2CPort == Win32M.INVALID_HANDLE_VALUE)
						{
							s_updaterLog.AddError("I2C: Could not open port");
							return false;
						}

						if (!Win32M.DeviceIoControl(hI2CPort,
							IOCTL_I2C_TRANSFERT_RATE,
							&fClock,
							sizeof(int),
							&bytesReturned,
							0,
							&retValue,
							0)) //overlapped
						{
							s_updaterLog.AddError("I2C: Could not set I2C clock rate");
							Close();
							return false;
						}
						return true;
					}
					catch (Exception e)
					{
						s_updaterLog.AddError("I2C: Could not open port: " + e.Message);
						hI2CPort = Win32M.INVALID_HANDLE_VALUE;
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Closes the Serial port
		/// </summary>
		/// <returns>True if it succeeds</returns>
		public static bool Close()
		{
			bool retVal = true;
			lock (I2CLock)
			{
				if (PortIsOpen())
				{
					try
					{
						Win32M.CloseHandle(hI2CPort);
					}
					catch (Exception)
					{
						s_updaterLog.AddError("I2C: Could not close port");
						retVal = false;
					}
				}

				hI2CPort = Win32M.INVALID_HANDLE_VALUE;
				return retVal;
			}
		}

		/// <summary>
		/// Returns true if the port is open
		/// </summary>
		/// <returns></returns>
		private static bool PortIsOpen()
		{
			lock (I2CLock)
			{
				return (hI2CPort != Win32M.INVALID_HANDLE_VALUE);
			}
		}


		/// <summary>
		/// Read: reads data the port from a specified address.
		/// </summary>
		/// <param name="deviceAddress">Device address</param>
		/// <param name="subAddress">Sub address. Value &lt; 0x100 for single byte read. &gt; 0x100 for 2 bytes.</param>
		/// <param name="subAddSize">Either 1: 1 byte or 2: 2 bytes.</param>
		/// <param name="buffer">Buffer to store read data in.</param>
		/// <param name="bufLen">Number of bytes to read.</param>
		public static void Read(
			byte deviceAddress,
			int subAddress,
			int subAddSize,
			byte[] buffer,
			int bufLen)
		{
			Transfer("read", "from", () => ReadImpl(
						deviceAddress,
						subAddress,
						subAddSize,
						buffer,
						bufLen));
		}

		/// <summary>
		/// Runs a read or write (0 on success), retrying with the port reopened; after the last
		/// failure raises CriticalI2CError and throws.
		/// </summary>
		private static void Transfer(string verb, string preposition, Func<int> transfer)
		{
			lock (I2CLock)
			{
				int retValue;
				if (PortIsOpen() == false)
				{
					throw new Exception("I2C: Could not " + verb + ", port is closed");
				}

				for (var retries = 0; retries < 10; ++retries)
				{
					retValue = transfer();

					if (retValue == 0)
					{
						return;
					}

					Thread.Sleep(100);
					bool closeSucceeded = Close();
					bool openSucceeded = Open(ClockRate);
					s_updaterLog.AddError("I2C: Could not " + verb + " " + preposition + " port; reason: " +
										 retValue +
										  "; closed? " + closeSucceeded +
										  "; reopened? " + openSucceeded);
				}
			}

			if (CriticalI2CError != null)
			{
				CriticalI2CError(null, EventArgs.Empty);
			}
			throw new Exception("I2C: Fatal Error, could not " + verb + " " + preposition + " I2C");
		}


		public static EventHandler<EventArgs> CriticalI2CError = null;
	}
}
