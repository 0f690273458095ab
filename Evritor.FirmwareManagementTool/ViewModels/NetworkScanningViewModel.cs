using System;
using System.Collections.Generic;
using System.Linq;
using Evritor.FirmwareManagementTool.Model;
using Evritor.DeviceDiscovery;
using Evritor.FirmwareManagementTool.ModelServices;
using Evritor.FirmwareManagementTool.Frameworks;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows;


namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// This class implements Network scanning business logic which is associated with the respective View.
    /// </summary>
    public class NetworkScanningViewModel : BaseViewModel
    {
        #region Private variables
        /// <summary>
        /// This is network scanning information which is binded with the view.
        /// </summary>
        private NetworkScanInfo _networkScanInfo = null;

        /// <summary>
        /// This is a lock for network scanning.
        /// </summary>
        private object _networkScanningLock = new object();

        /// <summary>
        /// This variable stores the ipaddress from of the network range from which scanning to be looked for.
        /// </summary>
        private string ipAddressFrom;

        /// <summary>
        /// This variable stores the ipaddress from of the network range to which scanning to be looked for.
        /// </summary>
        private string ipAddressTo;

        /// <summary>
        /// This variable stores the timeout value in milliseconds for pinging for each ip address.
        /// </summary>
        private string timeOut;
        private NetworkScanning networkScanning = null;

        private FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel = null;
        private DeviceDiscoveryNotificationService zeroConfDeviceInfoService = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkScanningViewModel" /> class.
        /// </summary>
        public NetworkScanningViewModel(NetworkScanInfo networkScanInfo, DeviceDiscoveryNotificationService zeroconfDeviceInfoService, FirmwareUpgradeOptionsViewModel firmwareupgradeoptionsViewModel)
        {
            // Each scan event is subscribed once per instance. Each handler moves its work to the
            // UI thread itself.
            try
            {
                this.networkScanning = new NetworkScanning();

                this._networkScanInfo = networkScanInfo;

                this.zeroConfDeviceInfoService = zeroconfDeviceInfoService;

                this.firmwareUpgradeOptionsViewModel = firmwareupgradeoptionsViewModel;

                networkScanning.networkScanningPingInfoEvent += new UpdateNetworkScanningPingEventHandler(UpdateNetworkPingScanInfo);

                networkScanning.networkScanningModbusInfoEvent += new UpdateNetworkScanningModbusEventHandler(UpdateNetworkModbusScanInfo);

                networkScanning.networkScanningEvritorDeviceInfoEvent += new UpdateNetworkScanningEvritorDeviceInfoEventHandler(UpdateNetworkEPackScanInfo);               
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Public methods

        #region GetActiveNetworkInterfaces
        /// <summary>
        /// This method gets the list of active network in the system and takes the last active non-loopback ip address as the network address to scan and updates them to ids specified by the params.
        /// </summary>
        /// <param name="senderComboBox">This is the id of combo box where the network interfaces are listed.</param>
        /// <param name="senderTextBox">This is the id of textbox where the network address of the defaultselected ip is listed.</param>
        /// <param name="map"></param>
        public void GetActiveNetworkInterfaces(ComboBox senderComboBox, TextBox senderTextBox, Dictionary<string, string> map)
        {
            try
            {
                // Every IPv4 address on every interface that is up gets listed. Nothing is listed
                // or mapped unless both controls are given. The map links each listed address to
                // its mask.
                foreach (NetworkInterface networkinterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkinterface.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation unicastipaddressinfo in networkinterface.GetIPProperties().UnicastAddresses)
                        {
                            if (unicastipaddressinfo.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                string ipAddress = unicastipaddressinfo.Address.ToString();
                                // IPv4Mask is read only for IPv4 entries, which the check above
                                // ensures.
                                string subnetMask = unicastipaddressinfo.IPv4Mask.ToString();
                                if (senderComboBox != null && senderTextBox != null)
                                {
                                    senderComboBox.Items.Add(ipAddress);
                                    map[ipAddress] = subnetMask;

                                    //     Make the non-loopback interface the default selected value.
                                    if (ipAddress.Contains("127.0.0.1") == false)
                                    {
                                        // Later matches replace earlier ones, so the last
                                        // non-loopback IPv4 address found becomes the default and
                                        // sets the scan range.
                                        senderComboBox.SelectedItem = ipAddress;
                                        senderTextBox.Text = subnetMask;

                                        UpdateStartIPandEndIP(ipAddress, subnetMask);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #region GetNetworkAddress
        /// <summary>
        /// This method gets the network address by perfoming a logical and of ipaddress and subnetmask.
        /// </summary>
        /// <param name="ip_Address">This is the ip address of the system.</param>
        /// <param name="subnet_Mask">This is the subnet mask of the system.</param>
        /// <returns>Network address of the system in string format.</returns>
        private string GetNetworkAddress(string ip_Address, string subnet_Mask)
        {
            string[] ipAdressParts = ip_Address.Split('.'); // split the ip-Address

            string[] subNetMaskParts = subnet_Mask.Split('.'); // split the sub-net mask

            int networkAddressPart1 = int.Parse(ipAdressParts[0]) & int.Parse(subNetMaskParts[0]); // convert value ip-Address part1 to Int32 & use Bitwise operator (AND)

            int networkAddressPart2 = int.Parse(ipAdressParts[1]) & int.Parse(subNetMaskParts[1]); // convert value ip-Address part2 to Int32 & use Bitwise operator (AND)

            int networkAddressPart3 = int.Parse(ipAdressParts[2]) & int.Parse(subNetMaskParts[2]); // convert value ip-Address part3 to Int32 & use Bitwise operator (AND)

            int networkAddressPart4 = int.Parse(ipAdressParts[3]) & int.Parse(subNetMaskParts[3]); // convert value ip-Address part4 to Int32 & use Bitwise operator (AND)

            return (networkAddressPart1.ToString() + "." + networkAddressPart2.ToString() + "." + networkAddressPart3.ToString() + "." + networkAddressPart4.ToString()); // return Network Address
        }
        #endregion

        #region UpdateStartIPandEndIP
        /// <summary>
        /// This method updates start and end ip using the subnetmask and ipaddress. This method calculates the network addres using the subnet mask and the ip address. Network ip is the start ip and the end ip is calculated using the subnetmask bit.
        /// </summary>
        /// <param name="ipAdd">THis is ip address of the system.</param>
        /// <param name="subnetMask">This is the subnet mask of the system.</param>
        public void UpdateStartIPandEndIP(string ipAdd, string subnetMask)
        {
            string networkaddress = GetNetworkAddress(ipAdd, subnetMask);

            string[] networkaddressparts = networkaddress.Split('.');

            //skips network interface ip
            networkaddressparts[3] = (int.Parse(networkaddressparts[3]) + 1).ToString();

            //Update the start IP as Network IP
            _networkScanInfo.StartIPAddressField1 = networkaddressparts[0];
            _networkScanInfo.StartIPAddressField2 = networkaddressparts[1];
            _networkScanInfo.StartIPAddressField3 = networkaddressparts[2];
            _networkScanInfo.StartIPAddressField4 = networkaddressparts[3];

            string[] subNetMaskParts = subnetMask.Split('.'); // split the sub-net mask

            if (int.Parse(subNetMaskParts[0]) >= 255)
            {
                subNetMaskParts[0] = networkaddressparts[0];
            }

            subNetMaskParts[1] = networkaddressparts[1];

            // The host bits of the third octet are added to the network value. Mask 252 leaves
            // 3 host values, so 4 becomes 7; mask 255 leaves none, so it stays.
            int thirdOctetHosts = 255 - int.Parse(subNetMaskParts[2]);
            int thirdOctetEnd = int.Parse(networkaddressparts[2]) + thirdOctetHosts;
            subNetMaskParts[2] = thirdOctetEnd.ToString();

            if (int.Parse(subNetMaskParts[3]) < 255)
            {
                // The range ends on the last host before the subnet's broadcast address.
                subNetMaskParts[3] = (int.Parse(networkaddressparts[3]) + 253 - int.Parse(subNetMaskParts[3])).ToString();
            }

            _networkScanInfo.StartIPAddressField5 = subNetMaskParts[0];
            _networkScanInfo.StartIPAddressField6 = subNetMaskParts[1];
            _networkScanInfo.StartIPAddressField7 = subNetMaskParts[2];
            _networkScanInfo.StartIPAddressField8 = subNetMaskParts[3];
        }
        #endregion

        #region PerformPingScanMechanism
        /// <summary>
        /// This method starts the ping scan on the selected ip range when the network scanner is available.
        /// </summary>
        private void PerformPingScanMechanism()
        {
            // Uses the range and timeout stored by SetNetworkScanningInfo, so that method must run
            // first.
            try
            {
                if (networkScanning != null)
                {
                    networkScanning.OnScanAction(ipAddressFrom, ipAddressTo, timeOut);
                }
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region PerformModbusScanMechanism
        /// <summary>
        /// This method performs the modbus scan mechanism. It logs the start of the scan and then starts the scan sending modbus queries to the devices in the ip range.
        /// </summary>
        private void PerformModbusScanMechanism()
        {
            if (networkScanning != null)
            {
                this._networkScanInfo.ScanStatusLogInfo += "Scan started...." + Environment.NewLine;
                networkScanning.OnModbusScanAction();
            }            
        }
        #endregion

        #region UpdateNetworkPingScanInfo
        /// <summary>
        /// This method is the callback handler for ping scan event.When ping scan is completed the information is given back through this handler. This handler update the network properties.
        /// </summary>
        /// <param name="scaninfo">This is the information provided back when ping scan update event happens.</param>
        private void UpdateNetworkPingScanInfo(ScanPingInfoUpdate scaninfo)
        {
           // Scan events may arrive on worker threads. Dispatcher.Invoke runs the update on the UI
           // thread and blocks the raiser until it is done.
           App.Current.Dispatcher.Invoke(() => 
            {
                this._networkScanInfo.ReachableDevices = scaninfo.NoofDevicesFound.ToString();

                if (string.IsNullOrEmpty(scaninfo.ScanStatus) == false)
                {
                    this._networkScanInfo.ScanStatusLogInfo += scaninfo.ScanStatus + Environment.NewLine;
                }

                this._networkScanInfo.ProgressValuePing = scaninfo.ProgressValue;

                this._networkScanInfo.ProgressPingInfo = scaninfo.ProgressInfo;

                // Only at exactly 100 is the event's progress text replaced by the completion
                // message.
                if (this._networkScanInfo.ProgressValuePing == 100)
                {
                    this._networkScanInfo.ProgressPingInfo = "Scan using ping mechanism completed.";
                }
            });
        }
        #endregion

        #region UpdateNetworkModbusScanInfo
        /// <summary>
        /// This method is the callback handler for modbus scan event.When modbus scan is completed the information is given back through this handler. This handler update the network properties.
        /// </summary>
        /// <param name="scaninfo">This is the information provided back when modbus update event happens</param>
        private void UpdateNetworkModbusScanInfo(ScanModbusInfoUpdate scaninfo)
        {
            try
            {
                // Marshalled to the UI thread like the ping handler.
                App.Current.Dispatcher.Invoke(() =>
                {
                    this._networkScanInfo.ReachableModbusDevices = scaninfo.NoofModbusDevicesFound.ToString();

                    this._networkScanInfo.ProgressModbusInfo = scaninfo.ProgressInfo;

                    this._networkScanInfo.ProgressValueModbusScan = scaninfo.ProgressValue;

                    if (string.IsNullOrEmpty(scaninfo.ScanStatus) == false)
                    {
                        this._networkScanInfo.ScanStatusLogInfo += scaninfo.ScanStatus + Environment.NewLine;
                    }
                });
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region UpdateNetworkEPackScanInfo
        /// <summary>
        /// This method is the callback handler for Evritor device scan event.When Evritor device scan is completed the information is given back through this handler. This handler update the network properties.
        /// </summary>
        /// <param name="scaninfo">This is the information provided back when Evritor device update event happens.</param>
        private void UpdateNetworkEPackScanInfo(ScanEvritorDeviceInfoUpdate scaninfo)
        {
            try
            {
                App.Current.Dispatcher.Invoke(() =>
                {
                    this._networkScanInfo.ReachableEvritorDevices = scaninfo.NoofEvritorDevicesFound.ToString();

                    this._networkScanInfo.ProgressEvritorDeviceInfo = scaninfo.ProgressInfo;

                    this._networkScanInfo.ProgressValueEvritorScan = scaninfo.ProgressValue;

                    // The lock is shared with ApplyStopCommand, which appends to the same log.
                    lock (_networkScanningLock)
                    {
                        // Completion is found by matching the scanner's completion text.
                        if (this._networkScanInfo.ProgressEvritorDeviceInfo.Contains("Evritor devices scanning completed."))
                        {
                            this._networkScanInfo.ScanStatusLogInfo += "Scan completed." + Environment.NewLine;
                            this._networkScanInfo.EnableControlsForScan = true;
                            this.firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                            FirmwareUpgradeOptionsViewModel.NetworkScanningInProgress = false;
                            FirmwareUpgradeOptionsViewModel.UpdatePreviousNetworkScanningStatus = false;
                            this._networkScanInfo.StopEnableDisable = false;
                            this._networkScanInfo.ScanEnableDisable = true;
                            this._networkScanInfo.IsProgressBarDeterminate = false;
                        }
                    }

                    if (string.IsNullOrEmpty(scaninfo.ScanStatus) == false)
                    {
                        this._networkScanInfo.ScanStatusLogInfo += scaninfo.ScanStatus + Environment.NewLine;
                    }                                       
                   
                    // Only events carrying a device status report a device. It goes to the
                    // discovery service as an "add" on Modbus port 502 with a fixed password flag
                    // and Modbus address. The host name is passed for both name arguments.
                    if (scaninfo.deviceStatus != null)
                    {
                        // Both status and version must be present here. Otherwise the exception
                        // ends up in the outer catch and no device is added.
                        string serialNumber = scaninfo.deviceStatus.status.sn;
                        string swVersion = scaninfo.deviceStatus.version.SWversion;
                        string hwVersion = scaninfo.deviceStatus.version.HWversion;
                        string ModelNumber = scaninfo.deviceStatus.status.deviceID;
                        string VendorName = scaninfo.deviceStatus.status.vendorID;
                        string action = "add";
                        string port = "502";
                        string protocol = "NetworkScanning";
                        string ipaddress = scaninfo.ipaddress;
                        string hostname = scaninfo.HostName;
                        string modbusAddress = "255";
                        string pwset = "1";
                       
                        zeroConfDeviceInfoService.OnDataChangeDeviceDiscoveryNotificationService(pwset, modbusAddress, swVersion, hwVersion, serialNumber, ModelNumber, VendorName, action, port, protocol, ipaddress, hostname, hostname);
                    }
                });
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region SetNetworkScanningInfo
        /// <summary>
        /// This method gets the information from the UI to make it ready for the network scan procedure.
        /// </summary>
        private void SetNetworkScanningInfo()
        {
            this._networkScanInfo.IsEnabled = true;

            // Fields 1 to 4 build the start address and fields 5 to 8 the end address. The timeout
            // is kept as text and passed on to the scanner unchanged.
            this.ipAddressFrom = this._networkScanInfo.StartIPAddressField1.ToString() + "." +
                                 this._networkScanInfo.StartIPAddressField2.ToString() + "." +
                                 this._networkScanInfo.StartIPAddressField3.ToString() + "." +
                                 this._networkScanInfo.StartIPAddressField4.ToString();

            this.ipAddressTo = this._networkScanInfo.StartIPAddressField5.ToString() + "." +
                                this._networkScanInfo.StartIPAddressField6.ToString() + "." +
                                this._networkScanInfo.StartIPAddressField7.ToString() + "." +
                                this._networkScanInfo.StartIPAddressField8.ToString();

            this.timeOut = this._networkScanInfo.TimeOut.ToString();

            // The controls are disabled until the completion handler or ApplyStopCommand enables
            // them again.
            this._networkScanInfo.EnableControlsForScan = false;

            this._networkScanInfo.IsProgressBarDeterminate = true;

            this._networkScanInfo.StopEnableDisable = true;            
        }
        #endregion

        #region ApplyScanCommand
        /// <summary>
        /// Applies the scan command.
        /// </summary>
        internal void ApplyScanCommand()
        {
            try
            {
                SetNetworkScanningInfo();
                if (networkScanning != null)
                {
                    // Counters and log are cleared before scanning, so old results do not mix with
                    // this run's events.
                    this._networkScanInfo.ScanStatusLogInfo = string.Empty;
                    this._networkScanInfo.ReachableDevices = string.Empty;
                    this._networkScanInfo.ReachableModbusDevices = string.Empty;
                    this._networkScanInfo.ReachableEvritorDevices = string.Empty;
                    this._networkScanInfo.ScanEnableDisable = false;
                    this.firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = false;
                    // Static flags shared with the options view. The completion handler or
                    // ApplyStopCommand resets them.
                    FirmwareUpgradeOptionsViewModel.NetworkScanningInProgress = true;
                    FirmwareUpgradeOptionsViewModel.UpdatePreviousNetworkScanningStatus = true;
                    // The ping scan is started before the Modbus scan.
                    this.PerformPingScanMechanism();
                    this.PerformModbusScanMechanism();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region ApplyStopCommand
        /// <summary>
        /// Applies the stop command.
        /// </summary>
        internal void  ApplyStopCommand()
        {            
            try
            {
                // Cancels first, then restores the same control state that the completion handler
                // sets.
                networkScanning.CancelNetworkScanning();
                this._networkScanInfo.EnableControlsForScan = true;
                this._networkScanInfo.IsProgressBarDeterminate = false;
                this._networkScanInfo.StopEnableDisable = false;
                this._networkScanInfo.ScanEnableDisable = true;

                this._networkScanInfo.ProgressPingInfo = "Network scanning aborted.";
                this._networkScanInfo.ProgressModbusInfo = "Modbus scanning aborted.";
                this._networkScanInfo.ProgressEvritorDeviceInfo = "Evritor EPack devices scanning aborted.";

                lock (_networkScanningLock)
                {
                    this._networkScanInfo.ScanStatusLogInfo += "Scan aborted." + Environment.NewLine;
                }

                this.firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                FirmwareUpgradeOptionsViewModel.NetworkScanningInProgress = false;
                FirmwareUpgradeOptionsViewModel.UpdatePreviousNetworkScanningStatus = false;
            }
            catch (Exception ex)
            {
               
            }            
        }
        #endregion
        #endregion
    }
}
