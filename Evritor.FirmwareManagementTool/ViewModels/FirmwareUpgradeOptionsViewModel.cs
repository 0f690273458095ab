/*
 * Drives a WPF firmware upgrade screen. It keeps the discovered-device list in step with
 * zero-configuration discovery events and extracts a chosen UPF archive into a working folder. It
 * turns button presses into checked and confirmed upgrade runs on a BackgroundWorker. The
 * constructor creates services and collections, wires the discovery handler, builds every command,
 * and then starts discovery and firewall setup. Discovery events, the ping-based refresh and
 * worker progress reports all change the device list under one shared lock. Template and
 * network-scan work goes to helper view models, and a boot upgrade passes through a login window
 * and a special UPF window before its worker starts.
 */
using System;
using System.Collections.Generic;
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
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.Managers;
using Evritor.FirmwareManagementTool.Model;
using Evritor.FirmwareManagementTool.ModelServices;
using Evritor.FirmwareManagementTool.ViewComponents;
using Evritor.SecurityManager;
using Evritor.UpgradeUtility;
using Microsoft.Win32;
using JaldeMex.BrandIdentity.AboutBox;
using JaldeMex.BrandIdentity.Windows;
using System.Windows.Input;
using Path = System.IO.Path;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// Both upgrade commands, the discovery handler and the device refresh all work on the same
    /// device list, Firmwareupgradedata. The public static flags belong to the type rather than to
    /// an instance, so every instance and any other code read and write the same values.
    /// </summary>
    public class FirmwareUpgradeOptionsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing value for CanExecute. Its setter returns early when the value is unchanged and
        /// raises no change notification in either case.
        /// </summary>
        private bool canExecute = true;
        /// <summary>
        /// Set through EnableDisableUpgradeInProgressFlag. While it is true, UpdateFirmwareData
        /// adds no newly discovered devices and skips suggestion refreshes on update events, and
        /// both UpgradeCommand and BootUpgradeCommand refuse to start with a warning dialog.
        /// </summary>
        public static bool UpgradeInProgress = false;
        public static bool NetworkScanningInProgress = false;
        public static bool UpdatePreviousNetworkScanningStatus = false;

        /// <summary>
        /// Path of the last UPF file chosen by browsing or by UpdateFirmwareDatawithUPFfileInfo. It
        /// stays empty until one is chosen. The boot upgrade worker reads this field directly
        /// instead of going through the property.
        /// </summary>
        private string _upfFilePath = "";
        /// <summary>
        /// Enables the Browse and BootUpgrade commands through their can-execute checks, and forms
        /// one half of IsBootUpgradeButtonEnable. The skip-firmware-update command turns it off
        /// while clone-only mode is on.
        /// </summary>
        private bool _BrowseExitButtonEnable = true;
        /// <summary>
        /// The second half of IsBootUpgradeButtonEnable. On its own it does not enable anything.
        /// </summary>
        private bool _BootUpgradeButtonEnabled = true;

        /// <summary>
        /// Raises the discovery events handled by UpdateFirmwareData. It also fills in suggested
        /// upgrade information for devices from the extracted UPF folder, and is shared with the
        /// network scanning view model built in InitializeServices.
        /// </summary>
        private DeviceDiscoveryNotificationService zeroConfDeviceInfoService;
        /// <summary>
        /// Counts shown in the shell: available, unavailable, successful and failed devices. They
        /// are recomputed at the end of every discovery event.
        /// </summary>
        private ShellNotificationData shellNotificationData;
        
        /// <summary>
        /// Holds the clone-file save folder and the clone load and retain flags set by the last two
        /// methods of the class.
        /// </summary>
        private UserConfigSettings userConfigSettings;
        private FirewallHelper firewallHelper;
        /// <summary>
        /// Created lazily the first time UpdateCloneFile sees a device switched to uploading a new
        /// configuration.
        /// </summary>
        private EvritorDeviceUpgradeCompatibility m_firmwareCompatibility;
        /// <summary>
        /// Kept as a field so that GetSpecialUpgradeUpfFile, raised from inside the login window,
        /// can close the same window.
        /// </summary>
        private LoginView loginView;

        /// <summary>
        /// The setter runs before UpdateFirmwareDatawithUPFfileInfo tries the extraction. The path
        /// is therefore stored even when extraction fails, and the browse error dialog can show it.
        /// </summary>
        public string UPFFilePath 
        { 
            get => _upfFilePath;
            set 
            {
                _upfFilePath = value;
                Notify("UPFFilePath");
            }
        }
        /// <summary>
        /// Data used to display on the 
        /// Shell View 
        /// </summary>
        public ShellNotificationData ShellNotify
        {
            // Returns the instance created in InitializeServices. There is no setter, so the view
            // keeps one object for its whole life and only that object's own members change.
            get { return shellNotificationData; }
        }	

        /// <summary>
        /// Custom server for user pref. 
        /// </summary>
        public UserConfigSettings UserSettings
        {
            get { return userConfigSettings; }
            set
            {
                // Replacing the settings object notifies the view. Code that changes members of
                // the existing object goes through the object itself.
                userConfigSettings = value;
                Notify("UserSettings");
            }
        }
        

        public FirmwareUpgradeData firmwareData { get; set; }
        private NetworkScanInfo _networkScanInfo;
        private BootUpgradeSpecialUpfFileViewModel bootUpgradeSpecialUpfFileViewModel;
        private BootUpgradeSpecialUpfFileView bootUpgradeSpecialUpfFileView;

        /// <summary>
        /// Created fresh by each UpdateDeviceStatusInformation call and cancelled by
        /// CancelDeviceStatusRefresh. It stays null until the first refresh.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Receives the shared template collection and the current template object at construction.
        /// Most template methods and commands below forward to it.
        /// </summary>
        private TemplateInfoViewModel templateInfoViewModel;
        /// <summary>
        /// Built with the scan info, the discovery service and this view model, so the scan can
        /// reach back into this class.
        /// </summary>
        private NetworkScanningViewModel networkScanningViewModel;
        private FirmwareTemplateInfo firmwareTemplateInfo;
        /// <summary>
        /// Tri-state value of the select-all checkbox: true when every device is selected, false
        /// when none is, and null for a mixed selection, as worked out by
        /// EnableDisableCheckboxTriState.
        /// </summary>
        private bool? _isSelectUnSelectAllChecked;
        private int _selectedIndexComboboxCheckForUpdateItem = 0;
        private int _refreshCommandDeviceUpdateStatusProgressValue = 0;

        /// <summary>
        /// Calculate the upgrade success count.
        /// </summary>
        public int upgradeSuccessCount = 0;

        /// <summary>
        /// Calculate the upgrade failure count.
        /// </summary>
        public int upgradeFailedCount = 0;

        /// <summary>
        /// Store the log file path
        /// </summary>
        private string _logFilePath = "";


        /// <summary>
        /// User either Load previous clone configurations or create new clone configurations
        /// </summary>
        private string _cloneFile = string.Empty;

        /// <summary>
        /// UPF file extract path
        /// </summary>
        public string _upfExtractPath = string.Empty;

        private string _cloneFilePath = string.Empty;
        private string _selectedComboboxTemplateItem = string.Empty;
        private string _selectedComboboxCheckForUpdateItem = string.Empty;
        private string _refreshCommandDeviceUpdateStatusInfo = string.Empty;

        /// <summary>
        /// Remembers whether the save confirmation has already been shown during the current
        /// SaveTemplateInfo pass. A true value suppresses the prompt for the remaining matching
        /// devices.
        /// </summary>
        private bool isUserSelectedToEditTemplate = false;

        /// <summary>
        /// The worker of the most recent upgrade start. Every start replaces it, and it is passed
        /// to PerformUpgrades so that the running upgrade can report progress through
        /// Worker_ProgressChanged.
        /// </summary>
        private BackgroundWorker worker = null;

        /// <summary>
        /// One lock guards the device list for the discovery handler, the ping refresh task and the
        /// progress handler, so that no two of them change or enumerate the list at the same
        /// moment.
        /// </summary>
        object _upgradeCollectionsLock = new object();

        public FirmwareTemplateInfo TemplateInfo
        {
            get { return firmwareTemplateInfo; }
            set
            {
                firmwareTemplateInfo = value;
                Notify("TemplateInfo");
            }
        }

        /// <summary>
        /// A null value is ignored, so once InitializeServices has run, bindings never see this
        /// property go back to null.
        /// </summary>
        public NetworkScanInfo NetworkScanInfo
        {
            get { return _networkScanInfo; }
            set
            {
                if (value != null)
                {
                    _networkScanInfo = value;
                    Notify("NetworkScanInfo");
                }
            }
        }

        public string SelectedComboboxTemplateItem
        {
            get => _selectedComboboxTemplateItem;
            set
            {
                _selectedComboboxTemplateItem = value; Notify("SelectedComboboxTemplateItem");
            }
        }

        public int SelectedIndexComboboxCheckForUpdateItem
        {
            get => _selectedIndexComboboxCheckForUpdateItem;
            set
            {
                _selectedIndexComboboxCheckForUpdateItem = value; Notify("SelectedIndexComboboxCheckForUpdateItem");
            }
        }
        public string SelectedComboboxCheckForUpdateItem
        {
            get => _selectedComboboxCheckForUpdateItem;
            set
            {
                _selectedComboboxCheckForUpdateItem = value; Notify("SelectedComboboxCheckForUpdateItem");
            }
        }

        /// <summary>
        /// Text and percentage shown in the refresh progress window. UpdateDeviceStatusInformation
        /// writes the text from the UI thread and the percentage from its background task.
        /// </summary>
        public string RefreshCommandDeviceUpdateStatusInfo
        {
            get => _refreshCommandDeviceUpdateStatusInfo;
            set
            {
                _refreshCommandDeviceUpdateStatusInfo = value; Notify("RefreshCommandDeviceUpdateStatusInfo");
            }
        }

        public int RefreshCommandDeviceUpdateStatusProgressValue
        {
            get => _refreshCommandDeviceUpdateStatusProgressValue;
            set
            {
                _refreshCommandDeviceUpdateStatusProgressValue = value; Notify("RefreshCommandDeviceUpdateStatusProgressValue");
            }
        }

		/// <summary>
		/// Every command below is assigned once in ButtonCommandAction, which the constructor
		/// calls. Until then they are null.
		/// </summary>
		public ICommand BrowseCommand { get; set; }

        public ICommand BrowseCloneFileSaveCommand { get; set; }
       
        public ICommand EnableDisableCheckboxTriState { get; set; }

        public ICommand UpgradeCommand { get; set; }

        public ICommand CheckForUpdatesCommand { get; set; }
        
        public ICommand ReportGenerationCommand { get; set; }

        public ICommand HelpCommand { get; set; }
        
        public ICommand BootUpgradeCommand { get; set; }

        public ICommand SelectUnSelectAllCommand { get; set; }
        /// <summary>
        /// Open log file on the notepad.
        /// </summary>
        public ICommand OpenLogFileCommand { get; set; }
        /// <summary>
        /// Clone File commands to load saved clone files.
        /// </summary>
        public ICommand BrowseCloneFileCommand { get; set; }
        public ICommand TemplateInfoAddCommand { get; set; }
        public ICommand ApplyTemplatesCommand { get; set; }
        /// <summary>
		/// Skip Firmware Update and Load Clone File
		/// </summary>
		public ICommand SkipFirmwareUpdateAndLoadCloneFileCommand { get; set; }
        /// <summary>
        /// Apply Scan command
        /// </summary>
        public ICommand ApplyScanCommand { get; set; }
        /// <summary>
        /// Apply Stop command
        /// </summary>
        public ICommand ApplyStopCommand { get; set; }
        /// <summary>
        /// Command for displaying EPack AboutBox.
        /// </summary>
        private ICommand _AboutBoxCommand;
        private ICommand _CloneFileCommand;
        /// <summary>
        /// Unlike the plain auto-properties above, assigning this command raises a change
        /// notification for the view.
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

        /// <summary>
        /// Device List refresh -status command
        /// </summary>
        public ICommand DeviceListRefreshCommand { get; set; }
        
        public ICommand CloneFileCommand
        {
            set 
            { 
                _CloneFileCommand = value;
            }
            get { return _CloneFileCommand; }
        }

        public bool? SelectUnselectAllIsChecked
        {
            get { return _isSelectUnSelectAllChecked; }
            set
            {
                _isSelectUnSelectAllChecked = value; Notify("SelectUnselectAllIsChecked");
            }
        }

        /// <summary>
        /// Sets the static flag for every instance at once. Upgrade code is passed this view model,
        /// which gives it a way to raise or clear the flag around a run.
        /// </summary>
        public void EnableDisableUpgradeInProgressFlag(bool flag)
        {
            UpgradeInProgress = flag;
        }
        
        /// <summary>
        /// Besides the browse button, this value controls the can-execute of BrowseCommand and
        /// BootUpgradeCommand, and the getter of IsBootUpgradeButtonEnable.
        /// </summary>
        public bool IsBrowseExitButtonEnable
        {
            get { return _BrowseExitButtonEnable; }
            set { _BrowseExitButtonEnable = value; Notify("IsBrowseExitButtonEnable"); }
        }

        public bool IsBootUpgradeButtonEnable 
        { 
            // True only when both flags are true. For example, setting this property to true while
            // browsing is disabled still reads back false.
            get { return (_BrowseExitButtonEnable && _BootUpgradeButtonEnabled); }
            set 
            {
            _BootUpgradeButtonEnabled = value; Notify("IsBootUpgradeButtonEnable"); 
            }
        }

        private bool _isUpgradeExitButtonEnableForLoadCloneFile = true;

        /// <summary>
        /// Gates UpgradeCommand and DeviceListRefreshCommand through their can-execute checks.
        /// UpdateDeviceStatusInformation also checks it before starting a refresh.
        /// </summary>
        public bool IsUpgradeExitButtonEnableForLoadCloneFile 
        { 
            get { return _isUpgradeExitButtonEnableForLoadCloneFile; }
            set { _isUpgradeExitButtonEnableForLoadCloneFile = value; Notify("IsUpgradeExitButtonEnableForLoadCloneFile"); }
        }

		private bool _skipFirmwareUpdateAndLoadCloneFile = false;
		
		/// <summary>
		/// Skip Firmware Update and Load Clone File
		/// </summary>
		public bool SkipFirmwareUpdateAndLoadCloneFile 
		{ 
			get { return _skipFirmwareUpdateAndLoadCloneFile; } 
			set 
			{ 
				_skipFirmwareUpdateAndLoadCloneFile = value; 
				Notify("SkipFirmwareUpdateAndLoadCloneFile");
			}
		}

		/// <summary>
		/// Any exception from the steps below is logged here and not rethrown, so construction
		/// always completes.
		/// </summary>
		public FirmwareUpgradeOptionsViewModel()
        {
            try
            {
                InitializeServices();
                // The handler is attached before the service starts, so early discovery events are
                // not missed. Any exception is written to the log, and leaves a partly set up view
                // model.
                zeroConfDeviceInfoService.DeviceDiscoveryInfoUpdateEvent += UpdateFirmwareData;
                ButtonCommandAction();
                zeroConfDeviceInfoService.StartZeroConfigService();
                // Firewall rules are handled last. If discovery fails to start, the exception
                // skips this step as well.
                CheckFirwallSettingsAndAddExceptions();
            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog("FirmwareUpgradeOptionsViewModel.cs", "FirmwareUpgradeOptionsViewModel", e);
            }
        }
               
        /// <summary>
        /// Get the diagnosis info for specific device
        /// </summary>
        /// <param name="firmwareDiagdata"></param>
        internal async Task GetDiagnosticInfo(FirmwareUpgradeData firmwareDiagdata)
        {
            try
            {
                // A call for a device whose diagnostics are already running returns at once and
                // changes nothing. The flag itself is raised inside the task.
                if (!firmwareDiagdata.DiagnosticsInProgress)
                {
                    await Task.Run(() =>
                    {
                        firmwareDiagdata.DiagnosticsInProgress = true;
                        // A new DiagnosticInfo replaces the previous result, so the view never
                        // mixes values from two runs.
                        firmwareDiagdata.DiagnosticInfo = new DiagnosticInfo();

                        DeviceStatus deviceStatus = null;
                        var httpManager = new Evritor.CommonServices.HttpManager();
                        SyderelOPCService syderelOPCService = new SyderelOPCService();

                        // Progress text and value are written through the dispatcher so that they
                        // change on the UI thread, while the HTTP and OPC calls between them block
                        // only the pool thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Fetching Device Status.Please wait...";
                            firmwareDiagdata.DiagnosticInfo.Progress = 25;
                        });
                        // First attempt: the device may already answer without any change to its
                        // services.
                        deviceStatus = httpManager.GetDeviceStatus(firmwareDiagdata.DeviceInfo.IP);

                        // Even when the first read works, the HTTP server is switched off right
                        // after it. Each attempt below does the same after its own successful
                        // read.
                        if (deviceStatus != null)
                        {
                            //Disable device http Server
                            syderelOPCService.EnableHTTPServer(firmwareDiagdata, false);
                        }
                        else
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Trying to enable device service.  Please wait...";
                                firmwareDiagdata.DiagnosticInfo.Progress = 30;
                            });

                            //Enable http server
                            syderelOPCService.EnableHTTPServer(firmwareDiagdata, true);
                            
                            //Try to get status again
                            deviceStatus = httpManager.GetDeviceStatus(firmwareDiagdata.DeviceInfo.IP);

                            // After the second attempt, a successful read again ends with the
                            // device HTTP server switched off.
                            if (deviceStatus != null)
                            {
                                //Disable device http Server
                                syderelOPCService.EnableHTTPServer(firmwareDiagdata, false);
                            }
                        
                            //If there is still no valid response, then try to load the rack and set the http server ON
                            if (deviceStatus == null)
                            {
                                // Without a comms config password the OPC route is not tried. The
                                // run ends at 100 percent with a reason and clears the flag, which
                                // later selects the final branch.
                                if(!firmwareDiagdata.DeviceInfo.bPWSet)
                                {
                                    firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Unavailable - Comms Config Password Not Set";
                                    firmwareDiagdata.DiagnosticInfo.Progress = 100;
                                    firmwareDiagdata.DiagnosticsInProgress = false;
                                }
                                else if(firmwareDiagdata.PassCode.Length < 1)
                                {
                                    // A password is set but the passcode is empty, so the OPC
                                    // route is again skipped. The reason text is taken from the
                                    // device info.
                                    firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Unavailable - " + firmwareDiagdata.DeviceInfo.DisplayPasswordPasscodeText;
                                    firmwareDiagdata.DiagnosticInfo.Progress = 100;
                                    firmwareDiagdata.DiagnosticsInProgress = false;
                                }
                                else
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Trying to enable device service again.  Please wait...";
                                        firmwareDiagdata.DiagnosticInfo.Progress = 50;
                                    });
                                    // Third attempt. After it, the device is unloaded and the OPC
                                    // server is unloaded whether or not the status read worked, so
                                    // this route leaves nothing loaded behind.
                                    syderelOPCService.LoadOPCServerAndEnableHTTPservice(firmwareDiagdata);

                                    //Try to get status for the third time
                                    deviceStatus = httpManager.GetDeviceStatus(firmwareDiagdata.DeviceInfo.IP);

                                    if (deviceStatus != null)
                                    {
                                        //Disable device http server regardless
                                        syderelOPCService.EnableHTTPServer(firmwareDiagdata, false);
                                    }

                                    //UnLoad device from the network
                                    syderelOPCService.AutomaticallyUnloadDevice(firmwareDiagdata);

                                    //UnLoad OPC Core Server
                                    syderelOPCService.UnLoadOPCServer();
                                }
                            }
                        }

                        /*All the above scenarios were tried for enabling device http service.  if still failed to get response from the device
                          then quit the process.*/
                        if (deviceStatus != null)
                        {
                            // Each of the four version strings is graded the same way: "bad"
                            // anywhere in the text gives "bad", and anything else gives "OK". For
                            // example "2.10 bad" grades as bad. string.Contains is ordinal, so
                            // "BAD" grades as OK.
                            firmwareDiagdata.DiagnosticInfo.BootVersion = deviceStatus.version.boot;
                            if (deviceStatus.version.boot.Contains("bad"))
                            {
                                firmwareDiagdata.DiagnosticInfo.BootStatus = "bad";
                            }
                            else
                            {
                                firmwareDiagdata.DiagnosticInfo.BootStatus = "OK";
                            }

                            firmwareDiagdata.DiagnosticInfo.FirmwareVersion = deviceStatus.version.firmware;
                            if (deviceStatus.version.firmware.Contains("bad"))
                            {
                                firmwareDiagdata.DiagnosticInfo.FirmwareStatus = "bad";
                            }
                            else
                            {
                                firmwareDiagdata.DiagnosticInfo.FirmwareStatus = "OK";
                            }

                            firmwareDiagdata.DiagnosticInfo.DeviceVersion = deviceStatus.version.device;
                            if (deviceStatus.version.device.Contains("bad"))
                            {
                                firmwareDiagdata.DiagnosticInfo.DeviceStatus = "bad";
                            }
                            else
                            {
                                firmwareDiagdata.DiagnosticInfo.DeviceStatus = "OK";
                            }

                            firmwareDiagdata.DiagnosticInfo.HardwareVersion = deviceStatus.version.HWversion;
                            if (deviceStatus.version.HWversion.Contains("bad"))
                            {
                                firmwareDiagdata.DiagnosticInfo.HardwareStatus = "bad";
                            }
                            else
                            {
                                firmwareDiagdata.DiagnosticInfo.HardwareStatus = "OK";
                            }

                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Success in getting Device Status";
                                firmwareDiagdata.DiagnosticInfo.Progress = 100;
                            });
                        }
                        // The password and passcode branches above have already said why and ended
                        // the run.
                        else if (firmwareDiagdata.DiagnosticsInProgress)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                firmwareDiagdata.DiagnosticInfo.ProgressInfo = "Failed to get Device Status.Check Network connection.  Check password and device not already loaded into iTools";
                                firmwareDiagdata.DiagnosticInfo.Progress = 100;
                            });
                        }
                        // Reached on every path through the task, including the success path, so
                        // the same device can be queried again later.
                        firmwareDiagdata.DiagnosticsInProgress = false;
                    });
                }
            }
            catch (Exception)
            {
                // An exception thrown inside the task comes back through the await and ends up
                // here, and the device can be queried again.
                LogManager.WriteMessage("Error while getting diagnostic information");
                firmwareDiagdata.DiagnosticsInProgress = false;
            }
        }
        /// <summary>
        /// The internal methods from here to EnableTemplateAddButtom forward to the template view
        /// model. They throw a NullReferenceException if InitializeServices failed before creating
        /// it.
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
        /// Save the template file.
        /// Update the firmware data device list with the associate template information.
        /// </summary>
        internal void SaveTemplateInfo()
        {
            if (templateInfoViewModel.SaveTemplateInfo() == true)
            {
                // Cleared at the start of each successful save, so every save asks afresh before
                // touching the device list.
                isUserSelectedToEditTemplate = false;
                foreach (FirmwareUpgradeData firmwareData in Firmwareupgradedata)
                {
                    if (firmwareData.TemplateName == SelectedComboboxTemplateItem)
                    {
                        // if the users edits the template it will check with the user 
                        // whether to save the template.
                        if (!DoestheUserWantToEditTemplateItems())
                        {
                            return;
                        }
                        isUserSelectedToEditTemplate = true;
                        templateInfoViewModel.ApplyTemplateToSelectedDevices(SelectedComboboxTemplateItem, Firmwareupgradedata);
                    }
                }
            }
        }
              
        /// <summary>
        /// Select/Unselect all upgrade options.
        /// </summary>
        /// <param name="selectUnselectAllIsChecked"></param>
        internal void SelectUnSelectAllUpgradeOptions(bool selectUnselectAllIsChecked)
        {
            if (selectUnselectAllIsChecked == true)
            {
                foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                {
                    item.SelectForUpgrade = true;
                }
            }

            if (selectUnselectAllIsChecked == false)
            {
                foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                {
                    item.SelectForUpgrade = false;
                }
            }
        }
        internal void SelectUnSelectUpgradeOptionsCheckBox(bool flag)
        {
        }
               
        /// <summary>
        /// Add new firmware template for the user.
        /// </summary>
        internal void AddTemplateInfo()
        {
            templateInfoViewModel.AddTemplateInfo();
        }

        /// <summary>
        /// Remove the firmware template that is associated with upgradable firmware data.
        /// </summary>
        /// <param name="firmwareTemplateInfoSelected"></param>
        internal void TemplateInfoRemove(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            // The device list is passed along with the template so the template view model can
            // reach the devices when the template is removed.
            templateInfoViewModel.RemoveTemplateInfo(firmwareTemplateInfoSelected, Firmwareupgradedata);
           
        }

        /// <summary>
        /// Edit the template item.
        /// </summary>
        /// <param name="firmwareTemplateInfoSelected"></param>
        internal void TemplateInfoEdit(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            templateInfoViewModel.EditTemplateInfo(firmwareTemplateInfoSelected);
        }

        internal void EnableTemplateAddButtom(bool enableAddButton)
        {
            templateInfoViewModel.EnableTemplateAddButtom(enableAddButton);
        }

        /// <summary>
        /// Returns the template names in collection order. The position of each name comes from
        /// IndexOf, which finds the first occurrence, so if the same template object sits in the
        /// collection twice, the later slot stays null. For example, [A, B, A] gives ["A", "B",
        /// null]. An empty collection gives an empty array.
        /// </summary>
        internal string[] GetTemplateNames()
        {
            string[] TemplateNames = new string[FirmwareTemplateData.Count];
            foreach (FirmwareTemplateInfo item in FirmwareTemplateData)
            {
                int indexnumber = FirmwareTemplateData.IndexOf(item);
                TemplateNames[indexnumber] = item.TemplateName;
            }
            return TemplateNames;
        }

        /// <summary>
        /// Does nothing beyond a log line when no firewall is installed. When a firewall is
        /// installed but disabled, it adds nothing and logs nothing. Inbound UDP and TCP rules are
        /// added only when the firewall is enabled and the application is authorised to add rules.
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

                if(firewallHelper.AppAuthorizationsAllowed)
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

        // Configure Notificationservice and start zero config service
        private void InitializeServices()
        {
            try
            {
                // The assembly version string only feeds the start-up banner written to the log.
                string VersionName = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                _logFilePath = LogManager.CreateTraceListner();
                LogManager.StartLogging();
                LogManager.WriteMessage("IxteLix  Version  V" + VersionName + "- Logging Started .....");

                // The folder is derived here once and reused by every later extraction, suggestion
                // and upgrade call.
                _upfExtractPath = EFMTPaths.GetEFMTWorkingFolder(@"Evritor\IxteLix\upf_firmware_extract");

                zeroConfDeviceInfoService = new DeviceDiscoveryNotificationService();
                Firmwareupgradedata = new ObservableCollection<FirmwareUpgradeData>();
                shellNotificationData = new ShellNotificationData();
                userConfigSettings = new UserConfigSettings();
                firewallHelper = new FirewallHelper();
                firmwareTemplateInfo = new FirmwareTemplateInfo();
                FirmwareTemplateData = new ObservableCollection<FirmwareTemplateInfo>();
                // The template view model is given the same template object and collection this
                // class exposes, so both work on one set of templates.
                templateInfoViewModel = new TemplateInfoViewModel(firmwareTemplateInfo, FirmwareTemplateData);
                _networkScanInfo = new NetworkScanInfo();
                networkScanningViewModel = new NetworkScanningViewModel(_networkScanInfo, zeroConfDeviceInfoService, this);
                CheckForUpdatesComboboxItemsData = new ObservableCollection<string>();
                // The collection was created a few lines above, so this clear leaves it empty, as
                // it already is.
                Firmwareupgradedata.Clear();
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Could not start Zero Config Service and Syderel OPC Server.Please check iTools installation");
            }
        }

        /// <summary>
        /// Notify event from the service.
        /// </summary>
        public void UpdateFirmwareData(FirmwareUpgradeData newitem, ZeroConfigDevDisCoveryStatus status)
        {
            try
            {
                // The lock covers both the merge and the recount, so a refresh pass or a progress
                // report never sees the list half updated.
                lock (_upgradeCollectionsLock)
                {
                    // possible status: will come like this
                    // status = add; Firmware is online and passive.
                    if (status == ZeroConfigDevDisCoveryStatus.Add)
                    {
                        // add the item to the datacollection.
                        bool addingFirmwareData = true;
                        // The scan stops at the first matching device. Non-matching entries met
                        // before it get the failure-recovery treatment in the else branch.
                        foreach (var item in Firmwareupgradedata)
                        {
                            // if the device is equal with existing device info data then update the device info
                            if (item.DeviceInfo.IsEqual(newitem.DeviceInfo))
                            {
                                //Update the 'Status of the device ' only if the Upgrade is not in progress
                                if (!((item.Status).Contains("Upgrade")))
                                {
                                    // A status that contains "Upgrade" is left alone while an
                                    // upgrade runs. Devices that came from network scanning also
                                    // keep their status, because only discovery-added devices are
                                    // reset to Available here.
                                    if (!item.IsTheDeviceAddedbyNetworkScanning) 
                                    { 
                                        item.Status = "Available";
                                    }
                                }

                                // The stored serial number is saved before DeviceInfo is replaced
                                // by the event's copy, then written back when it was not empty. An
                                // entry that already had a serial keeps it even when the new
                                // record has none.
                                String serialNo = item.DeviceInfo.SerialNumber;

                                item.DeviceInfo = newitem.DeviceInfo;

                                //Serial Number should be retained through the Bonjour records.
                                if (!string.IsNullOrEmpty(serialNo))
                                {
                                    item.DeviceInfo.SerialNumber = serialNo;
                                }

                                item.DeviceTypeID = newitem.DeviceTypeID;
                                item.DeviceTypeForUpgradePlugin = newitem.DeviceTypeForUpgradePlugin;
                                item.BonjourService = newitem.BonjourService;
                                addingFirmwareData = false;
                                break;
                            }
                            else
                            {
                                // edge case.. where the uploader thinks device is upgrade unsuccessful
                                // and its still available on the network.
                                // In this case using device info will not work
                                if (item.Status.Contains("upgrade unsuccessful"))
                                {
                                    if (File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                                    {
                                        bool willRequireFirmwareUpgrade = false;
                                        bool willRequireBootUpgrade = false;

                                        zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath, ref willRequireFirmwareUpgrade, ref willRequireBootUpgrade);
                                    }
                                }
                            }
                        }
                        // again update with suggested status if it is not available on the network
                        if (addingFirmwareData && !UpgradeInProgress)
                        {
                            // An empty status becomes Available. A status already set by the
                            // discovery service is kept as it is.
                            if (newitem.Status == "")
                            {
                                newitem.Status = "Available";
                            }
                            Firmwareupgradedata.Add(newitem);
                            // Suggested upgrade information is filled in only when a UPF file
                            // exists and the device type is known. Without a UPF file, a new
                            // device shows only its status.
                            if (File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                            {
                                bool willRequireFirmwareUpgrade = false;
                                bool willRequireBootUpgrade = false;

                                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(newitem, _upfExtractPath, ref willRequireFirmwareUpgrade, ref willRequireBootUpgrade);
                            }
                        }
                    }
                    else if (status == ZeroConfigDevDisCoveryStatus.Update)
                    {
                        // when the item is available
                        // this will update the device information for device which is again appear
                        // find the item and again update with status
                        foreach (var item in Firmwareupgradedata)
                        {
                            // Update events do not add devices. An event for an unknown device
                            // changes nothing in the list, apart from the suggestion refreshes
                            // done in the else branch for the entries it passes.
                            if (item.DeviceInfo.IsEqual(newitem.DeviceInfo))
                            {
                                // if device info is updated
                                if (item.Status.Contains("Unavailable"))
                                {
                                    item.Status = "Available";
                                }

                                String serialNo = item.DeviceInfo.SerialNumber;

                                item.DeviceInfo = newitem.DeviceInfo;

                                //Serial Number should be retained through the Bonjour records.
                                if (!string.IsNullOrEmpty(serialNo))
                                {
                                    item.DeviceInfo.SerialNumber = serialNo;
                                }

                                item.DeviceTypeID = newitem.DeviceTypeID;
                                item.DeviceTypeForUpgradePlugin = newitem.DeviceTypeForUpgradePlugin;
                                item.BonjourService = newitem.BonjourService;

                                break;
                            }
                            else
                            {
                                // Each non-matching entry that comes before the match gets its
                                // suggested upgrade recomputed, but only when no upgrade is
                                // running.
                                if (!UpgradeInProgress)
                                {
                                    // when a plc match is found again need to update the suggested info
                                    if (File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                                    {
                                        bool willRequireFirmwareUpgrade = false;
                                        bool willRequireBootUpgrade = false;

                                        zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath, ref willRequireFirmwareUpgrade, ref willRequireBootUpgrade);
                                    }
                                }

                                // edge case.. where the uploader thinks device is upgrade unsuccessful
                                // and its still available on the network.
                                // In this case using device info will not work
                                if (item.Status.Contains("upgrade unsuccessful"))
                                {
                                    if (File.Exists(UPFFilePath) && newitem.DeviceInfo.Type != "")
                                    {
                                        bool willRequireFirmwareUpgrade = false;
                                        bool willRequireBootUpgrade = false;

                                        zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath, ref willRequireFirmwareUpgrade, ref willRequireBootUpgrade);
                                    }
                                }
                            }
                        }
                    }
                    else if (status == ZeroConfigDevDisCoveryStatus.Delete)
                    {
                        // there is a known issue : "status" will not represent the
                        // passive mode . we need to use the datacollection which is 
                        // availabe from the service.

                        foreach (var item in Firmwareupgradedata)
                        {
                            if (item.DeviceInfo.IsEqual(newitem.DeviceInfo))
                            {
                                // The check is case-sensitive, so "Unavailable" does not contain
                                // "Available". Only an entry whose status holds the text
                                // "Available" is marked Unavailable. An entry that is already
                                // Unavailable, or shows upgrade progress, is left as it is.
                                if(!item.Status.Contains("Available"))
                                {
                                    break;
                                }
                                // if the device is found update the status
                                item.Status = "Unavailable";
                                break;
                            }
                        }

                    }

                    // Each entry is counted once, and the first test that matches decides the
                    // bucket: success, then failure, then unavailable. A device that finished an
                    // upgrade is never counted as unavailable, even when its status says so.
                    int unavailableDevices = 0;
                    upgradeSuccessCount = 0;
                    upgradeFailedCount = 0;

                    foreach (var item in Firmwareupgradedata)
                    {
                        if (item.ProgressInfo.Contains("upgrade successful") ||
                            item.ProgressInfo.Contains("Firmware upgrade successful") ||
                            item.ProgressInfo.Contains("Boot upgrade successful") ||
                            item.ProgressInfo.Contains("Loading of clone file is completed"))
                        {
                            upgradeSuccessCount++;
                        }
                        else if (item.ProgressInfo.Contains("upgrade unsuccessful") ||
                            item.ProgressInfo.Contains("Upgrade unsuccessful") ||
                            item.ProgressInfo.Contains("Firmware upgrade unsuccessful") ||
                            item.ProgressInfo.Contains("Boot upgrade unsuccessful"))
                        {
                            upgradeFailedCount++;
                        }
                        else if (item.Status.Contains("Unavailable"))
                        {
                            unavailableDevices++;
                        }
                    }

                    // Available is the list size minus the unavailable count. For example, with 5
                    // entries, 1 successful, 1 failed and 2 plain Unavailable, the shell shows 3
                    // available, 2 unavailable, 1 success and 1 failure.
                    shellNotificationData.DevicesAvailable = Firmwareupgradedata.Count - unavailableDevices;
                    shellNotificationData.DevicesUnavailable = unavailableDevices;
                    shellNotificationData.SuccessfulUpgrade = upgradeSuccessCount;
                    shellNotificationData.FailedUpgrade = upgradeFailedCount;
                }

            }
            catch (Exception e1)
            {
                LogManager.WriteExceptionLog(e1.Message);
            }
        }

        //Update the suggested upgrade information if upgrade fails.
        public void UpdateUpgradeSuggestedStatusWhenUpgradeFailed(FirmwareUpgradeData item)
        {
            try
            {
                if (File.Exists(UPFFilePath) && item.DeviceInfo.Type != "")
                {
                    bool willRequireFirmwareUpgrade = false;
                    bool willRequireBootUpgrade = false;

                    zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(item, _upfExtractPath, ref willRequireFirmwareUpgrade, ref willRequireBootUpgrade);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Signals the token of the most recent refresh. The loop notices it only after its next
        /// failed ping. Calling this before any refresh has been started throws, because the token
        /// source is still null.
        /// </summary>
        public void CancelDeviceStatusRefresh()
        {
            _cancellationTokenSource.Cancel();
        }
        /// <summary>
        /// Update device status information.
        /// </summary>
        public void UpdateDeviceStatusInformation()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken _cancellationToken = _cancellationTokenSource.Token;

            RefreshButtonProgressbarView refreshButtonProgressbarView = null;
            
            try
            {
                //Check if there are any devices found to refresh
                if (Firmwareupgradedata.Count > 0 && IsUpgradeExitButtonEnableForLoadCloneFile)
                {
                    refreshButtonProgressbarView = new RefreshButtonProgressbarView(this);
                    refreshButtonProgressbarView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    refreshButtonProgressbarView.Show();
                    
                    Task.Run(() =>
                    {
                        // The collection lock is held for the whole pass, except while the UI thread
                        // runs a removal. Discovery events and progress reports that take the same
                        // lock on the UI thread wait until then.
                        lock (_upgradeCollectionsLock)
                        {
                            // The total is taken once at the start. Later percentages are measured
                            // against it even after devices have been removed.
                            int totalNumberOfDevices = Firmwareupgradedata.Count;
                            int deviceUpdateinui = 1;

                            for (int index = 0; index < Firmwareupgradedata.Count; index++)
                            {
                                bool isReplyReceived = false;

                                using (Ping pingSender = new Ping())
                                {
                                    isReplyReceived = false;
                                    String IPaddress = Firmwareupgradedata[index].DeviceInfo.IP;
                                    IPAddress iPAddress = IPAddress.Parse(IPaddress);

                                    int timeout = 300;
                                    try
                                    {
                                        // Any exception from Ping.Send counts the same as a
                                        // timeout or an unsuccessful reply: the device is treated
                                        // as unreachable.
                                        PingReply reply = pingSender.Send(IPaddress, timeout);

                                        if (reply.Status == IPStatus.Success)
                                        {
                                            isReplyReceived = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        isReplyReceived = false;
                                    }

                                    if (!isReplyReceived) //Not even a single reply is received from the device.
                                    {
                                        bool removed = false;
                                        FirmwareUpgradeData currentdata = Firmwareupgradedata.ElementAt(index);
                                        // The lock is released before Dispatcher.Invoke. Invoke
                                        // blocks until the UI thread runs the delegate, and a
                                        // UI-thread handler already waiting on the lock would
                                        // never get to run it, so keeping the lock would deadlock.
                                        // The finally block takes the lock back even if the
                                        // delegate throws.
                                        Monitor.Exit(_upgradeCollectionsLock);
                                        try
                                        {
                                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                // Devices added by network scanning are removed
                                                // whenever they fail to answer. Other devices are
                                                // removed only when their status is not exactly
                                                // "Available". For example, a discovery-added device
                                                // showing Unavailable is removed, and one showing
                                                // Available stays.
                                                if ((currentdata.Status != "Available") 
                                                        || (currentdata.IsTheDeviceAddedbyNetworkScanning))
                                                {
                                                    Firmwareupgradedata.Remove(currentdata);
                                                    removed = true;
                                                }

                                                RefreshCommandDeviceUpdateStatusInfo = "Updating device " + deviceUpdateinui.ToString() + " of " + totalNumberOfDevices.ToString();
                                            });
                                        }
                                        finally
                                        {
                                            Monitor.Enter(_upgradeCollectionsLock);
                                        }
                                       
                                        // Math.Round rounds halves to even. With 8 devices, the
                                        // first failed ping shows 12 percent, because 12.5 rounds
                                        // to 12, and the third shows 38 percent, because 37.5
                                        // rounds to 38.
                                        int percentComplete = (int)Math.Round((double)(100 * deviceUpdateinui) / totalNumberOfDevices);
                                        RefreshCommandDeviceUpdateStatusProgressValue = percentComplete;

                                        // After a removal the index steps back, so that the device
                                        // that moved into this slot is pinged next; a kept device
                                        // is not pinged again. Cancellation is checked only here,
                                        // after a failed ping, and the window below is still
                                        // closed after the break.
                                        if (removed)
                                        {
                                            index--;
                                        }
                                        if (_cancellationToken.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        // The counter only grows on failed pings. The loop
                                        // therefore stops early only when every device counted at
                                        // the start has failed. Otherwise it ends when the index
                                        // passes the end of the list.
                                        if (deviceUpdateinui == totalNumberOfDevices)
                                        {
                                            break;
                                        }

                                        deviceUpdateinui++;
                                    }
                                }

                            }
                            // InvokeAsync queues the close without waiting, so the background task
                            // can finish while the UI thread is still busy.
                            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                refreshButtonProgressbarView.Close();
                            });
                        }
                    }, _cancellationToken);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Forwards to a new OPC service object on every call. Leaving the third argument empty
        /// passes an empty password string.
        /// </summary>
        public bool LaunchiDevPWSetup(String IPAddressOfDeviceWithMissingCommsConfigPassword, String MODBUSSlaveAddressOfDeviceWithMissingCommsConfigPassword, String SetThisNewCommsConfigPasswordAndExit = "")
        {
            SyderelOPCService syderelOPCService = new SyderelOPCService();
            return syderelOPCService.LaunchiDevPWSetup(IPAddressOfDeviceWithMissingCommsConfigPassword, MODBUSSlaveAddressOfDeviceWithMissingCommsConfigPassword, SetThisNewCommsConfigPasswordAndExit);
        }

        /// <summary>
        /// This forwarder and the next two only ask the device info. UpgradeCommand and
        /// BootUpgradeCommand use them to decide which warnings to show.
        /// </summary>
        public bool DoesDeviceRequirePROFINETNetworkWarning(FirmwareUpgradeData AnItem)
        {

            return AnItem.DeviceInfo.DoesDeviceRequirePROFINETNetworkWarning();
            
        }
        public bool IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress(FirmwareUpgradeData AnItem)
        {
            return AnItem.DeviceInfo.IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress();
                       
        }
        public bool DoesDeviceRequireDHCPLinkLocalNetworkWarning(FirmwareUpgradeData AnItem)
        {
            return AnItem.DeviceInfo.DoesDeviceRequireDHCPLinkLocalNetworkWarning();
        }
        /// <summary>
        /// Only the EPack and EPackLite plugin types can need a new password. The result is true
        /// when the current firmware matches either mask test and the target version has 0x600 in
        /// its 0xF00 bits. For example, FWNumeric 0x512 gives 0x500 and target 0x601 gives 0x600,
        /// so the result is true. FWNumeric 0x065 fails the first test but gives 0x60 under the
        /// second mask, so the result is also true.
        /// </summary>
        public bool WillDeviceRequireNewCommsConfigPassword(FirmwareUpgradeData AnItem)
        {
            bool returnValue = false;

            if ((AnItem.DeviceTypeForUpgradePlugin == "EPack" || AnItem.DeviceTypeForUpgradePlugin == "EPackLite"))
            {
                if ((AnItem.DeviceInfo.FWNumeric & 0xF00) == 0x500)         
                {
                    // then it will not support new Comms Config Password, so we need to set it.
                    if ((AnItem.VersionToUpgradeHex & 0xF00) == 0x600)
                    {
                        returnValue = true;
                    }
                }
                else if ((AnItem.DeviceInfo.FWNumeric & 0xF0) == 0x60)
                {
                    //If we're upgrading from V0.6x, then it will not support new Comms Config Password, so we need to set it.
                    if ((AnItem.VersionToUpgradeHex & 0xF00) == 0x600)
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Only the EPackLite plugin type triggers the warning that its configuration is not
        /// restored after an upgrade.
        /// </summary>
        public bool WillDeviceRequireWarnigAboutLosingConfigurationOnUpgrade(FirmwareUpgradeData AnItem)
        {
            bool returnValue = false;

            if ((AnItem.DeviceTypeForUpgradePlugin == "EPackLite"))
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Create delegate commands
        /// </summary>
        public void ButtonCommandAction()
        {
            BrowseCommand = new DelegateCommand<string>(
           (parameter) =>
           {
               try
               {
                   OpenFileDialog dlg = new OpenFileDialog();

                   // Set filter for file extension and default file extension
                   dlg.Title = "Browse UPF Files";
                   dlg.CheckFileExists = true;
                   dlg.CheckPathExists = true;
                   dlg.DefaultExt = "txt";
                   dlg.Filter = "Upgrade files (*.upf)|*.upf";
                   dlg.FilterIndex = 2;
                   dlg.RestoreDirectory = true;
                   dlg.ReadOnlyChecked = true;
                   dlg.ShowReadOnly = true;

                   // When the current UPF file still exists, the dialog opens in that file's
                   // folder. Otherwise it opens in the dialog's default location.
                   if (!string.IsNullOrEmpty(UPFFilePath))
                   {
                       if (File.Exists(UPFFilePath))
                       {
                           dlg.InitialDirectory = Path.GetDirectoryName(UPFFilePath);
                       }
                   }                

                   // Display OpenFileDialog by calling ShowDialog method

                   Nullable<bool> result = dlg.ShowDialog();

                   // Get the selected file name and display in a TextBox

                   if (result == true)
                   {
                       // Open document
                       string filename = dlg.FileName;
                       // The chosen file is passed straight to extraction, which also stores it as
                       // the current UPF path. The device list is refreshed against the new
                       // extraction before the result is tested here.
                       if(!UpdateFirmwareDatawithUPFfileInfo(filename))
                       {
                            if (File.Exists(filename))
                            {
                                // An existing file that could not be extracted gets the corrupt-file dialog below.
                                throw new InvalidDataException(filename);
                            }
                            LogManager.WriteMessage(UPFFilePath + ":File does not exits.Please Check");
                       }
                   }
               }
               catch (Exception)
               {
                   // UPFFilePath already holds the chosen file, because the extraction call set it
                   // first, so the message names the file that failed.
                   LogManager.WriteMessage("Error while Opening Getting Upf File: " + UPFFilePath);
                   _ = MessageDialog.Show(
                                "Evritor Firmware Manangement Tool", "Firmware Upgrade",
                                "Unable to extract information from UPF firmware upgrade file: \n\n" + UPFFilePath + "\n\nThe file appears invalid or corrupt file.\n\nPlease verify integrity of the firmware upgrade file and try again.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Information);

               }
           }, (parameter) => IsBrowseExitButtonEnable);

            // Uses the Windows Forms folder dialog. A backslash is appended to the chosen folder
            // before it is stored. A cancelled dialog leaves the previous save folder unchanged.
            BrowseCloneFileSaveCommand = new DelegateCommand<string>
                   (
             (parameter) =>
             {
                 System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                 folderBrowserDialog.ShowNewFolderButton = true;
                 System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();

                 if (result == System.Windows.Forms.DialogResult.OK)
                 {
                     userConfigSettings.CloneFileSavePath = folderBrowserDialog.SelectedPath + "\\";

                     LogManager.WriteMessage(" The path of the saved clone file is (uic)  :" + userConfigSettings.CloneFileSavePath);
                 }
             }
             , (parameter) => { return true; }
             );

            // Does the same as SelectUnSelectAllUpgradeOptions, but reads the bound checkbox
            // value. A null, indeterminate value changes no selections.
            SelectUnSelectAllCommand = new DelegateCommand<string>
            (
             (parameter) =>
             {
                 if (SelectUnselectAllIsChecked == true)
                 {
                     foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                     {
                         item.SelectForUpgrade = true;
                     }
                 }
                 if (SelectUnselectAllIsChecked == false)
                 {
                     foreach (FirmwareUpgradeData item in Firmwareupgradedata)
                     {
                         item.SelectForUpgrade = false;
                     }
                 }
             }, (parameter) => { return true; }
               );

            // The three tests run in order, and the last one that matches wins: any unchecked
            // device gives null, no checked devices gives false, and all checked gives true. For
            // example, [checked, unchecked] ends null and [unchecked, unchecked] ends false. An
            // empty list ends true, because All is true for an empty sequence.
            EnableDisableCheckboxTriState = new DelegateCommand<string>
          (
            (parameter) =>
            {
                if (Firmwareupgradedata.Where(x => x.SelectForUpgrade == false).Any())
                {
                    SelectUnselectAllIsChecked = null;
                }
                if (Firmwareupgradedata.All(x => x.SelectForUpgrade != true))
                {
                    SelectUnselectAllIsChecked = false;
                }
                if (Firmwareupgradedata.All(x => x.SelectForUpgrade == true))
                {
                    SelectUnselectAllIsChecked = true;
                }
            }, (parameter) => { return true; }
            );

			#region SkipFirmwareUpdateAndLoadCloneFileCommand

			SkipFirmwareUpdateAndLoadCloneFileCommand = new DelegateCommand<string>
			(
			    (parameter) =>
			    {
					 try
					 {
						 // Turning clone-only mode on disables browsing. Selected devices that
						 // cannot take a clone-only load lose their selection, because
						 // EnablePerformLoadNewCloneFileOnlyOption reports false for them.
						 if (SkipFirmwareUpdateAndLoadCloneFile)
						 {
							 IsBrowseExitButtonEnable = false;
							 IsUpgradeExitButtonEnableForLoadCloneFile = true;

							 foreach (var item in Firmwareupgradedata)
							 {
								 if (item.SelectForUpgrade == true)
								 {
									 if (item.EnablePerformLoadNewCloneFileOnlyOption() == false)
									 {
										 item.SelectForUpgrade = false;
									 }
								 }
							 }
						 }
						 else
						 {
							 // Turning the mode off re-enables browsing and removes the clone-only
							 // option from every selected device. The upgrade button is left
							 // enabled in both branches.
							 IsBrowseExitButtonEnable = true;
							 IsUpgradeExitButtonEnableForLoadCloneFile = true;
							 foreach (var item in Firmwareupgradedata)
							 {
								 if (item.SelectForUpgrade == true)
								 {
									 item.DisablePerformLoadNewCloneFileOnlyOption(true);
								 }
							 }
						 }
					 }
					 catch (Exception)
					 {
						 LogManager.WriteMessage(" Error while performing Skip Firmware Update command");
					 }
			    }, (parameter) => { return true; }
			);

			#endregion SkipFirmwareUpdateAndLoadCloneFileCommand

			// Checks run in a fixed order, and each check can end the command with a dialog: a
			// valid UPF unless skipping, no upgrade already running, not a boot UPF, passwords
			// set, the general confirmation, then the network and configuration warnings. Only
			// after all of them does a worker start. Exceptions anywhere are swallowed.
			UpgradeCommand = new DelegateCommand<string>
            (
              (parameter) =>
              {
                  try
                  {
                      if (Firmwareupgradedata != null)
                      {
                          if (Firmwareupgradedata.Count > 0)
                          {
                              if (!string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                              {
                                  // check whether any of the device information selected for the purpose of upgrade
                                  if (Firmwareupgradedata.Any(x => x.SelectForUpgrade == true))
                                  {
                                      // In clone-only mode a missing UPF file is accepted, and the
                                      // checks below still read whatever the extraction folder
                                      // holds.
                                      if (string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                                      {
										  //If not skipping, and the UPF file is invalid, then force User to select an upgrade file
										  if (SkipFirmwareUpdateAndLoadCloneFile == false)
											{
												MessageDialog.Show("Evritor Firmware Manangement Tool", "Firmware Upgrade", "Please enter a valid *.upf file to upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
												return;
										  }
									  }

									  if (UpgradeInProgress == true)
                                      {
                                          MessageDialog.Show("Evritor Firmware Manangement Tool",
                                              "Firmware Upgrade", "Upgrade already started...Please wait for the upgrade to complete", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                          return;
                                      }

                                      UnPackAndVerifyUpgrades unPackAndVerifyUpgrades = new UnPackAndVerifyUpgrades();
                                      // The version comes from the extracted INI data, so the
                                      // boot-file test judges the last extraction rather than the
                                      // file name.
                                      IniFileAvailableUpgradeData iniFileAvailableUpgradeData = unPackAndVerifyUpgrades.ExtractIniFileUpgradeData(_upfExtractPath);

                                      String FileVersion = unPackAndVerifyUpgrades.GetFormattedMajorMinorVersion(iniFileAvailableUpgradeData.DeviceVersion);

                                      if (unPackAndVerifyUpgrades.IsVersionABootUpgradeFile(FileVersion))
                                      {
                                          MessageDialog.Show("Evritor Firmware Manangement Tool",
                                              "Firmware Upgrade", "It appears a Boot Upgrade UPF file has been selected\n\n" +
                                              "Boot Upgrade UPF files typically have the form \"V0.61.upf\" or \"V061.upf\" (major version number of 0), " +
                                              "while standard Firmware Upgrade files have the form \"V6.01.upf\" or \"V601.upf\".\n\n" + 
                                              "Please select a valid Firmware Upgrade UPF file and try again", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                          return;
                                      }

                                      // check whether any of the device has comms password is set.
                                      bool isAnyDeviceHasNoPasswordSet = false;
                                      string deviceModbusSlaveAddress = "";
                                      string deviceIpAddress = "";

                                      // check for any device has not setup the comms password.
                                      // if anything is true then show the dialog information for this particular device.

                                      foreach (var item in Firmwareupgradedata)
                                      {
                                          if ((item.SelectForUpgrade == true) && (item.DeviceInfo.bPWSet == false) && !item.IsInFirmwareUpgradeMode())
                                          {
                                              isAnyDeviceHasNoPasswordSet = true;
                                              deviceIpAddress = deviceIpAddress + "/ipaddress " + item.DeviceInfo.IP + " ";
                                          }
                                      }

                                      // Whatever the user answers, the command ends here. The
                                      // upgrade has to be started again after the passwords are
                                      // set.
                                      if (isAnyDeviceHasNoPasswordSet)
                                      {
                                          if (MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "Comms Configuration Password Not Set",
                                                 "One or more of the selected devices requires their Comms Config Password to be configured.\n\nThe upgrade cannot proceed until the Comms Config Password is set.\n\nWould you like to configure them now?",
                                                 MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Warning) == MessageDialogResult.OK)
                                          {
                                              LaunchiDevPWSetup(deviceIpAddress, deviceModbusSlaveAddress);
                                          }

                                          return;
                                      }

                                      bool showPROFINETWarning = false;
                                      bool showProfinetTemporyDCPWarning = false;
                                      bool showLosingConfigurationWarning = false;

                                      // Warning flags are gathered only for a firmware upgrade. In
                                      // clone-only mode they stay false, because the clone-only
                                      // path below shows none of them.
                                      if (!SkipFirmwareUpdateAndLoadCloneFile)
                                      {
                                          foreach (var item in Firmwareupgradedata)
                                          {
                                              if (item.SelectForUpgrade == true)
                                              {
                                                  try
                                                  {
                                                      // SlaveId is read as hexadecimal, so "1F" becomes
                                                      // "31". Any value that fails to parse becomes "255".
                                                      // Only the last selected device's address is kept in
                                                      // the variable.
                                                      int bigEndianSlaveAddress = Convert.ToInt32(item.DeviceInfo.SlaveId, 16);
                                                      deviceModbusSlaveAddress = bigEndianSlaveAddress.ToString();
                                                  }
                                                  catch (Exception)
                                                  {
                                                      deviceModbusSlaveAddress = "255";
                                                  }

                                                  if (DoesDeviceRequirePROFINETNetworkWarning(item))
                                                  {
                                                      showPROFINETWarning = true; 
                                                  }

                                                  if (IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress(item))
                                                  {
                                                      showProfinetTemporyDCPWarning = true;
                                                  }

                                                  if (WillDeviceRequireWarnigAboutLosingConfigurationOnUpgrade(item))
                                                  {
                                                      showLosingConfigurationWarning = true;
                                                  }
                                              }
                                          }
                                      }

                                      // The clone-only path asks for one confirmation and then
                                      // starts the same worker as a firmware upgrade.
                                      // Worker_DoWork then decides from the clone compatibility
                                      // check whether anything runs.
                                      if (SkipFirmwareUpdateAndLoadCloneFile)
                                      {
                                          if(MessageDialog.Show(
                                                "Evritor Firmware Manangement Tool",
                                                "Clone File Load",
                                                "This operation will involve switching the devices between the Operator and Configuration Access Levels multiple times and their control behavior will be intermittent and unpredictable until the upgrades are complete." + "\n\r" +
                                                "It is recommended that the devices be disconnected from any active process.  Please ensure iTools and any other connected SCADA systems are shutdown or disconnected, otherwise the upgrade may leave the devices in an unsafe and/or unbootable states." + "\n\r" +
                                                "It is strongly recommended that on completion of the upgrades, you verify the resulting device configurations." + "\n\r" +
                                                "Failure to follow these instructions can result in death or serious injury." + "\n\r" +
                                                "Are you sure you wish to proceed?",
                                                MessageDialogButtonGroup.YesNo, MessageDialogResult.Yes, MessageDialogImage.Warning) != MessageDialogResult.Yes)
                                          {
                                             return;
                                          }

                                            // DoWork runs on a pool thread. ProgressChanged is
                                            // raised through the context captured by
                                            // RunWorkerAsync, which is the UI thread when the
                                            // worker is started from this command.
                                            worker = new BackgroundWorker();
                                            worker.WorkerReportsProgress = true;
                                            worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                                            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
                                            worker.RunWorkerAsync();
                                            return;
                                      }

                                     // The general confirmation comes first. The temporary-DCP
                                     // case then stops the upgrade without offering a choice, and
                                     // the PROFINET and configuration-loss warnings each let the
                                     // user cancel.
                                     if (MessageDialog.Show(
                                             "Evritor Firmware Manangement Tool",
                                             "Firmware Upgrade",
                                             "This operation will involve switching the devices between the Operator and Configuration Access Levels multiple times and their control behavior will be intermittent and unpredictable until the upgrades are complete." + "\n\r" +
                                             "It is recommended that the devices be disconnected from any active process.  Please ensure iTools and any other connected SCADA systems are shutdown or disconnected, otherwise the upgrade may leave the devices in an unsafe and/or unbootable states." + "\n\r" +
                                             "It is strongly recommended that on completion of the upgrades, you verify the resulting device configurations." + "\n\r" +
                                             "Failure to follow these instructions can result in death or serious injury." + "\n\r" +
                                             "Are you sure you wish to proceed?",
                                             MessageDialogButtonGroup.YesNo, MessageDialogResult.Yes, MessageDialogImage.Warning) != MessageDialogResult.Yes)
                                     {
                                         return;
                                     }

                                     // A device with a temporary PROFINET DCP address would lose
                                     // that address on reboot, so this warning is final and offers
                                     // no choice to continue.
                                     if (showProfinetTemporyDCPWarning)
                                     {
                                         MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "PROFINET DCP with Temporary IP Address is Incompatible with Firmware Upgrade",
                                                 "One or more of the selected devices have their networks configured for PROFINET DCP with temporary IP Addresses.\n\nDuring the upgrade process the devices will " +
                                                 "be rebooted multiple times and will lose their temporary IP Address, resulting in the upgrade and clone restore failing.\n\nThe device(s) require a permanent IP Address before starting the upgrade process.\n\nPlease use a PROFINET Configuration Tool to set a Permanent IP Address for all the devices, then try the upgrade again.\n\nPlease refer to the product user manual for further information.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Error);

                                         return;
                                     }

                                     if (showPROFINETWarning)
                                     {
                                         if (MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "PROFINET DCP Incompatible with Firmware Upgrade",
                                                 "One or more of the selected devices has its network configured for PROFINET DCP.\n\nDuring the upgrade process the device(s) may lose their configured IP Address, resulting in the upgrade and clone restore failing." + "\n\nIf you choose to continue with the upgrade, these devices will be temporarily reconfigured to Static IP addresses using their currently assigned IP Addresses.\n\nIf the automatic temporarily reconfiguration to Static IP addresses is not acceptable, please cancel and manually reconfigure the device to Static IP or standard DHCP.\n\nAt the end of the process, their network configuration will be restored back to PROFINET DCP mode.\n\nOK to proceed, or Cancel to stop the upgrade?", MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Error) != MessageDialogResult.OK)
                                         {
                                             return;
                                         }
                                     }

                                     if (showLosingConfigurationWarning)
                                     {
                                         if (MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "Device Configuration will NOT be restored following upgrade",
                                                 "One or more of the selected devices will need to be manually reconfigured following the upgrade.\n\nDuring the upgrade process, the previous QuickCode configuration will be displayed for each affected device to assist in restoring its configuration.\n\nPlease take note of these QuickCode configuration settings." + "\n\nOK to proceed, or Cancel to stop the upgrade?", MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Error) != MessageDialogResult.OK)
                                         {
                                             return;
                                         }
                                     }

                                     // The same worker setup as the clone-only path. Each start
                                     // replaces the worker field that the upgrade code uses for
                                     // progress reports.
                                     worker = new BackgroundWorker();
                                     worker.WorkerReportsProgress = true;
                                     worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                                     worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
                                     worker.RunWorkerAsync();
                                     return;
                                 }
                                 else
                                 {
                                     MessageDialog.Show("Evritor Firmware Manangement Tool",
                                         "Firmware Upgrade", "Please select a device to perform upgrade/Load Clone File.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                     return;
                                 }
                             }
                              else
                              {
                                  MessageDialog.Show("Evritor Firmware Manangement Tool",
                            "Firmware Upgrade", "In order to perform upgrade, following criteria should be met:\n\n" +
                            "1. Device should be discovered using Bonjour service/Network Scanning.\n" +
                            "2. Vaild *.upf file should be selected.\n" +
                            "3. Select the device(s) to perform firmware upgrade.\n\n" +
                            "Kindly make sure all the conditions are met before starting firmware upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                              }
                          }
                              else
                              {
                                  MessageDialog.Show("Evritor Firmware Manangement Tool",
                            "Firmware Upgrade", "In order to perform upgrade, following criteria should be met:\n\n" +
                            "1. Device should be discovered using Bonjour service/Network Scanning.\n" +
                            "2. Vaild *.upf file should be selected.\n" +
                            "3. Select the device(s) to perform firmware upgrade.\n\n" +
                            "Kindly make sure all the conditions are met before starting firmware upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                              }
                      }
              }
              catch (Exception)
              {
              }
          }, (parameter) => IsUpgradeExitButtonEnableForLoadCloneFile);


            // Follows the same order as UpgradeCommand, but a valid normal firmware UPF is always
            // required. At least one selected device must belong to the EPack or EPackLite
            // families. Two more warnings are added, for DHCP link-local addresses and for a new
            // comms password. On success it ends by opening a login window instead of starting a
            // worker.
            BootUpgradeCommand = new DelegateCommand<string>
           (
             (parameter) =>
             {
                 try
                 {
                     if (Firmwareupgradedata != null)
                     {
                         if (Firmwareupgradedata.Count > 0)
                         {
                             if (!string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                             {
                                 // check whether any of the device information selected for the purpose of upgrade
                                 if (Firmwareupgradedata.Any(x => x.SelectForUpgrade == true))
                                 {
                                     if (string.IsNullOrEmpty(UPFFilePath) || !File.Exists(UPFFilePath))
                                     {
                                         MessageDialog.Show("Evritor Firmware Manangement Tool",
                                             "Boot Upgrade", "Please enter a valid Firmware UPF Upgrade file.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                         return;
                                     }

                                     UnPackAndVerifyUpgrades unPackAndVerifyUpgrades = new UnPackAndVerifyUpgrades();
                                     IniFileAvailableUpgradeData iniFileAvailableUpgradeData = unPackAndVerifyUpgrades.ExtractIniFileUpgradeData(_upfExtractPath);

                                     String FileVersion = unPackAndVerifyUpgrades.GetFormattedMajorMinorVersion(iniFileAvailableUpgradeData.DeviceVersion);

                                     // A boot UPF is rejected here, because this step needs the
                                     // normal firmware file. The special boot file is chosen
                                     // later, after login.
                                     if (unPackAndVerifyUpgrades.IsVersionABootUpgradeFile(FileVersion))
                                     {
                                         MessageDialog.Show("Evritor Firmware Manangement Tool",
                                             "Boot Upgrade", "It appears a Boot Upgrade UPF file has been selected\n\n" +
                                             "Boot Upgrade UPF files typically have the form \"V0.61.upf\" or \"V061.upf\" (major version number of 0), " +
                                             "while standard Firmware Upgrade files have the form \"V6.01.upf\" or \"V601.upf\".\n\n" +
                                             "Please select a valid Firmware Upgrade UPF file and try again", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                         return;
                                     }

                                     if (UpgradeInProgress == true)
                                     {
                                         MessageDialog.Show("Evritor Firmware Manangement Tool",
                                             "Boot Upgrade", "Upgrade already started...Please wait for the upgrade to complete", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                         return;
                                     }

                                     // check whether any of the device has comms password is set.
                                     // check whether any of the device is compatible for boot upgrade 
                                     bool isAnyDeviceHasNoPasswordSet = false;
                                     bool isDeviceCompatibleForBootUpgrade = false;
                                     string deviceModbusSlaveAddress = "";
                                     string deviceIpAddress = "";
                                     EvritorDeviceUpgradeCompatibility evritorCompatibility = new EvritorDeviceUpgradeCompatibility();

                                     // check for any device has not setup the comms password
                                     // if anything is true then show the dialog information for this particular device.
                                     foreach (var item in Firmwareupgradedata)
                                     {
                                         if ((item.SelectForUpgrade == true))
                                         {
                                             if ((item.DeviceInfo.bPWSet == false) && !item.IsInFirmwareUpgradeMode())
                                             {
                                                 isAnyDeviceHasNoPasswordSet = true;
                                                 deviceIpAddress = deviceIpAddress + "/ipaddress " + item.DeviceInfo.IP + " ";
                                             }

                                             // One compatible device among the selected ones is
                                             // enough to pass the compatibility check, even when
                                             // other selected devices belong to neither family.
                                             if (evritorCompatibility.IsEPackTypeProductFamily(item))
                                             {
                                                 isDeviceCompatibleForBootUpgrade = true;
                                             }
                                             else if (evritorCompatibility.IsEPackLiteTypeProductFamily(item))
                                             {
                                                 isDeviceCompatibleForBootUpgrade = true;
                                             }

                                         }
                                     }
                                     if (!isDeviceCompatibleForBootUpgrade)
                                     {
                                         MessageDialog.Show("Evritor Firmware Manangement Tool",
                                                "Devices Selected Do Not Support Boot Upgrade", "Boot Upgrade is only supported by the EPack and EPackLite product families.\n\nOther products to not require boot upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                         return;

                                     }
                                     if (isAnyDeviceHasNoPasswordSet)
                                     {
                                         if (MessageDialog.Show(
                                               "Evritor Firmware Manangement Tool",
                                               "Comms Configuration Password Not Set",
                                               "One or more of the selected devices requires their Comms Config Password to be configured.\n\nThe upgrade cannot proceed until the Comms Config Password is set.\n\nWould you like to configure them now?",
                                               MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Warning) == MessageDialogResult.OK)
                                         {
                                             LaunchiDevPWSetup(deviceIpAddress, deviceModbusSlaveAddress);
                                         }

                                         return;
                                     }

                                     // otherwise check for any warning or confirmation before starting the upgrade
                                     // after the user confirmed decision, then proceed with upgrade


                                     bool showPROFINETWarning = false;
                                     bool showProfinetTemporyDCPWarning = false;
                                     bool showDHCPLinkLocalWarning = false;
                                     bool showCommsConfigPasswordWarning = false;
                                     bool showLosingConfigurationWarning = false;


                                     // Gathers every warning flag across the selected devices. The
                                     // Modbus slave address kept at the end is that of the last
                                     // selected device.
                                     foreach (var item in Firmwareupgradedata)
                                     {
                                         if (item.SelectForUpgrade == true)
                                         {
                                             // Get Modbus address from Hexadecimal String value
                                             // OPC server only accepts the integer value as modbus address
                                             // CAUTION:
                                             // Value returned in the iDevMgr xml file has the byte order the wrong way round, i.e. Little Endian
                                             // rather than Big Endian, but only for the Modbus Slave Address field.
                                             try
                                             {
                                                 int bigEndianSlaveAddress = Convert.ToInt32(item.DeviceInfo.SlaveId, 16);
                                                 deviceModbusSlaveAddress = bigEndianSlaveAddress.ToString();
                                             }
                                             catch (Exception)
                                             {
                                                 deviceModbusSlaveAddress = "255";
                                             }

                                             if (DoesDeviceRequirePROFINETNetworkWarning(item))
                                             {
                                                 showPROFINETWarning = true;
                                             }

                                             if (IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress(item))
                                             {
                                                 showProfinetTemporyDCPWarning = true;
                                             }

                                             if (DoesDeviceRequireDHCPLinkLocalNetworkWarning(item))
                                             {
                                                 showDHCPLinkLocalWarning = true;
                                             }

                                             if (WillDeviceRequireNewCommsConfigPassword(item))
                                             {
                                                 showCommsConfigPasswordWarning = true;
                                             }

                                             if (WillDeviceRequireWarnigAboutLosingConfigurationOnUpgrade(item))
                                             {
                                                 showLosingConfigurationWarning = true;
                                             }
                                         }
                                     }

                                     // The staff-only confirmation comes before the network
                                     // warnings. Declining it ends the command with nothing
                                     // changed.
                                     if (MessageDialog.Show(
                                            "Evritor Firmware Manangement Tool",
                                            "Boot Upgrade",
                                            "The Boot Upgrade process should only be performed by authorized Evritor service staff.\n\rThe Boot Upgrade process requires both the normal " +
                                            "Firmware Upgrade file (e.g. V601.upg), as well as a special Boot Upgrade file (e.g. V061.upg).  If you do not have access to the special " +
                                            "Boot Upgrade file, please to not proceed with this Boot Upgrade.\n\rThis operation will involve switching the devices between the Operator " +
                                            "and Configuration Access Levels multiple times and their control behavior will be intermittent and unpredictable until the upgrades are complete.\n\r" +
                                            "It is recommended that the devices be disconnected from any active process.  Please ensure iTools and any other connected SCADA systems are shutdown or " +
                                            "disconnected, otherwise the upgrade may leave the devices in an unsafe and/or unbootable states.\n\r" +
                                            "It is strongly recommended that on completion of the upgrades, you verify the resulting device configurations." + "\n\r" +
                                            "Failure to follow these instructions can result in death or serious injury.\n\r" +
                                            "Are you sure you wish to proceed?",
                                            MessageDialogButtonGroup.YesNo, MessageDialogResult.Yes, MessageDialogImage.Warning) != MessageDialogResult.Yes)
                                     {
                                         return;
                                     }
                                     if (showProfinetTemporyDCPWarning)
                                     {
                                         MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "PROFINET DCP with Temporary IP Address is Incompatible with Boot Upgrade",
                                                 "One or more of the selected devices have their networks configured for PROFINET DCP with temporary IP Addresses.\n\nDuring the upgrade process the devices will " +
                                                 "be rebooted multiple times and will lose their temporary IP Address, resulting in the upgrade and clone restore failing.\n\nPlease use a PROFINET Configuration Tool to set a Permanent IP Address for all the devices, then try the upgrade again.\n\nPlease refer to the product user manual for further information.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Error);
                                         return;
                                     }

                                     if (showPROFINETWarning)
                                     {
                                         if (MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "PROFINET DCP Incompatible with Boot Upgrade",
                                                 "One or more of the selected devices has its network configured for PROFINET DCP.\n\nDuring the upgrade process the device(s) may lose their configured IP Address, resulting in the upgrade and clone restore failing." + "\n\nIf you choose to continue with the upgrade, these devices will be temporarily reconfigured to Static IP addresses using their currently assigned IP Addresses.\n\nIf the automatic temporarily reconfiguration to Static IP addresses is not acceptable, please cancel and manually reconfigure the device to Static IP or standard DHCP.\n\nAt the end of the process, their network configuration will be restored back to PROFINET DCP mode.\n\nOK to proceed, or Cancel to stop the upgrade?", MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Error) != MessageDialogResult.OK)
                                         {
                                             return;
                                         }
                                     }
                                     if (showDHCPLinkLocalWarning)
                                     {
                                         if (MessageDialog.Show(
                                                    "Evritor Firmware Manangement Tool",
                                                    "Device Network Configuration with DHCP and Self-Assigned Link-Local Address Incompatible with Boot Upgrade",
                                                    "One or more of the selected devices has its network configured for DHCP, but has a self-assigned Link-Local network address." +
                                                    "\n\n" +
                                                    "During the upgrade process the device will be restarted multiple times, which may result in their self-assigned Link-Local network addresses changing." +
                                                    "   This will result in the upgrade and clone restore failing." +
                                                    "\n\n" +
                                                    "If you choose to continue with the upgrade, these devices will be temporarily reconfigured to Static IP addresses using their " +
                                                    "currently assigned IP Addresses." +
                                                    "\n\n" +
                                                    "If the automatic temporarily reconfiguration to Static IP addresses is not acceptable, please cancel and manually reconfigure the device to Static IP or perform the upgrade on a network with an active DHCP Server." +
                                                    "\n\n" +
                                                    "At the end of the process, their network configuration will be restored back to DHCP mode." +
                                                    "\n\n" +
                                                    "OK to proceed, or Cancel to stop the upgrade?", MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Error) != MessageDialogResult.OK)
                                         {
                                             return;
                                         }
                                     }

                                     if (showCommsConfigPasswordWarning)
                                     {
                                         if (MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "New Comms Configuration Password Required",
                                                 "One or more of the selected devices will need its Comms Configuration Password setting." +
                                                 "\n\n" +
                                                 "Please choose a new Comms Config Password for all the devices." +
                                                 "" +
                                                 "\n\n" +
                                                 "OK to choose a new Comms Config Password, or Cancel to stop the upgrade?", MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Error) == MessageDialogResult.OK)
                                         {
                                             // Get a new password from the user and save it against all the selected devices before starting the upgrade.
                                             NewCommsConfigPasswordViewModel newCommsConfigPasswordViewModel = null;
                                             // The password dialog runs modally. An empty answer
                                             // cancels the boot upgrade. Any other answer is
                                             // stored on every selected device before the later
                                             // steps run.
                                             NewCommsConfigPassword newCommsConfigPasswordView = new NewCommsConfigPassword();
                                             newCommsConfigPasswordViewModel = newCommsConfigPasswordView.GetNewCommsConfigPasswordViewModelInstance();
                                             newCommsConfigPasswordView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                             newCommsConfigPasswordView.ShowDialog();
                                             newCommsConfigPasswordView.ShowActivated = true;
                                             string newCommsConfigPasswordString = newCommsConfigPasswordViewModel.NewPassword;
                                             newCommsConfigPasswordView.Close();

                                             if (newCommsConfigPasswordString == string.Empty)
                                             {
                                                 return;
                                             }

                                             foreach (var item in Firmwareupgradedata)
                                             {
                                                 if (item.SelectForUpgrade == true)
                                                 {
                                                     item.NewCommsConfigPassword = newCommsConfigPasswordString;
                                                 }
                                             }
                                         }
                                         else
                                         {
                                             return;
                                         }
                                     }

                                     if (showLosingConfigurationWarning)
                                     {
                                         if (MessageDialog.Show(
                                                 "Evritor Firmware Manangement Tool",
                                                 "Device Configuration will NOT be restored following upgrade",
                                                 "One or more of the selected devices will need to be manually reconfigured following the upgrade.\n\nDuring the upgrade process, the previous QuickCode configuration will be displayed for each affected device to assist in restoring its configuration.\n\nPlease take note of these QuickCode configuration settings." + "\n\nOK to proceed, or Cancel to stop the upgrade?", MessageDialogButtonGroup.OKCancel, MessageDialogResult.OK, MessageDialogImage.Error) != MessageDialogResult.OK)
                                         {
                                             return;
                                         }
                                     }

                                     // The command ends once the login window closes. The boot
                                     // upgrade continues only if the login view model raises its
                                     // special-file event, which leads to
                                     // GetSpecialUpgradeUpfFile.
                                     loginView = new LoginView();

                                     LoginViewModel loginViewModel = loginView.GetLoginViewModelInstance();
                                     if (loginViewModel != null)
                                     {
                                         loginViewModel.GetSpecialUpgradeUpfFileEventHandler += GetSpecialUpgradeUpfFile;
                                     }

                                     loginView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                     // The main window is set as owner, so the modal login window
                                     // stays in front of it.
                                     loginView.Owner = Window.GetWindow(MainWindowDataContext.MainContent);
                                     loginView.ShowDialog();
                                     loginView.ShowActivated = true;

                                     return;
                                 }
                                 else
                                 {
                                     MessageDialog.Show("Evritor Firmware Manangement Tool",
                                         "Boot Upgrade", "Please select a device to perform boot upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                                     return;
                                 }
                             }
                             else
                             {
                                 MessageDialog.Show("Evritor Firmware Manangement Tool",
                            "Boot Upgrade", "In order to perform boot upgrade, following criteria should be met:\n\n" +
                            "1. Device should be discovered using Bonjour service/Network Scanning.\n" +
                            "2. Vaild *.upf file should be selected.\n" +
                            "3. Select the device(s) to perform firmware boot upgrade.\n\n" +
                            "Kindly make sure all the conditions are met before starting firmware boot upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                             }
                         }
                         else
                         {
                             MessageDialog.Show("Evritor Firmware Manangement Tool",
                            "Boot Upgrade", "In order to perform boot upgrade, following criteria should be met:\n\n" +
                            "1. Device should be discovered using Bonjour service/Network Scanning.\n" +
                            "2. Vaild *.upf file should be selected.\n" +
                            "3. Select the device(s) to perform firmware boot upgrade.\n\n" +
                            "Kindly make sure all the conditions are met before starting firmware boot upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning);
                         }
                     }
                 }
                 catch (Exception)
                 {
                 }
             }, (parameter) => IsBrowseExitButtonEnable);


            HelpCommand = new DelegateCommand<string>
           (
             (parameter) =>
             {
                 OpenHelpFile();
             }, (parameter) => { return true; }
            );
            
            // Counts devices per product type for the HTML report. EPackLite types are added to
            // the EPack counters of the same phase count, so 2 EPack and 1 EPackLite report 3
            // single-phase devices. Types not listed are not counted anywhere. Report errors are
            // swallowed.
            ReportGenerationCommand = new DelegateCommand<string>
           (
             (parameter) =>
             {
                 try
                 {
                     int Count_EPack = 0;
                     int Count_EPack2PH = 0;
                     int Count_EPack3PH = 0;
                     int Count_EPC2000 = 0;
                     int Count_Mini8 = 0;
                     int Count_3500 = 0;

                     foreach (var item in Firmwareupgradedata)
                     {
                         if (item.DeviceInfo.Type == "EPack")
                         {
                             Count_EPack++;
                         } 
                         if (item.DeviceInfo.Type == "EPack2PH")
                         {
                             Count_EPack2PH++;
                         }
                         if (item.DeviceInfo.Type == "EPack3PH")
                         {
                             Count_EPack3PH++;
                         }
                         if (item.DeviceInfo.Type == "EPackLite")
                         {
                             Count_EPack++;
                         }
                         if (item.DeviceInfo.Type == "EPackLite2PH")
                         {
                             Count_EPack2PH++;
                         }
                         if (item.DeviceInfo.Type == "EPackLite3PH")
                         {
                             Count_EPack3PH++;
                         }
                         if (item.DeviceInfo.Type == "EPC2000")
                         {
                             Count_EPC2000++;
                         }
                         if (item.DeviceInfo.Type == "Mini8")
                         {
                             Count_Mini8++;
                         }
                         if (item.DeviceInfo.Type == "3500")
                         {
                             Count_3500++;
                         }

                     }

                     SummaryInformation summaryInformation = new SummaryInformation();
                     // The scanned and upgraded figures are taken from the shell counts, as last
                     // recomputed by the discovery handler, not from the type counts above.
                     summaryInformation.DevicesScanned = shellNotificationData.DevicesAvailable.ToString();
                     summaryInformation.DevicesUpgraded = shellNotificationData.SuccessfulUpgrade.ToString();
                     summaryInformation.No_SinglePhaseDevices = Count_EPack.ToString();
                     summaryInformation.No_TwoPhaseDevices = Count_EPack2PH.ToString();
                     summaryInformation.No_ThreePhaseDevices = Count_EPack3PH.ToString();
                     summaryInformation.No_EPC2000Devices = Count_EPC2000.ToString();
                     summaryInformation.No_Mini8V5Devices = Count_Mini8.ToString();
                     summaryInformation.No_3500V4Devices = Count_3500.ToString();

                     UpgradeHelpers upgradeHelpers = new UpgradeHelpers();
                     upgradeHelpers.GenerateHtmlReport(Firmwareupgradedata, summaryInformation);

                 }
                 catch (Exception)
                 {

                 }
             },
             (parameter) => { return true; }
                        );

            OpenLogFileCommand = new DelegateCommand<string>
             (

                 (parameter) =>
                 {
                     try
                     {
                         if (_logFilePath != "")
                         {
                             // Opens the log in Notepad. Any failure to start it is swallowed.
                             Process.Start("NOTEPAD.EXE", _logFilePath);
                         }
                     }
                     catch (Exception)
                     {
                         
                     }
                 }
                 , (parameter) => { return true; }
             );

            AboutBoxCommand = new DelegateCommand<string>
            (
                (parameter) =>
                {
                    try
                    {
                        // Set before the dialog is created, so the about box shows full
                        // descriptions.
                        SoftwareView.IgnoreDescriptionTrimming = true;

                        AboutDialog dialog = new AboutDialog() { Owner = Window.GetWindow(MainWindowDataContext.MainContent) };
                        dialog.SetModel(Evritor.FirmwareManagementTool.ViewModels.EPackAboutViewModel.GetViewModel());
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.SizeToContent = SizeToContent.Height;
                        
                        dialog.ShowDialog();

                    }
                    catch (Exception)
                    {

                    }
                },
                (parameter) => { return true; }
                        );
            
            BrowseCloneFileCommand = new DelegateCommand<string>
            (
                (parameter) =>
                {
                    templateInfoViewModel.BrowseCloneFile();
                },
                (parameter) => { return true; }
             );

            ApplyTemplatesCommand = new DelegateCommand<string>
            (
                (parameter) =>
                {
                    // Nothing is applied while no template is selected in the combobox.
                    if (SelectedComboboxTemplateItem != string.Empty)
                    {
                        templateInfoViewModel.ApplyTemplateToSelectedDevices(SelectedComboboxTemplateItem, Firmwareupgradedata);
                    }
                },
                (parameter) => { return true; }
             );

            TemplateInfoAddCommand = new DelegateCommand<string>
            (
                (parameter) =>
                {
                    templateInfoViewModel.AddCommand();
                }, (parameter) => { return true; }
            );

            // Scan start and stop both go to the network scanning view model, which was given this
            // view model when it was created.
            ApplyScanCommand = new DelegateCommand<string>
            (
                (parameter) =>
                {
                    networkScanningViewModel.ApplyScanCommand();                    
                }, (parameter) => { return true; }
            );

            ApplyStopCommand = new DelegateCommand<string>
            (
                (parameter) =>
                {
                    networkScanningViewModel.ApplyStopCommand();
                }, (parameter) => { return true; }
            );

            // The command parameter is ignored. The refresh itself checks the list size and the
            // button flag again before it starts.
            DeviceListRefreshCommand = new DelegateCommand<string>
           (
           (confirmationFlag) =>
           {
              UpdateDeviceStatusInformation();
           },
           (parameter) => IsUpgradeExitButtonEnableForLoadCloneFile
           );
        }

		internal void GetActiveNetworkInterfaces(System.Windows.Controls.ComboBox comboBoxNetworkScanSettings, System.Windows.Controls.TextBox txtBoxNetworkScanSubnetMask, Dictionary<string, string> map)
        {
            networkScanningViewModel.GetActiveNetworkInterfaces(comboBoxNetworkScanSettings, txtBoxNetworkScanSubnetMask, map);
        }

        /// <summary>
        /// Returns the extraction folder, or an empty string when the folder path is null or empty.
        /// </summary>
        internal string GetTheNormalUpfFileExtractPath()
        {
            if(!string.IsNullOrEmpty(_upfExtractPath))
            {
                return _upfExtractPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Logging ends before the discovery service stops, so messages from stopping it are not
        /// logged. Any exception is swallowed.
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
        /// Copies one progress report onto its device entry under the collection lock. A report
        /// whose user state is not a UIFirmwareupgradedata is ignored.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lock (_upgradeCollectionsLock)
            {
                var data = e.UserState as UIFirmwareupgradedata;
                if (data != null)
                {
                    data.firmwaredata.Progress = e.ProgressPercentage;
                    data.firmwaredata.ProgressInfo = data.Progressinfo;
                    data.firmwaredata.Status = data.Status;
                }                
            }
        }

        /// <summary>
        /// Upgrades run only when the clone compatibility check accepts the whole device list.
        /// Otherwise the worker ends without doing anything here.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            CloneFileCompatibility cloneFileCompatibility = new CloneFileCompatibility();

            if (cloneFileCompatibility.AretheDevicesCloneFileCompatibile(Firmwareupgradedata))
            {
                this.UpgradeFirmware();
            }
        }

        /// <summary>
        /// The special boot UPF extraction folder arrives as the worker argument from
        /// StartBootUpgrade. The normal UPF path and its extraction folder are passed along with
        /// it.
        /// </summary>
        private void Worker_DoWorkBootUpgrade(object sender, DoWorkEventArgs e)
        {
            PerformUpgrades performUpgrades = new PerformUpgrades();
            UIFirmwareupgradedata dataFirmwareUpgrade = new UIFirmwareupgradedata();

            string specialBootUpgradableUpfFileExtractPath = e.Argument.ToString();
            performUpgrades.Execute_BootAndFirmwareUpgrade(Firmwareupgradedata, dataFirmwareUpgrade, specialBootUpgradableUpfFileExtractPath, this, worker, _upfFilePath, _upfExtractPath);
        }

        public void OpenHelpFile()
        {
			try
			{
				// The help file path is built from the folder of the executing assembly, so it
				// does not depend on the current directory.
				string helpFileLocationRelative = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Documents\\en-US\\IxteLix.chm";

				using (Process helpFileProcess = new Process())
				{
					// The shell opens the .chm file in its registered viewer. A missing file is
					// swallowed.
					ProcessStartInfo helpFileProcessInfo = new ProcessStartInfo(helpFileLocationRelative) { UseShellExecute = true };
					helpFileProcess.StartInfo = helpFileProcessInfo;
					helpFileProcess.Start();
				}
			}
			catch (Exception)
            {

            }
        }

        //Get the upgrade file extract path when user validate the login with special credentials.
        private void GetSpecialUpgradeUpfFile()
        {
            // Called from inside the login flow. The login window is closed first, then the
            // special UPF window is opened modally. Its start event leads to StartBootUpgrade.
            loginView.CloseLoginWindow();

            bootUpgradeSpecialUpfFileView = new BootUpgradeSpecialUpfFileView(this);
            if (bootUpgradeSpecialUpfFileView !=null)
            {
                bootUpgradeSpecialUpfFileViewModel = bootUpgradeSpecialUpfFileView.GetBootUpgradeSpecialUpfFileViewModelInstance();
                if (bootUpgradeSpecialUpfFileViewModel != null)
                {
                    bootUpgradeSpecialUpfFileViewModel.StartBootUpgradeEventHandler += StartBootUpgrade;
                }
                bootUpgradeSpecialUpfFileView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                bootUpgradeSpecialUpfFileView.Owner = Window.GetWindow(MainWindowDataContext.MainContent);
                bootUpgradeSpecialUpfFileView.ShowDialog();
            }
        }

        /// <summary>
        /// Closes the special UPF window, then starts the boot upgrade worker with the special
        /// extraction folder as its argument. Progress reports go to the same handler as firmware
        /// upgrades.
        /// </summary>
        private void StartBootUpgrade(string specialBootUpgradableUPFfileExtractPath)
        {
            try
            {
                if(bootUpgradeSpecialUpfFileView != null)
                {
                    bootUpgradeSpecialUpfFileView.CloseBootUpgradeSpecialUpfFileViewWindow();
                }

                //Start the firmware upgrade process in background thread.
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += new DoWorkEventHandler(Worker_DoWorkBootUpgrade);
                worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
                worker.RunWorkerAsync(specialBootUpgradableUPFfileExtractPath);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(nameof(FirmwareUpgradeOptionsViewModel) + ".cs", nameof(UpgradeFirmware), ex);
            }
        }

        /// <summary>
        /// Runs on the worker thread when called from Worker_DoWork. The worker is passed along, so
        /// PerformUpgrades can report progress back to the UI.
        /// </summary>
        public void UpgradeFirmware()
        {
            try
            {
                //Perform upgrade 
                PerformUpgrades performUpgrades = new PerformUpgrades();
                UIFirmwareupgradedata dataFirmwareUpgrade = new UIFirmwareupgradedata();

                performUpgrades.Execute_Upgrade(Firmwareupgradedata, dataFirmwareUpgrade, UPFFilePath, _upfExtractPath, this, worker);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog(nameof(FirmwareUpgradeOptionsViewModel) + ".cs", nameof(UpgradeFirmware), ex);
            }
        }

        /// <summary>
        /// Update the upgrade success and upgrade failed in the device notification
        /// </summary>
        public void updateUpgradeStatus()
        {
            shellNotificationData.SuccessfulUpgrade = upgradeSuccessCount;
            shellNotificationData.FailedUpgrade = upgradeFailedCount;
        }
        /// <summary>
        /// update the device status when the clone file dropdownlist is enabled
        /// </summary>
        /// <param name="item"></param>
        public void UpdateCloneFile(FirmwareUpgradeData item, bool isComboboxSelected)
        {
            try
            {
                string strFilename = "";
                if (item != null)
                {
                    // fix the issue for loading new clone file after loading of iba file.
                    if (isComboboxSelected)
                    {
                        if (item.ConfigOptions == ConfigOptions.UploadNewConfig)
                        {
                            if( m_firmwareCompatibility == null)
                            {
                                m_firmwareCompatibility = new EvritorDeviceUpgradeCompatibility();

                            }
                        
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = true;
                        }
                        else
                        {
                            // enable disable the browse button for the clone file 
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                        }
                    }
                    else
                    {
                        if (item.ConfigOptions == ConfigOptions.UploadNewConfig)
                        {
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = true;
                            OpenFileDialog dlg = new OpenFileDialog();

                            // Set filter for file extension and default file extension
                            dlg.Title = "Browse Clone  Files";
                            dlg.CheckFileExists = true;
                            dlg.CheckPathExists = true;
                            dlg.DefaultExt = "uic";
                            dlg.Filter = "Clone files (*.uic)|*.uic";
                            dlg.FilterIndex = 2;
                            dlg.RestoreDirectory = true;
                            dlg.ReadOnlyChecked = true;
                            dlg.ShowReadOnly = true;

                            if (!string.IsNullOrEmpty(item.CloneFile))
                            {
                                if (File.Exists(item.CloneFile))
                                {
                                    dlg.InitialDirectory = Path.GetDirectoryName(item.CloneFile);
                                }
                            }

                            // Display OpenFileDialog by calling ShowDialog method
                            Nullable<bool> result = dlg.ShowDialog();

                            // Get the selected file name and display in a TextBox
                            if (result == true)
                            {
                                // Open document
                                strFilename = dlg.FileName;
                                item.CloneFile = strFilename;
                                LogManager.WriteMessage(" The path of the clone file(uic)  :" + strFilename);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error while selecting Clone File Options for the device " + item.DeviceInfo.HostName);
            }
        }

        /// <summary>
        /// Replaces the combobox items with the given list. A null list leaves the combobox empty.
        /// </summary>
        public void UpdateCheckBoxComboxitems(List<string> items)
        {
            try
            {
                CheckForUpdatesComboboxItemsData.Clear();
                if (items != null)
                {
                    foreach (string item in items)
                    {
                        CheckForUpdatesComboboxItemsData.Add(item);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Happens when a valid .upf file is selected using the Browse Upgrade File or via Drag and Drop option
        /// This function executes when .upf fiile is a valid one and atleast one device is available on the network
        /// it will update the device list with the available upgrade info
        /// </summary>
        public bool UpdateFirmwareDatawithUPFfileInfo(string path)
        {
            bool isUpfFileExtracted = false;
            UPFFilePath = path;
            try
            {
                if (File.Exists(UPFFilePath))
                {
                    LogManager.WriteMessage("The path of the upgrade(upf) file  :" + UPFFilePath);
                    // An existing folder is deleted with its contents and recreated, so files left
                    // from a previous UPF cannot mix with the new ones. When the file is missing,
                    // the folder is left untouched.
                    if (Directory.Exists(_upfExtractPath))
                    {
                        Directory.Delete(_upfExtractPath, true);
                        Directory.CreateDirectory(_upfExtractPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(_upfExtractPath);
                    }

                    // The trailing separator makes the StartsWith test below exact. Without it, a
                    // sibling folder such as "upf_firmware_extract2" would pass as well.
                    string extractRoot = Path.GetFullPath(_upfExtractPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                    using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(UPFFilePath))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string entryPath = Path.GetFullPath(Path.Combine(_upfExtractPath, entry.FullName));
                            // Entries whose combined path resolves outside the extraction folder,
                            // such as "../x.ini", are skipped without any error.
                            if (!entryPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // A folder entry, whose name ends in a separator, only makes its folder.
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            if (entry.Name.Length > 0)
                            {
                                // ExtractToFile without an overwrite flag throws if the file
                                // already exists. An archive that repeats an entry name therefore
                                // makes the method return false.
                                entry.ExtractToFile(entryPath);
                            }
                        }
                        // Becomes true only once the archive opened and every entry was handled
                        // without an exception. A missing file or an unreadable archive leaves it
                        // false; the browse command logs the first and reports the second.
                        isUpfFileExtracted = true;
                    }
                }
                else
                {
                    isUpfFileExtracted = false;
                }
                bool willRequireFirmwareUpgrade = false;
                bool willRequireBootUpgrade = false;
                // Runs whether or not the file existed. When it did not, the suggestions are
                // computed from whatever the extraction folder still holds from an earlier file.
                zeroConfDeviceInfoService.UpdateFirmwareUpgradeDataCollection(Firmwareupgradedata, _upfExtractPath, ref willRequireFirmwareUpgrade, ref willRequireBootUpgrade);
            }
            catch (Exception)
            {
            }

            return isUpfFileExtracted;
        }

        public bool CanExecute
        {
            get
            {
                return canExecute;
            }
            set
            {
                if (canExecute == value)
                {
                    return;
                }

                canExecute = value;
            }
        }
        /// <summary>
        /// not used
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        internal void UpdateStartIPandEndIP(string text, string value)
        {
            networkScanningViewModel.UpdateStartIPandEndIP(text, value);
        }

        /// <summary>
        /// Take keen note on this comment !
        /// if user edits the template, control will bring him to the device list for selection
        /// if user adds a new template, if needed, within the device list, user could select a new template for the device explicitly
        /// </summary>
        /// <returns></returns>
        private bool DoestheUserWantToEditTemplateItems()
        {
            bool userSelectionAnswer = false;
            string message = "Saving the template will result in modification of the template applied in the device list in the upgrade Tab. Do you want to continue";
            if (!isUserSelectedToEditTemplate)
            {
                if (MessageDialog.Show("Evritor Firmware Manangement Tool", "Template - Save", message, MessageDialogButtonGroup.YesNo, MessageDialogResult.No, MessageDialogImage.Warning) == MessageDialogResult.Yes)
                {
                    userSelectionAnswer = true;
                }
                isUserSelectedToEditTemplate = true;
            }
            else
            {
                userSelectionAnswer = true;
            }
            return userSelectionAnswer;
        }

        /// <summary>
        /// Stores the choice in the shared user settings object. This method and the next one
        /// change that object only, not any device entry.
        /// </summary>
        internal void GetUserCloneFileLoadInfo(Boolean loadCloneFileFlag)
        {
            userConfigSettings.IsTheSavedCloneFileCanBeLoaded = loadCloneFileFlag;
        }

        internal void GetUserCloneFileDeleteInfo(Boolean retainCloneFileFlag)
        {
            userConfigSettings.RetainSavedCloneFile = retainCloneFileFlag;
        }
    }
}
