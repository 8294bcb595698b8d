/*
 * Checks Protocol's packet parsing and framing against an ISerialPort held in memory, wrapped in
 * LoggerSerialPort. The packets used here have a command byte, a little-endian 16-bit length, the
 * payload and, only when Manager.Instance.Checksum is Enabled, a little-endian 16-bit sum.
 * Incoming bytes are queued with Feed before the call that reads them, and written bytes are
 * collected in Outgoing. The device tests run LoggerDevice on the worker threads and wait for
 * OnFileUploadComplete. Each test starts with HasProgrammingStarted true and checksums off on the
 * shared Manager.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using FirmwareUpdater.Device.Physical;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Messages.Command;
using FirmwareUpdater.Messages.Reply;
using FirmwareUpdater.Utilities;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// Protocol packets in and out over a serial port held in memory.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// Read dequeues exactly count bytes, and Queue.Dequeue throws InvalidOperationException
        /// when the queue runs out. BytesToRead reports what is still queued.
        /// </summary>
        private sealed class MemoryPort : ISerialPort
        {
            public readonly Queue<byte> Incoming = new Queue<byte>();
            public readonly List<byte> Outgoing = new List<byte>();
#pragma warning disable 67
            /// <summary>
            /// The event is never raised, so warning 67 (event never used) is suppressed around it.
            /// </summary>
            public event SerialDataReceivedEventHandler DataReceived;
#pragma warning restore 67
            public int ReadTimeout { get; set; }
            public int ReadBufferSize { get; set; } = 4096;
            public int WriteBufferSize { get; set; } = 4096;
            public int WriteTimeout { get; set; }
            public int BaudRate { get; set; } = 9600;
            public int BytesToRead { get { return Incoming.Count; } }
            public string PortName { get; set; }
            /// <summary>
            /// When set, Open throws UnauthorizedAccessException, as a port in use would.
            /// </summary>
            public bool Refuses;
            public void Open() { if (Refuses) throw new UnauthorizedAccessException(); }
            public void Close() { }
            public int Read(byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                    buffer[offset + i] = Incoming.Dequeue();
                return count;
            }
            public int ReadByte() { return Incoming.Dequeue(); }
            public void Write(byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                    Outgoing.Add(buffer[offset + i]);
            }
            public void TurnPortPowerOff() { }
            public void TurnOffPortDriver() { }
            public void TurnPortPowerOn() { }
            public void TurnOnPortDriver() { }
            public void DiscardOutBuffer() { }
            public void DiscardInBuffer() { }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets an empty port and a new
        /// Protocol.
        /// </summary>
        private readonly MemoryPort _port = new MemoryPort();
        private readonly Protocol _protocol;

        public ProtocolTests()
        {
            Support.Init();
            _protocol = new Protocol(new LoggerSerialPort(_port));
            Manager.Instance.HasProgrammingStarted = true;
            Manager.Instance.Checksum = ChecksumState.NotUsed;
        }

        private void Feed(params byte[] bytes)
        {
            foreach (byte b in bytes)
                _port.Incoming.Enqueue(b);
        }

        [Fact]
        public void IncomingPacketBecomesItsCommand()
        {
            // 0x3A, then length 2 as little-endian (2, 0), then payload AA BB. This must map to
            // MoreProgramData and a ProgramDataMoreCommand carrying exactly the payload.
            Feed(0x3A, 2, 0, 0xAA, 0xBB);
            CommandKind kind;

            Assert.True(_protocol.WasCommandReceived(100, 30, out kind));
            Assert.Equal(CommandKind.MoreProgramData, kind);
            var command = Assert.IsType<ProgramDataMoreCommand>(_protocol.ReceiveMessage(kind));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, command.Payload);
        }

        [Fact]
        public void StartUploadPacketCarriesTheDeviceRecord()
        {
            // The 7-byte payload is boot version 3 and 5 ("3.5"), frame length 0x04 0x05 read
            // big-endian as 0x405, a zero byte, and then the ID "G5".
            Feed(0x3E, 7, 0, 3, 5, 0x04, 0x05, 0, (byte)'G', (byte)'5');
            CommandKind kind;

            Assert.True(_protocol.WasStartUploadCommandReceived(100, 30, out kind));
            var command = Assert.IsType<StartUploadCommand>(_protocol.ReceiveMessage(kind));
            Assert.Equal("G5", command.Record.DeviceIdStr);
            Assert.Equal("3.5", command.Record.BootCodeVersion.ToString());
            Assert.Equal(0x405u, command.Record.MaxFrameLength);
        }

        [Fact]
        public void UnexpectedOrMissingCommandIsNotReceived()
        {
            CommandKind kind;
            Assert.False(_protocol.WasCommandReceived(100, 30, out kind));

            Feed(0x3E);
            // A lone 0x3E with no length bytes after it is not accepted either.
            Assert.False(_protocol.WasCommandReceived(100, 30, out kind));
        }

        [Fact]
        public void WrongChecksumIsRefusedWhenChecksumsAreEnabled()
        {
            Manager.Instance.Checksum = ChecksumState.Enabled;
            // ReceiveMessage is given the kind directly, so no command byte is fed: length 1,
            // payload 0x10, and a checksum of 0x0000 that does not match.
            Feed(1, 0, 0x10, 0x00, 0x00);

            // Assert.Throws needs the exact type, so the refusal must be a plain Exception.
            Assert.Throws<Exception>(() => _protocol.ReceiveMessage(CommandKind.MoreProgramData));
        }

        [Fact]
        public void FailingCommandHandlerEndsTheUploadOnce()
        {
            Feed(0x3E, 7, 0, 3, 5, 0x04, 0x05, 0, (byte)'G', (byte)'5');
            int completions = 0;
            var done = new ManualResetEvent(false);
            var device = new LoggerDevice(new LoggerSerialPort(_port), true);
            device.OnFileUploadComplete += () => { Interlocked.Increment(ref completions); done.Set(); };

            device.SetMessageHandlers((IFirmwareCommand command, out IFirmwareReply reply) => { throw new InvalidOperationException(); });
            WorkerThread.GoWorkerThreads();
            Assert.True(done.WaitOne(10000));
            // The short wait lets a second completion show up if one were raised after the first.
            Thread.Sleep(200);
            Assert.Equal(1, completions);
            Assert.Equal(UploadResult.Terminated, Manager.Instance.UploadResult);
            device.Dispose();
        }

        [Fact]
        public void PortThatCannotBeOpenedEndsTheUploadAsTerminated()
        {
            _port.Refuses = true;
            var done = new ManualResetEvent(false);
            var device = new LoggerDevice(new LoggerSerialPort(_port), true);
            device.OnFileUploadComplete += () => done.Set();

            device.SetMessageHandlers((IFirmwareCommand command, out IFirmwareReply reply) => { reply = null; });
            WorkerThread.GoWorkerThreads();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(UploadResult.Terminated, Manager.Instance.UploadResult);
            device.Dispose();
        }

        [Fact]
        public void OutgoingReplyCarriesAChecksumOnlyWhenChecksumsAreEnabled()
        {
            // The reply is built from an SDI start-upload command.
            var start = new StartUploadSdiCommand(new Messages.Record.StartUploadRecord(1, 0, 69, 0, new byte[] { 0x41 }));

            _protocol.SendOutgoingReply(new StartUploadReply(start, 0x01004000));
            // 0x31, length 4 as little-endian (4, 0), then the address 0x01004000 big-endian. No
            // checksum bytes follow while checksums are NotUsed.
            Assert.Equal(new byte[] { 0x31, 4, 0, 0x01, 0x00, 0x40, 0x00 }, _port.Outgoing.ToArray());

            _port.Outgoing.Clear();
            Manager.Instance.Checksum = ChecksumState.Enabled;
            _protocol.SendOutgoingReply(new StartUploadReply(start, 0x01004000));

            // The sum covers the command, length and payload bytes: 0x31 + 4 + 0x01 + 0x40 = 0x76.
            // It is sent low byte first, as 0x76 then 0x00.
            ushort sum = 0x31 + 4 + 0x01 + 0x40;
            Assert.Equal(new byte[] { 0x31, 4, 0, 0x01, 0x00, 0x40, 0x00, (byte)sum, (byte)(sum >> 8) }, _port.Outgoing.ToArray());
        }
    }
}
