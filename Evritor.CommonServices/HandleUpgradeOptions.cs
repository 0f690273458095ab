/*
 * Turns a package's index.ini values and a device's reported version into upgrade flags and
 * on-screen labels, and checks the device after an upgrade. Version comparison goes through
 * UnPackAndVerifyUpgrades.CheckIfItIsUpgrade, which compares the major and minor digits joined
 * into one number. The firmware success check compares two version strings locally. The boot
 * success check asks the device for its status over HTTP, with up to three attempts.
 */
using System;
using System.Linq;

using Evritor.CommonServices;
using Evritor.UpgradeUtility;
using System.Text.RegularExpressions;
using System.Windows;


namespace Evritor.CommonServices
{
    public class HandleUpgradeOptions
    {
        /// <summary>
        /// UpdateUpgradeOptions to update the upgrade options based on the Index file and the Device Versions
        /// </summary>
        /// <param name="iniFileData">Data read from the Index file</param>
        /// <param name="devVersion">Version of the device</param>
        /// <returns>UpgradeOptions Instance -- loaded with required data</returns>
        public UpgradeOptions UpdateUpgradeOptions(IniFileAvailableUpgradeData iniFileData, string devVersion)
        {
            UpgradeOptions upgradeScreenData = new UpgradeOptions();

            // These are plain substring tests on the upgrades value, so "boot,firmware" marks boot
            // and firmware as found. A null Upgrades value throws.
            if (iniFileData.Upgrades.Contains("boot"))
            {
                upgradeScreenData.BootUpgradeFound = true;
            }

            if (iniFileData.Upgrades.Contains("device"))
            {
                upgradeScreenData.DeviceUpgradeFound = true;
            }

            if (iniFileData.Upgrades.Contains("firmware"))
            {
                upgradeScreenData.FirmwareUpgradeFound = true;
            }

            // A part counts as required only when it is listed and its version entry is non-empty.
            if (upgradeScreenData.BootUpgradeFound && iniFileData.BootVersion.Length > 0)
            {
                upgradeScreenData.BootUpgradeRqd = true;

            }

            if (upgradeScreenData.FirmwareUpgradeFound && iniFileData.FirmwareVersion.Length > 0)
            {
                upgradeScreenData.FirmwareUpgradeRqd = true;
            }

            if (upgradeScreenData.DeviceUpgradeFound && iniFileData.DeviceVersion.Length > 0)
            {
                UnPackAndVerifyUpgrades versions = new UnPackAndVerifyUpgrades();

                SuggestedUpgrade devUpgradetype = SuggestedUpgrade.None;
                if (versions != null)
                {
                    // CheckIfItIsUpgrade also returns None when a version cannot be parsed, so
                    // same or unparseable versions still mark the device part as required; only a
                    // downgrade clears it. Example: device "V3.05" and package "V3.01" give 305
                    // and 301, a downgrade.
                    devUpgradetype = versions.CheckIfItIsUpgrade(devVersion, iniFileData.DeviceVersion);
                }

                if (devUpgradetype == SuggestedUpgrade.Downgrade)
                {
                    upgradeScreenData.DeviceDowngrade = true;
                    upgradeScreenData.DeviceUpgradeRqd = false;
                }

                if (devUpgradetype == SuggestedUpgrade.Upgrade)
                {
                    upgradeScreenData.DeviceDowngrade = false;
                    upgradeScreenData.DeviceUpgradeRqd = true;
                }

                if (devUpgradetype == SuggestedUpgrade.None)
                {
                    upgradeScreenData.DeviceDowngrade = false;
                    upgradeScreenData.DeviceUpgradeRqd = true;
                }
            }

            return upgradeScreenData;
        }


        public void UpdateUIwithUpgradeOptionsData(string IniFileVersion, FirmwareUpgradeData item)
        {
            UnPackAndVerifyUpgrades versions = new UnPackAndVerifyUpgrades();

            if (versions != null && item != null)
            {
                // The labels follow the same comparison: device "V3.01" and package "V3.05" give
                // "Yes (Upgrade Required)". A null item leaves everything unchanged.
                var upgradetype = versions.CheckIfItIsUpgrade(item.DeviceInfo.FW, IniFileVersion);
                if (upgradetype == SuggestedUpgrade.Downgrade)
                {
                    item.SuggestedUpgrade = "No (Downgrade)";
                }

                if (upgradetype == SuggestedUpgrade.Upgrade)
                {
                    item.SuggestedUpgrade = "Yes (Upgrade Required)";
                }

                if (upgradetype == SuggestedUpgrade.None)
                {
                    item.SuggestedUpgrade = "No (Same Version)";
                }
            }

        }

        /// <summary>
        /// Returns true when the joined major and minor digits match, ignoring any third part:
        /// device "V3.05.012" and package "V3.05" both give 305. A "bad" device version is logged
        /// and fails. A null or digitless string fails through the catch.
        /// </summary>
        public bool CheckIfTheUpgradeIsSuccessful(string DevVer, string AvailVer)
        {
            try
            {
                if (DevVer == "bad")
                {
                    LogManager.WriteMessage("The Device version status is bad. Please perform upgrade once again or contact Evritor Team");
                    return false;
                }

                string strDevVer = DevVer;
                string strAvailVer;
                int avlVer;
                int devVer;
                if (strDevVer.Contains("."))
                {
                    var devVerParts = strDevVer.Split('.');
                    strDevVer = devVerParts[0] + devVerParts[1];
                }

                strAvailVer = AvailVer;
                if (strAvailVer.Contains("."))
                {
                    var availVerParts = strAvailVer.Split('.');
                    strAvailVer = availVerParts[0] + availVerParts[1];
                }

                avlVer = int.Parse(Regex.Match(strAvailVer, @"\d+").Value);
                devVer = int.Parse(Regex.Match(strDevVer, @"\d+").Value);
                if (avlVer == devVer)
                {
                    return true;
                }
                return false;

            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in CheckIfTheUpgradeIsSuccessful() while  checking the int file and device version ");
                return false;
            }
        }

        /// <summary>
        /// Checks wheteher the device boot upgrade is success after the upgrade is completed
        /// </summary>
        /// <param name="ipaddress"> Device Ip address</param>
        /// <param name="iniFileBootVersion">boot version from the Index.ini file</param>
        /// <returns>TRUE or FALSE</returns>
        internal bool CheckIfTheBootUpgradeIsSuccessful(string ipaddress, string iniFileBootVersion)
        {

            DeviceStatus deviceStatusAfterUpgraded = GetDeviceStatus(ipaddress);

            // The reported boot version must contain the package's boot version as a substring, so
            // "V0.61.003" matches "V0.61". No reply after three attempts gives false.
            if ((deviceStatusAfterUpgraded != null && deviceStatusAfterUpgraded.version.boot.Contains(iniFileBootVersion)))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Gets hte device status
        /// </summary>
        /// <param name="IP_address"></param>
        /// <returns></returns>
        private DeviceStatus GetDeviceStatus(string IP_address)
        {
            HttpManager httpManager = new HttpManager();
            DeviceStatus deviceStatus = null;

            // Makes up to three immediate attempts on a fresh HttpManager, whose GetDeviceStatus
            // logs and returns null when the request fails. A null result here therefore means
            // every attempt failed.
            for (Int32 attempt = 0; attempt < 3; attempt++)
            {
                deviceStatus = httpManager.GetDeviceStatus(IP_address);
                if (deviceStatus != null)
                {
                    break;
                }
            }
            return deviceStatus;
        }
    }
}
