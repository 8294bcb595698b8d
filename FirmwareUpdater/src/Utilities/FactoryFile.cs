/*
 * Loads a logger's factory parameters from a text file when the object is constructed and keeps
 * them as read-only properties. The file is read line by line in a fixed order: serial number,
 * manufacture date, logger type, then radio type. The logger type is normalised so that
 * quick-disconnect variants map to their base type and unknown values fall back to
 * TELEM_TYPE_G5_TLM, while LoggerModel keeps the variant as read. A missing file yields fixed
 * defaults, and any other failure surfaces from the constructor as a FactoryConfigFileException.
 */
using System;
using System.IO;
using System.Text;

namespace FirmwareUpdater.Utilities
{
    /// <summary>
    /// The logger manufacturer's parameters of a logger
    /// </summary>
    public class FactoryConfigFile
    {
        // G5 types
        public const string TELEM_TYPE_G5 = "G5";
        public const string TELEM_TYPE_G5_DB9 = "G5-DB9";
        public const string TELEM_TYPE_G5_TLM = "G5-TLM";
        public const string TELEM_TYPE_G5_QD = "G5-QD"; // this is G5-T on the QD.
        public const string TELEM_TYPE_G5_RVT2 = "G5-AirTalk";
        public const string TELEM_TYPE_G5_RVT2_QD = "G5-AirTalk-QD";

        // TLM types
        public const string TELEM_TYPE_TLM_2 = "TLM-2";
        public const string TELEM_TYPE_QD = "QD";
        public const string TELEM_TYPE_TLM_1 = "TLM-1";
        public const string TELEM_TYPE_DB9_2 = "DB9-2";
        public const string TELEM_TYPE_TLM_RVT2 = "TLM-AirTalk";
        public const string TELEM_TYPE_RVT2_TLM = "AirTalk-TLM";

        /// <summary>
        /// Get the factory config file path
        /// </summary>
        static string FactoryConfigTxt
        {
            get
            {
                // Prefers the file under \NandFlash when that directory exists; otherwise it
                // returns the root path without checking that a file is there.
                if (Directory.Exists("\\NandFlash"))
                {
                    return @"\NandFlash\FactoryConfig.txt";
                }

                return @"\FactoryConfig.txt";
            }
        }
        /// <summary>
        /// Logger serial number
        /// </summary>
        public int SerialNumber { get; private set; }

        /// <summary>
        /// Logger manufacture date
        /// </summary>
        public string ManufactureDate { get; private set; }

        /// <summary>
        /// Logger type
        /// </summary>
        public string LoggerType { get; private set; }

        /// <summary>
        /// Holds the type string as read from the file before aliasing, so a file saying QD gives
        /// LoggerModel QD but LoggerType TLM-2; unknown types set both to TELEM_TYPE_G5_TLM.
        /// </summary>
        public string LoggerModel { get; private set; }

        /// <summary>
        /// Logger radio type
        /// </summary>
        public string RadioType { get; private set; }

        /// <summary>
        /// Guards the reading of the file and the property assignments in Read.
        /// </summary>
        private readonly object _syncLock = new object();//lock object

        /// <summary>
        /// Create FactoryConfigFile and load the file parameters to memory.
        /// </summary>
        public FactoryConfigFile()
        {
            Read();
        }

        /// <summary>
        /// Read the factory config file.
        /// </summary>
        void Read()
        {
            try
            {
                lock (_syncLock)
                {
                    string path = FactoryConfigTxt;
                    StreamReader reader = null;
                    try
                    {
                        // A missing file is not an error: the properties get defaults and
                        // RadioType is empty rather than null.
                        if (!File.Exists(path))
                        {
                            this.SerialNumber = 0;
                            this.ManufactureDate = "Jan/01/2008";
                            this.LoggerType = FactoryConfigFile.TELEM_TYPE_G5_TLM;
                            this.LoggerModel = FactoryConfigFile.TELEM_TYPE_G5_TLM;
                            this.RadioType = "";
                            return;

                        }

                        reader = new StreamReader(path);

                        string line = reader.ReadLine();
                        // StrToInt returns 0 when the first line is not a number or the file is
                        // empty, since ReadLine then returns null.
                        this.SerialNumber = line.StrToInt(0);
                        this.ManufactureDate = reader.ReadLine();
                        this.LoggerType = reader.ReadLine();

                        if (this.LoggerType != null && this.LoggerType.IndexOf(TelemPortType.RVT2.ToString()) >= 0)
                        {
                            this.LoggerType = this.LoggerType.Replace(TelemPortType.RVT2.ToString(), TelemPortType.RVT2.ToString());
                        }

                        this.LoggerModel = this.LoggerType;

                        // A null LoggerType, from a file with fewer than three lines, reaches the
                        // default branch and becomes TELEM_TYPE_G5_TLM.
                        switch (this.LoggerType)
                        {
                            // Each quick-disconnect variant maps to the type it is listed with,
                            // e.g. TELEM_TYPE_G5_RVT2_QD to TELEM_TYPE_G5_RVT2.
                            case FactoryConfigFile.TELEM_TYPE_QD:
                                this.LoggerType = FactoryConfigFile.TELEM_TYPE_TLM_2;
                                break; // TLM-2
                            case FactoryConfigFile.TELEM_TYPE_G5_QD:
                                this.LoggerType = FactoryConfigFile.TELEM_TYPE_G5_TLM;
                                break; // G5-TLM
                            case FactoryConfigFile.TELEM_TYPE_G5_RVT2_QD:
                                this.LoggerType = FactoryConfigFile.TELEM_TYPE_G5_RVT2;
                                break; // G5-AirTalk
                            // Recognised types are kept unchanged.
                            case FactoryConfigFile.TELEM_TYPE_G5_RVT2:
                            case FactoryConfigFile.TELEM_TYPE_TLM_RVT2:
                            case FactoryConfigFile.TELEM_TYPE_RVT2_TLM:
                            case FactoryConfigFile.TELEM_TYPE_G5:
                            case FactoryConfigFile.TELEM_TYPE_G5_TLM:
                            case FactoryConfigFile.TELEM_TYPE_TLM_2:
                            case FactoryConfigFile.TELEM_TYPE_TLM_1:
                            case FactoryConfigFile.TELEM_TYPE_G5_DB9:
                            case FactoryConfigFile.TELEM_TYPE_DB9_2:
                                break;
                            default:
                                this.LoggerType = FactoryConfigFile.TELEM_TYPE_G5_TLM;
                                this.LoggerModel = FactoryConfigFile.TELEM_TYPE_G5_TLM;
                                break;
                        }

                        // Left null when the file has no fourth line.
                        this.RadioType = reader.ReadLine();
                    }
                    finally
                    {
                        // Closes the reader on every path, including when a read throws, before
                        // the exception is wrapped below.
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            catch (FactoryConfigFileException)
            {
                // Rethrown as is so it is not wrapped a second time.
                throw;
            }
            catch (Exception e)
            {
                // Every other failure, such as an I/O error, is wrapped with the original as the
                // inner exception, so the constructor either succeeds or throws this type.
                throw new FactoryConfigFileException(e);
            }
        }

        /// <summary>
        /// Get the string of this object.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Null properties append as empty text, since string concatenation treats null as
            // empty.
            sb.Append("SerialNumber : " + SerialNumber + "\r\n");
            sb.Append("ManufactureDate : " + ManufactureDate + "\r\n");
            sb.Append("LoggerType : " + LoggerType + "\r\n");
            sb.Append("LoggerModel : " + LoggerModel + "\r\n");
            sb.Append("RadioType : " + RadioType + "\r\n");

            return sb.ToString();
        }
    }

    /// <summary>
    /// Error of loading FactoryConfig file.
    /// </summary>
    public class FactoryConfigFileException : Exception
    {
        /// <summary>
        /// error message
        /// </summary>
        public string ErrorMessage { get { return this.Message; } }

        /// <summary>
        /// Create FactoryConfigFileException
        /// </summary>
        /// <param name="e">error object</param>
        public FactoryConfigFileException(Exception e)
            : base("FactoryConfigFileException", e)
        {
        }
    }
}
