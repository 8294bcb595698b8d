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

        /// <summary>
        /// The completion handler is attached before GoWorkerThreads, so it is in place before the
        /// workers start. A completion is therefore waited on through the event, which stays set
        /// once signalled.
        /// </summary>
        private static UploadResult Upload(Func<ILoggerPort> open)
        {
            var done = new ManualResetEvent(false);
            ILoggerPort port = open();
            port.Device.OnFileUploadComplete += () => done.Set();
            WorkerThread.GoWorkerThreads();
            Assert.True(done.WaitOne(90000), "upload did not complete");
            port.Stop();
            // The binary is closed here so that the next test's LoadFirmware can delete and
            // rebuild it.
            Manager.Instance.CloseBinaryFileStream();
            return Manager.Instance.UploadResult;
        }

        /// <summary>
        /// The data after the binary's load address, then 0x5A fill up to whole blocks.
        /// </summary>
        private static void AssertImage(byte[] binary, byte[] image, int blockSize)
        {
            // The first 4 binary bytes are the load address, which is not part of the image.
            int length = binary.Length - 4;
            Assert.Equal(binary.Skip(4).ToArray(), image.Take(length).ToArray());
            // The image always grows by at least one block. For the G5 test, 2500 data bytes give
            // (2500 / 1024 + 1) * 1024 = 3072, leaving 572 bytes of 0x5A. RVT2's 1300 bytes give 3
            // * 512 = 1536.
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

        [Fact]
        public void RVT2UploadDeliversTheConvertedImageInTheDevicesFrameSize()
        {
            string dir = Support.TempDir();
            using (var link = new PtyLink("/dev/ttyUSB92"))
            {
                byte[] binary = Support.LoadFirmware(Support.WriteHex(Path.Combine(dir, "RVT2_APP_V2.00.HEX"),
                    Tuple.Create(0x00404000u, Support.Pattern(1300, 2))));
                var device = Support.StandIn(link, "bootloader", Path.Combine(dir, "image.bin"), "--id", "RVT2", "--frame", "517");

                Assert.Equal(UploadResult.Passed, Upload(() => new RVT2Port(link.HostEnd)));
                Assert.True(device.Wait(10000));
                AssertImage(binary, File.ReadAllBytes(Path.Combine(dir, "image.bin")), 512);
            }
        }

        [Fact]
        public void SdiUploadDeliversEachSegmentAtItsAddress()
        {
            string dir = Support.TempDir();
            byte[] first = Support.Pattern(150, 3), second = Support.Pattern(70, 4);
            using (var link = new PtyLink(Support.SdiLinkA))
            {
                Support.LoadFirmware(Support.WriteHex(Path.Combine(dir, "SDIAM_APP_V1.05.HEX"),
                    Tuple.Create(0x0000u, first), Tuple.Create(0x0200u, second)));
                var device = Support.StandIn(link, "bootloader", Path.Combine(dir, "image.bin"), "--sdi", "--id", "SDIAM", "--frame", "69");

                Assert.Equal(UploadResult.Passed, Upload(() => new SDIPort("A")));
                Assert.True(device.Wait(10000));
                byte[] image = File.ReadAllBytes(Path.Combine(dir, "image.bin"));
                Assert.Equal(first, image.Take(150).ToArray());
                // The second segment starts at offset 0x200 and ends the file, so the image is
                // 0x200 + 70 bytes long.
                Assert.Equal(second, image.Skip(0x200).ToArray());
            }
        }

        [Theory]
        [InlineData("wrong-id", UploadResult.Failed, UploadResultCode.IncompatibleType)]
        [InlineData("old-boot", UploadResult.UnsupportedBootstrap, UploadResultCode.IncompatibleBootstrapVersion)]
        [InlineData("error", UploadResult.Failed, UploadResultCode.None)]
        [InlineData("terminate", UploadResult.Terminated, UploadResultCode.None)]
        public void FaultyDeviceEndsTheUploadWithoutAnImage(string fault, UploadResult result, UploadResultCode code)
        {
            string dir = Support.TempDir();
            using (var link = new PtyLink("/dev/ttyUSB93"))
            {
                Support.LoadFirmware(Support.WriteHex(Path.Combine(dir, "G5_APP_V1.00.HEX"),
                    Tuple.Create(0x01004000u, Support.Pattern(100, 5))));
                Support.StandIn(link, "bootloader", Path.Combine(dir, "image.bin"), "--id", "G5", "--fault", fault);

                Assert.Equal(result, Upload(() => new G5Port(link.HostEnd)));
                Assert.Equal(code, Manager.Instance.UploadResultCode);
                Assert.False(File.Exists(Path.Combine(dir, "image.bin")));
            }
        }

        [Fact]
        public void UbicomUploadSendsTheFileAsItIs()
        {
            string dir = Support.TempDir();
            string file = Path.Combine(dir, "UBICOM_APP_V1.0.BIN");
            File.WriteAllBytes(file, Support.Pattern(2600, 6));
            string received = Support.TempDir();
            using (var link = new PtyLink("/dev/ttyUSB94"))
            {
                var device = Support.StandIn(link, "ubicom", received);
                Assert.Equal(UploadResult.Passed, YModemTests.Send(file, link.HostEnd));
                Assert.True(device.Wait(10000));
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(received, "UBICOM_APP_V1.0.BIN")));
            }
        }

        [Fact]
        public void G5DeviceInformationComesFromTheConsole()
        {
            using (var link = new PtyLink("/dev/ttyUSB95"))
            {
                Support.StandIn(link, "console");
                var port = new G5Port(link.HostEnd, false);
                string serialNumber, firmwareVersion;

                Assert.True(port.GetDeviceInformation(out serialNumber, out firmwareVersion));
                port.Stop();
                Assert.Equal("10042", serialNumber);
                Assert.Equal("2.01", firmwareVersion);
            }
        }
    }
}
