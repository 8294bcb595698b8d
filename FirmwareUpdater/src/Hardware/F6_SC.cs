using System;
using System.Collections.Generic;
using System.IO;
using FirmwareUpdater.Logging;

namespace FirmwareUpdater.Hardware
{
    /// <summary>
    /// Access miscellaneous hardware on the Sentinel Card
    /// </summary>
    public static class F6_SC
    {
        #region constants
        private const byte Msp430Address = 0x30;
        #endregion

        #region PcbType

        #region constants
        private const string F6_CONFIG = "F6 Data Logger";
        private const string H2_CONFIG = "H2 Data Logger";
        private const string H1_CONFIG = "H1 Data Logger";
        private const string UNKNOWN_CONFIG = "Unknown Data Logger";

        private const string F6_SHORT_NAME = "F6";
        private const string H2_SHORT_NAME = "H2";
        private const string H1_SHORT_NAME = "H1";
        private const string UNKNOWN_SHORT_NAME = "Unknown";

        private const string PretendF6File = @"\Hard Disk\PretendF6";
        private const string PretendH1File = @"\Hard Disk\PretendH1";
        #endregion

        /// <summary>
        /// Identify the logger version
        /// </summary>
        /// <returns>The logger version</returns>
        public static LoggerType PcbType()
        {
            // Quick hack to allow testing on different Logger Types
            if (File.Exists(PretendF6File))
                return LoggerType.F6;

            if (File.Exists(PretendH1File))
                return LoggerType.H1;

            // Get PCB Type from the SC
            byte[] message = new byte[2];

            try
            {
                I2C.Read(Msp430Address, 0x4d, 0x01, message, (byte)message.Length);
                UInt16 pcb = BitConverter.ToUInt16(message, 0);

                switch (pcb)
                {
                    case 0x00:
                        return LoggerType.F6;
                    case 0x01:
                        return LoggerType.H2;
                    case 0x02:
                        return LoggerType.Unknown;
                    case 0x03:
                        return LoggerType.H1;
                }
            }
            catch (Exception)
            {
                s_updaterLog.AddError("F6_SC: Could not read SC PCB type");
            }

            return LoggerType.Unknown;
        }
        #endregion

        #region Port Power & Driver

        private static readonly UpdaterLog s_updaterLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");
        private static readonly Dictionary<string, bool> s_portPowerOn = new Dictionary<string, bool>();
        private static readonly Dictionary<string, bool> s_portDriverOn = new Dictionary<string, bool>();

        /// <summary>
        /// Turn on the driver to this port
        /// </summary>
        /// <param name="portName">the port to turn on</param>
        public static void TurnOnPortDriver(string portName)
        {
            byte[] message = new byte[1];

            int com;
            switch (portName)
            {
                case "COM1": com = 0x31;
                    break;
                case "COM2": com = 0x32;
                    break;
                case "COM3": com = 0x33;
                    break;
                default: return;
            }
            message[0] = 0x45; //'E'
            try
            {
                I2C.Write(Msp430Address, com, 0x01, message, (byte)message.Length);

                /* 
                 * Note: we can track the state of Power and Driver rails in 
                 * an array locally, however if the app crashes or exits unexpectedly, 
                 * we lose track of what happened and the port will continue to be 
                 * powered and driver. We can reset the board to restore the state.
                */
                lock (s_portDriverOn)
                {
                    s_portDriverOn[portName] = true;
                }
            }
            catch (Exception ex)
            {
                s_updaterLog.AddError("TurnOnPortDriver: " + ex.Message);
            }
        }

        /// <summary>
        /// Turn off the driver this port
        /// </summary>
        /// <param name="portName">the port to turn off</param>
        public static void PortDriverOff(string portName)
        {
            byte[] message = new byte[1];

            int com;
            switch (portName)
            {
                case "COM1": com = 0x31;
                    break;
                case "COM2": com = 0x32;
                    break;
                case "COM3": com = 0x33;
                    break;
                default: return;
            }
            message[0] = 0x44; //'D'
            try
            {
                I2C.Write(Msp430Address, com, 0x01, message, (byte)message.Length);

                lock (s_portDriverOn)
                {
                    s_portDriverOn[portName] = false;
                }
            }
            catch (Exception ex)
            {
                s_updaterLog.AddError("PortDriverOff: " + ex.Message);
            }
        }

        /// <summary>
        /// Turn port power on
        /// </summary>
        /// <param name="portName">the port to turn on</param>
        public static void TurnPortPowerOn(string portName)
        {
            byte[] message = new byte[1];

            int com;
            switch (portName)
            {
                case "COM1": com = 0x31;
                    break;
                case "COM2": com = 0x32;
                    break;
                case "COM3": com = 0x33;
                    break;
                default: return;
            }
            message[0] = 0x2B; //'+'
            try
            {
                I2C.Write(Msp430Address, com, 0x01, message, (byte)message.Length);

                lock (s_portPowerOn)
                {
                    s_portPowerOn[portName] = true;
                }
            }
            catch (Exception ex)
            {
                s_updaterLog.AddError("TurnPortPowerOn: " + ex.Message);
            }
        }

        /// <summary>
        /// Turn port power off
        /// </summary>
        /// <param name="portName">the port to turn off</param>
        public static void TurnPortPowerOff(string portName)
        {
            byte[] message = new byte[1];

            int com;
            switch (portName)
            {
                case "COM1": com = 0x31;
                    break;
                case "COM2": com = 0x32;
                    break;
                case "COM3": com = 0x33;
                    break;
                default: return;
            }
            message[0] = 0x2D; //'-'
            try
            {
                I2C.Write(Msp430Address, com, 0x01, message, (byte)message.Length);

                lock (s_portPowerOn)
                {
                    s_portPowerOn[portName] = false;
                }
            }
            catch (Exception ex)
            {
                s_updaterLog.AddError("TurnPortPowerOff: " + ex.Message);
            }
        }


        /// <summary>
        /// Details of rails on the com port
        /// </summary>
        [Flags]
        public enum ComPortStatus : int
        {
            /// <summary>
            /// Power is on to the port 
            /// </summary>
            PowerOn =               0x0001,

            /// <summary>
            ///  rs232 driver (sn65c3223) is on 
            /// </summary>
            DriverOn =              0x0002,

            /// <summary>
            /// External voltage is present to the port
            /// </summary>
            ExternalVotagePresent = 0x0004,

            /// <summary>
            /// The breaker has tripped 
            /// </summary>
            BreakerTripped =        0x0008,

            Msb =                   0xFFF0
            
        }

        /// <summary>
        /// return the port status 
        /// </summary>
        /// <param name="portName">The port name</param>
        /// <returns>ComStatus mask</returns>
        public static ComPortStatus GetPortStatus(string portName)
        {
            byte[] message = new byte[2];

            ushort status = 0;

            int com;
            switch (portName)
            {
                case "COM1": com = 0x31;
                    break;
                case "COM2": com = 0x32;
                    break;
                case "COM3": com = 0x33;
                    break;
                default: return (ComPortStatus)0;
            }
            message[0] = 0x53; //'S'
            try
            {
                I2C.Read(Msp430Address, com, 0x01, message, (byte)message.Length);
                try
                {
                    status = BitConverter.ToUInt16(message, 0);
                }
                catch (Exception)
                {
                    //do nothing
                }
            }
            catch (Exception)
            {
                s_updaterLog.AddError("GetPortStatus: Read Exception");
            }

            return (ComPortStatus)status;
        }

        #endregion

        #region LoggerTypeName etc
        /// <summary>
        /// Return the name of the logger type
        /// </summary>
        /// <returns></returns>
        public static string LoggerTypeName()
        {
            LoggerType loggerType = F6_SC.PcbType();
            switch (loggerType)
            {
                case LoggerType.F6: return F6_CONFIG;
                case LoggerType.H2: return H2_CONFIG;
                case LoggerType.H1: return H1_CONFIG;
                default:
                    s_updaterLog.AddError("Undefined logger type!");
                    return UNKNOWN_CONFIG;
            }
        }
        #endregion

        #region LoggerType

        /// <summary>
        /// The version, model or type of logger
        /// </summary>
        public enum LoggerType
        {
            /// <summary>
            /// a "v3.2" F6 
            /// </summary>
            F6,

            /// <summary>
            ///   a 'v4.2' H2 
            /// </summary>
            H2,

            Unknown,

            /// <summary>
            /// a 'v3.0' H1
            /// </summary>
            H1
        } ;
        #endregion

        public static bool IsPortPowerOn(string portName)
        {
            ComPortStatus status = F6_SC.GetPortStatus(portName);
            if ((status & ComPortStatus.PowerOn) == ComPortStatus.PowerOn)
                return true;

            return false;
        }

        public static bool IsPortDriverOn(string portName)
        {
            ComPortStatus status = F6_SC.GetPortStatus(portName);
            if ((status & ComPortStatus.DriverOn) == ComPortStatus.DriverOn)
                return true;
            
            return false;
        }


    }
}
