/*
 * Installs and runs the firmware updater from the folder that holds this executable. It replaces
 * \NandFlash\FW with the updater's FW subfolder and replaces \Program Files\DeviceFirmwareUpdater
 * with the updater folder. It then removes the second FW copy there, starts the updater and waits
 * for it to exit. Whatever happens, the finally block removes the installed updater folder and
 * starts \NandFlash\AutoRun.exe. Every exception is swallowed, so Main never reports a failure.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;

using UpdaterUI.Utilities;

namespace FlashRun
{
    class Program
    {
        private const string NandFlashDir = @"\NandFlash";
        private const string ProgramFilesDir = @"\Program Files";
        private const string AutoRunFilenameAndPath = @"\NandFlash\AutoRun.exe";
        private const string DestinationUpdaterDir = @"\Program Files\DeviceFirmwareUpdater";
        private const string DestinationFirmwareDir = @"\NandFlash\FW";
        private const string UpdaterFilenameAndPath = @"\Program Files\DeviceFirmwareUpdater\DeviceFirmwareUpdater.exe";

        static void Main()
        {
            try
            {
                // Both source folders are looked up beside this executable: an executable in
                // \Storage Card gives \Storage Card\DeviceFirmwareUpdater.
                string applicationDir =
                    Path.GetDirectoryName(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);

                string sourceUpdaterDir = applicationDir + @"\DeviceFirmwareUpdater";
                if (!Directory.Exists(sourceUpdaterDir))
                {
                    throw new Exception(String.Format("Application path '{0}' does not exist!", sourceUpdaterDir));
                }

                string imageFirmwareDir = sourceUpdaterDir + @"\FW";
                if (!Directory.Exists(imageFirmwareDir))
                {
                    throw new Exception(String.Format("Firmware path '{0}' does not exist!", imageFirmwareDir));
                }

                // Deleting first matters because CopyDirectory only overwrites and adds files, so
                // stale files from an earlier run would otherwise stay.
                DirectoryUtilities.DeleteDirectory(DestinationFirmwareDir);
                DirectoryUtilities.CopyDirectory(imageFirmwareDir, DestinationFirmwareDir);

                DirectoryUtilities.DeleteDirectory(DestinationUpdaterDir);
                DirectoryUtilities.CopyDirectory(sourceUpdaterDir, DestinationUpdaterDir);

                // since we just copied the firmware to the \NandFlash\FW
                // there is no need to keep another copy on the \Program Files\DeviceFirmwareUpdater directory
                DirectoryUtilities.DeleteDirectory(DestinationUpdaterDir + @"\FW");

                // the separators of this platform, so that the started program knows its own folder
                ProcessStartInfo startInfo = new ProcessStartInfo(UpdaterFilenameAndPath.Replace('\\', Path.DirectorySeparatorChar), "");
                Process p = Process.Start(startInfo);

                // Waiting keeps the finally block from deleting the updater's folder while the
                // updater is still running.
                p.WaitForExit();
            }
            catch (Exception)
            {
            }
            finally
            {
                DirectoryUtilities.DeleteDirectory(DestinationUpdaterDir);
                // The inner catch keeps a failure to start AutoRun from escaping Main.
                try
                {
                    ProcessStartInfo autoRunStartInfo = new ProcessStartInfo(AutoRunFilenameAndPath.Replace('\\', Path.DirectorySeparatorChar), @"/noflashrun");
                    Process.Start(autoRunStartInfo);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
