/*
 * Runs a boot upgrade on an EPackLite device, exported through MEF as an IBootUpgradePlugin.
 * Execute_BootUpgrade drives the sequence: create helper services, copy the device data into
 * fields, unpack and verify the extracted upf contents, check boot file compatibility, load the
 * OPC server and IDM, load the device and switch it to Config mode. It then sends firmware over
 * TFTP unless the device is already in firmware upgrade (FUP) mode, puts the device in FUP mode,
 * uploads the boot file over HTTP and resets the device. Progress goes to the device log and to
 * the BackgroundWorker through UpdateLogInfoAndProgressInfo, which reads fields set by
 * InitializeLocalVariables, so that must run first. Every failing step returns false, and after
 * the OPC server is loaded the failure paths unload the server, and from the HTTP server step on
 * also the device.
 */
using System;
using Evritor.UpgradePluginContract;
using Evritor.CommonServices;
using System.ComponentModel.Composition;
using Evritor.UpgradeUtility;
using System.Threading;
using System.IO;
using System.ComponentModel;
namespace Evritor.EPackLiteUpgradePlugin
{
    /// <summary>
    /// The DeviceType metadata lets an importer pick this export for EPackLite devices among other
    /// IBootUpgradePlugin exports.
    /// </summary>
    [Export(typeof(IBootUpgradePlugin))]
    [ExportMetadata("DeviceType", "EPackLite")]
    public class EPackLiteBootUpgrade : IBootUpgradePlugin
    {
        #region Variables
        /// <summary>
        /// Helper services stay null until Initialize runs; Execute_BootUpgrade calls it at the
        /// start of every run, so each run gets new instances.
        /// </summary>
        private SyderelOPCService syderelOPCService;
         private HttpManager httpManager;
         private TftpManager tftpManager;
         private UnPackAndVerifyUpgrades unPackandVerifyUpgrades;
         private HandleUpgradeOptions handleUpgradeOptions;
        private EvritorDeviceUpgradeCompatibility firmwareCompatibility;
        private string _ipAddress = "127.0.0.1";
        private string _serialNo = " ";
        private string _passCode = " ";
        private string _hostName = "localhost";
        /// <summary>
        /// Folder of the extracted upf file, used for verification, ini extraction and the TFTP
        /// firmware send.
        /// </summary>
        private string _specialUPFfileextractPath = " ";
        private string _deviceType = "";
        private string sourceFilename = "EPackBootUpgrade.cs";
        private UpgradeOptions upgradeOptions { get; set; }
        private DeviceStatus deviceStatus { get; set; }
        /// <summary>
        /// Filled by UnPackAndVerifyUPFfile from the extracted folder; supplies the IDM, device
        /// type, version and firmware file name later in the run.
        /// </summary>
        private IniFileAvailableUpgradeData iniFileAvailableUpgradeData { get; set; }
        /// <summary>
        /// These three fields are shared with UpdateLogInfoAndProgressInfo and are only valid after
        /// InitializeLocalVariables.
        /// </summary>
        private UIFirmwareupgradedata _uiFirmwareUpgradeData;
        BackgroundWorker _backgroundWorker;
        FirmwareUpgradeData _firmwareUpgradeDeviceInfo;  //to store device data at device level

        #endregion

        /// <summary>
        /// Returns false if any helper constructor throws; helpers created before the failing one
        /// keep their new instances.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                httpManager = new HttpManager();
                tftpManager = new TftpManager();
                syderelOPCService = new SyderelOPCService();
                unPackandVerifyUpgrades = new UnPackAndVerifyUpgrades();
                handleUpgradeOptions = new HandleUpgradeOptions();
                firmwareCompatibility = new EvritorDeviceUpgradeCompatibility();

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not Initialize Syderel OPC Server:" + ex.Message);
                return false;
            }
        }

        #region IBootUpgradePlugin_Members
        public bool Execute_BootUpgrade(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfFileExtractPath, System.ComponentModel.BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData, string bootUpgradeFilePath, IniFileAvailableUpgradeData bootUpgradeIniInformation)
        {
            try
            {  
                // The result is not checked here; the null test below returns false when needed
                // services are missing.
                Initialize();
                string progresslogInfo = string.Empty;
                if (syderelOPCService == null || httpManager == null || firmwareUpgradeDeviceInfo == null || firmwareCompatibility == null)
                {
                    return false;
                }

                // The device data is passed twice, so _firmwareUpgradeDeviceInfo ends up as the
                // same object as the parameter. This must come before the first progress report,
                // which reads these fields.
                InitializeLocalVariables(firmwareUpgradeDeviceInfo, upfFileExtractPath, backgroundWorker, uiFirmwareData, firmwareUpgradeDeviceInfo);
                UpdateLogInfoAndProgressInfo("Verifying Upgrade files", "Verifying UpgradeInfo", 5);
                // Uses _specialUPFfileextractPath, which was only set by the previous call.
                if (!syderelOPCService.VerifyUpgradeOptionsParameters(firmwareUpgradeDeviceInfo, _specialUPFfileextractPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(bootUpgradeFilePath))
                {
                    LogManager.WriteMessage("Error. Boot Upgrade File Path is Empty. Please enter valid upf file.");
                    // LogItems is changed through the application's dispatcher so the append runs
                    // on the UI thread, not on the worker thread running this method.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        firmwareUpgradeDeviceInfo.LogItems += "Error. Boot Upgrade File Path is Empty. Please enter valid upf file." + "\n";
                    }));
                    return false;
                }
                // Sets iniFileAvailableUpgradeData as a side effect; the null check below guards
                // the field before its members are read.
                if (!UnPackAndVerifyUPFfile())
                {
                    return false;
                }
                if (iniFileAvailableUpgradeData == null)
                {
                    return false;
                }
                // Upgrade options are derived from the extracted ini data and the device's current
                // FW value.
                upgradeOptions = handleUpgradeOptions.UpdateUpgradeOptions(iniFileAvailableUpgradeData, firmwareUpgradeDeviceInfo.DeviceInfo.FW);
                if (upgradeOptions == null)
                {
                    return false;
                }
                progresslogInfo = "Checking boot  file compatibility...";
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 7);
                // Compatibility is judged against the separate bootUpgradeIniInformation argument,
                // not the ini data extracted from the upf file.
                if (!IsTheBootFileCompatible(firmwareUpgradeDeviceInfo, bootUpgradeIniInformation))
                {
                    return false;
                }

                progresslogInfo = "Loading  Syderel OPC server...";
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 8);
                // From here on the OPC server is loaded, so every failure path below unloads it
                // before returning.
                syderelOPCService.LoadSyderelOPCServer();
                progresslogInfo = "Checking IDM Installation...";
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 10);
                // Installs or checks the IDM named in the ini data for that device type and
                // version.
                if (!syderelOPCService.CheckAndPerformIDMinstalltion(iniFileAvailableUpgradeData.DeviceType, 
                    iniFileAvailableUpgradeData.DeviceVersion, iniFileAvailableUpgradeData.IDMname))
                {
                    syderelOPCService.UnLoadOPCServer();
                    return false;
                }
                
                progresslogInfo = "Loading the device into OPC Server...";
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 12);
                // FUP mode is queried over HTTP each time it matters, since earlier steps can
                // change it. A device already in FUP mode is not loaded into the OPC server here.
                if (httpManager.IsDeviceInFUPMode(firmwareUpgradeDeviceInfo.DeviceInfo.IP) == false)
                {
                    if (LoadtheDevice(firmwareUpgradeDeviceInfo, true) == false)
                    {
                        syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                }
                // The return value is not checked; the run continues whatever the outcome.
                syderelOPCService.EnableHTTPServer(firmwareUpgradeDeviceInfo, true);
                
                if (upgradeOptions == null)
                {
                    syderelOPCService.AutomaticallyUnloadDevice(firmwareUpgradeDeviceInfo);
                    return false;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                     firmwareUpgradeDeviceInfo.LogItems = firmwareUpgradeDeviceInfo.LogItems + "Changing Device Mode to Config" + System.Environment.NewLine;
                }));
                progresslogInfo = "Putting the device in Config Mode...";
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 15);
                LogManager.WriteMessage("Putting the device in Config Mode...");
                // Config mode is only requested when the device is not in FUP mode.
                if (httpManager.IsDeviceInFUPMode(firmwareUpgradeDeviceInfo.DeviceInfo.IP) == false)
                {
                    if (syderelOPCService.PutTheDeviceIntoConfigMode(firmwareUpgradeDeviceInfo) == false)
                    {
                        LogManager.WriteMessage("Error. Could not put the device in Config Mode");
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            firmwareUpgradeDeviceInfo.LogItems = firmwareUpgradeDeviceInfo.LogItems + "Error. Could not put the device in Config Mode" + "\n";
                            firmwareUpgradeDeviceInfo.ProgressInfo = "Error. Could not put the device in Config Mode";
                        }));                       
                        // _firmwareUpgradeDeviceInfo is the same object as the parameter, set by
                        // InitializeLocalVariables.
                        syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                        syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        firmwareUpgradeDeviceInfo.LogItems = firmwareUpgradeDeviceInfo.LogItems + "Successfully Changed Device Mode to Config" + "\n";
                    }));                    
                }
                // If the device is in FUP mode at this point, the TFTP firmware send is skipped
                // and only the boot upload follows.
                if (httpManager.IsDeviceInFUPMode(firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        firmwareUpgradeDeviceInfo.LogItems = firmwareUpgradeDeviceInfo.LogItems + "Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode."
                                                                                                                    + "\n";
                        LogManager.WriteMessage("Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode.");
                    }));
                }
                else
                {
                    progresslogInfo = "Executing Firmware Upgrade...";
                    UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 18);
                    // The firmware file name comes from the extracted ini data and is looked up in
                    // the extract folder.
                    if (!Execute_Firmware(iniFileAvailableUpgradeData.FirmwareFile, firmwareUpgradeDeviceInfo))
                    {
                        syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                        syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                    progresslogInfo = "Successfully Executed Firmware Upgrade";
                    UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 20);
                }
                
                progresslogInfo = "Executing Boot Upgrade...";
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 21);
                // Execute_Boot switches the device to FUP mode if needed, uploads the boot file
                // and resets the device.
                if (!Execute_Boot(bootUpgradeFilePath, firmwareUpgradeDeviceInfo, backgroundWorker, uiFirmwareData))
                {
                    syderelOPCService.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                    syderelOPCService.UnLoadOPCServer();
                    return false;
                }
                if (handleUpgradeOptions != null)
                {
                    // Pushes the upgrade option data for the ini device version onto the device
                    // entry.
                    handleUpgradeOptions.UpdateUIwithUpgradeOptionsData(iniFileAvailableUpgradeData.DeviceVersion, firmwareUpgradeDeviceInfo);
                }
                progresslogInfo = "Boot upgrade completed";
                // Completion reports 50 percent, not 100.
                UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 50);
                LogManager.WriteMessage("******Boot Upgrade Successfully completed*******");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(sourceFilename, "Execute_BootUpgrade", ex);
                // The null-conditional calls cover a failure in Initialize; unloading runs even
                // when the OPC server was never loaded in this run.
                syderelOPCService?.AutomaticallyUnloadDevice(_firmwareUpgradeDeviceInfo);
                syderelOPCService?.UnLoadOPCServer();
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Appends the text to the device log on the UI thread, writes the text and percentage into
        /// the shared UI data object and hands that object to the BackgroundWorker as user state.
        /// All exceptions are swallowed, so a missing worker, dispatcher or device entry only drops
        /// the report; ReportProgress also throws when the worker does not report progress, which
        /// is ignored the same way.
        /// </summary>
        private void UpdateLogInfoAndProgressInfo(string loginfo, string progressInfo, int percent)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _firmwareUpgradeDeviceInfo.LogItems = _firmwareUpgradeDeviceInfo.LogItems + loginfo + System.Environment.NewLine;
                }));
                _uiFirmwareUpgradeData.Progressinfo = progressInfo;
                _uiFirmwareUpgradeData.Percentage = percent;
                _backgroundWorker.ReportProgress(percent, _uiFirmwareUpgradeData);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the device identity and the run's context into fields; the caller passes the same
        /// object as firmwareUpgradeDeviceInfo and item.
        /// </summary>
        private void InitializeLocalVariables(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfFileExtractPath, System.ComponentModel.BackgroundWorker backgroundWorker,
                                                                    UIFirmwareupgradedata uiFirmwareData, FirmwareUpgradeData item)
        {
            _hostName = firmwareUpgradeDeviceInfo.DeviceInfo.HostName;
            _serialNo = firmwareUpgradeDeviceInfo.DeviceInfo.SerialNumber;
            _passCode = firmwareUpgradeDeviceInfo.PassCode;
            _ipAddress = firmwareUpgradeDeviceInfo.DeviceInfo.IP;
            _deviceType = firmwareUpgradeDeviceInfo.DeviceInfo.Type;
            _specialUPFfileextractPath = upfFileExtractPath;
            _backgroundWorker = backgroundWorker;
            _uiFirmwareUpgradeData = uiFirmwareData;
            _firmwareUpgradeDeviceInfo = item;
        }
        /// <summary>
        /// Wraps the OPC load so an exception counts as a failed load. The flag is true for the
        /// first load in Execute_BootUpgrade and false for the reload in Execute_Boot.
        /// </summary>
        private bool LoadtheDevice(FirmwareUpgradeData item, bool isItInitalLoading)
        {
            try
            {
                return syderelOPCService.LoadtheDevice(item, isItInitalLoading);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Refuses to run in FUP mode. A bad firmware status before the send only logs a warning.
        /// The file is sent over TFTP from the extract folder; TFTP runs over UDP, hence the
        /// firewall hint on failure, and the status is queried again only to log it.
        /// </summary>
        private bool Execute_Firmware(string firmwarefilename, FirmwareUpgradeData item)
        {
            if (httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
            {
                return false;
            }
            if (httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                LogManager.WriteMessage("Note - device is reporting firmware status as bad - upgrading may not be successful");
            }
            LogManager.WriteMessage("Sending  Firmware Upgrade To the Device ...");
            if (tftpManager.DoTFTPUpgrade(_specialUPFfileextractPath, "firmware", item.DeviceInfo.IP, firmwarefilename))
            {
                LogManager.WriteMessage("Successfully Sent Firmware Upgrade To the Device.");
                return true;
            }
            LogManager.WriteMessage(" Failed to Send Firmware Upgrade To the Device.Please check your firewall settings for this application has UDP port rule enabled.");
            if (httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                LogManager.WriteMessage(" Upgrade failed. The firmware status is bad");
            }
            return false;
        }
        /// <summary>
        /// Extracts the ini data, then checks the unpacked files and the signature against it; the
        /// order matters because both checks need the ini data. Any exception or failed check
        /// returns false.
        /// </summary>
        private bool UnPackAndVerifyUPFfile()
        {
            try
            {
                iniFileAvailableUpgradeData = unPackandVerifyUpgrades.ExtractIniFileUpgradeData(_specialUPFfileextractPath);
                if (iniFileAvailableUpgradeData == null)
                {
                    return false;
                }
                if (unPackandVerifyUpgrades.VerifyUnPackedFiles(_specialUPFfileextractPath, iniFileAvailableUpgradeData) == false)
                {
                    LogManager.ActionLog("Verifying unpacked upf files failed.Please verify UPFfile");
                    return false;
                }
                if (unPackandVerifyUpgrades.VerifySignature(_specialUPFfileextractPath, iniFileAvailableUpgradeData) == false)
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
        /// Loading the device and the FUP mode command run only when the device is not yet in FUP
        /// mode, and their results are ignored; success is judged by querying FUP mode again.
        /// </summary>
        private bool Execute_Boot(string bootUpgradeFilePath, FirmwareUpgradeData item, BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData)
        {
            try
            {
                string progressLogInfo = "Putting the device in FUP Mode...";
                UpdateLogInfoAndProgressInfo(progressLogInfo, progressLogInfo, 25);

                if (httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP) == false)
                {
                    LoadtheDevice(item, false);
                    syderelOPCService.PutTheDeviceinFirmwareUpgradeMode(item);
                }

                if (httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP) == false)
                {
                    // Stops before any upload when the device did not reach FUP mode.
                    return false;//Could not put the device in firmware upgrade mode
                }

                progressLogInfo = "Performing HTTP boot upload...";
                UpdateLogInfoAndProgressInfo(progressLogInfo, progressLogInfo, 30);

                if (!PerformHTTP_Upgrade(bootUpgradeFilePath, item, uiFirmwareData, worker))
                {
                    return false; //Http upgrade failed
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Exception in Execute_Boot() function " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when bootUpgradeIniInformation is non-null and a new compatibility
        /// service allows the upgrade for this device; the firmwareCompatibility field is not used
        /// here.
        /// </summary>
        internal bool IsTheBootFileCompatible(FirmwareUpgradeData item, IniFileAvailableUpgradeData bootUpgradeIniInformation)
        {
            if (bootUpgradeIniInformation != null)
            {               
                var firmwareCompatibilityService = new EvritorDeviceUpgradeCompatibility();
                if (firmwareCompatibilityService != null && firmwareCompatibilityService.IsTheDeviceAllowedToBeUpgraded(item,
                                                                 bootUpgradeIniInformation))
                    return true;
               
            }
            return false;
        }

        /// <summary>
        /// Returns false when the path is empty or httpManager is null, and when the upload or
        /// reset throws. The upload result itself is not checked, so success means only that no
        /// exception occurred.
        /// </summary>
        private bool PerformHTTP_Upgrade(string bootUpgradeFilePath, FirmwareUpgradeData item, UIFirmwareupgradedata uiFirmwareData, BackgroundWorker worker)
        {
            try
            {

                if (!string.IsNullOrEmpty(bootUpgradeFilePath) && this.httpManager != null)
                {
                    this.httpManager.UploadBootFileToDevice(item.DeviceInfo.IP, bootUpgradeFilePath);
                    string progresslogInfo = "HTTP boot upload completed";
                    UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 40);
                    progresslogInfo = "Rebooting the instrument...";
                    // Both reports use 40 percent, so only the text changes between them.
                    UpdateLogInfoAndProgressInfo(progresslogInfo, progresslogInfo, 40);
                    this.httpManager.ResetInstrument(item.DeviceInfo.IP);
                    // Blocks the calling worker thread for 45000 ms, that is 45 seconds, after the
                    // reset, so the method returns only after the instrument has had that time to
                    // reboot.
                    Thread.Sleep(45000);
                   
                    return true;
                }
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Exception Caught while loading HTTP boot upgrade");
                return false;
            }
            return false;
        }
    }
}
