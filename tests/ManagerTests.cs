using System.IO;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareUpdater.Tests
{
    public class ManagerTests
    {
        [Theory]
        [InlineData("G5_APP_V1.20.HEX", DeviceType.GOES, ModelType.G5, "V1.20")]
        [InlineData("RVT2_APP_V2.1.A79", DeviceType.AirTalk, ModelType.AirTalk, "V2.1")]
        [InlineData("SDIAM_APP_V3.05.HEX", DeviceType.SDI, ModelType.SDIAM, "V3.05")]
        [InlineData("UBICOM_APP_V1.0.BIN", DeviceType.Ubicom, ModelType.Ubicom, "V1.0")]
        public void FirmwareFileNameSelectsDeviceModelAndVersion(string name, DeviceType device, ModelType model, string version)
        {
            Manager.Instance.HexFilenameAndPath = Path.Combine(Path.GetTempPath(), name);

            Assert.True(Manager.Instance.IsHexFilenameAndPathValid);
            Assert.Equal(device, Manager.Instance.SelectedDeviceType);
            Assert.Equal(model, Manager.Instance.SelectedModelType);
            Assert.Equal(FirmwareType.App, Manager.Instance.Code);
            Assert.Equal(version, Manager.Instance.ToFirmwareVersion);
        }
    }
}
