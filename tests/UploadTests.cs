using System;
using System.IO;
using System.Linq;
using System.Threading;
using FirmwareUpdater.Device;
using FirmwareUpdater.Device.Ubicom;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// Each upload path end to end, joined as MonitorUpdatePage joins it, against the device
    /// stand-in over a pty link.
    /// </summary>
    public class UploadTests
    {
        public UploadTests()
        {
            Support.Init();
        }

        private static UploadResult Upload(Func<ILoggerPort> open)
        {
            var done = new ManualResetEvent(false);
            ILoggerPort port = open();
            port.Device.OnFileUploadComplete += () => done.Set();
            WorkerThread.GoWorkerThreads();
            Assert.True(done.WaitOne(90000), "upload did not complete");
            port.Stop();
            Manager.Instance.CloseBinaryFileStream();
            return Manager.Instance.UploadResult;
        }

        /// <summary>
        /// The data after the binary's load address, then 0x5A fill up to whole blocks.
        /// </summary>
        private static void AssertImage(byte[] binary, byte[] image, int blockSize)
        {
            int length = binary.Length - 4;
            Assert.Equal(binary.Skip(4).ToArray(), image.Take(length).ToArray());
            Assert.Equal((length / blockSize + 1) * blockSize, image.Length);
            Assert.All(image.Skip(length), b => Assert.Equal(0x5A, b));
        }

        [Fact]
        public void G5UploadDeliversTheConvertedImage()
        {
            string dir = Support.TempDir();
            using (var link = new PtyLink("/dev/ttyUSB91"))
            {
                byte[] binary = Support.LoadFirmware(Support.WriteHex(Path.Combine(dir, "G5_APP_V1.00.HEX"),
                    Tuple.Create(0x01004000u, Support.Pattern(2500, 1))));
                var device = Support.StandIn(link, "bootloader", Path.Combine(dir, "image.bin"), "--id", "G5");

                Assert.Equal(UploadResult.Passed, Upload(() => new G5Port(link.HostEnd)));
                Assert.True(device.Wait(10000));
                AssertImage(binary, File.ReadAllBytes(Path.Combine(dir, "image.bin")), 1024);
            }
        }
    }
}
