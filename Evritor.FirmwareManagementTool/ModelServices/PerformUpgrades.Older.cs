/*
 * Runs firmware upgrades, clone-file loads, and combined boot-plus-firmware upgrades, one device
 * at a time, for the rows a user has selected, and reports progress through a BackgroundWorker.
 * Upgrade plugins are found through MEF in the DLLs beside the executing assembly. Each device
 * goes to the first plugin whose metadata DeviceType equals the device's
 * DeviceTypeForUpgradePlugin. Changes to rows and the view model go through Dispatcher.Invoke. A
 * single shared UIFirmwareupgradedata object is pointed at each device in turn and sent with every
 * progress report. For the boot path, GetBootUpgradeFilePathfromNormalUPFfile unpacks and verifies
 * the UPF data and stores the ini information that the boot plugin later receives, so it has to
 * run earlier on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows;
using Evritor.CommonServices;
using Evritor.UpgradeUtility;
using Evritor.UpgradePluginContract;
using JaldeMex.BrandIdentity.Windows;
using Evritor.FirmwareManagementTool.ViewComponents;

namespace Evritor.FirmwareManagementTool.ModelServices
{
    /// <summary>
    /// To Perform Upgrade 
    /// </summary>
    public class PerformUpgrades
    {
        #region Private members

        /// <summary>
        /// Upgrade data read from the extracted UPF's ini. Only UnPackAndVerifyUPFfile assigns it,
        /// so it is null until a verification has run on this instance. It keeps the extracted data
        /// even when the later file or signature check fails. Execute_BootAndFirmwareUpgrade passes
        /// it unchanged to the boot plugin.
        /// </summary>
        private IniFileAvailableUpgradeData _bootUpgradeIniInformation;
        /// <summary>
        /// Recreated on every UnPackAndVerifyUPFfile call; it performs the ini extraction, the file
        /// check and the signature check.
        /// </summary>
        private UnPackAndVerifyUpgrades _unPackAndVerifyUpgrades;
        /// <summary>
        /// Copied from the view model at the start of Execute_Upgrade and
        /// Execute_BootAndFirmwareUpgrade. Execute_FirmwareUpgrade reads it here instead of taking
        /// it as a parameter, so it must be set before that private method runs.
        /// </summary>
        private UserConfigSettings _userConfigSettings;

        /// <summary>
        /// upgradePlugins Property-Composition
        /// </summary>
        [ImportMany(typeof(IBootUpgradePlugin))]
        private IEnumerable<Lazy<IBootUpgradePlugin, IFirmwareUpgradePluginMetadata>>
            bootUpgradePlugin
        {
            // Filled by ComposeUpgradePluginAssemblies and null before the first call. Each later
            // call replaces it with a fresh set of lazily created plugins.
            // Execute_BootAndFirmwareUpgrade uses only the first entry whose metadata DeviceType
            // matches the device.
            get;
            set;
        }

        /// <summary>
        /// upgradePlugins Property-Composition
        /// </summary>
        [ImportMany(typeof(IFirmwareUpgradePlugin))]
        private IEnumerable<Lazy<IFirmwareUpgradePlugin, IFirmwareUpgradePluginMetadata>>
            firmwareUpgradePlugin
        {
            // Filled the same way as bootUpgradePlugin. Plugin instances are created only when
            // Value is first read, so plugins for device types that never match are never
            // constructed.
            get;
            set;
        }
        #endregion

        #region Public members

        /// <summary>
        /// This function Executes the firmware up-grade (or loading of the clone file) for the chosen Device types
        /// </summary>
        /// <param name="firmwareupgradedata"></param>
        /// <param name="uifirmwaredata"></param>
        /// <param name="upfFilePath"></param>
        /// <param name="upfFileExtractPath"></param>
        /// <param name="firmwareUpgradeOptionsViewModel"></param>
        /// <param name="worker"></param>
        public void Execute_Upgrade(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, UIFirmwareupgradedata uifirmwaredata,
            string upfFilePath,  string upfFileExtractPath,  ViewModels.FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel, BackgroundWorker worker)
        {
            // Any exception ends the processing of every remaining device. It is written to the
            // error log, and the device being processed is released.
            try
            {
                // Set as soon as any row is selected. If the list has rows but none is selected,
                // the run ends with the prompt after the loop instead of finishing silently.
                bool isDeviceSelected = false;

                // An empty device list stops here, before any status is reset, any dialog is shown
                // or any plugin is composed.
                if (firmwareupgradedata.Count < 1)
                {
                    // Dispatcher.Invoke is synchronous, so this method waits here until the
                    // message box is dismissed.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade", "No device is discovered. Please Do Device Discovery", JaldeMex.BrandIdentity.Windows.MessageDialogButtonGroup.Ok, JaldeMex.BrandIdentity.Windows.MessageDialogResult.Cancel, JaldeMex.BrandIdentity.Windows.MessageDialogImage.Warning);
                    }));
                    return;
                }

                // A missing UPF path only matters for a firmware upgrade. When the user chose to
                // skip firmware and only load a clone file, an empty path is accepted and the run
                // continues.
                if (string.IsNullOrEmpty(upfFilePath) && !firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade file", "Please enter a valid *.upf file to upgrade.", JaldeMex.BrandIdentity.Windows.MessageDialogButtonGroup.Ok, JaldeMex.BrandIdentity.Windows.MessageDialogResult.Cancel, JaldeMex.BrandIdentity.Windows.MessageDialogImage.Warning);
                    }));
                }
                else
                {
                    // The order below matters. Statuses are reset and the upgrade-mode dialog is
                    // shown first. Composition must finish before the loop reads
                    // firmwareUpgradePlugin, which is null until composed.
                    _userConfigSettings = firmwareUpgradeOptionsViewModel.UserSettings;
                    ResetPreviousUpgradeStatusAndProgressStatus(firmwareupgradedata);
                    // Shows at most one modal dialog, however many rows qualify, and this thread
                    // waits until the user closes it.
                    CheckIfTheDeviceIsInUpgradeModeAndGetUserCloneFileLoadOptions(firmwareupgradedata, firmwareUpgradeOptionsViewModel);
                    ComposeUpgradePluginAssemblies();

                    // Devices run strictly one after another. Each gets the same sequence: lock
                    // the UI, log, run the plugin, handle the result, then unlock.
                    foreach (FirmwareUpgradeData item in firmwareupgradedata)
                    {
                        if (item.SelectForUpgrade)
                        {
                            isDeviceSelected = true;

                            // Locks the browse and exit buttons and this row's editing controls
                            // for the duration of the device's upgrade. The dispatcher block near
                            // the end of the iteration unlocks them again.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                //--to disable browse and exit button enable
                                firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = false;
                                // disable Editing in Datagrid row
                                item.EnableDisableGridRowEditing = false;
                                item.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                                item.EnableDisableConfigOptionsCombobox = false;
                                firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = false;

                            }));


                            LogManager.UpdateDeviceName("[" + item.DeviceInfo.Description + "-" + item.DeviceInfo.IP + "]" + " ");

                            // Both modes use the same flow; only the wording changes when the
                            // clone-file-only option is on.
                            string upgradeStatusInfo = "Firmware upgrade started ...";
                            if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                            {
                                upgradeStatusInfo = "Loading of clone file started...";
                            }
                            LogManager.WriteMessage("************************************************************************************************");
                            LogManager.WriteMessage(upgradeStatusInfo);

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                item.StatusColumnToolTip = upgradeStatusInfo;
                                // Empties the row's log text so it shows only this run; later
                                // messages are appended to it.
                                item.LogItems = string.Empty;//clear previous log items
                            }));

                            LogManager.WriteMessage("Device information before upgrade => "
                                + "Hostname :" + item.DeviceInfo.HostName + ",  Device Type :"
                                + item.DeviceInfo.Type + string.Concat(",  Config Options :", item.ConfigOptions) + ",  Firmware Versions " + item.DeviceInfo.FW + ".");

                            // The same uifirmwaredata object is reused for every device. Each
                            // iteration points it at the current row and overwrites its status,
                            // text and percentage before reporting. EndRunAfterException also
                            // reads firmwaredata to decide which row to unlock.
                            uifirmwaredata.firmwaredata = item;
                            uifirmwaredata.Logadded = true;
                            uifirmwaredata.Status = "Upgrade In Progress ...";
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                item.LogItems = item.LogItems + upgradeStatusInfo + Environment.NewLine;
                            }));
                            uifirmwaredata.Progressinfo = upgradeStatusInfo;
                            // Starting value for this device. The plugin receives the same object,
                            // so later ReportProgress calls send whatever Percentage it holds by
                            // then.
                            uifirmwaredata.Percentage = 5;

                            worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                            // A short pause follows every progress report in this class.
                            Thread.Sleep(100);

                            //to Disable User Interface once upgrade Started
                            firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(true);

                            // Only a successful post-upgrade step counts as success. If no plugin
                            // matches the device type, both flags stay false and the device is
                            // reported as failed.
                            bool isFirmwareUpgradeSuccess = false;
                            bool isPerformPostUpgradeSuccess = false;

                            // Stops at the first plugin whose DeviceType equals the row's plugin
                            // type; any later matching plugin is never used.
                            foreach (Lazy<IFirmwareUpgradePlugin, IFirmwareUpgradePluginMetadata> upgradePlugin in firmwareUpgradePlugin)
                            {
                                if (upgradePlugin.Metadata.DeviceType.Equals(item.DeviceTypeForUpgradePlugin))
                                {
                                    // The upgrade itself runs only when pre-upgrade returns true.
                                    // The fifth argument is always false here, and the sixth
                                    // passes on whether only a clone file is being loaded.
                                    if (upgradePlugin.Value.Perform_PreUpgrade(item, upfFileExtractPath, worker, uifirmwaredata, false, firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile, firmwareUpgradeOptionsViewModel.UserSettings))
                                    {
                                        isFirmwareUpgradeSuccess = upgradePlugin.Value.Execute_Upgrade();
                                    }

                                    // A failed pre-upgrade or upgrade leaves the loop without
                                    // calling Perform_PostUpgrade.
                                    if (!isFirmwareUpgradeSuccess)
                                    {
                                        break;
                                    }

                                    // Post-upgrade is reached only after a successful upgrade, and
                                    // its result alone decides the device's outcome.
                                    isPerformPostUpgradeSuccess = upgradePlugin.Value.Perform_PostUpgrade();

                                    break;
                                }
                            }

                            // Example: pre-upgrade true, upgrade true and post-upgrade false leave
                            // this flag false. The device then takes the failure branch, and
                            // upgradeFailedCount goes up by one.
                            if (isPerformPostUpgradeSuccess)
                            {
                                upgradeStatusInfo = "Firmware upgrade success";
                                if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                {
                                    upgradeStatusInfo = "Loading of clone file is completed";
                                }
                                // Only the shared progress object gets "Upgrade Success"; the
                                // row's own Status property is not written here.
                                uifirmwaredata.Status = "Upgrade Success";
                                uifirmwaredata.Progressinfo = upgradeStatusInfo;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.StatusColumnToolTip = upgradeStatusInfo;
                                    item.LogItems = item.LogItems + upgradeStatusInfo + Environment.NewLine;
                                }));
                                LogManager.WriteMessage("Device information after upgrade => "
                                    + "Hostname :" + item.DeviceInfo.HostName + ",  Device Type :"
                                     + item.DeviceInfo.Type + string.Concat(",  Config Options :", item.ConfigOptions) + ",  Firmware Versions " + item.DeviceInfo.FW + ".");
                                LogManager.WriteMessage("************************************************************************************************");

                                // Reports whatever Percentage the shared object holds after the
                                // plugin ran.
                                worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);

                                firmwareUpgradeOptionsViewModel.upgradeSuccessCount++;
                                Thread.Sleep(100);
                            }
                            else
                            {
                                // Failure also asks the view model, on the UI thread, to update
                                // the row's suggested upgrade text. The row log points the user to
                                // the full log file.
                                upgradeStatusInfo = "Upgrade is unsuccessful";
                                if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                {
                                    upgradeStatusInfo = "Loading of clone file is unsuccessful";
                                }
                                uifirmwaredata.Status = "Upgrade Failed";
                                uifirmwaredata.Progressinfo = upgradeStatusInfo;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.StatusColumnToolTip = upgradeStatusInfo;
                                    //update suggestions when the upgrade is failed
                                    firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(item);

                                    item.LogItems = item.LogItems + upgradeStatusInfo + ". Please check log for more information" + Environment.NewLine;
                                }));
                                worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                                LogManager.WriteMessage(upgradeStatusInfo);
                                LogManager.WriteMessage("************************************************************************************************");

                                firmwareUpgradeOptionsViewModel.upgradeFailedCount++;
                                Thread.Sleep(100);
                            }
                            //--Enable UI after the Upgrade
                            firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);

                            // Unlocks what the start of the iteration locked. The config combobox
                            // comes back only for rows whose plugin type is "EPack", and the
                            // clone-file browse button only for rows set to Load_Clone_File; other
                            // rows keep them disabled. Clearing SelectForUpgrade means pressing
                            // upgrade again does not repeat the same devices.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                firmwareUpgradeOptionsViewModel.updateUpgradeStatus();
                                //enable  browse and exit button enable
                                firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                                firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = true;

                                // enable Editing in Datagrid row
                                item.EnableDisableGridRowEditing = true;
                                if (item.DeviceTypeForUpgradePlugin == "EPack")
                                {
                                    item.EnableDisableConfigOptionsCombobox = true;
                                }
                                if (item.ConfigOptions == ConfigOptions.Load_Clone_File)
                                {
                                    item.EnableDisableGridRowDetailsCloneFileBrowseButton = true;
                                }

                                //update the select for upgrade flag to false
                                item.SelectForUpgrade = false;

                            }));

                            // Clears the per-device log prefix before the next device or the end
                            // of the run.
                            LogManager.UpdateDeviceName("");
                        }
                    }


                    // Reached only after the loop. With rows present but none selected, nothing
                    // was upgraded, so the user is prompted.
                    if (!isDeviceSelected)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade", "Please select a device for the upgrade to start", JaldeMex.BrandIdentity.Windows.MessageDialogButtonGroup.OkCancel, JaldeMex.BrandIdentity.Windows.MessageDialogResult.Cancel, JaldeMex.BrandIdentity.Windows.MessageDialogImage.Warning);

                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Execute_BootAndFirmwareUpgrade writes the same file and method labels to the
                // error log.
                LogManager.WriteErrorLog("PerformUpgrades.cs", "UpgradeFirmware", ex);
                EndRunAfterException(uifirmwaredata, firmwareUpgradeOptionsViewModel);
            }
        }

        /// <summary>
        /// After an exception ended a run: the device it was upgrading counts as failed, and the
        /// in-progress flag, buttons, row editing and log prefix that its run set are released.
        /// </summary>
        private void EndRunAfterException(UIFirmwareupgradedata uifirmwaredata, ViewModels.FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            // A failure is counted only when the view model still reports an upgrade in progress,
            // that is, when the exception hit while a device's run was underway.
            if (ViewModels.FirmwareUpgradeOptionsViewModel.UpgradeInProgress)
            {
                firmwareUpgradeOptionsViewModel.upgradeFailedCount++;
            }
            // Runs whether or not a device was in progress, so the in-progress flag, log prefix
            // and buttons are released in every case.
            firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);
            LogManager.UpdateDeviceName("");
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                firmwareUpgradeOptionsViewModel.updateUpgradeStatus();
                firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = true;
                // firmwaredata is the row most recently assigned to the shared object, and the
                // null check covers an object that never had a row assigned. Only row editing is
                // restored; that row's combobox, clone-file button and selection are left as they
                // were.
                if (uifirmwaredata.firmwaredata != null)
                {
                    uifirmwaredata.firmwaredata.EnableDisableGridRowEditing = true;
                }
            }));
        }

        /// <summary>
        /// Display message to verify whether device is in upgrade mode and get options to load clone file
        /// </summary>
        /// <param name="firmwareupgradedata"></param>
        /// <param name="firmwareUpgradeOptionsViewModel"></param>
        private void CheckIfTheDeviceIsInUpgradeModeAndGetUserCloneFileLoadOptions(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, ViewModels.FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            // Scans every row, selected or not.
            foreach (FirmwareUpgradeData item in firmwareupgradedata)
            {                
                // The null check stops rows with no suggestion from throwing on Contains. The text
                // match is case-sensitive, and the row must also be set to Factory_Default.
                if (item.SuggestedUpgrade != null && item.SuggestedUpgrade.Contains("Device in Upgrade mode") && item.ConfigOptions == ConfigOptions.Factory_Default)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The dialog receives the view model, is owned by the main window and
                        // opens centred on screen.
                        CloneFileInfoView dialog = new CloneFileInfoView(firmwareUpgradeOptionsViewModel)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            Owner = Window.GetWindow(firmwareUpgradeOptionsViewModel.MainWindowDataContext.MainContent)
                        };

                        dialog.ShowDialog();                        
                    }));
                    // The first qualifying row ends the scan, so there is one dialog per run.
                    break;
                }
            }
        }

        /// <summary>
        /// Reset previous upgrade status
        /// </summary>
        /// <param name="firmwareupgradedata"></param>
        private void ResetPreviousUpgradeStatusAndProgressStatus(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            // Any exception here is swallowed, so a failed reset never stops the upgrade that
            // follows.
            try
            {
                foreach (FirmwareUpgradeData item in firmwareupgradedata)
                {
                    // Only selected rows are reset; other rows keep the status from their last
                    // run.
                    if (item.SelectForUpgrade)
                    {
                        //reset the status and progress bar value
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            item.Status = "Upgrade not started";
                            item.Progress = 0;//reset previous upgrade progress
                            item.ProgressInfo = "Upgrade not started";
                        }));
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// This function Executes both boot and firmware up-grade for the chosen Device types
        /// </summary>
        /// <param name="firmwareupgradedata"></param>
        /// <param name="uifirmwaredata"></param>
        /// <param name="specialUpfExtractPath"></param>
        /// <param name="firmwareUpgradeOptionsViewModel"></param>
        /// <param name="worker"></param>
        /// <param name="bootUpgradeFilePath"></param>
        /// <param name="upfFileExtractPath"></param>
        internal void Execute_BootAndFirmwareUpgrade(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, UIFirmwareupgradedata uifirmwaredata,
            string specialUpfExtractPath, ViewModels.FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel, BackgroundWorker worker, string bootUpgradeFilePath,
            string upfFileExtractPath)
        {
            try
            {
                bool isDeviceSelected = false;

                // Unlike in Execute_Upgrade, composition and the upgrade-mode dialog come before
                // the empty-list check; with no rows the dialog scan finds nothing anyway. This
                // method does not check for a UPF path.
                ComposeUpgradePluginAssemblies();

                // Must be stored before Execute_FirmwareUpgrade runs, because that method reads
                // the field instead of a parameter.
                _userConfigSettings = firmwareUpgradeOptionsViewModel.UserSettings;
                CheckIfTheDeviceIsInUpgradeModeAndGetUserCloneFileLoadOptions(firmwareupgradedata, firmwareUpgradeOptionsViewModel);

                if (firmwareupgradedata.Count < 1)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade", "No device is discovered. Please Do Device Discovery", JaldeMex.BrandIdentity.Windows.MessageDialogButtonGroup.Ok, JaldeMex.BrandIdentity.Windows.MessageDialogResult.Cancel, JaldeMex.BrandIdentity.Windows.MessageDialogImage.Warning);
                    }));
                    return;
                }

                ResetPreviousUpgradeStatusAndProgressStatus(firmwareupgradedata);
                foreach (FirmwareUpgradeData item in firmwareupgradedata)
                {
                    if (item.SelectForUpgrade)
                    {
                        isDeviceSelected = true;

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            //--to disable browse and exit button enable
                            firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = false;
                            // disable Editing in Datagrid row
                            item.EnableDisableGridRowEditing = false;
                            item.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                            item.EnableDisableConfigOptionsCombobox = false;
                            firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = false;
                        }));
                        // Same "[Description-IP] " prefix as in Execute_Upgrade, cleared again
                        // after the device.
                        LogManager.UpdateDeviceName("[" + item.DeviceInfo.Description + "-" + item.DeviceInfo.IP + "]" + " ");

                        LogManager.WriteMessage("************************************************************************************************");
                        LogManager.WriteMessage("Boot Upgrade Started...");

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            item.StatusColumnToolTip = "Boot Upgrade Started...";
                            item.LogItems = "";//clear previous log items
                        }));

                        LogManager.WriteMessage("Device information before Boot upgrade => "
                            + "Hostname :" + item.DeviceInfo.HostName + ",  Device Type :"
                             + item.DeviceInfo.Type + string.Concat(",  Config Options :", item.ConfigOptions) + ",  Firmware Versions " + item.DeviceInfo.FW + ".");

                        // Points the shared progress object at this row and overwrites the
                        // previous device's values.
                        uifirmwaredata.firmwaredata = item;
                        uifirmwaredata.Logadded = true;
                        uifirmwaredata.Status = "Upgrade In Progress ...";
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            item.LogItems = item.LogItems + "Boot upgrade started ..." + Environment.NewLine;
                        }));
                        uifirmwaredata.Progressinfo = "Boot upgrade started...";
                        uifirmwaredata.Percentage = 5;

                        // Here the in-progress flag is raised before the first progress report,
                        // which is the reverse of the order in Execute_Upgrade.
                        firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(true);
                        worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                        Thread.Sleep(100);

                        bool isBootUpgradeSuccess = false;
                        // Boot stage. The first boot plugin with a matching DeviceType gets the
                        // special extract path, the boot file path and the ini data left by the
                        // last UPF verification. With no match, the boot stage counts as failed
                        // and firmware is not attempted.
                        foreach (Lazy<IBootUpgradePlugin, IFirmwareUpgradePluginMetadata> upgradePlugin in bootUpgradePlugin)
                        {
                            if (upgradePlugin.Metadata.DeviceType.Equals(item.DeviceTypeForUpgradePlugin))
                            {
                                isBootUpgradeSuccess = upgradePlugin.Value.Execute_BootUpgrade(item, specialUpfExtractPath, worker, uifirmwaredata, bootUpgradeFilePath, _bootUpgradeIniInformation);

                                break;
                            }
                        }

                        // Firmware is upgraded only after a successful boot upgrade; a boot
                        // success by itself is never counted.
                        if (isBootUpgradeSuccess)
                        {
                            uifirmwaredata.Progressinfo = "Boot upgrade Success";
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                item.LogItems = item.LogItems + "Boot upgrade success" + Environment.NewLine;
                            }));
                            LogManager.WriteMessage("Device information after Boot upgrade => "
                                + "Hostname :" + item.DeviceInfo.HostName + ",  Device Type :"
                             + item.DeviceInfo.Type + string.Concat(",  Config Options :", item.ConfigOptions) + ",  Firmware Versions " + item.DeviceInfo.FW + ".");
                            LogManager.WriteMessage("************************************************************************************************");

                            worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                            Thread.Sleep(100);

                            // Execute_FirmwareUpgrade writes the row's final tooltip and log text
                            // itself and returns false on its own exceptions. Firmware-stage
                            // errors therefore do not reach EndRunAfterException, and the loop
                            // moves on to the next device.
                            if (Execute_FirmwareUpgrade(item, upfFileExtractPath, worker, uifirmwaredata))
                            {
                                // Both outcomes clear the in-progress flag and refresh the row's
                                // suggested status; only the counter that is incremented differs.
                                firmwareUpgradeOptionsViewModel.upgradeSuccessCount++;

                                //to Enable User Interface once upgrade is finished
                                firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);

                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(item);

                                }));
                            }
                            else
                            {
                                firmwareUpgradeOptionsViewModel.upgradeFailedCount++;

                                //to Enable User Interface once upgrade is finished
                                firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(item);
                                }));
                            }
                        }
                        else
                        {
                            // Boot failure skips the firmware stage and counts the device as one
                            // failure.
                            uifirmwaredata.Status = "Upgrade Failed";
                            uifirmwaredata.Progressinfo = "Boot upgrade is unsuccessful.";
                            firmwareUpgradeOptionsViewModel.upgradeFailedCount++;

                            //to Enable User Interface once upgrade is finished
                            firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                //Update suggestions when Upgrade fails
                                firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(item);

                                item.LogItems = item.LogItems + "Boot upgrade is unsuccessful. Please check Log for more information" + Environment.NewLine;
                            }));
                            worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                            LogManager.WriteMessage("Boot upgrade is unsuccessful.");
                            LogManager.WriteMessage("************************************************************************************************");
                            Thread.Sleep(100);
                        }

                        // Same unlocking as in Execute_Upgrade: EPack rows get the combobox back,
                        // Load_Clone_File rows get the browse button, and the row is deselected.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            firmwareUpgradeOptionsViewModel.updateUpgradeStatus();
                            //--to enable browse and exit button
                            firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                            // enable Editing in Datagrid row
                            item.EnableDisableGridRowEditing = true;
                            if (item.DeviceTypeForUpgradePlugin == "EPack")
                            {
                                item.EnableDisableConfigOptionsCombobox = true;
                            }
                            if (item.ConfigOptions == ConfigOptions.Load_Clone_File)
                            {
                                item.EnableDisableGridRowDetailsCloneFileBrowseButton = true;
                            }
                            firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = true;
                            item.SelectForUpgrade = false;
                        }));

                        LogManager.UpdateDeviceName("");
                    }
                }

                if (!isDeviceSelected)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Upgrade", "Please select a device for the upgrade to start", JaldeMex.BrandIdentity.Windows.MessageDialogButtonGroup.OkCancel, JaldeMex.BrandIdentity.Windows.MessageDialogResult.Cancel, JaldeMex.BrandIdentity.Windows.MessageDialogImage.Warning);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("PerformUpgrades.cs", "UpgradeFirmware", ex);
                EndRunAfterException(uifirmwaredata, firmwareUpgradeOptionsViewModel);
            }
        }

        /// <summary>
        /// Compose all *.dll files found in the same folder and all assemblies marked with the plugin attribute
        /// </summary>
        public void ComposeUpgradePluginAssemblies()
        {
            // Builds a new catalog and container on every call from the folder of the executing
            // assembly. A DirectoryCatalog created without a search pattern reads the *.dll files
            // there.
            var catalog = new AggregateCatalog();
            var directoryCatalog = new DirectoryCatalog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            catalog.Catalogs.Add(directoryCatalog);

            var container = new CompositionContainer(catalog);
            // Fills both ImportMany properties on this instance and replaces any plugins from an
            // earlier call. The container is a local variable and is not kept.
            container.ComposeParts(this);
        }

        /// <summary>
        /// Verify the UPF file unpack an check the single files can be found. Extract the bootfilepath from the .upf file.
        /// It uses the ini file for identifying the upgrade files and verifying them.
        /// </summary>
        /// <param name="_upfExtractPath"></param>
        internal string GetBootUpgradeFilePathfromNormalUPFfile(string _upfExtractPath)
        {
            // Returns the full boot file path only when ini extraction, file verification and
            // signature verification all succeed and the ini names a boot file; otherwise it
            // returns an empty string. Example: extract path C:\Upf and BootFile boot.img give
            // C:\Upf\boot.img. As a side effect, it leaves the ini data in
            // _bootUpgradeIniInformation for the boot plugin.
            if (UnPackAndVerifyUPFfile(_upfExtractPath))
            {
                if (_bootUpgradeIniInformation != null && !string.IsNullOrEmpty(_bootUpgradeIniInformation.BootFile))
                {
                    return _upfExtractPath + "\\" + _bootUpgradeIniInformation.BootFile;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Extract files and compare with ini and der. Verify the Signature.
        /// </summary>
        /// <param name="upfFileExtractPath"></param>
        /// <returns></returns>
        private bool UnPackAndVerifyUPFfile(string upfFileExtractPath)
        {
            try
            {
                /***
                 * Read the upgrade data from the upgrade.ini of the extracted UPF files,
                 * then verify the files and their signature.
                 */
                _bootUpgradeIniInformation = new IniFileAvailableUpgradeData();
                _unPackAndVerifyUpgrades = new UnPackAndVerifyUpgrades();
                // Replaces the placeholder object created just above with the extractor's result.
                // A null result means the ini could not be read, and no message is logged for that
                // case.
                _bootUpgradeIniInformation = _unPackAndVerifyUpgrades.ExtractIniFileUpgradeData(upfFileExtractPath);

                if (_bootUpgradeIniInformation == null)
                {
                    return false;//Returning False is UnPackAndVerifyUPFfile is unsuccessful
                }

                // File verification against the ini runs first; the signature is checked only
                // after it passes.
                if (!_unPackAndVerifyUpgrades.VerifyUnPackedFiles(upfFileExtractPath, _bootUpgradeIniInformation))
                {
                    LogManager.ActionLog("Verifying unpacked upf files is unsuccessful. "
                          + "Please verify UPFfile");
                    return false;//Returning Fasle is Verification fails
                }

                if (!_unPackAndVerifyUpgrades.VerifySignature(upfFileExtractPath, _bootUpgradeIniInformation))
                {
                    LogManager.ActionLog("Verifying Sigature of upf files is unsuccessful.  "
                          + "Please verify UPFfile");
                    return false;//Returning Fasle is Verifying Sigature fails
                }

                return true;
            }
            catch (System.Exception exp)
            {
                // An exception from any step becomes a false result, and only its message is
                // logged.
                LogManager.WriteMessage("Exception in while unpacking upf file " + exp.Message);
                return false;
            }
        }

        /// <summary>
        /// to check and excute only firmware upgrade
        /// </summary>
        /// <param name="item"></param>
        /// <param name="upfFileExtractPath"></param>
        /// <param name="worker"></param>
        /// <param name="uifirmwaredata"></param>
        /// <returns></returns>
        private bool Execute_FirmwareUpgrade(FirmwareUpgradeData item, string upfFileExtractPath, BackgroundWorker worker, UIFirmwareupgradedata uifirmwaredata)
        {
            try
            {
                bool isFirmwareUpgradeSuccess = false;
                bool isPerformPostUpgradeSuccess = false;

                // Same plugin sequence as in Execute_Upgrade, but the clone-file flag is always
                // false and the settings come from _userConfigSettings. firmwareUpgradePlugin must
                // already be composed, which the caller does beforehand.
                foreach (Lazy<IFirmwareUpgradePlugin, IFirmwareUpgradePluginMetadata> upgradePlugin in firmwareUpgradePlugin)
                {
                    if (upgradePlugin.Metadata.DeviceType.Equals(item.DeviceTypeForUpgradePlugin))
                    {

                        if (upgradePlugin.Value.Perform_PreUpgrade(item, upfFileExtractPath, worker, uifirmwaredata, false, false, _userConfigSettings))
                        {
                            isFirmwareUpgradeSuccess = upgradePlugin.Value.Execute_Upgrade();
                        }

                        if (!isFirmwareUpgradeSuccess)
                        {
                            break;
                        }
                        else
                        {
                            isPerformPostUpgradeSuccess = upgradePlugin.Value.Perform_PostUpgrade();

                            break;
                        }
                    }
                }
                // Success requires the post-upgrade step. No matching plugin, or a failed
                // pre-upgrade, upgrade or post-upgrade, leads to the failure branch and a false
                // return.
                if (isPerformPostUpgradeSuccess)
                {
                    uifirmwaredata.Status = "Upgrade Success";
                    uifirmwaredata.Progressinfo = "Firmware upgrade success";
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.StatusColumnToolTip = "Firmware upgrade success";
                        item.LogItems = item.LogItems + "Firmware upgrade success." + Environment.NewLine;
                    }));

                    LogManager.WriteMessage("Device information after upgrade => "
                        + "Hostname :" + item.DeviceInfo.HostName + ",  Device Type :"
                         + item.DeviceInfo.Type + string.Concat(",  Config Options :", item.ConfigOptions) + ",  Firmware Versions " + item.DeviceInfo.FW + ".");
                    LogManager.WriteMessage("************************************************************************************************");

                    worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                    Thread.Sleep(100);
                    return true;
                }
                else
                {
                    uifirmwaredata.Status = "Upgrade Failed";
                    uifirmwaredata.Progressinfo = "Upgrade is unsuccessful";
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.StatusColumnToolTip = "Upgrade is unsuccessful";
                        item.LogItems = item.LogItems + "Upgrade is unsuccessful. Please check Log for more information" + Environment.NewLine;
                    }));
                    worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);

                    LogManager.WriteMessage("Upgrade is unsuccessful.");
                    LogManager.WriteMessage("************************************************************************************************");
                    Thread.Sleep(100);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into the same failed row state and a false
                // return. The caller then counts the device as failed and continues with the next
                // one.
                LogManager.WriteErrorLog("PerformUpgrades.cs", "Execute_FirmwareUpgrade", ex);
                uifirmwaredata.Status = "Upgrade Failed";
                uifirmwaredata.Progressinfo = "Upgrade is unsuccessful";
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    item.StatusColumnToolTip = "Upgrade is unsuccessful";
                    item.LogItems = item.LogItems + "Upgrade is unsuccessful. Please check Log for more information" + Environment.NewLine;
                }));
                worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                return false;
            }
        }


        #endregion
    }
}
