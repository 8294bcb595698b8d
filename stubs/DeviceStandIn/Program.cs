/*
 * Stand-in for one device attached to the datalogger, played on a serial link: the path given is
 * one end of a socat pty pair whose other end the updater opens (a /dev/ttyUSB* link for a
 * telemetry port, the coredll stand-in's link for an SDI channel). It is not the device's firmware;
 * it answers the way the updater's code expects. Modes:
 *   bootloader LINK OUT [--sdi] [--id ID] [--boot MAJOR.MINOR] [--frame N] [--fault wrong-id|old-boot|error|terminate]
 *       a G5, RVT2 or (--sdi) SDI-12 bootloader: waits for the wake-up byte, asks for the firmware
 *       and writes the image it received to OUT (for SDI, each segment at its address)
 *   console LINK      the G5 console: boot code version line, '>' prompt, reply to VER
 *   sdi12 LINK        an SDI-12 sensor answering the identify command ?I!
 *   ubicom LINK OUT [--fault nak]   a YMODEM receiver that writes the file it receives into folder OUT
 */
using System;
using System.IO.Ports;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DeviceStandIn bootloader|console|sdi12|ubicom LINK [OUT] [options]");
                return 2;
            }
            try
            {
                using (SerialPort port = Open(args[1]))
                {
                    Console.WriteLine(Run(args, port));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DeviceStandIn: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Plays the mode the arguments name on an open port; returns what it received.
        /// </summary>
        public static string Run(string[] args, SerialPort port)
        {
            switch (args[0])
            {
                case "bootloader":
                    return new Bootloader(port, args[2], Option(args, "--sdi") != null,
                        Option(args, "--id") ?? "G5", Option(args, "--boot") ?? "3.5",
                        int.Parse(Option(args, "--frame") ?? "1029"), Option(args, "--fault")).Run();
                case "console":
                    return LineDevice.G5Console(port);
                case "sdi12":
                    return LineDevice.Sdi12Sensor(port);
                case "ubicom":
                    return new YModemReceiver(port, args[2], Option(args, "--fault") == "nak").Run();
            }
            throw new ArgumentException("unknown mode " + args[0]);
        }

        public static SerialPort Open(string path)
        {
            var port = new SerialPort(path, 115200) { ReadTimeout = 60000, WriteTimeout = 5000 };
            port.Open();
            return port;
        }

        private static string Option(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            if (i < 0)
                return null;
            return i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[i + 1] : "";
        }
    }
}
