/*
 * Carries the run's settings from config.ini and its results between the wizard pages. The Logger
 * section names the device type, the port (for example "SDI A" or "COM2"; the port classes open
 * its last word), the model and the firmware file; the UI section switches the welcome page and
 * the advice to restart the datalogger.
 */
using System;
using FirmwareUpdater.Utilities;
using UpdaterUI.Utilities;

namespace UpdaterUI
{
    public class Context
    {
        public DeviceType Device { get; set; }
        public string Port { get; set; }
        public string PortName { get; set; }
        public string Model { get; set; }
        public string HexFilename { get; set; }
        public bool ShowWelcomePage { get; set; }
        public bool RestartDatalogger { get; set; }

        /// <summary>
        /// The outcome shown on the last page.
        /// </summary>
        public string Message { get; set; }
        public string Notes { get; set; }

        public static Context LoadConfig()
        {
            var context = new Context();
            context.Device = (DeviceType)Enum.Parse(typeof(DeviceType), Load(IniFileConst.LoggerSectionName, IniFileConst.DeviceTag), true);
            context.Port = Load(IniFileConst.LoggerSectionName, IniFileConst.PortTag);
            context.PortName = context.Port.Substring(context.Port.LastIndexOf(' ') + 1);
            context.Model = Load(IniFileConst.LoggerSectionName, IniFileConst.ModelTag);
            context.HexFilename = Load(IniFileConst.LoggerSectionName, IniFileConst.HexFilenameTag);
            context.ShowWelcomePage = Load(IniFileConst.UISectionName, IniFileConst.ShowWelcomePageTag).StrToBool(false);
            context.RestartDatalogger = Load(IniFileConst.UISectionName, IniFileConst.RestartDataloggerTag).StrToBool(false);
            context.Message = string.Empty;
            context.Notes = string.Empty;
            return context;
        }

        private static string Load(string section, string tag)
        {
            string value = string.Empty;
            IniFileUtils.LoadConfigIni(section, tag, ref value);
            return value;
        }
    }
}
