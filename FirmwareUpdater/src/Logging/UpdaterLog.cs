using System;
using System.Collections;
using System.IO;

namespace FirmwareUpdater.Logging
{
    /// <summary>
    /// Provides support for reporting progress of operations and errors in programs.
    /// </summary>
    public class UpdaterLog
    {
        /// <summary>
        /// Public delegate called when the log changes - used to excercise customizable ways of updating the UI
        /// or perform any other custom action.
        /// </summary>
        public delegate void LogUpdateDelegate();

        #region Private fields
        static readonly Hashtable s_table = new Hashtable();
        private readonly object logLock = new object();
        private string _log = String.Empty;
        private string name;
        private bool useTimestamp;
        private string outputDirectory;
        private bool reverseOrder;
        private const string DatetimeParseFormat = "MM/dd/yyyy HH:mm:ss.fff";
        #endregion

        #region Public Properties

        //  Delegate to the function(s) that will get called when the log content is changed
        public event LogUpdateDelegate OnLogUpdate;

        #endregion

        #region Private Methods

        private UpdaterLog(string name)
        {
            this.UseTimestamp = true;
            this.OutputDirectory = @"\NandFlash";
            this.ReverseOrder = false;

            this.Name = name;
            this.ReadLog();
        }

        /// <summary>
        /// This method reads the Updater log file, if present.
        /// </summary>
        private void ReadLog()
        {
            if (!File.Exists(this.FilenameAndPath))
            {
                return;
            }

            lock(logLock)
            {
                using (StreamReader reader = File.OpenText(this.FilenameAndPath))
                {
                    _log = reader.ReadToEnd();
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// This method writes the entire log contents in single shot, by creating a new file.
        /// This is done mainly because the log is not periodically updated, and the contents are not large.
        ///  
        /// </summary>
        private void WriteLog()
        {
            lock(logLock)
            {
                if (File.Exists(this.FilenameAndPath))
                {
                    File.Delete(this.FilenameAndPath);
                }

                if (_log.Length == 0)
                {
                    return;
                }

                using (StreamWriter writer = File.CreateText(this.FilenameAndPath))
                {
                    writer.Write(_log);
                    writer.Close();
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the logger registered under the given name, creating it (and reading its
        /// existing log file, if present) when it does not exist yet.
        /// </summary>
        /// <param name="logName">Log File Name</param>
        public static UpdaterLog GetLogger(string logName)
        {
            if (s_table.ContainsKey(logName))
                return (UpdaterLog)s_table[logName];

            UpdaterLog retVal = new UpdaterLog(logName);

            s_table.Add(logName, retVal);

            return retVal;
        }

        /// <summary>
        /// Method to remove the logger - First the log entry is cleared, then it is removed from the look-up table.
        /// </summary>
        /// <param name="logName">Log File Name</param>
        public static void RemoveLogger(string logName)
        {
            if (s_table.ContainsKey(logName))
            {
                UpdaterLog logger = (UpdaterLog)s_table[logName];
                logger.Clear();
                s_table.Remove(logName);
            }
        }

        public static void PersistAll()
        {
            ICollection values = s_table.Values;
            foreach (UpdaterLog logger in values)
            {
                logger.Persist();
            }
        }

        public static void ClearAll()
        {
            ICollection values = s_table.Values;
            foreach (UpdaterLog logger in values)
            {
                logger.Clear();
            }
        }

        /// <summary>
        /// Add a log entry to the log.
        /// Adds an timestamp if UseTimestamp is true.
        /// Adds at the start of the log if ReverseOrder is true, else at the end of the log.
        /// </summary>
        /// <param name="logEntry">Contains the error string to be logged</param>
        public void Add(string logEntry)
        {
            string timeStampStr = "";

            if (this.UseTimestamp)
            {
                timeStampStr += DateTime.Now.ToString(DatetimeParseFormat) + " ";
            }

            //Preparing the actual string to be added to the log.
            string outputLogEntry = timeStampStr + logEntry + "\r\n";

            lock(logLock)
            {
                _log = this.reverseOrder ? outputLogEntry + _log : _log + outputLogEntry;
            }

            // Check whether the delegate is set, if yes call it, for others to handle
            // the log update.
            if (OnLogUpdate != null)
            {
                OnLogUpdate();
            }
        }

        /// <summary>
        /// In addition to the regular Add() functionality, this also prepends "[ERROR]" string to the logging
        /// string. This signifies that it is an error, and can be used to programattically identify the errors.
        /// </summary>
        /// <param name="logEntry"></param>
        public void AddError(string logEntry)
        {
            logEntry = "[ERROR] " + logEntry;
            Add(logEntry);
        }

        /// <summary>
        /// Persist the log to a file.
        /// </summary>
        public void Persist()
        {
            this.WriteLog();
        }

        /// <summary>
        /// Clear the log and delete the log file.
        /// </summary>
        public void Clear()
        {
            lock(logLock)
            {
                _log = String.Empty;
            }
            this.WriteLog();

            // Check whether the delegate is set, if yes call it, for others to handle
            // the log update.
            if (OnLogUpdate != null)
            {
                OnLogUpdate();
            }
        }

        #endregion

        /// <summary>
        /// log is not settable from outside, only Add and Clear methods can modify the content.
        /// </summary>
        public string Log
        {
            get 
            { 
                string localLog;
                lock (logLock)
                {
                    localLog =_log;
                }
                return localLog;
            }
        }

        /// <summary>
        /// The name of the logger instance. The file where the logs are saved
        /// will be this name + ".txt" in the OutputDirectory. 
        /// </summary>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        /// <summary>
        /// True if each log added will have an timestamp. The value is the current date and time.
        /// </summary>
        public bool UseTimestamp
        {
            get { return useTimestamp; }
            set { useTimestamp = value; }
        }

        /// <summary>
        /// The directory to which log file(s) are written.
        /// </summary>
        public string OutputDirectory
        {
            get { return outputDirectory; }
            set { outputDirectory = value; }
        }

        public bool ReverseOrder
        {
            get { return reverseOrder; }
            set { reverseOrder = value; }
        }

        public string FilenameAndPath
        {
            get { return this.OutputDirectory + '\\' + this.Filename; }
        }

        public string Filename
        {
            get { return this.Name + ".txt"; }
        }
    }
}
