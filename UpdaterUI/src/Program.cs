/*
 * Swaps the device driver library, runs the setup wizard, and then always copies the updater log
 * to the device and puts the original driver back. Main unloads the driver that the parameterless
 * SCXDriver refers to and loads SCX_DRIVER-2.0.dll from the executable's folder. It logs the
 * application and driver versions and runs CreateWizard until it closes. Its finally block runs on
 * success and on failure: it saves the logs, copies the updater log file to the device under a
 * unique name, unloads the preferred driver and reloads the original one. NextAvailableFilename
 * picks that unique name by adding a number before the extension.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Wizard;
using Toolbox;
using UpdaterUI.Driver;
using UpdaterUI.Forms;
using UpdaterUI.Utilities;
using FirmwareUpdater.Hardware;
using FirmwareUpdater.Logging;

namespace UpdaterUI
{
    static class Program
    {
        // constant variables
        private const string UsbDriveName = @"\Hard Disk";

        // names of DLL to load/unload
        private const string ScxDriverFilename = "SCX_DRIVER-2.0.dll";

        // device firmware updater diagnostics logger
        private static readonly UpdaterLog s_updaterDiagLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");
        /// <summary>
        /// Only this logger's file is copied to the device in Main's finally block; startup lines
        /// and errors go to the diagnostic logger instead.
        /// </summary>
        private static readonly UpdaterLog s_updaterLog = UpdaterLog.GetLogger("FirmwareUpdater");


        // error messages directed to the user
        private const string MinDllVer = "2.0.0.0";
        private const string DllLoadFailure = "Application could not install the prerequisite software required to run.";
        /// <summary>
        /// {0} takes the preferred driver's full path and {1} takes MinDllVer.
        /// </summary>
        private const string DllLoadFailureDetail = "{0} version does not support required commands for this application. Please install at least v{1} version of the datalogger application.";
        private const string FileCopyFailure = "Failed to copy {0} to {1}.";
        /// <summary>
        /// NextAvailableFilename inserts this before the extension and fills {0} with a number, so
        /// "update.log" can become "update(1).log".
        /// </summary>
        private const string NumberPattern = "({0})";


        [MTAThread]
        static void Main()
        {
            // Declared outside the try so the finally block can unload and reload them; a null
            // value there means construction was never reached.
            SCXDriver appAssemblyDriver = null;
            SCXDriver preferredAssemblyDriver = null;
            try
            {
                // Determine participating software's location
                string assemblyLoc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Path.GetDirectoryName returns null when the path has no directory part, and the
                // driver path below cannot be built without it.
                if (assemblyLoc == null)
                {
                    throw new Exception("Application path is null");
                }

                // Unload application library
                appAssemblyDriver = new SCXDriver();
                // The finally block loads this driver again only if its file still exists.
                appAssemblyDriver.Unload();

                // Load preferred library
                preferredAssemblyDriver = new SCXDriver(assemblyLoc, ScxDriverFilename);

                // Must be loaded successfully
                if (!preferredAssemblyDriver.Load())
                {
                    // The user sees only the short message; the detailed text with the path and
                    // minimum version reaches just the diagnostic log, through the catch below.
                    LoggerMessageBox.Show(DllLoadFailure, AppUtils.GetAssemblyTitle(), MessageBoxButtons.OK, MessageBoxDefaultButton.Button2);
                    throw new Exception(string.Format(DllLoadFailureDetail, preferredAssemblyDriver.DriverFilenameAndPath, MinDllVer));
                }

                // Log Driver Version
                var nativeFileInfo = NativeFile.GetFileInfo(preferredAssemblyDriver.DriverFilenameAndPath);

                // Diagnostic Log - Application name
                s_updaterDiagLog.Add(string.Format("**** Starting {0} (Version: {1}, Build Date: {2:yyyy-MMM-dd}) ****", AppUtils.GetAssemblyTitle(), AppUtils.GetAssemblyVersion(), AppUtils.GetAssemblyBuildDate()));

                // Diagnostic Log - Associated drivers
                s_updaterDiagLog.Add(string.Format("**** Loading Device Driver {0} (Version: {1}) ****", ScxDriverFilename, nativeFileInfo.Version.ToString(4)));

                // retrieve app config & Launch first wizard form
                Application.Run(new CreateWizard(Context.LoadConfig()));
            }
            catch (Exception ex)
            {
                // Catches every failure from setup and from the wizard run, so the finally block
                // always gets to copy the log and restore the drivers.
                s_updaterDiagLog.AddError(string.Format("Exception : {0}. Terminating...", ex));
            }
            finally
            {
                Cursor.Current = Cursors.WaitCursor;

                // Runs before the existence check and the copy, so the copy sees the saved log
                // contents.
                UpdaterLog.PersistAll();

                // copy the updater diagnostics logging file to the devices' memory
                if (File.Exists(s_updaterLog.FilenameAndPath))
                {
                    // the file path and directory name as it appears in the device
                    string deviceFilenamePath = UsbDriveName + @"\" + F6_SC.LoggerTypeName() + @"\FW";
                    // The destination is built as "\Hard Disk\<LoggerTypeName>\FW\<log filename>".
                    string destinationFilenameAndPath = deviceFilenamePath + @"\" + s_updaterLog.Filename;

                    // An earlier copy is never overwritten: a taken name gets a number, for
                    // example "(1)".
                    destinationFilenameAndPath = NextAvailableFilename(destinationFilenameAndPath, NumberPattern);

                    // copy file to device
                    try
                    {
                        // Overwrite is false. A false return and a thrown exception are handled
                        // the same way, and the diagnostic log is saved again because PersistAll
                        // has already run.
                        if (!FileUtilities.FileCopy(s_updaterLog.FilenameAndPath, destinationFilenameAndPath, false))
                        {
                            s_updaterDiagLog.AddError(string.Format(FileCopyFailure, s_updaterLog.FilenameAndPath, destinationFilenameAndPath));
                            s_updaterDiagLog.Persist();
                        }
                    }
                    catch (Exception)
                    {
                        s_updaterDiagLog.AddError(string.Format(FileCopyFailure, s_updaterLog.FilenameAndPath, destinationFilenameAndPath));
                        s_updaterDiagLog.Persist();
                    }
                }

                // unload drivers and load original driver
                if (preferredAssemblyDriver != null)
                {
                    // Unloaded whenever it was constructed, even if its Load call failed.
                    preferredAssemblyDriver.Unload();
                }

                // The original driver is reloaded only when its file is still on disk; otherwise
                // nothing is loaded.
                if (appAssemblyDriver != null && File.Exists(appAssemblyDriver.DriverFilenameAndPath))
                {
                    appAssemblyDriver.Load();
                }

                // restore original cursor
                Cursor.Current = Cursors.Default;
            }
        }


        // generate the next available filename
        public static string NextAvailableFilename(string filenameAndPath, string pattern)
        {
            // Any exception other than AppUtilsException, including the ArgumentExceptions below,
            // reaches the caller wrapped in AppUtilsException.
            try
            {
                // no filename provided?
                if (string.IsNullOrEmpty(filenameAndPath))
                {
                    throw new ArgumentException("Filename is not valid.", "filenameAndPath");
                }

                // no pattern provided?
                if (string.IsNullOrEmpty(pattern))
                {
                    throw new ArgumentException("Pattern is not valid.", "pattern");
                }

                // parse the extension.. wildcards only work with simple extensions
                string extension = Path.GetExtension(filenameAndPath);

                // no extension?
                if (string.IsNullOrEmpty(extension))
                {
                    // An extension is required because the pattern is inserted at the last
                    // position where the extension occurs.
                    throw new ArgumentException("Filename is not valid.", "filenameAndPath");
                }

                // if the file doesn't already exist, prefer the original name
                if (!File.Exists(filenameAndPath))
                {
                    // A free original name is returned unchanged, without a number.
                    return filenameAndPath;
                }

                // If the file does exist, we need to figure out what number to insert in the filename.
                // Insert the pattern just before the extension.
                pattern = filenameAndPath.Insert(filenameAndPath.LastIndexOf(extension), pattern);

                // Format the filename with a number.
                string formattedFileName = string.Format(pattern, 1);

                // The pattern didn't produce a number => invalid pattern
                if (formattedFileName == pattern)
                {
                    // Formatting with 1 changed nothing, so the pattern has no {0} placeholder.
                    throw new ArgumentException("The pattern must include an index place-holder", "pattern");
                }

                // If the file with the base name exists, we need to start figuring out the best 
                // number to append to the file name so that it becomes a unique filename.
                // NOTE: since we already know that 'filename' exists, we don't check if (filename+1) exists.

                // If (filename+1) doesn't exist, return it.
                if (!File.Exists(formattedFileName))
                {
                    return formattedFileName;
                }

                // Set defaults
                int known_unAvailable_fileNum = 1;
                // Invariant: the file numbered with known_unAvailable_fileNum exists. The number 2
                // is not checked yet; the loop below checks it.
                int known_available_fileNum = 2;

                // We are trying to figure out which unique fileName to use. Just keep doubling
                // the increment until we get to a fileName that doesn't exist.
                while (File.Exists(string.Format(pattern, known_available_fileNum)))
                {
                    known_unAvailable_fileNum = known_available_fileNum;
                    // Doubling: if numbers 1, 2 and 4 exist and 8 does not, the loop ends with
                    // unavailable = 4 and available = 8.
                    known_available_fileNum *= 2;
                }

                // We now know that fileName+known_unAvailable_fileNum exists, but fileName+known_available_fileNum doesn't. 
                // Let's do a binary search over the interval [known_unAvailable_fileNum, known_available_fileNum] to figure out 
                // the smallest number X such that (filename+X) does not exist.
                while (known_available_fileNum != known_unAvailable_fileNum + 1)
                {
                    // Mid point b/w known_unAvailable_fileNum and known_available_fileNum.
                    int mid = (known_available_fileNum + known_unAvailable_fileNum) / 2;

                    // Trace with files 1 to 5 present: [4,8] gives mid 6, which is absent, so
                    // [4,6]; mid 5 exists, so [5,6]; the loop stops and 6 is returned.
                    if (File.Exists(string.Format(pattern, mid)))
                    {
                        known_unAvailable_fileNum = mid;
                    }
                    else
                    {
                        known_available_fileNum = mid;
                    }
                }

                return string.Format(pattern, known_available_fileNum);
            }
            catch (AppUtilsException)
            {
                // Rethrown as it is so it isn't wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                throw new AppUtilsException(ex);
            }
        }
    }
}
