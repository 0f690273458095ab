/*
 * Runs firmware upgrades, clone-file loads and combined boot-and-firmware upgrades on the devices
 * in a collection. It runs on a BackgroundWorker thread and sends every change to rows, dialogs
 * and view-model buttons through the WPF dispatcher. Upgrade plugins are found with MEF in the
 * executing assembly's folder and matched to each device by comparing the metadata DeviceType with
 * the device's DeviceTypeForUpgradePlugin. For each device selected for upgrade, a run locks the
 * row, logs device details before and after, calls the first matching plugin, and turns its result
 * and flags into status text and success or failure counts. It then unlocks the row and clears the
 * selection. The boot path first unpacks and verifies both extract folders, which fills the ini
 * fields that the path getters read; an exception in either run goes to EndRunAfterException,
 * which frees the buttons and the in-progress flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Reflection;
using System.IO;
using Evritor.CommonServices;
using Evritor.UpgradeUtility;
using Evritor.UpgradePluginContract;
using Evritor.FirmwareManagementTool.ViewModels;
using JaldeMex.BrandIdentity.Windows;
using Evritor.FirmwareManagementTool.ViewComponents;


namespace Evritor.FirmwareManagementTool.ModelServices
{
    /// <summary>
    /// Keeps per-run state: the plugin collections filled by composition and the ini data parsed by
    /// the latest verify of each extract folder. Both entry methods expect to run one at a time,
    /// because they share these fields and the shared progress object.
    /// </summary>
    public class PerformUpgrades
    {
        /// <summary>
        /// Replaced by each call to UnPackAndVerifyFirmwareUpgradeUPFfile, so the firmware path
        /// getters read whatever the latest verify of a firmware folder parsed. The value may be
        /// null when parsing failed.
        /// </summary>
        private IniFileAvailableUpgradeData _firmwareUpgradeIniInformation;
        /// <summary>
        /// Replaced by each call to UnPackAndVerifyBootUpgradeUPFfile;
        /// GetFirmwareUpgradeFilePathfromPathForBootUpgrade reads it only after that call returns
        /// true.
        /// </summary>
        private IniFileAvailableUpgradeData _bootUpgradeIniInformation;

        /// <summary>
        /// A fresh instance is created for every firmware verify rather than reused.
        /// </summary>
        private UnPackAndVerifyUpgrades _unPackAndVerifyFirmwareUpgrades;
        /// <summary>
        /// A fresh instance is created for every boot verify rather than reused.
        /// </summary>
        private UnPackAndVerifyUpgrades _unPackAndVerifyBootUpgrades;

        /// <summary>
        /// Copied from the view model's UserSettings at the start of each run; the plugins get
        /// UserSettings straight from the view model.
        /// </summary>
        UserConfigSettings _userConfigSettings;

        /// <summary>
        /// Filled by ComposeUpgradePluginAssemblies and null until then. Lazy means a plugin object
        /// is only built when Value is first read, which happens only for a device whose type
        /// matches the metadata.
        /// </summary>
        [ImportMany(typeof(IBootUpgradePlugin))]
        IEnumerable<Lazy<IBootUpgradePlugin, IFirmwareUpgradePluginMetadata>> bootUpgradePlugin { get; set; }

        /// <summary>
        /// Filled by ComposeUpgradePluginAssemblies, which runs before the device loop below reads
        /// this collection. Only plugins whose metadata DeviceType matches a selected device are
        /// ever built.
        /// </summary>
        [ImportMany(typeof(IFirmwareUpgradePlugin))]
        IEnumerable<Lazy<IFirmwareUpgradePlugin, IFirmwareUpgradePluginMetadata>> firmwareUpgradePlugin { get; set; }

        /// <summary>
        /// Runs on the worker thread and handles the selected devices one after another, in
        /// collection order. Checks happen in this order: at least one device exists, a upf path is
        /// given unless only a clone file is loaded, and no selected device is in boot upgrade
        /// mode. Only then are plugins composed and devices upgraded. uifirmwaredata is one shared
        /// object that is reused for every device and sent with each ReportProgress call.
        /// </summary>
        public void Execute_Upgrade(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, UIFirmwareupgradedata uifirmwaredata,
                                    string upfFilePath, string upfFileExtractPath, FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel,
                                    BackgroundWorker worker)
        {
            try
            {
                bool isDeviceSelectedForUpgrade = false;

                // An empty collection ends the run before any status is reset or any plugin is
                // loaded.
                if (firmwareupgradedata.Count<1)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Firmware Upgrade", "No device is discovered. Please Do Device Discovery", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning, null);

                    }));
                    return;
                }


                // An empty upf path is accepted only when SkipFirmwareUpdateAndLoadCloneFile is
                // set. In that case the empty path is still written to each device's
                // firmwareupfFilePath further down.
                if (String.IsNullOrEmpty(upfFilePath) && !firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Firmware Upgrade", "Please enter a valid *.upf file to upgrade.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning, null);
                    }));

                }
                else
                {
                    // Statuses of the selected devices are reset before the boot-mode check, so a
                    // run that stops there still leaves those rows showing "Upgrade Not Started".
                    _userConfigSettings = firmwareUpgradeOptionsViewModel.UserSettings;

                    ResetPreviousUpgradeStatusAndProgressStatus(firmwareupgradedata);
                    //built-in defense against Boot and firmware hybrid recommendation bug
                    if(AreAnyDevicesIsInBootUpgradeMode(firmwareupgradedata, firmwareUpgradeOptionsViewModel))
                    {
                        // A single selected device in boot upgrade mode stops the whole run before
                        // any device is touched; the operator has to run the boot upgrade path
                        // first.
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            MessageDialog.Show("Evritor Firmware Manangement Tool", "Firmware Upgrade", "One or more devices is in Boot Upgrade Mode.\n\nPlease perform Boot Upgrade on devices first.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Error, null);
                        }));
                        return;
                    }

                    // This may open the clone-file dialog modally. Dispatcher.Invoke is
                    // synchronous, so the worker waits until the dialog closes before plugins are
                    // loaded and upgrades begin.
                    CheckIfTheDevicesAreInUpgradeModeAndGetUserCloneFileLoadOptions(firmwareupgradedata, firmwareUpgradeOptionsViewModel);
                    // Composition runs again on every run, so the plugin list reflects the
                    // assemblies in the folder at this moment. A composition error is thrown into
                    // the catch below.
                    ComposeUpgradePluginAssemblies();
                    using (var firmwaredata = firmwareupgradedata.GetEnumerator())
                    {
                        while (firmwaredata.MoveNext())
                        {
                            FirmwareUpgradeData fd = firmwaredata.Current;
                            // Devices that are not selected are skipped without any change. The
                            // flag set below records that at least one device was handled, for the
                            // message after the loop.
                            if (fd.SelectForUpgrade)
                            {
                                isDeviceSelectedForUpgrade = true;
                                String upgradeStatusInfo;

                                // Invoke is synchronous, so the row and the browse and exit
                                // buttons are locked before any plugin work starts for this
                                // device.
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = false;
                                    fd.DisableAllBeforeStartingUpgradeOperation();
                                    //Following code disbales "SELECT FOR UPGRADE" even before upgrade thread is executed. 
                                    //This is requried for CLONE FILE LOADING where we can not disable Exit Button while making UpgradeInProgress as true.
                                    //e.g user clicks on upgrade, then clicks on exit button ==> it is ignored as it is except validation and upgrade proper is common 
                                    firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = false;
                                    //Updating DataModel property on firmwareupgradedata for each device.
                                    fd.firmwareupfFilePath = upfFilePath;
                                }));
                                

                                // Every LogManager entry written for this device gets this prefix
                                // until it is cleared after the device ends, or in
                                // EndRunAfterException.
                                LogManager.UpdateDeviceName("[" + fd.DeviceInfo.Description + "-" + fd.DeviceInfo.IP + "] ");
                                upgradeStatusInfo = "Firmware Upgrade started ...";
                                if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                {
                                    upgradeStatusInfo = "Loading of clone file started...";
                                }
                                //Adding log entries
                                LogManager.WriteMessage("************************************************************************************************");
                                LogManager.WriteMessage(upgradeStatusInfo);
                                // The row's tooltip and log text are cleared so this run's entries
                                // do not mix with the previous run's.
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    fd.StatusColumnToolTip = upgradeStatusInfo;
                                    fd.LogItems = string.Empty;
                                }));

                                LogManager.WriteMessage("Device information before upgrade => "
                                            + "Hostname :" + fd.DeviceInfo.HostName
                                            + ",  Device Type :" + fd.DeviceInfo.Type
                                            + ",  Config Options :" + fd.ConfigOptions.ToString()
                                            + ",  Firmware Versions " + fd.DeviceInfo.FW + ".");

                                //Reseting Progress and status information for each device
                                uifirmwaredata.firmwaredata = fd;
                                // The shared progress object now points at this device. The plugin
                                // updates it, and EndRunAfterException uses firmwaredata to unlock
                                // the row if an exception occurs.
                                uifirmwaredata.Logadded = true;
                                uifirmwaredata.Status = "Upgrade in Progress...";
                            
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    fd.AppendLogItems(upgradeStatusInfo);

                                }));

                                uifirmwaredata.Progressinfo = upgradeStatusInfo;
                                // Progress starts at 5 percent. The plugin may raise Percentage,
                                // and the final reports below send whatever value it left.
                                uifirmwaredata.Percentage = 5;

                                // ReportProgress passes uifirmwaredata as the user state, so the
                                // progress handler reads the current device and its texts from it.
                                worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                                Thread.Sleep(100);

                                // Set before the plugin call, so an exception during the plugin
                                // work finds the flag set and EndRunAfterException counts one
                                // failure.
                                firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(true);

                                // Starts false, so a device with no matching firmware plugin is
                                // reported as unsuccessful.
                                bool isFirmwareUpgradeSuccessful = false;
                                // Reported only by a successful firmware upgrade; the clone-load
                                // branch breaks out before these flags are read.
                                bool manualIntervention = false;
                                bool carryOverIssues = false;

                                // Only the first plugin whose DeviceType matches is used, because
                                // every branch ends with break. For example, if two plugins share
                                // a type, only the first one found runs. If no plugin matches, the
                                // success flag stays false.
                                foreach (Lazy<IFirmwareUpgradePlugin, IFirmwareUpgradePluginMetadata> asmplugin in firmwareUpgradePlugin)
                                {
                                    if (asmplugin.Metadata.DeviceType.Equals(fd.DeviceTypeForUpgradePlugin))
                                    {
                                        isFirmwareUpgradeSuccessful = true;
                                        if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                        {
                                            // Clone loading does not use upfFileExtractPath; the
                                            // plugin receives only the device, worker, progress
                                            // object and settings.
                                            if (!asmplugin.Value.Perform_CloneFileLoad(fd, worker, uifirmwaredata, firmwareUpgradeOptionsViewModel.UserSettings))
                                            {
                                                // On failure the row details open so the operator
                                                // can see the log.
                                                isFirmwareUpgradeSuccessful = false;
                                                uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                            }
                                            break;
                                        }
                                        else if (!asmplugin.Value.Perform_FirmwareUpgrade(fd, upfFileExtractPath, worker, uifirmwaredata, firmwareUpgradeOptionsViewModel.UserSettings))
                                        {
                                            // On a failed firmware upgrade the flags stay false
                                            // and the row details open.
                                            isFirmwareUpgradeSuccessful = false;
                                            uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                            break;
                                        }
                                        else
                                        {
                                            // Both post-upgrade questions are asked after a
                                            // successful upgrade, and either can open the row
                                            // details.
                                            if (asmplugin.Value.IsManualPostUpgradeActionByUserRequired())
                                            {
                                                manualIntervention = true;
                                                uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                            }
                                            if (asmplugin.Value.UserNeedsToManuallyCheckCloneRestoreReport())
                                            {
                                                carryOverIssues = true;
                                                uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                            }
                                            break;
                                        }
                                    }

                                }

                                // carryOverIssues is checked before manualIntervention, so when
                                // both are set the text asks for a review of clone restore issues.
                                if (isFirmwareUpgradeSuccessful)
                                {
                                    if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                    {
                                        if (carryOverIssues)
                                        {
                                            upgradeStatusInfo = "Loading of clone file is completed - please review clone restore issues";
                                        }
                                        else if (manualIntervention)
                                        {
                                            upgradeStatusInfo = "Loading of clone file is completed - manual action required by operator";
                                        }
                                        else
                                        {
                                            upgradeStatusInfo = "Loading of clone file is completed";
                                        }
                                    }
                                    else
                                    {
                                        if (carryOverIssues)
                                        {
                                            upgradeStatusInfo = "Firmware upgrade successful - please review clone restore issues";
                                        }
                                        else if (manualIntervention)
                                        {
                                            upgradeStatusInfo = "Firmware upgrade successful - manual action required by operator";
                                        }
                                        else
                                        {
                                            upgradeStatusInfo = "Firmware upgrade successful";
                                        }
                                    }

                                    // Status and Progressinfo get the same text here, and the
                                    // progress handler reads them from the shared object.
                                    uifirmwaredata.Status = upgradeStatusInfo;
                                    uifirmwaredata.Progressinfo = upgradeStatusInfo;

                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        fd.StatusColumnToolTip = upgradeStatusInfo;
                                        fd.AppendLogItems(upgradeStatusInfo);
                                    }));

                                    // Logged after the plugin ran, so the values show what fd
                                    // holds after the upgrade.
                                    LogManager.WriteMessage("Device information after upgrade => "
                                                + "Hostname :" + fd.DeviceInfo.HostName
                                                + ",  Device Type :" + fd.DeviceInfo.Type
                                                + ",  Config Options :" + fd.ConfigOptions.ToString()
                                                + ",  Firmware Versions " + fd.DeviceInfo.FW + ".");


                                    LogManager.WriteMessage("************************************************************************************************");
                                    // Sends the final state at the last percentage the plugin set.
                                    worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                                    // Counted on the worker thread; updateUpgradeStatus reads the
                                    // counts later on the UI thread.
                                    firmwareUpgradeOptionsViewModel.upgradeSuccessCount++;
                                    Thread.Sleep(100);

                                }
                                else
                                {
                                    // Progressinfo and the tooltip get the "is unsuccessful"
                                    // wording, while Status below gets a shorter text in the clone
                                    // case.
                                    upgradeStatusInfo = "Upgrade unsuccessful";
                                    if (firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                    {
                                        upgradeStatusInfo = "Loading of clone file is unsuccessful";
                                    }
                                    uifirmwaredata.Status = firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile
                                        ? "Loading of clone file unsuccessful" : "Upgrade unsuccessful";
                                    uifirmwaredata.Progressinfo = upgradeStatusInfo;

                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        fd.StatusColumnToolTip = upgradeStatusInfo;
                                        // Runs on the UI thread because it updates the row's
                                        // suggested upgrade after a failure.
                                        firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(fd);
                                        fd.AppendLogItems(upgradeStatusInfo + ".  Please check log for more information");
                                    }));

                                    worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);

                                    LogManager.WriteMessage(upgradeStatusInfo);
                                    LogManager.WriteMessage("************************************************************************************************");
                                    // Counts each failed device once, including devices with no
                                    // matching plugin.
                                    firmwareUpgradeOptionsViewModel.upgradeFailedCount++;
                                    Thread.Sleep(100);

                                }

                                // Cleared before the row is unlocked. An exception after this
                                // point finds the flag clear, so EndRunAfterException does not
                                // count the device a second time.
                                firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);
                                // Unlocks the buttons and the row and refreshes the clone file.
                                // Clearing SelectForUpgrade means a later run skips this device
                                // unless the operator selects it again.
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    firmwareUpgradeOptionsViewModel.updateUpgradeStatus();

                                    firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                                    firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = true;

                                    fd.ReenableAllAfterEndOfUpgradeOperation();
                                    firmwareUpgradeOptionsViewModel.UpdateCloneFile(fd, true);
                                    fd.SelectForUpgrade = false;
                                }));
                                // Clears the device prefix so entries written between devices
                                // carry no device name.
                                LogManager.UpdateDeviceName("");
                            }
                        }
                    }

                    // Shown once after the loop, only when no device in the collection was
                    // selected. The OK/Cancel answer is not read.
                    if (!isDeviceSelectedForUpgrade)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            MessageDialog.Show("Evritor Firmware Manangement Tool"
                                                , "Firmware Upgrade"
                                                , "Please select a device for the upgrade to start",
                                                    MessageDialogButtonGroup.OKCancel,
                                                    MessageDialogResult.OK,
                                                    MessageDialogImage.Warning, null);
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole run: devices after the failing one are not
                // processed and keep their selection.
                LogManager.WriteErrorLog("PerformUpgrades.cs", "UpgradeFirmware", e);
                EndRunAfterException(uifirmwaredata, firmwareUpgradeOptionsViewModel);
            }
        }

        /// <summary>
        /// Returns true at the first selected device that meets both tests: its SuggestedUpgrade
        /// contains the boot-mode text (case-sensitive) and its DeviceInfo reports firmware in boot
        /// upgrade. Devices with a null SuggestedUpgrade are skipped. An empty collection returns
        /// false.
        /// </summary>
        private bool AreAnyDevicesIsInBootUpgradeMode(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, 
            FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            foreach (FirmwareUpgradeData fd in firmwareupgradedata)
            {
                if (fd.SelectForUpgrade == true && fd.SuggestedUpgrade != null &&
                    fd.SuggestedUpgrade.Contains("Device in Boot Upgrade mode")
                        && fd.DeviceInfo.isDeviceFirmwareInBootUpgrade)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for the first selected device whose suggestion says it is in firmware or boot
        /// upgrade mode and whose ConfigOptions is NONE. For that device it shows the clone-file
        /// dialog once. The scan then stops, so later matching devices get no dialog of their own.
        /// If nothing matches, the method returns without showing anything.
        /// </summary>
        private void CheckIfTheDevicesAreInUpgradeModeAndGetUserCloneFileLoadOptions(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata,
            FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            foreach (FirmwareUpgradeData fd in firmwareupgradedata)
            {
                if (fd.SelectForUpgrade == true && fd.SuggestedUpgrade != null)
                {
                    // Contains is an ordinal, case-sensitive match, so the texts must match the
                    // stored suggestion exactly as written here.
                    if(fd.SuggestedUpgrade.Contains("Device in firmware Upgrade mode")
                        || fd.SuggestedUpgrade.Contains("Device in Boot Upgrade mode")
                        )
                    {
                       if(fd.ConfigOptions == ConfigOptions.NONE)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                // The dialog gets the view model, so whatever the operator picks
                                // there is stored on the view model that the plugins later read
                                // through UserSettings.
                                CloneFileInfoView cloneFileInfoView = new CloneFileInfoView(firmwareUpgradeOptionsViewModel);
                                cloneFileInfoView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                cloneFileInfoView.Owner =  System.Windows.Window.GetWindow(firmwareUpgradeOptionsViewModel.MainWindowDataContext.MainContent);
                                // ShowDialog blocks the UI thread until the dialog closes, and the
                                // enclosing Invoke blocks the worker until then.
                                cloneFileInfoView.ShowDialog();
                            }));
                            return; //no users can be in these devices at this time.  So we return after first device.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets status, progress and progress text of every selected device on the UI thread.
        /// Devices that are not selected keep their last results. Any exception is swallowed, so a
        /// failed reset never stops the run.
        /// </summary>
        private void ResetPreviousUpgradeStatusAndProgressStatus(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            try
            {
                using (var firmwaredata = firmwareupgradedata.GetEnumerator())
                {
                    while (firmwaredata.MoveNext())
                    {
                        FirmwareUpgradeData fd = firmwaredata.Current;

                        if (fd.SelectForUpgrade == true)
                        {
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                fd.Status = "Upgrade Not Started";
                                fd.Progress = 0;
                                fd.ProgressInfo = "Upgrade Not Started";
                            }));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Boot upgrade run. Unlike Execute_Upgrade, it composes plugins and offers the clone
        /// dialog before checking that any device exists. Both upf extract folders must pass unpack
        /// and signature checks before any device is touched. Each device is upgraded by the first
        /// boot plugin matching its type, and the plugin receives both extract paths.
        /// </summary>
        internal void Execute_BootAndFirmwareUpgrade(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, UIFirmwareupgradedata uifirmwaredata,
                                            string specialUpfExtractPath, FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel, BackgroundWorker worker,
                                            string upfFilePath, string upfFileExtractPath)    
        {
            try
            {
                bool isDeviceSelectedForUpgrade = false;
                ComposeUpgradePluginAssemblies();
                _userConfigSettings = firmwareUpgradeOptionsViewModel.UserSettings;

                CheckIfTheDevicesAreInUpgradeModeAndGetUserCloneFileLoadOptions(firmwareupgradedata, firmwareUpgradeOptionsViewModel);

                // An empty collection still ends the run with a warning, even though composition
                // and the clone-dialog scan have already run.
                if (firmwareupgradedata.Count < 1)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Boot Upgrade", "No device is discovered.  Please Do Device Discovery", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Warning, null);

                    }));
                    return;
                }


                // Each getter runs the unpack-and-verify for its folder and, as a side effect,
                // refills the matching ini field. The paths they return are not used in this
                // method.
                GetFirmwareUpgradeFilePathfromPathForBootUpgrade(specialUpfExtractPath);
                GetBootUpgradeFilePathfromPathForFirmwareUpgrade(upfFileExtractPath);
                GetDeviceUpgradeFilePathfromPathForFirmwareUpgrade(upfFileExtractPath);
                GetFirmwareUpgradeFilePathfromPathForFirmwareUpgrade(upfFileExtractPath);

                // Evaluation stops early: if the boot folder fails, the firmware folder is not
                // verified again. On either failure no status is reset and no device is touched.
                if (!UnPackAndVerifyBootUpgradeUPFfile(specialUpfExtractPath) || !UnPackAndVerifyFirmwareUpgradeUPFfile(upfFileExtractPath))
                {
                    LogManager.WriteMessage("Verification of upf files is unsuccessful. Boot upgrade is not started.");
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Boot Upgrade", "Verification of the upf files is unsuccessful. Please verify UPFfile.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Error, null);
                    }));
                    return;
                }

                // The reset happens only after both folders passed verification, so a failed
                // verification leaves the previous results visible.
                ResetPreviousUpgradeStatusAndProgressStatus(firmwareupgradedata);
                using (var firmwaredata = firmwareupgradedata.GetEnumerator())
                {
                    while (firmwaredata.MoveNext())
                    {
                        FirmwareUpgradeData fd = firmwaredata.Current;
                        if (fd.SelectForUpgrade)
                        {
                            isDeviceSelectedForUpgrade = true;
                            

                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = false;
                                fd.DisableAllBeforeStartingUpgradeOperation();
                                //Following 1 line disbales "SELECT FOR UPGRADE" even before upgrade thread is executed. 
                                //This is requried for CLONE FILE LOADING where we can not disable Exit Button while making UpgradeInProgress as true.
                                //e.g user clicks on upgrade, then clicks on exit button ==> it is ignored as it is except validation and upgrade proper is common 
                                firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = false;
                                //Updating DataModel property on firmwareupgradedata for each device.
                                fd.firmwareupfFilePath = upfFilePath;
                            }));

                            LogManager.UpdateDeviceName("[" + fd.DeviceInfo.Description + "-" + fd.DeviceInfo.IP + "] ");

                            //Adding log entries
                            LogManager.WriteMessage("************************************************************************************************");
                            LogManager.WriteMessage("Boot Upgrade Started...");
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                fd.StatusColumnToolTip = "Boot Upgrade Started...";
                                fd.LogItems = "";
                            }));

                            LogManager.WriteMessage("Device information before Boot upgrade => "
                                        + "Hostname :" + fd.DeviceInfo.HostName
                                        + ",  Device Type :" + fd.DeviceInfo.Type
                                        + ",  Config Options :" + fd.ConfigOptions.ToString()
                                        + ",  Firmware Versions " + fd.DeviceInfo.FW + ".");


                            //Reseting Progress and status information for each device
                            uifirmwaredata.firmwaredata = fd;
                            uifirmwaredata.Logadded = true;
                            uifirmwaredata.Status = "Upgrade in Progress...";
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                fd.AppendLogItems("Boot upgrade started...");

                            }));

                            uifirmwaredata.Progressinfo = "Boot upgrade started...";
                            uifirmwaredata.Percentage = 5;

                            // Here the in-progress flag is set before the first progress report,
                            // so an exception raised by ReportProgress is also counted as a device
                            // failure.
                            firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(true);
                            worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                            Thread.Sleep(100);


                            bool isBootUpgradeSuccess = false;
                            bool manualIntervention = false;
                            bool carryoverIssues = false;

                            // The first plugin matching the device type is used, and it breaks out
                            // whatever the result. The manual-action and clone-report flags are
                            // read even after a failed boot upgrade, but they only change the
                            // status text when the upgrade succeeded.
                            foreach (Lazy<IBootUpgradePlugin, IFirmwareUpgradePluginMetadata> asmplugin in bootUpgradePlugin)
                            {
                                if (asmplugin.Metadata.DeviceType.Equals(fd.DeviceTypeForUpgradePlugin))
                                {
                                    isBootUpgradeSuccess = asmplugin.Value.Perform_BootUpgrade(fd, worker, uifirmwaredata, specialUpfExtractPath, upfFileExtractPath, firmwareUpgradeOptionsViewModel.UserSettings);
                                    if (asmplugin.Value.IsManualPostUpgradeActionByUserRequired())
                                    {
                                        manualIntervention = true;
                                        uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                    }
                                    if (asmplugin.Value.UserNeedsToManuallyCheckCloneRestoreReport())
                                    {
                                        carryoverIssues = true;
                                        uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                    }

                                    if (isBootUpgradeSuccess)
                                        break;
                                    else
                                    {
                                        // A failed boot upgrade always opens the row details, even
                                        // when neither post-upgrade flag was set.
                                        uifirmwaredata.firmwaredata.DataGridRowDetailsExpand = true;
                                        break;
                                    }
                                }
                            }

                            if (isBootUpgradeSuccess)
                            {
                                // As in the firmware path, clone restore issues take precedence
                                // over manual action in the status text.
                                if (carryoverIssues)
                                {
                                    uifirmwaredata.Status = uifirmwaredata.Progressinfo = "Boot upgrade successful - please review clone restore issues";
                                }
                                else if (manualIntervention)
                                {
                                    uifirmwaredata.Status = uifirmwaredata.Progressinfo = "Boot upgrade successful - manual action required by operator";
                                }
                                else
                                {
                                    uifirmwaredata.Status = uifirmwaredata.Progressinfo = "Boot upgrade successful";
                                }

                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    fd.AppendLogItems(uifirmwaredata.Progressinfo);

                                }));

                                // The new comms-config password asked for before the boot upgrade is set on the device now.
                                if (!string.IsNullOrEmpty(fd.NewCommsConfigPassword)
                                    && !firmwareUpgradeOptionsViewModel.LaunchiDevPWSetup("/ipaddress " + fd.DeviceInfo.IP + " ", "", fd.NewCommsConfigPassword))
                                {
                                    // A failed password set is only logged; the device still
                                    // counts as a successful boot upgrade.
                                    LogManager.WriteMessage("The new Comms Config Password could not be set.");
                                }
                                LogManager.WriteMessage("Device information after Boot upgrade => "
                                            + "Hostname :" + fd.DeviceInfo.HostName
                                            + ",  Device Type :" + fd.DeviceInfo.Type
                                            + ",  Config Options :" + fd.ConfigOptions.ToString()
                                            + ",  Firmware Versions " + fd.DeviceInfo.FW + ".");


                                LogManager.WriteMessage("************************************************************************************************");
                                worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);
                                Thread.Sleep(100);
                                // On success, the flag is cleared and the suggested status is
                                // refreshed inside this branch. The failure branch below does the
                                // same with its own count.
                                firmwareUpgradeOptionsViewModel.upgradeSuccessCount++;
                                firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    // Called after success as well as after failure, so the row's
                                    // suggestion is refreshed once the device has changed.
                                    firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(fd);
                                }));
                            }
                            else
                            {
                                // Status and Progressinfo differ slightly in wording, as in the
                                // firmware path.
                                uifirmwaredata.Status = "Boot upgrade unsuccessful";
                                uifirmwaredata.Progressinfo = "Boot upgrade is unsuccessful.";
                                firmwareUpgradeOptionsViewModel.upgradeFailedCount++;
                                firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    firmwareUpgradeOptionsViewModel.UpdateUpgradeSuggestedStatusWhenUpgradeFailed(fd);
                                    fd.AppendLogItems("Boot upgrade is unsuccessful. Please check Log for more information");
                                }));

                                worker.ReportProgress(uifirmwaredata.Percentage, uifirmwaredata);

                                LogManager.WriteMessage("Boot upgrade is unsuccessful.");
                                LogManager.WriteMessage("************************************************************************************************");
                                Thread.Sleep(100);
                            }

                            // Same unlock sequence as the firmware path: buttons, row, clone file,
                            // then the selection is cleared so the device is not reprocessed.
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                firmwareUpgradeOptionsViewModel.updateUpgradeStatus();

                                firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                                firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = true;

                                fd.ReenableAllAfterEndOfUpgradeOperation();
                                firmwareUpgradeOptionsViewModel.UpdateCloneFile(fd, true);
                                fd.SelectForUpgrade = false;
                            }));
                            LogManager.UpdateDeviceName("");
                        }
                    }
                }

                // Shown once after the loop, only when no device was selected; the button clicked
                // is not used.
                if (!isDeviceSelectedForUpgrade)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Boot Upgrade", "Please select a device for the upgrade to start",
                                                    MessageDialogButtonGroup.OKCancel,
                                                    MessageDialogResult.OK,
                                                    MessageDialogImage.Warning, null);
                    }));
                }
            }
            catch(Exception e)
            {
                // As in the firmware path, the exception stops the remaining devices and
                // EndRunAfterException frees the UI.
                LogManager.WriteErrorLog("PerformUpgrades.cs", "UpgradeFirmware", e);
                EndRunAfterException(uifirmwaredata, firmwareUpgradeOptionsViewModel);
            }
            
        }

        /// <summary>
        /// After an exception ended a run: the device it was upgrading counts as failed, and the
        /// in-progress flag, buttons, row and log prefix that its run set are released.
        /// </summary>
        private void EndRunAfterException(UIFirmwareupgradedata uifirmwaredata, FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            // A failure is counted only when the static UpgradeInProgress is set at the time of
            // the exception. It is read before EnableDisableUpgradeInProgressFlag(false) runs
            // below.
            if (FirmwareUpgradeOptionsViewModel.UpgradeInProgress)
            {
                firmwareUpgradeOptionsViewModel.upgradeFailedCount++;
            }
            // LogManager's device prefix is cleared off the UI thread, just as in the normal
            // per-device path.
            firmwareUpgradeOptionsViewModel.EnableDisableUpgradeInProgressFlag(false);
            LogManager.UpdateDeviceName("");
            // Unlike the normal end of a device, this does not call UpdateCloneFile and does not
            // clear SelectForUpgrade, so the interrupted device stays selected.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                firmwareUpgradeOptionsViewModel.updateUpgradeStatus();
                firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                firmwareUpgradeOptionsViewModel.IsUpgradeExitButtonEnableForLoadCloneFile = true;
                // The ?. skips the row when no device has been assigned to the shared progress
                // object, for example when the exception came before the loop.
                uifirmwaredata.firmwaredata?.ReenableAllAfterEndOfUpgradeOperation();
            }));
        }


        /// <summary>
        /// Builds a new catalog over the folder of the executing assembly and composes this
        /// instance, which fills both ImportMany properties. Any composition error is thrown to the
        /// caller; both run methods catch it through their try blocks.
        /// </summary>
        public void ComposeUpgradePluginAssemblies()
        {
            var assemblyLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            AggregateCatalog catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new DirectoryCatalog(assemblyLocation));
            CompositionContainer container = new CompositionContainer(catalog);
            container.ComposeParts(this);
        }

        /// <summary>
        /// Returns the extract folder joined with a backslash and the FirmwareFile named in the
        /// boot ini data, for example folder "d" and file "f.bin" give "d\f.bin". It returns an
        /// empty string when the verification fails or the ini data names no firmware file.
        /// </summary>
        internal string GetFirmwareUpgradeFilePathfromPathForBootUpgrade(String _upfExtractPath)
        {
            if (UnPackAndVerifyBootUpgradeUPFfile(_upfExtractPath))
            {
                if (_bootUpgradeIniInformation != null && !string.IsNullOrEmpty(_bootUpgradeIniInformation.FirmwareFile))
                {
                    return _upfExtractPath + "\\" + _bootUpgradeIniInformation.FirmwareFile;
                }
            }
            return string.Empty;

        }

        /// <summary>
        /// Verifies the firmware folder, then joins it with the BootFile from the firmware ini
        /// data. It returns an empty string when the verification fails or no boot file is named.
        /// </summary>
        internal string GetBootUpgradeFilePathfromPathForFirmwareUpgrade(String _upfExtractPath)
        {
            if (UnPackAndVerifyFirmwareUpgradeUPFfile(_upfExtractPath))
            {
                if (_firmwareUpgradeIniInformation != null && !string.IsNullOrEmpty(_firmwareUpgradeIniInformation.BootFile))
                {
                    return _upfExtractPath + "\\" + _firmwareUpgradeIniInformation.BootFile;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Verifies the firmware folder, then joins it with its FirmwareFile. It returns an empty
        /// string when the verification fails or no firmware file is named.
        /// </summary>
        internal string GetFirmwareUpgradeFilePathfromPathForFirmwareUpgrade(String _upfExtractPath)
        {
            if (UnPackAndVerifyFirmwareUpgradeUPFfile(_upfExtractPath))
            {
                if (_firmwareUpgradeIniInformation != null && !string.IsNullOrEmpty(_firmwareUpgradeIniInformation.FirmwareFile))
                {
                    return _upfExtractPath + "\\" + _firmwareUpgradeIniInformation.FirmwareFile;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Verifies the firmware folder, then joins it with its DeviceFile. It returns an empty
        /// string when the verification fails or no device file is named.
        /// </summary>
        internal string GetDeviceUpgradeFilePathfromPathForFirmwareUpgrade(String _upfExtractPath)
        {
            if (UnPackAndVerifyFirmwareUpgradeUPFfile(_upfExtractPath))
            {
                if (_firmwareUpgradeIniInformation != null && !string.IsNullOrEmpty(_firmwareUpgradeIniInformation.DeviceFile))
                {
                    return _upfExtractPath + "\\" + _firmwareUpgradeIniInformation.DeviceFile;
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Parses the boot ini data from the extract folder into _bootUpgradeIniInformation, then
        /// checks the unpacked files and the signature, in that order. It returns false at the
        /// first failed step. Any exception is logged and gives false. The ini field keeps the
        /// newly parsed data even when a later check fails, so callers must test the returned
        /// value.
        /// </summary>
        bool UnPackAndVerifyBootUpgradeUPFfile(String upfFileExtractPath)
        {
            try
            {
                _unPackAndVerifyBootUpgrades = new UnPackAndVerifyUpgrades();

                // A null result means no upgrade data could be read; it is returned as failure
                // without an ActionLog entry.
                _bootUpgradeIniInformation = _unPackAndVerifyBootUpgrades.ExtractIniFileUpgradeData(upfFileExtractPath);
                if (_bootUpgradeIniInformation == null)
                {
                    return false;
                }
                else if (_unPackAndVerifyBootUpgrades.VerifyUnPackedFiles(upfFileExtractPath, _bootUpgradeIniInformation) == false)
                {
                    //Update the log file
                    LogManager.ActionLog("Verifying unpacked bool upf files is unsuccessful. Please verify UPFfile");
                    return false;
                }
                else if (_unPackAndVerifyBootUpgrades.VerifySignature(upfFileExtractPath, _bootUpgradeIniInformation) == false)
                {
                    //Update the log file
                    LogManager.ActionLog("Verifying Sigature of boot upf files is unsuccessful.  Please verify UPFfile");
                    return false;
                }
                else
                    return true;
            }
            catch(Exception e)
            {
                LogManager.WriteMessage("Exception in while unpacking boot upf file " + e.Message);
                return false;
            }

        }


        /// <summary>
        /// Same three-step check as the boot version, applied to the firmware folder: parse the ini
        /// data into _firmwareUpgradeIniInformation, verify the unpacked files, then the signature.
        /// The first failure or any exception returns false.
        /// </summary>
        bool UnPackAndVerifyFirmwareUpgradeUPFfile(String upfFileExtractPath)
        {
            try
            {
                _unPackAndVerifyFirmwareUpgrades = new UnPackAndVerifyUpgrades();
                // Overwrites the shared firmware ini field on every call. A failed parse leaves it
                // null, and the path getters guard against that.
                _firmwareUpgradeIniInformation = _unPackAndVerifyFirmwareUpgrades.ExtractIniFileUpgradeData(upfFileExtractPath);
                if (_firmwareUpgradeIniInformation == null)
                {
                    return false;
                }
                else if (_unPackAndVerifyFirmwareUpgrades.VerifyUnPackedFiles(upfFileExtractPath, _firmwareUpgradeIniInformation) == false)
                {
                    //Update the log file
                    LogManager.ActionLog("Verifying unpacked firmware upf files is unsuccessful. Please verify UPFfile");
                    return false;
                }
                else if (_unPackAndVerifyFirmwareUpgrades.VerifySignature(upfFileExtractPath, _firmwareUpgradeIniInformation) == false)
                {
                    //Update the log file
                    LogManager.ActionLog("Verifying Sigature of firmware upf files is unsuccessful.  Please verify UPFfile");
                    return false;
                }
                else
                    return true;
            }
            catch (Exception e)
            {
                LogManager.WriteMessage("Exception in while unpacking firmware upf file " + e.Message);
                return false;
            }

        }
    }
}
