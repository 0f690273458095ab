/*
 * Lets the user fetch the list of online firmware updates, download the ones marked for download,
 * and hand the downloaded files to the firmware upgrade options view model. CheckForUpdates must
 * run first: it creates the update service, clears FirmwareOnlineData and refills it through the
 * service's event, and download() later uses that same service instance. download() records each
 * item's file path and status. OnOkButtonPressed then passes the names of items whose file exists
 * on disk to the options view model's combo box and loads the first one. The download, OK and
 * progress flags drive the dialog's buttons and are set together around each download run.
 */
namespace Evritor.FirmwareManagementTool.ViewModels
{
    using Evritor.FirmwareManagementTool.Model;
    using Evritor.FirmwareManagementTool.ModelServices;
    using ZallanexElectric.BrandIdentity.Windows;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class DownloadOnlineUpdatesViewModel : BaseViewModel
    {
        /// <summary>
        /// This field holds reference to check for updates object.
        /// </summary>
        private CheckForUpdates checkForUpdates;
        /// <summary>
        /// Owner view model that receives the downloaded names and the selected file's path; it is
        /// set once in the constructor.
        /// </summary>
        private FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel;
        /// <summary>
        /// Command for browse button event.
        /// </summary>
        public ICommand BrowseCommand { get; set; }

        /// <summary>
        /// Clone file name.
        /// </summary>
        private string _cloneFile = string.Empty;

        /// <summary>
        /// Clone file path.
        /// </summary>
        private string _cloneFilePath = string.Empty;
        /// <summary>
        /// Both buttons start enabled; download() turns them off for the length of a run, and
        /// EnableDisableDownloadButton recomputes the download one.
        /// </summary>
        private bool enableDownloadButton = true;
        private bool enableOkButton = true;
        /// <summary>
        /// Each bound flag calls Notify only when its value actually changes, so assigning the same
        /// value again causes no UI refresh.
        /// </summary>
        public bool EnableDownloadButton
        {
            get
            {
                return enableDownloadButton;
            }
            set
            {
                if (enableDownloadButton != value)
                {
                    enableDownloadButton = value;
                    this.Notify("EnableDownloadButton");
                }
            }
        }

        public bool EnableOkButton
        {
            get
            {
                return enableOkButton;
            }
            set
            {
                if (enableOkButton != value)
                {
                    enableOkButton = value;
                    this.Notify("EnableOkButton");
                }
            }
        }
        /// <summary>
        /// True only while download() is working through the items; EnableDisableDownloadButton
        /// keeps the download button off while it is set.
        /// </summary>
        private bool downloadInProgress = false;
        public bool DownloadInProgress
        {
            get
            {
                return downloadInProgress;
            }
            set
            {
                if (downloadInProgress != value)
                {
                    downloadInProgress = value;
                    this.Notify("DownloadInProgress");
                }
            }
        }
        /// <summary>
        /// Initializes the view model for the online firmware updates.
        /// </summary>
        public DownloadOnlineUpdatesViewModel(FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            this.firmwareUpgradeOptionsViewModel = firmwareUpgradeOptionsViewModel;
            // The list is created here, empty, so the other methods can iterate it before any
            // update check has filled it.
            this.FirmwareOnlineData = new ObservableCollection<FirmwareOnlineUpdateInfo>();
        }
        /// <summary>
        /// Ok action button has been performed.
        /// </summary>
        internal void OnOkButtonPressed()
        {
            try
            {
                /*
                    * Check if there is atleast one downloaded
                    * if it exists, then list of available upgrade files is populated.
                    * each list item has customize values such as - Name, upfFilePath, enabled property
                    */
                List<string> downloadedValues = new List<string>();
                // An item counts as downloaded only if it has a name and its recorded path points
                // to a file that exists right now, so items whose download failed (empty path) or
                // whose file was removed are left out.
                string selectedvalue = string.Empty;

                foreach (var updatemodel in this.FirmwareOnlineData)
                {
                    if (updatemodel.Name != null)
                    {
                        if (System.IO.File.Exists(updatemodel.DownloadedUpfFilePath))
                        {
                            downloadedValues.Add(updatemodel.Name);
                        }
                    }
                }
                

                // The combo box list is replaced even when no file was found; it is then given an
                // empty list, and the selection and file info are left as they were.
                firmwareUpgradeOptionsViewModel.UpdateCheckBoxComboxitems(downloadedValues);
                if (downloadedValues.Count > 0)
                {
                    /// Get the File path for the versionname
                    foreach (var updatemodel in this.FirmwareOnlineData)
                    {
                        // The lookup takes the first item in list order with that name, so when
                        // two items share a name the first one's path is used.
                        if (updatemodel.Name == downloadedValues[0])
                        {
                            selectedvalue = updatemodel.DownloadedUpfFilePath;
                            break;
                        }
                    }
                    /// Set selected item to the first downloaded version
                    firmwareUpgradeOptionsViewModel.SelectedIndexComboboxCheckForUpdateItem = 0;
                    firmwareUpgradeOptionsViewModel.UpdateFirmwareDatawithUPFfileInfo(selectedvalue);
                }
                               
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Turns the download button on only when at least one item is still marked for download
        /// and no download run is active. Example: items marked false and true give true, the same
        /// items during a run give false, and an empty list gives false.
        /// </summary>
        internal  void EnableDisableDownloadButton()
        {
            this.EnableDownloadButton = false;
            foreach (var updatemodel in this.FirmwareOnlineData)
            {
                if (updatemodel.DownloadOptions)
                {
                    this.EnableDownloadButton = true;
                    break;
                }
            }
            if (DownloadInProgress == true)
                this.EnableDownloadButton = false;

        }
        /// <summary>
        /// Fills the list with seven identical sample entries marked for download. None has a Name,
        /// so they enable the download button but never appear in the name lists built by
        /// OnOkButtonPressed or GetComboboxCheckForUpdatesFimwareData.
        /// </summary>
        public void UnitTest_AddUpdateDataOffline()
        {
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
            this.FirmwareOnlineData.Add(new FirmwareOnlineUpdateInfo
            {
                DeviceType = "EPack",
                FirmwareVersion = "E3.30",
                DownloadOptions = true,
                DownloadStatus = "Download Available"
            });
        }
        /// <summary>
        /// Passes the stored file path of the first item whose Name equals selectedValue to the
        /// options view model; nothing happens when no item matches. Only a null path is skipped,
        /// so an item left with the empty path from a failed download still matches and its empty
        /// path is passed on.
        /// </summary>
        internal void UpdateDeviceinfowithUPFfile(string selectedValue, int selectedIndex)
        {
            foreach (var updatemodel in this.FirmwareOnlineData)
            {
                if (selectedValue == updatemodel.Name && updatemodel.DownloadedUpfFilePath != null)
                {
                    firmwareUpgradeOptionsViewModel.UpdateFirmwareDatawithUPFfileInfo(updatemodel.DownloadedUpfFilePath);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the names of items still marked for download, in list order, rather than those
        /// already downloaded, because download() clears the mark after a successful download.
        /// Callers get an empty list when nothing is marked and null if enumeration throws.
        /// </summary>
        internal List<string> GetComboboxCheckForUpdatesFimwareData()
        {
            try
            {
                List<string> downloadedValues = new List<string>();
                /*
                 * Update the Combobox tem with available dwonloaded items.
                */
                foreach (var updatemodel in this.FirmwareOnlineData)
                {
                    // Check if name is available and we need to download this item.
                    if ((updatemodel.Name != null) && (updatemodel.DownloadOptions == true))
                    {
                        downloadedValues.Add(updatemodel.Name);
                    }
                }
                return downloadedValues;
            }
            catch (Exception)
            {
                return null;

            }
            
        }

        /// <summary>
        /// Downloads every item marked for download, one after another, on a thread-pool task.
        /// Being async void, it cannot be awaited and callers never see its errors. It needs
        /// CheckForUpdates to have run first, since that is where checkForUpdates is created.
        /// </summary>
        internal async void download()
        {
            string filePath = string.Empty;
            // The flags are set before the await, so the buttons are disabled before any download
            // starts.
            this.EnableDownloadButton = false;
            this.DownloadInProgress = true;
            this.EnableOkButton = false;
            await Task.Run(() =>
            {
                foreach (var updatemodel in this.FirmwareOnlineData)
                {
                    
                    // Check if the DownloadOption selected: Download Available
                    if (updatemodel.DownloadOptions)
                    {
                        updatemodel.DownloadStatus = "Download In Progress ...";
                        // A null or empty path from the service is treated as a failed download.
                        filePath = checkForUpdates.DownloadFirmwareFile(updatemodel.DownloadURL, updatemodel.Name);
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            /// Download the file to the actual FolderName.
                            updatemodel.DownloadedUpfFilePath = filePath;
                            // Clearing the mark just below stops a later run from downloading this
                            // item again.
                            updatemodel.DownloadStatus = "Download Success";
                            /// Reset the downloaddetails options.
                            updatemodel.DownloadOptions = false;

                        }
                        else
                        {
                            // The mark stays set here, so the item is retried on the next run and
                            // keeps the download button enabled.
                            updatemodel.DownloadedUpfFilePath = string.Empty;
                            updatemodel.DownloadStatus = "Download Failed";

                        }
                    }

                }
                // One failed item does not stop the loop; the flags are restored only after every
                // marked item has been tried.
                this.DownloadInProgress = false;
                // The download button is switched on here but recomputed just after, so it ends up
                // off when no item is still marked.
                this.EnableDownloadButton = true;
                this.EnableOkButton = true;
                // Update the state of download button.
                this.EnableDisableDownloadButton();

            });

        }
        /// <summary>
        /// Download the firmware update INI file from the remote server.
        /// </summary>
        public async Task<bool> CheckForUpdates()
        {
            bool downloadStatus = false;
            try
            {

                // A new service is created on every call, and the list is cleared before the
                // handler is attached, so items from an earlier check are dropped and only this
                // call's results are collected.
                this.checkForUpdates = new CheckForUpdates();
                this.FirmwareOnlineData.Clear();

                /// Register a event to get call back from the CheckForUpdates Class.
                this.checkForUpdates.OnlineFirmwareUpdateInfoUpdateEvent += this.CheckForUpdates_OnlineFirmwareUpdateInfoUpdateEvent;

                // The engineering-build flag picks which of two version lists is downloaded.
                if (engineeringbuild.RunAsEngineering() == true)
                {
                    downloadStatus = await this.checkForUpdates.DownloadINIfile("https://firmware-updates.example/itools-ver/itools_eng_ver.txt");
                }
                else
                {
                    downloadStatus = await this.checkForUpdates.DownloadINIfile("https://firmware-updates.example/itools-ver/itools_ver.txt");
                }
                // Ensure that the download button is updated.
               
                this.EnableDisableDownloadButton();

                // On failure the user is warned and OnOkButtonPressed still runs, so the options
                // view model gets whatever names, possibly none, have files on disk.
                if (downloadStatus == false)
                {
                    MessageDialog.Show("Evritor Firmware Manangement Tool",
                          "Check For Updates",
                          "The remote server did not respond. Please check your internet connection.\nPlease close and launch the tool again, If the problem still persists.",
                          MessageDialogButtonGroup.Ok,
                          MessageDialogResult.Ok,
                          MessageDialogImage.Warning);
                    this.OnOkButtonPressed();
                }

            
                return downloadStatus;
            }
            catch (Exception)
            {
                // An exception also yields false, but without the warning dialog.
                return false;
            }

        }

        /// <summary>
        /// Event on check for update ini update.
        /// Add new value into the master list.
        /// </summary>
        /// <param name="newitem">new item.</param>
        private void CheckForUpdates_OnlineFirmwareUpdateInfoUpdateEvent(FirmwareOnlineUpdateInfo newitem)
        {
            try
            {
                // Null items are ignored. Each reported item is copied field by field into a new
                // object, so the list holds its own instances rather than the ones the service
                // raised.
                if (newitem != null)
                {
                    FirmwareOnlineUpdateInfo updateDataField = new FirmwareOnlineUpdateInfo();
                    updateDataField.DownloadOptions = newitem.DownloadOptions;
                    updateDataField.DownloadStatus = newitem.DownloadStatus;
                    updateDataField.FirmwareVersion = newitem.FirmwareVersion;
                    updateDataField.DeviceType = newitem.DeviceType;
                    updateDataField.DownloadURL = newitem.DownloadURL;
                    updateDataField.Date = newitem.Date;
                    updateDataField.Name = newitem.Name;
                    updateDataField.DownloadedUpfFilePath = newitem.DownloadedUpfFilePath;
                    updateDataField.AlreadyDownloaded = newitem.AlreadyDownloaded;
                    this.FirmwareOnlineData.Add(updateDataField);
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
