/*
 * Manages a firmware update for one connected device, from choosing the code file to reading the
 * start of the image before upload. The file name chosen by the caller is parsed into a device id,
 * a code kind (boot or application) and a target version, and static lookup tables turn that id
 * into a device type, a model and the ports that may be used. The image is then converted, or for
 * .BIN copied, into a temporary .fwb file that is opened for reading. Its first bytes are checked
 * against the expected load address, and the upload header goes into a shared programming control
 * record. One instance, reached through Instance, holds this state; methods read it back through
 * Manager.Instance, so they all act on the same object.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using FirmwareUpdater.Utilities;
using FirmwareUpdater.Hardware;
using FirmwareUpdater.Logging;

/* ********************************************************************** *
 * 
 * CLASS DESCRIPTION       
 * This class provides all functionality necessary for doing firmware updates
 * 
 * ********************************************************************** */

namespace FirmwareUpdater.Firmware
{
    /// <summary>
    /// This class provides all functionality necessary for doing firmware updates
    /// This is Singleton Class
    /// </summary>
    public sealed class Manager
    {
        /// <summary>
        /// Contains file extensions for all versions of "Intel Hex Format" files.
        /// </summary>
        public const string IntelA79FileExtension = ".A79";
        /// <summary>
        /// Unlike .A79 and .HEX, a file with this extension is not converted;
        /// ConvertAndOpenBinaryFileStreamImpl copies it to the temporary .fwb path as it is.
        /// </summary>
        public const string IntelHexFileExtension = ".HEX";
        /// <summary>
        /// Compared in upper case by IsHexFilenameAndPathValid but as written in the path by
        /// ConvertAndOpenBinaryFileStreamImpl.
        /// </summary>
        public const string TrueBinaryFileExtension = ".BIN";

        /// <summary>
        /// Contains file extension for binary firmware files.
        /// </summary>
        public const string BinaryFileExtension = ".fwb";

        /// <summary>
        /// Size in bytes of the upload address.
        /// </summary>
        public const int UploadAddressSize = 4;

        /// <summary>
        /// The normal boot start address.
        /// </summary>        
        private const int NormalBootStartAddr = 0x1000000;

        /// <summary>
        /// The GOES6 boot start address.
        /// </summary>        
        private const int G6BootStartAddr = 0x8000000;

        /// <summary>
        /// The RVT2 boot start address.
        /// </summary>        
        private const int RVT2BootStartAddr = 0x400000;

        /// <summary>
        /// The normal application start address.
        /// </summary>        
        private const int NormalAppStartAddr = NormalBootStartAddr + 0x4000;

        /// <summary>
        /// The GOES6 application start address.
        /// </summary>        
        private const int G6AppStartAddr = G6BootStartAddr + 0x4000;

        /// <summary>
        /// The RVT2 application start address.
        /// </summary>        
        private const int RVT2AppStartAddr = RVT2BootStartAddr + 0x4000;

        /// <summary>
        /// The LRGP Sector Size.
        /// </summary>
        public const int SectorSize = 1024;

        /// <summary>
        /// Error log used by the validation methods below to report why a code file was rejected.
        /// </summary>
        private static UpdaterLog s_updaterDiagLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");
        /// <summary>
        /// Device types in the order the constructor adds them; DeviceTypes hands out a new array
        /// built from this list each time.
        /// </summary>
        private static readonly List<DeviceType> s_deviceTypes = new List<DeviceType>();
        /// <summary>
        /// Model lists per device family, filled once by the constructor and returned as they are
        /// through s_deviceTypeToModelMap by GetModels.
        /// </summary>
        private static readonly List<ModelType> s_sdiModels = new List<ModelType>();
        private static readonly List<ModelType> s_goesModels = new List<ModelType>();
        private static readonly List<ModelType> s_ubicomModels = new List<ModelType>();
        /// <summary>
        /// SDI port list (A to D) and telemetry port list; the telemetry list is one shared list
        /// stored under three device types in s_deviceTypeToPortMap.
        /// </summary>
        private static readonly List<PortType> s_sdiPorts = new List<PortType>();
        private static readonly List<PortType> s_telemPorts = new List<PortType>();
        /// <summary>
        /// Forward and reverse maps between the device id text at the start of a code file name and
        /// its model; for example "G61" maps to ModelType.G6 and ModelType.G6 maps back to "G61".
        /// Both maps hold the same seven pairs and must be kept in step.
        /// </summary>
        private static readonly Dictionary<string, ModelType> s_deviceIdToModelTypeMap = new Dictionary<string, ModelType>();
        /// <summary>
        /// Maps a device id from the file name to its family; SelectedDeviceType and Protocol go
        /// through this map, so an id missing here gives DeviceType.Undefined and the Standard
        /// protocol.
        /// </summary>
        private static readonly Dictionary<string, DeviceType> s_deviceIdToDeviceTypeMap = new Dictionary<string, DeviceType>();
        private static readonly Dictionary<ModelType, string> s_modelTypeToDeviceIdMap = new Dictionary<ModelType, string>();
        /// <summary>
        /// Static port list per family; GetPorts returns the stored list itself for telemetry
        /// families, so callers share one object.
        /// </summary>
        private static readonly Dictionary<DeviceType, List<PortType>> s_deviceTypeToPortMap = new Dictionary<DeviceType, List<PortType>>();
        /// <summary>
        /// Models per family; AirTalk gets its own one-item list rather than a named static list.
        /// </summary>
        private static readonly Dictionary<DeviceType, List<ModelType>> s_deviceTypeToModelMap = new Dictionary<DeviceType, List<ModelType>>();
        /// <summary>
        /// Factory configuration read once in the constructor; GetLoggerType reads its LoggerType,
        /// which decides the ports offered for telemetry devices.
        /// </summary>
        private static FactoryConfigFile s_factoryConfig;

        #region Constructor, Destructor, Singleton Pattern
        /// <summary>
        /// Singleton Pattern instance access method
        /// </summary>
        public static Manager Instance
        {
            get
            {
                // The lock keeps two threads from building two instances on first access, which
                // matters because the constructor fills static collections.
                lock (s_syncLock)
                {
                    // Creates the instance on first access only; later calls return the stored
                    // one.
                    return s_instance ?? (s_instance = new Manager());
                }
            }
        }

        /// <summary>
        /// Fills the static tables and sets the starting state. Dictionary.Add throws on a key that
        /// is already present, so this body depends on running only once, which the private access
        /// and the locked Instance getter provide.
        /// </summary>
        private Manager()
        {
            //prepare static members

            //device types
            s_deviceTypes.Add(DeviceType.SDI);
            s_deviceTypes.Add(DeviceType.AirTalk);
            s_deviceTypes.Add(DeviceType.GOES);
            s_deviceTypes.Add(DeviceType.Ubicom);

            //device models
            s_sdiModels.Add(ModelType.SDIAM);
            s_sdiModels.Add(ModelType.DigiBP);
            s_sdiModels.Add(ModelType.SDIRADAR);
            s_goesModels.Add(ModelType.G5);
            s_goesModels.Add(ModelType.G6);
            s_ubicomModels.Add(ModelType.Ubicom);

            //device ports
            s_sdiPorts.Add(PortType.SDIA);
            s_sdiPorts.Add(PortType.SDIB);
            s_sdiPorts.Add(PortType.SDIC);
            s_sdiPorts.Add(PortType.SDID);
            s_telemPorts.Add(PortType.TelemA);            
            s_telemPorts.Add(PortType.TelemB);

            //deviceIdStr to deviceType map
            s_deviceIdToDeviceTypeMap.Add("SDIAM", DeviceType.SDI);
            s_deviceIdToDeviceTypeMap.Add("SDIRADAR", DeviceType.SDI);
            s_deviceIdToDeviceTypeMap.Add("RVT2", DeviceType.AirTalk);
            s_deviceIdToDeviceTypeMap.Add("G5", DeviceType.GOES);
            s_deviceIdToDeviceTypeMap.Add("G61", DeviceType.GOES);
            s_deviceIdToDeviceTypeMap.Add("SDIBP2", DeviceType.SDI);
            s_deviceIdToDeviceTypeMap.Add("UBICOM", DeviceType.Ubicom);

            //deviceIdStr to modelType map
            s_deviceIdToModelTypeMap.Add("SDIAM", ModelType.SDIAM);
            s_deviceIdToModelTypeMap.Add("SDIRADAR", ModelType.SDIRADAR);
            s_deviceIdToModelTypeMap.Add("RVT2", ModelType.AirTalk);
            s_deviceIdToModelTypeMap.Add("G5", ModelType.G5);
            s_deviceIdToModelTypeMap.Add("G61", ModelType.G6);
            s_deviceIdToModelTypeMap.Add("SDIBP2", ModelType.DigiBP);
            s_deviceIdToModelTypeMap.Add("UBICOM", ModelType.Ubicom);


            //modelType to deviceIdStr map
            s_modelTypeToDeviceIdMap.Add(ModelType.SDIAM, "SDIAM");
            s_modelTypeToDeviceIdMap.Add(ModelType.SDIRADAR, "SDIRADAR");
            s_modelTypeToDeviceIdMap.Add(ModelType.AirTalk, "RVT2");
            s_modelTypeToDeviceIdMap.Add(ModelType.G5, "G5");
            s_modelTypeToDeviceIdMap.Add(ModelType.G6, "G61");
            s_modelTypeToDeviceIdMap.Add(ModelType.DigiBP, "SDIBP2");
            s_modelTypeToDeviceIdMap.Add(ModelType.Ubicom, "UBICOM");


            //deviceType to list of corresponding ports map
            s_deviceTypeToPortMap.Add(DeviceType.SDI, Manager.s_sdiPorts);
            s_deviceTypeToPortMap.Add(DeviceType.AirTalk, Manager.s_telemPorts);
            s_deviceTypeToPortMap.Add(DeviceType.GOES, Manager.s_telemPorts);
            s_deviceTypeToPortMap.Add(DeviceType.Ubicom, Manager.s_telemPorts);
            
            //deviceType to list of corresponding models map
            s_deviceTypeToModelMap.Add(DeviceType.SDI, Manager.s_sdiModels);
            s_deviceTypeToModelMap.Add(DeviceType.AirTalk, new List<ModelType>() { ModelType.AirTalk });
            s_deviceTypeToModelMap.Add(DeviceType.GOES, Manager.s_goesModels);
            s_deviceTypeToModelMap.Add(DeviceType.Ubicom, Manager.s_ubicomModels);


            //read and cache the factory configuration file
            s_factoryConfig = new FactoryConfigFile();


            // Starting state: no open stream, no device data read yet, idle with no result; the
            // version getters return empty strings while their fields are null.
            BinFileHandle = null;
            SerialNumber = null;
            FromBootCodeVersion = null;
            FromFirmwareVersion = null;
            ProgControl = new ProgControlRecord();
            CurState = UploadState.Idle;
            // Both times start equal, so GetProgrammingDuration returns "00:00.000" until the
            // caller sets them.
            ProgrammingStartTime = ProgrammingEndTime = System.DateTime.Now;
            UploadResultCode = UploadResultCode.None;
        }

        /// <summary>
        /// Runs when the instance is finalized and removes every .fwb file in the user's temporary
        /// folder, including ones this process did not create.
        /// </summary>
        ~Manager()
        {
            //delete all *.fwb files in %Temp% folder
            string tempPath = Path.GetTempPath();
            // The search pattern is "*" plus ".fwb", matching the names built by the
            // HexFilenameAndPath setter.
            string[] binFilenames = Directory.GetFiles(tempPath, "*"+Manager.BinaryFileExtension);
            foreach (string binFilename in binFilenames)
            {
                FileUtils.FileDelete(binFilename);
            }
        }
        #endregion Constructor, Destructor


		#region Properties
            #region Binary File Related
		    /// <summary>
		    /// binary file handle
		    /// </summary>
		    public FileStream BinFileHandle { get; private set; }

		    /// <summary>
		    /// binary file name and path
		    /// </summary>
		    public string BinaryFilenameAndPath { get; private set; }
            #endregion Binary File Related //end of region

            #region Hex File Related
		    /// <summary>
		    /// Hex file name and path for the device type to be upgraded
		    /// </summary>
		    private string _hexFilenameAndPath;
		    /// <summary>
		    /// Setting this property parses the file name and fills SelectedDeviceIdStr, Code,
		    /// BinaryFilenameAndPath and the target version. The name is expected as
		    /// DEVICEID_KIND_VERSION; for example "C:\fw\G61_APP_V1.2.HEX" gives device id "G61",
		    /// Code App, temporary file "G61_APP_V1.2.fwb" and ToFirmwareVersion "V1.2".
		    /// </summary>
		    public string HexFilenameAndPath
		    {
			    get { return _hexFilenameAndPath; }
                set
                {
				    _hexFilenameAndPath = value;
                    // A null or empty value is stored but leaves the previously parsed device id,
                    // code, version and binary path as they were.
                    if (string.IsNullOrEmpty(_hexFilenameAndPath))
                        return;
                
                    // the name is parsed in upper case; the path keeps its case for case-sensitive file systems
                    string upperFilenameAndPath = _hexFilenameAndPath.ToUpper();

                    //set the current code (Boot/App) state as undefined                
                    this.Code = FirmwareType.Undefined;
                    // Code and version are cleared before parsing so that a name that fails part
                    // way leaves no values from the previous file.
                    _toFirmwareVersion = null;

                    //parse the device info through _hexFilename property
                    try
                    {
                        // Only the upper-case copy is parsed, so device ids and "BOOT"/"APP" match
                        // the upper-case keys and literals below whatever case the user typed.
                        string filename = Path.GetFileName(upperFilenameAndPath);
                        if (string.IsNullOrEmpty(filename))
                            return;


                        // The temporary file keeps the source name and only swaps the extension,
                        // so the same code file always maps to the same .fwb path;
                        // IsConversionRequired relies on this to reuse an earlier conversion.
                        string binaryFilename = Path.ChangeExtension(filename, Manager.BinaryFileExtension);
                        BinaryFilenameAndPath = Path.GetTempPath() + binaryFilename;

                        string fileNameWitoutExt = Path.GetFileNameWithoutExtension(upperFilenameAndPath);
                        if (string.IsNullOrEmpty(fileNameWitoutExt))
                           return;

                        // One index runs through both loops: after the first loop it points at the
                        // first '_', and after the second at the next one, which is where the
                        // version starts.
                        int i;
                        string deviceIdStr = string.Empty;

                        //extract device Id 
                        for (i = 0; i <= fileNameWitoutExt.Length; i++)
                        {
                            //delimiter check
                            if (fileNameWitoutExt[i] == '_')
                                break;
                            //build device Id 
                            deviceIdStr += fileNameWitoutExt[i];
                        }
                        //set the device Id
                        SelectedDeviceIdStr = deviceIdStr;


                        //extract firmware type
                        string firmwareType = string.Empty;
                        // Steps past the underscore that ended the device id, so the code kind
                        // begins on the next character.
                        ++i;//bypass delimiter
                        for (; i <= fileNameWitoutExt.Length; i++)
                        {
                            //delimiter check
                            if (fileNameWitoutExt[i] == '_')
                                break;
                            //build firmware type 
                            firmwareType += fileNameWitoutExt[i];
                        }
                        // "BOOT" and "APP" match exactly; with "G61_APP_V1.2" the second loop
                        // stops at index 7 with firmwareType "APP".
                        if (firmwareType == "BOOT")
                        {
                            this.Code = FirmwareType.Boot;
                        }
                        else if (firmwareType == "APP")
                        {
                            this.Code = FirmwareType.App;
                        }
                        //only TX312 does not have "APP" literal included in the file name
                        else if (this.SelectedDeviceType == DeviceType.Undefined || 
                                this.SelectedDeviceType == DeviceType.TX312)
                        {
                            // Here the second field must be "TX312" and the three characters after
                            // the next underscore must be "APP"; for "X_TX312_APP1" the index sits
                            // at 7, characters 8 to 10 read "APP", and the index moves to 10, so
                            // the version becomes "1".
                            if ("TX312" == firmwareType)
                            {
                                // Bounds check so the three look-ahead reads stay inside the name.
                                if (i + 3 <= fileNameWitoutExt.Length)
                                {
                                    if (fileNameWitoutExt[i + 1] == 'A' &&
                                        fileNameWitoutExt[i + 2] == 'P' &&
                                        fileNameWitoutExt[i + 3] == 'P')
                                    {
                                        this.Code = FirmwareType.App;
                                        i += 3;
                                    }
                                    else
                                    {
                                        this.Code = FirmwareType.Undefined;
                                    }
                                }
                                else
                                    this.Code = FirmwareType.Undefined;

                            }
                            else
                            {
                                this.Code = FirmwareType.Undefined;
                            }
                        }
                        else
                        {
                            this.Code = FirmwareType.Undefined;
                        }


                        // Everything after the character at the index is the version; for
                        // "G61_APP_V1.2" the index is 7, so Substring(8, 4) gives "V1.2".
                        _toFirmwareVersion = fileNameWitoutExt.Substring(i + 1, fileNameWitoutExt.Length - (i + 1));
                        // A leading V is dropped from the stored version because the version
                        // getters add one back.
                        if (_toFirmwareVersion.ToUpper().StartsWith("V"))
                        {
                            _toFirmwareVersion = _toFirmwareVersion.Substring(1, _toFirmwareVersion.Length - 1);
                        }
                    }
                    catch
                    {
                        // Any exception while parsing clears the path, the binary path, the device
                        // id, the code and the version together, so IsHexFilenameAndPathValid then
                        // returns false.
                        _hexFilenameAndPath = string.Empty;
                        BinaryFilenameAndPath = string.Empty;
                        SelectedDeviceIdStr = string.Empty;
                        this.Code = FirmwareType.Undefined;
                        _toFirmwareVersion = null;                    
                    }
                }
            }

            /// <summary>
            /// True only for a non-empty path whose name gave a device id, whose extension is .A79,
            /// .HEX or .BIN in any case, and whose parsed code is App. Boot and Undefined are both
            /// rejected here, and whether the device id is in the lookup maps is not tested.
            /// </summary>
            public bool IsHexFilenameAndPathValid
            {
                get 
                {
                    if (string.IsNullOrEmpty(this.HexFilenameAndPath))
                        return false;

                    if (string.IsNullOrEmpty(SelectedDeviceIdStr))
                        return false;

                    //test extension
                    string extension = Path.GetExtension(this.HexFilenameAndPath);
                    // The extension constants are upper case, so the extension is upper-cased
                    // before it is compared.
                    extension = extension.ToUpper();
                    if (extension != Manager.IntelA79FileExtension && extension != Manager.IntelHexFileExtension && extension != Manager.TrueBinaryFileExtension)
                        return false;
 
                    
                    //test code, undefined is not allowed
                    if (this.Code == FirmwareType.Undefined)
                        return false;

                    //device is valid, but the code is not ... we do not allow boot code upgrade
                    if (this.Code == FirmwareType.Boot)
                        return false;
                    return true;
                }
             }
            #endregion Hex File Related //end of region

            #region Current Device
		    /// <summary>
		    /// Current Device description
		    /// </summary>
		    public string SelectedDeviceIdStr { get; private set; }
		    /// <summary>
		    /// Worked out from SelectedDeviceIdStr on each read; an unknown or empty id gives
		    /// DeviceType.Undefined.
		    /// </summary>
		    public DeviceType SelectedDeviceType
		    {
			    get
			    {
				    return GetDeviceType(SelectedDeviceIdStr);
			    }
		    }
		    /// <summary>
		    /// Worked out the same way through the model map; IsValidBinaryFileImpl and
		    /// LoadProgramControlImpl use it to pick the G6 addresses.
		    /// </summary>
		    public ModelType SelectedModelType
		    {
			    get
			    {
                    return GetModelType(SelectedDeviceIdStr);
			    }
		    }
            #endregion Current Device //end of region

            #region Upgrade State Related
            /// <summary>
		    /// Firmware type to be upgraded Boot, App or none
		    /// </summary>
		    public FirmwareType Code { get; private set; }
		    
		    /// <summary>
		    /// Set by callers; IsValidBinaryFileImpl accepts a boot image only when this is true,
		    /// and it is false by default.
		    /// </summary>
		    public bool IsBootUpgradeFromCommand;
            /// <summary>
		    /// upload protocol type
		    /// </summary>
		    public FirmwareUpdater.Utilities.ProtocolType Protocol
		    {
			    get 
			    {
                    // SDI devices get the Enhanced protocol and every other type, including
                    // Undefined, gets Standard; the value is passed to the Intel hex converter, so
                    // it can change the produced .fwb.
                    if (this.SelectedDeviceType == DeviceType.SDI)
                    {
                        return FirmwareUpdater.Utilities.ProtocolType.Enhanced;
                    }
                    else
                    {
                        return FirmwareUpdater.Utilities.ProtocolType.Standard;
                    }
			    }
            }

            /// <summary>
		    /// current status of checksum (disabled, enabled successfuly, enabled unsuccessfuly)
		    /// </summary>
		    private ChecksumState _checksum;
		    /// <summary>
		    /// Plain storage for the checksum state; nothing in this class reads it except
		    /// ToString.
		    /// </summary>
		    public ChecksumState Checksum
		    {
			    get { return _checksum; }
			    set { _checksum = value; }
		    }
            /// <summary>
		    /// Programming control record.
		    /// </summary>
		    public ProgControlRecord ProgControl { get; set; }

            /// <summary>
		    /// Checks if programming has started already
		    /// </summary>
		    private bool _hasProgrammingStarted;
		    /// <summary>
		    /// Plain flag for callers; this class only shows it in ToString.
		    /// </summary>
		    public bool HasProgrammingStarted
		    {
			    get { return _hasProgrammingStarted; }
			    set { _hasProgrammingStarted = value; }
		    }
		    /// <summary>
		    /// programming start time
		    /// </summary>
		    private System.DateTime _programmingStartTime;
		    /// <summary>
		    /// Set by callers around the upload; GetProgrammingDuration subtracts the start from
		    /// the end.
		    /// </summary>
		    public System.DateTime ProgrammingStartTime
		    {
			    get { return _programmingStartTime; }
			    set { _programmingStartTime = value; }
		    }
		    /// <summary>
		    /// time when programming was finished
		    /// </summary>
		    private System.DateTime _programmingEndTime;
		    public System.DateTime ProgrammingEndTime
		    {
			    get { return _programmingEndTime; }
                set { _programmingEndTime = value; }
            }



            /// <summary>
            /// current state of the FirmwareUpdater Engine
            /// </summary>
            private UploadState _curState;
            /// <summary>
            /// Upload state; failed content validation puts it back to Idle.
            /// </summary>
            public UploadState CurState
            {
                get { return _curState; }
                set { _curState = value; }
            }  
            #endregion Upgrade State Related //end of region

        #region Firmware Versions
		    /// <summary>
		    /// old firmware version read from the device
		    /// </summary>
		    private string _fromBootstrapVersion;
		    /// <summary>
		    /// Returns the stored version with a "V" prefix, or an empty string when none has been
		    /// read, so callers never get null.
		    /// </summary>
		    public string FromBootCodeVersion
		    {
			    get
			    {
                    if (string.IsNullOrEmpty(_fromBootstrapVersion))
                        return string.Empty;
				    return "V" + _fromBootstrapVersion;
			    }
                set { _fromBootstrapVersion = value; }
            }
		    /// <summary>
		    /// new firmware version extracted from code file name
		    /// </summary>
		    private string _toFirmwareVersion;
		    /// <summary>
		    /// Read-only, because only the HexFilenameAndPath setter fills the field; the setter
		    /// strips a leading V so this getter does not return "VV1.2".
		    /// </summary>
		    public string ToFirmwareVersion
		    {
			    get
			    {
                    if (string.IsNullOrEmpty(_toFirmwareVersion))
                        return string.Empty;
				    return "V" + _toFirmwareVersion;
			    }
            }
		    /// <summary>
		    /// new firmware version read from the device
		    /// </summary>
		    private string _fromFirmwareVersion;
		    /// <summary>
		    /// Same V-prefix rule as the other version getters; the value is set from outside after
		    /// reading the device.
		    /// </summary>
		    public string FromFirmwareVersion
		    {
			    get
			    {
                    if (string.IsNullOrEmpty(_fromFirmwareVersion))
                        return string.Empty;
				    return "V" + _fromFirmwareVersion;
			    }
                set { _fromFirmwareVersion = value; }
            }
		    /// <summary>
		    /// serial number
		    /// </summary>
		    private string _serialNumber;
		    public string SerialNumber
		    {
			    get { return _serialNumber; }
			    set { _serialNumber = value; }
		    }
            #endregion //end of region

        /// <summary>
        /// Returns a new array, so callers cannot change the stored device type list through it.
        /// </summary>
        public DeviceType[] DeviceTypes
        {
            get
            {
                return s_deviceTypes.ToArray();
            }
        }
        #endregion Properties //end of region


        #region Methods
        /// <summary>
        /// The stream counts as open while BinFileHandle is set; CloseBinaryFileStream clears it.
        /// </summary>
        public bool IsBinaryFileStreamOpen()
        {
            return null != BinFileHandle;
        }

        /// <summary>
        /// true if HEX is to be converted in BIN & BIN is not yet generated; false otherwise
        /// </summary>
        public bool IsConversionRequired()
        {
            // Both paths must have an extension, otherwise the check throws a ManagerException.
            // Only whether the temporary .fwb exists decides the result, so a file left from an
            // earlier conversion with the same name is reused as it is.
            try
            {
                //convert if the bin file does not exists
                string hexExtension = Path.GetExtension(this.HexFilenameAndPath);
                if (string.IsNullOrEmpty(hexExtension))
                    throw new Exception("Filename is not valid.");

                string binExtension = Path.GetExtension(this.BinaryFilenameAndPath);
                if (string.IsNullOrEmpty(binExtension))
                    throw new Exception("Filename is not valid.");

                // Returns true when the temporary file is missing, meaning it still has to be
                // converted or copied.
                return !File.Exists(this.BinaryFilenameAndPath);
            }
            catch (ManagerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ManagerException(ex);
            }
        }

        /// <summary>
        /// Checks both paths, then converts or copies if needed and opens the result. Returns false
        /// only when the Intel hex conversion reports failure; any other error, such as a missing
        /// source file, comes out as a ManagerException.
        /// </summary>
        public bool ConvertAndOpenBinaryFileStream()
        {
            try
            {
                //we don't have bin, we have to create one
                string hexExtension = Path.GetExtension(this.HexFilenameAndPath);
                if (string.IsNullOrEmpty(hexExtension))
                    throw new Exception("Filename is not valid.");

                string binExtension = Path.GetExtension(this.BinaryFilenameAndPath);
                if (string.IsNullOrEmpty(binExtension))
                    throw new Exception("Filename is not valid.");

                return ConvertAndOpenBinaryFileStreamImpl();                
             }
            catch (ManagerException)
            {
                // A ManagerException from inner calls is passed on unchanged so it is not wrapped
                // a second time.
                throw;
            }
            catch (Exception ex)
            {
               throw new ManagerException(ex);
            }

        }

        /// <summary>
        /// Opens the file without converting when the .fwb already exists; otherwise .BIN files are
        /// copied over any file with that name and the other formats go through IntelHex.
        /// </summary>
        private bool ConvertAndOpenBinaryFileStreamImpl()
        {
            if (this.IsConversionRequired())
            {
                string fileExtension = Path.GetExtension(this.HexFilenameAndPath);

                if (fileExtension != Manager.TrueBinaryFileExtension)
                {
                    if (!IntelHex.ConvertFileFromIntelToBinary(this.HexFilenameAndPath, this.BinaryFilenameAndPath, this.Protocol))
                        return false;
                }
                else
                {
                    File.Copy(this.HexFilenameAndPath, this.BinaryFilenameAndPath, true);
                }
            }
            
            // The size is taken before opening and stored in ProgControl.FileSizeB, which the
            // validation code also uses as the sent size on failure.
            ProgControl.FileSizeB = FileUtils.GetFileSizeInBytes(this.BinaryFilenameAndPath);
            this.BinFileHandle = File.OpenRead(this.BinaryFilenameAndPath); 
            // The stream starts at offset 0, so the validation and header reads below begin with
            // the image's first bytes.
            this.BinFileHandle.Seek(0, SeekOrigin.Begin);             
            return true;
        }


        /// <summary>
        /// Closes and forgets the stream; calling it again, or with no open stream, does nothing.
        /// </summary>
        public void CloseBinaryFileStream()
        {
            if (this.BinFileHandle != null)
            {
                this.BinFileHandle.Close();
                this.BinFileHandle = null;
            }
        }

        /// <summary>
        /// Needs an open stream. The name check runs first and, through &amp;&amp;, the content
        /// check that reads from the file only runs when the name check passes.
        /// </summary>
        public bool IsValidBinaryFile()
        {
            try
            {
                if (BinFileHandle == null)
                    throw new Exception("Binary file is not open.");

                return this.IsValidBinaryFileNameImpl() && this.IsValidBinaryFileImpl();           
            }
            catch (ManagerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ManagerException(ex);
            }
        }

        /// <summary>
        /// Accepts only a name that gave a device id and an App code; a Boot code and an unparsed
        /// name each log their own error and return false.
        /// </summary>
        private bool IsValidBinaryFileNameImpl()
        {
            if (!String.IsNullOrEmpty(this.SelectedDeviceIdStr) &&
                this.Code != FirmwareType.Undefined)
            {
                //test code -> bootstrap is not allowed 
                if (this.Code == FirmwareType.Boot)
                {
                    s_updaterDiagLog.AddError("The upload of boot code not supported!");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                s_updaterDiagLog.AddError("The code file does not comply with the code file naming protocol!");
                return false;
            }
        }

        /// <summary>
        /// Reads the first four bytes of the image as the load address and compares it with the
        /// address expected for the code kind and model. SDI images are accepted without reading,
        /// because their first bytes start a segment table rather than an address. On success the
        /// stream goes back to offset 0.
        /// </summary>
        private bool IsValidBinaryFileImpl()
        {
            //Device list is Ok, now look into the file first word that containes a lodeing address
            byte[] uploadAddress = new byte[UploadAddressSize];
            if (this.SelectedDeviceType == DeviceType.SDI)
            {
                return true; //for SDI devices we do not know the offset (code partition since the prog file is segmented)
            }

            // A short read means the image is under four bytes; the sent size is then set to the
            // file size and validation fails.
            ushort readBytesNum = FileUtils.FileRead(this.BinFileHandle, ref uploadAddress, 0, UploadAddressSize);
            if (readBytesNum != UploadAddressSize)
            {
                s_updaterDiagLog.AddError("Failed to read the upload First_Word from the file");                
                ProgControl.SentProgDataSize = ProgControl.FileSizeB;
                return false;
            }

            // Builds one unsigned value from the four bytes, which is then compared with the fixed
            // start addresses.
            uint loadAddress = MiscUtils.ValueFromBytesInBigEndian(uploadAddress, UploadAddressSize);

            bool validationSuccessful = true;
            string errorMsg = string.Empty;
            switch (this.Code)
            {
                case FirmwareType.Boot:
                    // A boot image is refused unless IsBootUpgradeFromCommand has been set.
                    if (!Manager.Instance.IsBootUpgradeFromCommand)
                    {
                        validationSuccessful = false;
                        errorMsg = "The upload of boot code not supported!";                        
                    }                    
                    else if (Manager.Instance.SelectedDeviceType == DeviceType.AirTalk)
                    {
                        // AirTalk boot images must load at 0x400000, the same value as
                        // RVT2BootStartAddr.
                        if (loadAddress != 0x400000)
                        {
                            errorMsg = "Upload aborted. Invalid AirTalk boot code load address!";
                            validationSuccessful = false;
                        }
                    }
                    else if (Manager.Instance.SelectedDeviceType != DeviceType.AirTalk)
                    {
                        // Non-AirTalk boot images must start at 0x1000000, or 0x8000000 for the G6
                        // model.
                        UInt32 bootStartAddr = NormalBootStartAddr;                        
                        if(SelectedModelType == ModelType.G6)
                        {                            
                            bootStartAddr = G6BootStartAddr; 
                        }    
                        if (loadAddress != bootStartAddr)
                        {
                            errorMsg = "Upload aborted. Invalid boot code load address!";
                            validationSuccessful = false;
                        }
                    }
                    else //SDI devices (they do not have the boot code upload)
                    {
                        errorMsg = "Upload aborted. Unsupported device for the boot code update";
                        validationSuccessful = false;
                    }
                    break;

                case FirmwareType.App:
                    if (this.SelectedDeviceType == DeviceType.AirTalk)
                    { 
                        // 0x404000 is RVT2BootStartAddr plus 0x4000, the same value as
                        // RVT2AppStartAddr.
                        if (loadAddress != 0x404000)
                        {
                            errorMsg = "Upload aborted. Invalid AirTalk application load address!";
                            validationSuccessful = false;
                        }
                    }
                    else if (Manager.Instance.SelectedDeviceType != DeviceType.AirTalk)
                    {
                        // Application images start 0x4000 past the boot area: 0x1004000 normally,
                        // or 0x8004000 for the G6 model.
                        UInt32 appStartAddr = NormalAppStartAddr ;
                        if(SelectedModelType == ModelType.G6)
                        {                            
                             appStartAddr = G6AppStartAddr;
                        }     
                        if(loadAddress != appStartAddr)
                        {
                            errorMsg = "Upload aborted. Invalid application load address!";
                            validationSuccessful = false;
                        }
                    }
                    else    //SDI devices (they do not have the boot code upload)
                    {
                        errorMsg = "Upload aborted. Unsupported device for application update";
                        validationSuccessful = false;
                    }
                    break;
                default:
                    // Any code kind other than Boot or App fails here.
                    errorMsg = "Upload aborted. Unsupported device for application update";
                    validationSuccessful = false;
                    break;
            }

            // On any mismatch the error is logged, the sent size is set to the whole file size and
            // the state returns to Idle before false is returned.
            if (!validationSuccessful)
            {
                s_updaterDiagLog.AddError(errorMsg);
                Manager.Instance.ProgControl.SentProgDataSize = Manager.Instance.ProgControl.FileSizeB;
                Manager.Instance.CurState = UploadState.Idle;
                return false;
            }

            //reset the current file read pointer 
            FileUtils.FileSeek(Manager.Instance.BinFileHandle, 0, SeekOrigin.Begin);
            return true;
        }

        /// <summary>
        /// Needs an open stream; reads the upload header into ProgControl and wraps any failure in
        /// a ManagerException.
        /// </summary>
        public void LoadProgramControl()
        {
            try
            {
                if (BinFileHandle == null)
                    throw new Exception("Binary file is not open!");

                LoadProgramControlImpl();
            }
            catch (ManagerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ManagerException(ex);
            }
        }

        /// <summary>
        /// Runs only while ProgControl.IsReprogramming is false and sets it to true at the end, so
        /// calling it again does not read the header a second time. Each read adds its byte count
        /// to TotalReadSize, leaving the stream just past the header.
        /// </summary>
        private static void LoadProgramControlImpl()
        {
            byte[] segmentInfoBytes = new byte[4];
            byte[] fourBytes = new byte[4];
            if (!Manager.Instance.IsBinaryFileStreamOpen())
                throw new Exception("Binary file stream is not open!");

            if (!Manager.Instance.ProgControl.IsReprogramming)
            {
                ushort readBytesNum;
                //For SDI use 1st word to read the number of sagments and for the first segmnent the addr & len
                if (Manager.Instance.SelectedDeviceType == DeviceType.SDI)
                {
                    // SDI images start with a segment table: two bytes giving the segment count,
                    // then four bytes of address and four bytes of length for the first segment,
                    // ten bytes in all.
                    readBytesNum = FileUtils.FileRead(Manager.Instance.BinFileHandle, ref segmentInfoBytes, 0, 2);
                    Manager.Instance.ProgControl.TotalReadSize += readBytesNum;
                    if (readBytesNum != 2)
                    {
                        throw new Exception("Failed to read total segment number from the file");
                    }

                    // The two bytes are joined high byte first; bytes 0x00 and 0x03 give 3
                    // segments.
                    Manager.Instance.ProgControl.TotalSegmentNbr = (ushort)((segmentInfoBytes[0] << 8) + segmentInfoBytes[1]);

                    readBytesNum = FileUtils.FileRead(Manager.Instance.BinFileHandle, ref fourBytes, 0, UploadAddressSize);
                    Manager.Instance.ProgControl.TotalReadSize += readBytesNum;
                    if (readBytesNum != UploadAddressSize)
                    {
                        throw new Exception("Failed to read the address of the current segment from the file");
                    }

                    readBytesNum = FileUtils.FileRead(Manager.Instance.BinFileHandle, ref segmentInfoBytes, 0, 4);
                    Manager.Instance.ProgControl.TotalReadSize += readBytesNum;
                    if (readBytesNum != 4)
                    {
                        throw new Exception("Failed to read the length of the current segment from the file");
                    }

                    // The first segment's length starts the segment counters; its number is 1 and
                    // none of it has been read yet.
                    Manager.Instance.ProgControl.CurSegmentTotalSize = (int)MiscUtils.ValueFromBytesInBigEndian(segmentInfoBytes, 4);
                    Manager.Instance.ProgControl.CurSegmentNbr = 1;
                    Manager.Instance.ProgControl.CurSegmentReadSize = 0;
                }
                //all other device types don't have 1st word as number of segments, they have 1st word as upload address
                else
                {
                    // Other device types start with only the four-byte load address.
                    readBytesNum = FileUtils.FileRead(Manager.Instance.BinFileHandle, ref fourBytes, 0, UploadAddressSize);
                    Manager.Instance.ProgControl.TotalReadSize += readBytesNum;
                    if (readBytesNum != UploadAddressSize)
                    {
                        throw new Exception("Wrong upload address read from the file");
                    }
                    //if this is boot load case no matter what address is in the file use fixed values
                    if (Manager.Instance.Code == FirmwareType.Boot)
                    {
                        if (Manager.Instance.SelectedDeviceType == DeviceType.AirTalk)
                        {
                            fourBytes = Extension.ToBigEndianBytes(RVT2BootStartAddr, 4);
                        }
                        else if (Manager.Instance.SelectedModelType == ModelType.G6)
                        {
                            fourBytes = Extension.ToBigEndianBytes(G6BootStartAddr, 4);
                        }
                        else
                        {
                            fourBytes = Extension.ToBigEndianBytes(NormalBootStartAddr, 4);
                        }
                    }
                }
                
                Manager.Instance.ProgControl.IsReprogramming = true;
                // fourBytes holds either the SDI segment address or the load address chosen above,
                // and becomes both the start address and the first address to program.
                Manager.Instance.ProgControl.StartProgAddr = MiscUtils.ValueFromBytesInBigEndian(fourBytes, UploadAddressSize);
                Manager.Instance.ProgControl.CurProgAddr = Manager.Instance.ProgControl.StartProgAddr;
            }
        }

        /// <summary>
        /// returns the program download test duration as a string, prints without hours
        /// if the time is smaller than 1 hour, prints any leading zeros
		/// if the time is HH:MM:SS.MMM or MM:SS.MMM this will be the format
        /// </summary>
        public string GetProgrammingDuration()
        {
            // Uses only the hours, minutes, seconds and milliseconds parts of the span. For
            // example, 65.25 seconds gives "01:05.250" and 1 h 2 min 3.004 s gives "01:02:03.004".
            System.TimeSpan ProgrammingTest = Manager.Instance.ProgrammingEndTime - Manager.Instance.ProgrammingStartTime;
            return (ProgrammingTest.Hours != 0 ? ProgrammingTest.Hours.ToString("00") + ":" : String.Empty)
                    + ProgrammingTest.Minutes.ToString("00")
                    + ":"
                    + ProgrammingTest.Seconds.ToString("00")
                    + "."
                    + ProgrammingTest.Milliseconds.ToString("000");
        }
        #endregion Methods    //end of region //end of region


        #region Static Methods

        /// <summary>
        /// Returns Undefined for a null, empty or unknown id instead of throwing, so the properties
        /// that call it are safe to read before a file is chosen.
        /// </summary>
        private static DeviceType GetDeviceType(string deviceIdStr)
        {
            if (string.IsNullOrEmpty(deviceIdStr))
                return DeviceType.Undefined;

            if (false == s_deviceIdToDeviceTypeMap.ContainsKey(deviceIdStr))
                return DeviceType.Undefined;
             
            return s_deviceIdToDeviceTypeMap[deviceIdStr];
        }

        /// <summary>
        /// Same lookup rules as GetDeviceType, but through the model map.
        /// </summary>
        private static ModelType GetModelType(string deviceIdStr)
        {
            if (string.IsNullOrEmpty(deviceIdStr))
                return ModelType.Undefined;

            if (false == s_deviceIdToModelTypeMap.ContainsKey(deviceIdStr))
                return ModelType.Undefined;  
            
            return s_deviceIdToModelTypeMap[deviceIdStr];
        }

        /// <summary>
        /// For SDI the list is built from the port names SDIPortMgr reports, keeping only "A" to
        /// "D". For the three telemetry families a G5 logger type allows only TelemA; otherwise the
        /// stored telemetry list is returned. Any other type gives an empty list.
        /// </summary>
        public List<PortType> GetPorts(DeviceType deviceType)
        {
            List<PortType> ports = new List<PortType>();
            if (DeviceType.SDI == deviceType)
            {
                string[] sdiPorts = FirmwareUpdater.Hardware.SDIPortMgr.GetPortNames();
                foreach (string port in sdiPorts)
                {
                    if ("A" == port)
                        ports.Add(PortType.SDIA);
                    if ("B" == port)
                        ports.Add(PortType.SDIB);
                    if ("C" == port)
                        ports.Add(PortType.SDIC);
                    if ("D" == port)
                        ports.Add(PortType.SDID);
                }
            }
            else if (DeviceType.AirTalk == deviceType || DeviceType.GOES == deviceType || DeviceType.Ubicom == deviceType)
            {
                if ("G5" == GetLoggerType())
                    ports.Add(PortType.TelemA);
                else
                    ports = (!Manager.s_deviceTypeToPortMap.ContainsKey(deviceType) ? null : Manager.s_deviceTypeToPortMap[deviceType]);
            }

            return ports;
        }

        /// <summary>
        /// Reverse lookup from model to the device id used in file names; Undefined or an unmapped
        /// model gives an empty string.
        /// </summary>
        public string GetDeviceIdStr(ModelType modelType)
        {
            if (modelType == ModelType.Undefined)
                return string.Empty;

            if (false == s_modelTypeToDeviceIdMap.ContainsKey(modelType))
                return string.Empty;

            return s_modelTypeToDeviceIdMap[modelType];
        }

        /// <summary>
        /// Returns null for a family with no entry; the returned list is the stored one, not a
        /// copy.
        /// </summary>
        public List<ModelType> GetModels(DeviceType deviceType)
        {
            if( false == s_deviceTypeToModelMap.ContainsKey(deviceType))
                return null;

            return s_deviceTypeToModelMap[deviceType];  	
        }

        /// <summary>
        /// Returns an empty string when no configuration object exists; GetPorts compares the value
        /// with "G5".
        /// </summary>
        public string GetLoggerType()
        {
            if (s_factoryConfig == null)
                return string.Empty;
            return s_factoryConfig.LoggerType;
        }
        #endregion


        #region ToString
        /// <summary>
        /// Builds a multi-line status text, one "label : value" pair per line with CRLF endings,
        /// from the singleton's current state.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Device Type : " + Manager.Instance.SelectedDeviceIdStr + "\r\n");
            result.Append("Firmware Type : " + Manager.Instance.Code + "\r\n");
            result.Append("Protocol Type : " + Manager.Instance.Protocol + "\r\n");
            result.Append("Is Checksum Enabled : " + Manager.Instance.Checksum + "\r\n");
            result.Append("Has Programming Started : " + Manager.Instance.HasProgrammingStarted + "\r\n");
            result.Append("Current State : " + Manager.Instance.CurState + "\r\n");
            result.Append("To App Version : " + Manager.Instance.ToFirmwareVersion + "\r\n");
            result.Append("From App Version : " + Manager.Instance.FromFirmwareVersion + "\r\n");
            return result.ToString();
        }
        #endregion //end of region


        #region Static Fields
        /// <summary>
        /// Lock object used only by the Instance getter.
        /// </summary>
        private static readonly object s_syncLock = new object();    // Used for Singleton Class
        #endregion //end of region Static Fields

        #region Fields
        /// <summary>
        /// Result fields set by callers; the constructor starts UploadResultCode at None.
        /// </summary>
        public UploadResult UploadResult;
        public UploadResultCode UploadResultCode;
        private static Manager s_instance;                          // Used for Singleton Class
        #endregion //end of region Fields

    }

    #region ManagerException
    /// <summary>
    /// Summary description for ManagerException.
    /// </summary>
    public class ManagerException : Exception
    {
        /// <summary>
        /// Returns the base message, which the constructor fixes as "ManagerException"; the
        /// original error is kept as the inner exception.
        /// </summary>
        public string ErrorMessage
        {
            get { return base.Message; }
        }

        /// <summary>
        /// Wraps any exception so that callers of Manager's public methods can catch one exception
        /// type and read the cause from InnerException.
        /// </summary>
        public ManagerException(Exception e) : base("ManagerException", e) { }
    }
    #endregion //end of region
}
