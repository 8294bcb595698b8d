/*
 * Part of the device stand-in (see Program.cs): devices that answer text lines. The G5 console
 * announces its boot code version when it wakes up, echoes what it gets, answers each CR with a
 * '>' prompt and VER with its version block. The SDI-12 sensor answers the identify command ?I!.
 */
using System.IO.Ports;
using System.Text;

namespace DeviceStandIn
{
    public static class LineDevice
    {
        public const string G5Version = "VER\r\nLogger Number: 10042\r\nModel: G5\r\nFirmware Version: 2.01 2016-03-01\r\nBoot Code Version: 3.5.3\r\nSelf Test Completed\r\n>";
        public const string Sdi12Identity = "013EXAMPLE SDIAM1105SN4711\r\n";

        /// <summary>
        /// Plays the G5 console until it has answered VER.
        /// </summary>
        public static string G5Console(SerialPort port)
        {
            while (port.ReadByte() != 0xFF)
            {
            }
            port.Write("Boot Code Version: 3.5.3\r\nSelf Test Completed\r\n");
            var line = new StringBuilder();
            while (true)
            {
                char c = (char)port.ReadByte();
                if (c != '\r')
                {
                    line.Append(c);
                    port.Write(c.ToString());
                    continue;
                }
                if (line.ToString() == "VER")
                {
                    port.Write(G5Version.Substring(3));
                    return "answered VER";
                }
                line.Clear();
                port.Write("\r\n>");
            }
        }

        /// <summary>
        /// Plays an SDI-12 sensor with address 0 until it has answered ?I!.
        /// </summary>
        public static string Sdi12Sensor(SerialPort port)
        {
            var command = new StringBuilder();
            while (!command.ToString().EndsWith("?I!"))
            {
                command.Append((char)port.ReadByte());
            }
            port.Write(Sdi12Identity);
            return "answered ?I!";
        }
    }
}
