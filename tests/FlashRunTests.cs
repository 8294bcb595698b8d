/*
 * Starts FlashRun.exe under mono on a made-up media folder and checks the files it leaves and the
 * programs it launches. A copy of AutoRun.exe stands in both for the updater and for AutoRun
 * itself, and the tests expect AutoRun.log in the temp folder to hold one line per launch, in
 * launch order. The extern alias lets the last test call FlashRun's own file helpers directly.
 */
extern alias FlashRunExe;

using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using FlashRunFiles = FlashRunExe::UpdaterUI.Utilities.FileUtilities;

namespace FirmwareUpdater.Tests
{
    public class FlashRunTests
    {
        public FlashRunTests()
        {
            Support.Init();
        }

        private static string[] Record()
        {
            string log = Path.Combine(Path.GetTempPath(), "AutoRun.log");
            // A missing log means nothing has launched yet; the empty array keeps the polling
            // waiting.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        /// <summary>
        /// FlashRun on a media folder like the device's: the firmware goes to \NandFlash\FW, the
        /// updater runs from \Program Files and is removed again, and AutoRun is restarted.
        /// </summary>
        [Fact]
        public void FlashRunInstallsRunsCleansUpAndRestartsAutoRun()
        {
            string here = Path.GetDirectoryName(typeof(FlashRunTests).Assembly.Location);
            string media = Support.TempDir();
            string updater = Path.Combine(media, "DeviceFirmwareUpdater");
            Directory.CreateDirectory(Path.Combine(updater, "FW"));
            File.Copy(Path.Combine(here, "FlashRun.exe"), Path.Combine(media, "FlashRun.exe"));
            File.Copy(Path.Combine(here, "AutoRun.exe"), Path.Combine(updater, "DeviceFirmwareUpdater.exe"));
            File.WriteAllText(Path.Combine(updater, "FW", "G5_APP_V9.99.HEX"), "firmware");
            File.WriteAllText(Path.Combine(updater, "FW", "README"), "notes");
            // This is the AutoRun that FlashRun has to restart; overwriting lets a copy left by an
            // earlier test stay in place.
            File.Copy(Path.Combine(here, "AutoRun.exe"), "/NandFlash/AutoRun.exe", true);
            // Clearing the log makes its line count start from zero for this run.
            File.Delete(Path.Combine(Path.GetTempPath(), "AutoRun.log"));

            using (Process flashRun = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(media, "FlashRun.exe") + "\"") { UseShellExecute = false }))
            {
                // FlashRun has a minute to exit; programs it started may still be writing
                // afterwards, so the log is polled below.
                Assert.True(flashRun.WaitForExit(60000));
            }

            // Two lines are expected, the updater first and AutoRun second; on timeout the message
            // shows what was recorded.
            Assert.True(Support.PumpUntil(() => Record().Length == 2, 20000), string.Join("\n", Record()));
            Assert.Contains("DeviceFirmwareUpdater.exe", Record()[0]);
            Assert.EndsWith("AutoRun.exe /noflashrun", Record()[1]);
            // Both files in the media's FW folder, HEX or not, are copied to /NandFlash/FW.
            Assert.Equal("firmware", File.ReadAllText("/NandFlash/FW/G5_APP_V9.99.HEX"));
            Assert.Equal("notes", File.ReadAllText("/NandFlash/FW/README"));
            // The updater's copy under /Program Files is gone again after it ran.
            Assert.False(Directory.Exists("/Program Files/DeviceFirmwareUpdater"));
        }

        [Fact]
        public void FlashRunWithoutUpdaterFolderOnlyRestartsAutoRun()
        {
            string here = Path.GetDirectoryName(typeof(FlashRunTests).Assembly.Location);
            string media = Support.TempDir();
            File.Copy(Path.Combine(here, "FlashRun.exe"), Path.Combine(media, "FlashRun.exe"));
            File.Copy(Path.Combine(here, "AutoRun.exe"), "/NandFlash/AutoRun.exe", true);
            File.Delete(Path.Combine(Path.GetTempPath(), "AutoRun.log"));

            using (Process flashRun = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(media, "FlashRun.exe") + "\"") { UseShellExecute = false }))
            {
                Assert.True(flashRun.WaitForExit(60000));
            }

            // Without a DeviceFirmwareUpdater folder on the media the only launch is AutoRun's
            // restart.
            Assert.True(Support.PumpUntil(() => Record().Length == 1, 20000));
            Assert.EndsWith("AutoRun.exe /noflashrun", Record().Single());
        }

        [Fact]
        public void FlashRunFileUtilitiesWriteRepeatedBytesAndCompareContents()
        {
            string dir = Support.TempDir();
            string filled = Path.Combine(dir, "filled.bin");
            using (FileStream file = File.Create(filled))
                FlashRunFiles.FileWrite(file, 0xFF, 3);
            // FileWrite repeats the byte for the given count: three bytes of 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, File.ReadAllBytes(filled));

            string other = Path.Combine(dir, "other.bin");
            File.WriteAllBytes(other, new byte[] { 0xFF, 0x00, 0xFF });
            // Same length but the middle byte differs, so the comparison fails.
            Assert.False(FlashRunFiles.FileCompare(filled, other));
        }
    }
}
