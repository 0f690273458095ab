/*
 * Describes one XML document of scanned devices. The root DeviceInformationList element holds a
 * list of devices plus general and summary sections. Every value is a plain string field or
 * property that XmlSerializer reads and writes by name. Devices are added in order through
 * AddDevice.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evritor.FirmwareManagementTool.Model
{
    [XmlRoot("DeviceInformationList")]
    public class DeviceInformationList
    {
        /// <summary>
        /// XmlSerializer writes the list as one DeviceData element with a DeviceInformation child
        /// for each entry, in list order.
        /// </summary>
        [XmlArray("DeviceData"),
        XmlArrayItem("DeviceInformation", typeof(DeviceInformation))
        ]
        public List<DeviceInformation> DeviceList;

        public GeneralInformation GeneralInformation { get; set; }
        public SummaryInformation SummaryInformation { get; set; }

        /// <summary>
        /// The list starts empty, so AddDevice works at once; XmlSerializer also needs this
        /// parameterless constructor.
        /// </summary>
        public DeviceInformationList()
        {
            DeviceList = new List<DeviceInformation>();
        }

        public void AddDevice(DeviceInformation device)
        {
            DeviceList.Add(device);
        }

    }
    public class DeviceInformation
    {
        public string name;
        public string IPaddress;
        public string HardwareVersion;
        public string SoftwareVersion;
        public string SerialNumber;
        public string DeviceType;
        public string SlaveId;
        public string IPport;
        public string VendorId;
        public string UpgradeStatus;
    }

    public class GeneralInformation
    {
        public string ProductName;
        public string Date;
        public string VendorId;
        public string UserName;
        public string Version;
    }

    public class SummaryInformation
    {
        /// <summary>
        /// The counts are stored as text, so any string is kept exactly as given.
        /// </summary>
        public string DevicesScanned;
        public string DevicesUpgraded;
        public string No_SinglePhaseDevices;
        public string No_TwoPhaseDevices;
        public string No_ThreePhaseDevices;
        public string No_EPC2000Devices;
        public string No_Mini8V5Devices;
        public string No_3500V4Devices;
    };
}
