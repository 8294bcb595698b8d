/*
 * Talks to a G5 device over a serial port at 9600 baud: each command is sent as text ending in a
 * carriage return, and the reply is read until the device's '>' prompt. Before every command the
 * port is reopened, and IsPromptReady waits first for the boot-code banner and then for a prompt.
 * GetDeviceInformation sends VER and parses the serial number and firmware version from the reply.
 * Each successful parse appends a line to a history file on flash. When VER yields no usable
 * reply, the user types the serial number and the last version recorded for it is read back from
 * that file. The static G5Lock serializes every exchange across all instances, and _isNoError
 * keeps a run of failures to a single log entry.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using FirmwareUpdater.Device.Physical.SerialPort;
using FirmwareUpdater.Firmware;

namespace FirmwareUpdater.Device
{
    /// <summary>
    /// A Port whose serial link is always a GenericSerialPort built for BaudRate on the named port.
    /// </summary>
    public class G5Port : Port
    {
        /// <summary>
        /// Baud rate used to upload the firmware to the device
        /// </summary>
        public const int BaudRate = 9600;

        /// <summary>
        /// Largest amount of data that we can upload
        /// </summary>
        public const int MaxProgDataSize = 1024;

        /// <summary>
        /// name of the file that stores the history of all sdi serial no and firmware versions that has been updated.
        /// </summary>
        public const string SERIAL_FIRMWARE_FILENAME = "FirmwareHistory.txt";

        /// <summary>
        /// Time in ms the port stays off before it is opened, so that the G5 restarts
        /// </summary>
        private const int PortOffWaitTimeMs = 3000;

        /// <summary>
        /// Cleared on the first failed exchange so that later timeouts or errors are not logged
        /// again, and set back to true by the next command that completes.
        /// </summary>
        private bool _isNoError = true;

        #region constructors
        /// <summary>
        /// Both constructors build the same serial port; the second also passes updateFirmware
        /// through to the base class.
        /// </summary>
        public G5Port(string portName) : base(portName, new GenericSerialPort(new SerialSettings(portName, BaudRate))) { }
        public G5Port(string portName, bool updateFirmware): base(portName, new GenericSerialPort(new SerialSettings(portName, BaudRate)), updateFirmware) { }
        #endregion

        /// <summary>
        /// Get the device info
        /// </summary>
        /// <param name="serialNumber"/>
        /// <param name="firmwareVersion"/>
        public override bool GetDeviceInformation(out string serialNumber, out string firmwareVersion)
        {
            // These defaults are what the caller sees on a failure path, although serialNumber may
            // already be filled in if parsing fails after the logger-number line.
            serialNumber = String.Empty;
            firmwareVersion = null;

            // SendCommand returns null when the prompt never appears, after three timed-out
            // attempts, or on any other exception; null sends control to the manual-entry branch.
            string reply = SendCommand("VER");

            if (reply != null && reply.StartsWith("VER"))
            {
                //Split reply into lines and parse them
                reply = reply.Replace("\r", "");
                string[] lines = reply.Split('\n');

                //Expect 6 lines
                if (lines.Length == 6)
                {
                    //Get Logger number
                    int pos = lines[1].IndexOf(':') + 1;
                    if (pos != -1)
                    {
                        // If the line has no ':', IndexOf gives -1, pos becomes 0, and the whole
                        // trimmed line is taken as the serial number.
                        serialNumber = lines[1].Substring(pos).Trim();

                        //Get firmware version
                        pos = lines[3].IndexOf(':') + 1;
                        if (pos != -1)
                        {
                            string s = lines[3].Substring(pos).Trim();

                            //Split again
                            string[] cols = s.Split(new[] { ' ' });
                            // Exactly one space is required; for example, "4.10 B" gives cols
                            // ["4.10","B"] and version "4.10", while "4.10  B" splits into three
                            // parts and fails the parse.
                            if (cols.Length == 2)
                            {
                                firmwareVersion = cols[0];
                                if (!String.IsNullOrEmpty(serialNumber) && !String.IsNullOrEmpty(firmwareVersion))
                                {
                                    // The history line is written only when both values are
                                    // non-empty, but true is returned in either case once the
                                    // version has been split out.
                                    AppendToSerialFirmwareFile(serialNumber, firmwareVersion);
                                }
                                return true;
                            }
                        }
                    }
                }
                // Reached when any of the shape checks above fails; CleanReply limits the logged
                // reply to 300 characters, and control falls through to return false.
                _updaterLog.AddError("GetFirmwareVersion(): G5 parse error: " + CleanReply(reply));
            }
            else
            {
                //SDI went straight into diagnostic mode

                //Get the serial number from the user
                Toolbox.ControlUtilities.HideWaitScreen();
                // When the reply is null or does not start with "VER", the serial number comes
                // from the shared input form in number mode, and the version comes from the
                // history file.
                Toolbox.InputForm inputForm = Toolbox.InputForm.Instance;
                inputForm.SetTitle("Please enter Serial Number");
                inputForm.SetMode(Toolbox.CustomKeyboard.Mode.NUMBER);
                inputForm.TextBoxText = String.Empty;

                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    serialNumber = inputForm.TextBoxText;
                    //Read file for firmware version
                    firmwareVersion = GetFirmwareForSerialFromFile(serialNumber);
                    // An empty result covers both "serial not in the file" and "file unreadable",
                    // so either one fails the device-information step.
                    if (!String.IsNullOrEmpty(firmwareVersion))
                    {
                        _updaterLog.Add("Serial number " + serialNumber + " , Last known firmware version " + firmwareVersion);
                        return true;
                    }
                    _updaterLog.AddError ("Unable to find previous firmware version for this serial number");
                    return false;
                }

                _updaterLog.AddError("No serial number entered. Unable to continue");
                return false;
            } 

            // Only the parse-error path above reaches this line.
            return false;
        }

        /// <summary>
        /// Send a command to the G5 and return the reply
        /// </summary>
        /// <param name="command"></param>
        /// <returns>The reply</returns>
        protected override string SendCommand(string command)
        {
            // The first attempt starts with a retry count of 0.
            return SendCommand(command, 0);
        }

        /// <summary>
        /// One full exchange: open the port, wait for the prompt, clear the input buffer, write the
        /// command byte by byte, pause 100 ms, send CR, then read until '&gt;'. Only timeouts are
        /// retried, recursively, with retry taking the values 0, 1 and 2, which gives three
        /// attempts. Each attempt reopens the port, and its finally closes it again.
        /// </summary>
        protected override string SendCommand(string command, int retry)
        {
            byte[] cr = Encoding.ASCII.GetBytes("\r");
            byte[] data = new byte[1];
            StringBuilder inString = new StringBuilder(1000);

            // processStep is updated before each stage, so a timeout message names the last stage
            // entered.
            string processStep = "Unknown error";

            string reply;
            // C# lock is re-entrant, so the recursive retry and the nested lock in IsPromptReady
            // on the same thread do not block.
            lock (G5Lock)
            {
                try
                {
                    SerialPort.ReadTimeout = 4000;
                    SerialPort.WriteTimeout = 4000;
                    // Timeouts are in milliseconds and apply to every single-byte read and write
                    // below. The open is given PortOffWaitTimeMs, and the banner wait that follows
                    // depends on the device starting up after the open.
                    SerialPort.OpenPort(PortOffWaitTimeMs);

                    Thread.Sleep(30);

                    //?IsG5Ready?
                    string bootCodeVersion = string.Empty;
                    // If no banner or prompt appears within 15 s, null is returned without a
                    // retry; the finally still closes the port.
                    if (!IsPromptReady(out bootCodeVersion))
                        return null;

                    if (!String.IsNullOrEmpty(bootCodeVersion)
                        && bootCodeVersion == "3.2")
                    {
                        // The boot-code version is recorded only when it is exactly "3.2"; any
                        // other version leaves the Manager value unchanged.
                        Manager.Instance.FromBootCodeVersion = bootCodeVersion;
                    }

                    //Empty the serial queue- recover from any previously missed G5 responses
                    SerialPort.DiscardInBuffer();

                    int i;
                    //Send one byte at a time
                    for (i = 0; i < command.Length; i++)
                    {
                        // Each char is narrowed to one byte, so only single-byte characters are
                        // sent correctly.
                        data[0] = (byte)command[i];
                        processStep = "Error writing data to G5";
                        SerialPort.Write(data, 0, 1);
                    }

                    //GP500
                    Thread.Sleep(100);

                    //Send the carriage return
                    processStep = "Error sending data to G5";
                    SerialPort.Write(cr, 0, cr.Length);

                    //Get reply
                    try
                    {
                        // Priority is raised only for the byte-by-byte read, and the finally
                        // restores it even when ReadByte times out.
                        Thread.CurrentThread.Priority = ThreadPriority.Highest;

                        char ch = ' ';
                        do
                        {
                            processStep = "Error waiting on reply from G5";
                            // Each ReadByte waits up to 4000 ms, and a TimeoutException here leads
                            // to a retry. The first '>' ends the reply, even if it appears inside
                            // the reply text.
                            ch = (char)SerialPort.ReadByte();
                            inString.Append(ch);

                        } while (ch != '>');
                        
                    }
                    finally
                    {
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;
                    }

                    // Only the ends are trimmed, so "\r\nVER\r\nA\r\n>" becomes "VER\r\nA" and the
                    // inner line breaks stay for the parser.
                    reply = inString.ToString().Trim(new char[] { '\n', '\r', '>', ' ' });

                    //Drop RS232 output
                    SerialPort.DriverOn = false;
                    
                    // A completed exchange re-arms error logging for the next failure.
                    _isNoError = true;

                }
                catch (TimeoutException)
                {
                    //Retry the command a few times, if necessary
                    if (retry < 2)
                    {
                        // The recursive call's result is returned, so a later successful attempt
                        // still produces a reply.
                        return SendCommand(command, retry + 1);
                    }

                    if (_isNoError)
                    {
                        //Put out an error only on the first instance of comms problems
                        int pos = command.Length;
                        string cmd = "";

                        if (!string.IsNullOrEmpty(command))
                        {
                            pos = command.IndexOf('=');
                            // The log shows only the command name before the first '='; for
                            // example, "SET=5" logs "SET", while a command with no '=' or a
                            // leading '=' is logged whole.
                            cmd = command.Substring(0, pos < 1 ? command.Length : pos);
                        }

                        _updaterLog.AddError("G5 command " + cmd + " timeout: " + processStep);
                        _isNoError = false;
                    }

                    //Drop RS232 output
                    SerialPort.DriverOn = false;

                    return null;
                }
                catch (Exception)
                {
                    // Any other exception is logged once per run of failures and returns null with
                    // no retry.
                    if (_isNoError)
                    {
                        _updaterLog.AddError("Attempted to access closed port: ");
                        _isNoError = false;
                    }

                    return null;
                }
                finally
                {
                    // The finally also runs for the early null returns inside the try, so the port
                    // is closed on every path out of this attempt.
                    if (SerialPort != null)
                    {
                        //Release the port so that the base class is able to access it
                        SerialPort.ClosePort(1);
                    }
                }
            }

            return reply;
        }

        
        #region IsG5Ready

        /// <summary>
        /// Received text is lowercased before it is searched, so this constant must stay lowercase
        /// for the match to be case-insensitive.
        /// </summary>
        private const string BootCodeVersionStr = "boot code version: ";
        private const string SelfTestCompletedStr = "Self Test Completed";

        /// <summary>
        /// One deadline covers both phases of IsPromptReady, so a slow banner leaves less time to
        /// wait for the prompt.
        /// </summary>
        private const int MaxWaitForWakeupTimeSec = 15;

        /// <summary>
        /// Phase one reads until the banner text is followed by "\r\n". Phase two sends CR until a
        /// '&gt;' comes back. Read exceptions in either phase are swallowed and the loop tries
        /// again until the 15 s deadline; true is returned only once both phases succeed.
        /// </summary>
        private bool IsPromptReady(out string bootCodeVersion)
        {
            string recvStr = String.Empty;
            byte[] cr = Encoding.ASCII.GetBytes("\r");
            bootCodeVersion = String.Empty;

            //Establish a timeout
            DateTime finishTime = DateTime.Now.AddSeconds(MaxWaitForWakeupTimeSec);

            lock (G5Lock)
            {
                //Firstly an application is (probably) running when the 'Boot Code Version:' string is encountered and the string has a '/r' after it
                try
                {
                    bool isBootCodeFound = false;
                    do
                    {
                        try
                        {
                            Thread.CurrentThread.Priority = ThreadPriority.Highest;

                            do
                            {
                                // recvStr is not reset when a read times out, so bytes received
                                // before a timeout still count toward finding the banner.
                                recvStr += (char)SerialPort.ReadByte();
                            } while (recvStr.ToLower().IndexOf(BootCodeVersionStr) <= -1
                                     || recvStr.Substring(recvStr.ToLower().IndexOf(BootCodeVersionStr)).IndexOf("\r\n") <= -1);

                            Thread.CurrentThread.Priority = ThreadPriority.Normal;
                            // The version is taken from the whole accumulated text, which may
                            // include noise that arrived before the banner.
                            bootCodeVersion = ParseReplyForBootCodeVersion(recvStr);
                            isBootCodeFound = true;
                            break;
                        }
                        catch
                        {
                        }
                    } while (DateTime.Now < finishTime);
    

                    if (!isBootCodeFound)
                    {
                        _updaterLog.AddError("Timeout! G5 application is NOT running");
                        return false;
                    }


                    //Secondly if the application is already running then we expect a prompt.
                    recvStr = "";
                    

                    // Each try clears both buffers, sends one CR as a sign of life, and reads
                    // until any '>' appears in what arrives.
                    do
                    {
                        //Clear out any residual data
                        SerialPort.DiscardInBuffer();
                        SerialPort.DiscardOutBuffer();

                        //Prof of life
                        SerialPort.Write(cr, 0, cr.Length);
                        try
                        {
                            Thread.CurrentThread.Priority = ThreadPriority.Highest;

                            //Stop when we get a '>'
                            recvStr = String.Empty;
                            do
                            {
                                recvStr += (char)SerialPort.ReadByte();
                            } while (recvStr.IndexOf('>') == -1);

                            Thread.CurrentThread.Priority = ThreadPriority.Normal;
                            return true;
                        }
                        catch
                        {
                        }
                    } while (DateTime.Now < finishTime);

                    _updaterLog.AddError("Timeout! G5 application is NOT awake");
                    return false;
                }
                catch (Exception)
                {
                    // Reached by exceptions outside the swallowed reads, such as a failing Write
                    // or buffer discard.
                    _updaterLog.AddError("G5 application is NOT running");
                    return false;
                }
                finally
                {
                    // The finally runs on every return, so the thread is always left at Normal
                    // priority.
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                }
            }
        }

        /// <summary>
        /// Starts with this
        /// Boot Code Version:3.5.3
        /// </summary>
        /// <returns></returns>
        private string ParseReplyForBootCodeVersion(string reply)
        {
            // The reply is lowercased so that the banner is found in any letter case.
            reply = reply.ToLower();
            int pos = reply.IndexOf(BootCodeVersionStr);
            if (pos != -1)
            {
                // Exactly three characters after the banner text are returned; for example, "Boot
                // Code Version: 3.5.3" gives "3.5", which is the value compared with "3.2" in
                // SendCommand.
                return reply.Substring(pos + BootCodeVersionStr.Length, 3);
            }

            return string.Empty;
        }

        #endregion

        #region Private helpers

        private static string CleanReply(string s)
        {
            // A null input gives an empty string, so the parse-error log can be built from any
            // reply.
            if (s == null)
                return "";

            // Line breaks become '~' so the reply fits on one log line, and at most 300 characters
            // are kept.
            string ret = s.Replace("\r", "").Replace("\n", "~").Trim();
            return (ret.Length > 300 ? ret.Substring(0, 300) : ret);
        }

        // Write a new line of Text to a file
        private void AppendToSerialFirmwareFile(string serialNumber, string firmwareVersion)
        {
            // Each line is "timestamp,serial,version", and the file is created on first use. The
            // lookup accepts only lines with exactly three comma-separated fields, so a comma in
            // any part hides that line. Write failures are logged, not thrown.
            string fileName = @"\NandFlash\FW\FirmwareHistory.txt";
            try
            {
                if (!File.Exists(fileName))
                {
                    using (StreamWriter sw = File.CreateText(fileName))
                    {
                        sw.WriteLine (DateTime.Now.ToString() + ',' + serialNumber + ',' + firmwareVersion);  
                    }
                }
                else
                {
                    using (StreamWriter s = File.AppendText(fileName))
                    {
                        s.WriteLine (DateTime.Now.ToString() + ',' + serialNumber + ',' + firmwareVersion);  
                    }

                }
            }
            catch (Exception)
            {
                _updaterLog.AddError("Unable to write firmware version to file");
            }
        }

        //String find in file
        private string GetFirmwareForSerialFromFile(string serialNumber)
        {
            // All lines are read and then reversed, so the newest entry for a serial number wins.
            // The match is exact and case-sensitive on the second field. A missing or unreadable
            // file is logged and returns an empty string.
            string fileName = @"\NandFlash\FW\FirmwareHistory.txt";
            try
            {
                //Reverse the contents of file
                System.Collections.Generic.List<string> contents  = new System.Collections.Generic.List<string>();

                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
                {
                    string str;
                    while ((str = sr.ReadLine()) != null)
                    {
                        contents.Add (str);
                    }
                }
                contents.Reverse();

                foreach (string line in contents)
                {
                    string[] fields = line.Split(new char[] { ',' });
                    if (fields.Length == 3)
                    {
                        if (fields[1] == serialNumber)
                        {
                            return fields[2]; //return firmware version
                        }
                    }
                }

                return String.Empty;
            }
            catch (Exception )
            {
                _updaterLog.AddError("Unable to read firmware version from file");
                return String.Empty;
            }
        }

        #endregion

        /// <summary>
        /// This lock is static, so every G5Port instance shares it, whatever port it uses.
        /// </summary>
        private static readonly object G5Lock = new object();

    }
}
