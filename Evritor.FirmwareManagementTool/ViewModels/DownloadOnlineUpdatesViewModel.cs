/*
 * Keeps the list of firmware updates reported by an online check, downloads the entries marked for
 * download, and passes the downloaded UPF files to the FirmwareUpgradeOptionsViewModel given to
 * the constructor. CheckForUpdates creates the CheckForUpdates service, clears FirmwareOnlineData,
 * and lets the service's event add a copy of each reported item. download then fetches every entry
 * whose DownloadOptions is true on a worker task. OnOkButtonPressed sends the names of entries
 * whose file exists to the upgrade options view model and loads the first one.
 * EnableDisableDownloadButton works out the download button state from the list and the progress
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Evritor.FirmwareManagementTool.ModelServices;
using Evritor.FirmwareManagementTool.Model;
using JaldeMex.BrandIdentity.Windows;
using System.IO;
using Microsoft.Win32;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// View model for the download online updates.
    /// </summary>
    public class DownloadOnlineUpdatesViewModel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// The check for updates.
        /// </summary>
        private CheckForUpdates checkForUpdates;

        /// <summary>
        /// The firmware upgrade options view model.
        /// </summary>
        private FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel;

        /// <summary>
        /// The enable download button.
        /// </summary>
        private bool enableDownloadButton = true;

        /// <summary>
        /// The enable ok button.
        /// </summary>
        private bool enableOkButton = true;

        /// <summary>
        /// The download in progress.
        /// </summary>
        private bool downloadInProgress = false;


        /// <summary>
        /// The clone file.
        /// </summary>
        private string _cloneFile = string.Empty;

        /// <summary>
        ///  The clone file path.
        /// </summary>
        private string _cloneFilePath = string.Empty;

        #endregion


        #region Public Variables

        /// <summary>
        /// Gets or sets the browse command.
        /// </summary>
        /// <value>
        /// The browse command.
        /// </value>
        public ICommand BrowseCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable download button].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable download button]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableDownloadButton
        {
            get
            {
                return enableDownloadButton;
            }
            set
            {
                // The comparison keeps Notify from firing when the value is unchanged, so bound
                // controls only react to a real change; EnableOkButton and DownloadInProgress
                // follow the same pattern.
                if (this.enableDownloadButton != value)
                {
                    this.enableDownloadButton = value;
                    Notify("EnableDownloadButton");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable ok button].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable ok button]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableOkButton
        {
            get
            {
                return enableOkButton;
            }
            set
            {
                if (this.enableOkButton != value)
                {
                    this.enableOkButton = value;
                    Notify("EnableOkButton");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [download in progress].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [download in progress]; otherwise, <c>false</c>.
        /// </value>
        public bool DownloadInProgress
        {
            get
            {
                return this.downloadInProgress;
            }
            set
            {
                if (this.downloadInProgress != value)
                {
                    this.downloadInProgress = value;
                    Notify("DownloadInProgress");
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadOnlineUpdatesViewModel" /> class.
        /// </summary>
        public DownloadOnlineUpdatesViewModel(FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            this.firmwareUpgradeOptionsViewModel = firmwareUpgradeOptionsViewModel;
            // The collection is created here, so the list methods below find it non-null before
            // any check has run; it stays empty until the event handler adds items.
            this.FirmwareOnlineData = new ObservableCollection<FirmwareOnlineUpdateInfo>();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Called when [ok button pressed].
        /// </summary>
        internal void OnOkButtonPressed()
        {
            try
            {
                List<string> itemName = new List<string>();
                string filePath = string.Empty;
                // Only entries that have a name and whose DownloadedUpfFilePath names an existing
                // file are collected, so failed downloads (empty path) and entries never
                // downloaded are left out.
                foreach (var item in this.FirmwareOnlineData)
                {
                    if(item.Name != null)
                    {
                        if (File.Exists(item.DownloadedUpfFilePath))
                        {
                            itemName.Add(item.Name);
                        }
                    }
                }

                // This call is made even when no name was collected, so the upgrade options view
                // model also receives an empty list.
                firmwareUpgradeOptionsViewModel.UpdateCheckBoxComboxitems(itemName);  

                if (itemName.Count > 0)
                {
                    
                    // Looks up the file of the first collected name; if two entries share that
                    // name, the first in the list wins. Example: entries A (file present) and B
                    // (no file) give itemName = [A], so A's path is loaded and the combo index is
                    // set to 0.
                    foreach (var item in this.FirmwareOnlineData)
                    {
                        if (item.Name == itemName[0])
                        {
                            filePath = item.DownloadedUpfFilePath;
                            break;
                        }
                    }

                    firmwareUpgradeOptionsViewModel.SelectedIndexComboboxCheckForUpdateItem = 0;
                    firmwareUpgradeOptionsViewModel.UpdateFirmwareDatawithUPFfileInfo(filePath);
                }

                return;
            }
            catch (Exception ex)
            {
            }

            return;
        }

        /// <summary>
        /// Enables the disable download button.
        /// </summary>
        internal void EnableDisableDownloadButton()
        {
            // The flag starts false and turns true as soon as one entry still has DownloadOptions
            // set. download clears that flag on success, so after a fully successful run the
            // button stays off, while a failed entry keeps it on.
            EnableDownloadButton = false;
            foreach (FirmwareOnlineUpdateInfo item in this.FirmwareOnlineData)
            {
                if (item.DownloadOptions == true)
                {
                    EnableDownloadButton = true;
                    break;
                }
            }

            // A running download overrides the list check and keeps the button off.
            if (DownloadInProgress)
            {
                EnableDownloadButton = false;
            }
        }

        /// <summary>
        /// Adds sample update data without contacting the server, for testing.
        /// </summary>
        public void UnitTest_AddUpdateDataOffline()
        {
            // These seven identical entries have no Name and no URL: they turn the download button
            // on through DownloadOptions, but the name lists skip them because their Name is null.
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo() { DeviceType = "EPack", FirmwareVersion = "E3.30", DownloadOptions = true, DownloadStatus = "Download Available" });
        }

        /// <summary>
        /// Updates the device info with UPF file.
        /// </summary>
        internal void UpdateDeviceinfowithUPFfile(string selectedValue, int selectedIndex)
        {
            // Uses the first entry whose Name equals selectedValue and whose path is non-null. An
            // entry whose download failed has an empty, non-null path and is passed on too. If
            // nothing matches, nothing is updated.
            foreach (var item in this.FirmwareOnlineData)
            {
                if (selectedValue == item.Name)
                {
                    if (item.DownloadedUpfFilePath != null)
                    {
                        firmwareUpgradeOptionsViewModel.UpdateFirmwareDatawithUPFfileInfo(item.DownloadedUpfFilePath);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the combobox check for updates fimware data.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetComboboxCheckForUpdatesFimwareData()
        {
            try
            {
                List<string> itemName = new List<string>();

                // Lists the named entries that are still marked for download, where
                // OnOkButtonPressed lists entries already downloaded. The result is an empty list
                // when none match.
                foreach (var item in this.FirmwareOnlineData)
                {
                    if (item.Name != null && item.DownloadOptions == true)
                    {
                        itemName.Add(item.Name);
                    }
                }

                return itemName;
            }
            catch (Exception ex)
            {
            }

            // null is reached only when the loop throws.
            return null;
        }

        /// <summary>
        /// Downloads this instance.
        /// </summary>
        internal async void download()
        {
            string path = string.Empty;
            string logMessage = string.Empty;
            // The three flags are set before the worker task starts, so the buttons are off and
            // the progress state shows for the whole run.
            EnableDownloadButton = false;
            DownloadInProgress = true;
            EnableOkButton = false;
            // All downloads run one after another on a single thread-pool task, which leaves the
            // caller's thread free. The method is async void, so callers cannot await its
            // completion.
            await Task.Run(() =>
            {
                foreach (var item in this.FirmwareOnlineData)
                {
                    if (item.DownloadOptions == true)
                    {
                        item.DownloadStatus = "Download In Progress ...";
                        // checkForUpdates is assigned only in CheckForUpdates, so that method must
                        // have run before a download. A null or empty returned path counts as a
                        // failure.
                        path = checkForUpdates.DownloadFirmwareFile(item.DownloadURL, item.Name);
                        if (string.IsNullOrEmpty(path) == false)
                        {
                            item.DownloadedUpfFilePath = path;
                            item.DownloadStatus = "Download Success";
                            // Clearing DownloadOptions marks the entry as done: a later download
                            // skips it and EnableDisableDownloadButton no longer counts it. Failed
                            // entries keep the flag and are tried again on the next run.
                            item.DownloadOptions = false;
                        }
                        else
                        {
                            item.DownloadedUpfFilePath = string.Empty;
                            item.DownloadStatus = "Download Failed";
                        }
                    }
                }

                // DownloadInProgress is cleared before EnableDisableDownloadButton runs, because
                // that method would otherwise force the button off. It then turns off the button
                // set just above if no entry is still marked.
                DownloadInProgress = false;
                EnableDownloadButton = true;
                EnableOkButton = true;
                EnableDisableDownloadButton();
            });
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckForUpdates()
        {
            bool btnRetVal = false;

            try
            {
                // Each check creates a new service and attaches the handler to it. The list is
                // cleared first, so it holds only items reported by this check.
                this.checkForUpdates = new CheckForUpdates();

                FirmwareOnlineData.Clear();

                checkForUpdates.OnlineFirmwareUpdateInfoUpdateEvent +=
                    new UpdateOnlineFirmwareInfoEventHandler(
                        CheckForUpdates_OnlineFirmwareUpdateInfoUpdateEvent);

                // The server's address is an application setting.
                string onlineUpdateAddress = System.Configuration.ConfigurationManager.AppSettings["OnlineUpdateAddress"] ?? "https://downloads.vendor.example/firmware/";
                // Which version file is requested depends on engineeringbuild.RunAsEngineering().
                // Both names are appended straight to onlineUpdateAddress, so that setting must
                // end with its path separator.
                if (engineeringbuild.RunAsEngineering())
                {
                    btnRetVal = await checkForUpdates.DownloadINIfile(onlineUpdateAddress + "itools_eng_ver.txt");
                }
                else
                {
                    btnRetVal = await checkForUpdates.DownloadINIfile(onlineUpdateAddress + "itools_ver.txt");
                }

                // The button state is worked out from whatever items the event handler has added.
                EnableDisableDownloadButton();
                // When the check fails, the user is told and OnOkButtonPressed still runs, so the
                // upgrade options view model receives a name list, possibly an empty one.
                if (btnRetVal == false)
                {
                    JaldeMex.BrandIdentity.Windows.MessageDialog.Show("Evritor Firmware Manangement Tool", "Check For Updates", "The remote server did not respond. Please check your internet connection.\nPlease close and launch the tool again, If the problem still persists.", MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Error);
                    this.OnOkButtonPressed();
                }

                return btnRetVal;
            }
            catch (Exception ex)
            {
                // Any exception here, including one thrown while creating the service or fetching
                // the file, returns false without showing the dialog.
                return false;
            }
        }


        #endregion

        #region Private Function

        /// <summary>
        /// Handles the OnlineFirmwareUpdateInfoUpdateEvent event of the CheckForUpdates_ control.
        /// </summary>
        /// <param name="newitem">The newitem.</param>
        private void CheckForUpdates_OnlineFirmwareUpdateInfoUpdateEvent(FirmwareOnlineUpdateInfo newitem)
        {
            try
            {
                if (newitem != null)
                {
                    // Each reported item is copied field by field into a new object, so later
                    // changes made by download apply to this copy and not to the object the
                    // service raised.
                    var data = new FirmwareOnlineUpdateInfo();

                    data.DownloadOptions = newitem.DownloadOptions;
                    data.DownloadStatus = newitem.DownloadStatus;
                    data.FirmwareVersion = newitem.FirmwareVersion;
                    data.DeviceType = newitem.DeviceType;
                    data.DownloadURL = newitem.DownloadURL;
                    data.Date = newitem.Date;
                    data.Name = newitem.Name;
                    data.DownloadedUpfFilePath = newitem.DownloadedUpfFilePath;

                    data.AlreadyDownloaded = newitem.AlreadyDownloaded;

                    this.FirmwareOnlineData.Add(data);
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion
    }

}
