/*
 * Installs and loads a driver DLL: Load first copies the DLL from its source folder to the Windows
 * copy path, overwriting any old file, then writes the driver's load settings into a LocalMachine
 * registry key, and only then asks the base loader for a handle. The handle is kept in
 * DriverHandle until Unload clears it. Install and Register wrap their failures in
 * SCXDriverException, which derives from Exception rather than AbstractDriverException, so Load
 * lets it reach the caller.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace UpdaterUI.Driver
{
    public class SCXDriver : AbstractDriver
    {
        private const string NandFlashDir = @"\NandFlash";
        private const string SDIDriverDLL = @"SCX_DRIVER.dll";

        private const string SDIDriverPrefix = @"SCX";
        private const string DEVLOAD_DLLNAME_VALNAME = @"Dll";
        private const string DEVLOAD_PREFIX_VALNAME = @"Prefix";
        private const string DEVLOAD_ORDER_VALNAME = @"Order";
        private const string DEVLOAD_INDEX_VALNAME = @"Index";
        private const string DEVLOAD_PORTINDEX_VALNAME = @"PortIndex";
        private const string DEVLOAD_TXBUFFSIZE_VALNAME = @"TxBufferSize";

		/// <summary>
		/// Holds the handle from the base Load; zero before loading and after a successful Unload.
		/// </summary>
		IntPtr	mDriverHandle;

        /// <summary>
        /// Uses the NandFlash folder and SCX_DRIVER.dll, both with the SCX prefix.
        /// </summary>
        public SCXDriver() : base(NandFlashDir, SDIDriverDLL, SDIDriverPrefix)
        {
            // default constructor
            this.DriverHandle = IntPtr.Zero; 

        }

        public SCXDriver(String driverPath, String driverFilename)
            : base(driverPath, driverFilename, SDIDriverPrefix)
        {
            this.DriverHandle = IntPtr.Zero; 
        }

        public IntPtr DriverHandle
        {
            get { return this.mDriverHandle; }
            private set { this.mDriverHandle = value; }
        }

        /// <summary>
        /// Installs again on every call, so the DLL and registry values are refreshed each time.
        /// Returns true only for a nonzero handle.
        /// </summary>
        public bool Load()
        {
            try
            {
                Install();
                DriverHandle = base.Load();
                return (DriverHandle != System.IntPtr.Zero);
            }
            catch (AbstractDriverException)
            {
                return false;
            }
        }

        public bool Unload()
        {
            try
            {
                // If the base Unload throws, the next line is skipped, so the old handle stays set
                // while false is returned.
                bool returnValue = base.Unload();
                DriverHandle = IntPtr.Zero;
                return returnValue;
            }
            catch (AbstractDriverException)
            {
                return false;
            }
        }

        /// <summary>
        /// The copy must finish before Register runs, so the registry never names a DLL that failed
        /// to copy.
        /// </summary>
        protected override void Install()
        {
            try
            {
                // Copy the .dll to \\Windows (Overwrite if exists)
                File.Copy(DriverFilenameAndPath, WindowsDriverFilenameAndPath, true);
                Register();
            }
            catch (SCXDriverException)
            {
                // Rethrown unchanged so an error already wrapped by Register is not wrapped twice.
                throw;
            }
            catch (Exception e)
            {
                throw new SCXDriverException(e);
            }
        }

		/// <summary>
		/// Writes the Dll name and Prefix strings, plus Order 42, Index 1, PortIndex 0 and
		/// TxBufferSize 128 as integers. The key is closed in the finally block even when a write
		/// fails.
		/// </summary>
		private void Register()
		{
			RegistryKey regKey = null;
			try
			{
				// The subkey will be opened if it already exists, to update it.
				// Or a new subkey will be created if it does not exist.
				regKey = Registry.LocalMachine.OpenSubKey(BuiltInKeyRegistryPath, true) ??
						 Registry.LocalMachine.CreateSubKey(BuiltInKeyRegistryPath);

				if (regKey != null)
				{
					regKey.SetValue(DEVLOAD_DLLNAME_VALNAME, DriverName);
					regKey.SetValue(DEVLOAD_PREFIX_VALNAME, Prefix);
					regKey.SetValue(DEVLOAD_ORDER_VALNAME, 42);
					regKey.SetValue(DEVLOAD_INDEX_VALNAME, 1);
					regKey.SetValue(DEVLOAD_PORTINDEX_VALNAME, (int)0);
					regKey.SetValue(DEVLOAD_TXBUFFSIZE_VALNAME, 128);
					regKey.Flush();
				}
			}
			catch (Exception e)
			{
				throw new SCXDriverException(e);
			}
			finally
			{
				if (regKey != null)
					regKey.Close();
			}
		}
	}

    /// <summary>
    /// Message is always "SCXDriverException"; the real cause is kept in InnerException.
    /// </summary>
    public class SCXDriverException : Exception
    {
        public string ErrorMessage
        {
            get
            {
                return this.Message;
            }
        }

        public SCXDriverException(Exception e)
            : base("SCXDriverException", e) { }
    }
}
