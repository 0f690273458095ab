#region

using System;
using System.ComponentModel;
using System.Configuration;

#endregion

namespace Evritor.CommonServices
{
    /// <summary>
    /// Each setter stores the value and notifies under its own name, even when the value is
    /// unchanged. All fields start as null.
    /// </summary>
    public class DeviceInfo : NotificationObject
    {
        string _ip;
        string _fw;
        string _hostname;
        string _description;
        string _serialnumber;
        string _type;
        string _hw;
        string _ipPort;
        string _slaveId;
        string _vendorId;/* Vendor ID of the device eg 341 for eTE2300 and 411- EGS etc */
        string _deviceTypeAndVersion;
        public string HostName
        {
            get { return this._hostname; }
            set
            {
                this._hostname = value;
                Notify("HostName");
            }
        }
        public string Description
        {
            get { return this._description; }
            set
            {
                this._description = value;
                Notify("Description");
            }
        }
        public string SerialNumber
        {
            get { return this._serialnumber; }
            set
            {
                this._serialnumber = value;
                Notify("SerialNumber");
            }
        }
        public string Type
        {
            get { return this._type; }
            set
            {
                this._type = value;
                Notify("Type");
            }
        }

        public string IP
        {
            get { return this._ip; }
            set
            {
                this._ip = value;
                Notify("IP");
            }
        }

        public string FW
        {
            get { return this._fw; }
            set
            {
                this._fw = value;
                Notify("FW");
            }
        }

        public string HW
        {
            get { return this._hw; }
            set
            {
                this._hw = value;
                Notify("HW");
            }
        }

        public string IP_Port
        {
            get { return this._ipPort; }
            set
            {
                this._ipPort = value;
                Notify("IP_Port");
            }
        }

        public string VendorId
        {
            get { return this._vendorId; }
            set
            {
                this._vendorId = value;
                Notify("VendorId");
            }
        }

        public string SlaveId
        {
            get { return this._slaveId; }
            set
            {
                this._slaveId = value;
                Notify("SlaveId");
            }
        }

        public string DeviceTypeAndVersion
        {
            get { return this._deviceTypeAndVersion; }
            set
            {
                this._deviceTypeAndVersion = value;
                Notify("DeviceTypeAndVersion");
            }
        }

        /// <summary>
        /// The software version as the device reports it in hex, e.g. 0x0413 for V4.13. A device
        /// in its boot loader reports no major version: (FWNumeric &amp; 0xFF00) == 0.
        /// </summary>
        public int FWNumeric { get; set; }

        /// <summary>
        /// "1" when the device's comms configuration password is set, as discovery reports it.
        /// </summary>
        public string PWSet
        {
            get { return this._pwSet; }
            set
            {
                this._pwSet = value;
                Notify("PWSet", "bPWSet");
            }
        }

        public bool bPWSet
        {
            get { return this._pwSet == "1"; }
        }

        /// <summary>
        /// What the device is missing for the OPC route: its comms configuration password when
        /// it has one set, else its passcode.
        /// </summary>
        public string DisplayPasswordPasscodeText
        {
            get { return bPWSet ? "Comms Config Password Not Entered" : "Passcode Not Entered"; }
        }

        public bool isDeviceFirmwareInBootUpgrade
        {
            get { return (FWNumeric & 0xFF00) == 0; }
        }

        public void UpdateDeviceTypeAndVersion()
        {
            DeviceTypeAndVersion = Type + " " + FW;
        }

        /// <summary>
        /// The same device: the same serial number at the same address.
        /// </summary>
        public bool IsEqual(DeviceInfo other)
        {
            return other != null && other.SerialNumber == SerialNumber && other.IP == IP;
        }

        /// <summary>
        /// The device's network is configured for PROFINET, as its hardware or description
        /// reports.
        /// </summary>
        public bool DoesDeviceRequirePROFINETNetworkWarning()
        {
            return Mentions("PROFINET");
        }

        /// <summary>
        /// A PROFINET device whose address was given by DCP as a temporary one.
        /// </summary>
        public bool IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress()
        {
            return DoesDeviceRequirePROFINETNetworkWarning() && Mentions("TEMPORARY");
        }

        /// <summary>
        /// Configured for DHCP but holding a self-assigned link-local address (169.254.x.x).
        /// </summary>
        public bool DoesDeviceRequireDHCPLinkLocalNetworkWarning()
        {
            return IP != null && IP.StartsWith("169.254.");
        }

        private bool Mentions(string word)
        {
            return (HW + " " + Description).ToUpperInvariant().Contains(word);
        }

        string _pwSet;
    }

    /// <summary>
    /// A plain snapshot with no change notification; both parts stay null until assigned.
    /// </summary>
    public class DeviceStatus
    {
        public Status status { get; set; }
        public Version version { get; set; }
    }

    public class Status
    {
        public string mode { get; set; }
        public string sn { get; set; }
        public string vendorID { get; set; }
        public string deviceID { get; set; }
    }

    /// <summary>
    /// Inside this namespace, Version resolves to this class ahead of System.Version imported by
    /// the using directive. Code that imports both namespaces has to qualify the name.
    /// </summary>
    public class Version
    {
        public string boot { get; set; }
        public string firmware { get; set; }
        public string device { get; set; }
        public string HWversion { get; set; }
        public string SWversion { get; set; }
    }

    /// <summary>
    /// Setters notify on every assignment. The strings start as null and Progress starts at 0 with
    /// no clamping.
    /// </summary>
    public class DiagnosticInfo : NotificationObject
    {
        string _bootVersion;
        string _bootStatus;
        string _firmwareVersion;
        string _firmwareStatus;
        string _deviceVersion;
        string _deviceStatus;
        string _hardwareVersion;
        string _hardwareStatus;
        string _progressInfo;
        int _progress;
        public string BootVersion
        {
            get { return this._bootVersion; }
            set
            {
                this._bootVersion = value;
                Notify("BootVersion");
            }
        }
        public string BootStatus
        {
            get { return this._bootStatus; }
            set
            {
                this._bootStatus = value;
                Notify("BootStatus");
            }
        }
        public string FirmwareVersion
        {
            get { return this._firmwareVersion; }
            set
            {
                this._firmwareVersion = value;
                Notify("FirmwareVersion");
            }
        }
        public string FirmwareStatus
        {
            get { return this._firmwareStatus; }
            set
            {
                this._firmwareStatus = value;
                Notify("FirmwareStatus");
            }
        }
        public string DeviceVersion
        {
            get { return this._deviceVersion; }
            set
            {
                this._deviceVersion = value;
                Notify("DeviceVersion");
            }
        }
        public string DeviceStatus
        {
            get { return this._deviceStatus; }
            set
            {
                this._deviceStatus = value;
                Notify("DeviceStatus");
            }
        }
        public string HardwareVersion
        {
            get { return this._hardwareVersion; }
            set
            {
                this._hardwareVersion = value;
                Notify("HardwareVersion");
            }
        }
        public string HardwareStatus
        {
            get { return this._hardwareStatus; }
            set
            {
                this._hardwareStatus = value;
                Notify("HardwareStatus");
            }
        }
        public string ProgressInfo
        {
            get { return this._progressInfo; }
            set
            {
                this._progressInfo = value;
                Notify("ProgressInfo");
            }
        }

        public int Progress
        {
            get { return this._progress; }
            set
            {
                this._progress = value;
                Notify("Progress");
            }
        }
    }
    /// <summary>
    /// These are public fields, not properties, so assigning them raises no change notification
    /// even though the class derives from NotificationObject.
    /// </summary>
    public class CommsParameter : NotificationObject
    {
        public string IP_Address;
        public string SubnetMask;
        public string IPMode;
    }

    /// <summary>
    /// A plain holder with no change notification. Progressinfo and Status start as empty strings
    /// rather than null, and Logadded and Percentage start as false and 0.
    /// </summary>
    public class UIFirmwareupgradedata
    {
        public FirmwareUpgradeData firmwaredata { get; set; }
        /* Since the firmware upgrade data does not implement notify property change we are using this class to uniquely identify whether the log has been added to the eventlog of
		 * this particular device */
        public  bool Logadded;
       
        public  string Progressinfo="";
        public  int Percentage;
      
        public string Status = "";
    }
    /// <summary>
    /// Holds one device's upgrade state. Defaults come from field initialisers, not setters, so
    /// construction raises no notifications. ProgressInfo starts as "Upgrade not started." and
    /// TemplateName as "NA". Comms retention and row editing start enabled, and selection for
    /// upgrade is enabled but not selected.
    /// </summary>
    public class FirmwareUpgradeData : NotificationObject, IDataErrorInfo
    {
        /* This property will enable the controls such as Combobox and Textbox */
        public bool DiagnosticsInProgress { get; set; }
        public bool EnableSelectForUpgrade
        {
            get { return this._enableSelectForUpgrade; }
            set
            {
                this._enableSelectForUpgrade = value;
                Notify("EnableSelectForUpgrade");
            }
        }
        /* Changing this value would result in  enabling and disabling of the user controls present in gridview's row detail besides the 
         * eye glass control so that user cannot interact with the Textbox and combobox is not being used currently but might be required in some exceptional scenario.
         * So leaving this as it is */
     
        public bool EnableDisableConfigOptionsCombobox
        {
            get { return this._enableDisableConfigOptionsCombobox; }
            set
            {
                this._enableDisableConfigOptionsCombobox = value;
                Notify("EnableDisableConfigOptionsCombobox");
            }
        }
      
        /// <summary>
        /// Like DiagnosticsInProgress, these auto-properties raise no change notification. A
        /// binding sees only the value present when it reads them.
        /// </summary>
        public string DeviceTypeID { get; set; }
        public string DeviceTypeForUpgradePlugin { get; set; }
        public string BonjourService { get; set; }
        public string CloneFile
        {
            get { return this._cloneFile; }
            set
            {
                this._cloneFile = value;
                Notify("CloneFile");
            }
        }
        public bool RetainDeviceCommsParameter
        {
            get { return this._retainDeviceCommsParameter; }
            set
            {
                this._retainDeviceCommsParameter = value;
                Notify("RetainDeviceCommsParameter");
            }
        }

        public ConfigOptions ConfigOptions
        {
            get { return this._configOptions; }
            set
            {
                this._configOptions = value;
                Notify("ConfigOptions");
            }
        }
        public DeviceInfo DeviceInfo
        {
            get { return this._deviceInfo; }
            set
            {
                this._deviceInfo = value;
                Notify("DeviceInfo");
            }
        }
        public DiagnosticInfo DiagnosticInfo
        {
            get { return this._diagnosticInfo; }
            set
            {
                this._diagnosticInfo = value;
                Notify("DiagnosticInfo");
            }
        }
#pragma warning disable CA2235 // Mark all non-serializable fields
        public CommsParameter DeviceCommsParameter
#pragma warning restore CA2235 // Mark all non-serializable fields
        {
            get { return this._deviceComms; }
            set
            {
                this._deviceComms = value;
                Notify("DeviceCommsParameter");
            }
        }
     
        public string Status
        {
            get { return this._status; }
            set
            {
                this._status = value;
                Notify("Status");
            }
        }
        public string StatusColumnToolTip
        {
            get { return this._statusColumnToolTip; }
            set
            {
                this._statusColumnToolTip = value;
                Notify("StatusColumnToolTip");
            }
        }
        public string ProgressInfo
        {
            get { return this._progressInfo; }
            set
            {
                this._progressInfo = value;
                Notify("ProgressInfo");
            }
        }
        public string LogItems
        {
            get { return this._logItems; }
            set
            {
                this._logItems = value;
                Notify("LogItems");
            }
        }
        public string VersionToUpgrade
        {
            get { return this._versionToUpgrade; }
            set
            {
                this._versionToUpgrade = value;
                Notify("VersionToUpgrade");
            }
        }

        public string SuggestedUpgrade
        {
            get { return this._suggestedUpgrade; }
            set
            {
                this._suggestedUpgrade = value;
                Notify("SuggestedUpgrade");
            }
        }

        public bool EnableDisableGridRowEditing
        {
            get { return this._enableDisableGridRowEditing; }
            set
            {
                this._enableDisableGridRowEditing = value;
                Notify("EnableDisableGridRowEditing");
            }
        }

        public bool SelectForUpgrade
        {
            get { return this._selectForUpgrade; }
            set
            {
                this._selectForUpgrade = value;
                Notify("SelectForUpgrade");
            }
        }

        public string TemplateName
        {
            get { return this._templateName; }
            set
            {
                this._templateName = value;
                Notify("TemplateName");
            }
        }
        public bool EnableDisableGridRowDetailsCloneFileBrowseButton
        {
            get { return _enableDisableGridRowDetailsCloneFileBrowseButton; }
            set
            {
                _enableDisableGridRowDetailsCloneFileBrowseButton = value;
                Notify("EnableDisableGridRowDetailsCloneFileBrowseButton");
            }
        }

        /// <summary>
        /// The package's device version in hex, e.g. 0x601 for V6.01.
        /// </summary>
        public int VersionToUpgradeHex { get; set; }
        public string firmwareupfFilePath { get; set; }
        public string NewCommsConfigPassword { get; set; }
        /// <summary>
        /// Set while an upgrade runs on this row, so that its options cannot change.
        /// </summary>
        public bool DisableChangesWhilePerformingUpgrade { get; set; }

        /// <summary>
        /// The device announces the upgrade service rather than Modbus: it waits in its firmware
        /// upgrade (or boot) loader.
        /// </summary>
        public bool IsInFirmwareUpgradeMode()
        {
            return BonjourService != null && BonjourService.Contains("_upgevritor");
        }

        /// <summary>
        /// The clone options apply to the families that keep a clone (EPack, EPC2000); the others
        /// hold ConfIN or NA and their combobox stays disabled. The browse button follows the
        /// choice of a new clone file.
        /// </summary>
        public void UpdateCloneConfigOptionsCombobox()
        {
            EnableDisableConfigOptionsCombobox = ConfigOptions != ConfigOptions.ConfIN && ConfigOptions != ConfigOptions.NA && !DisableChangesWhilePerformingUpgrade;
            EnableDisableGridRowDetailsCloneFileBrowseButton = ConfigOptions == ConfigOptions.UploadNewConfig && !DisableChangesWhilePerformingUpgrade;
        }

        /// <summary>
        /// A choice the row's family does not offer goes back to the family's default.
        /// </summary>
        public void CheckCloneCloneOptionIsValid()
        {
            bool valid = DeviceTypeForUpgradePlugin == "EPackLite" ? ConfigOptions == ConfigOptions.ConfIN
                : DeviceTypeForUpgradePlugin == "Mini8" || DeviceTypeForUpgradePlugin == "3500" ? ConfigOptions == ConfigOptions.NA
                : ConfigOptions != ConfigOptions.ConfIN && (ConfigOptions != ConfigOptions.NA || DeviceTypeForUpgradePlugin == "EPC2000");
            if (!valid)
            {
                ConfigOptions = DefaultConfigOptions();
            }
            UpdateCloneConfigOptionsCombobox();
        }

        /// <summary>
        /// The clone option a row of its family starts with: EPack Lite keeps its configuration
        /// in the device (ConfIN), EPC2000, Mini8 and 3500 have none (NA), others RestoreConfig.
        /// </summary>
        public ConfigOptions DefaultConfigOptions()
        {
            if (DeviceTypeForUpgradePlugin == "EPackLite")
                return ConfigOptions.ConfIN;
            if (DeviceTypeForUpgradePlugin == "EPC2000" || DeviceTypeForUpgradePlugin == "Mini8" || DeviceTypeForUpgradePlugin == "3500")
                return ConfigOptions.NA;
            return ConfigOptions.RestoreConfig;
        }

        /// <summary>
        /// Sets the row up to load only a new clone file: true for the families that keep a clone
        /// (EPack, EPC2000), false for the others, which are left unchanged.
        /// </summary>
        public bool EnablePerformLoadNewCloneFileOnlyOption()
        {
            if (DeviceTypeForUpgradePlugin != "EPack" && DeviceTypeForUpgradePlugin != "EPC2000")
            {
                return false;
            }
            ConfigOptions = ConfigOptions.UploadNewConfig;
            EnableDisableGridRowEditing = false;
            EnableDisableConfigOptionsCombobox = false;
            EnableDisableGridRowDetailsCloneFileBrowseButton = true;
            return true;
        }

        /// <summary>
        /// Leaves the load-new-clone-only setup; with resetConfigOption the row's option goes back
        /// to its family's default.
        /// </summary>
        public void DisablePerformLoadNewCloneFileOnlyOption(bool resetConfigOption)
        {
            if (resetConfigOption)
            {
                ConfigOptions = DefaultConfigOptions();
            }
            EnableDisableGridRowEditing = true;
            UpdateCloneConfigOptionsCombobox();
        }

        public void AppendLogItems(string logItem)
        {
            LogItems += logItem + Environment.NewLine;
        }

        public void DisableAllBeforeStartingUpgradeOperation()
        {
            DisableChangesWhilePerformingUpgrade = true;
            EnableSelectForUpgrade = false;
            EnableDisableGridRowEditing = false;
            UpdateCloneConfigOptionsCombobox();
        }

        public void ReenableAllAfterEndOfUpgradeOperation()
        {
            DisableChangesWhilePerformingUpgrade = false;
            EnableSelectForUpgrade = true;
            EnableDisableGridRowEditing = true;
            UpdateCloneConfigOptionsCombobox();
        }
        public bool DataGridRowDetailsExpand
        {
            get { return _dataGridRowDetailsExpand; }
            set
            {
                _dataGridRowDetailsExpand = value;
                Notify("DataGridRowDetailsExpand");
            }
        }
        public bool DataGridRowDetailsToastPopup
        {
            get { return _dataGridRowDetailsToastPopup; }
            set
            {
                _dataGridRowDetailsToastPopup = value;
                Notify("DataGridRowDetailsToastPopup");
            }
        }

        public string PassCode
        {
            get { return this._passCode; }
            set
            {
                this._passCode = value;
                Notify("PassCode");
            }
        }
        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>

        public string this[string propertyName]
        {
            get
            {
                // Only PassCode is validated, and only the exact empty string fails. Null or a
                // passcode of spaces gives no message. A new instance starts with an empty
                // PassCode, so the message appears as soon as validation is read.
                if (propertyName == "PassCode" && PassCode == "")
                    return "Please enter valid Passcode";
                return string.Empty;
            }
        }
        private string _logItems = "";
        private string _passCode = string.Empty;
        private bool _retainDeviceCommsParameter = true;
        private bool _enableDisableGridRowEditing = true;
        private string _status = string.Empty;
        private string _statusColumnToolTip = string.Empty;
        private string _templateName = "NA";
        private string _cloneFile = string.Empty;
        private string _progressInfo = "Upgrade not started.";

        private int _progress;
        private bool _enableDisableConfigOptionsCombobox = true;
        private bool _enableSelectForUpgrade = true;
        private bool _enableDisableGridRowDetailsCloneFileBrowseButton;
        private bool _dataGridRowDetailsExpand;
        private bool _dataGridRowDetailsToastPopup;
        bool _isTheDeviceAddedbyNetworkScanning;
        /// <summary>
        /// Independent of DiagnosticInfo.Progress; setting one does not change the other. Any int
        /// is stored without clamping.
        /// </summary>
        public int Progress
        {
            get { return this._progress; }
            set
            {
                this._progress = value;
                Notify("Progress");
            }
        }
        public bool IsTheDeviceAddedbyNetworkScanning
        {
            get { return this._isTheDeviceAddedbyNetworkScanning; }
            set
            {
                this._isTheDeviceAddedbyNetworkScanning = value;
                Notify("IsTheDeviceAddedbyNetworkScanning");
            }
        }
        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        public string Error
        {
            // No object-level error is ever reported; only the per-property messages from the
            // indexer are used.
            get { return null; }
        }

        private DeviceInfo _deviceInfo;
        private DiagnosticInfo _diagnosticInfo;
        private CommsParameter _deviceComms;
        private ConfigOptions _configOptions;
        private string _versionToUpgrade;
        private string _suggestedUpgrade;
        private bool _selectForUpgrade;
    }

    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one PropertyChanged per name, in the order given, on every call, with no check
        /// that the value changed. With no subscriber nothing is raised. The names are string
        /// literals, so a setter whose literal differs from its property name leaves bindings to
        /// that property stale.
        /// </summary>
        protected virtual void Notify(params string[] properties)
        {
            if (PropertyChanged != null)
                foreach (var property in properties)
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Forwards an explicit array so the call binds to the params overload. Passing the bare
        /// string here would bind back to this overload and recurse without end.
        /// </summary>
        protected virtual void Notify(string propertyName)
        {
            Notify(new[] { propertyName });
        }
    }

    /// <summary>
    /// The assignments repeat the default value of bool, so a new instance has every flag false
    /// with or without them.
    /// </summary>
    public class UpgradeOptions
    {
        public UpgradeOptions() //This is just a POCO object with default ctor.Since there is no logic to implement this need not be tested
        {
            BootUpgradeFound = false;
            DeviceUpgradeFound = false;
            FirmwareUpgradeFound = false;
            DeviceDowngrade = false;
            BootUpgradeRqd = false;
            FirmwareUpgradeRqd = false;
            DeviceUpgradeRqd = false;
        }
        public bool BootUpgradeFound { get; set; }
        public bool FirmwareUpgradeFound { get; set; }
        public bool DeviceUpgradeFound { get; set; }
        public bool BootUpgradeRqd { get; set; }
        public bool FirmwareUpgradeRqd { get; set; }
        public bool DeviceUpgradeRqd { get; set; }
        public bool DeviceDowngrade { get; set; }
    }

    /// <summary>
    /// Only the two timeout values are written to appSettings. The clone file options stay in
    /// memory and start with all three flags true.
    /// </summary>
    public class UserConfigSettings : NotificationObject, IDataErrorInfo
    {
        string _cloneFileSavePath = string.Empty;
        bool _retainCloneFileAfterUpgrade = true;
        bool _isTheSavedCloneFileCanBeLoaded = true;
        bool _retainSavedCloneFile = true;
        string _tftpRetryWaitTime = "40";
        string _timeToWaitForTheDeviceToGoToFUPmode = "15";
        /// <summary>
        /// The two timeouts start from the values the file holds, and 40 and 15 are stored only
        /// where it holds none. The steps run in order inside one try. If an earlier step throws,
        /// the later ones do not run and the object keeps its field defaults. CloneFileSavePath is
        /// held in memory only and is not saved.
        /// </summary>
        public UserConfigSettings()
        {
            /*This will add if the settings entry is not there in app.config else this will just read*/
            //Since there is no logic no need to test
            try
            {
                this.CloneFileSavePath = System.IO.Path.GetTempPath();
                this._tftpRetryWaitTime = ConfigurationManager.AppSettings["TftpRetryWaitTime"] ?? this._tftpRetryWaitTime;
                this._timeToWaitForTheDeviceToGoToFUPmode = ConfigurationManager.AppSettings["TimeToWaitForTheDeviceToGoToFUPmode"] ?? this._timeToWaitForTheDeviceToGoToFUPmode;
                this.AddUpdateAppSettings("TftpRetryWaitTime", this._tftpRetryWaitTime);
                this.AddUpdateAppSettings("TimeToWaitForTheDeviceToGoToFUPmode", this._timeToWaitForTheDeviceToGoToFUPmode);

            }
            catch (Exception) { }

        }
        public string CloneFileSavePath
        {
            get { return this._cloneFileSavePath; }
            set
            {
                this._cloneFileSavePath = value;
                Notify("CloneFileSavePath");
            }

        }
        public bool RetainCloneFileAfterUpgrade
        {
            get { return this._retainCloneFileAfterUpgrade; }
            set
            {
                this._retainCloneFileAfterUpgrade = value;
                Notify("RetainCloneFileAfterUpgrade");
            }
        }
        public bool IsTheSavedCloneFileCanBeLoaded
        {
            get { return this._isTheSavedCloneFileCanBeLoaded; }
            set
            {
                this._isTheSavedCloneFileCanBeLoaded = value;
                Notify("IsTheSavedCloneFileCanBeLoaded");
            }
        }

        public bool RetainSavedCloneFile
        {
            get { return this._retainSavedCloneFile; }
            set
            {
                this._retainSavedCloneFile = value;
                Notify("RetainSavedCloneFile");
            }
        }
        public string TftpRetryWaitTime
        {
            get { return this._tftpRetryWaitTime; }
            set
            {
                // The value is stored and saved whether or not it is in range, because the range
                // is only checked by the indexer. Every assignment rewrites the configuration
                // file, including the ones the indexer makes.
                this._tftpRetryWaitTime = value;
                Notify("TftpRetryWaitTime");
                this.AddUpdateAppSettings("TftpRetryWaitTime", this.TftpRetryWaitTime);

            }
        }
        public string TimeToWaitForTheDeviceToGoToFUPmode
        {
            get { return this._timeToWaitForTheDeviceToGoToFUPmode; }
            set
            {
                // Same as TftpRetryWaitTime: saved on every assignment, in range or not.
                this._timeToWaitForTheDeviceToGoToFUPmode = value;
                Notify("TimeToWaitForTheDeviceToGoToFUPmode");
                this.AddUpdateAppSettings("TimeToWaitForTheDeviceToGoToFUPmode", this.TimeToWaitForTheDeviceToGoToFUPmode);

            }
        }
      
        /// <summary>
        /// Opens the configuration file of the running executable, not a per-user file. Saving with
        /// Modified writes only changed entries. RefreshSection drops the cached appSettings
        /// section so later reads through ConfigurationManager.AppSettings see the new value. Only
        /// ConfigurationErrorsException is caught; any other exception reaches the caller.
        /// </summary>
        private void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                // Indexing an absent key returns null, so a missing key has to be added rather
                // than assigned.
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteErrorLog("ViewModelClasses.cs", "AddUpdateAppSettings", ex);
            }
        }
        private void ReadSetting(string key)
        {
            try
            {
               var result = ConfigurationManager.AppSettings[key];
            }
            catch (ConfigurationErrorsException)
            { }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>

        public string Error
        {
            // As in FirmwareUpgradeData, there is no object-level error; only the indexer reports
            // messages.
            get { return null; }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// 


        public string this[string propertyName]
        {
            // Both ranges are inclusive: TftpRetryWaitTime accepts 30 to 255 and
            // TimeToWaitForTheDeviceToGoToFUPmode accepts 15 to 60. For example, "29" gives the
            // minimum message, "30" passes and "256" gives the maximum message. Text that
            // int.Parse rejects, such as "abc" or "99999999999", throws into the catch, which
            // reports it.
            get
            {
                try
                {

                    var result = string.Empty;
                    if (propertyName == "TftpRetryWaitTime")
                    {
                        // Reading the error for an empty value assigns "40" through the setter.
                        // That raises change notification and writes the value to the
                        // configuration file before the range check runs, and the check then
                        // passes.
                        if (string.IsNullOrEmpty(this.TftpRetryWaitTime))
                            this.TftpRetryWaitTime = "40";/* Default Retry timeout is 40 sec*/
                        var retryValue = int.Parse(this.TftpRetryWaitTime);
                        if (retryValue < 30) return " Minimum timeout  is 30 sec";
                        else if (retryValue > 255) return " Maximum timeout  is  255 sec";
                        return result;
                    }
                    else if (propertyName == "TimeToWaitForTheDeviceToGoToFUPmode")
                    {
                        // As above, an empty value is replaced by "15", notified and saved, and
                        // then passes the check.
                        if (string.IsNullOrEmpty(this.TimeToWaitForTheDeviceToGoToFUPmode)) this.TimeToWaitForTheDeviceToGoToFUPmode = "15";/* Default wait time is 15 sec*/
                        var timeToWaitValue = int.Parse(this.TimeToWaitForTheDeviceToGoToFUPmode);
                        if (timeToWaitValue < 15) return " Minimum timeout  is 15 sec";
                        if (timeToWaitValue > 60) return " Maximum timeout  is  60 sec";
                        return result;

                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (Exception)
                {
                    return " Timeout must be a whole number of seconds";
                }
            }
        }



    }
}
