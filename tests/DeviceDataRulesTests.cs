/*
 * Checks the rules CommonServices keeps about device data, with no network involved: how version
 * strings become hex numbers, which versions mark boot packages, when a package fits a device and
 * which message says why not, which configuration options a row offers by family, and which
 * network warnings an address or hardware field raises. Rows come from Row, so only the family,
 * type, type id and firmware differ between cases.
 */
using Evritor.CommonServices;
using Xunit;

namespace Evritor.Tests
{
    public class DeviceDataRulesTests
    {
        /// <summary>
        /// Builds a grid row for one device. fwNumeric defaults to 0x413, the numeric form of V4.13
        /// that DiscoveryTests shows the discovery service building. The loopback IP keeps the
        /// link-local warning out of these checks.
        /// </summary>
        private static FirmwareUpgradeData Row(string family, string type, string typeId, string fw, int fwNumeric = 0x413)
        {
            return new FirmwareUpgradeData { DeviceTypeForUpgradePlugin = family, DeviceTypeID = typeId, DeviceInfo = new DeviceInfo { Type = type, FW = fw, FWNumeric = fwNumeric, IP = "127.0.0.2" } };
        }

        [Fact]
        public void HexVersionsBootPackagesAndBootLoaderMode()
        {
            var unpack = new UnPackAndVerifyUpgrades();
            // With or without the dot the result is the same: major 6 goes to the high byte and
            // minor 01 to the low byte, giving 0x601.
            Assert.Equal(0x601, unpack.GetHexMajorMinorVersion("V6.01"));
            Assert.Equal(0x601, unpack.GetHexMajorMinorVersion("V601"));
            // A major version of 0, as in V0.61, marks a boot upgrade file, and an empty string
            // does not.
            Assert.True(unpack.IsVersionABootUpgradeFile("V0.61"));
            Assert.False(unpack.IsVersionABootUpgradeFile("V6.01"));
            Assert.False(unpack.IsVersionABootUpgradeFile(""));
            // The numeric field follows the same rule: 0x0061 has a zero high byte, so the device
            // counts as running its boot upgrade firmware, while 0x0601 does not.
            Assert.True(new DeviceInfo { FWNumeric = 0x0061 }.isDeviceFirmwareInBootUpgrade);
            Assert.False(new DeviceInfo { FWNumeric = 0x0601 }.isDeviceFirmwareInBootUpgrade);
            // PWSet is a string flag: "1" reads as set and "0" as not set.
            Assert.True(new DeviceInfo { PWSet = "1" }.bPWSet);
            Assert.False(new DeviceInfo { PWSet = "0" }.bPWSet);
            // Upgrade mode is judged only by the Bonjour service type the row was found under.
            Assert.True(new FirmwareUpgradeData { BonjourService = "_upgevritor._tcp." }.IsInFirmwareUpgradeMode());
            Assert.False(new FirmwareUpgradeData { BonjourService = "_modbus._tcp." }.IsInFirmwareUpgradeMode());
        }

        [Fact]
        public void CompatibilitySaysWhyAPackageDoesNotFit()
        {
            var compatibility = new EvritorDeviceUpgradeCompatibility();
            // One EPack package at V6.01 is used for every check below. message and bootFirst are
            // ref outputs shared across the calls, so each assertion reads what the call just
            // before it left.
            var ini = new IniFileAvailableUpgradeData { DeviceType = "EPack", DeviceVersion = "V6.01" };
            string message = "";
            bool bootFirst = false;

            Assert.True(compatibility.IsEPackTypeProductFamily(Row("EPack", "EPack", "E1A0", "V6.00")));
            Assert.True(compatibility.IsEPackLiteTypeProductFamily(Row("EPackLite", "EPackLite", "E1A1", "V1.00")));
            Assert.False(compatibility.IsEPackTypeProductFamily(Row("EPC2000", "EPC2000", "E930", "V1.00")));

            // A V6.00 device taking the V6.01 package fits and needs no boot upgrade first.
            Assert.True(compatibility.IstheDeviceVersionandUPFFileCompatible(Row("EPack", "EPack", "E1A0", "V6.00"), ini, false, false, ref message, ref bootFirst));
            Assert.False(bootFirst);

            // A device of another family is refused, and the message names the device type as the
            // reason.
            Assert.False(compatibility.IstheDeviceVersionandUPFFileCompatible(Row("EPC2000", "EPC2000", "E930", "V6.00"), ini, false, false, ref message, ref bootFirst));
            Assert.Equal("Incompatible device type", message);

            // A V5.04 device is refused with a boot upgrade required first, and the message starts
            // with that reason.
            Assert.False(compatibility.IstheDeviceVersionandUPFFileCompatible(Row("EPack", "EPack", "E1A0", "V5.04"), ini, false, false, ref message, ref bootFirst));
            Assert.True(bootFirst);
            Assert.StartsWith("Boot upgrade required", message);

            // A V7.00 device is newer than the package, so the call refuses it as a downgrade and
            // does not ask for a boot upgrade.
            Assert.False(compatibility.IstheDeviceVersionandUPFFileCompatible(Row("EPack", "EPack", "E1A0", "V7.00"), ini, false, false, ref message, ref bootFirst));
            Assert.False(bootFirst);
            Assert.StartsWith("Downgrade", message);

            // A device already in boot firmware (0x0061), with the fourth argument true, is
            // accepted and still reports that the boot upgrade comes first.
            Assert.True(compatibility.IstheDeviceVersionandUPFFileCompatible(Row("EPack", "EPack", "E1A0", "V0.61", 0x0061), ini, false, true, ref message, ref bootFirst));
            Assert.True(bootFirst);
        }

        [Fact]
        public void CloneOnlyLoadIsOfferedToTheFamiliesThatKeepAClone()
        {
            // EPack keeps a clone, so offering the clone-only load switches the row to
            // UploadNewConfig. It also locks the options combobox and enables the clone browse
            // button.
            FirmwareUpgradeData epack = Row("EPack", "EPack", "E1A0", "V6.00");
            Assert.True(epack.EnablePerformLoadNewCloneFileOnlyOption());
            Assert.Equal(ConfigOptions.UploadNewConfig, epack.ConfigOptions);
            Assert.False(epack.EnableDisableConfigOptionsCombobox);
            Assert.True(epack.EnableDisableGridRowDetailsCloneFileBrowseButton);
            // Withdrawing the option returns the row to RestoreConfig and reverses both controls.
            epack.DisablePerformLoadNewCloneFileOnlyOption(true);
            Assert.Equal(ConfigOptions.RestoreConfig, epack.ConfigOptions);
            Assert.True(epack.EnableDisableConfigOptionsCombobox);
            Assert.False(epack.EnableDisableGridRowDetailsCloneFileBrowseButton);

            // EPackLite is not offered the option, and its ConfIN choice is left as it was.
            FirmwareUpgradeData lite = Row("EPackLite", "EPackLite", "E1A1", "V1.00");
            lite.ConfigOptions = ConfigOptions.ConfIN;
            Assert.False(lite.EnablePerformLoadNewCloneFileOnlyOption());
            Assert.Equal(ConfigOptions.ConfIN, lite.ConfigOptions);

            // ConfIN is not a valid choice for EPack, so the check falls back to RestoreConfig.
            epack.ConfigOptions = ConfigOptions.ConfIN;
            epack.CheckCloneCloneOptionIsValid();
            Assert.Equal(ConfigOptions.RestoreConfig, epack.ConfigOptions);

            // Starting an upgrade locks the row's controls, and ending it enables them again.
            epack.DisableAllBeforeStartingUpgradeOperation();
            Assert.True(epack.DisableChangesWhilePerformingUpgrade);
            Assert.False(epack.EnableDisableConfigOptionsCombobox);
            epack.ReenableAllAfterEndOfUpgradeOperation();
            Assert.True(epack.EnableDisableConfigOptionsCombobox);
        }

        [Fact]
        public void NetworkWarningsFollowTheDeviceNetwork()
        {
            Assert.True(new DeviceInfo { IP = "169.254.10.2" }.DoesDeviceRequireDHCPLinkLocalNetworkWarning());
            Assert.False(new DeviceInfo { IP = "127.0.0.2" }.DoesDeviceRequireDHCPLinkLocalNetworkWarning());
            // HW "PROFINET" alone raises the PROFINET warning. The temporary DCP address is
            // reported only when the description says so.
            var profinet = new DeviceInfo { IP = "127.0.0.2", HW = "PROFINET" };
            Assert.True(profinet.DoesDeviceRequirePROFINETNetworkWarning());
            Assert.False(profinet.IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress());
            Assert.True(new DeviceInfo { HW = "PROFINET", Description = "DCP temporary address" }.IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress());
            Assert.False(new DeviceInfo { HW = "1", Description = "Line 1" }.DoesDeviceRequirePROFINETNetworkWarning());
        }
    }
}
