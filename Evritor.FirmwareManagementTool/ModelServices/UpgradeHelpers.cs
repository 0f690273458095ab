/*
 * Produces the device upgrade report. SerializeDeviceInformation copies the product, build
 * version, user, time, the summary counts and one entry per FirmwareUpgradeData row into a
 * DeviceInformationList, writes it as XML to a fixed file in the working Report folder and returns
 * that path; GenerateHtmlReport hands the path to HtmlReport. An empty collection or any failure
 * yields null, and so no HTML. ReplaceFirstOccurrence is a separate string helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows;
using Evritor.UpgradeUtility;
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.ViewModels;
using Evritor.FirmwareManagementTool.Model;
namespace Evritor.FirmwareManagementTool.ModelServices
{
    /// <summary>
    /// Holds no state; each report is built from the arguments alone.
    /// </summary>
    public class UpgradeHelpers
    {

        /// <summary>
        /// Returns the written XML path, or null when the collection is empty or any step fails;
        /// summaryinfo and every row's DeviceInfo and Status must be non-null, since each is read
        /// without a check.
        /// </summary>
        private  string SerializeDeviceInformation(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, SummaryInformation summaryinfo) {
            try
            {
                DeviceInformationList deviceInfo = new DeviceInformationList();
                deviceInfo.GeneralInformation = new GeneralInformation();
                deviceInfo.SummaryInformation = new SummaryInformation();
                deviceInfo.GeneralInformation.ProductName = "IxteLix";

                if (engineeringbuild.RunAsEngineering())
                {
                    deviceInfo.GeneralInformation.Version = "Engineering Build " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                else
                {
                    deviceInfo.GeneralInformation.Version = "V" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }

                deviceInfo.GeneralInformation.VendorId = "Evritor";
                deviceInfo.GeneralInformation.UserName = System.Environment.UserName;
                // Formatted with the current culture's default date and time pattern.
                deviceInfo.GeneralInformation.Date = DateTime.Now.ToString();
                deviceInfo.SummaryInformation.DevicesScanned = summaryinfo.DevicesScanned;
                deviceInfo.SummaryInformation.DevicesUpgraded = summaryinfo.DevicesUpgraded;
                deviceInfo.SummaryInformation.No_SinglePhaseDevices=summaryinfo.No_SinglePhaseDevices;
                deviceInfo.SummaryInformation.No_TwoPhaseDevices=   summaryinfo.No_TwoPhaseDevices;
                deviceInfo.SummaryInformation.No_ThreePhaseDevices= summaryinfo.No_ThreePhaseDevices;
                deviceInfo.SummaryInformation.No_EPC2000Devices = summaryinfo.No_EPC2000Devices;

                deviceInfo.SummaryInformation.No_Mini8V5Devices = summaryinfo.No_Mini8V5Devices;
                deviceInfo.SummaryInformation.No_3500V4Devices = summaryinfo.No_3500V4Devices;

                // An empty collection shows a dialog and returns null before any file is touched,
                // so the last report is not overwritten.
                if (firmwareupgradedata.Count > 0)
                {
                    foreach (FirmwareUpgradeData upgradedata in firmwareupgradedata)
                    {
                        DeviceInformation deviceinformation = new DeviceInformation();
                        deviceinformation.DeviceType = upgradedata.DeviceInfo.Type;
                        deviceinformation.HardwareVersion = upgradedata.DeviceInfo.HW;
                        deviceinformation.IPaddress = upgradedata.DeviceInfo.IP;
                        deviceinformation.SerialNumber = upgradedata.DeviceInfo.SerialNumber;
                        deviceinformation.IPport = upgradedata.DeviceInfo.IP_Port;
                        deviceinformation.SoftwareVersion = upgradedata.DeviceInfo.FW;
                        deviceinformation.name = upgradedata.DeviceInfo.HostName;
                        deviceinformation.VendorId = upgradedata.DeviceInfo.VendorId;
                        deviceinformation.SlaveId =upgradedata.DeviceInfo.SlaveId;
                        deviceinformation.UpgradeStatus = upgradedata.Status;
                        // A status such as "Upgrade Available" becomes "Upgrade Not Performed" in
                        // the report only; the row's own Status is not changed.
                        if (deviceinformation.UpgradeStatus.Contains("Available"))
                        {
                            deviceinformation.UpgradeStatus = "Upgrade Not Performed";
                        }
                        deviceInfo.AddDevice(deviceinformation);
                    }

                }
                else
                {
                    JaldeMex.BrandIdentity.Windows.MessageDialog.Show("Evritor Firmware Manangement Tool", "Report Generation", "No devices are available to generate report. Please make sure minimum one device is available when generating report");
                    return null;
                }

                XmlSerializer serializer = new XmlSerializer(deviceInfo.GetType());
                // The folder is created if missing; the file name is fixed, and StreamWriter
                // truncates an existing file, so each report replaces the previous one.
                string EFMTReportFolderPath = EFMTPaths.GetEFMTWorkingFolder("Evritor\\IxteLix\\Report");
                if (!Directory.Exists(EFMTReportFolderPath))
                {
                    Directory.CreateDirectory(EFMTReportFolderPath);
                }
                string DatafilePath = EFMTPaths.GetEFMTWorkingFolder("Evritor\\IxteLix\\Report\\DeviceUpgradeStatus.xml");
                System.IO.TextWriter reportWriter = new StreamWriter(DatafilePath);
                serializer.Serialize(reportWriter, deviceInfo);
                reportWriter.Close();
                return DatafilePath;
            }
            catch (Exception)
            {

                Evritor.UpgradeUtility.LogManager.WriteMessage("Report Generation Error.Could not serialize the device information");
                return null;
            }
        }


        internal void GenerateHtmlReport(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata, SummaryInformation summaryInfo)
        {
            try
            {
                // A null or empty path means no XML was written, so no HTML is attempted; the XML
                // step has already logged the failure or shown a dialog.
                string FilePath =  SerializeDeviceInformation(firmwareupgradedata, summaryInfo);
                if (!string.IsNullOrEmpty(FilePath))
                {
                    new HtmlReport().GenerateHtmlReport(FilePath);
                }

            }
            catch (Exception )
            {

                Evritor.UpgradeUtility.LogManager.WriteMessage("Error While Generating HTML report");

            }
        }
        /// <summary>
        /// Replaces only the first match found by string.IndexOf's culture-sensitive search:
        /// ("a-b-c", "-", "+") gives "a+b-c"; no match returns Source unchanged; an empty Find
        /// matches at 0, so Replace is put in front.
        /// </summary>
        public static string ReplaceFirstOccurrence(string Source, string Find, string Replace)
        {
            int Place = Source.IndexOf(Find);
            if (Place < 0)
            {
                return Source;
            }
            return Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }

    }
}
