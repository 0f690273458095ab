/*
 * A view model that keeps a bindable list of discovered devices (Firmwareupgradedata) and drives
 * firmware work on them. Discovery events, the device-status refresh and upgrade progress reports
 * all change rows under one lock, _upgradeCollectionsLock. Choosing a .upf package unpacks it into
 * a folder under the temp path, and the rows are then checked against that folder. Upgrades and
 * boot upgrades run on a BackgroundWorker, and each progress report is written back into its row.
 * Template editing and network scanning are passed to TemplateInfoViewModel and
 * NetworkScanningViewModel. The constructor sets things up in order: create services, subscribe to
 * discovery, build the commands, start discovery, then check the firewall.
 */
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.Model;
using Evritor.FirmwareManagementTool.ModelServices;
using Evritor.FirmwareManagementTool.ViewComponents;
using Evritor.SecurityManager;
using Evritor.UpgradeUtility;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using SchneiderElectric.BrandIdentity.AboutBox;
using SchneiderElectric.BrandIdentity.Windows;
using System.Collections.Generic;
using Application = System.Windows.Application;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// Each bindable setter stores its value and then calls Notify with the property name, so bound
    /// controls re-read it. The ICommand instances are built once in ButtonCommandAction during
    /// construction.
    /// </summary>
    public class FirmwareUpgradeOptionsViewModel : BaseViewModel
    {

        #region  Declaration

        /// <summary>
        /// The setter only stores the path. Extraction happens in BrowseCommand and
        /// UpdateFirmwareDatawithUPFfileInfo. Elsewhere, File.Exists(UPFFilePath) is the test for
        /// whether a package is loaded before suggested-upgrade info is computed.
        /// </summary>
        public String UPFFilePath
        {
            get { return _upfFilePath; }
            set
            {
                _upfFilePath = value;
                Notify("UPFFilePath");
            }
        }

        /// <summary>
        /// Read-only access to the counter object created in InitializeServices. UpdateFirmwareData
        /// writes the available and unavailable counts into it, and updateUpgradeStatus writes the
        /// success and failure counts.
        /// </summary>
        public ShellNotificationData ShellNotify
        {
            get
            {
                return shellNotificationData;
            }

        }

        /// <summary>
        /// Holds the clone-file save folder and the load and retain flags.
        /// BrowseCloneFileSaveCommand, GetUserCloneFileLoadInfo and GetUserCloneFileDeleteInfo
        /// write to it.
        /// </summary>
        public UserConfigSettings UserSettings
        {
            get
            {
                return userConfigSettings;
            }

            set
            {
                userConfigSettings = value;
                Notify("UserSettings");
            }
        }

        public FirmwareUpgradeData firmwareData { get; set; }

        public FirmwareTemplateInfo TemplateInfo
        {
            get
            {
                return firmwareTemplateInfo;
            }

            set
            {
                firmwareTemplateInfo = value;
                Notify("TemplateInfo");
            }
        }

        /// <summary>
        /// A null assignment is dropped without notification, so the field keeps the instance
        /// created in InitializeServices. That instance is also the one handed to
        /// NetworkScanningViewModel.
        /// </summary>
        public NetworkScanInfo NetworkScanInfo
        {
            get
            {
                return _networkScanInfo;
            }

            set
            {
                if (value != null)
                {
                    _networkScanInfo = value;
                    Notify("NetworkScanInfo");
                }
            }
        }

        #region Property

        /// <summary>
        /// The template name chosen in the combo box. SaveTemplateInfo compares it with each row's
        /// TemplateName, and ApplyTemplatesCommand applies it. An empty string means no template is
        /// chosen.
        /// </summary>
        public string SelectedComboboxTemplateItem
        {
            get
            {
                return _selectedComboboxTemplateItem;
            }
            set
            {
                _selectedComboboxTemplateItem = value;
                Notify("SelectedComboboxTemplateItem");
            }
        }

        public int SelectedIndexComboboxCheckForUpdateItem
        {
            get
            {
                return _selectedIndexComboboxCheckForUpdateItem;
            }
            set
            {
                _selectedIndexComboboxCheckForUpdateItem = value;
                Notify("SelectedIndexComboboxCheckForUpdateItem");
            }
        }

        public string SelectedComboboxCheckForUpdateItem
        {
            get
            {
                return _selectedComboboxCheckForUpdateItem;
            }
            set
            {
                _selectedComboboxCheckForUpdateItem = value;
                Notify("SelectedComboboxCheckForUpdateItem");
            }
        }

        /// <summary>
        /// The status line shown in the refresh progress window. UpdateDeviceStatusInformation sets
        /// it from inside a dispatcher call, for example "Updating device 2 of 5".
        /// </summary>
        public string RefreshCommandDeviceUpdateStatusInfo
        {
            get
            {
                return _refreshCommandDeviceUpdateStatusInfo;
            }
            set
            {
                _refreshCommandDeviceUpdateStatusInfo = value;
                Notify("RefreshCommandDeviceUpdateStatusInfo");
            }
        }

        /// <summary>
        /// The percentage for the refresh progress window. It is set from the background refresh
        /// task after each unreachable device.
        /// </summary>
        public int RefreshCommandDeviceUpdateStatusProgressValue
        {
            get
            {
                return _refreshCommandDeviceUpdateStatusProgressValue;
            }
            set
            {
                _refreshCommandDeviceUpdateStatusProgressValue = value;
                Notify("RefreshCommandDeviceUpdateStatusProgressValue");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The command properties below have plain setters that raise no notification, so bindings
        /// pick up only the instances created by ButtonCommandAction in the constructor.
        /// </summary>
        public System.Windows.Input.ICommand BrowseCommand { get; set; }

        public System.Windows.Input.ICommand BrowseCloneFileSaveCommand { get; set; }

        public System.Windows.Input.ICommand EnableDisableCheckboxTriState { get; set; }

        public System.Windows.Input.ICommand UpgradeCommand { get; set; }

        public System.Windows.Input.ICommand CheckForUpdatesCommand { get; set; }

        public System.Windows.Input.ICommand ReportGenerationCommand { get; set; }

        public System.Windows.Input.ICommand HelpCommand { get; set; }

        public System.Windows.Input.ICommand BootUpgradeCommand { get; set; }

        public System.Windows.Input.ICommand SelectUnSelectAllCommand { get; set; }

        public System.Windows.Input.ICommand OpenLogFileCommand { get; set; }

        public System.Windows.Input.ICommand BrowseCloneFileCommand { get; set; }

        public System.Windows.Input.ICommand TemplateInfoAddCommand { get; set; }

        public System.Windows.Input.ICommand ApplyTemplatesCommand { get; set; }
        
        public System.Windows.Input.ICommand SkipFirmwareUpdateAndLoadCloneFileCommand { get; set; }

        public ICommand ApplyScanCommand { get; set; }

        public ICommand ApplyStopCommand { get; set; }

        public ICommand DeviceListRefreshCommand { get; set; }

        ICommand _AboutBoxCommand;

        /// <summary>
        /// Unlike the other commands, this property raises Notify when it is assigned.
        /// </summary>
        public ICommand AboutBoxCommand
        {
            get
            {
                return _AboutBoxCommand;
            }
            set
            {
                _AboutBoxCommand = value;
                Notify("AboutBoxCommand");
            }
        }

        private bool canExecute = true;
        private String _upfFilePath = "";
        private Evritor.FirmwareManagementTool.ModelServices.DeviceDiscoveryNotificationService zeroConfDeviceInfoService = null;
        private ShellNotificationData shellNotificationData = null;
        private UserConfigSettings userConfigSettings = null;
        private FirewallHelper firewallHelper = null;
        private LoginView loginView = null;
        private BootUpgradeSpecialUpfFileView bootUpgradeSpecialUpfFileView = null;
        private BootUpgradeSpecialUpfFileViewModel bootUpgradeSpecialUpfFileViewModel = null;
        private bool _BrowseExitButtonEnable = true;
        private object _upgradeCollectionsLock = new object();
        /// <summary>
        /// This starts as a relative folder name. InitializeServices combines it with
        /// Path.GetTempPath() to make an absolute path. Every time a package is loaded, the folder
        /// is deleted and refilled.
        /// </summary>
        public string _upfExtractPath = @"evritor\FW_Tool";
        String _logFilePath = "";
        /// <summary>
        /// These static flags are shared by every instance. While UpgradeInProgress is true,
        /// UpdateFirmwareData adds no new rows and both upgrade commands refuse to start another
        /// run. It is set through EnableDisableUpgradeInProgressFlag.
        /// </summary>
        public  static bool UpgradeInProgress = false;
        public static bool NetworkScanningInProgress = false;
        public  static bool UpdatePreviousNetworkScanningStatus = false;
        String _cloneFile = string.Empty;
        string _cloneFilePath = string.Empty;
        private FirmwareTemplateInfo firmwareTemplateInfo = null;
        private TemplateInfoViewModel templateInfoViewModel = null;
        private NetworkScanInfo _networkScanInfo = null;
        private NetworkScanningViewModel networkScanningViewModel = null;
        string _selectedComboboxTemplateItem = string.Empty;
        /// <summary>
        /// Replaced on each UpdateDeviceStatusInformation call. CancelDeviceStatusRefresh cancels
        /// only the most recent one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = null;
        string _refreshCommandDeviceUpdateStatusInfo = string.Empty;
        private int _refreshCommandDeviceUpdateStatusProgressValue;
        /// <summary>
        /// A single worker field serves both firmware and boot upgrades. Each start overwrites it
        /// with a new BackgroundWorker, and the current one is handed to PerformUpgrades for
        /// progress reports.
        /// </summary>
        private BackgroundWorker worker;

        public System.Windows.Input.ICommand CloneFileCommand
        {
            get
            {
                return _CloneFileCommand;
            }

            set
            {
                _CloneFileCommand = value;
            }
        }

        ICommand _CloneFileCommand;
        /// <summary>
        /// A tri-state value: true means all rows are selected, false means none are, and null
        /// means a mix. EnableDisableCheckboxTriState recomputes it.
        /// </summary>
        bool? _isSelectUnSelectAllChecked = null;
        string _selectedComboboxCheckForUpdateItem = string.Empty;
        int _selectedIndexComboboxCheckForUpdateItem;
        /// <summary>
        /// Public counters written by outside code during upgrades. updateUpgradeStatus copies them
        /// into shellNotificationData.
        /// </summary>
        public int upgradeSuccessCount;
        public int upgradeFailedCount;
        /// <summary>
        /// Records that the user has already answered the template-edit question, so
        /// DoestheUserWantToEditTemplateItems asks at most once per SaveTemplateInfo pass.
        /// SaveTemplateInfo resets it to false at the start of each pass.
        /// </summary>
        bool isUserSelectedToEditTemplate = false;

        public bool? SelectUnselectAllIsChecked
        {
            get { return _isSelectUnSelectAllChecked; }
            set
            {
                _isSelectUnSelectAllChecked = value;
                Notify("SelectUnselectAllIsChecked");
            }
        }

        /// <summary>
        /// The can-execute check for BrowseCommand and BootUpgradeCommand.
        /// SkipFirmwareUpdateAndLoadCloneFileCommand clears it while skip mode is on.
        /// </summary>
        public bool IsBrowseExitButtonEnable
        {
            get
            {
                return _BrowseExitButtonEnable;
            }
            set
            {
                _BrowseExitButtonEnable = value;
                Notify("IsBrowseExitButtonEnable");
            }
        }

        bool _isUpgradeExitButtonEnableForLoadCloneFile = true;
        
        /// <summary>
        /// The can-execute check for UpgradeCommand and DeviceListRefreshCommand.
        /// UpdateDeviceStatusInformation also tests it directly before starting a refresh.
        /// </summary>
        public bool IsUpgradeExitButtonEnableForLoadCloneFile
        {
            get
            {
                return _isUpgradeExitButtonEnableForLoadCloneFile;
            }
            set
            {
                _isUpgradeExitButtonEnableForLoadCloneFile = value;
                Notify("IsUpgradeExitButtonEnableForLoadCloneFile");
            }
        }

        bool _skipFirmwareUpdateAndLoadCloneFile = false;

        /// <summary>
        /// When true, UpgradeCommand may start without a valid package. The skip command also
        /// switches selected rows with the "EPack" plugin to Load_Clone_File.
        /// </summary>
        public bool SkipFirmwareUpdateAndLoadCloneFile
        {
            get
            {
                return _skipFirmwareUpdateAndLoadCloneFile;
            }

            set
            {
                _skipFirmwareUpdateAndLoadCloneFile = value;
                Notify("SkipFirmwareUpdateAndLoadCloneFile");
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The order matters. InitializeServices must create zeroConfDeviceInfoService before
        /// UpdateFirmwareData is subscribed, and the subscription is made before the service starts
        /// so its events reach the merge. InitializeServices catches its own errors, so if it fails
        /// early the subscription throws a NullReferenceException. That exception skips every later
        /// step and is only written to the console.
        /// </summary>
        public FirmwareUpgradeOptionsViewModel()
        {
            try
            {
                InitializeServices();
                zeroConfDeviceInfoService.DeviceDiscoveryInfoUpdateEvent += UpdateFirmwareData;
                ButtonCommandAction();
                zeroConfDeviceInfoService.StartZeroConfigService();
                CheckFirwallSettingsAndAddExceptions();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Returns at once if diagnostics are already running for this row. Otherwise it works on a
        /// pool thread. It makes up to two HTTP status requests. If both return null, it loads the
        /// OPC server to enable the device's HTTP service, retries up to three times, then unloads.
        /// Progress goes 25, 50, 75 and finally 100, for both success and failure.
        /// </summary>
        internal async Task GetDiagnosticInfo(FirmwareUpgradeData firmwareDiagdata)
        {
            try
            {
                if (!firmwareDiagdata.DiagnosticsInProgress)
                {
                    await Task.Run(() =>
                    {
                    
                    // A fresh DiagnosticInfo is created for each run, so results from the previous
                    // run are discarded before the first request.
                    firmwareDiagdata.DiagnosticsInProgress = true;
                    firmwareDiagdata.DiagnosticInfo = new DiagnosticInfo();
                    DeviceStatus doorDeviceStatus = null;
                    HttpManager httpManager = new HttpManager();
                    // Progress fields are bound to the UI, so every change to them is sent through
                    // the dispatcher instead of being set from the pool thread.
                    Application.Current.Dispatcher.Invoke(() => {
                        firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Fetching Device Status.Please wait...";
                        firmwareDiagdata.DiagnosticInfo.Progress = 25;
                    });                   
                    // Two direct attempts are made with no pause between failures. On success, the
                    // one-second sleeps step the bar to 50 and then 75 before leaving the loop.
                    for (int i = 0;i<2; i++)
                    {                        
                        doorDeviceStatus = httpManager.GetDeviceStatus(firmwareDiagdata.DeviceInfo.IP);                        
                        if (doorDeviceStatus != null)
                        {
                            Thread.Sleep(1000);
                            Application.Current.Dispatcher.Invoke(() => {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Fetching Device Status.Please wait...";
                                firmwareDiagdata.DiagnosticInfo.Progress = 50;
                            });
                            Thread.Sleep(1000);
                            Application.Current.Dispatcher.Invoke(() => {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Fetching Device Status.Please wait...";
                                firmwareDiagdata.DiagnosticInfo.Progress = 75;
                            });
                            Thread.Sleep(1000);
                            break;
                        }
                    }
                        // The fallback path runs only after both direct attempts returned null.
                        if (doorDeviceStatus == null)
                    {
                        SyderelOPCService syderelOPCservice = new SyderelOPCService();
                        syderelOPCservice.LoadOPCServerAndEnableHTTPservice(firmwareDiagdata);
                            Thread.Sleep(1000);
                            Application.Current.Dispatcher.Invoke(() => {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Fetching Device Status.Please wait...";
                                firmwareDiagdata.DiagnosticInfo.Progress = 50;
                            });
                            
                            // Up to three more requests are made. After each failure the task
                            // waits one second and shows the retry text at 75. The device and the
                            // OPC server are unloaded afterwards whether or not a request
                            // succeeded.
                            for (int i = 0; i < 3; i++)
                        {
                            doorDeviceStatus = httpManager.GetDeviceStatus(firmwareDiagdata.DeviceInfo.IP);                            
                            if (doorDeviceStatus != null)
                                break;
                                Thread.Sleep(1000);
                                Application.Current.Dispatcher.Invoke(() => {
                                    firmwareDiagdata.DiagnosticInfo.ProgressInfo = "unsuccessful in getting Device Status. Retrying...";
                                    firmwareDiagdata.DiagnosticInfo.Progress = 75;
                                });                                
                        }
                        syderelOPCservice.AutomaticallyUnloadDevice(firmwareDiagdata);
                        syderelOPCservice.UnLoadOPCServer();
                    }
                    // Each of the four version strings is copied. Its status is "bad" if the
                    // string contains the substring "bad", otherwise "OK". For example, a firmware
                    // version "2.1 bad" gives FirmwareStatus "bad". These fields are set on the
                    // pool thread, unlike the progress fields.
                    if (doorDeviceStatus != null)
                    {
                        firmwareDiagdata.DiagnosticInfo.BootVersion = doorDeviceStatus.version.boot;

                        if (doorDeviceStatus.version.boot.Contains("bad"))
                            firmwareDiagdata.DiagnosticInfo.BootStatus = "bad";
                        else
                            firmwareDiagdata.DiagnosticInfo.BootStatus = "OK";

                        firmwareDiagdata.DiagnosticInfo.FirmwareVersion = doorDeviceStatus.version.firmware;

                        if (doorDeviceStatus.version.firmware.Contains("bad"))
                            firmwareDiagdata.DiagnosticInfo.FirmwareStatus = "bad";
                        else
                            firmwareDiagdata.DiagnosticInfo.FirmwareStatus = "OK";

                        firmwareDiagdata.DiagnosticInfo.DeviceVersion = doorDeviceStatus.version.device;

                        if (doorDeviceStatus.version.device.Contains("bad"))
                            firmwareDiagdata.DiagnosticInfo.DeviceStatus = "bad";
                        else
                            firmwareDiagdata.DiagnosticInfo.DeviceStatus = "OK";

                        firmwareDiagdata.DiagnosticInfo.HardwareVersion = doorDeviceStatus.version.HWversion;

                        if (doorDeviceStatus.version.HWversion.Contains("bad"))
                            firmwareDiagdata.DiagnosticInfo.HardwareStatus = "bad";
                        else
                            firmwareDiagdata.DiagnosticInfo.HardwareStatus = "OK";

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Success in getting Device Status";
                                firmwareDiagdata.DiagnosticInfo.Progress = 100;
                            });
                            
                    }
                    else
                    {
                            Application.Current.Dispatcher.Invoke(() => {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Failed to get Device Status.Check Network connection";
                                firmwareDiagdata.DiagnosticInfo.Progress = 100;
                            });                          
                    }
                    // Cleared at the end of the task, so a later call for the same row can run
                    // again.
                    firmwareDiagdata.DiagnosticsInProgress = false;                                           
                    });
                }

            }
            catch (Exception)
            {
                // An exception thrown inside the task comes back through the await and lands here.
                // It is logged with fixed text, and the flag is reset so the row is not left
                // marked as busy.
                LogManager.WriteMessage("Error while getting diagnostic information");
                firmwareDiagdata.DiagnosticsInProgress = false;
            }
        }

        /// <summary>
        /// This and the forwarding methods that follow pass view events to templateInfoViewModel,
        /// which holds the template editing state. This class adds only the device list where the
        /// call needs it.
        /// </summary>
        internal void EnableDisableTemplateButtons()
        {
            templateInfoViewModel.OnTemplateBoxChangedEnableDisableTemplateButtons();
        }

        internal void EnableDisableAddButton(string password)
        {
            templateInfoViewModel.EnableDisableAddButton(password);
        }

        internal void DisableEditSaveRemoveTemplateButtons()
        {
            templateInfoViewModel.DisableEditSaveRemoveTemplateButtons();
        }

        internal void TemplateDataGridSelectionChanged(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            templateInfoViewModel.TemplateDataGridSelectionChanged(firmwareTemplateInfoSelected);
        }

        internal void EnableDisableCloneFileBrowseButton(string selectedValue)
        {
            templateInfoViewModel.EnableDisableCloneFileBrowseButton(selectedValue);
        }

        /// <summary>
        /// Does nothing unless the save succeeds. It then walks the device rows. At the first row
        /// using the saved template, the user is asked whether to update the device list; answering
        /// No ends the walk with no changes. With Yes, ApplyTemplateToSelectedDevices runs once for
        /// each matching row. Three matching rows mean three calls but only one question, because
        /// the flag is now true.
        /// </summary>
        internal void SaveTemplateInfo()
        {
            if (templateInfoViewModel.SaveTemplateInfo())
            {
                isUserSelectedToEditTemplate = false;
                foreach (FirmwareUpgradeData firmwareUpgradeData in Firmwareupgradedata)
                {
                    if (firmwareUpgradeData.TemplateName == SelectedComboboxTemplateItem)
                    {
                        if (!DoestheUserWantToEditTemplateItems())
                            return;
                        isUserSelectedToEditTemplate = true;
                        templateInfoViewModel.ApplyTemplateToSelectedDevices(SelectedComboboxTemplateItem,Firmwareupgradedata);
                    }
                }
            }
        }

        /// <summary>
        /// Sets SelectForUpgrade on every row to the given value. SelectUnselectAllIsChecked is not
        /// recomputed here.
        /// </summary>
        internal void SelectUnSelectAllUpgradeOptions(bool selectUnselectAllIsChecked)
        {
            if (selectUnselectAllIsChecked)
            {
                foreach (FirmwareUpgradeData fData in Firmwareupgradedata)
                {
                        fData.SelectForUpgrade = true;
                }
            }

            if (!selectUnselectAllIsChecked)
            {
                foreach (FirmwareUpgradeData fData in Firmwareupgradedata)
                {
                    fData.SelectForUpgrade = false;
                }
            }
        }

        internal void SelectUnSelectUpgradeOptionsCheckBox(bool flag)
        {
        }        

        internal void AddTemplateInfo()
        {
            templateInfoViewModel.AddTemplateInfo();
        }

        internal void TemplateInfoRemove(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            templateInfoViewModel.RemoveTemplateInfo(firmwareTemplateInfoSelected,Firmwareupgradedata);
        }

        internal void TemplateInfoEdit(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            templateInfoViewModel.EditTemplateInfo(firmwareTemplateInfoSelected);
        }

        internal void EnableTemplateAddButtom(bool enableAddButton)
        {
            templateInfoViewModel.EnableTemplateAddButtom(enableAddButton);
        }

        /// <summary>
        /// The array is sized to the template count. Each name is placed at the index IndexOf
        /// returns for its template. If the same template object appears twice, both visits write
        /// the first index and the later slot stays null. An empty collection gives an empty array.
        /// </summary>
        internal string[] GetTemplateNames()
        {
            string[] templateNames = new string[FirmwareTemplateData.Count];
            foreach (FirmwareTemplateInfo firmwareTemplateInformation in FirmwareTemplateData)
            {
                int index = FirmwareTemplateData.IndexOf(firmwareTemplateInformation);
                templateNames[index] = firmwareTemplateInformation.TemplateName;
            }
            return templateNames;
        }

        /// <summary>
        /// There are four outcomes. No firewall: log and stop. Firewall disabled: nothing happens.
        /// Enabled and authorized: inbound UDP and then TCP rules are added. Enabled but not
        /// authorized: log only.
        /// </summary>
        private void CheckFirwallSettingsAndAddExceptions()
        {
            if (!firewallHelper.IsFirewallInstalled)
            {
                LogManager.WriteMessage("Firewall is not installed on this PC.");
                return;
            }
            if (firewallHelper.IsFirewallEnabled)
            {
                LogManager.WriteMessage("Firewall is enabled on this PC.");
                if (firewallHelper.AppAuthorizationsAllowed)
                {
                    firewallHelper.AddInboundRulesForUDPPort();
                    firewallHelper.AddInboundRulesForTCPPort();
                }
                else
                {
                    LogManager.WriteMessage("This Application is not authorized to add Firewall Rules on this PC.");
                }
            }
        }

        /// <summary>
        /// Logging starts first, so the messages below and later failures are recorded. The log
        /// path is kept for OpenLogFileCommand. templateInfoViewModel receives the same
        /// firmwareTemplateInfo and FirmwareTemplateData instances stored here.
        /// networkScanningViewModel receives _networkScanInfo, the discovery service and this
        /// object. An exception leaves every later field null and only logs one message.
        /// </summary>
        private void InitializeServices()
        {
            try
            {
                String appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                _logFilePath = LogManager.CreateTraceListner();
                LogManager.StartLogging();
                LogManager.WriteMessage("IxteLix  Version  V" + appVersion + "- Logging Started .....");
                String tempFolderPath = Path.GetTempPath();
                // Turns the relative folder name into an absolute folder under the user's temp
                // directory. It runs once, because the constructor calls this method once.
                _upfExtractPath = Path.Combine(tempFolderPath, _upfExtractPath);
                zeroConfDeviceInfoService = new DeviceDiscoveryNotificationService();
                Firmwareupgradedata = new ObservableCollection<FirmwareUpgradeData>();
                shellNotificationData = new ShellNotificationData();
                userConfigSettings = new UserConfigSettings();
                firewallHelper = new FirewallHelper();
                firmwareTemplateInfo = new FirmwareTemplateInfo();
                FirmwareTemplateData = new ObservableCollection<FirmwareTemplateInfo>();
                templateInfoViewModel = new TemplateInfoViewModel(firmwareTemplateInfo, FirmwareTemplateData);
                _networkScanInfo = new NetworkScanInfo();
                networkScanningViewModel = new NetworkScanningViewModel(_networkScanInfo,zeroConfDeviceInfoService,this);
                CheckForUpdatesComboboxItemsData = new ObservableCollection<string>();
                Firmwareupgradedata.Clear();
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Could not start Zero Config Service and Syderel OPC Server.Please check iTools installation");
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the discovery event. The whole merge holds
        /// _upgradeCollectionsLock, so it never interleaves with the refresh pass or a progress
        /// report. For Add, an existing row is matched by host name first, then by a non-empty
        /// serial number. The matched row takes the new device info and plugin fields. Its status
        /// goes back to "Available" unless it contains "Upgrade" or the row came from network
        /// scanning.
        /// </summary>
        public void UpdateFirmwareData(FirmwareUpgradeData newitem, ZeroConfigDevDisCoveryStatus status)
        {
            try
            {
                lock (_upgradeCollectionsLock)
                {
                    if (status == ZeroConfigDevDisCoveryStatus.Add)
                    {
                        bool add = true;
                        foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                        {
                            if (item.DeviceInfo.HostName == newitem.DeviceInfo.HostName)
                            {                                
                                if (!item.Status.Contains("Upgrade") && !item.IsTheDeviceAddedbyNetworkScanning)
                                    item.Status = "Available";
                                // On a host-name match the row keeps the serial number it already
                                // had, if any. The incoming record's serial is used only when the
                                // old one is empty.
                                string savedslist = item.DeviceInfo.SerialNumber;
                                item.DeviceInfo = newitem.DeviceInfo;
                                if(!string.IsNullOrEmpty(savedslist))
                                    item.DeviceInfo.SerialNumber = savedslist;
                                item.DeviceTypeID = newitem.DeviceTypeID;
                                item.DeviceTypeForUpgradePlugin = newitem.DeviceTypeForUpgradePlugin;
                                item.BonjourService = newitem.BonjourService;
                                add = false;
                                break;
                            }
                            if (item.DeviceInfo.SerialNumber == newitem.DeviceInfo.SerialNumber && !string.IsNullOrEmpty(newitem.DeviceInfo.SerialNumber))
                            {
                                if (!item.Status.Contains("Upgrade") && !item.IsTheDeviceAddedbyNetworkScanning)
                                    item.Status = "Available";
                                item.DeviceInfo = newitem.DeviceInfo;
                                item.DeviceTypeID = newitem.DeviceTypeID;
                                item.DeviceTypeForUpgradePlugin = newitem.DeviceTypeForUpgradePlugin;
                                item.BonjourService = newitem.BonjourService;
                                add = false;
                                break;
                            }
                            // This runs for rows visited before a match, or for every row if
                            // nothing matches. Rows whose status contains "Upgrade Failed" get
                            // suggested-upgrade info recomputed when a package file exists. The
                            // type test reads the incoming device's Type, not the row's.
                            if (item.Status.Contains("Upgrade Failed") && File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                            {
                                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath);
                            }
                        }
                        // A device with no matching row is appended as "Available" only when no
                        // upgrade is running. During an upgrade, unknown devices are dropped and
                        // are not queued.
                        if (add && !UpgradeInProgress)
                        {
                            newitem.Status = "Available";
                            Firmwareupgradedata.Add(newitem);
                            if (File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                            {
                                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(newitem, _upfExtractPath);
                            }
                        }
                    }

                    // Update matches by host name only. Unlike Add, it ignores the network-scan
                    // flag when resetting the status. Every row visited before the match gets
                    // suggested-upgrade info recomputed, provided no upgrade is running and a
                    // package is loaded.
                    if (status == ZeroConfigDevDisCoveryStatus.Update)
                    {
                        foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                        {
                            if (item.DeviceInfo.HostName == newitem.DeviceInfo.HostName)
                            {
                                if(!item.Status.Contains("Upgrade"))
                                    item.Status = "Available";
                                string savedslist = item.DeviceInfo.SerialNumber;
                                item.DeviceInfo = newitem.DeviceInfo;
                                if (!string.IsNullOrEmpty(savedslist))
                                    item.DeviceInfo.SerialNumber = savedslist;
                                item.DeviceTypeID = newitem.DeviceTypeID;
                                item.DeviceTypeForUpgradePlugin = newitem.DeviceTypeForUpgradePlugin;
                                item.BonjourService = newitem.BonjourService;
                                break;
                            }
                            if (!UpgradeInProgress && File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                            {
                                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath);
                            }
                            if (item.Status.Contains("Upgrade Failed") && File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                            {
                                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath);
                            }
                        }

                    }
                    // Delete never removes the row. The row is marked "UnAvailable" so it stays
                    // visible. Rows whose status contains "Upgrade" keep their status.
                    if (status == ZeroConfigDevDisCoveryStatus.Delete)
                    {
                        foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                        {
                            if (item.DeviceInfo.HostName == newitem.DeviceInfo.HostName)
                            {
                                if (item.Status.Contains("Upgrade"))
                                    break;
                                item.Status = "UnAvailable";
                                break;
                            }
                        }
                    }
                    // The counts are recomputed from scratch after every event. For example, 5
                    // rows with 2 marked UnAvailable give DevicesAvailable 3 and
                    // DevicesUnavailable 2. "Available" does not contain "UnAvailable", so
                    // available rows are not counted here.
                    int UnAvailableCount = 0;
                    foreach (FirmwareUpgradeData data in Firmwareupgradedata)
                    {
                        if (data.Status.Contains("UnAvailable"))
                            UnAvailableCount = UnAvailableCount + 1;
                    }
                    shellNotificationData.DevicesAvailable = Firmwareupgradedata.Count - UnAvailableCount;
                    shellNotificationData.DevicesUnavailable = UnAvailableCount;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteExceptionLog(ex.Message);
            }
        }


        /// <summary>
        /// Recomputes suggested-upgrade info for one row after a failed upgrade, using the same
        /// package and type checks as the discovery merge. Exceptions are swallowed.
        /// </summary>
        public void UpdateUpgradeSuggestedStatusWhenUpgradeFailed(FirmwareUpgradeData item)
        {
            try
            {
                if (File.Exists(UPFFilePath) && item.DeviceInfo.Type != "")
                {
                    zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Signals the token of the latest refresh. The pass checks it only after handling a device
        /// that failed its ping, so it stops at the next unreachable device.
        /// </summary>
        public void CancelDeviceStatusRefresh()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Runs only when there is at least one row and the upgrade/refresh gate is enabled. The
        /// progress window is shown on the calling thread, and the pings run on a pool thread. Each
        /// row's IP gets one ping with a 300 ms timeout. Unreachable rows that are "Available" and
        /// not added by network scanning are removed. Reachable rows are left unchanged.
        /// </summary>
        public void UpdateDeviceStatusInformation()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            RefreshButtonProgressbarView refreshButtonProgressbarView = null;
            try
            {
                if (Firmwareupgradedata.Count > 0 && IsUpgradeExitButtonEnableForLoadCloneFile)
                {
                    refreshButtonProgressbarView = new RefreshButtonProgressbarView(this);
                    refreshButtonProgressbarView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    refreshButtonProgressbarView.Show();
                    // The whole pass holds _upgradeCollectionsLock, but for the removals on the UI
                    // thread, so discovery merges wait until then.
                    Task.Run(() =>
                    {
                        lock (_upgradeCollectionsLock)
                        {
                            // The row count is captured once at the start. It is the denominator
                            // for the progress value and the number of unreachable devices after
                            // which the loop stops.
                            int count = Firmwareupgradedata.Count;
                            int deviceUpdateinui = 1;

                            for (int index = 0; index < Firmwareupgradedata.Count; index++)
                            {
                                using (Ping pingInstance = new Ping())
                                {
                                    bool status = false;
                                    string ipaddress = Firmwareupgradedata[index].DeviceInfo.IP;
                                    IPAddress ip = IPAddress.Parse(ipaddress);
                                    try
                                    {
                                        // The timeout is 300 ms. An exception from Send counts as
                                        // unreachable, the same as any reply status other than
                                        // Success.
                                        PingReply pingReply = pingInstance.Send(ipaddress, 300);
                                        if (pingReply.Status == IPStatus.Success)
                                        {
                                            status = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        status = false;
                                    }
                                    if (!status)
                                    {
                                        // The removal runs on the dispatcher because the
                                        // collection is bound to the UI.
                                        // The lock is let go while the UI thread runs the removal,
                                        // as the handlers on that thread take it too.
                                        bool removed = false;
                                        FirmwareUpgradeData itemToRemove = Firmwareupgradedata.ElementAt(index);
                                        Monitor.Exit(_upgradeCollectionsLock);
                                        try
                                        {
                                            Application.Current.Dispatcher.Invoke(() => {
                                                if (itemToRemove.Status == "Available" && !itemToRemove.IsTheDeviceAddedbyNetworkScanning)
                                                {
                                                    Firmwareupgradedata.Remove(itemToRemove);
                                                    removed = true;
                                                }
                                                RefreshCommandDeviceUpdateStatusInfo = "Updating device " + deviceUpdateinui + " of " + count;
                                            });
                                        }
                                        finally
                                        {
                                            Monitor.Enter(_upgradeCollectionsLock);
                                        }
                                        // The counter advances only on unreachable devices. With
                                        // count 4, the first unreachable device gives
                                        // round(1/4*100) = 25 and the third gives 75. The float
                                        // cast avoids integer division, which would give 0.
                                        double progressvalue = Math.Round((deviceUpdateinui / (float)count) * 100);
                                        RefreshCommandDeviceUpdateStatusProgressValue = (int)progressvalue;
                                        // Only a removal moves the next device into this slot.
                                        if (removed)
                                            index--;
                                        if (cancellationToken.IsCancellationRequested)
                                            break;
                                        // After count unreachable devices have been handled, no
                                        // further rows are pinged.
                                        if (deviceUpdateinui == count)
                                            break;
                                        deviceUpdateinui++;
                                    }
                                }
                            }
                            // The close is queued without waiting, so the pool thread can leave
                            // the lock and finish. The token passed to Task.Run only stops the
                            // task from starting if it was already cancelled.
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                refreshButtonProgressbarView.Close();
                            });
                        }
                    }, cancellationToken);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds every command. Commands with a second lambda are gated by
        /// IsBrowseExitButtonEnable or IsUpgradeExitButtonEnableForLoadCloneFile. Commands with
        /// null as the second argument have no gate of their own here.
        /// </summary>
        public void ButtonCommandAction()
        {
            //////////////////////////////Browse////////////////////////////////////            

            BrowseCommand = new DelegateCommand<string>((parameter) =>
            {
                try
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Title = "Browse UPF Files";
                    openFileDialog.CheckFileExists = true;
                    openFileDialog.CheckPathExists = true;
                    openFileDialog.DefaultExt = "txt";
                    openFileDialog.Filter = "Upgrade files (*.upf)|*.upf";
                    openFileDialog.FilterIndex = 2;
                    openFileDialog.RestoreDirectory = true;
                    openFileDialog.ReadOnlyChecked = true;
                    openFileDialog.ShowReadOnly = true;
                    if (!string.IsNullOrEmpty(UPFFilePath) && File.Exists(UPFFilePath))
                    {
                        openFileDialog.InitialDirectory = Path.GetDirectoryName(UPFFilePath);
                    }
                    if (openFileDialog.ShowDialog() == true)
                    {
                        UPFFilePath = openFileDialog.FileName;
                        if (File.Exists(UPFFilePath))
                        {
                            // Deleting and recreating the folder ensures no files from an earlier
                            // package remain to be matched against devices.
                            if (Directory.Exists(_upfExtractPath))
                            {
                                Directory.Delete(_upfExtractPath, true);
                                Directory.CreateDirectory(_upfExtractPath);
                            }
                            else
                            {
                                Directory.CreateDirectory(_upfExtractPath);
                            }
                            using (ZipArchive archive = ZipFile.OpenRead(UPFFilePath))
                            {
                                foreach (ZipArchiveEntry zipArchive_entry in archive.Entries)
                                {
                                    // Directory entries have an empty Name and are skipped. Their
                                    // folders are created by GetEntryExtractPath when a file
                                    // inside them is extracted.
                                    if (zipArchive_entry.Name.Length > 0)
                                        zipArchive_entry.ExtractToFile(GetEntryExtractPath(_upfExtractPath, zipArchive_entry));
                                }
                            }
                        }
                        else
                        {
                            LogManager.WriteMessage(UPFFilePath + ":File does not exits.Please Check");
                        }
                    }                    
                    LogManager.WriteMessage(" The path of the upgrade(upf) file  :" + UPFFilePath);
                    zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataCollection(Firmwareupgradedata, _upfExtractPath);
                }
                catch (Exception)
                {
                    LogManager.WriteMessage(" Error while Opening Getting Upf File");
                }
            },
            (parameter) =>
            {
                return IsBrowseExitButtonEnable;
            }
            );

            // Stores the chosen folder with a trailing backslash. For example, D:\Clones becomes
            // "D:\Clones\". Cancelling leaves the setting unchanged.
            BrowseCloneFileSaveCommand = new DelegateCommand<string>((parameter) =>
            {
                var openFoldDialog = new FolderBrowserDialog();
                openFoldDialog.ShowNewFolderButton = true;
                if (openFoldDialog.ShowDialog() == DialogResult.OK)
                {
                    var dir = openFoldDialog.RootFolder;
                    userConfigSettings.CloneFileSavePath = openFoldDialog.SelectedPath + "\\";
                    LogManager.WriteMessage(" The path of the saved clone file is (uic)  :" + userConfigSettings.CloneFileSavePath);
                }
            },
            null
            );

            // Acts only on a definite true or false. In the null (mixed) state, no row is changed.
            SelectUnSelectAllCommand = new DelegateCommand<string>((parameter) =>
            {
                if (SelectUnselectAllIsChecked == true)
                {
                    foreach (FirmwareUpgradeData fData in Firmwareupgradedata)
                    {
                        fData.SelectForUpgrade = true;
                    }
                }
                if (SelectUnselectAllIsChecked == false)
                {
                    foreach (FirmwareUpgradeData fData in Firmwareupgradedata)
                    {
                        fData.SelectForUpgrade = false;
                    }
                }
            },
            null
            );
            // The three checks run in order, and a later match overwrites an earlier one. For rows
            // [true, false] the result is null. For [false, false], Any sets null, then All-false
            // sets false. For [true, true] the result is true. With no rows, both All checks
            // succeed, so the value ends as true.
            EnableDisableCheckboxTriState = new DelegateCommand<string>((parameter) =>
            {
                if (Firmwareupgradedata.Any(x => x.SelectForUpgrade == false))
                {
                    SelectUnselectAllIsChecked = null;
                }
                if (Firmwareupgradedata.All(x => x.SelectForUpgrade == false))
                {
                    SelectUnselectAllIsChecked = false;
                }
                if (Firmwareupgradedata.All(x => x.SelectForUpgrade == true))
                {
                    SelectUnselectAllIsChecked = true;
                }
            },
            null
            );
         
            // Turning skip mode on disables browse and boot upgrade. Each selected row with plugin
            // "EPack" is set to Load_Clone_File with its editing locked. Turning it off re-enables
            // browse and sets the same kind of rows back to Do_Not_Load_Clone_File, unlocked. Only
            // rows selected at the moment of the toggle change. The upgrade gate ends as true
            // either way.
            SkipFirmwareUpdateAndLoadCloneFileCommand = new DelegateCommand<string>((parameter) =>
            {
                try
                {
                    if (SkipFirmwareUpdateAndLoadCloneFile)
                    {
                        IsBrowseExitButtonEnable = false;
                        IsUpgradeExitButtonEnableForLoadCloneFile = true;
                        foreach (FirmwareUpgradeData fData in Firmwareupgradedata)
                        {
                            if (fData.SelectForUpgrade && (fData.DeviceTypeForUpgradePlugin == "EPack"))
                            {
                                fData.ConfigOptions = ConfigOptions.Load_Clone_File;
                                fData.EnableDisableGridRowEditing = false;
                                fData.EnableDisableConfigOptionsCombobox = false;
                            }
                        }
                    }
                    else
                    {
                        IsBrowseExitButtonEnable = true;
                        IsUpgradeExitButtonEnableForLoadCloneFile = true;
                        foreach (FirmwareUpgradeData fData in Firmwareupgradedata)
                        {
                            if (fData.SelectForUpgrade && fData.DeviceTypeForUpgradePlugin == "EPack")
                            {
                                fData.ConfigOptions = ConfigOptions.Do_Not_Load_Clone_File;
                                fData.EnableDisableGridRowEditing = true;
                                fData.EnableDisableConfigOptionsCombobox = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    LogManager.WriteMessage(" Error while performing Skip Firmware Update command");
                }

            },
            null
            );



            // Checks run in this order: the list has rows, at least one row is selected, a valid
            // package exists unless skip mode is on, no upgrade is running, and the user answers
            // Yes to the safety warning. Each failed check shows its own message. An empty list
            // shows the checklist of criteria. Exceptions are swallowed.
            UpgradeCommand = new DelegateCommand<string>((parameter) =>
            {
                try
                {
                    if (Firmwareupgradedata != null)
                    {
                        if (Firmwareupgradedata.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                            {
                                if (Firmwareupgradedata.Any(x => x.SelectForUpgrade == true))
                                {
                                    if ((string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath)) && !SkipFirmwareUpdateAndLoadCloneFile)
                                    {
                                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade File", "Please enter a valid *.upf file to upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);
                                    }
                                    else
                                    {
                                        if (UpgradeInProgress)
                                        {
                                            MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade", "Upgrade already started...Please wait for the upgrade to complete", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);
                                        }
                                        else
                                        {
                                            MessageDialogResult messageDialogResult = MessageDialog.Show("Evritor Firmware Manangement Tool", "Firmware Upgrade", "This operation may involve one or more switches between the Operator and Configuration \nAccess Levels of the device and its control behavior may be intermittent or unpredictable \nuntil the operation is complete.\n\rIt is recommended that the device be disconnected from any active process.\nPlease close any iTools edit windows for this device before proceeding.\n\rIt is strongly recommended to validate the device configuration after firmware upgrade/downgrade in a test environment before deployment into production.\nFailure to follow these instructions can result in death, serious injury, or equipment damage.\n\rAre you sure you wish to proceed?", MessageDialogButtonGroup.YesNo, MessageDialogResult.Yes, MessageDialogImage.Information);
                                            if (messageDialogResult != MessageDialogResult.Yes)
                                                return;
                                            // A new worker is created for each run. Work runs in
                                            // Worker_DoWork on a pool thread, and progress reports
                                            // are routed to Worker_ProgressChanged.
                                            worker = new BackgroundWorker();
                                            worker.WorkerReportsProgress = true;
                                            worker.DoWork += Worker_DoWork;
                                            worker.ProgressChanged += Worker_ProgressChanged;
                                            worker.RunWorkerAsync();
                                        }
                                    }
                                }
                                else
                                {
                                    MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade File", "Please select a device to perform upgrade/Load Clone File.", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);

                                }
                            }
                        }
                        else
                        {
                            MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade File", "In order to perform upgrade, following criteria should be met:\n\n1. Device should be discovered using Bonjour service/Network Scanning.\n2. Vaild *.upf file should be selected.\n3. Select the device(s) to perform firmware upgrade.\n\nKindly make sure all the conditions are met before starting firmware upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);
                        }
                    }
                }
                catch (Exception)
                {
                }
            },
            (parameter) =>
            {
                return IsUpgradeExitButtonEnableForLoadCloneFile;
            }
            );

            // Uses the same checks as UpgradeCommand, except a valid package is always required.
            // After Yes, a chain of dialogs runs. The modal login raises
            // GetSpecialUpgradeUpfFileEventHandler, which leads to GetSpecialUpgradeUpfFile. That
            // opens the special-package dialog, whose StartBootUpgradeEventHandler leads to
            // StartBootUpgrade, which starts the worker.
            BootUpgradeCommand = new DelegateCommand<string>((parameter) =>
            {
                try
                {
                    if (Firmwareupgradedata != null)
                    {
                        if (Firmwareupgradedata.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                            {
                                if (Firmwareupgradedata.Any(x => x.SelectForUpgrade == true))
                                {
                                    if (string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                                    {
                                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade File", "Please enter a valid *.upf file to upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);
                                    }
                                    else
                                    {
                                        if (UpgradeInProgress)
                                        {
                                            MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade", "Upgrade already started...Please wait for the upgrade to complete", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);
                                        }
                                        else
                                        {
                                            MessageDialogResult messageDialogResult = MessageDialog.Show("Evritor Firmware Manangement Tool", "Boot Upgrade", "This operation may involve one or more switches between the Operator and Configuration \nAccess Levels of the device and its control behavior may be intermittent or unpredictable \nuntil the operation is complete.\n\rIt is recommended that the device be disconnected from any active process.\nPlease close any iTools edit windows for this device before proceeding.\n\rIt is strongly recommended to validate the device configuration after firmware upgrade/downgrade in a test environment before deployment into production.\nFailure to follow these instructions can result in death, serious injury, or equipment damage.\n\rAre you sure you wish to proceed?", MessageDialogButtonGroup.YesNo, MessageDialogResult.Yes, MessageDialogImage.Information);
                                            if (messageDialogResult != MessageDialogResult.Yes)
                                                return;
                                            loginView = new LoginView();
                                            LoginViewModel loginViewmodel = loginView.GetLoginViewModelInstance();
                                            if (loginViewmodel != null)
                                            {
                                                loginViewmodel.GetSpecialUpgradeUpfFileEventHandler += GetSpecialUpgradeUpfFile;
                                            }
                                            loginView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                            // Owning the dialog by the main window keeps it
                                            // centred over the main window and modal to it.
                                            loginView.Owner = Window.GetWindow(MainWindowDataContext.MainContent);
                                            loginView.ShowDialog();
                                            loginView.ShowActivated = true;
                                        }
                                    }
                                }
                                else
                                {
                                    MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade File", "Please select a device to perform boot upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);

                                }
                            }
                        }
                        else
                        {
                            MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade File", "In order to perform boot upgrade, following criteria should be met:\n\n1. Device should be discovered using Bonjour service/Network Scanning.\n2. Vaild *.upf file should be selected.\n3. Select the device(s) to perform firmware boot upgrade.\n\nKindly make sure all the conditions are met before starting firmware boot upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.Ok, MessageDialogImage.Information);
                        }
                    }
                }
                catch (Exception)
                {

                }
            },
            (parameter) =>
            {
                return IsBrowseExitButtonEnable;
            }
            );

            HelpCommand = new DelegateCommand<string>((parameter) =>
            {
                OpenHelpFile();

            },
            null
            );

            // Each row is counted into one bucket by exact Type match. Other types fall into no
            // bucket. For example, types EPack, EPackLite3PH and EPack give single 2, two 0 and
            // three 1. "Scanned" is taken from DevicesAvailable, so rows marked UnAvailable are
            // not included.
            ReportGenerationCommand = new DelegateCommand<string>((parameter) =>
            {
                try
                {
                    int singlePhasedevices = 0;
                    int twoPhasedevices = 0;
                    int threePhasedevices = 0;

                    foreach (FirmwareUpgradeData firmwareUpgradeData in Firmwareupgradedata)
                    {
                        if (firmwareUpgradeData.DeviceInfo.Type == "EPack" || firmwareUpgradeData.DeviceInfo.Type == "EPackLite")
                            singlePhasedevices = singlePhasedevices + 1;
                        if (firmwareUpgradeData.DeviceInfo.Type == "EPack2PH" || firmwareUpgradeData.DeviceInfo.Type == "EPackLite2PH")
                            twoPhasedevices = twoPhasedevices + 1;
                        if (firmwareUpgradeData.DeviceInfo.Type == "EPack3PH" || firmwareUpgradeData.DeviceInfo.Type == "EPackLite3PH")
                            threePhasedevices = threePhasedevices + 1;
                    }
                    SummaryInformation summaryInformation = new SummaryInformation();
                    summaryInformation.DevicesScanned = shellNotificationData.DevicesAvailable.ToString();
                    summaryInformation.DevicesUpgraded = shellNotificationData.SuccessfulUpgrade.ToString();
                    summaryInformation.No_SinglePhaseDevices = singlePhasedevices.ToString();
                    summaryInformation.No_TwoPhaseDevices = twoPhasedevices.ToString();
                    summaryInformation.No_ThreePhaseDevices = threePhasedevices.ToString();
                    UpgradeHelpers upgradeHelpers = new UpgradeHelpers();
                    upgradeHelpers.GenerateHtmlReport(Firmwareupgradedata, summaryInformation);
                }
                catch (Exception)
                {

                }

            },
            null
            );

            // Opens the log in Notepad only when InitializeServices recorded a path. Start
            // failures are swallowed.
            OpenLogFileCommand = new DelegateCommand<string>((parameter) =>
            {
                try
                {
                    if (_logFilePath != "")
                    {
                        Process.Start("NOTEPAD.EXE", _logFilePath);
                    }
                }
                catch (Exception)
                {

                }

            },
            null
            );

            // The static trimming flag is set before the dialog is built. The dialog is owned by
            // the main window and its height follows its content.
            AboutBoxCommand = new DelegateCommand<string>((parameter) => {
                try
                {
                    SoftwareView.IgnoreDescriptionTrimming = true;
                    var dialog = new AboutDialog
                    {
                        Owner = Window.GetWindow(MainWindowDataContext.MainContent)
                    };
                    dialog.SetModel(EPackAboutViewModel.GetViewModel());
                    dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    dialog.SizeToContent = SizeToContent.Height;
                    dialog.ShowDialog();
                }
                catch (Exception)
                {

                }
            },
            null
            );

            // Clone-file browsing, adding templates and the scan start/stop commands below are
            // passed unchanged to the template and network-scanning view models.
            BrowseCloneFileCommand = new DelegateCommand<string>((parameter) =>
            {
                templateInfoViewModel.BrowseCloneFile();
            },
            null
            );

            // An empty selection means no template is chosen, so nothing is applied.
            ApplyTemplatesCommand = new DelegateCommand<string>((parameter) =>
            {
                if (SelectedComboboxTemplateItem != string.Empty)
                {
                    templateInfoViewModel.ApplyTemplateToSelectedDevices(SelectedComboboxTemplateItem, Firmwareupgradedata);
                }
            },
            null
            );

            TemplateInfoAddCommand = new DelegateCommand<string>((parameter) =>
            {
                templateInfoViewModel.AddCommand();
            },
            null
            );

            ApplyScanCommand = new DelegateCommand<string>((parameter) =>
            {
                networkScanningViewModel.ApplyScanCommand();
                    
            },
            null
            );

            ApplyStopCommand = new DelegateCommand<string>((parameter) =>
            {
                networkScanningViewModel.ApplyStopCommand();
                    
            },
            null
            );

            // Uses the same gate as UpgradeCommand. The refresh also re-checks that gate itself
            // before doing anything.
            DeviceListRefreshCommand = new DelegateCommand<string>((confirmationFlag) =>
            {
                UpdateDeviceStatusInformation();
            },
            (parameter) =>
            {
                return IsUpgradeExitButtonEnableForLoadCloneFile;
            }
            );
        }

        internal void GetActiveNetworkInterfaces(System.Windows.Controls.ComboBox comboBoxNetworkScanSettings, System.Windows.Controls.TextBox txtBoxNetworkScanSubnetMask, Dictionary<string, string> map)
        {
            networkScanningViewModel.GetActiveNetworkInterfaces(comboBoxNetworkScanSettings, txtBoxNetworkScanSubnetMask, map);
        }

        /// <summary>
        /// Returns the absolute extract folder set in InitializeServices, or an empty string when
        /// the field is null or empty.
        /// </summary>
        internal string GetTheNormalUpfFileExtractPath()
        {
            if (!string.IsNullOrEmpty(_upfExtractPath))
                return _upfExtractPath;
            else
                return string.Empty;
        }

        /// <summary>
        /// Logging ends before the discovery service is stopped. Any exception from either step is
        /// swallowed.
        /// </summary>
        public void StopZeroConfService()
        {
            try
            {
                LogManager.EndLogging();
                if (zeroConfDeviceInfoService != null)
                {
                    zeroConfDeviceInfoService.StopZeroConfigService();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged through the context captured by RunWorkerAsync,
        /// which here is the UI thread. The progress, text and status are copied from the payload
        /// into the row it names. A UserState of any other type is ignored. The lock keeps a
        /// discovery merge from seeing a row halfway through an update.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lock (_upgradeCollectionsLock)
            {
                UIFirmwareupgradedata uiFirmwareUpgradeData = e.UserState as UIFirmwareupgradedata;
                if (uiFirmwareUpgradeData != null)
                {
                    uiFirmwareUpgradeData.firmwaredata.Progress = e.ProgressPercentage;
                    uiFirmwareUpgradeData.firmwaredata.ProgressInfo = uiFirmwareUpgradeData.Progressinfo;
                    uiFirmwareUpgradeData.firmwaredata.Status = uiFirmwareUpgradeData.Status;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. The upgrade starts only if CloneFileCompatibility accepts the
        /// whole device list. Otherwise the method returns without reporting any progress.
        /// </summary>
        private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            CloneFileCompatibility cloneFileCompatibility = new CloneFileCompatibility();
            if (cloneFileCompatibility.AretheDevicesCloneFileCompatibile(Firmwareupgradedata))
            {
                UpgradeFirmware();
            }
        }

        /// <summary>
        /// e.Argument is the extract folder of the special package, passed by StartBootUpgrade. The
        /// boot file path is also taken from the normal package folder, and both paths go to
        /// Execute_BootAndFirmwareUpgrade with the device list and the current worker.
        /// </summary>
        private void Worker_DoWorkBootUpgrade(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            PerformUpgrades performUpgrades = new PerformUpgrades();
            UIFirmwareupgradedata uiFirmwareUpgradeData = new UIFirmwareupgradedata();
            string specialBootUpdateUPFfileExtractPath = e.Argument.ToString();
            string normalUPFfileBootUpgradeFilePath = performUpgrades.GetBootUpgradeFilePathfromNormalUPFfile(_upfExtractPath);
            performUpgrades.Execute_BootAndFirmwareUpgrade(Firmwareupgradedata, uiFirmwareUpgradeData, specialBootUpdateUPFfileExtractPath, this, worker, normalUPFfileBootUpgradeFilePath,_upfExtractPath);
        }

        /// <summary>
        /// The help file path is built from the folder of the executing assembly plus a fixed
        /// relative .chm path. Disposing the Process object releases its handle but does not close
        /// the started viewer. Failures are swallowed.
        /// </summary>
        public void OpenHelpFile()
        {
            try
            {
                String manualpath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Documents\en-US\IxteLix.chm";
                using (Process p = new Process())
                {
                    ProcessStartInfo info = new ProcessStartInfo(manualpath);
                    p.StartInfo = info;
                    p.Start();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when the login view model raises its event. The login window is closed first, then
        /// the special-package dialog is opened modally and its start event is connected to
        /// StartBootUpgrade.
        /// </summary>
        private void GetSpecialUpgradeUpfFile()
        {
            loginView.CloseLoginWindow();
            bootUpgradeSpecialUpfFileView = new BootUpgradeSpecialUpfFileView(this);
            if (bootUpgradeSpecialUpfFileView != null)
            {
                bootUpgradeSpecialUpfFileViewModel = bootUpgradeSpecialUpfFileView.GetBootUpgradeSpecialUpfFileViewModelInstance();
                if (bootUpgradeSpecialUpfFileViewModel != null)
                {
                    bootUpgradeSpecialUpfFileViewModel.StartBootUpgradeEventHandler += StartBootUpgrade;
                }
                bootUpgradeSpecialUpfFileView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                bootUpgradeSpecialUpfFileView.Owner = Window.GetWindow(MainWindowDataContext.MainContent);
                bootUpgradeSpecialUpfFileView.ShowDialog();
            }

        }

        /// <summary>
        /// Closes the special-package dialog before starting the worker, then passes the chosen
        /// extract path as the worker argument. Worker_DoWorkBootUpgrade reads it from e.Argument.
        /// </summary>
        private void StartBootUpgrade(string specialBootUpgradableUPFfileExtractPath)
        {
            try
            {
                if (bootUpgradeSpecialUpfFileView != null)
                {
                    bootUpgradeSpecialUpfFileView.CloseBootUpgradeSpecialUpfFileViewWindow();
                }
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += Worker_DoWorkBootUpgrade;
                worker.ProgressChanged += Worker_ProgressChanged;
                worker.RunWorkerAsync(specialBootUpgradableUPFfileExtractPath);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("FirmwareUpgradeOptionsViewModel.cs", "UpgradeFirmware", ex);
                return;
            }
        }



        /// <summary>
        /// Called on the worker thread from Worker_DoWork. It passes the rows, a fresh progress
        /// payload object, the package path, the extract folder, this object and the current worker
        /// to PerformUpgrades. Errors are logged and the method returns.
        /// </summary>
        public void UpgradeFirmware()
        {
            try
            {
                PerformUpgrades performUpgrades = new PerformUpgrades();
                UIFirmwareupgradedata uiFirmwareUpgradeData = new UIFirmwareupgradedata();
                performUpgrades.Execute_Upgrade(Firmwareupgradedata, uiFirmwareUpgradeData, UPFFilePath, _upfExtractPath, this, worker);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("FirmwareUpgradeOptionsViewModel.cs", "UpgradeFirmware", ex);
                return;
            }
        }

        /// <summary>
        /// Copies the public success and failure counters into the notification object, which
        /// updates the counts that are shown.
        /// </summary>
        public void updateUpgradeStatus()
        {
            shellNotificationData.SuccessfulUpgrade = upgradeSuccessCount;
            shellNotificationData.FailedUpgrade = upgradeFailedCount;
        }

        /// <summary>
        /// Sets the static flag for every instance. It blocks new rows in UpdateFirmwareData and
        /// repeat starts of either upgrade command.
        /// </summary>
        public void EnableDisableUpgradeInProgressFlag(bool flag)
        {
            UpgradeInProgress = flag;
        }

        /// <summary>
        /// There are two modes. A combo box change only turns the row's browse button on or off,
        /// depending on whether Load_Clone_File is chosen. Otherwise, with Load_Clone_File chosen,
        /// a .uic picker opens and the selection becomes the row's CloneFile; cancelling keeps the
        /// old file. With any other option, nothing happens.
        /// </summary>
        public void UpdateCloneFile(FirmwareUpgradeData item, bool isComboboxSelected)
        {
            try
            {
                string cloneFilePath = string.Empty;
                if (item != null)
                {
                    if (isComboboxSelected)
                    {
                        if (item.ConfigOptions == ConfigOptions.Load_Clone_File)
                        {
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = true;

                        }
                        else
                        {
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                        }
                    }
                    else
                    {
                        if (item.ConfigOptions == ConfigOptions.Load_Clone_File)
                        {
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = true;
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.Title = "Browse Clone  Files";
                            openFileDialog.CheckFileExists = true;
                            openFileDialog.CheckPathExists = true;
                            openFileDialog.DefaultExt = "uic";
                            openFileDialog.Filter = "Clone files (*.uic)|*.uic";
                            openFileDialog.FilterIndex = 2;
                            openFileDialog.RestoreDirectory = true;
                            openFileDialog.ReadOnlyChecked = true;
                            openFileDialog.ShowReadOnly = true;
                            if (!string.IsNullOrEmpty(item.CloneFile) && File.Exists(item.CloneFile))
                            {
                                openFileDialog.InitialDirectory = Path.GetDirectoryName(item.CloneFile);
                            }                            
                            if (openFileDialog.ShowDialog()== true)
                            {
                                cloneFilePath = openFileDialog.FileName;
                                item.CloneFile = cloneFilePath;
                                LogManager.WriteMessage(" The path of the clone file(uic)  :" + cloneFilePath);
                            }
                        }
                    }
                }
            }
            catch (Exception exceptionObj)
            {
                LogManager.WriteMessage("Error while selecting Clone File Options for the device " + item.DeviceInfo.HostName);
            }
        }

        public void UpdateCheckBoxComboxitems(List<string> items)
        {
            try
            {
                // The items are replaced, not merged. A null list leaves the combo box empty.
                CheckForUpdatesComboboxItemsData.Clear();
                if (items != null)
                {
                    foreach (string item in items)
                    {
                        CheckForUpdatesComboboxItemsData.Add(item);
                    }
                }
            }
            catch (Exception exceptionObj)
            {
            }
        }

        /// <summary>
        /// Non-interactive form of the browse command. UPFFilePath is set even when the file does
        /// not exist. Extraction then is skipped, but the device list is still re-evaluated against
        /// the current extract folder. Any exception is logged.
        /// </summary>
        public void UpdateFirmwareDatawithUPFfileInfo(string path)
        {
            UPFFilePath = path;
            try
            {
                if (File.Exists(UPFFilePath))
                {
                    if (Directory.Exists(_upfExtractPath))
                    {
                        Directory.Delete(_upfExtractPath, true);
                        Directory.CreateDirectory(_upfExtractPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(_upfExtractPath);
                    }
                    using (ZipArchive archive = ZipFile.OpenRead(UPFFilePath))
                    {
                        foreach (ZipArchiveEntry zipArchive_entry in archive.Entries)
                        {
                            if (zipArchive_entry.Name.Length > 0)
                                zipArchive_entry.ExtractToFile(GetEntryExtractPath(_upfExtractPath, zipArchive_entry));
                        }
                    }
                }
                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataCollection(Firmwareupgradedata, _upfExtractPath);
            }
            catch (Exception exceptionObj)
            {
                LogManager.WriteMessage(" Error while Opening Getting Upf File " + UPFFilePath + ": " + exceptionObj.Message);
            }
        }


        /// <summary>
        /// Assigning the current value returns early. Neither path raises a notification.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                return this.canExecute;
            }
            set
            {
                if (this.canExecute == value)
                {
                    return;
                }
                this.canExecute = value;
            }
        }

        /// <summary>
        /// A trailing separator is added to the base path, so the prefix test cannot accept a
        /// sibling folder. For example, base "FW_Tool" would otherwise match "FW_Tool2".
        /// GetFullPath collapses ".." segments, so an entry such as "..\x.dll" resolves outside the
        /// base and throws. The callers catch that, log it, and stop extracting. The comparison
        /// ignores case, as Windows paths do.
        /// </summary>
        private static string GetEntryExtractPath(string extractPath, ZipArchiveEntry entry)
        {
            string basePath = Path.GetFullPath(extractPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // Example: with base C:\T\FW\, the entry "bin/a.dll" resolves to C:\T\FW\bin\a.dll and
            // passes the check.
            string destinationPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));
            if (!destinationPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Upgrade package entry lies outside the extract folder: " + entry.FullName);
            // An entry in a subfolder needs that folder first.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
            return destinationPath;
        }

        internal void UpdateStartIPandEndIP(string text, string value)
        {
            networkScanningViewModel.UpdateStartIPandEndIP(text,value);
        }

        /// <summary>
        /// First call in a pass: the dialog is shown with No as the default, the flag is set to
        /// true whatever the answer, and the answer is returned. Later calls in the same pass
        /// return true without asking.
        /// </summary>
        private bool DoestheUserWantToEditTemplateItems()
        {
            bool saveTemplateFlag = false;
            string warningText = "Saving the template will result in modification of the template applied in the device list in the upgrade Tab. Do you want to continue";
            if (!isUserSelectedToEditTemplate)
            {
                if (MessageDialog.Show("Evritor Firmware Manangement Tool", "Template - Save", warningText, MessageDialogButtonGroup.YesNo, MessageDialogResult.No, MessageDialogImage.Information) == MessageDialogResult.Yes)
                {
                    saveTemplateFlag = true;
                }
                isUserSelectedToEditTemplate = true;
            }
            else
            {
                saveTemplateFlag = true;
            }
            return saveTemplateFlag;
        }

        /// <summary>
        /// Stores whether a saved clone file may be loaded, for other code to read from
        /// userConfigSettings.
        /// </summary>
        internal void GetUserCloneFileLoadInfo(bool loadCloneFileFlag)
        {
            userConfigSettings.IsTheSavedCloneFileCanBeLoaded = loadCloneFileFlag;
        }

        /// <summary>
        /// Stores whether the saved clone file is kept, also read from userConfigSettings.
        /// </summary>
        internal void GetUserCloneFileDeleteInfo(bool retainCloneFileFlag)
        {
            userConfigSettings.RetainSavedCloneFile = retainCloneFileFlag;
        }


    }
}
