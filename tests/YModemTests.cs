using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using FirmwareUpdater.Device.Ubicom;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;
using Xunit;

namespace FirmwareUpdater.Tests
{
    public class YModemTests
    {
        public YModemTests()
        {
            Support.Init();
        }

        /// <summary>
        /// Sends a file as MonitorUpdatePage does and waits for ProgramStopped.
        /// </summary>
        public static UploadResult Send(string file, string portName)
        {
            var stopped = new ManualResetEvent(false);
            var yModem = new YModem(file, portName);
            // Subscribed before the worker threads start, so a quick stop is not missed.
            yModem.ProgramStopped += value => stopped.Set();
            WorkerThread.GoWorkerThreads();
            // Waits at most 60 s; the result is read from Manager only after the stop event.
            Assert.True(stopped.WaitOne(60000), "YModem did not stop");
            return Manager.Instance.UploadResult;
        }

        private static string SmallFile()
        {
            string file = Path.Combine(Support.TempDir(), "UBICOM_APP_V1.1.BIN");
            File.WriteAllBytes(file, Support.Pattern(1500, 9));
            return file;
        }

        [Fact]
        public void ReceiverThatNeverAsksEndsInTimeout()
        {
            // Nothing reads or answers on the device end, so the receiver never requests data.
            using (var link = new PtyLink("/dev/ttyUSB96"))
            {
                Assert.Equal(UploadResult.Timeout, Send(SmallFile(), link.HostEnd));
            }
        }

        [Fact]
        public void RefusedBlockIsSentAgain()
        {
            string file = SmallFile();
            string received = Support.TempDir();
            using (var link = new PtyLink("/dev/ttyUSB97"))
            {
                Task<string> device = Support.StandIn(link, "ubicom", received, "--fault", "nak");
                Assert.Equal(UploadResult.Passed, Send(file, link.HostEnd));
                Assert.True(device.Wait(10000));
                Assert.Contains("1 block(s) refused", device.Result);
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(received, "UBICOM_APP_V1.1.BIN")));
            }
        }

        [Fact]
        public void CancelFromTheReceiverFails()
        {
            using (var link = new PtyLink("/dev/ttyUSB98"))
            using (SerialPort device = DeviceStandIn.Program.Open(link.DeviceEnd))
            {
                var sender = Task.Run(() => Send(SmallFile(), link.HostEnd));
                // Gives the sender time to open the port before the receiver sends 'C' to request
                // a CRC transfer.
                Thread.Sleep(1500);
                device.Write(new byte[] { (byte)'C' }, 0, 1);
                Thread.Sleep(500);
                // Two CAN bytes (0x18) abort the transfer from the receiver side, which must end
                // as Failed.
                device.Write(new byte[] { 0x18, 0x18 }, 0, 2);
                Assert.Equal(UploadResult.Failed, sender.Result);
            }
        }
    }
}
