/*
 * Drives the upload state machine one scripted device command at a time and checks what the shared
 * Manager singleton recorded. Run starts the runtime on a mock device, releases the worker threads
 * and blocks until the device reports completion. Manager and DeviceRuntime are singletons, so
 * each test reloads the firmware in its constructor to start from a fresh upload.
 */
using System;
using System.IO;
using System.Threading;
using FirmwareUpdater.Device.Mock;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Utilities;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// The upload state machine in DeviceRuntime, driven by MockDevice.
    /// </summary>
    public class DeviceRuntimeTests
    {
        public DeviceRuntimeTests()
        {
            // Calling the empty Init runs Support's static constructor, which makes the device
            // folders and builds the runtime singleton before any firmware is loaded.
            Support.Init();
            // 2500 bytes at 1024 per block make two full blocks and a 452-byte tail.
            Support.LoadFirmware(Support.WriteHex(Path.Combine(Support.TempDir(), "G5_APP_V1.00.HEX"),
                Tuple.Create(0x01004000u, Support.Pattern(2500, 1))));
        }

        private static void Run(CommandKind kind, bool sendAsError = false)
        {
            var device = new MockDevice(new MockCommand(kind.ToString(), kind, sendAsError));
            // A ManualResetEvent stays set once signalled, so a completion that comes before
            // WaitOne is not lost.
            var done = new ManualResetEvent(false);
            device.OnFileUploadComplete += () => done.Set();
            DeviceRuntime.Instance.Start(device);
            WorkerThread.GoWorkerThreads();
            Assert.True(done.WaitOne(10000), kind + " did not complete");
        }

        private sealed class IdleWorker : WorkerThread
        {
            public IdleWorker() : base("IdleWorker") { }
            protected override void WorkerThreadMain() { }
        }

        [Fact]
        public void WorkerThatWasNeverStartedCanBeDisposed()
        {
            new IdleWorker().Dispose();
        }

        [Fact]
        public void StartUploadStartsProgrammingAtTheLoadAddress()
        {
            Run(CommandKind.StartUpload);

            Assert.True(Manager.Instance.HasProgrammingStarted);
            Assert.Equal("V5.6", Manager.Instance.FromBootCodeVersion);
            Assert.Equal(UploadResult.None, Manager.Instance.UploadResult);
        }

        [Fact]
        public void ProgramDataRunsToTheLastBlock()
        {
            Run(CommandKind.StartUpload);
            Run(CommandKind.MoreProgramData);

            ProgControlRecord control = Manager.Instance.ProgControl;
            // Three blocks went out (1024, 1024, 452), yet the tail adds a whole 1024, giving
            // 3072.
            Assert.Equal(3 * 1024u, control.SentProgDataSize);
            // Address and read size describe the last block: base + 2048 and 2500 − 2048 = 452
            // bytes.
            Assert.Equal(0x01004000u + 2 * 1024, control.CurProgAddr);
            Assert.Equal(2500 - 2 * 1024, control.CurReadSize);
        }

        [Fact]
        public void RetrySendsTheSameBlockAgain()
        {
            Run(CommandKind.StartUpload);
            Run(CommandKind.ProgramDataRetry);

            Assert.Equal(1024u, Manager.Instance.ProgControl.SentProgDataSize);
            // The position stays one block past the 4 leading bytes, so the retry did not move on
            // to a second block.
            Assert.Equal(4 + 1024, Manager.Instance.BinFileHandle.Position);
            Assert.Equal(UploadResult.None, Manager.Instance.UploadResult);
        }

        [Theory]
        [InlineData(CommandKind.ProgramDataError)]
        [InlineData(CommandKind.ProgramDataChecksumError)]
        [InlineData(CommandKind.ProgramDataAddressError)]
        [InlineData(CommandKind.ProgramDataVerifyError)]
        [InlineData(CommandKind.IdentifyFlashError)]
        public void ErrorCommandsFailTheUpload(CommandKind kind)
        {
            Run(CommandKind.StartUpload);
            Run(kind);

            Assert.Equal(UploadResult.Failed, Manager.Instance.UploadResult);
            // A failing command counts the whole file as sent.
            Assert.Equal(Manager.Instance.ProgControl.FileSizeB, Manager.Instance.ProgControl.SentProgDataSize);
        }

        [Fact]
        public void TerminateEndsTheUpload()
        {
            Run(CommandKind.StartUpload);
            Run(CommandKind.Terminate);

            Assert.Equal(UploadResult.Terminated, Manager.Instance.UploadResult);
        }

        [Fact]
        public void DeviceIdMismatchFailsAsIncompatible()
        {
            // The start command sent as an error makes the device's ID not match, so programming
            // must not begin.
            Run(CommandKind.StartUpload, true);

            Assert.Equal(UploadResult.Failed, Manager.Instance.UploadResult);
            Assert.Equal(UploadResultCode.IncompatibleType, Manager.Instance.UploadResultCode);
            Assert.False(Manager.Instance.HasProgrammingStarted);
        }
    }
}
