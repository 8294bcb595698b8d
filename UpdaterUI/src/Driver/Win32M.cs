/*
 * Win32M gathers P/Invoke declarations for coredll.dll and SysInfo.Dll and the constants used with
 * them, so driver code can open devices, send I/O control codes, read the last Win32 error, change
 * the system power state and query a software version. The calls work on raw int handles and
 * unsafe pointers, so callers need an unsafe context and must close handles from CreateFile with
 * CloseHandle. CTL_CODE packs a device type, function, method and access value into the 32-bit
 * code that DeviceIoControl takes.
 */
using FirmwareUpdater.Utilities;

namespace UpdaterUI.Driver
{   
    public class Win32M
    {
        // constants for the dwDeviceType field of the CTL_CODE macro (all that we need here)
		public const int 
            GENERIC_READ = unchecked((int)(0x80000000)),
            GENERIC_WRITE = unchecked((int)(0x40000000)),

            OPEN_EXISTING = 3,

            NULL = 0,
            INVALID_HANDLE_VALUE = -1,

            FILE_DEVICE_CONTROLLER = 0x00000004,
            FILE_DEVICE_DATALINK = 0x00000005,
            FILE_DEVICE_SERIAL_PORT = 0x0000001b,
            FILE_DEVICE_UNKNOWN = 0x00000022,

            METHOD_BUFFERED = 0,
            METHOD_IN_DIRECT = 1,
            METHOD_OUT_DIRECT = 2,
            METHOD_NEITHER = 3,

            FILE_ANY_ACCESS = 0,
            FILE_READ_ACCESS = 1,
            FILE_WRITE_ACCESS = 2,
            
            POWER_STATE_ON = 0x00010000,          // On
            POWER_STATE_OFF = 0x00020000,         // Still running, but display is off
            POWER_STATE_CRITICAL = 0x00040000,    // UPS in use, battery low, etc.
            POWER_STATE_BOOT = 0x00080000,        // Just starting up
            POWER_STATE_IDLE = 0x00100000,        // Same as OFF, except generated when PDA driver has detected idle-type conditions
            POWER_STATE_SUSPEND = 0x00200000,     // Suspended
            POWER_STATE_UNATTENDED = 0x00400000,  // Unattended mode, for PocketPC only
            POWER_STATE_RESET = 0x00800000,       // Software reset
            POWER_STATE_USERIDLE = 0x01000000,    // i.e. ON, but user has gone idle, as indicated by PM layer
            POWER_STATE_BACKLIGHTON = 0x02000000, // The display backlight is on; used internally by driver
            POWER_STATE_PASSWORD = 0x10000000; // On, but waiting for password

		[System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
		public static extern bool CloseHandle(
			int hHandle 
			);

        /// <summary>
        /// Returns the handle as an int, with INVALID_HANDLE_VALUE (-1) marking failure;
        /// GENERIC_READ | GENERIC_WRITE with OPEN_EXISTING opens a device that is already present.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
		public static unsafe extern int CreateFile(
			string lpFileName,      // file or device name     
			int dwDesiredAccess,    // read/write, read-only, write-only
			int dwShareMode,        // share mode, if 0 causes handle to have exclusive access
			void *lpSecurityAttributes,  // security access information, we pass null all the time
			int dwCreationDisposition,   // how to create
			int dwFlagsAndAttributes,   // file attributes, 0 when opening an existing file
			int hTemplateFile	// handle to file with attributes to copy, we pass null all the time
			);

        /// <summary>
        /// Takes a control code built by CTL_CODE; the count of bytes written to OutBuffer comes
        /// back through pBytesReturned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
		public static unsafe extern bool DeviceIoControl(
			int hHandle,
			int dwToControlCode,
			void *InBuffer,
			int nInBufferSize,
			void *OutBuffer,
			int nOutBufferSize,
			int *pBytesReturned,
			int pOverlapped
			);        

		[System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
		public static extern int GetLastError();

        /// <summary>
        /// Placing a CE device into a low power state
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static unsafe extern int SetSystemPowerState(byte* pwsSystemState, // pointer to state name string
            int StateFlags,      // 0
            int Options); // 0 now but we can specify POWER_FORCE instead to force power change to all applications

		/// <summary>
		/// Takes the struct by ref so the native call fills its fields in place.
		/// </summary>
		[System.Runtime.InteropServices.DllImport ("SysInfo.Dll")]
		public static extern bool SysInfo_GetVersion (ref SWVERSIONINFO lpv);
		
		public static int CTL_CODE(int DeviceType, int Function, int Method, int Access)
		{
			// Example: CTL_CODE(FILE_DEVICE_UNKNOWN, 1, METHOD_BUFFERED, FILE_ANY_ACCESS) gives
			// 0x22 << 16 | 0 << 14 | 1 << 2 | 0 = 0x220004. Nothing masks the arguments, so
			// Function must stay below 0x1000 and Method and Access below 4, or they spill into
			// the neighbouring fields.
			return ( ((DeviceType) << 16) | ((Access) << 14) | ((Function) << 2) | (Method) );
        }

        /// <summary>
        /// The field order and the int sizes set the native layout that SysInfo_GetVersion reads
        /// and writes.
        /// </summary>
        public struct SWVERSIONINFO
        {
            public int dwSWVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
        }
    }
}
