using System.ComponentModel;
using System.IO;
using Evritor.CommonServices;

namespace Evritor.UpgradePluginContract
{
    /// <summary>
    /// The export metadata of an upgrade plug-in: the device family it serves, such as "EPack".
    /// </summary>
    public interface IFirmwareUpgradePluginMetadata
    {
        string DeviceType { get; }
    }

    /// <summary>
    /// A firmware upgrade plug-in. A plug-in implements the three steps; the host calls the whole
    /// upgrade or the clone-file load, which chain them and stop at the first step that fails.
    /// </summary>
    public interface IFirmwareUpgradePlugin
    {
        bool Perform_PreUpgrade(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfExtractFilePath, BackgroundWorker backgroundWorker,
            UIFirmwareupgradedata uiFirmwareData, bool userClickedBootUpgradeButton, bool SkipFirmwareUpdateAndLoadCloneFile, UserConfigSettings userSettings);

        bool Execute_Upgrade();

        bool Perform_PostUpgrade();

        bool Perform_FirmwareUpgrade(FirmwareUpgradeData item, string upfFileExtractPath, BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData, UserConfigSettings userSettings)
        {
            return Perform_PreUpgrade(item, upfFileExtractPath, worker, uiFirmwareData, false, false, userSettings) && Execute_Upgrade() && Perform_PostUpgrade();
        }

        /// <summary>
        /// Skips the firmware and loads only the clone file that the row's configuration options
        /// choose.
        /// </summary>
        bool Perform_CloneFileLoad(FirmwareUpgradeData item, BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData, UserConfigSettings userSettings)
        {
            return Perform_PreUpgrade(item, string.Empty, worker, uiFirmwareData, false, true, userSettings) && Execute_Upgrade() && Perform_PostUpgrade();
        }

        bool IsManualPostUpgradeActionByUserRequired()
        {
            return false;
        }

        bool UserNeedsToManuallyCheckCloneRestoreReport()
        {
            return false;
        }
    }

    /// <summary>
    /// A boot upgrade plug-in. The host hands it the special boot package and the firmware
    /// package; the boot file and its index information come from the firmware package.
    /// </summary>
    public interface IBootUpgradePlugin
    {
        bool Execute_BootUpgrade(FirmwareUpgradeData firmwareUpgradeDeviceInfo, string upfFileExtractPath, BackgroundWorker backgroundWorker,
            UIFirmwareupgradedata uiFirmwareData, string bootUpgradeFilePath, IniFileAvailableUpgradeData bootUpgradeIniInformation);

        bool Perform_BootUpgrade(FirmwareUpgradeData item, BackgroundWorker worker, UIFirmwareupgradedata uiFirmwareData, string specialUpfExtractPath,
            string upfFileExtractPath, UserConfigSettings userSettings)
        {
            IniFileAvailableUpgradeData iniInformation = new UnPackAndVerifyUpgrades().ExtractIniFileUpgradeData(upfFileExtractPath);
            string bootFile = iniInformation == null || string.IsNullOrEmpty(iniInformation.BootFile) ? string.Empty : Path.Combine(upfFileExtractPath, iniInformation.BootFile);
            return Execute_BootUpgrade(item, specialUpfExtractPath, worker, uiFirmwareData, bootFile, iniInformation);
        }

        bool IsManualPostUpgradeActionByUserRequired()
        {
            return false;
        }

        bool UserNeedsToManuallyCheckCloneRestoreReport()
        {
            return false;
        }
    }
}
