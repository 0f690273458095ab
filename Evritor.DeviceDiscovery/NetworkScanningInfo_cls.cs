using Evritor.UpgradeUtility;
namespace Evritor.DeviceDiscovery
{
    /// <summary>
    /// Return Device Scan Ping Mechanism's progress status
    /// </summary>
    public class ScanPingInfoUpdate
    {
        //Properties to be used while Scanning the   progress status
        public string ProgressInfo { get; set; }
        /// <summary>
        /// Percentage of the address range pinged, 0 to 100.
        /// </summary>
        public int ProgressValue { get; set; }
        public string ScanStatus { get; set; }
        public int NoofDevicesFound { get; set; }
    }

    /// <summary>
    /// Return Device Scan Modbus Mechanism's progress status.
    /// </summary>
    public class ScanModbusInfoUpdate
    {
        //Properties to be used while Scanning the   progress status
        public string ProgressInfo { get; set; }
        public string ScanStatus { get; set; }
        public int NoofModbusDevicesFound { get; set; }
        public int ProgressValue { get; set; }
    }
    /// <summary>
    ///  Used to get the Evritor devices found from the Modbus Mechanism using  HTTP from a device.
    /// </summary>
    public class ScanEvritorDeviceInfoUpdate
    {
        //Properties to be used while Scanning the   progress status
        public string ProgressInfo { get; set; }
        public string ScanStatus { get; set; }
        public int NoofEvritorDevicesFound { get; set; }
        /// <summary>
        /// NetworkScanning reuses one instance for every event, so this holds the last device found
        /// until the next one replaces it or a new scan clears it.
        /// </summary>
        public DeviceStatus deviceStatus { get; set; }
        public int ProgressValue { get; set; }
        public string HostName { get; set; }
        /// <summary>
        /// Set only by NetworkScanning; PeformEvritorDeviceNetworkScan leaves it null.
        /// </summary>
        public string ipaddress;
    }
}
