/*
 * Fetches an INI index of available firmware, keeps the last good copy when a fetch fails, and
 * turns each listed firmware into a FirmwareOnlineUpdateInfo that is passed to subscribers through
 * an event. DownloadINIfile must run first, because it sets Directory_path, and both the parsing
 * and the per-firmware download build their file paths from that folder. Once the index is saved,
 * ExtractIniFileUpgradeData walks its device and firmware sections and raises the event for each
 * entry. Entries whose .upf file is already in the working folder are marked as downloaded.
 * IsInsideFolder keeps every path built from index data inside that folder.
 */
using Evritor.FirmwareManagementTool.Model;
using Evritor.UpgradeUtility;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Evritor.FirmwareManagementTool.ModelServices
{
    /// <summary>
    /// Raised once per firmware that the online index lists.
    /// </summary>
    public delegate void UpdateOnlineFirmwareInfoEventHandler(FirmwareOnlineUpdateInfo firmwareOnlineUpdateInfo);

    public class CheckForUpdates
    {
        public string[]              OnlineFirmwareNameList;
        /// <summary>
        /// Raised synchronously from ExtractIniFileUpgradeData, once per firmware entry. Attach a
        /// handler before parsing, because with no handler the first raise throws and the catch
        /// there turns the whole parse into a false result.
        /// </summary>
        public event UpdateOnlineFirmwareInfoEventHandler OnlineFirmwareUpdateInfoUpdateEvent;        

        /// <summary>
        /// Returns true only when the download succeeded and the saved index parsed. When the
        /// download fails but an earlier index existed, that copy is restored and still parsed, so
        /// subscribers get the older data while the caller gets false.
        /// </summary>
        public async Task<bool> DownloadINIfile(string address)
        {
            try
            {
                // Setting the shared folder here is a side effect that ExtractIniFileUpgradeData
                // and DownloadFirmwareFile depend on.
                Directory_path = Evritor.UpgradeUtility.EFMTPaths.GetEFMTWorkingFolder("Evritor\\IxteLix\\UpdateCheck");
                Directory.CreateDirectory(Directory_path);
                var deviceIndexFile = Directory_path + "\\" + "Deviceindex.ini";
                var deviceIndexFileBackup = deviceIndexFile + ".backup";
                bool deviceIndexFileWeMadeABackup = false;
                bool sucess = false;


                // If we already have an ini resource on file, make a backup of it,
                // so we can restore it if the download fails.
                if (File.Exists(deviceIndexFile))
                {
                    // File.Copy without overwrite throws if the target exists, so a stale backup
                    // is removed first.
                    if (File.Exists(deviceIndexFileBackup))
                    {
                        File.Delete(deviceIndexFileBackup);
                    }
                    File.Copy(deviceIndexFile, deviceIndexFileBackup);
                    deviceIndexFileWeMadeABackup = true;
                }

                try
                {
                    // The download writes straight over the live index, which is why the backup
                    // has to be taken beforehand.
                    await DownloadFileAsync(address, deviceIndexFile);
                    sucess = true;
                }
                catch (Exception)
                {
                    sucess = false;
                }

                // If any part of the above failed in any way so that the download was not sucessful,
                // restore the backup, if we have one.
                var info = new FileInfo(deviceIndexFile);
                // Also covers a download that reports success but leaves a missing or empty file.
                // In that case the backup is restored, yet sucess stays true, so the restored
                // older index is parsed and its result is returned.
                if (!sucess || !info.Exists || info.Length < 1 )
                {
                    if (deviceIndexFileWeMadeABackup)
                    {
                        // Delete then copy, since File.Copy here does not overwrite.
                        File.Delete(deviceIndexFile);
                        File.Copy(deviceIndexFileBackup, deviceIndexFile);
                    }
                }

                if (sucess)
                {
                    return ExtractIniFileUpgradeData(deviceIndexFile);
                }
                else
                {
                    // The return value of this parse is ignored; it runs only to raise events from
                    // the restored index.
                    if (deviceIndexFileWeMadeABackup)
                    {
                        // We can still use data from previous download
                        ExtractIniFileUpgradeData(deviceIndexFile);

                        // but report a failure.
                        return false;
                    }
                    else
                    {
                        // We failed, and there is no backup to restore.
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the system proxy settings. Any network or file error propagates to DownloadINIfile,
        /// which treats it as a failed download.
        /// </summary>
        public async Task DownloadFileAsync(string address, string deviceIndexFile)
        {
            using (var client = new WebClient())
            {
                client.Proxy = WebRequest.GetSystemWebProxy();
                await client.DownloadFileTaskAsync(new Uri(address), deviceIndexFile);
            }
        }

        /// <summary>
        /// Expects [General] NumDevices, then sections Device1..DeviceN, each with Type,
        /// NumFirmwares and keys Firmware1..FirmwareM that name another section holding Name,
        /// Version, Date and DownloadURL. For example, NumDevices=2 reads Device1 and Device2.
        /// Events raised before an error are not undone, so a failure can leave a partial list.
        /// </summary>
        public bool ExtractIniFileUpgradeData(string filepath)
        {
            try
            {
                INIFile iniFile = new INIFile(filepath);
                // A missing or non-numeric count makes int.Parse throw, which ends in the logged
                // false result.
                int numOfDevices = int.Parse(iniFile.IniReadValue("General", "NumDevices"));
                for (int devCount = 0; devCount < numOfDevices; devCount++)
                {
                    string deviceSection = "Device" + (devCount + 1).ToString(); //for reading device specific data
                    string deviceType_UpperCase = iniFile.IniReadValue(deviceSection, "Type");
                    string strFirmware = iniFile.IniReadValue(deviceSection, "NumFirmwares");
                    int numFirm = int.Parse(strFirmware);
                    for (int nSoftware = 0; nSoftware < numFirm; nSoftware++)
                    {
                        string firmwareSection = "Firmware" + (nSoftware + 1).ToString();
                        // The value is itself a section name, one level of indirection, and the
                        // firmware's fields are read from that section.
                        string firmwareSectionName = iniFile.IniReadValue(deviceSection, firmwareSection);
                        FirmwareOnlineUpdateInfo data = new FirmwareOnlineUpdateInfo();
                        data.Name = iniFile.IniReadValue(firmwareSectionName, "Name");
                        data.FirmwareVersion = iniFile.IniReadValue(firmwareSectionName, "Version");
                        data.Date = iniFile.IniReadValue(firmwareSectionName, "Date");
                        data.DownloadURL = iniFile.IniReadValue(firmwareSectionName, "DownloadURL");
                        data.DeviceType = deviceType_UpperCase;
                        string fullFirmwareFile = Directory_path + "\\" + data.Name + ".upf";
                        // A Name such as "..\\x" resolves outside the folder, so it is reported as
                        // available rather than as already downloaded.
                        if (IsInsideFolder(Directory_path, fullFirmwareFile) && File.Exists(fullFirmwareFile))
                        {
                            data.DownloadedUpfFilePath = fullFirmwareFile;
                            data.DownloadOptions = false;
                            data.DownloadStatus = "Download Success";
                            data.AlreadyDownloaded = true;
                        }
                        else
                        {
                            data.DownloadedUpfFilePath = string.Empty;
                            data.DownloadOptions = true;
                            data.DownloadStatus = "Download Available";
                            data.AlreadyDownloaded = false;
                        }
                        OnlineFirmwareUpdateInfoUpdateEvent(data);                      
                    }
                }
                return true;
            }
            catch (Exception ex) 
            {
                LogManager.WriteErrorLog("UnPackAndVerifyUpgrades.cs", "ExtractIniFileUpgradeData", ex);
                return false;
            }
        }

        /// <summary>
        /// Empty until DownloadINIfile sets it.
        /// </summary>
        public string Directory_path = string.Empty;

        /// <summary>
        /// Downloads synchronously to Directory_path\\fileName.upf and returns that path, or an
        /// empty string on any failure or when the name would leave the folder.
        /// </summary>
        public string DownloadFirmwareFile(string URL, string fileName)
        {
            var firmwarefilepath = string.Empty;
            try
            {
                // If DownloadINIfile has not run, the path is still empty and this call throws, so
                // the method returns an empty string.
                Directory.CreateDirectory(Directory_path);
                var filepath = Directory_path + "\\" + fileName + ".upf";
                if (!IsInsideFolder(Directory_path, filepath))
                {
                    return string.Empty;
                }
                using (var client = new System.Net.WebClient())
                { 
                    client.DownloadFile(URL, filepath);
                }
                firmwarefilepath = filepath;
            }
            catch
            {
                firmwarefilepath = string.Empty;
            }
            return firmwarefilepath;
       }

        /// <summary>
        /// The trailing separator stops sibling folders from matching: with folder C:\\W\\Up, the
        /// path C:\\W\\Update\\a.upf does not start with C:\\W\\Up\\ and is rejected. The
        /// comparison ignores case, and any path the framework cannot resolve counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(folder + "\\");
                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
     }
}
