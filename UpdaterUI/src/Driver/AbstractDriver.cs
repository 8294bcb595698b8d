/*
 * Base for classes that load and unload a Windows CE stream driver through the device manager in
 * coredll.dll. The constructor checks its three arguments and derives the driver file paths and
 * the BuiltIn registry key from them, while subclasses supply Install. Load passes that BuiltIn
 * key to ActivateDeviceEx and returns the handle. Unload searches the Drivers\Active subkeys for
 * the entry whose Key value equals the same path and passes its Hnd value to DeactivateDevice. Any
 * failure in either method reaches the caller as an AbstractDriverException that wraps the
 * original error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace UpdaterUI.Driver
{
    public abstract class AbstractDriver
    {
        private string builtInKeyRegistryPath;
        private string prefix;
        private string driverPath;
        private string driverName;
        private string driverFilenameAndPath;
        private string windowsDriverFilenameAndPath;
        private const string WindowsDir = "\\Windows";

        #region Service Constants
        // Registry Subkeys, Value names and DWORD values
        private const string DevloadActiveKey = @"Drivers\Active";
        private const string DevloadBuiltInKey = @"Drivers\BuiltIn";
        /// <summary>
        /// Value under each Active subkey holding the BuiltIn path of the loaded driver; Unload
        /// compares it with BuiltInKeyRegistryPath.
        /// </summary>
        private const string DevloadDevkeyValname = "Key";
        /// <summary>
        /// Value under the same Active subkey holding the device handle that Unload passes to
        /// DeactivateDevice.
        /// </summary>
        private const string DevloadHandleValname = "Hnd";
        #endregion Service Constants
        #region Methods
        /// <summary>
        /// Sets up the paths and the registry key used to load and unload a driver.
        /// </summary>
        /// <param name="driverPath">directory where driver exists, needn't end with '\'</param>
        /// <param name="driverName">driver name, <i>required.</i></param>
        /// <param name="prefix">CF subsystem the driver works on</param>
        protected AbstractDriver(string driverPath, string driverName, string prefix)
        {
            // Empty strings are rejected like nulls, both with ArgumentNullException, so every
            // path derived below is built from non-empty parts.
            if(string.IsNullOrEmpty(driverPath)) {
                throw new ArgumentNullException("driverPath");
            }
            if(string.IsNullOrEmpty(driverName)) {
                throw new ArgumentNullException("driverName");
            }
            if(string.IsNullOrEmpty(prefix)) {
                throw new ArgumentNullException("prefix");
            }
            this.Prefix = prefix;
            this.DriverPath = driverPath;
            this.DriverName = driverName;
            this.DriverFilenameAndPath = driverPath + @"\" + driverName;
            this.WindowsDriverFilenameAndPath = @"\Windows\" + driverName;
            // Example: prefix "SDM" gives Drivers\BuiltIn\SDM, the key Load activates and Unload
            // looks for among the active drivers.
            this.BuiltInKeyRegistryPath = @"Drivers\BuiltIn\" + Prefix;
        }

        /// <summary>
        /// Derived classes implement the installation step; nothing in this class calls it.
        /// </summary>
        protected abstract void Install();

        // Implementation of ActivateDeviceEx
        /// <summary>
        /// Loads a device driver from the registry. Device drivers for streaming interface devices require 
        /// parameters, or context information, from the registry to function correctly. The ActivateDeviceEx 
        /// function obtains these parameters from the registry and loads the specified device driver. 
        /// For more information, see the Using Device Context and Registry Keys for Streaming Device Drivers topic.
        /// </summary>
        /// <param name="lpszDevKey">Points to a null-terminated string that specifies the registry path of the 
        /// subkey of the HKEY_LOCAL_MACHINE\Drivers\BuiltIn registry key for the specified device driver. 
        /// The length of this string must not be greater than 255 characters.</param>
        /// <param name="lpRegEnts">Points to an array of REGINI structures. Each structure describes a value 
        /// added to a device driver's registry key. This parameter can be NULL, in which no registry values 
        /// are written.</param>
        /// <param name="cRegEnts">Is the number of REGINI structures in the array described by lpRegEnts. 
        /// If the lpRegEnts parameter is NULL this parameter is ignored.</param>
        /// <param name="lpvParam">Is reserved. It must be set to NULL.</param>
        /// <returns>Returns a DLL handle to the driver.</returns>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr ActivateDeviceEx (
							    string lpszDevKey,
							    IntPtr lpRegEnts,
							    uint cRegEnts,
							    IntPtr lpvParam);
		
	    // Implementation of DeactivateDevice
        /// <summary>
        /// Unloads a device driver. Pass the appropriate handle from the Registry to this function. 
        /// For more information, see the Using Device Context and Registry Keys for Streaming Device Drivers topic.
        /// </summary>
        /// <param name="hDevice">Handle to the device drive</param>
        /// <returns>TRUE indicates success; FALSE indicates failureIf the function fails, call GetLastError for extended error information.</returns>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool DeactivateDevice (
		                            IntPtr hDevice);


        /// <summary>
        /// Set once by the constructor; Load passes it to ActivateDeviceEx and Unload compares it
        /// with each active driver's Key value.
        /// </summary>
        protected string BuiltInKeyRegistryPath
        {
            get { return builtInKeyRegistryPath; }
            private set { this.builtInKeyRegistryPath = value; }
        }

        protected string Prefix
        {
            get { return this.prefix; }
            private set { this.prefix = value; }
        }

        protected string DriverPath
        {
            get { return this.driverPath; }
            private set { this.driverPath = value; }
        }

        protected string DriverName
        {
            get { return this.driverName; }
            private set { this.driverName = value; }
        }

        /// <summary>
        /// The only public path; the other path properties are visible to derived classes only.
        /// </summary>
        public string DriverFilenameAndPath
        {
            get { return this.driverFilenameAndPath; }
            private set { this.driverFilenameAndPath = value; }
        }

        protected string WindowsDriverFilenameAndPath
        {
            get { return this.windowsDriverFilenameAndPath; }
            private set { this.windowsDriverFilenameAndPath = value; }
        }
        /// <summary>
        /// Calls driver with ActivateDeviceEx - Loads a named device driver. 
        /// </summary>
	    protected IntPtr Load()
	    {
            try {                
                IntPtr hDevice;			  // Handle to device

                // No REGINI entries are passed, so the driver loads with only what its BuiltIn key
                // already holds in the registry.
                hDevice = ActivateDeviceEx(
                                    BuiltInKeyRegistryPath,
                                    IntPtr.Zero,
                                    0,
                                    IntPtr.Zero);
                // A zero handle signals failure; the error code is read at once, before any other
                // call can replace it.
                if (IntPtr.Zero == hDevice) {
                    int err = Win32M.GetLastError();
                    string msg = "Failed to load driver '" + DriverName + "' - ActivateDeviceEx failed: " + err;
                    throw new Win32Exception(err, msg);
                }
                return hDevice;
            } catch(AbstractDriverException) {
                throw;
            } catch(Exception e) {
                throw new AbstractDriverException(e);
            }
	    }
	    // Calls driver with DeactivateDevice - Unloads a named device driver. 
	    protected bool Unload()
	    {
            RegistryKey activeKey = null;
            try {
                // Opens HKLM\Drivers\Active for reading; if the key is missing no loaded driver
                // can be found, so false is returned.
                activeKey = Registry.LocalMachine.OpenSubKey(DevloadActiveKey);
                if(activeKey == null) {
                    return false;
                }
                string[] subnames = activeKey.GetSubKeyNames();
                // Each subkey describes one loaded driver; the first whose Key matches this driver
                // is unloaded and the search stops.
                foreach(string subname in subnames) {
                    RegistryKey key = null;
                    // The inner finally closes each subkey whether it matches, is skipped or
                    // throws.
                    try {
                        key = activeKey.OpenSubKey(subname);
                        if (key == null) {
                            continue;
                        }
                        // A missing Key value gives null, which never equals the non-null BuiltIn
                        // path; a non-string value makes the cast throw, and the outer catch wraps
                        // that.
                        string entry = (string)key.GetValue(DevloadDevkeyValname);
                        if(entry == BuiltInKeyRegistryPath) {
                            // The Hnd value is a DWORD, which the registry hands back as a boxed
                            // int; it is converted to IntPtr, the handle form DeactivateDevice takes.
                            int hDevice = (int)key.GetValue(DevloadHandleValname);
                            if(!DeactivateDevice((IntPtr)hDevice)) {
                                int err = Win32M.GetLastError();
                                string msg = "Failed to unload driver '" + DriverName + "' - DeactivateDevice failed: " + err;
                                throw new Win32Exception(err, msg);
                            }
                            // True only after a matching entry was deactivated; the false below
                            // means no active entry carried this driver's key.
                            return true;
                        }
                    } finally {
                        if(key != null) {
                            key.Close();
                        }
                    }
                }
                return false;
            } catch(AbstractDriverException) {
                throw;
            } catch(Exception e) {
                throw new AbstractDriverException(e);
            } finally {
                // Runs on every exit, including the early false return and the wrapped exceptions.
                if(activeKey != null) {
                    activeKey.Close();
                }
            }
	    }
	    #endregion Methods	   
    }
    /// <summary>
    /// Represents errors that are specific to C# driver activation
    /// </summary>
    public class AbstractDriverException : Exception
    {
        /// <summary>
        /// Returns the fixed text "AbstractDriverException" given to the base constructor; the
        /// original error stays in InnerException.
        /// </summary>
        public string ErrorMessage
        {
        get {
            return base.Message;
        }
        }
	    public AbstractDriverException(Exception e) : base("AbstractDriverException", e)
	    {
	    }
    }
}
