using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using FirmwareUpdater.Device;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Hardware;
using FirmwareUpdater.Utilities;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// The logger's hardware through the coredll stand-in: supervisor, port power, SDI UARTs.
    /// </summary>
    public class HardwareTests
    {
        public HardwareTests()
        {
            Support.Init();
        }

        [Theory]
        [InlineData("0", F6_SC.LoggerType.F6, "F6 Data Logger")]
        [InlineData("1", F6_SC.LoggerType.H2, "H2 Data Logger")]
        [InlineData("3", F6_SC.LoggerType.H1, "H1 Data Logger")]
        [InlineData("2", F6_SC.LoggerType.Unknown, "Unknown Data Logger")]
        public void SupervisorTellsThePcbType(string pcb, F6_SC.LoggerType type, string name)
        {
            Environment.SetEnvironmentVariable("COREDLL_PCB_TYPE", pcb);
            try
            {
                Assert.Equal(type, F6_SC.PcbType());
                Assert.Equal(name, F6_SC.LoggerTypeName());
            }
            finally
            {
                // Clearing it in finally returns later tests to the default board.
                Environment.SetEnvironmentVariable("COREDLL_PCB_TYPE", null);
            }
        }

        [Fact]
        public void PortPowerAndDriverAreSwitchedThroughTheSupervisor()
        {
            F6_SC.TurnPortPowerOn("COM2");
            F6_SC.TurnOnPortDriver("COM2");
            Assert.True(F6_SC.IsPortPowerOn("COM2"));
            Assert.True(F6_SC.IsPortDriverOn("COM2"));
            // Power is kept per port: switching COM2 leaves COM3 off.
            Assert.False(F6_SC.IsPortPowerOn("COM3"));

            F6_SC.TurnPortPowerOff("COM2");
            // The off calls are TurnPortPowerOff and PortDriverOff, named unlike the on calls.
            F6_SC.PortDriverOff("COM2");
            Assert.False(F6_SC.IsPortPowerOn("COM2"));
            Assert.False(F6_SC.IsPortDriverOn("COM2"));
        }

        [Fact]
        public void AnF6HasSdiPortsAAndB()
        {
            Assert.Equal(new[] { "A", "B" }, SDIPortMgr.GetPortNames());
            // An F6 has SDI ports A and B only; B sits on UART channel 1, and an unknown name gets
            // null rather than an exception.
            Assert.Equal(new[] { PortType.SDIA, PortType.SDIB }, Manager.Instance.GetPorts(DeviceType.SDI).ToArray());
            Assert.Equal(1, SDIPortMgr.GetSetting("B").UartCh);
            Assert.Null(SDIPortMgr.GetSetting("C"));
        }

        [Theory]
        [InlineData(1200, Parity.Even, StopBits.One, 7)]
        [InlineData(9600, Parity.None, StopBits.Two, 8)]
        [InlineData(4800, Parity.Odd, StopBits.OnePointFive, 5)]
        public void UartSerialSettingsAreWrittenAndReadBack(int baudRate, Parity parity, StopBits stopBits, int dataBits)
        {
            SDIUART uart = SDIPortMgr.GetSetting("B").Uart;
            uart.SetSerialSettings(1, baudRate, parity, stopBits, dataBits);

            int readBaud = 0, readBits = 0;
            // The read variables start at values no case writes, so a read that fills nothing
            // fails the comparison.
            Parity readParity = Parity.Mark;
            StopBits readStop = StopBits.None;
            uart.GetSerialSettings(1, ref readBaud, ref readParity, ref readStop, ref readBits);
            Assert.Equal(new object[] { baudRate, parity, stopBits, dataBits }, new object[] { readBaud, readParity, readStop, readBits });
            // After the settings are written the divisor latch reads as disabled.
            Assert.False(uart.IsDivisorLatchEnabled(1));
        }

        [Theory]
        [InlineData(9, StopBits.One, Parity.None)]
        [InlineData(7, StopBits.OnePointFive, Parity.None)]
        [InlineData(5, StopBits.Two, Parity.None)]
        [InlineData(8, StopBits.One, Parity.Mark)]
        public void UartRefusesSettingsItCannotDo(int dataBits, StopBits stopBits, Parity parity)
        {
            SDIUART uart = SDIPortMgr.GetSetting("B").Uart;

            // Rejected: nine data bits, 1.5 stop bits with seven data bits (the accepted case
            // pairs them with five), two stop bits with five, and Mark parity.
            Assert.Throws<ArgumentException>(() => uart.SetSerialSettings(1, 1200, parity, stopBits, dataBits));
        }

        [Fact]
        public void SdiDeviceInformationComesFromTheIdentifyCommand()
        {
            using (var link = new PtyLink(Support.SdiLinkA))
            {
                var device = Support.StandIn(link, "sdi12");
                var port = new SDIPort("A");
                port.Stop();
                string serialNumber, firmwareVersion;

                Assert.True(port.GetDeviceInformation(out serialNumber, out firmwareVersion));
                Assert.Equal("SN4711", serialNumber);
                Assert.Equal("105", firmwareVersion);
                Assert.True(device.Wait(5000));
            }
        }

        [Fact]
        public void SdiPortStillTellsOfDataThatCameBeforeAnyoneListened()
        {
            using (var link = new PtyLink(Support.SdiLinkA))
            {
                var port = new SDISerialPort(SDIPortMgr.GetSetting("A"));
                port.Open();
                port.TurnPortPowerOn();
                using (var device = new FileStream(link.DeviceEnd, FileMode.Open, FileAccess.Write))
                    Assert.True(Support.PumpUntil(() => { device.WriteByte(0x41); device.Flush(); return port.BytesToRead > 0; }, 2000));
                // The pause lets the arrival pass before the handler is attached.
                Thread.Sleep(100);
                int told = 0;

                port.DataReceived += (sender, e) => Interlocked.Increment(ref told);
                // A handler attached afterwards must still be told of data already buffered.
                Assert.True(Support.PumpUntil(() => told > 0, 2000));
                port.Close();
            }
        }

        [Fact]
        public void SilentSdiDeviceGivesNoInformation()
        {
            // No link is made for port B here, so nothing answers.
            var port = new SDIPort("B");
            port.Stop();
            string serialNumber, firmwareVersion;

            Assert.False(port.GetDeviceInformation(out serialNumber, out firmwareVersion));
        }

        [Fact]
        public void I2CTransferNoDeviceAnswersRetriesThenRaisesCriticalError()
        {
            int raised = 0;
            EventHandler<EventArgs> handler = (s, e) => raised++;
            I2C.CriticalI2CError += handler;
            try
            {
                // Nothing answers at address 0x50: the write and the read each throw and each
                // raise CriticalI2CError once.
                Assert.Throws<Exception>(() => I2C.Write(0x50, 0, 1, new byte[1], 1));
                Assert.Throws<Exception>(() => I2C.Read(0x50, 0, 1, new byte[1], 1));
                Assert.Equal(2, raised);
                // The supervisor still reports the board after the failed transfers.
                Assert.Equal(F6_SC.LoggerType.F6, F6_SC.PcbType());
            }
            finally
            {
                // The event is static, so the handler is removed to keep it from counting in later
                // tests.
                I2C.CriticalI2CError -= handler;
            }
        }
    }
}
