/*
 * Runs a boot-loader upgrade for EPack devices and is exported through MEF as an
 * IBootUpgradePlugin. Execute_BootUpgrade drives the whole sequence: create helpers, copy the
 * caller's device and UI objects into fields, unpack and verify the UPF package, derive upgrade
 * options, check boot-file compatibility, load the OPC server and IDM, put the device into config
 * mode, send firmware over TFTP unless the device is already in FUP mode, then upload the boot
 * file over HTTP and reset the instrument. Progress goes through UpdateLogInfoAndProgressInfo,
 * which reads fields that InitializeLocalVariables sets, so that copy must happen before any
 * progress report. Each failure returns false; once the OPC server is loaded, most failure paths
 * unload it first.
 */
using System;
using System.Threading;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using Evritor.UpgradePluginContract;
using Evritor.CommonServices;
using Evritor.UpgradeUtility;
using System.ComponentModel;

namespace Evritor.EPackUpgradePlugin
{
    /// <summary>
    /// The "DeviceType" = "EPack" metadata is attached to the MEF export, so an importer can pick
    /// this plugin by device type.
    /// </summary>
    [Export(typeof(IBootUpgradePlugin))]
    [ExportMetadata("DeviceType", "EPack")]
    class EPackBootUpgrade : IBootUpgradePlugin
    {
        /// <summary>
        /// Helper objects; they stay null until Initialize runs, and each call to Initialize
        /// replaces them.
        /// </summary>
        private SyderelOPCService _syderelOPCService = null;
        private HttpManager _httpManager = null;
        private TftpManager _tftpManager = null;
        private UnPackAndVerifyUpgrades _unPackandVerifyUpgrades = null;
        private HandleUpgradeOptions _handleUpgradeOptions = null;
        private EvritorDeviceUpgradeCompatibility _firmwareCompatibility = null;
        /// <summary>
        /// Set during Execute_BootUpgrade: options come from the unpacked INI data, and the INI
        /// data from UnPackAndVerifyUPFfile.
        /// </summary>
        private UpgradeOptions _upgradeOptions { get; set; }
        private DeviceStatus _deviceStatus { get; set; }
        private IniFileAvailableUpgradeData _iniFileAvailableUpgradeData { get; set; }
        /// <summary>
        /// Placeholder defaults that InitializeLocalVariables overwrites at the start of each
        /// upgrade run.
        /// </summary>
        private String _ipAddress = "127.0.0.1";
        private String _serialNo = " ";
        private String _passCode = " ";
        private String _hostName = "localhost";
        /// <summary>
        /// Folder of the extracted UPF package; used for parameter checks, unpacking, signature
        /// checks and as the TFTP source folder.
        /// </summary>
        private String _specialUPFfileextractPath = " ";
        private string _deviceType = "";

        /// <summary>
        /// UI state read by UpdateLogInfoAndProgressInfo; null until InitializeLocalVariables
        /// assigns it.
        /// </summary>
        private UIFirmwareupgradedata _uiFirmwareUpgradeData;
        private BackgroundWorker _backgroundWorker;
        private FirmwareUpgradeData _firmwareUpgradeDeviceInfo;

        /// <summary>
        /// Passed to LogManager.WriteErrorLog so error entries name this source.
        /// </summary>
        string sourceFilename = "EPackBootUpgrade.cs";
        /// <summary>
        /// Builds a fresh set of helpers and returns true; if any constructor throws, it writes the
        /// message to the console and returns false, leaving any helpers built before the throw in
        /// place.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                _httpManager = new HttpManager();

                _tftpManager = new TftpManager();

                _syderelOPCService = new SyderelOPCService();
                
                _unPackandVerifyUpgrades = new UnPackAndVerifyUpgrades();

                _handleUpgradeOptions = new HandleUpgradeOptions();

                _firmwareCompatibility = new EvritorDeviceUpgradeCompatibility();

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not Initialize Syderel OPC Server:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when every step succeeds; any exception is logged with this method's
        /// name and turns into false. Progress climbs 5, 7, 8, 10, 12, 15, 18, 20, 21, then 25, 30
        /// and 40 inside the boot steps, ending at 50.
        /// </summary>
        public bool Execute_BootUpgrade(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfFileExtractPath,
        BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData, string bootUpgradeFilePath, IniFileAvailableUpgradeData bootUpgradeIniInformation)
        {
            try
            {
                // The return value is ignored; the null test below checks the helpers and the
                // device argument instead.
                Initialize();
                string logMsg = string.Empty;
                // This runs before InitializeLocalVariables, so a failure here returns without any
                // progress report.
                if (_syderelOPCService == null || _httpManager == null || firmwareUpgradeDeviceInfo == null || _firmwareCompatibility == null)
                {
                    return false;
                }
                // The same device object is passed twice, so the device-info fields and
                // _firmwareUpgradeDeviceInfo refer to one instance.
                InitializeLocalVariables(firmwareUpgradeDeviceInfo, upfFileExtractPath,
                    backgroundWorker, uiFirmwareData, firmwareUpgradeDeviceInfo);

                UpdateLogInfoAndProgressInfo("Verifying Upgrade files", "Verifying UpgradeInfo", 5);
                if (!_syderelOPCService.VerifyUpgradeOptionsParameters(firmwareUpgradeDeviceInfo, _specialUPFfileextractPath))
                {
                    return false;
                }
                // Dispatcher.Invoke runs the log append synchronously on the application's
                // dispatcher thread, because this method runs on the caller's worker thread.
                if (string.IsNullOrEmpty(bootUpgradeFilePath))
                {
                    LogManager.WriteMessage("Error. Boot Upgrade File Path is Empty. Please enter valid upf file.");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        firmwareUpgradeDeviceInfo.LogItems
                        = firmwareUpgradeDeviceInfo.LogItems + "Error. Boot Upgrade File Path is Empty. Please enter valid upf file."
                        + "\n";
                    });


                    return false;
                }
                // Besides verifying, this fills _iniFileAvailableUpgradeData, which every later
                // step reads.
                if (!UnPackAndVerifyUPFfile())
                {
                    return false;
                }
                if (_iniFileAvailableUpgradeData == null)
                {
                    return false;
                }
                // Options are derived from the package INI data together with the device's current
                // FW value.
                _upgradeOptions =
                       _handleUpgradeOptions.UpdateUpgradeOptions(_iniFileAvailableUpgradeData, firmwareUpgradeDeviceInfo.DeviceInfo.FW);

                if (_upgradeOptions == null)
                {
                    return false;
                }
                //Check file  compatibility
                logMsg = "Checking boot  file compatibility...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 7);

                // Compatibility is judged against the separate boot INI data passed in by the
                // caller, not against the package INI just unpacked.
                if (!IsTheBootFileCompatible(firmwareUpgradeDeviceInfo, bootUpgradeIniInformation))
                {
                    return false;
                }
                logMsg = "Loading  Syderel OPC server...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 8);
                // The server is loaded before the IDM check; from here on, failure paths call
                // UnLoadOPCServer.
                _syderelOPCService.LoadSyderelOPCServer();

                logMsg = "Checking IDM Installation...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 10);

                // The IDM is identified by device type, version and name from the package INI.
                if (!_syderelOPCService.CheckAndPerformIDMinstalltion(_iniFileAvailableUpgradeData.DeviceType,
                    _iniFileAvailableUpgradeData.DeviceVersion, _iniFileAvailableUpgradeData.IDMname))
                {
                    _syderelOPCService.UnLoadOPCServer();
                    return false;
                }
                logMsg = "Loading the device into OPC Server...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 12);

                // A device already in FUP mode is not loaded into the OPC server here.
                if (!_httpManager.IsDeviceInFUPMode(firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    if (!LoadtheDevice(firmwareUpgradeDeviceInfo, true))
                    {
                        _syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                }

                // The return value of this call is not checked.
                _syderelOPCService.EnableHTTPServer(firmwareUpgradeDeviceInfo, true);

                if (_upgradeOptions == null)
                {              
                    _syderelOPCService.AutomaticallyUnloadDevice(firmwareUpgradeDeviceInfo);
                    return false;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    firmwareUpgradeDeviceInfo.LogItems
                    = firmwareUpgradeDeviceInfo.LogItems + "Changing Device Mode to Config" + Environment.NewLine;
                });

                logMsg = "Putting the device in Config Mode...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 15);

                LogManager.WriteMessage("Putting the device in Config Mode...");
                // Config mode is entered only when the device is not already in FUP mode.
                if (!_httpManager.IsDeviceInFUPMode(firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    if (!_syderelOPCService.PutTheDeviceIntoConfigMode(firmwareUpgradeDeviceInfo))
                    {
                        LogManager.WriteMessage("Error. Could not put the device in Config Mode");

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            firmwareUpgradeDeviceInfo.LogItems
                            = firmwareUpgradeDeviceInfo.LogItems + "Error. Could not put the device in Config Mode" + "\n";

                            firmwareUpgradeDeviceInfo.ProgressInfo = "Error. Could not put the device in Config Mode";
                        });
                        // Cleanup order on failure: unload the device first, then the OPC server.
                        _syderelOPCService.AutomaticallyUnloadDevice(firmwareUpgradeDeviceInfo);
                        _syderelOPCService.UnLoadOPCServer();
                        return false;                        
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        firmwareUpgradeDeviceInfo.LogItems
                            = firmwareUpgradeDeviceInfo.LogItems + "Successfully Changed Device Mode to Config" + "\n";
                    });
                }

                // A device already in FUP mode skips the firmware step and goes straight to the
                // boot upload.
                if (_httpManager.IsDeviceInFUPMode(firmwareUpgradeDeviceInfo.DeviceInfo.IP))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        firmwareUpgradeDeviceInfo.LogItems
                          = firmwareUpgradeDeviceInfo.LogItems + "Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode." + "\n";

                        LogManager.WriteMessage("Skipping Firmware Upgrade as the device is in the Firmware Upgrade Mode.");
                    });
                }
                else
                {
                    logMsg = "Executing Firmware Upgrade...";
                    UpdateLogInfoAndProgressInfo(logMsg, logMsg, 18);

                    // The firmware file name comes from the unpacked package INI; the file is read
                    // from the extract folder.
                    if (!Execute_Firmware(_iniFileAvailableUpgradeData.FirmwareFile, firmwareUpgradeDeviceInfo))
                    {
                        _syderelOPCService.AutomaticallyUnloadDevice(firmwareUpgradeDeviceInfo);
                        _syderelOPCService.UnLoadOPCServer();
                        return false;
                    }
                    logMsg = "Successfully Executed Firmware Upgrade";
                    UpdateLogInfoAndProgressInfo(logMsg, logMsg, 20);
                }

                logMsg = "Executing Boot Upgrade...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 21);
                // Execute_Boot switches the device into FUP mode itself and uploads
                // bootUpgradeFilePath over HTTP.
                if (!Execute_Boot(bootUpgradeFilePath, firmwareUpgradeDeviceInfo,
                     backgroundWorker, uiFirmwareData))
                {
                    _syderelOPCService.AutomaticallyUnloadDevice(firmwareUpgradeDeviceInfo);
                    _syderelOPCService.UnLoadOPCServer();
                    return false;
                }
                // The UI is updated with the package's device version only after the boot upload
                // has succeeded.
                if (_handleUpgradeOptions != null)
                {
                    _handleUpgradeOptions.UpdateUIwithUpgradeOptionsData(
                        _iniFileAvailableUpgradeData.DeviceVersion, firmwareUpgradeDeviceInfo);
                }
                logMsg = "Boot upgrade completed";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 50);
                LogManager.WriteMessage("******Boot Upgrade Successfully completed*******");

                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(sourceFilename, "Execute_BootUpgrade", ex);
                return false;
            }
        }

        /// <summary>
        /// Appends the log line on the dispatcher thread, stores the text and percentage in the
        /// shared UI object, and raises ReportProgress. The empty catch absorbs any error, for
        /// example from unset fields or a worker that does not report progress, so a failed report
        /// never stops the upgrade.
        /// </summary>
        private void UpdateLogInfoAndProgressInfo(string loginfo, string progressInfo, int percent)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _firmwareUpgradeDeviceInfo.LogItems = _firmwareUpgradeDeviceInfo.LogItems
                        + loginfo + Environment.NewLine;
                });
                _uiFirmwareUpgradeData.Progressinfo = progressInfo;
                _uiFirmwareUpgradeData.Percentage = percent;
                // The same UI object is passed as user state every time, so the progress handler
                // always sees its latest values.
                _backgroundWorker.ReportProgress(percent, _uiFirmwareUpgradeData);
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// item becomes _firmwareUpgradeDeviceInfo, the object UpdateLogInfoAndProgressInfo writes
        /// to; the other fields are copied from firmwareUpgradeDeviceInfo.
        /// </summary>
        private void InitializeLocalVariables(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfFileExtractPath, BackgroundWorker backgroundWorker, UIFirmwareupgradedata uiFirmwareData, FirmwareUpgradeData item)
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
        /// Turns any exception from the OPC service into false. The main flow passes true for
        /// initial loading; Execute_Boot passes false.
        /// </summary>
        private bool LoadtheDevice(FirmwareUpgradeData item, bool isItInitalLoading)
        {
            try
            {
                return _syderelOPCService.LoadtheDevice(item, isItInitalLoading);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false at once if the device is in FUP mode. A "bad" firmware status only adds a
        /// log note and does not stop the send. The TFTP transfer reads firmwarefilename from the
        /// extract folder; on failure the status is checked again only to add a log line.
        /// </summary>
        private bool Execute_Firmware(string firmwarefilename, FirmwareUpgradeData item)
        {
            if (_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
            {
                return false;
            }
            if (_httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
            {
                LogManager.WriteMessage("Note - device is reporting firmware status as bad - upgrading may not be successful");
            }
            LogManager.WriteMessage("Sending  Firmware Upgrade To the Device ...");
            if (_tftpManager.DoTFTPUpgrade(_specialUPFfileextractPath, "firmware", item.DeviceInfo.IP, firmwarefilename))
            {
                LogManager.WriteMessage("Successfully Sent Firmware Upgrade To the Device.");
                return true;
            }
            else
            {
                LogManager.WriteMessage("Failed to Send Firmware Upgrade To the Device. Please check your firewall settings for this application has UDP port rule enabled.");
                if (_httpManager.IsTheFirmwareBad("firmware", item.DeviceInfo.IP))
                {
                    LogManager.WriteMessage("Upgrade failed. The firmware status is bad");
                }
                return false;
            }
        }

        /// <summary>
        /// Three stages in order: read INI data, verify the unpacked files, verify the signature.
        /// Any failure or exception returns false. The INI data stays in the field even when a
        /// later check fails, but the caller stops on false.
        /// </summary>
        private bool UnPackAndVerifyUPFfile()
        {
            try
            {
                _iniFileAvailableUpgradeData = _unPackandVerifyUpgrades.ExtractIniFileUpgradeData(_specialUPFfileextractPath);
                if (_iniFileAvailableUpgradeData == null)
                {
                    return false;
                }
                if (!_unPackandVerifyUpgrades.VerifyUnPackedFiles(_specialUPFfileextractPath,
                    _iniFileAvailableUpgradeData))
                {
                    LogManager.ActionLog("Verifying unpacked upf files failed.Please verify UPFfile");
                    return false;
                }
                if (!_unPackandVerifyUpgrades.VerifySignature(_specialUPFfileextractPath,
                    _iniFileAvailableUpgradeData))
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
        /// Requests FUP mode only when the device is not already in it. The results of
        /// LoadtheDevice and PutTheDeviceinFirmwareUpgradeMode are ignored; the second FUP-mode
        /// check below decides whether to continue.
        /// </summary>
        private bool Execute_Boot(string bootUpgradeFilePath, FirmwareUpgradeData item,
            BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData)
        {
            try
            {
                string logMsg = "Putting the device in FUP Mode...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 25);
                if (!_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    LoadtheDevice(item, false);
                    _syderelOPCService.PutTheDeviceinFirmwareUpgradeMode(item);
                }
                // If the device still is not in FUP mode, the boot upload is not attempted.
                if (!_httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    return false;
                }
                logMsg = "Performing HTTP boot upload...";
                UpdateLogInfoAndProgressInfo(logMsg, logMsg, 30);
                if (!PerformHTTP_Upgrade(bootUpgradeFilePath, item, uiFirmwareData, worker))
                {
                    return false;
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
        /// Returns false when no boot INI data is given. Otherwise a new compatibility object, not
        /// the _firmwareCompatibility field, decides whether this device may be upgraded.
        /// </summary>
        internal bool IsTheBootFileCompatible(FirmwareUpgradeData item, IniFileAvailableUpgradeData bootUpgradeIniInformation)
        {
            if (bootUpgradeIniInformation != null)
            {
                EvritorDeviceUpgradeCompatibility compatibility = new EvritorDeviceUpgradeCompatibility();
                if (compatibility != null)
                {
                    if (compatibility.IsTheDeviceAllowedToBeUpgraded(item, bootUpgradeIniInformation))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false when the path is empty, _httpManager is null, or an exception is thrown.
        /// The upload result is not inspected; after the reset request the method returns true.
        /// </summary>
        private bool PerformHTTP_Upgrade(string bootUpgradeFilePath, FirmwareUpgradeData item,
            UIFirmwareupgradedata uiFirmwareData, BackgroundWorker worker)
        {
            try
            {
                if (!string.IsNullOrEmpty(bootUpgradeFilePath) && _httpManager != null)
                {
                    //Upload boot File to the device
                    _httpManager.UploadBootFileToDevice(item.DeviceInfo.IP, bootUpgradeFilePath);
                    string logMsg = "HTTP boot upload completed";
                    UpdateLogInfoAndProgressInfo(logMsg, logMsg, 40);

                    logMsg = "Rebooting the instrument...";
                    UpdateLogInfoAndProgressInfo(logMsg, logMsg, 40);

                    _httpManager.ResetInstrument(item.DeviceInfo.IP);
                    // Blocks the calling worker thread for 45000 ms (45 seconds) after the reset
                    // request before reporting success.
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
