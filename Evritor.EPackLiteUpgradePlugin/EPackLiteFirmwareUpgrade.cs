/*
 * Upgrades an EPackLite device in three phases that a host runs in order: Perform_PreUpgrade,
 * Execute_Upgrade, Perform_PostUpgrade. Perform_PreUpgrade stores the caller's inputs in fields,
 * reads and verifies the unpacked upgrade package, checks compatibility, loads the OPC server, the
 * IDM and the device, and switches the device to config mode. Execute_Upgrade sends firmware and
 * device images over TFTP and resets the unit, and Perform_PostUpgrade reads the version back and
 * unloads everything. The later phases rely on fields that the first phase fills in. Progress goes
 * through the supplied BackgroundWorker, and log text is appended on the UI dispatcher.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Evritor.CommonServices;
using Evritor.UpgradePluginContract;
using Evritor.UpgradeUtility;

namespace Evritor.EPackLiteUpgradePlugin
{
    /// <summary>
    /// MEF exports this class as an IFirmwareUpgradePlugin and tags it with DeviceType metadata
    /// "EPackLite", so a host that filters imports on that metadata can choose it for this device
    /// family.
    /// </summary>
    [Export(typeof (IFirmwareUpgradePlugin))]
    [ExportMetadata("DeviceType", "EPackLite")]
    public class EPackLiteFirmwareUpgrade : IFirmwareUpgradePlugin
    {
        /// <summary>
        /// Supplied by the caller. Every progress step goes through its ReportProgress, together
        /// with the shared _uiFirmwareUpgradeData object.
        /// </summary>
        private BackgroundWorker _backgroundWorker;

        private string _cloneFile = String.Empty;

        private string _deviceType = String.Empty;

        private FirmwareUpgradeData _firmwareUpgradeDeviceInfo;

        private string _extractPath = String.Empty;

        private string _hostName = "localhost";

        private string _ipAddress = "127.0.0.1";

        private string _passCode = String.Empty;

        private string _serialNo = String.Empty;

        /// <summary>
        /// When true, all three public phases return true straight after Perform_PreUpgrade has
        /// stored the inputs, so no firmware or device upgrade is attempted.
        /// </summary>
        private bool _skipFirmwareUpdateAndLoadCloneFile;

        private UIFirmwareupgradedata _uiFirmwareUpgradeData;

        /// <summary>
        /// Chooses which of the two percentage columns UpdateLogInfoAndProgressInfo reports.
        /// </summary>
        private bool _userClickedBootUpgradeButton;
        private UserConfigSettings _userConfigSettings;

        private SyderelOPCService syderelOPCService;

        private EvritorDeviceUpgradeCompatibility firmwareCompatibility;

        private HandleUpgradeOptions handleUpgradeOptions;

        private HttpManager httpManager;

        /// <summary>
        /// Passed as the source name to LogManager.WriteErrorLog when a phase catches an exception.
        /// </summary>
        private string sourceFilename = "SyderelOPCService.cs";

        private TftpManager tftpManager;

        private UnPackAndVerifyUpgrades unPackandVerifyUpgrades;

        /// <summary>
        /// Computed in Perform_PreUpgrade from the package data and the device's current FW string.
        /// Execute_Upgrade reads its three flags to decide which steps to run. If it is still null
        /// there, the resulting exception is caught and the phase returns false.
        /// </summary>
        private UpgradeOptions upgradeOptions { get; set; }

        /// <summary>
        /// Set only by Perform_PostUpgrade. Perform_PreUpgrade uses a local variable of the same
        /// name instead.
        /// </summary>
        private DeviceStatus deviceStatus { get; set; }

        /// <summary>
        /// Filled by UnPackAndVerifyUPFfile from the extracted package. It supplies the firmware
        /// and device file names, the device type and version, and the IDM name that every later
        /// step uses.
        /// </summary>
        private IniFileAvailableUpgradeData iniFileAvailableUpgradeData { get; set; }

        #region IFirmwareUpgradePlugin Members

        /// <summary>
        /// Creates every helper service and subscribes the log handler. If any constructor throws,
        /// the message goes to the console and false is returned, and any helpers assigned before
        /// the throw stay set.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                this.httpManager = new HttpManager();
                this.tftpManager = new TftpManager();
                this.syderelOPCService = new SyderelOPCService();
                this.syderelOPCService.SyderelOPCOnLogUpdateEvent += OnLogUpdateSyderelOPCserver; //Register to add the logs to UI
                this.unPackandVerifyUpgrades = new UnPackAndVerifyUpgrades();
                this.handleUpgradeOptions = new HandleUpgradeOptions();
                this.firmwareCompatibility = new EvritorDeviceUpgradeCompatibility();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not Initialize Syderel OPC Server:" + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Runs on whatever thread the OPC service raises its event from, so the append is
        /// marshalled to the UI thread. Dispatcher.Invoke is synchronous and the raising thread
        /// waits. This needs _firmwareUpgradeDeviceInfo to have been set by
        /// InitializeLocalVariables.
        /// </summary>
        private void OnLogUpdateSyderelOPCserver(string Description)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this._firmwareUpgradeDeviceInfo.LogItems += Description + Environment.NewLine;
                LogManager.WriteMessage(Description);
            });
        }

        /// <summary>
        /// Each check that fails returns false. Once the OPC server is loaded, failure paths also
        /// unload the server, and the device too once it has been loaded. Every step reports two
        /// percentages, and the second is used when the boot-upgrade button started the run.
        /// </summary>
        public bool Perform_PreUpgrade(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfExtractFilePath,
            BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton, 
            bool SkipFirmwareUpdateAndLoadCloneFile,UserConfigSettings userSettings)
        {
            // Services are recreated on every call, and the log handler is attached to each new
            // SyderelOPCService. The return value is not read; the null test below catches a
            // service that was never assigned.
            this.Initialize();
            var progressInfo = string.Empty;

            // These are the objects the remaining steps call. unPackandVerifyUpgrades and
            // handleUpgradeOptions are not in this test.
            if ((this.syderelOPCService == null) || (this.httpManager == null) || (firmwareUpgradeDeviceInfo == null) ||
                (this.firmwareCompatibility == null))
                return false;

            try
            {
                //Copy all the firmware upgrade info to local variables
                InitializeLocalVariables(firmwareUpgradeDeviceInfo, upfExtractFilePath, backgroundWorker, uiFirmwareData, userClickedBootUpgradeButton, SkipFirmwareUpdateAndLoadCloneFile, userSettings);

                // The inputs are stored before this return, so the later phases see the clone-file
                // flag and return early as well.
                if (SkipFirmwareUpdateAndLoadCloneFile)
                    return true;

                // UPGRADE:Verify upgrade files...

                progressInfo = "Verifying upgrade files...";
                // With the boot-upgrade button this step reports 55% instead of 10%. That run uses
                // the narrower 55–100 range, and the normal run uses 10–100.
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 10, 55);

                if (!this.syderelOPCService.VerifyUpgradeOptionsParameters(firmwareUpgradeDeviceInfo, upfExtractFilePath))
                    return false;

                if (!UnPackAndVerifyUPFfile())
                {
                    return false;
                }

                if (iniFileAvailableUpgradeData == null)
                    return false;

                //Update Button Status
                this.upgradeOptions = this.handleUpgradeOptions.UpdateUpgradeOptions(this.iniFileAvailableUpgradeData, this._firmwareUpgradeDeviceInfo.DeviceInfo.FW);

                // A null result means no options could be derived from the package data and the
                // device's current FW version, so there is nothing to run.
                if (this.upgradeOptions == null)
                    return false;

                // UPGRADE:Checking Firmware Compatibility...
                progressInfo = "Checking Firmware Compatibility...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 15, 58);

                if (!this.firmwareCompatibility.IsTheDeviceAllowedToBeUpgraded(this._firmwareUpgradeDeviceInfo,
                    this.iniFileAvailableUpgradeData))
                {
                    return false;
                }

                // UPGRADE:Loading OPC Server...
                progressInfo = "Loading OPC Server...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 20, 60);
                // From here on, any failure must unload the OPC server before returning.
                this.syderelOPCService.LoadSyderelOPCServer();

                // UPGRADE:Checking IDM Installation...
                progressInfo = "Checking IDM Installation...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 24, 62);
                {
                    // Only the server is unloaded on this failure, because the device has not been
                    // loaded into it yet.
                    if (!this.syderelOPCService.CheckAndPerformIDMinstalltion(this.iniFileAvailableUpgradeData.DeviceType,
                        this.iniFileAvailableUpgradeData.DeviceVersion,
                        this.iniFileAvailableUpgradeData.IDMname))
                    {
                        this.syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                }


                //UPGRADE:Loading the device into OPC Server..
                progressInfo = "Loading the device into OPC Server...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 28, 64);
                // A device already in firmware-upgrade mode skips loading, the status read and the
                // downgrade check, and goes straight to the config-mode step, which also skips it.
                if (!this.httpManager.IsDeviceInFUPMode(this._firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    if (!this.LoadtheDevice(this._firmwareUpgradeDeviceInfo, true))
                    {
                        this.syderelOPCService.UnLoadOPCServer();
                        return false;
                    }

                    this.syderelOPCService.EnableHTTPServer(this._firmwareUpgradeDeviceInfo, true);

                    if (this.upgradeOptions == null)
                    {
                        this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                        return false;
                    }

                    //Fetch Device Status
                    progressInfo = "Checking Firmware Compatibility...";
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 30, 66);
                    // This local value, with retries, feeds only the downgrade check below. It
                    // does not update the deviceStatus property.
                    var deviceStatus = this.httpManager.GetDeviceStatusWithAutoRetries(this._firmwareUpgradeDeviceInfo.DeviceInfo.IP);

                    if (deviceStatus == null)
                    {
                        LogManager.WriteMessage("Could not connect with the device to get the  status");
                        this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                        this.syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                    // The check is given the device's running device and boot versions and the
                    // package's device version, and it decides whether this version change is
                    // permitted.
                    if (!this.firmwareCompatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive(
                        deviceStatus.version.device, this.iniFileAvailableUpgradeData.DeviceVersion,
                        deviceStatus.version.boot))
                    {
                        this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                        this.syderelOPCService.UnLoadOPCServer();

                        return false;
                    }
                }
                // UPGRADE:Put the device in Config Mode
                progressInfo = "Putting  the device in Config Mode...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 36, 68);

                // The mode is checked again because loading the device and enabling its HTTP
                // server may have changed it. Config mode is requested only for a device outside
                // firmware-upgrade mode.
                if (!this.httpManager.IsDeviceInFUPMode(this._firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    //Put the device in Config Mode If not in config mode
                    if (!this.syderelOPCService.PutTheDeviceIntoConfigMode(this._firmwareUpgradeDeviceInfo))
                    {
                        LogManager.WriteMessage("Error. Could not put the device in Config Mode");
                        // This failure writes the log and progress text directly and reports no
                        // percentage through the BackgroundWorker.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this._firmwareUpgradeDeviceInfo.LogItems += "Error. Could not put the device in Config Mode\n";
                            this._firmwareUpgradeDeviceInfo.ProgressInfo = "Error. Could not put the device in Config Mode";
                        });

                        return false;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this._firmwareUpgradeDeviceInfo.LogItems += "Successfully Changed Device Mode to Config\n";
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above unloads both the device and the server, even if
                // they were never loaded.
                LogManager.WriteErrorLog(this.sourceFilename, "Perform_PreUpgrade", ex);
                this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                this.syderelOPCService.UnLoadOPCServer();
                return false;
            }
        }

        /// <summary>
        /// Copies the caller's inputs into fields for the later phases. A null DeviceInfo or
        /// HostName throws here, and Perform_PreUpgrade's catch handles it.
        /// </summary>
        private void InitializeLocalVariables(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfExtractFilePath,
            BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton, 
            bool skipFirmwareUpdateAndLoadCloneFile,UserConfigSettings userSettings)
        {
            this._hostName = firmwareUpgradeDeviceInfo.DeviceInfo.HostName;
            this._serialNo = firmwareUpgradeDeviceInfo.DeviceInfo.SerialNumber;
            this._passCode = firmwareUpgradeDeviceInfo.PassCode;
            this._ipAddress = firmwareUpgradeDeviceInfo.DeviceInfo.IP;
            this._deviceType = firmwareUpgradeDeviceInfo.DeviceInfo.Type;
            // Dots in the host name become underscores, so "plant.local" gives
            // "clone_plant_local.uic".
            this._cloneFile = "clone_" + firmwareUpgradeDeviceInfo.DeviceInfo.HostName.Replace(".", "_") + ".uic";
            this._extractPath = upfExtractFilePath;

            this._skipFirmwareUpdateAndLoadCloneFile = skipFirmwareUpdateAndLoadCloneFile;

            this._userClickedBootUpgradeButton = userClickedBootUpgradeButton;

            this._uiFirmwareUpgradeData = uiFirmwareData;
            this._firmwareUpgradeDeviceInfo = firmwareUpgradeDeviceInfo;
            this._backgroundWorker = backgroundWorker;

            this._userConfigSettings = userSettings;
           
        }

        /// <summary>
        /// Appends the log line on the UI thread, then picks a percentage, stores the text and
        /// percentage in the shared UI object and reports them. Every exception is swallowed, so a
        /// progress failure never aborts an upgrade step.
        /// </summary>
        private void UpdateLogInfoAndProgressInfo(string loginfo, string progressInfo, int percent, int percentUserClickedBootUpgrade)
        {
            int percentage = 0;
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
               {
                   this._firmwareUpgradeDeviceInfo.LogItems += loginfo + Environment.NewLine;
               });
                
                // For example, the compatibility step passes 15 and 58, and a run started from the
                // boot-upgrade button reports 58.
                if (this._userClickedBootUpgradeButton)
                {
                    
                    percentage = percentUserClickedBootUpgrade;
                }
                else
                {
                    
                    percentage = percent;
                }

                this._uiFirmwareUpgradeData.Progressinfo = progressInfo;
                this._uiFirmwareUpgradeData.Percentage = percentage;
                // The same UIFirmwareupgradedata instance is passed on each call. ReportProgress
                // posts ProgressChanged asynchronously, so a handler may see values from a later
                // call.
                this._backgroundWorker.ReportProgress(percentage /* precentage of completion */,
                    this._uiFirmwareUpgradeData);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the firmware step and then the device step, each only when its option flag is set.
        /// Either step failing unloads the device and the server. An exception is logged and
        /// returns false without unloading.
        /// </summary>
        public bool Execute_Upgrade()
        {
            try
            {
                var progressInfo = string.Empty;
                if (this._skipFirmwareUpdateAndLoadCloneFile)
                    return true;
                // UPGRADE:Firmware Upgrade...

                if (this.upgradeOptions.FirmwareUpgradeRqd)
                {
                    // A device already in firmware-upgrade mode skips only the firmware image, and
                    // the device step below still runs.
                    if (this.httpManager.IsDeviceInFUPMode(this._firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                       {
                           this._firmwareUpgradeDeviceInfo.LogItems +=
                            "Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode.\n";
                           LogManager.WriteMessage("Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode.");
                       });
                    }
                    else
                    {
                        progressInfo = "Executing Firmware Upgrade ...";
                        UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 38, 69);
                        if (
                            !Execute_Firmware(this.iniFileAvailableUpgradeData.FirmwareFile, this._firmwareUpgradeDeviceInfo)
                            )
                        {
                            this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                            this.syderelOPCService.UnLoadOPCServer();

                            return false;
                        }

                        progressInfo = "Successfully Executed Firmware Upgrade.";
                        UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 40, 70);
                    }
                }

                // UPGRADE:Device Upgrade...


                if (this.upgradeOptions.DeviceUpgradeRqd || this.upgradeOptions.DeviceDowngrade)
                {
                    // An upgrade and a downgrade of the device image take the same path.
                    progressInfo = "Executing Device Upgrade...";
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 44, 72);

                    if (
                        !Execute_Device(this.iniFileAvailableUpgradeData.DeviceFile, this._firmwareUpgradeDeviceInfo,
                            this._backgroundWorker, this._uiFirmwareUpgradeData, this._userClickedBootUpgradeButton))
                    {
                        this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                        this.syderelOPCService.UnLoadOPCServer();

                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(this.sourceFilename, "Execute_Upgrade", ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the device status back. If a version can be formatted from it, that version is
        /// written to the UI model and compared with the package version. A missing status or an
        /// empty version skips the comparison, and the phase still continues to success.
        /// </summary>
        public bool Perform_PostUpgrade()
        {
            var progressInfo = string.Empty;
            // Clone-file mode upgraded nothing, as in the two steps before.
            if (this._skipFirmwareUpdateAndLoadCloneFile)
                return true;
            try
            {
                // This is null only if Initialize failed part way, and then the phase returns
                // false.
                if (this.unPackandVerifyUpgrades != null)
                {
                    this.deviceStatus = this.httpManager.GetDeviceStatusWithAutoRetries(this._firmwareUpgradeDeviceInfo.DeviceInfo.IP);
                    if (this.deviceStatus != null)
                    {
                        var version = this.unPackandVerifyUpgrades.GetFormattedMajorMinorVersion(
                            this.deviceStatus.version.device);
                        if (!string.IsNullOrEmpty(version) && (this.handleUpgradeOptions != null))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Invoke completes before it returns, so the comparison below
                                // reads the updated FW value.
                                this._firmwareUpgradeDeviceInfo.DeviceInfo.FW = version;
                            });

                            var upgradestatus = this.handleUpgradeOptions.CheckIfTheUpgradeIsSuccessful(this._firmwareUpgradeDeviceInfo.DeviceInfo.FW,
                            this.iniFileAvailableUpgradeData.DeviceVersion);
                            if (!upgradestatus)
                            {
                                LogManager.WriteMessage("Error. Upgrade is not successful.Please verify ");
                                this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                                this.syderelOPCService.UnLoadOPCServer();
                                return false;
                            }
                        }
                    }

                    if (this.handleUpgradeOptions != null)
                    {
                        this.handleUpgradeOptions.UpdateUIwithUpgradeOptionsData(
                            this.iniFileAvailableUpgradeData.DeviceVersion, this._firmwareUpgradeDeviceInfo);
                    }

                    progressInfo = "Unloading the device...";
                    // A failed version check above unloads the same way before it returns false.
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 97, 97);
                    this.syderelOPCService.AutomaticallyUnloadDevice(this._firmwareUpgradeDeviceInfo);
                    this.syderelOPCService.UnLoadOPCServer();

                    progressInfo = "Cleaning up...";
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 100, 100);
                    LogManager.WriteMessage(progressInfo);
                    LogManager.WriteMessage("******Firmware Successfully Upgraded*******");
                    LogManager.WriteMessage("*******************************************************************");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // An exception returns false and leaves the device and server loaded as they were
                // at that point.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Turns any exception from the OPC service into false. Perform_PreUpgrade passes true for
        /// the first load, and Execute_Device passes false.
        /// </summary>
        private bool LoadtheDevice(FirmwareUpgradeData item, bool isItInitalLoading)
        {
            try
            {
                return this.syderelOPCService.LoadtheDevice(item, isItInitalLoading);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refuses to send while the device is in firmware-upgrade mode, so a device that entered
        /// that mode after Execute_Upgrade's own check fails this step. A bad firmware status only
        /// adds a warning before the TFTP transfer of the named file from the extract path.
        /// </summary>
        private bool Execute_Firmware(string firmwarefilename, FirmwareUpgradeData item)
        {
            if (this.httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
            {
                return false;
            }
            if (this.httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                LogManager.WriteMessage("Note - device is reporting firmware status as bad - upgrading may not be successful");
            }

            LogManager.WriteMessage("Sending  Firmware Upgrade To the Device ...");
            if (this.tftpManager.DoTFTPUpgrade(this._extractPath, "firmware", item.DeviceInfo.IP, firmwarefilename))
            {
                LogManager.WriteMessage("Successfully Sent Firmware Upgrade To the Device.");
                return true;
            }

            LogManager.WriteMessage(
                " Failed to Send Firmware Upgrade To the Device.Please check your firewall settings for this application has UDP port rule enabled.");

            // Checked again after a failed transfer, so the log shows whether the failure left the
            // firmware marked bad.
            if (this.httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                LogManager.WriteMessage(" Upgrade failed. The firmware status is bad");
            }
            return false;
        }


        #region Private Methods

        /// <summary>
        /// Reads the package's ini data, then checks the unpacked files, then their signature, and
        /// stops at the first failure. The ini data stays in the field even when a later check
        /// fails, and Perform_PreUpgrade returns false in that case.
        /// </summary>
        private bool UnPackAndVerifyUPFfile()
        {
            try
            {
                this.iniFileAvailableUpgradeData = this.unPackandVerifyUpgrades.ExtractIniFileUpgradeData(this._extractPath);
                if (this.iniFileAvailableUpgradeData == null)
                    return false;
                if (
                    !this.unPackandVerifyUpgrades.VerifyUnPackedFiles(this._extractPath,
                        this.iniFileAvailableUpgradeData))
                {
                    LogManager.ActionLog("Verifying unpacked upf files failed.Please verify UPFfile");
                    return false;
                }
                if (
                    !this.unPackandVerifyUpgrades.VerifySignature(this._extractPath,
                        this.iniFileAvailableUpgradeData))
                {
                    LogManager.ActionLog("Verifying Sigature of upf files failed.Please verify UPFfile");
                    return false;
                }

                return true;
            }

            catch (Exception ex)
            {
                LogManager.WriteMessage("Exception in while unpacking upf file " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Blocks for at least 33 seconds on success: a 15 s wait after the reset, 3 s after
        /// communication is disabled, and 15 s after the purge or reload. Only the TFTP transfer
        /// decides the message for a failed send, and reset failure or a device still in
        /// firmware-upgrade mode also return false.
        /// </summary>
        private bool Execute_Device(string devicefilename, FirmwareUpgradeData item, BackgroundWorker worker,
            UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton)
        {
            try
            {
                var progressInfo = "Putting the device in FUP mode...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 48, 74);
                if (!this.httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    // The load result is not checked. The mode request and the re-check below
                    // decide whether the step goes on.
                    this.LoadtheDevice(item, false);
                    if (!this.syderelOPCService.PutTheDeviceinFirmwareUpgradeMode(item))
                    {
                        return false;
                    }
                }

                // Confirms that the device really entered firmware-upgrade mode before any image
                // is sent.
                if (!this.httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    return false;
                }
                progressInfo = "Sending device upgrade to the unit...";
                UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 50, 75);
                LogManager.WriteMessage("Sending the device upgrade to the Instrument...");
                if (this.tftpManager.DoTFTPUpgrade(this._extractPath, "device", item.DeviceInfo.IP, devicefilename))
                {
                    LogManager.WriteMessage("Successfully sent device upgrade to the Instrument");

                    progressInfo = "Resetting the Instrument...";
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 60, 80);
                    LogManager.WriteMessage(progressInfo);
                    if (!this.httpManager.ResetInstrument(item.DeviceInfo.IP))
                    {
                        progressInfo = "Error while Resetting the Instrument.";
                        UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 60, 80);
                        LogManager.WriteMessage(
                            "Error while Resetting the Instrument. Please check network conenction");
                        return false;
                    }
                    // Gives the instrument time to reboot before communication is restarted.
                    Thread.Sleep(15000);

                    progressInfo = "Restarting the device communication...";
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 70, 85);
                    LogManager.WriteMessage(progressInfo);
                    this.syderelOPCService.DisableCommunicationCommand();
                    Thread.Sleep(3000);

                    // After the reset the device should have left firmware-upgrade mode. If it is
                    // still in that mode, the image did not take.
                    if (this.httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                    {
                        LogManager.WriteMessage(
                            "Error. Upgrade is unsuccessful. Device is in Upgrade Mode now. Please  upgrade once again");
                        return false;
                    }
                    // An empty OPC root leads to a purge of bad devices, and otherwise the address
                    // space is reloaded. Both branches wait a further 15 s.
                    if (string.IsNullOrEmpty(this.syderelOPCService.GetOPCroot()))
                    {
                        progressInfo = "Purging bad devices...";
                        UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 80, 89);
                        LogManager.WriteMessage(progressInfo);
                        this.syderelOPCService.PurgeBadDevices();
                        Thread.Sleep(15000);

                        //Added a wait for the device to reboot completely
                    }
                    else
                    {
                        progressInfo = "Reloading the address space...";
                        UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 80, 89);
                        LogManager.WriteMessage(progressInfo);

                        this.syderelOPCService.ReLoadAddressSpace();
                        Thread.Sleep(15000);

                        //Added a wait for the device to reboot completely
                    }
                    // The same completion text is reported after either branch.
                    progressInfo = "Reloading the address space completed";
                    UpdateLogInfoAndProgressInfo(progressInfo, progressInfo, 81, 90);

                    return true;
                }
                LogManager.WriteMessage("Failed Sending Device Upgrade to the Instrument");
                return false;
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Exception in Execute_Device() function " + ex.Message);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Does nothing. The helpers are created in Initialize, which Perform_PreUpgrade calls each
        /// time.
        /// </summary>
        public EPackLiteFirmwareUpgrade()
        {

        }
    }
}
