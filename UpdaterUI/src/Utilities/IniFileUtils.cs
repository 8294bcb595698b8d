/*
 * Saves and loads single values in config.ini, next to the executing assembly, through IniFile.
 * Each call opens the file anew.
 */
using System.IO;
using System.Reflection;
using FirmwareUpdater.Utilities;

namespace UpdaterUI.Utilities
{
    public static class IniFileUtils
    {
        public static void SaveConfigIni(string section, string tag, string value)
        {
            var sCodeBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (sCodeBase != null)
            {
                var sFilePath = Path.Combine(sCodeBase, "config.ini");
                var config = new IniFile(sFilePath);
                config.SetValue(section, tag, value);
                // Flush writes the change to disk immediately, so each save is written on its own.
                config.Flush();
            }
        }

        public static void LoadConfigIni(string section, string tag, ref string value)
        {
            var sCodeBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (sCodeBase != null)
            {
                var sFilePath = Path.Combine(sCodeBase, "config.ini");
                var config = new IniFile(sFilePath);

                // A missing tag gives an empty string. If the directory is null, value keeps what
                // the caller passed in.
                value = config.GetValue(section, tag, "");
            }
        }
    }
}
