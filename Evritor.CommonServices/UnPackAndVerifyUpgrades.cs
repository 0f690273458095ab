using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

using Evritor.UpgradeUtility;
using Evritor.CommonServices;
using Evritor.SecurityManager;

namespace Evritor.CommonServices
{
    /// <summary>
    ///  Version-1.11 Validations added 
    /// </summary>
    public class UnPackAndVerifyUpgrades
    {
        /// <summary>
        /// Extract the Index.ini file to get the data.
        /// </summary>
        /// <param name="filepath">filepath is the directory where the ini  file is present</param>
        /// <returns></returns>
        public IniFileAvailableUpgradeData ExtractIniFileUpgradeData(string filepath)
        {
            // Stays null if opening the file throws. If a later read throws, the partly filled
            // object is returned.
            IniFileAvailableUpgradeData iniFileUpgradeData = null;
            try
            {
                // Uses a backslash separator; filepath is the folder, without a trailing
                // separator.
                INIFile inidata = new INIFile(filepath+"\\index.ini");
                
                iniFileUpgradeData = new IniFileAvailableUpgradeData();

                iniFileUpgradeData.DeviceType = inidata.IniReadValue("information", "instrument");
                iniFileUpgradeData.AvailableVersion = inidata.IniReadValue("information", "version");
                iniFileUpgradeData.ChangeLog = inidata.IniReadValue("information", "changelog");
                iniFileUpgradeData.Upgrades = inidata.IniReadValue("information", "upgrades");
                iniFileUpgradeData.IDMname = inidata.IniReadValue("information", "idm");

                iniFileUpgradeData.BootVersion = inidata.IniReadValue("boot", "version");
                iniFileUpgradeData.BootFile = inidata.IniReadValue("boot", "file");

                iniFileUpgradeData.FirmwareVersion = inidata.IniReadValue("firmware", "version");
                iniFileUpgradeData.FirmwareFile = inidata.IniReadValue("firmware", "file");

                iniFileUpgradeData.DeviceVersion = inidata.IniReadValue("device", "version");
                iniFileUpgradeData.DeviceFile = inidata.IniReadValue("device", "file");

                return iniFileUpgradeData;
            }
            catch (Exception exc)
            {
                LogManager.WriteErrorLog("UnPackAndVerifyUpgrades.cs", "ExtractIniFileUpgradeData", exc);
            }

            return iniFileUpgradeData;
        }

        /// <summary>
        /// Paths are built from names in the ini data, so ExtractIniFileUpgradeData must have
        /// succeeded first. A missing folder, or any file or signature file missing, gives false.
        /// </summary>
        public bool VerifyUnPackedFiles(string filepath, IniFileAvailableUpgradeData upgradeData)
        {
            if (Directory.Exists(filepath) == false)
            {
                return false;
            }

            string signaturePostFix = "_sig";
            string indexIniFile = filepath + "\\index.ini";
            string indexSignFile = filepath + "\\index.ini" + signaturePostFix;
            string changelogFile = filepath + "\\" + upgradeData.ChangeLog;
            string changelogSignFile = filepath + "\\" + upgradeData.ChangeLog + signaturePostFix;
            string bootFile =  filepath + "\\" + upgradeData.BootFile;
            string bootSignFile = filepath + "\\" + upgradeData.BootFile + signaturePostFix;
            string firmwareFile = filepath + "\\" + upgradeData.FirmwareFile;
            string firmwareSignFile = filepath + "\\" + upgradeData.FirmwareFile + signaturePostFix;
            string deviceFile = filepath + "\\" + upgradeData.DeviceFile;
            string deviceSignFile = filepath + "\\" + upgradeData.DeviceFile + signaturePostFix;
            string IDMFile = filepath + "\\" + upgradeData.IDMname;
            string IDMSignFile = filepath + "\\" + upgradeData.IDMname + signaturePostFix;


            if (!File.Exists(indexIniFile) || !File.Exists(indexSignFile))
            {
                return false;
            }

            if (!File.Exists(changelogFile) || !File.Exists(changelogSignFile))
            {
                return false;
            }

            if (!File.Exists(bootFile) || !File.Exists(bootSignFile))
            {
                return false;
            }

            if (!File.Exists(firmwareFile) || !File.Exists(firmwareSignFile))
            {
                return false;
            }

            if (!File.Exists(deviceFile) || !File.Exists(deviceSignFile))
            {
                return false;
            }



            if (!File.Exists(IDMFile) || !File.Exists(IDMSignFile))
            {
                return false;
            }


            return true;
        }

        public bool VerifySignature(string filepath, IniFileAvailableUpgradeData upgradeData) 
        {
            SignVerifier signVerifier = new SignVerifier();

            // Stops at the first file that fails. The order is index.ini, boot, firmware, device,
            // IDM, changelog.
            if (signVerifier.VerifySignature(filepath, "index.ini") == false)
            {
                return false;
            }

            if (signVerifier.VerifySignature(filepath, upgradeData.BootFile) == false)
            {
                return false;
            }

            if (signVerifier.VerifySignature(filepath , upgradeData.FirmwareFile)==false)
            {
                return false;
            }

            if (signVerifier.VerifySignature(filepath, upgradeData.DeviceFile) == false)
            {
                return false;
            }

            if (signVerifier.VerifySignature(filepath, upgradeData.IDMname) == false)
            {
                return false;
            }

            if (signVerifier.VerifySignature(filepath, upgradeData.ChangeLog) == false)
            {
                return false;
            }

            return true; 
        }

        /// <summary>
        /// Validates the firmwrae version and device verison by extracting the numbers from the string
        /// Removes the digits and compared to see whether upgrade is required or not
        /// </summary>
        /// <param name="DevVer">device version</param>
        /// <param name="AvailVer">Versioin from the index file</param>
        /// <returns>enum will tell us the type of upgrade we are going to perform</returns>
        public SuggestedUpgrade CheckIfItIsUpgrade(string DevVer, string AvailVer)
        {
            try
            {
                // A "bad" device version is always offered the upgrade.
                if (DevVer == "bad")
                {
                    return SuggestedUpgrade.Upgrade;
                }

                string strDevVer = DevVer;
                // Only the first two dot-separated parts are joined, then the first run of digits
                // is taken. Example: "v4.06.064" becomes "v406", so 406; against "V4.13" (413) the
                // result is Upgrade. Minor parts are expected to have two digits: "4.6" gives 46,
                // not 406.
                if (strDevVer.Contains("."))
                {
                    var devVerParts = strDevVer.Split('.');
                    strDevVer = devVerParts[0] + devVerParts[1];
                }

                string strAvailVer = AvailVer;
                if (strAvailVer.Contains("."))
                {
                    var availVerParts = strAvailVer.Split('.');
                    strAvailVer = availVerParts[0] + availVerParts[1];
                }

                int avlVer = int.Parse(Regex.Match(strAvailVer, @"\d+").Value);
                int devVer = int.Parse(Regex.Match(strDevVer, @"\d+").Value);

                if (avlVer > devVer)
                {
                    return SuggestedUpgrade.Upgrade;
                }
                else if (avlVer == devVer)
                {
                    return SuggestedUpgrade.None;
                }
                else
                {
                    return SuggestedUpgrade.Downgrade;
                }
            }
            catch (Exception)
            {
                // A parse failure, such as a string with no digits, reports None rather than an
                // error.
                LogManager.WriteMessage("Error in CheckIfItIsUpgrade() while parsing Firmware Version\n");
                return SuggestedUpgrade.None;
            }
        }


        /// <summary>
        /// Replaces the first occurrence of Find in Source with Replace
        /// </summary>
        /// <param name="Source">string to search in</param>
        /// <param name="Find">string to be replaced</param>
        /// <param name="Replace">replacement string</param>
        /// <returns>the resulting string</returns>
        public static string ReplaceFirstOccurrence(string Source, string Find, string Replace)
        {
            // If Find is absent, IndexOf returns -1 and Remove throws ArgumentOutOfRangeException.
            int Place = Source.IndexOf(Find);
            return Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }

        /// <summary>
        /// Regex to Get major and minor Version String V2.64
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public string GetFormattedMajorMinorVersion(string version)
        {
            try
            {
                // Only an uppercase letter is kept; if none is found it defaults to "V".
                string letter = Regex.Match(version, @"[A-Z]").Value;
                if (letter == "")
                {
                    letter = "V";
                }
                string intVersion = version;


                //ex -> 4.06 from version -> 0x01014364 v4.06.064
                if (version.Contains("0x"))
                {
                    // The version follows the hex word and its letter, and its major and minor
                    // parts are joined: "4.06.064" gives "406".
                    intVersion = version.Substring(version.LastIndexOf(' ') + 1);
                    string versionLetter = Regex.Match(intVersion, @"[A-Za-z]").Value;
                    if ((!String.IsNullOrEmpty(versionLetter)))
                    {
                        int idx = intVersion.IndexOf(versionLetter);
                        intVersion = intVersion.Substring(idx + 1);
                    }
                    if (intVersion.Contains("."))
                    {
                        intVersion = intVersion.Split('.')[0] + intVersion.Split('.')[1];
                    }
                }


                // The digits are read as major*100+minor. Example: "V264" gives 264, so "V2.64";
                // 205 gives "V2.05" after padding.
                var ver = int.Parse(Regex.Match(intVersion, @"\d+").Value);

                var verMajor = ver / 100;
                var verMinorTemp = ver % 100;
                var verMinor = verMinorTemp.ToString();

                if (verMinorTemp < 10)
                {
                    verMinor = "0" + verMinor;
                }

                return letter + verMajor.ToString() + "." + verMinor;
            }
            catch (Exception e)
            {
                LogManager.WriteMessage("Error in Formatting the IndexFile Device Version\n");
                // Any failure returns an empty string.
                return "";
            }
        }

        /// <summary>
        /// The major and minor version digits read as hex, as devices report their version:
        /// "V6.01" and "V601" give 0x601. Gives 0 when the string holds no digits.
        /// </summary>
        public int GetHexMajorMinorVersion(string version)
        {
            try
            {
                string strVersion = version;
                if (strVersion.Contains("."))
                {
                    var parts = strVersion.Split('.');
                    strVersion = parts[0] + parts[1];
                }
                return int.Parse(Regex.Match(strVersion, @"\d+").Value, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in GetHexMajorMinorVersion() while parsing " + version);
                return 0;
            }
        }

        /// <summary>
        /// A boot upgrade package has major version 0, such as "V0.61".
        /// </summary>
        public bool IsVersionABootUpgradeFile(string version)
        {
            try
            {
                return GetMajorVersionNumber(version) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Function extracts the Major version number from the version string
        /// </summary>
        /// <param name="devVersion">Device version as well as ipu version</param>
        /// <returns></returns>
        public int GetMajorVersionNumber(string devVersion)
        {
            string strDevVer = devVersion;
            if (strDevVer.Contains("."))
            {
                var parts = strDevVer.Split('.');
                strDevVer = parts[0] + parts[1];
            }

            // Integer division drops the two minor digits. Example: "V2.64" becomes "V264", then
            // 264, then 2. No digits makes int.Parse throw, and nothing here catches it.
            return int.Parse(Regex.Match(strDevVer, @"\d+").Value) / 100;
        }
    }
}
