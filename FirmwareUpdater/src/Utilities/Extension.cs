/*
 * Extension helpers split a ushort into bytes, parse strings with a fallback value, format numbers
 * as fixed-width uppercase hex, format a TimeSpan as hours, minutes and seconds, and produce
 * big-endian bytes of a uint. The parse helpers swallow every exception, so malformed or null
 * input yields the given default instead of throwing.
 */
using System;
using System.IO.Ports;
using FirmwareUpdater.Logging;
using FirmwareUpdater.Device.Physical;

namespace FirmwareUpdater.Utilities
{
    public static class Extension
    {
        public static byte LowByte(this ushort word)
        {
            return (byte)(0xff & word);
        }

        public static byte HighByte(this ushort word)
        {
            return (byte)(0xFF & (word >> 8));
        }

        public static int StrToInt(this string str, int defaultValue)
        {
            try
            {
                return int.Parse(str);
            }
            catch (Exception) { }
            return defaultValue;
        }

        public static bool StrToBool(this string str, bool defaultValue)
        {
            try
            {
                return bool.Parse(str);
            }
            catch (Exception) { }
            return defaultValue;
        }

        public static double StrToDouble(this string str, double defaultValue)
        {
            try
            {
                return double.Parse(str);
            }
            catch (Exception) { }
            return defaultValue;
        }

        /// <summary>
        /// The digit count is half of bits: bits 4 gives format X2, so 31 becomes 1F; shorter
        /// values are zero-padded and longer ones are not truncated.
        /// </summary>
        public static string ToHexStr(this int value, int bits)
        {
            int length = bits / 2;
            string format = string.Format("X{0}", length);
            return value.ToString(format);
        }

        public static string ToHexStr(this uint value, int bits)
        {
            int length = bits / 2;
            string format = string.Format("X{0}", length);
            return value.ToString(format);
        }

        public static string ToHexStr(this ushort value, int bits)
        {
            int length = bits / 2;
            string format = string.Format("X{0}", length);
            return value.ToString(format);
        }

        public static string ToHexStr(this byte value, int bits)
        {
            int length = bits / 2;
            string format = string.Format("X{0}", length);
            return value.ToString(format);
        }

        /// <summary>
        /// Formats the value as hex and then parses those digits as a decimal number, so 0x12 with
        /// bits 4 becomes 12; a value with digits A to F makes Convert throw a FormatException.
        /// </summary>
        public static uint ToHex(this uint value, int bits)
        {
            return Convert.ToUInt32(value.ToHexStr(bits));
        }

        public static uint ToHex(this ushort value, int bits)
        {
            return Convert.ToUInt32(value.ToHexStr(bits));
        }

        public static uint ToHex(this byte value, int bits)
        {
            return Convert.ToUInt32(value.ToHexStr(bits));
        }

        public static string ToStrInSec(this TimeSpan ts)
        {
            // Uses only the Hours, Minutes and Seconds components, so whole days are dropped: 26
            // hours formats as 02:00:00.
            string time = string.Format("{0:00}:{1:00}:{2:00}",
                ts.Hours, ts.Minutes, ts.Seconds);
            return time;
        }

        public static byte[] ToBigEndianBytes(this uint value, ushort size)
        {
            // BitConverter gives the machine's byte order; reversing on little-endian hosts puts
            // the most significant byte first, e.g. 0x01020304 becomes 01 02 03 04.
            byte[] bytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
