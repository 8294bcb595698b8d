/*
 * Holds the file name, section names and key names for the updater's ini configuration. The UI
 * section holds the welcome page and datalogger restart switches, and the Logger section holds the
 * SDI device name, port, model and hex file.
 */
namespace UpdaterUI.Utilities
{
    /// <summary>
    /// Possible properties in Updater ini file.
    /// </summary>
    public class IniFileConst
    {
        /// <summary>
        /// config.ini - Default name of Updater config ini file
        /// </summary>
        public const string ConfigIniFilename = "config.ini";
        /// <summary>
        /// UI - Updater section name of user interface properties
        /// </summary>
        public const string UISectionName = "UI";
        public const string ShowWelcomePageTag = "ShowWelcomePage";
        public const string RestartDataloggerTag = "RestartDatalogger"; // whether to suggest to restart datalogger or not
        /// <summary>
        /// Logger - Updater section name of SDI device properties
        /// </summary>
        public const string LoggerSectionName = "Logger";
        /// <summary>
        /// Device - SDI device name tag
        /// </summary>
        public const string DeviceTag = "Device";
        /// <summary>
        /// Port - SDI device port tag
        /// </summary>
        public const string PortTag = "Port";
        /// <summary>
        /// Model - SDI device model tag
        /// </summary>
        public const string ModelTag = "Model";
        /// <summary>
        /// Hex Filename - SDI update hex file tag
        /// </summary>
        public const string HexFilenameTag = "Hex Filename";
        
        /// <summary>
        /// Only constants are held here, so no instance is needed to use them.
        /// </summary>
        public IniFileConst()
        {
        }
    }
}
