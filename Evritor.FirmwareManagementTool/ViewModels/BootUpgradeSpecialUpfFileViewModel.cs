/*
 * Holds the path of the chosen boot package and lets Browse fill it from a file dialog. On Start,
 * the package is unpacked to a fixed working folder and StartBootUpgradeEventHandler is raised
 * with that folder. The event fires only after the package is fully unpacked. On any failure,
 * ErrorMessage is set and logged instead, and the event does not fire.
 */
using System;
using System.IO;
using System.IO.Compression;
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.UpgradeUtility;
using Microsoft.Win32;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// Raised with the folder the special boot package was unpacked to.
    /// </summary>
    public delegate void StartBootUpgradeEvent(string specialBootUpgradableUPFfileExtractPath);

    /// <summary>
    /// The user picks the special boot upgrade package; it is unpacked and the boot upgrade
    /// starts from it.
    /// </summary>
    public class BootUpgradeSpecialUpfFileViewModel : BaseViewModel
    {
        private string _specialUpfFilePath = string.Empty;
        private string _errorMessage = string.Empty;

        public event StartBootUpgradeEvent StartBootUpgradeEventHandler;

        public string SpecialUpfFilePath
        {
            get { return _specialUpfFilePath; }
            // Null is stored as empty, so readers never get a null path.
            set { _specialUpfFilePath = value ?? string.Empty; Notify("SpecialUpfFilePath"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; Notify("ErrorMessage"); }
        }

        public DelegateCommand<object> BrowseCommand { get; }
        public DelegateCommand<object> StartCommand { get; }

        public BootUpgradeSpecialUpfFileViewModel()
        {
            BrowseCommand = new DelegateCommand<object>(parameter =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog { Title = "Browse Boot Upgrade File", Filter = "Upgrade files (*.upf)|*.upf" };
                if (openFileDialog.ShowDialog() == true)
                {
                    SpecialUpfFilePath = openFileDialog.FileName;
                }
            });
            // Start is allowed only while a file exists at the chosen path.
            StartCommand = new DelegateCommand<object>(parameter => UnpackAndStart(), parameter => File.Exists(SpecialUpfFilePath));
        }

        private void UnpackAndStart()
        {
            try
            {
                string extractPath = EFMTPaths.GetEFMTWorkingFolder(@"Evritor\IxteLix\upf_bootupgrade_extract");
                // Whatever an earlier package left is deleted first. ExtractToDirectory stops with
                // an IOException when a file it writes already exists, and stale files would
                // otherwise mix with the new package's files.
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, true);
                }
                ZipFile.ExtractToDirectory(SpecialUpfFilePath, extractPath);
                LogManager.WriteMessage("Boot upgrade file unpacked: " + SpecialUpfFilePath);
                // With no handler attached, nothing starts. An exception thrown by a handler also
                // lands in the catch below and shows as an unpack error.
                StartBootUpgradeEventHandler?.Invoke(extractPath);
            }
            catch (Exception ex)
            {
                ErrorMessage = "The file could not be unpacked: " + ex.Message;
                LogManager.WriteMessage(ErrorMessage);
            }
        }
    }
}
