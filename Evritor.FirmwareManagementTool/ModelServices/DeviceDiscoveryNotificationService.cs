/*
 * Turns zeroconf device announcements into FirmwareUpgradeData rows and works out what an
 * extracted UPF package would do to each row. Each announcement from the two browsed services runs
 * through OnDataChangeDeviceDiscoveryNotificationService, which maps type ID and software version
 * to a display type and plugin family and raises DeviceDiscoveryInfoUpdateEvent. The two
 * Update...UpgradeData methods load the package's ini data into a shared field, then call
 * UpdateSuggestedUpgradeInfo per row to set its target version and suggestion text and report,
 * through ref flags, whether a firmware or boot upgrade is needed. UpdateSuggestedUpgradeInfo
 * reads that field, so it belongs after an extraction.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.ViewModels;
using Evritor.UpgradeUtility;
using JaldeMex.BrandIdentity.Windows;
using System.Linq;
using Microsoft.Win32;
using System.Globalization;
using System.Net.NetworkInformation;

namespace Evritor.FirmwareManagementTool.ModelServices
{
    /// <summary>
    /// Receives the freshly built row and whether it is to be added, updated or removed; each event
    /// carries a new object.
    /// </summary>
    public delegate void UpdateDeviceInfoEventHandler(FirmwareUpgradeData firmwareUpgradeData,ZeroConfigDevDisCoveryStatus status);

    /// <summary>
    /// Whether a device was found, changed or is gone.
    /// </summary>
    public enum ZeroConfigDevDisCoveryStatus
    {
        Add,
        Update,
        Delete
    }

	/// <summary>
	/// Per-instance state: the zeroconf manager that Start and Stop control, and the ini data of
	/// the last extracted package.
	/// </summary>
	public class DeviceDiscoveryNotificationService
	{
		private ZeroConfigManagerLib.ZeroConfigManager zeroConfigManager;
		/// <summary>
		/// DNS-SD service types to browse; StopZeroConfigService passes the same strings, so it
		/// ends exactly the browses that StartZeroConfigService began.
		/// </summary>
		private const string EURODNSSD_ENTRY_MODBUS_SERVICE_STRING = "_modbus._tcp.";
        private const string EURODNSSD_ENTRY_UPGRADE_SERVICE_STRING = "_upgevritor._tcp.";
        private UnPackAndVerifyUpgrades unPackAndVerifyUpgrades;
        /// <summary>
        /// Set by both extraction methods and read by UpdateSuggestedUpgradeInfo in its
        /// compatibility check; it is null until the first extraction and is overwritten by each
        /// later one.
        /// </summary>
        private IniFileAvailableUpgradeData iniFileAvailableUpgradeData;
        private EvritorDeviceUpgradeCompatibility firmwareCompatibility;
        /// <summary>
        /// Invoked without a null check, so a subscriber must be attached before discovery starts
        /// or UnitTest_AddMoreDevice runs.
        /// </summary>
        public event UpdateDeviceInfoEventHandler DeviceDiscoveryInfoUpdateEvent;

        /// <summary>
        /// Builds the helpers and the zeroconf manager but starts no browsing.
        /// </summary>
        public DeviceDiscoveryNotificationService()
        {
            unPackAndVerifyUpgrades = new UnPackAndVerifyUpgrades();
            firmwareCompatibility = new EvritorDeviceUpgradeCompatibility();
            zeroConfigManager = new ZeroConfigManagerLib.ZeroConfigManager();
        }

        /// <summary>
        /// Browses the Modbus and upgrade services; every device they announce comes to
        /// OnDataChangeDeviceDiscoveryNotificationService.
        /// </summary>
        public void StartZeroConfigService()
        {
            // Subscribing before the browses start means no announcement they raise is missed;
            // each call adds the handler again, so calling Start twice without Stop handles every
            // announcement twice.
            zeroConfigManager.ZeroConfigOnDataChange += OnZeroConfigDataChange;
            zeroConfigManager.StartBrowse(EURODNSSD_ENTRY_MODBUS_SERVICE_STRING);
            zeroConfigManager.StartBrowse(EURODNSSD_ENTRY_UPGRADE_SERVICE_STRING);
        }

        public void StopZeroConfigService()
        {
            zeroConfigManager.StopBrowse(EURODNSSD_ENTRY_MODBUS_SERVICE_STRING);
            zeroConfigManager.StopBrowse(EURODNSSD_ENTRY_UPGRADE_SERVICE_STRING);
            zeroConfigManager.ZeroConfigOnDataChange -= OnZeroConfigDataChange;
        }

        /// <summary>
        /// The event carries no password flag or Modbus address: they are given as the network
        /// scan gives them (set, and unit 255).
        /// </summary>
        private void OnZeroConfigDataChange(string Hostname, string Description, string IPaddress, string ServiceName, string Port, string Status, string VendorId, string TypeID, string Slno, string HWver, string SWver)
        {
            // Arguments go in the target's parameter order, which is the reverse of this
            // handler's, with the two fixed values in front.
            OnDataChangeDeviceDiscoveryNotificationService("1", "255", SWver, HWver, Slno, TypeID, VendorId, Status, Port, ServiceName, IPaddress, Description, Hostname);
        }


	    /// <summary>
	    /// status must be exactly "add", "update" or "delete" (case-sensitive); any other value, or
	    /// a null typeid or service, raises no event.
	    /// </summary>
	    public void OnDataChangeDeviceDiscoveryNotificationService(string pwset, string MODBUSAddress, string swver, string hwver, string slno,  string typeid, string vendorId, string status, string Port, string service, string Ipv4, string description, string host)
		{

			// Any exception in this block, whether from parsing or from a subscriber, is caught
			// below and discarded, so the announcement simply produces no event.
			try
			{
                // Two values are derived from typeid. deviceTypeFormatted is the display type and
                // keeps the phase variant; pluginFamily is the plugin family. The if blocks are
                // independent, so when typeid contains several codes, the last matching block
                // wins.
                string deviceTypeFormatted = "";
 		        string versionToStore = swver;
                string deviceDescription = description;
                bool isTheDeviceaddedbyNetworkScanning = false;
                string pluginFamily = string.Empty;

                // For example, a typeid containing "E1C1" matches nothing in this chain and then
                // sets "EPackLite3PH" in the next one.
                if (typeid.Contains("E1A0"))
                {
                    deviceTypeFormatted = "EPack";
                }
                else if (typeid.Contains("E1B0"))
                {
                    deviceTypeFormatted = "EPack2PH";
                }
                else if (typeid.Contains("E1C0"))
                {
                    deviceTypeFormatted = "EPack3PH";
                }

                if (typeid.Contains("E1A1"))
                {
                    deviceTypeFormatted = "EPackLite";
                }
                else if (typeid.Contains("E1B1"))
                {
                    deviceTypeFormatted = "EPackLite2PH";
                }
                else if (typeid.Contains("E1C1"))
                {
                    deviceTypeFormatted = "EPackLite3PH";
                }

                if (typeid.Contains("E930"))
                {
                    deviceTypeFormatted = "EPC2000";
                }

                // Mini8 depends on the low 12 bits of swver read as hex: "1502" gives 0x1502 &
                // 0xFFF = 0x502, at least 0x500, so the type is set; "0430" gives 0x430 and leaves
                // it unchanged.
                if (typeid.Contains("E800"))
                {
                    
                   
                    // An empty or non-hex swver throws FormatException, which is caught right here
                    // and leaves the display type as it was, so the remaining checks still run.
                    try
                    {
                        int swversion = int.Parse(swver, System.Globalization.NumberStyles.HexNumber);
                        if ((swversion&0xFFF)>= 0x500)
                        {
                            deviceTypeFormatted = "Mini8";
                        }
                    }
                    catch (FormatException)
                    {
                        
                    }                   
                }

                


                // Same check with a threshold of 0x400: "1401" gives 0x401 and sets "3500", while
                // "03FF" gives 0x3FF and does not.
                if (typeid.Contains("E440") || typeid.Contains("E480"))
                {

                   
                    try
                    {
                        int swversion = int.Parse(swver, System.Globalization.NumberStyles.HexNumber);
                        if ((swversion & 0xFFF) >= (0x400 ))
                        {
                            deviceTypeFormatted = "3500";
                        }
                    }
                    catch (FormatException)
                    {
                        
                    }
                }

                if (service.Contains("NetworkScanning"))
                {
                    isTheDeviceaddedbyNetworkScanning = true;
                }

                // These blocks must mirror the display-type blocks above. A family recognised
                // there but not here leaves pluginFamily empty, and the device is then ignored.
                if (typeid.Contains("E1A0") || typeid.Contains("E1B0") || typeid.Contains("E1C0"))
                {
                    pluginFamily = "EPack";
                }
                if (typeid.Contains("E1A1") || typeid.Contains("E1B1") || typeid.Contains("E1C1"))
                {
                    pluginFamily = "EPackLite";
                }
                if (typeid.Contains("E930"))
                {
                    pluginFamily = "EPC2000";
                }
                // Uses the same thresholds as the display-type checks above: an E800 device whose
                // version is below 0x500 in its low 12 bits, or is not hex, keeps an empty family.
                if (typeid.Contains("E800"))
                {
                   
                    
                    try
                    {
                        int swversion = int.Parse(swver, System.Globalization.NumberStyles.HexNumber);
                        if ((swversion & 0xFFF) >= 0x500)
                        {
                            pluginFamily = "Mini8";
                        }
                    }
                    catch (FormatException)
                    {
                        
                    }
                }
                // Likewise, an E440 or E480 device below 0x400, or with a non-hex version, keeps
                // an empty family.
                if (typeid.Contains("E440") || typeid.Contains("E480"))
                {

                   
                    try
                    {
                        int swversion = int.Parse(swver, System.Globalization.NumberStyles.HexNumber);
                        if ((swversion & 0xFFF) >= (0x400))
                        {
                            pluginFamily = "3500";
                        }
                    }
                    catch (FormatException)
                    {
                        
                    }
                }


                // An empty swver is stored as is; otherwise the helper's formatted form of it is
                // stored for display.
                if (swver != "")
                {
                   if(unPackAndVerifyUpgrades!=null)
                    versionToStore =  unPackAndVerifyUpgrades.GetFormattedMajorMinorVersion(swver);
                }

                if (deviceDescription != "")
                {
                    // Doubling each underscore, e.g. "Zone_1" becomes "Zone__1", keeps it visible
                    // where WPF reads a single underscore as an access-key marker; an empty
                    // description is left as is.
                    deviceDescription = deviceDescription.Replace("_", "__");
                }

                
           
				// An empty pluginFamily means the device family was not recognised, so the device is never
				// added, updated or removed in the collection.
				if (pluginFamily != string.Empty)
				{
					// Only these three exact status strings act, and each builds its own row.
					if (status == "add")
					{
						FirmwareUpgradeData firmwareUpgradeData = new FirmwareUpgradeData();
                        firmwareUpgradeData.DeviceTypeID = typeid;                        
						firmwareUpgradeData.DeviceTypeForUpgradePlugin = pluginFamily;
                        // The row starts with its family's clone option. Both this value and
                        // the scan flag are set before UpdateCloneConfigOptionsCombobox is called.
                        firmwareUpgradeData.ConfigOptions = firmwareUpgradeData.DefaultConfigOptions();
                        firmwareUpgradeData.IsTheDeviceAddedbyNetworkScanning = isTheDeviceaddedbyNetworkScanning;
                        firmwareUpgradeData.UpdateCloneConfigOptionsCombobox();
                        firmwareUpgradeData.BonjourService = service;
                        // FWNumeric is swver parsed as hex, e.g. "0601" gives 0x601; an empty or
                        // non-hex swver throws here and the outer catch drops the Add, even though
                        // the type checks above tolerated it.
                        firmwareUpgradeData.DeviceInfo = new DeviceInfo
                        {
                            FW = versionToStore,                            
                            FWNumeric = int.Parse(swver,System.Globalization.NumberStyles.HexNumber),
                            IP = Ipv4,
                            SerialNumber = slno,
                            Type = deviceTypeFormatted,
                            HostName = host,
                            Description = deviceDescription,
                            HW = hwver,
                            IP_Port = Port,
                            VendorId = vendorId,
                            SlaveId = MODBUSAddress,
                            PWSet  = pwset       
                        };

                        firmwareUpgradeData.DeviceInfo.UpdateDeviceTypeAndVersion();

                        // Raised synchronously, so every subscriber has finished with the row
                        // before this method returns.
                        DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData, ZeroConfigDevDisCoveryStatus.Add);
					}
					// Builds the same row as for "add", including the hex parse of swver, and
					// differs only in raising Update.
					if (status == "update")
					{
						FirmwareUpgradeData firmwareUpgradeData = new FirmwareUpgradeData();
                        firmwareUpgradeData.DeviceTypeID = typeid;
						firmwareUpgradeData.DeviceTypeForUpgradePlugin = pluginFamily;

                        firmwareUpgradeData.ConfigOptions = firmwareUpgradeData.DefaultConfigOptions();
                        firmwareUpgradeData.IsTheDeviceAddedbyNetworkScanning = isTheDeviceaddedbyNetworkScanning;
                        firmwareUpgradeData.UpdateCloneConfigOptionsCombobox();
                        firmwareUpgradeData.BonjourService = service;
                        firmwareUpgradeData.DeviceInfo = new DeviceInfo
                        {
                            FW = versionToStore,
                            FWNumeric = int.Parse(swver, System.Globalization.NumberStyles.HexNumber),
                            IP = Ipv4,
                            SerialNumber = slno,
                            Type = deviceTypeFormatted,
                            HostName = host,
                            Description = deviceDescription,
                            HW = hwver,
                            IP_Port = Port,
                            VendorId = vendorId,
                            SlaveId = MODBUSAddress,
                            PWSet = pwset
                        };
                        firmwareUpgradeData.DeviceInfo.UpdateDeviceTypeAndVersion();

                        DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData, ZeroConfigDevDisCoveryStatus.Update);
					}
					// The Delete row leaves FWNumeric unset, so unlike add and update it does not
					// need a hex swver.
					if (status == "delete")
					{
                        FirmwareUpgradeData firmwareUpgradeData = new FirmwareUpgradeData();
                        firmwareUpgradeData.DeviceTypeID = typeid;
                        firmwareUpgradeData.DeviceTypeForUpgradePlugin = pluginFamily;

                        firmwareUpgradeData.ConfigOptions = firmwareUpgradeData.DefaultConfigOptions();
                        firmwareUpgradeData.IsTheDeviceAddedbyNetworkScanning = isTheDeviceaddedbyNetworkScanning;
                        firmwareUpgradeData.UpdateCloneConfigOptionsCombobox();
                        firmwareUpgradeData.BonjourService = service;
                        firmwareUpgradeData.DeviceInfo = new DeviceInfo
                        {
                            FW = versionToStore,                            
                            IP = Ipv4,
                            SerialNumber = slno,
                            Type = deviceTypeFormatted,
                            HostName = host,
                            Description = deviceDescription,
                            HW = hwver,
                            IP_Port = Port,
                            VendorId = vendorId,
                            SlaveId = MODBUSAddress,
                            PWSet = pwset
                        };
                        firmwareUpgradeData.DeviceInfo.UpdateDeviceTypeAndVersion();

                        DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData, ZeroConfigDevDisCoveryStatus.Delete);
					}
				}
			
		  }
			catch (Exception)
			{
			}
		}     

        /// <summary>
        /// This Function is to update the upgrade data collection for all zeroconf(Service found/Updated/Removed) event and user clicks Console UPF Browser. Here we decide whether we need FW or Boot UPF
        /// </summary>
        public void UpdateFirmwareUpgradeDataCollection(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, string upfExtractPath, 
            ref bool bWillRequireFirmwareUpgrade, ref bool bWillRequireBootUpgrade)
        {
            // Failures anywhere below, such as a missing or unreadable package, are caught at the
            // end and discarded, leaving the ref flags as they were at that point.
            try
            {


                // Both helpers are created in the constructor; if either is missing, the method
                // logs and returns before touching the flags or the rows.
                if (unPackAndVerifyUpgrades == null)
                {
                    LogManager.ActionLog("Could not instantiate UnPackAndVerifyUpgrades to Unpack UPF file ");
                    return;
                }

                if (firmwareCompatibility == null)
                {
                    LogManager.ActionLog("Could not instantiate EvritorDeviceUpgradeCompatibility to verify UPF file ");
                    return;
                }

                // Overwrites the shared ini field that every UpdateSuggestedUpgradeInfo call in
                // the loop below reads; the package version is then taken both as display text and
                // as an int for the row's hex value.
                iniFileAvailableUpgradeData = unPackAndVerifyUpgrades.ExtractIniFileUpgradeData(upfExtractPath);
                string VersionToUpgrade = unPackAndVerifyUpgrades.GetFormattedMajorMinorVersion(iniFileAvailableUpgradeData.DeviceVersion);
                int VersionToUpgradeHex = unPackAndVerifyUpgrades.GetHexMajorMinorVersion(iniFileAvailableUpgradeData.DeviceVersion);

                // The dialog does not stop the method: the loop still runs, and for a boot package
                // each row gets the "select Firmware UPF" text with both flags false.
                if (unPackAndVerifyUpgrades.IsVersionABootUpgradeFile(VersionToUpgrade))
                {
                    LogManager.ActionLog("Boot upgrade UPF file selected - not allowed");
                    JaldeMex.BrandIdentity.Windows.MessageDialog.Show("Evritor Firmware Manangement Tool", "Firmware Upgrade", "It appears a Boot Upgrade UPF file has been selected\n\nBoot Upgrade UPF files typically have the form \"V0.61.upf\" or \"V061.upf\" (major version number of 0), while standard Firmware Upgrade files have the form \"V6.01.upf\" or \"V601.upf\".\n\nPlease select a valid Firmware Upgrade UPF file and try again");
                }

                // Reset only after the extraction succeeded, so the results describe this package
                // and this collection alone.
                bWillRequireFirmwareUpgrade = false;
                bWillRequireBootUpgrade = false;

                // The overall flags are the OR of the per-row flags: with three rows where only
                // one is compatible, bWillRequireFirmwareUpgrade ends true. An empty collection
                // leaves both false.
                foreach (FirmwareUpgradeData sitem in firmwareupgradedata)
                {
                    // The callee sets the firmware flag only for a compatible device, so only such
                    // a device is counted.
                    bool bWillRequireUpgrade = false;
                    bool bWillRequireUpgradeFromBootloader = false;

                    UpdateSuggestedUpgradeInfo(sitem, VersionToUpgrade, VersionToUpgradeHex, 
                        ref bWillRequireUpgrade, ref bWillRequireUpgradeFromBootloader);

                    if (bWillRequireUpgrade)
                    {
                        bWillRequireFirmwareUpgrade = true;
                    }

                    if(bWillRequireUpgradeFromBootloader)
                    {
                        bWillRequireBootUpgrade = true;
                    }

                }

            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// This Function is to update the upgrade data collection for the device with service event. 
        /// Use this function for service found/evritor upgrade event 
        /// Here we decide whether we need FW or Boot UPF
        /// </summary>
        internal void UpdateFirmwareUpgradeDataWithSuggestedUpgradeInfo(FirmwareUpgradeData item, string _upfExtractPath, 
            ref bool bWillRequireFirmwareUpgrade, ref bool bWillRequireBootUpgrade)
        {
            // Same guards and extraction as UpdateFirmwareUpgradeDataCollection, but for a single
            // row and without the boot-package dialog.
            try
            {


                if (unPackAndVerifyUpgrades == null)
                {
                    LogManager.ActionLog("Could not instantiate UnPackAndVerifyUpgrades to Unpack UPF file ");
                    return;
                }

                if (firmwareCompatibility == null)
                {
                    LogManager.ActionLog("Could not instantiate EvritorDeviceUpgradeCompatibility to verify UPF file ");
                    return;
                }

                iniFileAvailableUpgradeData = unPackAndVerifyUpgrades.ExtractIniFileUpgradeData(_upfExtractPath);
                string VersionToUpgrade= unPackAndVerifyUpgrades.GetFormattedMajorMinorVersion(iniFileAvailableUpgradeData.DeviceVersion);
                int VersionToUpgradeHex = unPackAndVerifyUpgrades.GetHexMajorMinorVersion(iniFileAvailableUpgradeData.DeviceVersion);

                bool bWillRequireUpgrade = false;
                bool bWillRequireUpgradeFromBootloader = false;
                UpdateSuggestedUpgradeInfo(item, VersionToUpgrade, VersionToUpgradeHex,
                    ref bWillRequireUpgrade, ref bWillRequireUpgradeFromBootloader);

                // The ref flags are only ever set to true here, never cleared, so a caller can
                // gather results over several rows by passing the same variables each time.
                if(bWillRequireUpgrade)
                {
                    bWillRequireFirmwareUpgrade = true;
                }

                if(bWillRequireUpgradeFromBootloader)
                {
                    bWillRequireBootUpgrade = true;
                }

            }
            catch (Exception)
            {
            }

        }




        /// <summary>
        /// Fills the row's target version and suggestion text in three stages: the direction of the
        /// change, the compatibility verdict, and an override for devices in upgrade mode; each
        /// stage may overwrite the text of the one before. An extraction must come first so that
        /// the shared ini data matches devVersion.
        /// </summary>
        public void UpdateSuggestedUpgradeInfo(FirmwareUpgradeData item, string devVersion, int hexDevVersion,
            ref bool bWillRequireFirmwareUpgrade, ref bool bWillRequireBootUpgrade)
        {
            // Any exception is caught at the end and discarded, leaving the row and flags with
            // whatever was written up to that point; VersionToUpgrade and VersionToUpgradeHex are
            // written before anything else.
            try
            {
                item.VersionToUpgrade = devVersion;
                item.VersionToUpgradeHex = hexDevVersion;

                // A boot package stops here with both flags false and no compatibility check.
                if (unPackAndVerifyUpgrades.IsVersionABootUpgradeFile(devVersion))
                {
                    item.SuggestedUpgrade = "Please select Firmware UPF Upgrade File";
                    bWillRequireFirmwareUpgrade = false;
                    bWillRequireBootUpgrade = false;
                }
                else
                {

                    // Compares the row's stored display version with the package version.
                    SuggestedUpgrade iniDeviceStatus = unPackAndVerifyUpgrades.CheckIfItIsUpgrade(item.DeviceInfo.FW, devVersion);
                    if (iniDeviceStatus == SuggestedUpgrade.Upgrade)
                    {
                        item.SuggestedUpgrade = "Yes (Upgrade Required)";
                    }
                    if (iniDeviceStatus == SuggestedUpgrade.Downgrade)
                    {
                        item.SuggestedUpgrade = "No (Downgrade)";
                    }
                    if (iniDeviceStatus == SuggestedUpgrade.None)
                    {
                        item.SuggestedUpgrade = "No (Same Version)";
                    }


                    // True only when the row already has suggestion text, has a Bonjour service
                    // and reports firmware upgrade mode; the value is passed to the compatibility
                    // check below.
                    bool isTheDeviceAddedFromNetworkScanning = false;

                    if (!string.IsNullOrEmpty(item.SuggestedUpgrade) && !string.IsNullOrEmpty(item.BonjourService) && item.IsInFirmwareUpgradeMode() )
                    {
                        isTheDeviceAddedFromNetworkScanning = true;
                    }

                   
                    if (firmwareCompatibility != null)
                    {
                        string compatibilityErrorMsg = "";

                        // Cleared before the call because the check may set it through ref; on
                        // success the firmware flag is set as well, and on failure it is left as
                        // the caller passed it.
                        bWillRequireBootUpgrade = false;
                        if (firmwareCompatibility.IstheDeviceVersionandUPFFileCompatible(item, iniFileAvailableUpgradeData, false,
                            isTheDeviceAddedFromNetworkScanning, ref compatibilityErrorMsg, ref bWillRequireBootUpgrade))
                        {
                            bWillRequireFirmwareUpgrade = true;
                        }
                        else
                        {
                            // On failure the suggestion becomes the check's message, and the
                            // target version either gets a star appended when a boot upgrade is
                            // needed (e.g. "6.01" becomes "6.01*") or is replaced by "----".
                            item.SuggestedUpgrade = compatibilityErrorMsg;

                            if(bWillRequireBootUpgrade)
                            {
                                item.VersionToUpgrade += "*";
                            }
                            else
                            {
                                item.VersionToUpgrade = "----";
                            }
                        }
                    }

                    // suggested upgrade should be changed as we encode upgrade mode when the device is in upgrade mode
                    if (!string.IsNullOrEmpty(item.SuggestedUpgrade) && !string.IsNullOrEmpty(item.BonjourService) && item.SuggestedUpgrade != "Incompatible device type" && item.IsInFirmwareUpgradeMode())
                    {
                        // FWNumeric holds swver parsed as hex, and an empty upper byte means boot
                        // mode: 0x0061 & 0xFF00 = 0 gives the boot message, while 0x0601 & 0xFF00
                        // = 0x0600 gives the firmware message. Either one overwrites the earlier
                        // text, except "Incompatible device type".
                        if ((item.DeviceInfo.FWNumeric & 0xFF00) == 0)
                        {
                            item.SuggestedUpgrade = "Device in Boot Upgrade mode.  *Boot Upgrade Required";
                        }
                        else
                        {
                            item.SuggestedUpgrade = "Device in firmware Upgrade mode.  Upgrade Required";
                        }

                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the default value of the iTools install-history key under HKLM and accepts version
        /// 9.87 or newer.
        /// </summary>
        public bool CheckIfiToolsIsInstalled()
        {
            int supportediToolsVersionMajor = 9;
            int supportediToolsVersionMinor = 87;

            try
            {
                // OpenSubKey returns null when the key is absent, so GetValue then throws and the
                // catch reports false; using var disposes the key when the method ends.
                using var iToolsKey = Registry.LocalMachine.OpenSubKey("Software\\Evritor\\Install History\\iTools", false);
                string regKeyValue = iToolsKey.GetValue(null).ToString();

                // The value needs at least two dot-separated numeric parts; "9" alone fails at
                // version[1] and yields false.
                string[] version = regKeyValue.Split('.');

                // The parts are compared as integers, not decimals: "9.9" has minor 9, below 87,
                // so it gives false; "10.2" is true by its major; "9.87.1" is true because only
                // the first two parts are read.
                int majorVersion = int.Parse(version[0]);
                int minorVersion = int.Parse(version[1]);

                //compare the version against 9.87
                if(majorVersion > supportediToolsVersionMajor)
                {
                    return true;
                }
                else if(majorVersion == supportediToolsVersionMajor && minorVersion >= supportediToolsVersionMinor )
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }

        //test helper to add more devices
        public void UnitTest_AddMoreDevice()
        {
            // Adds twelve fixed rows directly through the event and skips type detection; only
            // DeviceInfo is set, so the plugin family and the other row fields keep whatever
            // FirmwareUpgradeData's constructor leaves.
            FirmwareUpgradeData firmwareUpgradeData = new FirmwareUpgradeData();
            firmwareUpgradeData.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.1",
                SerialNumber = "1234",
                Type = "epack",
                HostName = "EPack1Ph",
                Description = "EPack1"
            };
            // Not wrapped in try/catch, so a missing subscriber or a throwing handler stops the
            // sequence, and the rows raised so far have already been delivered.
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData1 = new FirmwareUpgradeData();
            firmwareUpgradeData1.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.2",
                SerialNumber = "4321",
                Type = "EPack2Ph",
                HostName = "EPack2Ph",
                Description = "EPack2"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData1, ZeroConfigDevDisCoveryStatus.Add);


            FirmwareUpgradeData firmwareUpgradeData2 = new FirmwareUpgradeData();
            firmwareUpgradeData2.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.3",
                SerialNumber = "1243",
                Type = "EPack3Ph",
                HostName = "EPack3Ph",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData2, ZeroConfigDevDisCoveryStatus.Add);



            FirmwareUpgradeData firmwareUpgradeData3 = new FirmwareUpgradeData();
            firmwareUpgradeData3.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.4",
                SerialNumber = "4533",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_1",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData3, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData4 = new FirmwareUpgradeData();
            firmwareUpgradeData4.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.5",
                SerialNumber = "ABCD",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_2",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData4, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData5 = new FirmwareUpgradeData();
            firmwareUpgradeData5.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.6",
                SerialNumber = "ADED",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_3",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData5, ZeroConfigDevDisCoveryStatus.Add);


            FirmwareUpgradeData firmwareUpgradeData6 = new FirmwareUpgradeData();
            firmwareUpgradeData6.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.7",
                SerialNumber = "CDEE",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_4",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData6, ZeroConfigDevDisCoveryStatus.Add); 

            FirmwareUpgradeData firmwareUpgradeData7 = new FirmwareUpgradeData();
            firmwareUpgradeData7.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.8",
                SerialNumber = "1254",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_5",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData7, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData8 = new FirmwareUpgradeData();
            firmwareUpgradeData8.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.9",
                SerialNumber = "5431",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_6",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData8, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData9 = new FirmwareUpgradeData();
            firmwareUpgradeData9.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.10",
                SerialNumber = "9891",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_7",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData9, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData10 = new FirmwareUpgradeData();
            firmwareUpgradeData10.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.11",
                SerialNumber = "7846",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_8",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData10, ZeroConfigDevDisCoveryStatus.Add);

            FirmwareUpgradeData firmwareUpgradeData11 = new FirmwareUpgradeData();
            firmwareUpgradeData11.DeviceInfo = new DeviceInfo()
            {
                FW = "E330",
                IP = "192.168.1.12",
                SerialNumber = "5656",
                Type = "EPack3Ph",
                HostName = "EPack3Ph_9",
                Description = "EPack3"
            };
            DeviceDiscoveryInfoUpdateEvent.Invoke(firmwareUpgradeData11, ZeroConfigDevDisCoveryStatus.Add);

        }
	}
}
