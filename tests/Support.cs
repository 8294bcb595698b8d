using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FirmwareUpdater.Device;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// Test helpers: the datalogger folders, Intel HEX files, firmware handed to the Manager as the
    /// firmware page does, socat links, the device stand-in and message pumping.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// The serial link of SDI port A (UART 0x48, channel 0) in the coredll stand-in.
        /// </summary>
        public const string SdiLinkA = "/tmp/fwtest-sdi-a";

        static Support()
        {
            Environment.SetEnvironmentVariable("COREDLL_UART_0x48_0", SdiLinkA);
            foreach (string dir in new[] { "/NandFlash/FW", "/Hard Disk", "/Windows" })
                Directory.CreateDirectory(dir);
            // Port's static constructor creates the DeviceRuntime singleton; run it first.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Port).TypeHandle);
        }

        public static void Init()
        {
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes an Intel HEX file holding each (address, data) segment in 16-byte records.
        /// </summary>
        public static string WriteHex(string path, params Tuple<uint, byte[]>[] segments)
        {
            var sb = new StringBuilder();
            foreach (var segment in segments)
            {
                Record(sb, 4, 0, new[] { (byte)(segment.Item1 >> 24), (byte)(segment.Item1 >> 16) });
                for (int i = 0; i < segment.Item2.Length; i += 16)
                {
                    var chunk = new byte[Math.Min(16, segment.Item2.Length - i)];
                    Array.Copy(segment.Item2, i, chunk, 0, chunk.Length);
                    Record(sb, 0, (ushort)(segment.Item1 + i), chunk);
                }
            }
            Record(sb, 1, 0, new byte[0]);
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        private static void Record(StringBuilder sb, byte type, ushort address, byte[] data)
        {
            var bytes = new byte[4 + data.Length];
            bytes[0] = (byte)data.Length;
            bytes[1] = (byte)(address >> 8);
            bytes[2] = (byte)address;
            bytes[3] = type;
            Array.Copy(data, 0, bytes, 4, data.Length);
            int sum = 0;
            sb.Append(':');
            foreach (byte b in bytes)
            {
                sum += b;
                sb.Append(b.ToString("X2"));
            }
            sb.Append(((byte)-sum).ToString("X2")).Append("\r\n");
        }

        public static byte[] Pattern(int length, int seed)
        {
            var data = new byte[length];
            for (int i = 0; i < length; i++)
                data[i] = (byte)(i * 7 + seed);
            return data;
        }

        /// <summary>
        /// Hands a firmware file to the Manager and opens its binary as FirmwarePage and
        /// MonitorUpdatePage do; returns the binary's bytes.
        /// </summary>
        public static byte[] LoadFirmware(string hexPath)
        {
            Manager manager = Manager.Instance;
            manager.CloseBinaryFileStream();
            manager.HexFilenameAndPath = hexPath;
            File.Delete(manager.BinaryFilenameAndPath);
            Assert(manager.IsHexFilenameAndPathValid, "file name");
            Assert(manager.ConvertAndOpenBinaryFileStream(), "conversion");
            Assert(manager.IsValidBinaryFile(), "binary");
            manager.ProgControl = new ProgControlRecord { FileSizeB = manager.ProgControl.FileSizeB };
            manager.UploadResult = UploadResult.None;
            manager.UploadResultCode = UploadResultCode.None;
            manager.HasProgrammingStarted = false;
            manager.Checksum = ChecksumState.NotUsed;
            manager.LoadProgramControl();
            return File.ReadAllBytes(manager.BinaryFilenameAndPath);
        }

        private static void Assert(bool condition, string what)
        {
            if (!condition)
                throw new InvalidOperationException("firmware " + what + " refused: " + FirmwareUpdater.Logging.UpdaterLog.GetLogger("FirmwareDiagUpdater").Log);
        }

        /// <summary>
        /// Pumps messages until the condition holds or the time is up.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Runs a mode of the device stand-in on the device end of a link.
        /// </summary>
        public static Task<string> StandIn(PtyLink link, params string[] args)
        {
            var all = new string[args.Length + 1];
            all[0] = args[0];
            all[1] = link.DeviceEnd;
            Array.Copy(args, 1, all, 2, args.Length - 1);
            return Task.Run(() =>
            {
                using (SerialPort port = DeviceStandIn.Program.Open(link.DeviceEnd))
                    return DeviceStandIn.Program.Run(all, port);
            });
        }
    }

    /// <summary>
    /// A socat pty pair: the host end is linked where the updater's port classes look for it.
    /// </summary>
    public sealed class PtyLink : IDisposable
    {
        private readonly Process _socat;
        public string HostEnd { get; private set; }
        public string DeviceEnd { get; private set; }

        public PtyLink(string hostEnd)
        {
            HostEnd = hostEnd;
            DeviceEnd = Path.Combine(Path.GetTempPath(), "fwtest-device-" + Guid.NewGuid().ToString("N"));
            _socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + hostEnd + " pty,raw,echo=0,link=" + DeviceEnd) { UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            while (!(File.Exists(hostEnd) && File.Exists(DeviceEnd)) && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
        }

        public void Dispose()
        {
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit();
        }
    }
}
