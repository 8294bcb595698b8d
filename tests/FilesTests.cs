/*
 * Checks the updater's file handling: the named text logs kept under /NandFlash, the ini reader
 * and writer, and the factory configuration file that names the logger model. Log names carry a
 * fresh GUID because loggers are cached by name for the whole run.
 */
using System;
using System.IO;
using FirmwareUpdater.Logging;
using FirmwareUpdater.Utilities;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// The updater log, ini files and the factory configuration file.
    /// </summary>
    public class FilesTests
    {
        public FilesTests()
        {
            Support.Init();
        }

        [Fact]
        public void LogEntriesArePersistedAndReadBack()
        {
            string name = "TestLog" + Guid.NewGuid().ToString("N");
            UpdaterLog log = UpdaterLog.GetLogger(name);
            Assert.Same(log, UpdaterLog.GetLogger(name));
            // Without timestamps each entry is just its text and a CRLF, so the log can be
            // compared exactly.
            log.UseTimestamp = false;
            log.Add("first");
            log.AddError("second");
            Assert.Equal("first\r\n[ERROR] second\r\n", log.Log);

            log.Persist();
            Assert.Equal(log.Log, File.ReadAllText(log.FilenameAndPath));

            UpdaterLog.RemoveLogger(name);
            // The file is deleted with the logger, so the file written next is all a new logger of
            // that name can pick up.
            Assert.False(File.Exists(log.FilenameAndPath), "removing a logger clears its file");
            File.WriteAllText("/NandFlash/" + name + ".txt", "kept\r\n");
            // A fresh logger starts from what is already in /NandFlash/<name>.txt.
            Assert.Equal("kept\r\n", UpdaterLog.GetLogger(name).Log);
        }

        [Fact]
        public void ReverseOrderPutsNewEntriesFirst()
        {
            UpdaterLog log = UpdaterLog.GetLogger("TestLog" + Guid.NewGuid().ToString("N"));
            log.UseTimestamp = false;
            log.ReverseOrder = true;
            log.Add("a");
            log.Add("b");

            // With ReverseOrder each Add goes in front, so "b", added last, is read first.
            Assert.Equal("b\r\na\r\n", log.Log);
        }

        [Fact]
        public void IniValuesRoundTripThroughTheFile()
        {
            string path = Path.Combine(Support.TempDir(), "config.ini");
            var ini = new IniFile(path);
            ini.SetValue("Logger", "Port", "SDI A");
            ini.SetValue("UI", "ShowWelcomePage", true);
            ini.SetValue("UI", "Count", 7);
            ini.SetValue("Logger", "Key", new byte[] { 0x0A, 0xFF });
            ini.Flush();

            // The values reach the file only through Flush, and a second instance reads them back
            // from there.
            var read = new IniFile(path, true);
            Assert.Equal("SDI A", read.GetValue("Logger", "Port", ""));
            Assert.Equal(7, read.GetValue("UI", "Count", 0));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, read.GetValue("Logger", "Key", new byte[0]));
            Assert.Equal("none", read.GetValue("Logger", "Missing", "none"));
        }

        [Fact]
        public void IniIgnoresDuplicateSectionsKeysAndBadLines()
        {
            string path = Path.Combine(Support.TempDir(), "config.ini");
            File.WriteAllText(path, "[A]\r\nx = 1\r\nx=2\r\nnot a pair\r\n=3\r\n[A]\r\ny=4\r\n[B]\r\nz=5\r\n");
            var ini = new IniFile(path);

            // "x = 1" is trimmed and the later x=2 is ignored, so the first value of a key wins.
            Assert.Equal("1", ini.GetValue("A", "x", ""));
            // The second [A] header is ignored along with its y=4, while parsing still reaches [B]
            // past the line without '=' and the one with an empty key.
            Assert.Equal("", ini.GetValue("A", "y", ""));
            Assert.Equal("5", ini.GetValue("B", "z", ""));
            // Typed reads parse the text: "1" gives 1.0, while "5" does not read as true.
            Assert.Equal(1.0, ini.GetValue("A", "x", 9.0));
            Assert.False(ini.GetValue("B", "z", false));
        }

        [Theory]
        [InlineData("QD", "TLM-2", "QD")]
        [InlineData("G5-AirTalk-QD", "G5-AirTalk", "G5-AirTalk-QD")]
        [InlineData("TLM-1", "TLM-1", "TLM-1")]
        [InlineData("Something", "G5-TLM", "G5-TLM")]
        public void FactoryConfigNamesTheLoggerType(string written, string type, string model)
        {
            try
            {
                // The four lines are serial number, manufacture date, model text and radio type.
                File.WriteAllText("/NandFlash/FactoryConfig.txt", "1234\r\nMar/02/2015\r\n" + written + "\r\nRVT2\r\n");
                var config = new FactoryConfigFile();

                Assert.Equal(1234, config.SerialNumber);
                Assert.Equal("Mar/02/2015", config.ManufactureDate);
                // "QD" belongs to TLM-2, an AirTalk QD to G5-AirTalk, TLM-1 stays itself, and
                // unknown text becomes G5-TLM for both type and model.
                Assert.Equal(type, config.LoggerType);
                Assert.Equal(model, config.LoggerModel);
                Assert.Equal("RVT2", config.RadioType);
            }
            finally
            {
                // Deleting the file leaves later tests with the missing-file case.
                File.Delete("/NandFlash/FactoryConfig.txt");
            }
        }

        [Fact]
        public void MissingFactoryConfigMeansAG5TelemetryLogger()
        {
            var config = new FactoryConfigFile();

            Assert.Equal(0, config.SerialNumber);
            // With no file the serial number is 0 and the logger counts as a G5 telemetry logger.
            Assert.Equal("G5-TLM", config.LoggerType);
        }
    }
}
