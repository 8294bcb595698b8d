/*
 * Static access to a driver opened by the name "SCX1:" through CreateFile. The static constructor
 * opens it once. SendSDICommand and SendBuffer each fill a struct with an I2C address, a channel,
 * a data pointer and a length, then pass it to DeviceIoControl with their own control code. Both
 * check the handle first, pin the managed bytes with fixed so the pointer stays valid during the
 * call, and return false with a logged GetLastError value on failure. OpenDriver can be called
 * again to replace the handle.
 */
using System;
using FirmwareUpdater.Logging;

namespace FirmwareUpdater.Hardware
{
    public static class SCX
    {
        /// <summary>
        /// Null until the static constructor runs OpenDriver, and replaced on each later OpenDriver
        /// call.
        /// </summary>
        private static SCXDriverHandle ScxDriver;

        private static readonly UpdaterLog s_updaterLog = UpdaterLog.GetLogger("FirmwareSeltabexUpdater");

        private const string SCX_DRIVER_NAME = "SCX1";
        private const int SCX_FUNC_SEND_SDI = 0x80A;
        private const int SCX_FUNC_WRITE_REGISTER = 0x80B;
        private const int SCX_FUNC_READ_REGISTER = 0x80C;
        private const int SCX_FUNC_SEND_DATA = 0x810;

        /// <summary>
        /// Each control code is built once at type load from the serial-port device type, the
        /// function number, buffered transfer and the access the call needs.
        /// </summary>
        private static int
            IOCTL_SCX_SEND_SDI = Win32M.CTL_CODE(Win32M.FILE_DEVICE_SERIAL_PORT, SCX_FUNC_SEND_SDI, Win32M.METHOD_BUFFERED, Win32M.FILE_WRITE_ACCESS),
            IOCTL_SCX_WRITE_REGISTER = Win32M.CTL_CODE(Win32M.FILE_DEVICE_SERIAL_PORT, SCX_FUNC_WRITE_REGISTER, Win32M.METHOD_BUFFERED, Win32M.FILE_WRITE_ACCESS),
            IOCTL_SCX_READ_REGISTER = Win32M.CTL_CODE(Win32M.FILE_DEVICE_SERIAL_PORT, SCX_FUNC_READ_REGISTER, Win32M.METHOD_BUFFERED, Win32M.FILE_READ_ACCESS),
            IOCTL_SCX_SEND_DATA = Win32M.CTL_CODE(Win32M.FILE_DEVICE_SERIAL_PORT, SCX_FUNC_SEND_DATA, Win32M.METHOD_BUFFERED, Win32M.FILE_WRITE_ACCESS);

        #region SCX Enums

        /// <summary>
        /// I2C device addresses
        /// </summary>
        public enum I2CADDR
        {
            CHIP1 = 0x48,
            CHIP2 = 0x49
        }

        #endregion

        #region SCX Structs

        /// <summary>
        /// The field order and types of these structs are the layout the driver receives through
        /// the input pointer, so reordering or retyping a field changes what the driver reads.
        /// </summary>
        private struct READ_REGISTER_DATA
        {
            public byte
                i2cAddr,
                chNum,
                regAddr;
        }

        private struct SEND_DATA_CMD
        {
            public byte
                i2cAddr,
                chNum;
            unsafe public byte* pData;
            public uint dwData;
        }

        /// <summary>
        /// Layout used by SendSDICommand. pSDICmd points into a pinned array and is valid only
        /// inside that method's fixed block.
        /// </summary>
        private struct SEND_SDI_DATA
        {
            public bool enableBreak;
            public byte
                i2cAddr,
                chNum;
            unsafe public byte* pSDICmd;
            public uint dwSDICmd;
        }

        //The following structure is used to pass the Write_Register data to the driver
        private struct WRITE_REGISTER_DATA
        {
            public byte
                i2cAddr,
                chNum,
                regAddr,
                regValue;
        }

        #endregion

        static SCX()
        {
            ScxDriver = null;
            OpenDriver();
        }

        /// <summary>
        /// Summary description for SCXDriverHandle.
        /// </summary>
        private class SCXDriverHandle
        {
            private readonly string _driverName;
            /// <summary>
            /// Holds INVALID_HANDLE_VALUE whenever the driver is not open; HandleIsOpen compares
            /// against that value.
            /// </summary>
            private int _handle;

            public SCXDriverHandle(string DriverName)
            {
                _handle = Win32M.INVALID_HANDLE_VALUE;
                _driverName = DriverName;
            }

            public int Handle
            {
                get { return _handle; }
            }

            public bool HandleIsOpen()
            {
                // The lock on this is reentrant, so Open and Close can call HandleIsOpen while
                // already holding it.
                lock (this)
                {
                    return (_handle != Win32M.INVALID_HANDLE_VALUE);
                }
            }

            public unsafe bool Open()
            {
                lock (this)
                {
                    if (HandleIsOpen() == false)
                    {
                        try
                        {
                            _handle = Win32M.CreateFile(_driverName + ":", //fileName
                                             Win32M.GENERIC_READ | Win32M.GENERIC_WRITE, //desiredAccess
                                             Win32M.FILE_SHARE_READ | Win32M.FILE_SHARE_WRITE, // shareMode
                                             (void*)0, //securityAttributes -> LPSECURITY_ATTRIBUTES;
                                             Win32M.OPEN_EXISTING, //creationDisposition
                                             0, //flagsAndAttributes
                                             0); //templateFile

                            if (_handle == Win32M.INVALID_HANDLE_VALUE)
                            {
                                s_updaterLog.AddError("Unable to open SDI driver.");
                                return false;
                            }

                            return true;
                        }
                        catch (Exception e)
                        {
                            s_updaterLog.AddError("SDI driver. Error opening handle: " + e.Message);
                            _handle = Win32M.INVALID_HANDLE_VALUE;
                            return false;
                        }
                    }
                    return false;
                }
            }

            public void Close()
            {
                lock (this)
                {
                    if (HandleIsOpen())
                    {
                        try
                        {
                            Win32M.CloseHandle(_handle);
                            // The handle is reset on both the success path and the exception path,
                            // so the object reads as closed afterwards either way.
                            _handle = Win32M.INVALID_HANDLE_VALUE;
                        }
                        catch (Exception e)
                        {
                            s_updaterLog.AddError("SDI driver. Error closing handle: " + e.Message);
                            _handle = Win32M.INVALID_HANDLE_VALUE;
                        }
                    }
                }
            }
        }

        public static bool OpenDriver()
        {
            // Any existing handle is closed and dropped first. A brand-new SCXDriverHandle is
            // always opened here, so Open attempts CreateFile on every call.
            if (ScxDriver != null)
            {
                ScxDriver.Close();
                ScxDriver = null;
            }

            ScxDriver = new SCXDriverHandle(SCX_DRIVER_NAME);
            return ScxDriver.Open();
        }

        /// <summary>
        /// Sends an SDI-12 command on the UART channel, after a break when sendBreak is set.
        /// </summary>
        public static unsafe bool SendSDICommand(byte i2cAddr, byte channel, string command, bool sendBreak)
        {
            // Refuses to issue the IOCTL without an open handle and logs the reason instead.
            if (ScxDriver == null || !ScxDriver.HandleIsOpen())
            {
                s_updaterLog.AddError("SendSDICommand: SDI driver is not open.");
                return false;
            }

            // Encoding.ASCII turns each character into one byte, and non-ASCII characters become
            // '?'. So "ABC" gives dwSDICmd = 3.
            byte[] commandBytes = System.Text.Encoding.ASCII.GetBytes(command);
            SEND_SDI_DATA data;
            data.enableBreak = sendBreak;
            data.i2cAddr = i2cAddr;
            data.chNum = channel;
            data.dwSDICmd = (uint)commandBytes.Length;
            int bytesReturned;

            // Pinning keeps the array in place while the driver reads through pSDICmd. For an
            // empty command, fixed yields a null pointer with length 0.
            fixed (byte* pCommand = commandBytes)
            {
                data.pSDICmd = pCommand;
                // No output buffer is requested, so bytesReturned is not read afterwards.
                if (Win32M.DeviceIoControl(ScxDriver.Handle, IOCTL_SCX_SEND_SDI, &data, sizeof(SEND_SDI_DATA),
                    (void*)0, 0, &bytesReturned, 0))
                {
                    return true;
                }
            }

            s_updaterLog.AddError("SendSDICommand: could not send " + command + "; error " + Win32M.GetLastError());
            return false;
        }

        /// <summary>
        /// Sends count bytes of buffer from offset on the UART channel.
        /// </summary>
        public static unsafe bool SendBuffer(byte i2cAddr, byte channel, byte[] buffer, int offset, int count)
        {
            if (ScxDriver == null || !ScxDriver.HandleIsOpen())
            {
                s_updaterLog.AddError("SendBuffer: SDI driver is not open.");
                return false;
            }

            SEND_DATA_CMD data;
            data.i2cAddr = i2cAddr;
            data.chNum = channel;
            data.dwData = (uint)count;
            int bytesReturned;

            fixed (byte* pBuffer = buffer)
            {
                // The driver is pointed at buffer[offset] and told count bytes; for example,
                // offset 4 and count 10 send buffer[4] through buffer[13].
                data.pData = pBuffer + offset;
                if (Win32M.DeviceIoControl(ScxDriver.Handle, IOCTL_SCX_SEND_DATA, &data, sizeof(SEND_DATA_CMD),
                    (void*)0, 0, &bytesReturned, 0))
                {
                    return true;
                }
            }

            s_updaterLog.AddError("SendBuffer: could not send " + count + " bytes; error " + Win32M.GetLastError());
            return false;
        }

    }
}
