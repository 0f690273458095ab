/*
 * Checks the version and compatibility rules that decide what a package offers a device. It covers
 * comparison by major and minor with the build part ignored, family and major-version limits,
 * which upgrade options the index data sets, and the log file LogManager writes.
 */
using Evritor.CommonServices;
using Evritor.UpgradeUtility;
using System.IO;
using Xunit;

namespace Evritor.Tests
{
    public class UpgradeRulesTests
    {
        private static FirmwareUpgradeData Device(string type, string typeId, string fw)
        {
            // No upgrade-plugin family is set, so the family comes only from the type and type id.
            return new FirmwareUpgradeData { DeviceTypeID = typeId, DeviceInfo = new DeviceInfo { Type = type, FW = fw, IP = "127.0.0.2" } };
        }

        [Fact]
        public void VersionsCompareByMajorAndTwoDigitMinor()
        {
            var unpack = new UnPackAndVerifyUpgrades();
            // The case of "v" and the build part are ignored: 4.06 against 4.13 is an upgrade,
            // while 4.13.002 against 4.13 is none. Unparsable "bad" still suggests an upgrade, and
            // "none" suggests nothing.
            Assert.Equal(SuggestedUpgrade.Upgrade, unpack.CheckIfItIsUpgrade("v4.06.064", "V4.13"));
            Assert.Equal(SuggestedUpgrade.None, unpack.CheckIfItIsUpgrade("V4.13.002", "V4.13"));
            Assert.Equal(SuggestedUpgrade.Downgrade, unpack.CheckIfItIsUpgrade("V5.04", "V4.13"));
            Assert.Equal(SuggestedUpgrade.Upgrade, unpack.CheckIfItIsUpgrade("bad", "V4.13"));
            Assert.Equal(SuggestedUpgrade.None, unpack.CheckIfItIsUpgrade("none", "V4.13"));
            // In the form without a dot, the first digit is the major version and the next two the
            // minor. Text before the version, such as a hex prefix, is skipped.
            Assert.Equal("V2.05", unpack.GetFormattedMajorMinorVersion("V205"));
            Assert.Equal("V4.06", unpack.GetFormattedMajorMinorVersion("0x01014364 v4.06.064"));
            Assert.Equal(5, unpack.GetMajorVersionNumber("v5.04.071"));
        }

        [Fact]
        public void PackageFitsOnlyItsFamilyAndAllowedMajorVersions()
        {
            var compatibility = new EvritorDeviceUpgradeCompatibility();
            var epack = new IniFileAvailableUpgradeData { DeviceType = "EPack", DeviceVersion = "V3.01" };
            // The V3.01 package fits V3.00 and V2.10 but not V4.00. The either-two-or-three check
            // returns false for a V3.01 and V2.05 pair.
            Assert.True(compatibility.IstheDeviceVersionandUPFFileCompatible(Device("EPack", "E1A0", "V3.00.010"), epack));
            Assert.True(compatibility.IstheDeviceVersionandUPFFileCompatible(Device("EPack", "E1A0", "V2.10.010"), epack));
            Assert.False(compatibility.IstheDeviceVersionandUPFFileCompatible(Device("EPack", "E1A0", "V4.00.010"), epack));
            Assert.False(compatibility.IstheDeviceAndIniFileMajorVersionEitherTwoOrThree("V3.01", "V2.05"));
            Assert.False(compatibility.IstheDeviceVersionandUPFFileCompatible(Device("EPC2000", "E930", "V3.00"), epack));

            var lite2 = new IniFileAvailableUpgradeData { DeviceType = "EPack2PHLite", DeviceVersion = "V9.00" };
            // An EPack2PHLite package fits type id E1B1 but not E1C1.
            Assert.True(compatibility.IstheDeviceVersionandUPFFileCompatible(Device("EPackLite", "E1B1", "V1.00"), lite2));
            Assert.False(compatibility.IstheDeviceVersionandUPFFileCompatible(Device("EPackLite", "E1C1", "V1.00"), lite2));

            // The major-five check is false when the third argument equals the first, true for
            // 0x0503, and false for the dotted V form.
            Assert.False(compatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive("0x0504", "0x0502", "0x0504"));
            Assert.True(compatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive("0x0504", "0x0502", "0x0503"));
            Assert.False(compatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive("V5.04.071", "V5.02", "V5.04.071"));
            Assert.Equal("EPC2000", compatibility.GetDeviceNameFromDeviceID("0xE930"));
            // Unknown ids give an empty name rather than null.
            Assert.Equal("", compatibility.GetDeviceNameFromDeviceID("0xFFFF"));
        }

        [Fact]
        public void UpgradeOptionsFollowTheIndexFileAndTheDeviceVersion()
        {
            var options = new HandleUpgradeOptions();
            // The firmware version is empty even though firmware is listed among the upgrades.
            var ini = new IniFileAvailableUpgradeData { Upgrades = "boot,firmware,device", BootVersion = "V5.04", FirmwareVersion = "", DeviceVersion = "V4.13" };
            // Against a V5.00 device, the V4.13 device part is a downgrade. Firmware is found but
            // not required because its version is empty, while boot is required.
            UpgradeOptions down = options.UpdateUpgradeOptions(ini, "V5.00");
            Assert.True(down.BootUpgradeRqd);
            Assert.True(down.FirmwareUpgradeFound);
            Assert.False(down.FirmwareUpgradeRqd);
            Assert.True(down.DeviceDowngrade);
            Assert.False(down.DeviceUpgradeRqd);
            // An equal device version V4.13 still marks the device upgrade as required.
            Assert.True(options.UpdateUpgradeOptions(ini, "V4.13").DeviceUpgradeRqd);

            FirmwareUpgradeData item = Device("EPack", "E1A0", "V4.06");
            // A V4.06 row offered V4.13 is labelled as needing the upgrade.
            options.UpdateUIwithUpgradeOptionsData("V4.13", item);
            Assert.Equal("Yes (Upgrade Required)", item.SuggestedUpgrade);
            // Success means the major and minor match with the build ignored; "bad" never matches.
            Assert.True(options.CheckIfTheUpgradeIsSuccessful("v4.13.002", "V4.13"));
            Assert.False(options.CheckIfTheUpgradeIsSuccessful("bad", "V4.13"));
        }

        [Fact]
        public void LogManagerWritesItsLogFile()
        {
            // Returns the path of the log file the trace listener writes to.
            string file = LogManager.CreateTraceListner();
            LogManager.WriteMessage("upgrade of 127.0.0.2 started");
            LogManager.WriteErrorLog("File.cs", "Method", new System.Exception("broken"));
            // Flushes the listener so the text has reached the file before it is read.
            System.Diagnostics.Trace.Flush();
            string text = File.ReadAllText(file);
            Assert.Contains("upgrade of 127.0.0.2 started", text);
            // Error entries name the source file and method in this format.
            Assert.Contains("File File.cs Method Name Method", text);
        }
    }
}
