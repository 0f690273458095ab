/*
 * Decides whether a firmware package, described by the values read from its index.ini, may be
 * loaded into a listed device. EPack Lite devices, recognized by E1B1 or E1C1 in their type ID,
 * are matched against the package's Lite type names. Every other device must report exactly the
 * package's device type and then pass a major-version rule: equal majors pass, and so does a
 * device at 2 with a package at 3. Major versions come from
 * UnPackAndVerifyUpgrades.GetMajorVersionNumber on a fresh instance in each check. Rejections are
 * written to LogManager, and the UI variant also appends a line to the item's LogItems on the WPF
 * dispatcher.
 */
using System;
using System.Linq;
using Evritor.CommonServices;
using System.Windows;

using Evritor.UpgradeUtility;

namespace Evritor.CommonServices
{
    /// <summary>
    /// The public checks keep no state between calls, so each can run on a fresh instance;
    /// httpManager and deviceStatus are used only by the private GetDeviceStatus.
    /// </summary>
    public class EvritorDeviceUpgradeCompatibility
    {
        HttpManager httpManager;
        private DeviceStatus deviceStatus { get; set; }
        /// <summary>
        /// On every failure this appends "Error.Device is not compatible." to item.LogItems through
        /// Application.Current.Dispatcher.Invoke. Invoke runs the append on the UI thread and waits
        /// for it, so this method may be called from a worker thread.
        /// </summary>
        public bool IsTheDeviceAllowedToBeUpgraded(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile)
        {
            #region Code added for v4.13 version supporting EPackLite2PH device
            // Lite IDs skip the type and version rules entirely, and only the package's type name
            // decides. Their failure is logged whether or not the item is selected.
            if (item.DeviceTypeID.Contains("E1B1") || item.DeviceTypeID.Contains("E1C1"))
            {
                if (IsThEPackLiteDeviceAndIniFileCompatible(item,iniFile))
                {
                    return true;
                }
                else
                {
                    LogManager.WriteMessage("The upf file is not compatible with the  device you are attempting to upgrade.Please check the upf file ");
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        item.LogItems += "Error.Device is not compatible.\n";
                    }));
                    return false;
                }
            }
            #endregion

            #region validation for other device types

            //version 1.13 -validation to check the compatibility of the device and upandrun file.Checks for the 
            //for major version first 2 digit.

            if (item.DeviceInfo.Type != iniFile.DeviceType)
            {
                // Log lines are written only for a selected item, but the LogItems entry and the
                // false result happen either way.
                if (item.SelectForUpgrade)
                {
                    LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.The firmware you have selected can only be downloaded to " + iniFile.DeviceType + " device");
                    LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " of " + item.DeviceInfo.FW);
                    LogManager.WriteMessage("Please select the correct firmware and try again");
                    LogManager.WriteMessage("**Error.Firmware download aborted**");
                }

                Application.Current.Dispatcher.Invoke(new Action(() => {
                    item.LogItems += "Error.Device is not compatible.\n";
                }));
                
                return false;
            }

            // Passes when the majors match or go from 2 to 3, and a device ID containing E930
            // passes on type alone. Example: device "V4.06" and package "V5.01" give majors 4 and
            // 5; neither rule holds, so the method returns false.
            if ((!IstheDeviceAndIniFileMajorVersionSame(item.DeviceInfo.FW, iniFile.DeviceVersion)) && (!IstheDeviceAndIniFileMajorVersionEitherTwoOrThree(item.DeviceInfo.FW, iniFile.DeviceVersion)) && (!item.DeviceTypeID.Contains("E930")))
            {
                if (item.SelectForUpgrade)
                {
                    LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.The firmware you have selected can only be downloaded to " + iniFile.DeviceType + " device");
                    LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " of " + item.DeviceInfo.FW);
                    LogManager.WriteMessage("Please select the correct firmware and try again");
                    LogManager.WriteMessage("**Error.Firmware download aborted**");
                }
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    item.LogItems += "Error.Device is not compatible.\n";
                }));
                
                return false;
            }
            #endregion
            return true;
        }


        /// <summary>
        /// Applies the same rules as IsTheDeviceAllowedToBeUpgraded, but without the E930 exception
        /// and without touching LogItems, so it needs no dispatcher. Its messages carry the
        /// device's IP address and host name.
        /// </summary>
        public bool IstheDeviceVersionandUPFFileCompatible(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile)
        {
            if (item.DeviceTypeID.Contains("E1B1") || item.DeviceTypeID.Contains("E1C1"))
            {
                if (IsThEPackLiteDeviceAndIniFileCompatible(item, iniFile))
                {
                    return true;
                }
                else
                {

                    LogManager.WriteMessage("The upf file is not compatible with the  device  "
                                          + "you are attempting to upgrade.Please check the upf file ");
                    return false;
                }
            }

            //version 1.13 -validation to check the compatibility of the device and upandrun file.Checks for the 
            //for major version first 2 digit.

            if (item.DeviceInfo.Type != iniFile.DeviceType)
            {
                if (item.SelectForUpgrade)
                {
                    LogManager.WriteMessage("[" + item.DeviceInfo.IP + "-" + item.DeviceInfo.HostName + "]" +
                                            " Sorry - the selected firmware " + iniFile.DeviceVersion +
                                            " cannot be downloaded into this device." +
                                            "The firmware you have selected can only be downloaded to " +
                                            iniFile.DeviceType + " device");
                    LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type +
                                            " of " + item.DeviceInfo.FW + ". Please select the " +
                                            "correct firmware and try again" + "\n\r");
                }
                return false;
            }

            // The 2-or-3 helper writes its own 3-to-2 downgrade line even when the item is not
            // selected.
            if ((!IstheDeviceAndIniFileMajorVersionSame(item.DeviceInfo.FW, iniFile.DeviceVersion)) && (!IstheDeviceAndIniFileMajorVersionEitherTwoOrThree(item.DeviceInfo.FW, iniFile.DeviceVersion)))
            {
                if (item.SelectForUpgrade)
                {
                    LogManager.WriteMessage("[" + item.DeviceInfo.IP + "-" + item.DeviceInfo.HostName + "]" + " Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this " +
                        "device[" + item.DeviceInfo.IP + "-" + item.DeviceInfo.HostName + "].\n The firmware you have selected can only be downloaded to " + iniFile.DeviceType + " device");
                    LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " of " + item.DeviceInfo.FW + ". Please select the " + "correct firmware and try again" + "\n\r");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The rules above for one listed device, saying why a package does not fit. With
        /// checkFamilyOnly, or for a device waiting in its upgrade loader (whose version is not its
        /// firmware's), only the family decides; a device in its boot loader needs the boot
        /// upgrade first. A device too old for the package's major version needs the boot upgrade
        /// first too.
        /// </summary>
        public bool IstheDeviceVersionandUPFFileCompatible(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile, bool checkFamilyOnly,
            bool isDeviceInUpgradeMode, ref string errorMessage, ref bool bootUpgradeRequiredFirst)
        {
            // Cleared first so that a caller reusing the variable never sees a stale true.
            // errorMessage is left unchanged on every path that returns true.
            bootUpgradeRequiredFirst = false;
            bool isLite = item.DeviceTypeID.Contains("E1B1") || item.DeviceTypeID.Contains("E1C1");
            // A Lite device is matched through the package's Lite type names, and any other device
            // by exact type equality.
            if (isLite ? !IsThEPackLiteDeviceAndIniFileCompatible(item, iniFile) : item.DeviceInfo.Type != iniFile.DeviceType)
            {
                errorMessage = "Incompatible device type";
                return false;
            }
            if (isDeviceInUpgradeMode || checkFamilyOnly)
            {
                // In upgrade mode the boot-first flag follows only the device's boot-upgrade
                // state, since its reported version is not compared at all.
                bootUpgradeRequiredFirst = isDeviceInUpgradeMode && item.DeviceInfo.isDeviceFirmwareInBootUpgrade;
                return true;
            }
            // This reruns the family check, which has already passed here, so only the
            // major-version rules decide. It may also write log lines for a selected item.
            if (IstheDeviceVersionandUPFFileCompatible(item, iniFile))
            {
                return true;
            }
            UnPackAndVerifyUpgrades versions = new UnPackAndVerifyUpgrades();
            // Reached only when the majors differ and are not 2 going to 3. Example: device
            // "V2.10" and package "V4.01" give 2 < 4, so a boot upgrade is required first. Device
            // "V3.05" and package "V2.64" give 3 > 2, which is reported as a downgrade.
            if (versions.GetMajorVersionNumber(item.DeviceInfo.FW) < versions.GetMajorVersionNumber(iniFile.DeviceVersion))
            {
                bootUpgradeRequiredFirst = true;
                errorMessage = "Boot upgrade required before upgrading to " + iniFile.DeviceVersion;
            }
            else
            {
                errorMessage = "Downgrade to " + iniFile.DeviceVersion + " not allowed";
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the plugin name, so "EPackLite" does not count as
        /// "EPack".
        /// </summary>
        public bool IsEPackTypeProductFamily(FirmwareUpgradeData item)
        {
            return item.DeviceTypeForUpgradePlugin == "EPack";
        }

        public bool IsEPackLiteTypeProductFamily(FirmwareUpgradeData item)
        {
            return item.DeviceTypeForUpgradePlugin == "EPackLite";
        }

        /// <summary>
        /// E1B1 accepts only the two 2PH Lite names and E1C1 only the two 3PH names. An ID holding
        /// neither, or a package for the other phase, gives false.
        /// </summary>
        private bool IsThEPackLiteDeviceAndIniFileCompatible(FirmwareUpgradeData item,IniFileAvailableUpgradeData iniFile)
        {
            if (item.DeviceTypeID.Contains("E1B1"))
            {
                if ((iniFile.DeviceType == "EPackLite2PH") || (iniFile.DeviceType == "EPack2PHLite"))
                {
                    return true;
                }
            }
            if (item.DeviceTypeID.Contains("E1C1"))
            {
                if ((iniFile.DeviceType == "EPackLite3PH") || (iniFile.DeviceType == "EPack3PHLite"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Function checks the major version of the device and ini/upf file by extracting the version
        /// and mapping only the major version.
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <returns></returns>
        public bool IstheDeviceAndIniFileMajorVersionSame(string deviceversion, string inifileversion)
        {
            UnPackAndVerifyUpgrades versions = new UnPackAndVerifyUpgrades();

            // GetMajorVersionNumber joins the first two dotted parts and divides the leading
            // digits by 100: "V4.06" gives 406, then 4. A version with no digits throws, and
            // nothing here catches it.
            var deviceMajorVersion = versions.GetMajorVersionNumber(deviceversion);
            var upfMajorVersion = versions.GetMajorVersionNumber(inifileversion);
            if (deviceMajorVersion == upfMajorVersion)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Function checks whether the device major version is 2 and the ini/upf file major version is 3.
        /// A downgrade from 3 to 2 is not allowed.
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <returns></returns>
        public bool IstheDeviceAndIniFileMajorVersionEitherTwoOrThree(string deviceversion, string inifileversion)
        {
            UnPackAndVerifyUpgrades versions = new UnPackAndVerifyUpgrades();

            var deviceMajorVersion = versions.GetMajorVersionNumber(deviceversion);
            var upfMajorVersion = versions.GetMajorVersionNumber(inifileversion);
            // Only the 2-to-3 step passes. The 3-to-2 step also logs, and every other pair, equal
            // majors included, returns false without a message.
            if (deviceMajorVersion == 2 && upfMajorVersion == 3)
            {
                return true;
            }
            else if (deviceMajorVersion == 3 && upfMajorVersion == 2)
            {
                LogManager.WriteMessage("Downgrade from Version v3.xx to v2.xx  is not allowed.");
                return false;
            }
            return false;
        }

        /// <summary>
        ///Downgrade from v5.04  to V5.0x is Not allowed from Boot Version "v5.04.071" onwards
        /// </summary>
        public bool IstheEPackDeviceDowngradeAllowedForMajorVersionFive(string deviceversion, string inifileversion, string bootVersion)
        {
            // A dotted version keeps only its major and minor parts: "v5.04.071" gives "v504".
            if (deviceversion.Contains(".")) deviceversion = deviceversion.Split('.')[0] + deviceversion.Split('.')[1];
            if (inifileversion.Contains(".")) inifileversion = inifileversion.Split('.')[0] + inifileversion.Split('.')[1];
            if (bootVersion.Contains(".")) bootVersion = bootVersion.Split('.')[0] + bootVersion.Split('.')[1];
            // Each string must still hold at least three characters ending in digits after
            // joining; otherwise Substring or int.Parse throws to the caller.
            var deviceVersionTail = deviceversion.Substring(deviceversion.Length - 3);
            var bootVersionTail = bootVersion.Substring(bootVersion.Length - 3);
            var upfVersionTail = inifileversion.Substring(inifileversion.Length - 3);

            var deviceMajorVersion = int.Parse(deviceVersionTail);
            var bootMajorVersion = int.Parse(bootVersionTail);
            var upfMajorVersion = int.Parse(upfVersionTail);
            
            // Example: boot "v5.04.071" gives 504 and package "v5.02" gives 502, so the method
            // logs and returns false. With boot "v5.02.010" (502), any package passes.
            if ((bootMajorVersion >= 504))
            {
                if (((upfMajorVersion == 500)) || (upfMajorVersion == 502))
                {
                    LogManager.WriteMessage("Downgrade from V5.04 to V5.00 or V5.02 is not allowed  if Boot version is V5.04 or higher");
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// The IDs are checked in this order and the first match wins. An ID holding none of them,
        /// such as a Lite ID with E1B1, gives an empty name.
        /// </summary>
        public string GetDeviceNameFromDeviceID(string deviceId)
        {
            var deviceName = "";

            if (deviceId.Contains("E1A0"))
            {
                deviceName = "EPack";
            }
            else if (deviceId.Contains("E1B0"))
            {
                deviceName = "EPack2PH";
            }
            else if (deviceId.Contains("E1C0"))
            {
                deviceName = "EPack3PH";
            }
            else if (deviceId.Contains("E930"))
            {
                deviceName = "EPC2000";
            }

            return deviceName;
        }


        /// <summary>
        /// Tries up to three times without delay and stops at the first non-null status, leaving
        /// the last reply in deviceStatus.
        /// </summary>
        private bool GetDeviceStatus(string ipAddress)
        {
            bool status = false;
            for (Int32 attempt = 0; attempt < 3; attempt++)
            {
                deviceStatus = this.httpManager.GetDeviceStatus(ipAddress);
                if (deviceStatus != null)
                {
                    status = true;
                    break;
                }
            }
            return status;
        }
    }


}
