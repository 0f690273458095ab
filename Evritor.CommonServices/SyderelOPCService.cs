/*
 * Drives firmware-upgrade preparation for a networked device through an OPC server manager, with
 * HTTP status checks to confirm the device's mode. Callers first run the verify and load steps,
 * which fill the per-device fields: IP, passcode, extract path and the "port.device" OPC root.
 * Later calls such as clone save, config mode, firmware-upgrade mode and unload all act on that
 * stored root, so one instance serves one device at a time. "EPC2000" devices always take the
 * Level2 manager calls, which also need the passcode. Most failures are logged or swallowed and
 * reported as false rather than thrown. Fixed sleeps give the device and server time to settle.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Evritor.UpgradeUtility;

namespace Evritor.CommonServices
{
    public class SyderelOPCService
    {
        /// <summary>
        /// Every OPC operation goes through this manager. Its log events are forwarded to this
        /// class's own event.
        /// </summary>
        private ZalviZa.SyderelOPCManager syderelOPCManager;
        /// <summary>
        /// Reads device state over HTTP: firmware-upgrade mode, config mode, and the status record
        /// polled with retries.
        /// </summary>
        private HttpManager httpManager;

        /// <summary>
        /// Used only to turn a version string into the major.minor form that the driver-installed
        /// query expects.
        /// </summary>
        private UnPackAndVerifyUpgrades unPackandVerifyUpgrades;
        #region Local Variables
        /// <summary>
        /// Copied from the device info by InitializeLocalVariables; it is only checked for
        /// emptiness there, since the load steps read the IP from the item directly.
        /// </summary>
        private string _ipAddress;
        private UpgradeOptions upgradeOptions { get; set; }
  
        private DeviceStatus deviceStatus { get; set; }

        /// <summary>
        /// _opcroot stays empty until LoadtheDevice succeeds, and while it is empty that method
        /// rebuilds the port and device. _extractPath comes from VerifyUpgradeOptionsParameters and
        /// is later used as the installer's folder. _isIdmInstalled holds the manager's
        /// "true"/"false" answer as text.
        /// </summary>
        private string _serialNo, _passCode,_hostName, _extractPath, _deviceType, _isIdmInstalled, _opcPath, _opcroot, _opcPort, _IDMWasAlreadyLoaded, _cloneFile;
        /// <summary>
        /// Passed as the source name to LogManager.WriteErrorLog so that error entries can be
        /// traced to this class.
        /// </summary>
        private string sourceFilename;
        /// <summary>
        /// Set only when LoadtheDevice runs with isItInitalLoading true; AutomaticallyUnloadDevice
        /// reads it to decide whether to unload.
        /// </summary>
        bool _deviceInitiallyLoaded = false;
       #endregion

        /// <summary>
        /// Throws when the OPC server's COM class cannot be created; the plug-ins catch that.
        /// </summary>
        public SyderelOPCService()
        {
            sourceFilename = "SyderelOPCService.cs";
            syderelOPCManager = new ZalviZa.SyderelOPCManager();
            syderelOPCManager.SyderelOPCOnLogUpdate += OnLogUpdateSyderelOPCserver;
            httpManager = new HttpManager();
            unPackandVerifyUpgrades = new UnPackAndVerifyUpgrades();
        }

        #region Event declaration
        public event SyderelOPCOnLogUpdateEventHandler SyderelOPCOnLogUpdateEvent;
        /// <summary>
        /// Relays each log line from the OPC manager to whoever subscribed to
        /// SyderelOPCOnLogUpdateEvent.
        /// </summary>
        private void OnLogUpdateSyderelOPCserver(string Description)
        {
            SyderelOPCOnLogUpdateEvent(Description);   //Raising LogUpdate event.
        }
        #endregion
       
        /// <summary>
        /// Stores the item's device fields and extract path in this instance, then checks them in a
        /// fixed order: path, IP, passcode, and finally the clone file. The first failure is
        /// written to the log file, appended to item.LogItems, and returns false.
        /// </summary>
        public bool VerifyUpgradeOptionsParameters(FirmwareUpgradeData item, string upfFilePath)
        {
            try
            {
                // Must run before the checks below, because they test the fields that this call
                // fills.
                InitializeLocalVariables(item);
                this._extractPath = upfFilePath;
                if (string.IsNullOrEmpty(this._extractPath))
                {
                    LogManager.WriteMessage("Error. Could not Find  Extracted File Path");
                    // LogItems is updated through the WPF dispatcher, so the change happens on the
                    // UI thread even when this method runs on a worker thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error. Could not Find  Extracted File Path\n";
                    }));
                    return false;
                }
                if (string.IsNullOrEmpty(_ipAddress))
                {
                    LogManager.WriteMessage("Error.IP address is Empty");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error. IP address is Empty\n";
                    }));
                    return false;
                }
                if (string.IsNullOrEmpty(_passCode))
                {
                    LogManager.WriteMessage("Error. Passcode is Empty. Please enter Valid Passcode");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error. Passcode is Empty. Please enter Valid Passcode\n";
                    }));
                    return false;
                }

                // A clone file is required only when all three hold: it is empty, the option is
                // UploadNewConfig, and the plug-in type is "EPack". Other device types pass
                // without one.
                if (string.IsNullOrEmpty(item.CloneFile) && item.ConfigOptions == ConfigOptions.UploadNewConfig && item.DeviceTypeForUpgradePlugin == "EPack")
                {
                    LogManager.WriteMessage("Error.Clone File Path is Empty. Please configure valid Clone File");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error.Clone File Path is Empty. Please configure valid Clone File\n";
                    }));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("VerifyUpgradeOptionsParameters", "Execute_Upgrade", ex);
                return false;
            }
        }
        /// <summary>
        /// Checks that the save folder is set and exists on disk. On the first failure it logs to
        /// the file and to item.LogItems and returns false; an exception also gives false, without
        /// a log entry.
        /// </summary>
        public bool VerifyUserConfigSettings(FirmwareUpgradeData item, UserConfigSettings _userConfigSettings)
        {
            try
            {
                if (string.IsNullOrEmpty(_userConfigSettings.CloneFileSavePath))
                {
                    LogManager.WriteMessage("Error. Clone File Save Path is Empty. Please configure valid Clone Save Path in the Settings Tab");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error. Clone File Save Path is Empty. Please configure valid Clone File Save Path in the Settings Tab\n";
                    }));
                    return false;
                }
                if (!Directory.Exists(_userConfigSettings.CloneFileSavePath))
                {
                    LogManager.WriteMessage("Error. Clone File Save Path is invalid. Please configure valid Clone Save Path in the Settings Tab");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error. Clone File Save Path is invalid. Please configure valid Clone File Save Path in the Settings Tab\n";
                    }));
                    return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Copies host, serial, passcode, IP and type from the item into the fields that later
        /// calls read in place of the item.
        /// </summary>
        private void InitializeLocalVariables(FirmwareUpgradeData firmwareUpgradeDeviceInfo)
        {
            _hostName = firmwareUpgradeDeviceInfo.DeviceInfo.HostName;
            _serialNo = firmwareUpgradeDeviceInfo.DeviceInfo.SerialNumber;
            _passCode = firmwareUpgradeDeviceInfo.PassCode;
            _ipAddress = firmwareUpgradeDeviceInfo.DeviceInfo.IP;
            _deviceType = firmwareUpgradeDeviceInfo.DeviceInfo.Type;
        }
        /// <summary>
        /// Switches the device's HTTP server on ("1") or off ("0") through the OPC root, so
        /// LoadtheDevice must have set _opcroot first. EPC2000 devices use the Level2 call, which
        /// also sends the passcode. Exceptions are swallowed.
        /// </summary>
        public void EnableHTTPServer(FirmwareUpgradeData firmwareUpgradeDeviceInfo,bool enable)
        {
            try
            {
                LogManager.WriteMessage("Enabling Upgrade Service...");
                if (firmwareUpgradeDeviceInfo.DeviceInfo.Type == "EPC2000")
                {
                    if (enable)
                        syderelOPCManager.EnableDisableHTTPserverLevel2(_opcroot, "1", firmwareUpgradeDeviceInfo.PassCode);
                    else
                        syderelOPCManager.EnableDisableHTTPserverLevel2(_opcroot, "0", firmwareUpgradeDeviceInfo.PassCode);
                }
                else
                {
                    if (enable)
                        syderelOPCManager.EnableDisableHTTPserver(_opcroot, "1");
                    else
                        syderelOPCManager.EnableDisableHTTPserver(_opcroot, "0");
                }
            }
            catch(Exception ex)
            {

            }
        }
        public bool LoadtheDevice(FirmwareUpgradeData item, bool isItInitalLoading)
        {
            try
            {
                if (string.IsNullOrEmpty(_opcroot))
                {
                    string deviceName = item.DeviceInfo.IP.Replace('.', '-');
                    string portName = "Evritor" + deviceName;
                    _opcPort = portName;
                    // Any leftover device or port with the same names is removed before adding,
                    // and an error here (for example, nothing was loaded) is ignored. The add call
                    // that follows then starts from a clean state.
                    try
                    {
                        syderelOPCManager.UnLoadTheDevice(portName + "." + deviceName);
                    }
                    catch (Exception) { }
                    try
                    {
                        syderelOPCManager.UnLoadThePort(portName);
                    }
                    catch (Exception) { }
                    syderelOPCManager.AddPortAndDevice(portName, deviceName, item.DeviceInfo.IP);
                    _opcroot = portName + "." + deviceName;
                    // The unload step later uses this flag, so only the call made for initial
                    // loading marks the device as this instance's own.
                    if (isItInitalLoading)
                        _deviceInitiallyLoaded = true;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Unloads any running OPC server, then loads it again. The 10-second pause lets the unload
        /// settle, and an unload failure (such as no server running) does not stop the load.
        /// </summary>
        public void LoadSyderelOPCServer()
        {
            try
            {
                LogManager.WriteMessage("Loading the Syderel  OPC Server ...");
                try
                {
                    syderelOPCManager.UnLoadOPCServer();
                    System.Threading.Thread.Sleep(10000);
                }
                catch (Exception) { };
                syderelOPCManager.LoadOPCServer();
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in  while Loading the OPC Server");
            }
        }

        /// <summary>
        /// Runs the full setup in the order the later steps depend on: store the device fields,
        /// reload the server, load the device (marked as initial), then switch its HTTP server on.
        /// Only a device-load failure returns false; server and HTTP errors are just logged or
        /// ignored.
        /// </summary>
        public bool LoadOPCServerAndEnableHTTPservice(FirmwareUpgradeData item)
        {
            InitializeLocalVariables(item);
            LoadSyderelOPCServer();
            if (LoadtheDevice(item,true) == false)
            {
                return false;
            }
            EnableHTTPServer(item,true);
            return true;
        }
        /// <summary>
        /// Saves the device's configuration as a clone file at the given path and returns true if a
        /// device root exists. Returns false when the path is empty, when the device already
        /// reports firmware-upgrade mode over HTTP, or when an exception occurs.
        /// </summary>
        public bool DoCloneSave(FirmwareUpgradeData item, string cloneFileSavePath)
        {
            if (string.IsNullOrEmpty(cloneFileSavePath))
            {
                LogManager.WriteMessage("Clone file save path is empty. Check if the clone file name and save path  is valid");
                return false;
            }
            string errorCode = string.Empty;
            try
            {
                if (httpManager.IsDeviceInFUPMode(item.DeviceInfo.IP))
                {
                    return false;
                }
                // Loads the device only if no root exists yet. The root is checked again below
                // because this call reports failure through its return value rather than by
                // throwing.
                LoadtheDevice(item,false);
                if (!string.IsNullOrEmpty(this._opcroot))
                {
                    this._cloneFile = cloneFileSavePath;
                    if (item.DeviceInfo.Type == "EPC2000")
                    {
                        // EPC2000 devices are put into config mode with the passcode before the
                        // clone read. Other types go straight to the plain clone call.
                        this.syderelOPCManager.PutTheDeviceIntoConfigModeLevel2(this._opcroot, item.PassCode);
                        this.syderelOPCManager.GetCloneFileFromDeviceLevel2(this._opcroot, this._cloneFile, out errorCode, item.PassCode);
                    }
                    else
                        this.syderelOPCManager.GetCloneFileFromDevice(this._opcroot, this._cloneFile, out errorCode);
                    string log = "Clone of device  was saved to " + this._cloneFile;
                    LogManager.WriteMessage(log);
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += log + Environment.NewLine;
                    }));
                }
                // Without a loaded device no clone was taken.
                return !string.IsNullOrEmpty(this._opcroot);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(sourceFilename, "DoCloneSave()", ex);
                return false;
            }
        }
        /// <summary>
        /// Reads the device MAC from its OPC items and returns it as three dash-separated groups of
        /// four hex digits. Any read or parse error gives an empty string.
        /// </summary>
        public string GetMacAddressOfTheDevice(string deviceType, string opcRoot)
        {
            try
            {
                string strMacAdress = string.Empty;
                if (deviceType == "EPC2000")
                {
                    // EPC2000 stores one byte per item, each as a decimal string. For example,
                    // 0,18,52,86,120,154 become "00","12","34","56","78","9A", which join to
                    // "0012-3456-789A".
                    string mac1, mac2, mac3, mac4, mac5, mac6;
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.Ethernet.Network.MAC1", out mac1);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.Ethernet.Network.MAC2", out mac2);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.Ethernet.Network.MAC3", out mac3);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.Ethernet.Network.MAC4", out mac4);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.Ethernet.Network.MAC5", out mac5);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.Ethernet.Network.MAC6", out mac6);
                    mac1 = int.Parse(mac1).ToString("X");
                    mac2 = int.Parse(mac2).ToString("X");
                    mac3 = int.Parse(mac3).ToString("X");
                    mac4 = int.Parse(mac4).ToString("X");
                    mac5 = int.Parse(mac5).ToString("X");
                    mac6 = int.Parse(mac6).ToString("X");

                    // Single hex digits are padded to two, e.g. 10 gives "A" and then "0A", so
                    // each byte keeps its place in the group.
                    if (mac1.Length < 2)
                        mac1 = "0" + mac1;
                    if (mac2.Length < 2)
                        mac2 = "0" + mac2;
                    if (mac3.Length < 2)
                        mac3 = "0" + mac3;
                    if (mac4.Length < 2)
                        mac4 = "0" + mac4;
                    if (mac5.Length < 2)
                        mac5 = "0" + mac5;
                    if (mac6.Length < 2)
                        mac6 = "0" + mac6;
                    strMacAdress = mac1 + mac2 + "-" + mac3 + mac4 + "-" + mac5 + mac6;
                    
                }
                else
                {
                    // Other devices store the MAC as three 16-bit words, each read as a decimal
                    // string and turned into a four-digit hex group.
                    string mac12, mac34, mac56;
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.MAC12", out mac12);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.MAC34", out mac34);
                    syderelOPCManager.ReadOPCItemValue(opcRoot, @"Comms.MAC56", out mac56);
                    mac12 = int.Parse(mac12).ToString("X4");
                    mac34 = int.Parse(mac34).ToString("X4");
                    mac56 = int.Parse(mac56).ToString("X4");
                    // Each word has four hex digits, e.g. 0x5 becomes "0005" and 0xABC becomes
                    // "0ABC", giving a MAC such as "0001-00AB-1234".
                    if (mac12.Length < 2)
                        mac12 = "000" + mac12;
                    if (mac12.Length < 3)
                        mac12 = "00" + mac12;
                    if (mac34.Length < 2)
                        mac34 = "000" + mac34;
                    if (mac34.Length < 3)
                        mac34 = "00" + mac34;
                    if (mac56.Length < 2)
                        mac56 = "000" + mac56;
                    if (mac56.Length < 3)
                        mac56 = "00" + mac56;
                    strMacAdress = mac12 + "-" + mac34 + "-" + mac56;
                }
                return strMacAdress;
            }
            catch(Exception ex)
            {
                LogManager.WriteMessage("Error while reading and parsing MAC address");
                return string.Empty;
            }
        }
        /// <summary>
        /// Brings the comms settings in item.CloneFile into line with the live device. It reads
        /// address, mode and baud from the loaded device and loads the clone file as a simulated
        /// device. It then writes those values into it, saves it back over the same file, and
        /// unloads the simulation. Failures only log a warning.
        /// </summary>
        public void ChangeExternalCloneFileCommsParameterToSyncWithDevice(FirmwareUpgradeData item)
        {
            string deviceName = "'", strMode = "'", strAddress = "'", strBaud = "";
            string tempCloneFile = "";
            try
            {
                try
                {
                    // Removes any simulation device left from an earlier run under this name and
                    // waits 10 seconds. An error here is ignored.
                    deviceName = "SIMULATION." + item.DeviceInfo.Description;
                    syderelOPCManager.UnLoadTheDevice(deviceName);
                    System.Threading.Thread.Sleep(10000);
                }
                catch(Exception ex) { }
                if (item.DeviceInfo.Type == "EPC2000")
                    syderelOPCManager.ReadCOMMSParametersLevel2(_opcroot, out strAddress, out strMode, out strBaud, item.PassCode);
                else
                    syderelOPCManager.ReadCOMMSParameters(_opcroot, out strAddress, out strMode, out strBaud);
                // deviceName is replaced with the simulated device's root, so the writes, clone
                // save and unload below act on the simulation and not on the live device.
                syderelOPCManager.AddPortAndDeviceForSimulation(item.DeviceInfo.Description, item.CloneFile, out deviceName);
                if (item.DeviceInfo.Type == "EPC2000")
                {
                    syderelOPCManager.WriteCOMMSParametersLevel2(deviceName, strAddress, strMode, strBaud, item.PassCode);
                    syderelOPCManager.GetCloneFileFromDeviceLevel2(deviceName, item.CloneFile, out tempCloneFile, item.PassCode);
                }
                else
                {
                    syderelOPCManager.WriteCOMMSParameters(deviceName, strAddress, strMode, strBaud);
                    syderelOPCManager.GetCloneFileFromDevice(deviceName, item.CloneFile, out tempCloneFile);
                }
                syderelOPCManager.UnLoadTheDevice(deviceName);
            }
            catch(Exception ex)
            {
                LogManager.WriteMessage("Warning .Could not change External Clone File Communication Parameters.");
            }
        }
        /// <summary>
        /// Sends the firmware-upgrade command with the stored _passCode, so
        /// InitializeLocalVariables must have run first. It then waits a configured time and checks
        /// over HTTP that the device reports "fup" mode.
        /// </summary>
        public bool PutTheDeviceinFirmwareUpgradeMode(FirmwareUpgradeData item)
        {
            try
            {
                LogManager.WriteMessage("Sending the Device to  Firmware Upgrade Mode...");
                if (item.DeviceInfo.Type == "EPC2000")
                    syderelOPCManager.PutTheDeviceIntoFUPModeLevel2(_opcroot, _passCode);
                else
                    syderelOPCManager.PutTheDeviceIntoFUPMode(_opcroot, _passCode);
                
                try
                {
                    // The setting is in seconds, e.g. "45" gives 45000 ms. A missing setting
                    // leaves the "Not Found" text, which makes the parse throw FormatException, so
                    // the fallback below is used.
                    System.Threading.Thread.Sleep(int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeToWaitForTheDeviceToGoToFUPmode"] ?? "Not Found") * 1000);
                }
                catch (Exception waitEx) when (waitEx is ConfigurationErrorsException || waitEx is FormatException || waitEx is OverflowException)
                {
                    LogManager.WriteMessage("Error while retrying wait time from the settings Tab. Using Default value 45000 ms ");
                    // Fallback pause of 30 seconds when the setting is missing or not a valid
                    // number.
                    System.Threading.Thread.Sleep(30000);
                }
                // The first poll separates an unreachable device (null, no status at all) from a
                // wrong passcode. The device is polled again, and only a "fup" result counts as
                // success.
                bool? fupModeStatus = WaitForFUPMode(item.DeviceInfo.IP);
                if (fupModeStatus == null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error. Timed out waiting for Firmware Upgrade Mode.\nPlease check the network connection if the device is reachable\n";
                    }));
                   LogManager.WriteMessage("Timed out waiting for Firmware Upgrade Mode.  Please check the network connection if the device is reachable");
                    return false;
                }
                fupModeStatus = WaitForFUPMode(item.DeviceInfo.IP);
                if (fupModeStatus != true)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Error.Timed out waiting for Firmware Upgrade Mode.\nPlease check the upgrade passcode\n";
                    }));
                    LogManager.WriteMessage("Timed out waiting for Firmware Upgrade Mode.  Please check the upgrade passcode");
                    return false;
                }    
                LogManager.WriteMessage("The Device is in Firmware Upgrade Mode now");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(sourceFilename, "PutTheDeviceinFirmwareUpgradeMode", ex);
                return false;
            }
        }
        /// <summary>
        /// Returns null when no status came back after the HTTP manager's retries, true when the
        /// mode is "fup", and false for any other mode.
        /// </summary>
        private bool? WaitForFUPMode(string ipAddress)
        {
            DeviceStatus status = httpManager.GetDeviceStatusWithAutoRetries(ipAddress);
            if (status == null)
            {
                return null;
            }
            if (status!= null &&  status.status.mode == "fup")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reloads the driver registry info, waits a second, then asks whether the driver for this
        /// type and major.minor version is installed. "true" returns true, "false" starts the
        /// installer, and any other answer returns false.
        /// </summary>
        public bool CheckAndPerformIDMinstalltion(string devType, string version, string IDMname)
        {
            try
            {
                string formattedVersion = unPackandVerifyUpgrades.GetFormattedMajorMinorVersion(version);
                syderelOPCManager.ReloadIDMRegistryInfo();
                System.Threading.Thread.Sleep(1000);
                syderelOPCManager.IsIDMInstalled(devType, formattedVersion, out _isIdmInstalled);
                if (_isIdmInstalled == "false")
                {
                    // Runs the driver installer from _extractPath, which
                    // VerifyUpgradeOptionsParameters sets, then reloads the registry. The
                    // installer's result is returned without querying again.
                    bool installed = PerformIDMinstallation(_extractPath, IDMname);
                    System.Threading.Thread.Sleep(100);
                    syderelOPCManager.ReloadIDMRegistryInfo();
                    System.Threading.Thread.Sleep(1000);
                    return installed;
                }
                else if (_isIdmInstalled == "true")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("SyderelOPCService.cs", "CheckIDMInstalltionAndUpdateProgId", ex);
                return false;
            }
        }
        /// <summary>
        /// Runs the installer file at extractPath\idmname and blocks until it exits. Returns true
        /// only for exit code 0; a start failure is logged and returns false.
        /// </summary>
        public bool PerformIDMinstallation(string extractPath, string idmname)
        {
            bool retVal = false;
            try
            {
                string cmdPath = extractPath +"\\"+ idmname;
                using (var p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = cmdPath;
                    p.Start();
                    p.WaitForExit();
                    // An installer that ran to a zero exit code installed the driver.
                    retVal = p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage(ex.Message);
                return retVal;
            }

            return retVal;
        }
        /// <summary>
        /// Returns true when the unload call raised no exception, after a 3-second pause for the
        /// server to stop.
        /// </summary>
        public bool UnLoadOPCServer()
        {
            bool status = false;
            try
            {
                syderelOPCManager.UnLoadOPCServer();
                System.Threading.Thread.Sleep(3000);
                status = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                status = false;
            }
            return status;
        }
        public void ReloadIDMRegistryInfo()
        {
            try
            {
                syderelOPCManager.ReloadIDMRegistryInfo();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Loads the device if needed, sends the config-mode command (with the passcode for
        /// EPC2000), and waits 10 seconds. It then switches the HTTP server on and returns true
        /// only when the device reports config mode over HTTP.
        /// </summary>
        public bool PutTheDeviceIntoConfigMode(FirmwareUpgradeData item)
        {
            try
            {
                if (LoadtheDevice(item,false)==false)
                {
                    return false;
                }
                if (item.DeviceInfo.Type == "EPC2000")
                    syderelOPCManager.PutTheDeviceIntoConfigModeLevel2(_opcroot, item.PassCode);
                else
                    syderelOPCManager.PutTheDeviceIntoConfigMode(_opcroot);
                System.Threading.Thread.Sleep(10000);
                EnableHTTPServer(item,true);
                if (!httpManager.IsDeviceInConfigMode(item.DeviceInfo.IP))
                {
                    LogManager.WriteMessage("Failed to put device into Config Mode.  Please check...");
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Failed to put device into Config Mode.  Please check the  OPC server log for more information");
                return false;
            }
        }
        /// <summary>
        /// Asks the manager up to five times, one second apart, for the OPC path matching this
        /// serial and IP. The first non-empty result returns true; otherwise opcPath holds the last
        /// attempt's value. An exception returns false with an empty path.
        /// </summary>
        public bool FindOPCPath(string serialno, string ipAaddress, out string opcPath)
        {
            try
            {
                bool success = false;
                opcPath = string.Empty;
                for (int i = 0; i < 5; i++)
                {
                    syderelOPCManager.FindOPCPath(serialno, ipAaddress, out opcPath);
                    if (!string.IsNullOrEmpty(opcPath))
                    {
                        success = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                return success;
            }
            catch (Exception ex)
            {
                opcPath = string.Empty;
                return false;
            }
        }
        
        /// <summary>
        /// Returns false without action when there is no item or no loaded root. It unloads only
        /// when _IDMWasAlreadyLoaded is "false" or this instance loaded the device initially, and
        /// otherwise returns true without unloading.
        /// </summary>
        public bool AutomaticallyUnloadDevice(FirmwareUpgradeData item)
        {
            if (item == null || string.IsNullOrEmpty(_opcroot))
            {
                return false;
            }
            try
            {
                if (_IDMWasAlreadyLoaded == "false" || _deviceInitiallyLoaded == true)
                {
                    syderelOPCManager.UnLoadTheDevice(_opcroot);
                    _IDMWasAlreadyLoaded = "false";
                    // Waits 8 seconds after the device unload so the port is no longer in use when
                    // it is removed.
                    System.Threading.Thread.Sleep(8000);
                    UnLoadThePort();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Could not unload the Device");
                return false;
            }
        }

        public void PurgeBadDevices()
        {
            try
            {
                syderelOPCManager.PurgeBadDevices();
            }
            catch(Exception ex)
            {

            }

        }

        /// <summary>
        /// Unloads the device at the stored root, then waits 10 seconds; a failure is only logged.
        /// </summary>
        public void UnLoadTheDevice()
        {
            try
            {
                syderelOPCManager.UnLoadTheDevice(_opcroot);
                System.Threading.Thread.Sleep(10000);
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Could not Unload the Device");
            }
        }
        /// <summary>
        /// Removes the port that LoadtheDevice named and stored in _opcPort, then waits 2 seconds.
        /// Errors are ignored.
        /// </summary>
        public void UnLoadThePort()
        {
            try
            {
                syderelOPCManager.UnLoadThePort(_opcPort);
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Writes the clone file's configuration to the loaded device, using the passcode for
        /// EPC2000. True only means that no exception was raised.
        /// </summary>
        public bool RestoreCloneFromFileToDevice(string clonefile, FirmwareUpgradeData item)
        {
            try
            {
                if (item.DeviceInfo.Type == "EPC2000")
                    syderelOPCManager.RestoreCloneFromFileToDeviceLevel2(clonefile, _opcroot, item.PassCode);
                else
                    syderelOPCManager.RestoreCloneFromFileToDevice(clonefile, _opcroot);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends the disable-communication command to the stored root; an error is only logged.
        /// </summary>
        public void DisableCommunicationCommand()
        {
            try
            {
                syderelOPCManager.DisableCommunicationCommand(_opcroot);
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Error while executing DisableCommunicationCommand()");
            }
        }
        /// <summary>
        /// Asks the manager to reload the address space of the stored root; an error is only
        /// logged.
        /// </summary>
        public void ReLoadAddressSpace()
        {
            try
            {
                syderelOPCManager.ReLoadAddressSpace(_opcroot);
            }
            catch(Exception ex)
            {
                LogManager.WriteMessage("Error while reloading the addressspace");
            }
        }
        /// <summary>
        /// Starts the configuration suite's password-setup tool (the program that the
        /// "iDevPWSetupPath" setting names) for the devices given as "/ipaddress a /ipaddress b"
        /// with their Modbus slave address, and waits for it. With a new password the tool sets it
        /// and exits. True when the tool ran and ended without error.
        /// </summary>
        public bool LaunchiDevPWSetup(string ipAddresses, string modbusSlave, string newPassword = "")
        {
            try
            {
                string arguments = ipAddresses.Trim();
                if (!string.IsNullOrEmpty(modbusSlave))
                    arguments += " /slaveaddress " + modbusSlave;
                if (!string.IsNullOrEmpty(newPassword))
                    arguments += " /setpassword " + newPassword + " /exit";
                // When the setting is absent, "iDevPWSetup.exe" is started as given and resolved
                // by the usual process search. The call blocks until the tool exits.
                using (var process = System.Diagnostics.Process.Start(ConfigurationManager.AppSettings["iDevPWSetupPath"] ?? "iDevPWSetup.exe", arguments))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Could not start the password setup tool: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Empty until LoadtheDevice has built the root for the current device.
        /// </summary>
        public string GetOPCroot()
        {
            return this._opcroot;
        }
        /// <summary>
        /// Deletes the file if it exists; any error, such as a locked file, is swallowed.
        /// </summary>
        public void DeleteCloneFile(string cloneFile)
        {
            try
            {
                if (File.Exists(cloneFile))
                    File.Delete(cloneFile);
            }
            catch(Exception ex)
            {

            }
        }
        /// <summary>
        /// Loads a clone file as a simulated OPC device and returns its root in opcSimPath. The out
        /// value is set to empty before the call, so it has a value on every path.
        /// </summary>
        public void LoadOPCDeviceUsingSimulation(string deviceName, string cloneFilePath, out string opcSimPath)
        {
            opcSimPath = string.Empty;
            try
            {
                syderelOPCManager.AddPortAndDeviceForSimulation(deviceName, cloneFilePath, out opcSimPath);
            }
            catch(Exception ex)
            {

            }
        }
        /// <summary>
        /// Saves a clone from the root passed in, not from the stored _opcroot, and always uses the
        /// non-Level2 call. status stays empty when opcroot is empty, and errors are swallowed.
        /// </summary>
        public void SaveCloneFileFromTheDevice(string opcroot,string cloneFile, out string status)
        {
            status = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(opcroot))
                {
                    syderelOPCManager.GetCloneFileFromDevice(opcroot, cloneFile, out status);
                    LogManager.WriteMessage("Clone of device  was saved to " + cloneFile);
                }
            }
            catch(Exception ex)
            {

            }
        }
    }
}
