using System.Runtime.InteropServices;

namespace FirmwareUpdater.Hardware
{
    public class Win32M
    {
        // win32 constants
        public const int GENERIC_READ = unchecked((int)0x80000000);
        public const int GENERIC_WRITE = unchecked((int)0x40000000);
        public const int OPEN_EXISTING = 3;
        public const int FILE_SHARE_READ = 1;
        public const int FILE_SHARE_WRITE = 2;
        public const int NULL = 0;
        public const int INVALID_HANDLE_VALUE = -1;


        public const int FILE_DEVICE_CONTROLLER = 0x00000004;
        public const int FILE_DEVICE_DATALINK = 0x00000005;
        public const int FILE_DEVICE_SERIAL_PORT = 0x0000001b;
        public const int FILE_DEVICE_UNKNOWN = 0x00000022;

        public const int METHOD_BUFFERED = 0;
        public const int METHOD_IN_DIRECT = 1;
        public const int METHOD_OUT_DIRECT = 2;
        public const int METHOD_NEITHER = 3;
        public const int FILE_ANY_ACCESS = 0;
        public const int FILE_READ_ACCESS = 1;
        public const int FILE_WRITE_ACCESS = 2;

        #region Win32/Windows CE "Coredll.dll"
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CloseHandle(int hHandle);
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern unsafe int CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, void* lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern unsafe bool DeviceIoControl(int hHandle, int dwToControlCode, void* inBuffer, int nInBufferSize, void* outBuffer, int nOutBufferSize, int* pBytesReturned, int pOverlapped);
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetLastError();

        public static int CTL_CODE(int deviceType, int function, int method, int access)
        {
            return ((deviceType) << 16 | (access) << 14 | (function) << 2 | (method));
        }
        #endregion

        //this function stays in Coredll.dll
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern unsafe int SetSystemPowerState(byte* pwsSystemState, int stateFlags, int options);

        public const int POWER_STATE_ON = 0x00010000; // On
        public const int POWER_STATE_OFF = 0x00020000; // Off (full off)
        public const int POWER_STATE_CRITICAL = 0x00040000; // Critical (system will not power down w/o going through off or unattended first)
        public const int POWER_STATE_BOOT = 0x00080000; // Boot (used to restart device)
        public const int POWER_STATE_IDLE = 0x00100000; // Idle (low power mode, some devices off)
        public const int POWER_STATE_SUSPEND = 0x00200000; // Suspend (full suspend - resume on input)
        public const int POWER_STATE_UNATTENDED = 0x00400000;// (in unattended mode)
        public const int POWER_STATE_RESET = 0x00800000; // (when restarting, just reset the OS in-place)
        public const int POWER_STATE_USERIDLE = 0x01000000; // (in user idle mode)
        public const int POWER_STATE_BACKLIGHTON = 0x02000000; // (use in addition to POWER_STATE_USERIDLE to indicate that the display backlight is on. By default POWER_STATE_USERIDLE implies it's off or dim)
        public const int POWER_STATE_PASSWORD = 0x10000000; // (special screensaver state to indicate password is active, implies POWER_STATE_UNATTENDED)

        [StructLayout(LayoutKind.Sequential)]
        public struct SWVERSIONINFO
        {
            public int dwSWVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
        }

        [DllImport("SysInfo.Dll")]
        public static extern bool SysInfo_GetVersion(ref SWVERSIONINFO lpv);

    }
}
