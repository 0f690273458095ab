/*
 * Data classes that HTTPservice.GetDeviceStatus fills by deserializing a device's JSON status
 * reply with Newtonsoft.Json. DeviceStatus nests one Status and one Version object, and any
 * property whose key is missing from the JSON stays null.
 */
using Evritor.UpgradeUtility;
namespace Evritor.DeviceDiscovery
{
    public class DeviceStatus
    {
        public Status status { get; set; }
        public Version version { get; set; }
        public DeviceStatus()
        {

        }
    }
    public class Status
    {
        public string mode { get; set; }
        public string sn { get; set; }
        public string vendorID { get; set; }
        public string deviceID { get; set; }
        public Status()
        {

        }
    }
    public class Version
    {
        public string boot { get; set; }
        public string firmware { get; set; }
        public string device { get; set; }
        public string HWversion { get; set; }
        public string SWversion { get; set; }
        public Version()
        {

        }
    }
}
