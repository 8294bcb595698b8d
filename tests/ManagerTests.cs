/*
 * Checks how the shared Manager singleton reads firmware file names and how IntelHex turns Intel
 * HEX files into binaries. Setting HexFilenameAndPath derives the device, model, firmware type and
 * version from the name. The binary path follows from that name, and the binary is made in one of
 * two layouts: Standard puts a 4-byte big-endian load address before the data, and Enhanced puts a
 * count and then each segment with its address and length. The Manager tests follow the order the
 * updater uses: close any open binary, set the path, delete the old binary, convert and open,
 * validate, then LoadProgramControl. All tests share Manager.Instance, and the assembly attribute
 * makes them run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// Firmware file names, Intel HEX to binary and the binary checks in Manager.
    /// </summary>
    public class ManagerTests
    {
        /// <summary>
        /// Support.Init is empty. Calling it runs Support's static constructor first, which creates
        /// the device folders, sets the UART link variable and runs Port's static constructor.
        /// </summary>
        public ManagerTests()
        {
            Support.Init();
        }

        /// <summary>
        /// Names in upper or lower case are accepted, and the version comes back upper-cased
        /// ("v1.0" becomes "V1.0"). RVT2 maps to the AirTalk device and model.
        /// </summary>
        [Theory]
        [InlineData("G5_APP_V1.20.HEX", DeviceType.GOES, ModelType.G5, "V1.20")]
        [InlineData("RVT2_APP_V2.1.A79", DeviceType.AirTalk, ModelType.AirTalk, "V2.1")]
        [InlineData("SDIAM_APP_V3.05.HEX", DeviceType.SDI, ModelType.SDIAM, "V3.05")]
        [InlineData("ubicom_app_v1.0.bin", DeviceType.Ubicom, ModelType.Ubicom, "V1.0")]
        public void FirmwareFileNameSelectsDeviceModelAndVersion(string name, DeviceType device, ModelType model, string version)
        {
            // No file is created at this path, so validity and the parsed fields come from the
            // name alone.
            Manager.Instance.HexFilenameAndPath = Path.Combine(Path.GetTempPath(), name);

            Assert.True(Manager.Instance.IsHexFilenameAndPathValid);
            Assert.Equal(device, Manager.Instance.SelectedDeviceType);
            Assert.Equal(model, Manager.Instance.SelectedModelType);
            Assert.Equal(FirmwareType.App, Manager.Instance.Code);
            Assert.Equal(version, Manager.Instance.ToFirmwareVersion);
        }

        /// <summary>
        /// Refused names are one with no model, app or version parts, a G5 BOOT name, and a TXT
        /// extension.
        /// </summary>
        [Theory]
        [InlineData("FIRMWARE.HEX")]
        [InlineData("G5_BOOT_V1.0.HEX")]
        [InlineData("G5_APP_V1.0.TXT")]
        public void BadFirmwareFileNamesAreRefused(string name)
        {
            Manager.Instance.HexFilenameAndPath = Path.Combine(Path.GetTempPath(), name);

            Assert.False(Manager.Instance.IsHexFilenameAndPathValid);
        }

        [Fact]
        public void StandardHexBecomesLoadAddressAndDataPaddedToWords()
        {
            // A single 37-byte run at 0x01004000 is written after a type-4 record that carries the
            // upper address half 0x0100.
            string hex = Support.WriteHex(Path.Combine(Support.TempDir(), "G5.HEX"), Tuple.Create(0x01004000u, Support.Pattern(37, 1)));
            string bin = Path.ChangeExtension(hex, ".fwb");

            Assert.True(IntelHex.ConvertFileFromIntelToBinary(hex, bin, ProtocolType.Standard));
            byte[] binary = File.ReadAllBytes(bin);
            Assert.Equal(new byte[] { 0x01, 0x00, 0x40, 0x00 }, binary.Take(4).ToArray());
            Assert.Equal(Support.Pattern(37, 1), binary.Skip(4).Take(37).ToArray());
            // The 37 data bytes are padded to 40, the next multiple of four, so the file holds 4 +
            // 40 bytes.
            Assert.Equal(4 + 40, binary.Length);
        }

        [Fact]
        public void StandardHexGapIsFilledUpToTheNextDataRun()
        {
            // The runs cover 0x01004000–0x010040FF and 0x01004200–0x010042FF. This leaves a
            // 256-byte gap, which must come out as 0xFF between them.
            string hex = Support.WriteHex(Path.Combine(Support.TempDir(), "G5.HEX"),
                Tuple.Create(0x01004000u, Support.Pattern(256, 1)), Tuple.Create(0x01004200u, Support.Pattern(256, 2)));
            string bin = Path.ChangeExtension(hex, ".fwb");

            Assert.True(IntelHex.ConvertFileFromIntelToBinary(hex, bin, ProtocolType.Standard));
            byte[] binary = File.ReadAllBytes(bin);
            Assert.All(binary.Skip(4 + 256).Take(256), b => Assert.Equal(0xFF, b));
            Assert.Equal(Support.Pattern(256, 2), binary.Skip(4 + 512).ToArray());
        }

        [Fact]
        public void EnhancedHexBecomesSegmentsWithAddressAndLength()
        {
            string hex = Support.WriteHex(Path.Combine(Support.TempDir(), "SDI.HEX"),
                Tuple.Create(0x0000u, Support.Pattern(20, 1)), Tuple.Create(0x0100u, Support.Pattern(5, 2)));
            string bin = Path.ChangeExtension(hex, ".fwb");

            Assert.True(IntelHex.ConvertFileFromIntelToBinary(hex, bin, ProtocolType.Enhanced));
            byte[] binary = File.ReadAllBytes(bin);
            // The first two bytes (0, 2) match the two segments. Then come the first segment's
            // 4-byte big-endian address 0 and 4-byte length 20.
            Assert.Equal(new byte[] { 0, 2, 0, 0, 0, 0, 0, 0, 0, 20 }, binary.Take(10).ToArray());
            Assert.Equal(Support.Pattern(20, 1), binary.Skip(10).Take(20).ToArray());
            // The second header starts at 10 + 20 = 30: address 0x100 and length 5. Its data ends
            // the file, so no word padding is applied in this layout.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 0, 0, 5 }, binary.Skip(30).Take(8).ToArray());
            Assert.Equal(Support.Pattern(5, 2), binary.Skip(38).ToArray());
        }

        [Fact]
        public void HexRecordWithWrongChecksumIsRefused()
        {
            string hex = Support.WriteHex(Path.Combine(Support.TempDir(), "G5.HEX"), Tuple.Create(0x01004000u, Support.Pattern(16, 1)));
            string[] lines = File.ReadAllLines(hex);
            lines[1] = lines[1].Substring(0, lines[1].Length - 2) + "00";
            File.WriteAllText(hex, string.Join("\r\n", lines) + "\r\n");

            Assert.False(IntelHex.ConvertFileFromIntelToBinary(hex, Path.ChangeExtension(hex, ".fwb"), ProtocolType.Standard));
        }

        /// <summary>
        /// Conversion succeeds for any address. Only IsValidBinaryFile compares the load address
        /// with the device picked from the name, for example 0x01004000 for G5 but 0x00404000 for
        /// RVT2.
        /// </summary>
        [Theory]
        [InlineData("G5_APP_V1.00.HEX", 0x01004000u, true)]
        [InlineData("G5_APP_V1.00.HEX", 0x01000000u, false)]
        [InlineData("G61_APP_V1.00.HEX", 0x08004000u, true)]
        [InlineData("RVT2_APP_V1.00.HEX", 0x00404000u, true)]
        [InlineData("RVT2_APP_V1.00.HEX", 0x01004000u, false)]
        public void BinaryLoadAddressMustMatchTheDevice(string name, uint address, bool valid)
        {
            string hex = Support.WriteHex(Path.Combine(Support.TempDir(), name), Tuple.Create(address, Support.Pattern(64, 1)));
            Manager manager = Manager.Instance;
            manager.CloseBinaryFileStream();
            manager.HexFilenameAndPath = hex;
            // BinaryFilenameAndPath follows from the new hex path. The delete removes any binary
            // already there, and File.Delete does nothing when none exists.
            File.Delete(manager.BinaryFilenameAndPath);

            Assert.True(manager.ConvertAndOpenBinaryFileStream());
            Assert.Equal(valid, manager.IsValidBinaryFile());
            manager.CloseBinaryFileStream();
        }

        [Fact]
        public void LoadProgramControlStartsAtTheLoadAddressOrTheFirstSegment()
        {
            string dir = Support.TempDir();
            Support.LoadFirmware(Support.WriteHex(Path.Combine(dir, "G5_APP_V1.00.HEX"), Tuple.Create(0x01004000u, Support.Pattern(64, 1))));
            Assert.Equal(0x01004000u, Manager.Instance.ProgControl.StartProgAddr);
            Assert.Equal(0x01004000u, Manager.Instance.ProgControl.CurProgAddr);

            Support.LoadFirmware(Support.WriteHex(Path.Combine(dir, "SDIAM_APP_V1.00.HEX"),
                Tuple.Create(0x0040u, Support.Pattern(30, 1)), Tuple.Create(0x0100u, Support.Pattern(8, 2))));
            ProgControlRecord control = Manager.Instance.ProgControl;
            Assert.Equal(0x40u, control.StartProgAddr);
            Assert.Equal(2, control.TotalSegmentNbr);
            Assert.Equal(1, control.CurSegmentNbr);
            Assert.Equal(30, control.CurSegmentTotalSize);
            // 10 bytes are the 2-byte segment count plus the first segment's 4-byte address and
            // 4-byte length, as laid out in the Enhanced conversion test.
            Assert.Equal(10, control.TotalReadSize);
            Manager.Instance.CloseBinaryFileStream();
        }

        [Fact]
        public void G6BootCodeStartsAtTheG6BootAddress()
        {
            Manager manager = Manager.Instance;
            manager.CloseBinaryFileStream();
            manager.HexFilenameAndPath = Support.WriteHex(Path.Combine(Support.TempDir(), "G61_BOOT_V1.00.HEX"), Tuple.Create(0x08000000u, Support.Pattern(64, 1)));
            File.Delete(manager.BinaryFilenameAndPath);
            Assert.True(manager.ConvertAndOpenBinaryFileStream());
            // IsValidBinaryFile is skipped here. A fresh ProgControlRecord is set directly before
            // loading, so the boot address 0x08000000 is checked rather than the G61 app address
            // 0x08004000.
            manager.ProgControl = new ProgControlRecord();

            manager.LoadProgramControl();
            Assert.Equal(0x08000000u, manager.ProgControl.StartProgAddr);
            manager.CloseBinaryFileStream();
        }

        [Fact]
        public void TrueBinaryFileIsUsedAsItIs()
        {
            // The image already has the Standard layout, a big-endian load address 0x01004000
            // followed by data. LoadFirmware must return it unchanged.
            byte[] image = new byte[] { 0x01, 0x00, 0x40, 0x00 }.Concat(Support.Pattern(32, 1)).ToArray();
            string path = Path.Combine(Support.TempDir(), "G5_APP_V1.00.BIN");
            File.WriteAllBytes(path, image);

            Assert.Equal(image, Support.LoadFirmware(path));
            Manager.Instance.CloseBinaryFileStream();
        }

        [Fact]
        public void LoadProgramControlNeedsAnOpenBinary()
        {
            Manager.Instance.CloseBinaryFileStream();

            // With the binary stream closed, LoadProgramControl throws ManagerException.
            Assert.Throws<ManagerException>(() => Manager.Instance.LoadProgramControl());
        }
    }
}
