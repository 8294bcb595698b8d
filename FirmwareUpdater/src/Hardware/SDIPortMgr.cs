/*
 * Maps SDI port names to fixed serial settings for the board the code runs on. The static
 * constructor asks F6_SC for the PCB type once and then builds the name-to-settings table and the
 * name list together, so both hold the same ports. Every port runs at 4800 baud. Entries are added
 * only in the static constructor, and the other members only read them.
 */
using System.Collections.Generic;
using System.IO.Ports;
using FirmwareUpdater.Device.Physical.SerialPort;

namespace FirmwareUpdater.Hardware
{
    public static class SDIPortMgr
    {
        /// <summary>
        /// The two SDIUART addresses; which ports use which depends on the board type chosen below.
        /// </summary>
        private const byte Sc16X1Addr = 0x48;
        private const byte Sc16X2Addr = 0x49;
        /// <summary>
        /// Port A always uses channel 0, direction bit 5 and power bit 7; port B uses channel 1
        /// with bits 4 and 6. Ports C and D repeat those values.
        /// </summary>
        private const int SDIChannel0 = 0;
        private const int SDIChannel1 = 1;
        private const int SDIDirA = 5;
        private const int SDIDirB = 4;
        private const int SDIPowerA = 7;
        private const int SDIPowerB = 6;

        /// <summary>
        /// The dictionary uses the default string comparer, so keys are case-sensitive: "a" does
        /// not find the "A" entry.
        /// </summary>
        private static readonly Dictionary<string, SDISerialSerialSettings> s_portToSettingsMap = new Dictionary<string, SDISerialSerialSettings>();

        public static SDISerialSerialSettings GetSetting(string portName)
        {
            // Null or empty names return null before the lookup, which matters because
            // Dictionary.ContainsKey throws on a null key.
            if (string.IsNullOrEmpty(portName))
                return null;

            return !s_portToSettingsMap.ContainsKey(portName) ? null : s_portToSettingsMap[portName];
        }

        /// <summary>
        /// A new array is built on each call, so a caller that changes it does not touch the table.
        /// </summary>
        public static SDISerialSerialSettings[] GetSettings()
        {
            var retVal = new SDISerialSerialSettings[s_portToSettingsMap.Count];
            s_portToSettingsMap.Values.CopyTo(retVal, 0);
            return retVal;
        }

        private static readonly string[] s_portNames;

        /// <summary>
        /// Returns the array built by the static constructor itself, not a copy.
        /// </summary>
        public static string[] GetPortNames()
        {
            return s_portNames;
        }

        /// <summary>
        /// Runs once, before the first use of any member, so the board type is fixed for the life
        /// of the process.
        /// </summary>
        static SDIPortMgr() 
        {
            F6_SC.LoggerType loggerType = F6_SC.PcbType();

            switch (loggerType)
            {
                case F6_SC.LoggerType.F6:
                    s_portToSettingsMap.Add("A", new SDISerialSerialSettings("A", 4800, new SDIUART(Sc16X1Addr), SDIChannel0, SDIDirA, SDIPowerA));
                    s_portToSettingsMap.Add("B", new SDISerialSerialSettings("B", 4800, new SDIUART(Sc16X1Addr), SDIChannel1, SDIDirB, SDIPowerB));
                    s_portNames = new[] { "A", "B" };
                    break;
                // On H2, A and B move to the second address, while C and D take the first address
                // with the channels and bits that F6 gives A and B.
                case F6_SC.LoggerType.H2:
                    s_portToSettingsMap.Add("A", new SDISerialSerialSettings("A", 4800, new SDIUART(Sc16X2Addr), SDIChannel0, SDIDirA, SDIPowerA));
                    s_portToSettingsMap.Add("B", new SDISerialSerialSettings("B", 4800, new SDIUART(Sc16X2Addr), SDIChannel1, SDIDirB, SDIPowerB));
                    s_portToSettingsMap.Add("C", new SDISerialSerialSettings("C", 4800, new SDIUART(Sc16X1Addr), SDIChannel0, SDIDirA, SDIPowerA));
                    s_portToSettingsMap.Add("D", new SDISerialSerialSettings("D", 4800, new SDIUART(Sc16X1Addr), SDIChannel1, SDIDirB, SDIPowerB));
                    s_portNames = new[] { "A", "B", "C", "D" };
                    break;
                // Any other board type gets two ports laid out like H2's A and B.
                default:
                    s_portToSettingsMap.Add("A", new SDISerialSerialSettings("A", 4800, new SDIUART(Sc16X2Addr), SDIChannel0, SDIDirA, SDIPowerA));
                    s_portToSettingsMap.Add("B", new SDISerialSerialSettings("B", 4800, new SDIUART(Sc16X2Addr), SDIChannel1, SDIDirB, SDIPowerB));
                    s_portNames = new[] { "A", "B" };
                    break;
            }
        }
    }
}
