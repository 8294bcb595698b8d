/*
 * Drives the firmware-update wizard and its helpers under test. Each test writes a config.ini
 * beside the updater assembly, loads it with Context.LoadConfig, then opens a CreateWizard and
 * presses its buttons while pumping messages until a page or disposal appears. Checks are made
 * against the visible text of the whole control tree. The upload result code lives on the Manager
 * singleton, so every test resets it first. The remaining facts reach Program, the registry-backed
 * driver and the file utilities directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FirmwareUpdater.Utilities;
using Microsoft.Win32;
using UpdaterUI;
using UpdaterUI.Driver;
using UpdaterUI.Forms;
using UpdaterUI.Utilities;
using Wizard;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// DeviceFirmwareUpdater's wizard under Xvfb, through CreateWizard and the real pages.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// Fresh temporary directory per test instance, holding the hex files and scratch files the
        /// test creates.
        /// </summary>
        private readonly string _dir;

        public WizardTests()
        {
            Support.Init();
            _dir = Support.TempDir();
            // The Manager singleton outlives each test, so a result left by an earlier upload
            // would otherwise leak into the next wizard run.
            FirmwareUpdater.Firmware.Manager.Instance.UploadResultCode = UploadResultCode.None;
        }

        private string Hex(string name, uint address)
        {
            // Writes one 300-byte pattern block at the given load address and returns the written
            // path, which tests pass on as the configured hex filename.
            return Support.WriteHex(Path.Combine(_dir, name), Tuple.Create(address, Support.Pattern(300, 1)));
        }

        /// <summary>
        /// Writes config.ini beside DeviceFirmwareUpdater.exe and loads it as Program.Main does.
        /// </summary>
        private static Context Config(string device, string port, string model, string hex, bool welcome, bool restart = false)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(Context).Assembly.Location), IniFileConst.ConfigIniFilename);
            // The booleans are concatenated through bool.ToString, so the file holds "True" or
            // "False".
            File.WriteAllText(path, "[UI]\r\nShowWelcomePage=" + welcome + "\r\nRestartDatalogger=" + restart +
                "\r\n\r\n[Logger]\r\nDevice=" + device + "\r\nPort=" + port + "\r\nModel=" + model + "\r\nHex Filename=" + hex + "\r\n");
            return Context.LoadConfig();
        }

        private static CreateWizard Open(Context context)
        {
            var wizard = new CreateWizard(context);
            wizard.Show();
            // Waits up to 5000 ms for the first page; the wizard is returned even if that wait
            // runs out, and the next assertion on ActivePage then fails.
            Support.PumpUntil(() => wizard.ActivePage != null, 5000);
            return wizard;
        }

        private static string Texts(Control control)
        {
            // Recurses through child controls but skips hidden ones, so text on inactive pages
            // cannot satisfy an Assert.Contains.
            return control.Text + "\n" + string.Join("\n", control.Controls.Cast<Control>().Where(c => c.Visible).Select(Texts));
        }

        [Fact]
        public void LoadConfigReadsTheLoggerAndUISections()
        {
            // Lowercase "sdi" still yields DeviceType.SDI, and "SDI B" yields the port name "B".
            Context context = Config("sdi", "SDI B", "SDIAM", "/NandFlash/FW/SDIAM_APP_V1.00.HEX", true, true);

            Assert.Equal(DeviceType.SDI, context.Device);
            Assert.Equal("SDI B", context.Port);
            Assert.Equal("B", context.PortName);
            Assert.Equal("SDIAM", context.Model);
            Assert.Equal("/NandFlash/FW/SDIAM_APP_V1.00.HEX", context.HexFilename);
            Assert.True(context.ShowWelcomePage);
            Assert.True(context.RestartDatalogger);
        }

        [Fact]
        public void SdiWizardShowsWelcomeFirmwareAndWarningAndFinishCancels()
        {
            Context context = Config("SDI", "SDI A", "SDIAM", Hex("SDIAM_APP_V1.00.HEX", 0x100), true);
            CreateWizard wizard = Open(context);

            Assert.IsType<WelcomePage>(wizard.ActivePage);
            Assert.Contains("The SDIAM on port SDI A will be updated.", Texts(wizard));
            wizard.PressButton(WizardButtons.Next);
            Assert.IsType<FirmwarePage>(wizard.ActivePage);
            wizard.PressButton(WizardButtons.Next);
            Assert.IsType<DeviceWarningPage>(wizard.ActivePage);
            Assert.Contains("from SDI A port", Texts(wizard));

            // Finish on the warning page leads to the cancelled LastPage and does not start an
            // upload; a second Finish then closes and disposes the wizard.
            wizard.PressButton(WizardButtons.Finish);
            Assert.IsType<LastPage>(wizard.ActivePage);
            Assert.Contains("Firmware update cancelled!", Texts(wizard));
            Assert.Contains("Firmware update has been cancelled by the user.", Texts(wizard));
            wizard.PressButton(WizardButtons.Finish);
            Assert.True(Support.PumpUntil(() => wizard.IsDisposed, 5000));
        }

        [Fact]
        public void FirmwarePageRefusesABadlyNamedFileAndTakesAGoodOne()
        {
            // With the welcome page off, the wizard opens on FirmwarePage. FIRMWARE.HEX exists but
            // has the wrong name form.
            Context context = Config("SDI", "SDI A", "SDIAM", Hex("FIRMWARE.HEX", 0x100), false);
            CreateWizard wizard = Open(context);
            Assert.IsType<FirmwarePage>(wizard.ActivePage);

            wizard.PressButton(WizardButtons.Next);
            Assert.IsType<FirmwarePage>(wizard.ActivePage);
            Assert.Contains(FirmwarePage.BadFilename, Texts(wizard));

            // The page reads Context.HexFilename on each Next, so changing the field redirects it.
            // The file does not exist yet, so the page stays put with FileNotFound.
            context.HexFilename = Path.Combine(_dir, "SDIAM_APP_V1.01.HEX");
            wizard.PressButton(WizardButtons.Next);
            Assert.IsType<FirmwarePage>(wizard.ActivePage);
            Assert.Contains(FirmwarePage.FileNotFound, Texts(wizard));

            // Creating the file lets the same Next pass on to the warning page.
            Hex("SDIAM_APP_V1.01.HEX", 0x100);
            wizard.PressButton(WizardButtons.Next);
            Assert.IsType<DeviceWarningPage>(wizard.ActivePage);
            wizard.Close();
        }

        [Fact]
        public void G5WizardSkipsTheWarningAndTheLastPageShowsTheUploadResult()
        {
            Context context = Config("GOES", "/dev/ttyUSB_missing", "G5", Hex("G5_APP_V1.00.HEX", 0x01004000), false, true);
            CreateWizard wizard = Open(context);
            bool warningShown = false, monitorShown = false;
            // Only a non-cancelled activation counts as shown, so a page that refuses its
            // SetActive is treated as skipped; Pages[2] is the warning page and Pages[3] the
            // monitor page.
            wizard.Pages[2].SetActive += (s, e) => warningShown |= !e.Cancel;
            wizard.Pages[3].SetActive += (s, e) => monitorShown = true;

            wizard.PressButton(WizardButtons.Next);
            // The port does not exist, so the upload fails. The 20000 ms budget covers the monitor
            // page running and the wizard reaching LastPage.
            Assert.True(Support.PumpUntil(() => wizard.ActivePage is LastPage, 20000));
            Assert.False(warningShown);
            Assert.True(monitorShown);
            string texts = Texts(wizard);
            Assert.Contains("Failed to update the G5 to V1.00.", texts);
            Assert.Contains("Firmware update failed!", texts);
            Assert.Contains(LastPage.RestartAdvice, texts);
            wizard.Close();
        }

        [Fact]
        public void IdleTimeoutClosesTheWizard()
        {
            CreateWizard wizard = Open(Config("GOES", "COM2", "G5", Hex("G5_APP_V1.00.HEX", 0x01004000), true));

            // Raising the idle timeout directly must be enough to close the wizard, even while it
            // sits on the welcome page.
            IdleDetection.Instance.NotifyTimeout();

            Assert.True(Support.PumpUntil(() => wizard.IsDisposed, 5000));
        }

        [Fact]
        public void NextAvailableFilenameNumbersTakenNames()
        {
            // Found by type name and invoked with a null target as a static method; the second
            // argument is the suffix format placed before the extension.
            MethodInfo next = typeof(Context).Assembly.GetType("UpdaterUI.Program").GetMethod("NextAvailableFilename");
            Func<string, string> call = name => (string)next.Invoke(null, new object[] { name, "({0})" });
            string log = Path.Combine(_dir, "update.log");

            Assert.Equal(log, call(log));
            File.WriteAllText(log, "");
            // Once update.log exists, "({0})" numbered 1 is inserted before the extension.
            Assert.Equal(Path.Combine(_dir, "update(1).log"), call(log));
            foreach (int i in new[] { 1, 2, 3, 4, 5 })
                File.WriteAllText(Path.Combine(_dir, "update(" + i + ").log"), "");
            // With update(1) to update(5) taken, the search goes on to 6.
            Assert.Equal(Path.Combine(_dir, "update(6).log"), call(log));
            // A name without an extension raises AppUtilsException, which reflection wraps in
            // TargetInvocationException.
            Assert.Equal("AppUtilsException", Assert.Throws<TargetInvocationException>(() => call(Path.Combine(_dir, "update"))).InnerException.GetType().Name);
        }

        [Fact]
        public void UnloadDeactivatesTheDriverFoundAmongTheActiveOnes()
        {
            // The GUID in "N" format is 32 hex digits without hyphens, so the temporary entry
            // under Drivers\Active gets a unique name.
            string active = @"Drivers\Active\" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(active))
            {
                // Key points at the SCX built-in driver entry that Unload looks for among the
                // active entries; Hnd supplies the handle value.
                key.SetValue("Key", @"Drivers\BuiltIn\SCX");
                key.SetValue("Hnd", 1);
            }
            try
            {
                Assert.True(new SCXDriver().Unload());
            }
            finally
            {
                // The temporary key is removed even when Unload throws or the assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(active);
            }
        }

        [Fact]
        public void FileUtilitiesWriteRepeatedBytesAndCopyAndCompareWholeFiles()
        {
            string filled = Path.Combine(_dir, "filled.bin");
            using (FileStream file = File.Create(filled))
                FileUtilities.FileWrite(file, 0xFF, 3);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, File.ReadAllBytes(filled));

            string other = Path.Combine(_dir, "other.bin");
            File.WriteAllBytes(other, new byte[] { 0xFF, 0x00, 0xFF });
            // The files differ only in the middle byte, so the compare must cover the whole
            // content.
            Assert.False(FileUtilities.FileCompare(filled, other));

            Directory.CreateDirectory(Path.Combine(_dir, "from"));
            File.WriteAllText(Path.Combine(_dir, "from", "README"), "notes");
            DirectoryUtilities.CopyDirectory(Path.Combine(_dir, "from"), Path.Combine(_dir, "to"));
            Assert.Equal("notes", File.ReadAllText(Path.Combine(_dir, "to", "README")));
        }
    }
}
