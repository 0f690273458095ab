/*
 * A plain holder for one package's index.ini values. ExtractIniFileUpgradeData fills each property
 * from its section and key, and the checks read them as strings.
 */
namespace Evritor.CommonServices
{
    public class IniFileAvailableUpgradeData
    {
        //Information
        public string DeviceType { get; set; }
        public string AvailableVersion { get; set; }
        public string ChangeLog { get; set; }
        /// <summary>
        /// Tested by substring for "boot", "device" and "firmware".
        /// </summary>
        public string Upgrades { get; set; }
        public string IDMname { get; set; }

        //Boot upgrade fields
        public string BootVersion { get; set; }
        public string BootFile { get; set; }


        //Firmware upgrade fields
        public string FirmwareVersion { get; set; }
        public string FirmwareFile { get; set; }

        //Device Upgrade fields
        public string DeviceVersion { get; set; }
        public string DeviceFile { get; set; }

    }

}
