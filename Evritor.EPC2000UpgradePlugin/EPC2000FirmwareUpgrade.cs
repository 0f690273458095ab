/*
 * Runs a three-phase firmware upgrade for devices exported under the "EPC2000" device type:
 * Perform_PreUpgrade, then Execute_Upgrade, then Perform_PostUpgrade, on the same instance.
 * Perform_PreUpgrade stores the device record, extract path, worker, flags and freshly created
 * service objects in fields, and the later phases read them. The pre phase verifies the unpacked
 * UPF package, derives upgrade options, checks compatibility, loads the OPC server and device,
 * saves a clone and enters config mode. The execute phase sends firmware and device images by
 * TFTP, then resets and reloads the OPC address space, and the post phase restores or loads a
 * clone, checks the reported version and unloads everything. When
 * SkipFirmwareUpdateAndLoadCloneFile is set, the first two phases return true at once and the post
 * phase only loads a new clone file.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.ComponentModel.Composition;

using Evritor.UpgradePluginContract;
using Evritor.CommonServices;
using Evritor.UpgradeUtility;

namespace Evritor.EPC2000UpgradePlugin
{
    /// <summary>
    /// The MEF export carries DeviceType metadata, so a host can pick this plugin from the
    /// IFirmwareUpgradePlugin exports by device type.
    /// </summary>
    [Export(typeof(IFirmwareUpgradePlugin))]
    [ExportMetadata("DeviceType", "EPC2000")]
    public class EPC2000FirmwareUpgrade : IFirmwareUpgradePlugin
    {
        // Common services
        private SyderelOPCService _syderelOPCService;
        /// <summary>
        /// These service objects are replaced with new instances by InitializeLocalVariables on
        /// every Perform_PreUpgrade call, so nothing in them carries over between upgrades of
        /// different devices.
        /// </summary>
        private HttpManager _httpManager;
        private TftpManager _tftpManager;
        private UnPackAndVerifyUpgrades _unPackandVerifyUpgrades;
        private HandleUpgradeOptions _handleUpgradeOptions;
        private EvritorDeviceUpgradeCompatibility _firmwareCompatibility;

        // Local Variables
        private string sourceFilename = "EPC2000FirmwareUpgrade.cs";
        /// <summary>
        /// These defaults hold only until InitializeLocalVariables copies the values from the
        /// device record; the methods below read the IP from item.DeviceInfo.IP on each call.
        /// </summary>
        private string _ipAddress = "127.0.0.1";
        private string _serialNo = string.Empty;
        private string _passCode = string.Empty;
        private string _hostName = "localhost";
        private string _extractPath = string.Empty;
        private string _deviceType = string.Empty;
        /// <summary>
        /// Set when Perform_PreUpgrade saves the clone, and recomputed in the RestoreConfig branch
        /// when the device started in firmware upgrade mode; RestoreConfig loads the clone from
        /// this path.
        /// </summary>
        private string _cloneFileNameWithPath = string.Empty;

        /// <summary>
        /// Selects which of the two percentage scales UpdateLogInfoAndProgressInfo reports, for
        /// example 55 instead of 10 for the first pre-upgrade step.
        /// </summary>
        private bool _userClickedBootUpgradeButton;
        /// <summary>
        /// When true, Perform_PreUpgrade and Execute_Upgrade return true immediately, and
        /// Perform_PostUpgrade takes its clone-only path.
        /// </summary>
        private bool _skipFirmwareUpdateAndLoadCloneFile;
        /// <summary>
        /// Set by Execute_Upgrade when the device was already in firmware upgrade mode. In that
        /// case no clone was saved before the upgrade, so the RestoreConfig branch must reload the
        /// device and rebuild the clone path.
        /// </summary>
        private bool _previousUpgradeFailedAndDeviceInFUPmode;

        // Common Objects and variables
        private FirmwareUpgradeData _firmwareUpgradeDeviceInfo = null;
        /// <summary>
        /// Produced from the ini data and the device's current FW string; Execute_Upgrade reads
        /// FirmwareUpgradeRqd, DeviceUpgradeRqd and DeviceDowngrade from it to decide which images
        /// to send.
        /// </summary>
        private UpgradeOptions _upgradeOptions { get; set; }
        /// <summary>
        /// Holds the status read back over HTTP after the upgrade; its version.device field is
        /// compared with the package version.
        /// </summary>
        private DeviceStatus _deviceStatus { get; set; }
        /// <summary>
        /// Parsed from the unpacked UPF. It supplies the firmware and device file names, the device
        /// type, the version and the IDM name used throughout all three phases.
        /// </summary>
        private IniFileAvailableUpgradeData _iniFileAvailableUpgradeData { get; set; }
        /// <summary>
        /// The worker and the UI data object are shared by every progress report; each report
        /// overwrites Progressinfo and Percentage on the same _uiFirmwareUpgradeData.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Passed to ReportProgress on each call, carrying the text and percentage set just before
        /// it.
        /// </summary>
        private UIFirmwareupgradedata _uiFirmwareUpgradeData;
        /// <summary>
        /// Read for the clone save path, the permission to load a saved clone, and the retain flags
        /// that decide whether a restored clone file is deleted.
        /// </summary>
        private UserConfigSettings _userConfigSettings;


               // Event Handlers
        private void OnLogUpdateSyderelOPCserver(string Description)
        {
            //Append into log string
            Application.Current.Dispatcher.Invoke(() =>
                {
                    // Raised from SyderelOPCService. LogItems is updated on the WPF dispatcher
                    // thread, and Invoke blocks until the line is appended, so log order matches
                    // call order.
                    _firmwareUpgradeDeviceInfo.LogItems += Description + Environment.NewLine;                    
                    // The same text also goes to the file log through LogManager.
                    LogManager.WriteMessage(Description);
                });
        }

        /// <summary>
        /// Performs PreUpgrade functionalities.
        /// Opens communication with the device using IDM SyderelOPCserver.
        /// Loads the device item in the IDM SyderelOPCServer.
        /// Copies the device clone.
        /// Puts the device in Configuration mode.
        /// </summary>
        /// <param name="items">List of devices to be upgraded</param>
        /// <returns>true - PreUpgrade was successfull, false - PreUpgrade was not successful</returns>
        public bool Perform_PreUpgrade(FirmwareUpgradeData firmwareUpgradeDeviceInfo,
            string upfExtractFilePath, BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData,
            bool userClickedBootUpgradeButton, bool SkipFirmwareUpdateAndLoadCloneFile, UserConfigSettings userSettings)
        {
            // Each failure below returns false. After the OPC server is loaded, most failure paths
            // also unload the device and server before returning.
            string updateInfo = string.Empty;
            try
            {
                // This must run first. It swallows its own exceptions, so a null device record
                // makes it stop before creating services; the null checks below are what detect
                // that.
                InitializeLocalVariables(firmwareUpgradeDeviceInfo, upfExtractFilePath, backgroundWorker,
                    uiFirmwareData, userClickedBootUpgradeButton, SkipFirmwareUpdateAndLoadCloneFile, userSettings);

                // Check if all object have been initialized
                if ((null == _syderelOPCService) || (null == _httpManager) ||
                    (null == firmwareUpgradeDeviceInfo) || (null == _firmwareCompatibility))
                {
                    // This covers a null device record and services that were never created
                    // because initialization threw.
                    return false;
                }

                // If SkipFirmwareupdateAndLoadCloneFile option for new config has been currectly 
                // configured then there is not need to perform PreUpgrade. 
                if (SkipFirmwareUpdateAndLoadCloneFile)
                {
                    // Nothing is verified or loaded here on the skip path; Perform_PostUpgrade
                    // loads the OPC server itself and checks the config option and clone file.
                    return true;
                }

                // Verifing parameters of device
                updateInfo = "Verifying upgrade files...";
                // The two numbers are the normal and boot-button percentages; here 10 is reported
                // normally and 55 if the boot upgrade button was clicked.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 10, 55);

                // Validates the upgrade option parameters of the device record against the extract
                // path before any file is read.
                if (!_syderelOPCService.VerifyUpgradeOptionsParameters(firmwareUpgradeDeviceInfo, upfExtractFilePath))
                {
                    // The OPC server is not loaded yet, so early failures need no cleanup.
                    return false;
                }

                //Verify User Config Options
                if (!_syderelOPCService.VerifyUserConfigSettings(firmwareUpgradeDeviceInfo,_userConfigSettings))
                {
                    // Validates the user config settings for this device before any file is read.
                    return false;
                }

                // This sets _iniFileAvailableUpgradeData as a side effect; everything after this
                // point depends on it.
                if (!UnPackAndVerifyUPFfile())
                {
                    return false;
                }

                // This guards the ini fields that are read below without further checks.
                if (null == _iniFileAvailableUpgradeData)
                {
                    // Still nothing to unload at this point.
                    return false;
                }

                // Handle upgrades options.
                _upgradeOptions =
                    _handleUpgradeOptions.UpdateUpgradeOptions(_iniFileAvailableUpgradeData,
                    _firmwareUpgradeDeviceInfo.DeviceInfo.FW);
                // A null result means the ini data and current firmware gave no usable set of
                // options.
                if (null == _upgradeOptions)
                {
                    // Still nothing to unload at this point.
                    return false;
                }

                // Check Device firmware with UPF file and determine whether the device is allowed
                // to be downgraded
                updateInfo = "Checking Firmware Compatibility...";
                // Progress moves to 15, or 58 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 15, 58);
                // This decides, from the current device data and the package data, whether the
                // upgrade or downgrade may proceed.
                if (!_firmwareCompatibility.IsTheDeviceAllowedToBeUpgraded(_firmwareUpgradeDeviceInfo, _iniFileAvailableUpgradeData))
                {
                    // Still nothing to unload at this point.
                    return false;
                }

                // Load OPC Server
                updateInfo = "Loading OPC Server...";
                // Progress moves to 20, or 60 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 20, 60);
                // From here on, the OPC server is loaded, so failure paths call UnLoadOPCServer
                // before returning false.
                _syderelOPCService.LoadSyderelOPCServer();

                // Check IDM Installation
                updateInfo = "Checking IDM Installation...";
                // Progress moves to 24, or 62 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 24, 62);
                // The check uses the device type, version and IDM name from the package ini.
                if (!_syderelOPCService.CheckAndPerformIDMinstalltion(_iniFileAvailableUpgradeData.DeviceType,
                    _iniFileAvailableUpgradeData.DeviceVersion, _iniFileAvailableUpgradeData.IDMname))
                {
                    // Only the server is unloaded here, because no device has been loaded yet.
                    _syderelOPCService.UnLoadOPCServer();
                    // Returning false here leaves no server loaded.
                    return false;
                }                

                // Load the device
                updateInfo = "Loading the device into OPC Server...";
                // Progress moves to 28, or 64 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 28, 64);
                // A device already in firmware upgrade mode is not loaded, cloned or switched to
                // config mode. Each of the three steps asks the device over HTTP separately.
                if (!_httpManager.IsDeviceInFUPMode(_firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    // The argument true marks this as the initial load.
                    if (!LoadtheDevice(_firmwareUpgradeDeviceInfo, true))
                    {
                        // Only the server is unloaded here, because the device load itself failed.
                        _syderelOPCService.UnLoadOPCServer();
                        // Returning false here leaves no server loaded.
                        return false;
                    }

                    // The HTTP server is enabled only for a device that was just loaded in this
                    // branch.
                    _syderelOPCService.EnableHTTPServer(_firmwareUpgradeDeviceInfo,true);

                    if (null == _upgradeOptions)
                    {
                        // The device is unloaded here before returning.
                        _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                        // The method ends here with false.
                        return false;
                    }
                }

                // The clone is saved only for a normally running device. In firmware upgrade mode
                // no clone is taken, and the restore path later rebuilds the name.
                if (!_httpManager.IsDeviceInFUPMode(_firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    // // Copy device clone.
                    updateInfo = "Saving the clone file...";
                    // Progress moves to 30, or 65 on the boot-button scale.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 30, 65);
                    // The name is built from the clone save path and the device's MAC address, so
                    // the same device always maps to the same file.
                    _cloneFileNameWithPath = GetCloneNameAlongFilePath(_firmwareUpgradeDeviceInfo);
                    // The saved file is what a RestoreConfig option loads back after the upgrade.
                    _syderelOPCService.DoCloneSave(_firmwareUpgradeDeviceInfo, _cloneFileNameWithPath);
                }

                // Put the unit into Config mode
                updateInfo = "Putting the device in Config Mode...";
                // Progress moves to 36, or 68 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 36, 68);
                // This repeats the firmware upgrade mode check for the config-mode step.
                if (!_httpManager.IsDeviceInFUPMode(_firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    // On failure, the error is written to the file log, the UI log and the
                    // progress text, and then the device and server are unloaded.
                    if (!_syderelOPCService.PutTheDeviceIntoConfigMode(_firmwareUpgradeDeviceInfo))
                    {
                        // The file log gets the error first.
                        LogManager.WriteMessage("Error. Could not put the device in Config Mode");
                        // The UI log and progress text get the same error on the dispatcher
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _firmwareUpgradeDeviceInfo.LogItems += "Error. Could not put the device in Config Mode\n";
                            _firmwareUpgradeDeviceInfo.ProgressInfo = "Error. Could not put the device in Config Mode";
                        });
                        
                        // The device is unloaded before the server.
                        _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                        // The server is unloaded last.
                        _syderelOPCService.UnLoadOPCServer();
                        // Both are unloaded at this point.
                        return false;
                    }

                    // This records the successful switch in the UI log.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _firmwareUpgradeDeviceInfo.LogItems += "Successfully Changed Device Mode to Config\n";
                    });
                }
                // This also returns true when the device was in firmware upgrade mode and the
                // load, clone and config-mode steps were skipped.
                return true;
            }
            catch (Exception)
            {
                // Any exception from the steps above is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// This function is called whenever the device details are populated from the Config XML
        /// </summary>
        /// <param name="items"></param>
        private void InitializeLocalVariables(FirmwareUpgradeData firmwareUpgradeDeviceInfo,
            string upfExtractFilePath, BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData,
            bool userClickedBootUpgradeButton, bool skipFirmwareUpdateAndLoadCloneFile, UserConfigSettings userSettings)
        {
            // The record fields are copied before the services are created, so a null record
            // throws at its first line and no service is created in this call.
            try
            {
                //Initialize the items
                _hostName = firmwareUpgradeDeviceInfo.DeviceInfo.HostName;
                // The values are copied from the device record.
                _serialNo = firmwareUpgradeDeviceInfo.DeviceInfo.SerialNumber;
                // The values are copied from the device record.
                _passCode = firmwareUpgradeDeviceInfo.PassCode;
                // The values are copied from the device record.
                _ipAddress = firmwareUpgradeDeviceInfo.DeviceInfo.IP;
                // The values are copied from the device record.
                _deviceType = firmwareUpgradeDeviceInfo.DeviceInfo.Type;
                // Later TFTP transfers and package checks read the image files from this extract
                // path.
                _extractPath = upfExtractFilePath;
                // This flag drives the skip path of the later phases.
                _skipFirmwareUpdateAndLoadCloneFile = skipFirmwareUpdateAndLoadCloneFile;
                // This flag decides the progress scale.
                _userClickedBootUpgradeButton = userClickedBootUpgradeButton;
                // These references are kept for every later progress report.
                _uiFirmwareUpgradeData = uiFirmwareData;
                // This object is shared with the caller; log, FW and progress updates go through
                // it.
                _firmwareUpgradeDeviceInfo = firmwareUpgradeDeviceInfo;
                // Progress is reported through this worker.
                _backgroundWorker = backgroundWorker;
                // These user settings are read by the clone steps.
                _userConfigSettings = userSettings;

                // Initialize common objects
                _httpManager = new HttpManager();
                // The TFTP manager sends both the firmware and the device images.
                _tftpManager = new TftpManager();

                // A new OPC service object is created each time, so the handler below is attached
                // to a fresh instance.
                _syderelOPCService = new SyderelOPCService();
                // Log lines raised by the OPC service are routed through
                // OnLogUpdateSyderelOPCserver into the UI and file logs.
                _syderelOPCService.SyderelOPCOnLogUpdateEvent += new SyderelOPCOnLogUpdateEventHandler(this.OnLogUpdateSyderelOPCserver);

                // These helpers are used for package checks, upgrade options and compatibility.
                _unPackandVerifyUpgrades = new UnPackAndVerifyUpgrades();
                // These helpers are used for package checks, upgrade options and compatibility.
                _handleUpgradeOptions = new HandleUpgradeOptions();
                // These helpers are used for package checks, upgrade options and compatibility.
                _firmwareCompatibility = new EvritorDeviceUpgradeCompatibility();
            }
            catch (Exception ex)
            {
                // The failure is only written to the console; Perform_PreUpgrade detects it
                // through its null checks.
                Console.WriteLine("Could not Initialize Syderel OPC Server:" + ex.Message);
            }
        }

        /// <summary>
        /// This function update the Log Info and the Progress Info. User Settings changes the way percentage is calculated
        /// </summary>
        /// <param name="loginfo"></param>
        /// <param name="progressInfo"></param>
        private void UpdateLogInfoAndProgressInfo(string loginfo, string progressInfo, int percent, int percentUserClickedBootUpgrade)
        {
            // For example, a call with (text, text, 44, 72) reports 72 when the boot upgrade
            // button was clicked and 44 otherwise.
            int percentage = 0;
            try
            {
                // The loginfo text goes to the UI log, while progressInfo becomes the progress
                // text. Callers pass a path line as loginfo and keep the step name as progress
                // text.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The line is appended on the dispatcher thread, as in the event handler
                    // above.
                    _firmwareUpgradeDeviceInfo.LogItems += loginfo + Environment.NewLine;
                });
                if (_userClickedBootUpgradeButton)
                {
                    // The boot-button percentage is chosen here.
                    percentage = percentUserClickedBootUpgrade;
                }
                else
                {
                    // The normal percentage is chosen here.
                    percentage = percent;
                }

                // Both values are set on the shared UI data object before it is handed to the
                // worker.
                _uiFirmwareUpgradeData.Progressinfo = progressInfo;
                // Both values are set on the shared UI data object before it is handed to the
                // worker.
                _uiFirmwareUpgradeData.Percentage = percentage;

                // ReportProgress throws InvalidOperationException if the worker does not report
                // progress. That exception and any other are swallowed below, so progress
                // reporting never ends an upgrade.
                _backgroundWorker.ReportProgress(percentage, _uiFirmwareUpgradeData);

            }
            catch (Exception ex)
            {                
            }
        }

        /// <summary>
        /// Once the Pre Upgrade is performed, we need to perfom the Execute_Upgrade
        /// This function executes the Firmware upgrade and the Device Upgrade
        /// </summary>
        /// <returns>true - execute was successful, false - execute was not successful</returns>
        public bool Execute_Upgrade()
        {
            // This relies on the fields set by Perform_PreUpgrade, above all _upgradeOptions and
            // _iniFileAvailableUpgradeData.
            try
            {
                // The text is reused for each step's log and progress message.
                string updateInfo = string.Empty;

                // The skip path sends no images.
                if (_skipFirmwareUpdateAndLoadCloneFile)
                {
                    // The method ends here with true.
                    return true;
                }

                // Check to see whether a Firmware upgrade is required
                if (_upgradeOptions.FirmwareUpgradeRqd)
                {
                    // As Firmware Upgrade is required, check to see if a soft reset should be performed. 
                    // If the device is allready in the FUP mode, then skip the Firmware Upgrade.
                    if (_httpManager.IsDeviceInFUPMode(_firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                    {
                        // The post phase reads this flag to reload the device and find the clone
                        // path, because no clone was saved in the pre phase.
                        _previousUpgradeFailedAndDeviceInFUPmode  = true;
                        // The skip message goes to both the UI log and the file log.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _firmwareUpgradeDeviceInfo.LogItems += "Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode.\n";
                            LogManager.WriteMessage("Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode.");
                        });
                    } // if (_httpManager.IsDeviceInFUPMode(_ipAddress))
                    else
                    {
                        // Execute Firmware
                        updateInfo = "Executing Firmware Upgrade ...";
                        // Progress moves to 38, or 69 on the boot-button scale.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 38, 69);
                        // The firmware image is named by the package ini and sent from the extract
                        // path.
                        if (!Execute_Firmware(_iniFileAvailableUpgradeData.FirmwareFile, _firmwareUpgradeDeviceInfo))
                        {
                            // On failure, the device and then the server are unloaded.
                            _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                            // The server is unloaded after the device.
                            _syderelOPCService.UnLoadOPCServer();
                            // The method ends here with false.
                            return false;
                        }
                        // This success step moves progress to 40, or 70.
                        updateInfo = "Successfully Executed Firmware Upgrade.";
                        // This success step moves progress to 40, or 70.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 40, 70);
                    } // else
                } // if (_upgradeOptions.FirmwareUpgradeRqd)

                // The device image is sent for either an upgrade or a downgrade. It also runs
                // after a skipped firmware step, because the device is then already in firmware
                // upgrade mode.
                if (_upgradeOptions.DeviceUpgradeRqd || _upgradeOptions.DeviceDowngrade)
                {
                    // Progress moves to 44, or 72 on the boot-button scale.
                    updateInfo = "Executing Device Upgrade...";
                    // Progress moves to 44, or 72 on the boot-button scale.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 44, 72);
                    // The device image is named by the package ini.
                    if (!Execute_Device(_iniFileAvailableUpgradeData.DeviceFile, _firmwareUpgradeDeviceInfo,
                        _backgroundWorker, _uiFirmwareUpgradeData, _userClickedBootUpgradeButton))
                    {
                        // On failure, the device and then the server are unloaded.
                        _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                        // The server is unloaded after the device.
                        _syderelOPCService.UnLoadOPCServer();
                        // The method ends here with false.
                        return false;
                    }
                }

                // This also returns true when no option flag was set and nothing was sent.
                return true;
            }
            catch (Exception ex)
            {
                // The exception is written to the error log with this file name and method name.
                LogManager.WriteErrorLog(sourceFilename, "Execute_Upgrade", ex);
                // The method ends here with false.
                return false;
            }
        }

        /// <summary>
        /// Once the Firmware upgrade and Device upgrade is performed, we need to perform the clean up. 
        /// This function is responsible for clean up functionalities
        /// </summary>
        /// <returns></returns>
        public bool Perform_PostUpgrade()
        {
            // The texts are reused for each step's log and progress message.
            string updateInfo = string.Empty;
            // The texts are reused for each step's log and progress message.
            string progressInfo = string.Empty;

            // This path loads only a new configuration. NONE and RestoreConfig are refused
            // before anything is loaded, because Perform_PreUpgrade saved no clone on this path.
            if (_skipFirmwareUpdateAndLoadCloneFile)
            {
                // NONE and RestoreConfig are refused before anything is loaded.
                if ((_firmwareUpgradeDeviceInfo.ConfigOptions == ConfigOptions.NONE) ||
                    (_firmwareUpgradeDeviceInfo.ConfigOptions == ConfigOptions.RestoreConfig))
                {
                    // Both percentages are equal on this path, so the boot-button flag does not
                    // change the reported value.
                    updateInfo = "Config Option is not valid. Please select 'UploadNewConfig' to load clone file";
                    // This short text becomes the progress text.
                    progressInfo="Error. Config Options is not valid";
                    // Both percentages are equal on this path, so the boot-button flag does not
                    // change the reported value.
                    UpdateLogInfoAndProgressInfo(updateInfo, progressInfo, 10, 10);
                    // The same refusal is written to the file log.
                    LogManager.WriteMessage("Config Options is not valid. Please  select 'UploadNewConfig' to load clone file");
                    // Nothing is loaded, so nothing needs unloading.
                    return false;
                }

                // An empty clone path is refused before the OPC server is loaded.
                if (string.IsNullOrEmpty(_firmwareUpgradeDeviceInfo.CloneFile))
                {
                     // This message goes to the UI log.
                     updateInfo = "Clone File is Empty. Please configure correct clone file";
                     // This short text becomes the progress text.
                     progressInfo="Error.Clone File Path is Empty";
                     // Progress stays at 10 on both scales.
                     UpdateLogInfoAndProgressInfo(updateInfo, progressInfo, 10, 10);
                     // The same message is written to the file log.
                     LogManager.WriteMessage("Clone File is Empty. Please configure correct clone file.");
                     // Nothing is loaded, so nothing needs unloading.
                     return false;
                }

                // This marks the start of the clone-only path.
                updateInfo = "Loading of the clone file started...";
                // Progress stays at 10 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 10, 10);
                // The same line is written to the file log.
                LogManager.WriteMessage(updateInfo);

                //First Load the OPC Server and make sure that the device is there
                updateInfo = "Loading OPC server...";
                // Progress stays at 10 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 10, 10);
                // The same line is written to the file log.
                LogManager.WriteMessage(updateInfo);
                // This single call loads the server and the device and enables the HTTP service.
                // This path does not use the initial load done in Perform_PreUpgrade.
                if (!_syderelOPCService.LoadOPCServerAndEnableHTTPservice(_firmwareUpgradeDeviceInfo))
                {
                    // This message goes to the UI log.
                    updateInfo = "Loading of the device is  unsuccessful";
                    // Progress jumps to 50 on both scales.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 50, 50);

                    // The failure is written to the file log.
                    LogManager.WriteMessage("Loading of the device into OPC server is  unsuccessful");
                    // The method ends here with false.
                    return false;
                }

                // This success step moves progress to 50 on both scales.
                updateInfo = "Loading of the device is completed";
                // This success step moves progress to 50 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 50, 50);
                // The same line is written to the file log.
                LogManager.WriteMessage(updateInfo);


                // The result is kept, and the device and server below are unloaded whether or not
                // the clone load succeeded.
                bool returnVal = PerformLoadCloneFileForUploadNewConfigOption(_firmwareUpgradeDeviceInfo, _backgroundWorker,
                    _uiFirmwareUpgradeData, _userClickedBootUpgradeButton);

                // Unload the Device
                updateInfo = "Unloading the device...";
                // Unloading moves progress to 97 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 97, 97);
                // The device is unloaded before the server, as in the other cleanup paths.
                _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                // The server is unloaded after the device.
                _syderelOPCService.UnLoadOPCServer();

                // Cleanup moves progress to 100 on both scales.
                updateInfo = "Cleaning up...";
                // Cleanup moves progress to 100 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 100, 100);
                // The same line is written to the file log.
                LogManager.WriteMessage(updateInfo);
                // A separator line closes this upgrade's entries in the file log.
                LogManager.WriteMessage("*******************************************************************");
                // The clone load's result is returned.
                return returnVal;
            }

            //If we are not selecting the skip firmware and load clone, then proceed Normally
            PerformLoadCloneFileBasedOnConfigOptions(_firmwareUpgradeDeviceInfo, _backgroundWorker,
                _uiFirmwareUpgradeData, _userClickedBootUpgradeButton);



            //Check if the upgrade was succesful
            if (null != _unPackandVerifyUpgrades)
            {
                //It is possible that the heartbeat information for the upgraded devices is messed up, so we are 
                //using non heartbeat way to check the status of the upgrade

                _deviceStatus = _httpManager.GetDeviceStatusWithAutoRetries(_firmwareUpgradeDeviceInfo.DeviceInfo.IP);

                // A null status skips the version check, and the method goes on to the UI update
                // and cleanup.
                if (null != _deviceStatus)
                {
                    //Formatting device version to major and minor
                    string version = _unPackandVerifyUpgrades.GetFormattedMajorMinorVersion(_deviceStatus.version.device);

                    // An empty formatted version also skips the check.
                    if ((!string.IsNullOrEmpty(version)) && (null != _handleUpgradeOptions))
                    {
                        //Update UI with device firmware information , if the version is not empty;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Invoke completes before returning, so the FW value read on the next
                            // line is the new version.
                            _firmwareUpgradeDeviceInfo.DeviceInfo.FW = version;
                        });

                        // The new device version is compared with the DeviceVersion from the
                        // package ini. A mismatch unloads everything and returns false, without
                        // the UI options update.
                        if (!_handleUpgradeOptions.CheckIfTheUpgradeIsSuccessful(_firmwareUpgradeDeviceInfo.DeviceInfo.FW, _iniFileAvailableUpgradeData.DeviceVersion))
                        {
                            // The mismatch is written to the file log.
                            LogManager.WriteMessage("Error. Upgrade is not successful.Please verify ");
                            // The device is unloaded before the server.
                            _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                            // The server is unloaded after the device.
                            _syderelOPCService.UnLoadOPCServer();
                            // The method ends here with false.
                            return false;
                        }
                    }
                }
            }

            // update UI options based on available data
            if (null != _handleUpgradeOptions)
            {
                // UI options are updated from the package version and the current device record.
                _handleUpgradeOptions.UpdateUIwithUpgradeOptionsData(_iniFileAvailableUpgradeData.DeviceVersion, _firmwareUpgradeDeviceInfo);

            }

            // Unload the Device
            updateInfo = "Unloading the device...";
            // Unloading moves progress to 97 on both scales.
            UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 97, 97);
            // The device is unloaded before the server.
            _syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
            // The server is unloaded after the device.
            _syderelOPCService.UnLoadOPCServer();

            updateInfo = "Cleaning up...";
            // Cleanup moves progress to 100 on both scales.
            UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 100, 100);
            // The same line is written to the file log.
            LogManager.WriteMessage(updateInfo);

            // These lines close the file log for a completed normal upgrade.
            LogManager.WriteMessage("******Firmware Successfully Upgraded*******");
            // This separator line closes the file log for a completed normal upgrade.
            LogManager.WriteMessage("*******************************************************************");
            return true;
        }

        /// <summary>
        /// Load the Item into IDM SyderelOPCServer
        /// </summary>
        private bool LoadtheDevice(FirmwareUpgradeData item, bool isItInitalLoading)
        {
            // isItInitalLoading is true for the first load in the pre phase and in the restore
            // path, and false in Execute_Device.
            try
            {
                // The load is done by the OPC service.
                return _syderelOPCService.LoadtheDevice(item, isItInitalLoading);
            }
            catch (Exception ex)
            {
                // Any exception from the OPC service becomes false.
                return false;
            }
        }

        /// <summary>
        /// Execute Firmware Upgrade for the device
        /// </summary>
        /// <param name="firmwarefilename"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool Execute_Firmware(string firmwarefilename, FirmwareUpgradeData item)
        {
            // A device in firmware upgrade mode is refused here, even though Execute_Upgrade
            // already checked; the mode is queried again over HTTP.
            if (_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
            {
                // The method ends here with false.
                return false;
            }

            // We can go ahead with the firmware upgrade even when the firmware status is bad
            if (_httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                // A bad firmware status is only logged and does not stop the transfer.
                LogManager.WriteMessage("Note - device is reporting firmware status as bad - upgrading may not be successful");
            }

            // The start of the transfer is written to the file log.
            LogManager.WriteMessage("Sending  Firmware Upgrade To the Device ...");
            // The "firmware" image type and the file name from the ini are sent to the device from
            // the extract path.
            if (_tftpManager.DoTFTPUpgrade(_extractPath, "firmware", item.DeviceInfo.IP, firmwarefilename))
            {
                // A successful transfer is written to the file log.
                LogManager.WriteMessage("Successfully Sent Firmware Upgrade To the Device.");
                // The method ends here with true.
                return true;
            }

            // The failure is written to the file log.
            LogManager.WriteMessage(" Failed to Send Firmware Upgrade To the Device.Please check your firewall settings for this application has UDP port rule enabled.");

            // Make sure that the firmware status is not bad
            if (_httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                // This second status query only adds detail to the log; the result is false either
                // way.
                LogManager.WriteMessage(" Upgrade failed. The firmware status is bad");
            }

            // The method ends here with false.
            return false;
        }

        /// <summary>
        /// The ini data is read first, because the file and signature checks take it as input; the
        /// files are checked before the signature.
        /// </summary>
        private bool UnPackAndVerifyUPFfile()
        {
            try
            {
                // Extract and verify .ini file
                _iniFileAvailableUpgradeData = _unPackandVerifyUpgrades.ExtractIniFileUpgradeData(_extractPath);

                // A missing ini result stops here and is not written to the action log.
                if (null == _iniFileAvailableUpgradeData)
                {
                    // The method ends here with false.
                    return false;
                }

                // The failure is written to the action log, not the message log.
                if (!_unPackandVerifyUpgrades.VerifyUnPackedFiles(_extractPath, _iniFileAvailableUpgradeData))
                {
                    // The failure is written to the action log.
                    LogManager.ActionLog("Verifying unpacked upf files failed.Please verify UPFfile");
                    // The method ends here with false.
                    return false;
                }

                // The failure is written to the action log, not the message log.
                if (!_unPackandVerifyUpgrades.VerifySignature(_extractPath, _iniFileAvailableUpgradeData))
                {
                    // The failure is written to the action log.
                    LogManager.ActionLog("Verifying Sigature of upf files failed.Please verify UPFfile");
                    // The method ends here with false.
                    return false;
                }

                // The method ends here with true.
                return true;
            }
            catch (Exception ex)
            {
                // The exception message is written to the file log.
                LogManager.WriteMessage("Exception in while unpacking upf file " + ex.Message);
                // The method ends here with false.
                return false;
            }
        }

        /// <summary>
        /// To Upgrade the Device, first we need to put the device in Firmware mode and then send Upgrade to the device
        /// </summary>
        /// <param name="devicefilename"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool Execute_Device(string devicefilename, FirmwareUpgradeData item,
            BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton)
        {
            // The steps are: enter firmware upgrade mode, send the device image, reset, then wait
            // and refresh the OPC view. The fixed waits add up to 15 + 3 + 15 = 33 s on success.
            try
            {
                // Progress moves to 48, or 74 on the boot-button scale.
                string updateInfo = "Putting the device in FUP mode...";
                // Progress moves to 48, or 74 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 48, 74);

                // The device is reloaded as a non-initial load, and the mode-switch call below
                // decides whether this step succeeds.
                if (!_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    LoadtheDevice(item, false);

                    // A failed mode switch ends the method with false.
                    if (!_syderelOPCService.PutTheDeviceinFirmwareUpgradeMode(item))
                    {
                        // The method ends here with false.
                        return false;
                    }
                }

                // The mode is checked again to confirm that the switch, or the earlier state, left
                // the device in firmware upgrade mode before sending.
                if (!_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    // The method ends here with false.
                    return false;
                }

                // Progress moves to 50, or 75 on the boot-button scale.
                updateInfo = "Sending device upgrade to the unit...";
                // Progress moves to 50, or 75 on the boot-button scale.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 50, 75);
                // The start of the transfer is written to the file log.
                LogManager.WriteMessage("Sending the device upgrade to the Instrument...");
                // The "device" image type and the file name from the ini are sent from the extract
                // path.
                if (_tftpManager.DoTFTPUpgrade(_extractPath, "device", item.DeviceInfo.IP, devicefilename))
                {
                    // A successful transfer is written to the file log.
                    LogManager.WriteMessage("Successfully sent device upgrade to the Instrument");

                    // The reset step moves progress to 60, or 80.
                    updateInfo = "Resetting the Instrument...";
                    // The reset step moves progress to 60, or 80.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 60, 80);
                    // The same line is written to the file log.
                    LogManager.WriteMessage(updateInfo);
                    // A failed reset is reported with the same percentage and returns false.
                    if (!_httpManager.ResetInstrument(item.DeviceInfo.IP))
                    {
                        // This message goes to the UI log.
                        updateInfo = "Error while Resetting the Instrument.";
                        // The failure is reported with the same percentage, 60 or 80.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 60, 80);
                        // The failure is written to the file log.
                        LogManager.WriteMessage("Error while Resetting the Instrument. Please check network conenction");
                        // The method ends here with false.
                        return false;
                    }
                    //Ideally should wait for the device heatbeat
                    Thread.Sleep(15000);
                    // After the 15 s wait, progress moves to 70, or 85.
                    updateInfo = "Restarting the device communication...";
                    // After the 15 s wait, progress moves to 70, or 85.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 70, 85);
                    // The same line is written to the file log.
                    LogManager.WriteMessage(updateInfo);

                    // Communication is disabled, followed by a 3 s pause before the mode is
                    // checked.
                    _syderelOPCService.DisableCommunicationCommand();
                    // This pause is 3 s.
                    Thread.Sleep(3000);

                    // A device still in firmware upgrade mode after the reset did not accept the
                    // device image.
                    if (_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                    {
                        // The failure is written to the file log.
                        LogManager.WriteMessage("Error. Upgrade is unsuccessful. Device is in Upgrade Mode now. Please  upgrade once again");
                        // The method ends here with false.
                        return false;
                    }

                    // With an empty OPC root, bad devices are purged; otherwise the address space
                    // is reloaded. Both branches then wait 15 s.
                    if (string.IsNullOrEmpty(_syderelOPCService.GetOPCroot()))
                    {
                        // This step moves progress to 80, or 89.
                        updateInfo = "Purging bad devices...";
                        // This step moves progress to 80, or 89.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 80, 89);
                        // The same line is written to the file log.
                        LogManager.WriteMessage(updateInfo);
                        //here we had to remove the item and forcefully add it
                        _syderelOPCService.PurgeBadDevices();

                        // This wait is 15 s.
                        Thread.Sleep(15000);
                    }
                    else
                    {
                        // This step moves progress to 80, or 89.
                        updateInfo = "Reloading the address space...";
                        // This step moves progress to 80, or 89.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 80, 89);
                        // The same line is written to the file log.
                        LogManager.WriteMessage(updateInfo);
                        // The address space is reloaded.
                        _syderelOPCService.ReLoadAddressSpace();

                        // This wait is 15 s.
                        Thread.Sleep(15000);
                    }
                    // Both branches end at 81, or 90.
                    updateInfo = "Reloading the address space completed";
                    // Both branches end at 81, or 90.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 81, 90);

                    // The method ends here with true.
                    return true;
                }
                else
                {
                    // The failed transfer is written to the file log.
                    LogManager.WriteMessage("Failed Sending Device Upgrade to the Instrument");
                    // The method ends here with false.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception message is written to the file log.
                LogManager.WriteMessage("Exception in Execute_Device() function " + ex.Message);
                // The method ends here with false.
                return false;
            }
        }

        /// <summary>
        /// When we load activate clone, the config options change to either restore or normal mode
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool PerformLoadCloneFileBasedOnConfigOptions(FirmwareUpgradeData item,
            BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton)
        {            
            // The texts are reused for each step's log and progress message.
            string updateInfo = string.Empty;
            // The texts are reused for each step's log and progress message.
            string progressInfo = string.Empty;
            // RestoreConfig loads the clone saved before the upgrade, UploadNewConfig loads the
            // user's file, and any other option only waits.
            if (item.ConfigOptions == ConfigOptions.RestoreConfig)
            {
                // If the previous upgrade failed and the device is in the
                //started in the FUP mode, we need to reload the OPCserver, because
                //this time it would be loaded in sever mode and would be able to load the clone file
                if (_previousUpgradeFailedAndDeviceInFUPmode)
                {
                    // If the settings forbid loading a saved clone, this path returns true without
                    // restoring anything.
                    if (!_userConfigSettings.IsTheSavedCloneFileCanBeLoaded)
                    {
                        // The method ends here with true.
                        return true;
                    }
                    // The device was in firmware upgrade mode during the pre phase and was never
                    // loaded, so it is loaded now as an initial load before the clone path can be
                    // derived.
                    if(!LoadtheDevice(_firmwareUpgradeDeviceInfo,true))
                    {
                        // The method ends here with false.
                        return false;
                    }
                    // The path is rebuilt from the device's MAC address, so it matches a clone
                    // saved for the same device by an earlier run.
                    _cloneFileNameWithPath = GetCloneNameAlongFilePath(_firmwareUpgradeDeviceInfo);

                    // A missing file is only logged; LoadCloneFile is still attempted below.
                    if (File.Exists(_cloneFileNameWithPath))
                    {
                        // The path is written to the file log.
                        LogManager.WriteMessage("Path  of the clone file saved during previous upgrade" + _cloneFileNameWithPath);
                    }
                    else
                    {
                        // The missing path is written to the file log.
                        LogManager.WriteMessage("Could not find the the  clone file  saved during previous upgrade. The path  of the clone file: " + _cloneFileNameWithPath);
                    }
                }


                // This step moves progress to 88, or 94.
                updateInfo = "Restoring saved Clone File...";
                // This step moves progress to 88, or 94.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 88, 94);

                // The second call puts the path line in the log while the progress text stays
                // "Restoring saved Clone File...".
                progressInfo = "Path of the clone file: " + _cloneFileNameWithPath;
                // The path line goes to the UI log with the same percentage.
                UpdateLogInfoAndProgressInfo(progressInfo, updateInfo, 88, 94);
                // The path line is written to the file log.
                LogManager.WriteMessage(progressInfo);


                //Load the clone fle
                if (LoadCloneFile(_cloneFileNameWithPath, item))
                {
                    // This success step moves progress to 95, or 97.
                    updateInfo = "Loading of the clone file is done";
                    // This success step moves progress to 95, or 97.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 95, 97);

                    //If the retain clone file is not selected, but only saved clone file is selected, 
                    //delete the saved clone file
                    if (!_userConfigSettings.RetainCloneFileAfterUpgrade || !_userConfigSettings.RetainSavedCloneFile)
                    {
                        // The file is deleted if either retain flag is false, and then
                        // RetainSavedCloneFile is set to true. For example, retain-after-upgrade
                        // true and retain-saved false deletes the file and flips the second flag.
                        _syderelOPCService.DeleteCloneFile(_cloneFileNameWithPath);
                        // RetainSavedCloneFile is set to true after the delete.
                        _userConfigSettings.RetainSavedCloneFile = true;
                    }
                }
                else
                {
                    // A failed load is only reported in progress.
                    updateInfo = "Loading of the clone file is unsuccessful";
                    // The failure moves progress to 90, or 95.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 90, 95);
                }

                // The method returns true whether or not the clone loaded.
                return true;

            } // if (item.ConfigOptions == ConfigOptions.RestoreConfig) 
            else if (item.ConfigOptions == ConfigOptions.UploadNewConfig)
            {
                // This step moves progress to 88, or 94.
                updateInfo = "Loading the new clone file...";
                // This step moves progress to 88, or 94.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 88, 94);

                // This path comes from the device record, not from the saved clone field.
                progressInfo = "Path of the clone file: " + item.CloneFile;
                // The path line goes to the UI log with the same percentage.
                UpdateLogInfoAndProgressInfo(progressInfo, updateInfo, 88, 94);
                // The path line is written to the file log.
                LogManager.WriteMessage(progressInfo);

                // With this flag set, the external clone file's comms settings are changed to
                // match the device before loading.
                if(item.RetainDeviceCommsParameter)
                {
                    // The OPC service makes this change.
                    _syderelOPCService.ChangeExternalCloneFileCommsParameterToSyncWithDevice(item);
                }

                //Load the clone fle
                if (LoadCloneFile(item.CloneFile, item))
                {
                    // This success step moves progress to 95, or 97.
                    updateInfo = "Loading of the new clone file is done";
                    // This success step moves progress to 95, or 97.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 95, 97);
                    // The success is written to the file log.
                    LogManager.WriteMessage("Loading (NewConfig) of the clone file is done.");

                }
                else
                {
                    // A failed load is only reported in progress.
                    updateInfo = "Loading of the new clone file is unsuccessful";
                    // The failure moves progress to 90, or 95.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 90, 95);


                }

                // The method returns true whether or not the clone loaded.
                return true;

            }//else if (item.ConfigOptions == ConfigOptions.UploadNewConfig)
            else
            {
               // Any other option, such as NONE, loads no configuration and just waits 4 s.
               updateInfo = "Reloading the address space completed";
                // Progress moves to 90 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 90, 90);


               // This wait is 4 s.
               Thread.Sleep(4000);
               // The method ends here with true.
               return true;
            }
           
        }

        /// <summary>
        /// This function is used when skip and load clone file is selecteds
        /// </summary>
        /// <param name="item"></param>
        /// <param name="worker"></param>
        /// <param name="uiFirmwareData"></param>
        /// <param name="userClickedBootUpgradeButton"></param>
        /// <returns></returns>
        private bool PerformLoadCloneFileForUploadNewConfigOption(FirmwareUpgradeData item,
            BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton)
        {
            // The texts are reused for each step's log and progress message.
            string updateInfo = string.Empty;
            // The texts are reused for each step's log and progress message.
            string progressInfo = string.Empty;
            // Only UploadNewConfig is handled; every other option falls through to false.
            if (item.ConfigOptions == ConfigOptions.UploadNewConfig)
            {
                // With this flag set, the comms settings are changed before the load.
                if (item.RetainDeviceCommsParameter)
                {
                    // This step moves progress to 55 on both scales.
                    updateInfo = "Changing clone file comms parameter...";
                    // This step moves progress to 55 on both scales.
                    UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 55, 55);

                    // The change is written to the file log.
                    LogManager.WriteMessage("Changing clone file comms parameter to be same as the device");
                    // The external clone file's comms settings are changed to match the device.
                    _syderelOPCService.ChangeExternalCloneFileCommsParameterToSyncWithDevice(item);
                }

                // This step moves progress to 70 on both scales.
                updateInfo = "Loading new clone file ...";
                // This step moves progress to 70 on both scales.
                UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 70, 70);

                // Perform_PostUpgrade passes _firmwareUpgradeDeviceInfo as item, so the field and
                // item.CloneFile name the same path here.
                progressInfo = "Path of the clone file: " + _firmwareUpgradeDeviceInfo.CloneFile;
                // The path line goes to the UI log with the same percentage.
                UpdateLogInfoAndProgressInfo(progressInfo, updateInfo, 70, 70);
                // The path line is written to the file log.
                LogManager.WriteMessage(progressInfo);

                // An empty path skips the load, and the method returns false below.
                if (!string.IsNullOrEmpty(_firmwareUpgradeDeviceInfo.CloneFile))
                {
                    // The load result becomes the method's result.
                    if (LoadCloneFile(item.CloneFile, item))
                    {
                        // This success step moves progress to 90 on both scales.
                        updateInfo = "Cloning of the device is completed";
                        // This success step moves progress to 90 on both scales.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 90, 90);
                        // The success is written to the file log.
                        LogManager.WriteMessage("Cloning of the device is completd");
                        // The method ends here with true.
                        return true;
                    }
                    else
                    {
                        // A failed load is reported at 90 on both scales.
                        updateInfo = "Loading of the new clone file is unsuccessful";
                        // A failed load is reported at 90 on both scales.
                        UpdateLogInfoAndProgressInfo(updateInfo, updateInfo, 90, 90);
                        // The method ends here with false.
                        return false;
                    }

                }
            }

            // The method returns false for any option other than UploadNewConfig or for an empty
            // clone path.
            return false;
        }
        
        /// <summary>
        /// Get the default path and make a default clone name to be saved
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetCloneNameAlongFilePath(FirmwareUpgradeData item)
        {
            // The result stays empty unless the concatenation below is reached.
            string cloneFilename = string.Empty;
            try
            {
                // The MAC lookup uses the device type and the OPC root.
                string opcRoot = _syderelOPCService.GetOPCroot();

                // The MAC address identifies the device in the file name.
                string macAddress = _syderelOPCService.GetMacAddressOfTheDevice(item.DeviceInfo.Type, opcRoot);

                // This is a plain concatenation, so CloneFileSavePath must end with a separator.
                // For example, "C:\Clones\" and MAC "X" give "C:\Clones\Clone-X.uic".
                cloneFilename = _userConfigSettings.CloneFileSavePath + "Clone-" + macAddress + ".uic";

                // The method ends here with the built name.
                return cloneFilename;
            }
            catch (Exception)
            {
                // An exception before the concatenation returns an empty name, and LoadCloneFile
                // then refuses to load it.
                return cloneFilename;
            }
        }

        /// <summary>
        /// This returns true only when the OPC service reports a successful restore of the file to
        /// the device.
        /// </summary>
        private bool LoadCloneFile(string clonefile, FirmwareUpgradeData item)
        {

            // A null or empty path is refused without calling the service.
            if (string.IsNullOrEmpty(clonefile))
            {
                // The method ends here with false.
                return false;
            }

            try
            {
                // The restore is done by the OPC service.
                if (_syderelOPCService.RestoreCloneFromFileToDevice(clonefile,item))
                {
                    // The method ends here with true.
                    return true;
                }

                // The method ends here with false.
                return false;
            }
            catch (Exception ex)
            {
                // The exception message is written to the file log.
                LogManager.WriteMessage("Could not Load Clone File:" + ex.Message);
                // The method ends here with false.
                return false;
            }

        }
    }
}
