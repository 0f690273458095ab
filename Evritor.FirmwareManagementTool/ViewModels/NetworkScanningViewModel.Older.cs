/*
 * Drives the network scan dialog. It proposes a host range from the selected local IPv4 address
 * and mask, then starts a ping scan and a Modbus scan over that range and shows the progress each
 * stage reports. NetworkScanning raises one event per stage, and each handler marshals onto the UI
 * dispatcher and writes into the shared NetworkScanInfo object that the view binds to. Only the
 * device stage's completion text, or the stop command, re-enables the controls and clears the
 * static scanning flags on FirmwareUpgradeOptionsViewModel. Devices found in that stage are
 * forwarded to the discovery notification service as added devices.
 */
namespace Evritor.FirmwareManagementTool.ViewModels
{
    using Evritor.DeviceDiscovery;
    using Evritor.FirmwareManagementTool.Model;
    using Evritor.FirmwareManagementTool.ModelServices;
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Windows.Controls;
    using System.Windows;
    using System.Collections.Concurrent;

    public class NetworkScanningViewModel : BaseViewModel
    {     
        /// <summary>
        /// Bound state shared with the view: the eight range fields, counters, log text and enable
        /// flags all live here.
        /// </summary>
        private NetworkScanInfo _networkScanInfo;
        /// <summary>
        /// The range and timeout strings are built by SetNetworkScanningInfo just before a scan
        /// starts and are passed to OnScanAction.
        /// </summary>
        private string ipAddressFrom;
        private string ipAddressTo;
        private string timeOut;
        private NetworkScanning networkScanning;
        /// <summary>
        /// Shared by the completion branch of the device-stage handler and by ApplyStopCommand
        /// around their log appends.
        /// </summary>
        private object _networkScanningLock = new object();
        private FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel;
        DeviceDiscoveryNotificationService zeroConfDeviceInfoService;


        /// <summary>
        /// The scanner is created and its three events are subscribed only here, so every later
        /// scan on this instance reports through these handlers; any exception during setup is
        /// swallowed.
        /// </summary>
        public NetworkScanningViewModel(NetworkScanInfo networkScanInfo, DeviceDiscoveryNotificationService zeroconfDeviceInfoService,FirmwareUpgradeOptionsViewModel firmwareupgradeoptionsViewModel)
        {
            try
            {
                /// Start to doing the network scanning event.
                this.networkScanning = new NetworkScanning();
                this._networkScanInfo = networkScanInfo;
                this.zeroConfDeviceInfoService = zeroconfDeviceInfoService;
                this.firmwareUpgradeOptionsViewModel = firmwareupgradeoptionsViewModel;
                // Each scan stage reports through its own event; only the Evritor device stage
                // signals that the whole scan has finished.
                this.networkScanning.networkScanningPingInfoEvent += this.UpdateNetworkPingScanInfo;
                this.networkScanning.networkScanningModbusInfoEvent += this.UpdateNetworkModbusScanInfo;
                this.networkScanning.networkScanningEvritorDeviceInfoEvent += this.UpdateNetworkEPackScanInfo;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Method to get all active network interfaces.
        /// </summary>
        /// <param name="senderComboBox">Sender UI combo box.</param>
        /// <param name="senderTextBox">Sender UI Textbox.</param>
        /// <param name="map">Dictionary.</param>
        public void GetActiveNetworkInterfaces(ComboBox senderComboBox, TextBox senderTextBox, Dictionary<string, string> map)
        {
            try
            {
                // Only interfaces that are up, and only their IPv4 unicast addresses, are listed.
                NetworkInterface[] netwrokInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adpater in netwrokInterfaces)
                {
                    /// Get Properties for each interface.
                    if (adpater.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties properties_Local = adpater.GetIPProperties();
                        foreach (UnicastIPAddressInformation ip in properties_Local.UnicastAddresses)
                        {
                            //show normal ipv4
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                string ipAddress = ip.Address.ToString();
                                string subMask = ip.IPv4Mask.ToString();

                                // With either control null nothing is added or mapped, and the map
                                // stays as it was.
                                if (senderComboBox != null && senderTextBox != null)
                                {
                                    senderComboBox.Items.Add(ipAddress);
                                    // An address that appears twice keeps the last mask found.
                                    map[ipAddress] = subMask;
                                    // Each non-loopback address replaces the selection, the mask
                                    // text and the range, so the last such address enumerated ends
                                    // up selected; loopback is listed but never selected.
                                    if (!ipAddress.Contains("127.0.0.1"))
                                    {
                                        senderComboBox.SelectedItem = ipAddress;
                                        senderTextBox.Text = subMask;
                                        UpdateStartIPandEndIP(ipAddress, subMask);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Method to get network address.
        /// </summary>
        /// <param name="ip_Address">IP address.</param>
        /// <param name="subnet_Mask">Subnet mask.</param>
        /// <returns>Network address.</returns>
        private string GetNetworkAddress(string ip_Address, string subnet_Mask)
        {
            string ipAddress = ip_Address;
            string subnetMask = subnet_Mask;
            string[] ipSegments = ipAddress.Split('.');
            string[] subnetSegments = subnetMask.Split('.');
            int network1 = int.Parse(ipSegments[0]) & int.Parse(subnetSegments[0]);
            int network2 = int.Parse(ipSegments[1]) & int.Parse(subnetSegments[1]);
            int network3 = int.Parse(ipSegments[2]) & int.Parse(subnetSegments[2]);
            int network4 = int.Parse(ipSegments[3]) & int.Parse(subnetSegments[3]);

            return network1.ToString() + "." + network2.ToString() + "." + network3.ToString() + "." + network4.ToString();
        }

        /// <summary>
        /// Update the start ip address and end ip address.
        /// </summary>
        /// <param name="ipAdd">Ip address.</param>
        /// <param name="subnetMask">subnet mask.</param>
        public void UpdateStartIPandEndIP(string ipAdd, string subnetMask)
        {

            string networkAddress = this.GetNetworkAddress(ipAdd, subnetMask);
            string[] networkData = networkAddress.Split('.');
            // Start scanning from the first host address after the network address.
            networkData[3] = (int.Parse(networkData[3]) + 1).ToString();
            // Update first noof network segments.
            _networkScanInfo.StartIPAddressField1 = networkData[0];
            _networkScanInfo.StartIPAddressField2 = networkData[1];
            _networkScanInfo.StartIPAddressField3 = networkData[2];
            _networkScanInfo.StartIPAddressField4 = networkData[3];


            string[] subnetMaskData = subnetMask.Split('.');

            // A first mask octet of 255 takes the network value, and the second octet always takes
            // the network value.
            if (int.Parse(subnetMaskData[0]) >= 255)
                subnetMaskData[0] = networkData[0];
            subnetMaskData[1] = networkData[1];
            if (int.Parse(subnetMaskData[2]) < 255)
            {
                int dummy = 255 - int.Parse(subnetMaskData[2]);
                int count = int.Parse(networkData[2]) + dummy;
                subnetMaskData[2] = count.ToString();
            }
            else
                subnetMaskData[2] = networkData[2];
            // The last octet ends before the subnet's broadcast address, so it is not scanned.
            if (int.Parse(subnetMaskData[3]) < 255)
                subnetMaskData[3] = (int.Parse(networkData[3]) + 253 - int.Parse(subnetMaskData[3])).ToString();
            // Update second noof network segments.
            _networkScanInfo.StartIPAddressField5 = subnetMaskData[0];
            _networkScanInfo.StartIPAddressField6 = subnetMaskData[1];
            _networkScanInfo.StartIPAddressField7 = subnetMaskData[2];
            _networkScanInfo.StartIPAddressField8 = subnetMaskData[3];

        }

        /// <summary>
        /// This method will perform ping scan mechanism to seek all network devices.
        /// </summary>
        private void PerformPingScanMechanism()
        {
            try
            {
                // Passes the strings built by SetNetworkScanningInfo, so that method must run
                // first; errors raised while starting the ping scan are swallowed.
                if (this.networkScanning != null)
                {
                    /// Start to scan for all reachable devices.
                    this.networkScanning.OnScanAction(this.ipAddressFrom, this.ipAddressTo, this.timeOut);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to scan devices with TCP/IP port 502.
        /// </summary>
        private void PerformModbusScanMechanism()
        {
            // There is no try/catch here, so an exception reaches ApplyScanCommand, which swallows
            // it.
            if (this.networkScanning != null)
            {
                // This line goes into the log that ApplyScanCommand has just cleared.
                this._networkScanInfo.ScanStatusLogInfo += "Scan started...." + Environment.NewLine;
                /// Start to do the modbus network scanning.
                this.networkScanning.OnModbusScanAction();
            }

        }

        /// <summary>
        /// Update the UI with device statistics information.
        /// </summary>
        /// <param name="scaninfo">Scan info.</param>
        private void UpdateNetworkPingScanInfo(ScanPingInfoUpdate scaninfo)
        {

            // Dispatcher.Invoke runs the update synchronously on the UI thread, so the thread
            // raising the event waits until the bound properties are set.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this._networkScanInfo.ReachableDevices = scaninfo.NoofDevicesFound.ToString();
                if (!string.IsNullOrEmpty(scaninfo.ScanStatus))
                {
                    this._networkScanInfo.ScanStatusLogInfo += scaninfo.ScanStatus + Environment.NewLine;
                }
                this._networkScanInfo.ProgressValuePing = scaninfo.ProgressValue;
                this._networkScanInfo.ProgressPingInfo = scaninfo.ProgressInfo;
                // At 100 the reported progress text is replaced by a fixed completion message; the
                // ping stage does not re-enable any controls.
                if (this._networkScanInfo.ProgressValuePing == 100)
                {
                    this._networkScanInfo.ProgressPingInfo = "Scan using ping mechanism completed.";
                }

            });

        }

        /// <summary>
        /// Update the UI with network modbus scan info.
        /// </summary>
        /// <param name="scaninfo">Scan Info.</param>
        private void UpdateNetworkModbusScanInfo(ScanModbusInfoUpdate scaninfo)
        {
            // Follows the same pattern as the ping handler, but inside try/catch, so a failure
            // while updating is swallowed.
            try
            {
                /// Update the UI for indication of modbus reachable devices.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this._networkScanInfo.ReachableModbusDevices = scaninfo.NoofModbusDevicesFound.ToString();
                    this._networkScanInfo.ProgressModbusInfo = scaninfo.ProgressInfo;
                    this._networkScanInfo.ProgressValueModbusScan = scaninfo.ProgressValue;
                    if (!string.IsNullOrEmpty(scaninfo.ScanStatus))
                    {
                        this._networkScanInfo.ScanStatusLogInfo += scaninfo.ScanStatus + Environment.NewLine;
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Update the UI with the network EPack Scan Info.
        /// </summary>
        /// <param name="scaninfo">scan info.</param>
        private void UpdateNetworkEPackScanInfo(ScanEvritorDeviceInfoUpdate scaninfo)
        {
            try
            {
                /// Update the UI for indication of Evritor reachable devices.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this._networkScanInfo.ReachableEvritorDevices = scaninfo.NoofEvritorDevicesFound.ToString();
                    this._networkScanInfo.ProgressEvritorDeviceInfo = scaninfo.ProgressInfo;
                    this._networkScanInfo.ProgressValueEvritorScan = scaninfo.ProgressValue;

                    lock (_networkScanningLock)
                    {
                        // Completion is detected only by the reported progress text containing a
                        // fixed phrase; only then are the scan controls re-enabled, the stop
                        // button disabled and the static scanning flags cleared.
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

                    /// network scanning status info
                    if (!string.IsNullOrEmpty(scaninfo.ScanStatus))
                    {
                        this._networkScanInfo.ScanStatusLogInfo += scaninfo.ScanStatus + Environment.NewLine;
                    }

                    // Each found device is reported as added, on port 502 with NetworkScanning as
                    // its protocol; the host name is passed for both name arguments.
                    if (scaninfo.deviceStatus != null)
                    {
                        string serial = scaninfo.deviceStatus.status.sn;
                        string sWversion = scaninfo.deviceStatus.version.SWversion;
                        string hWversion = scaninfo.deviceStatus.version.HWversion;
                        string deviceID = scaninfo.deviceStatus.status.deviceID;
                        string vendorID = scaninfo.deviceStatus.status.vendorID;
                        string zeroConfstatus = "add";
                        string port = "502";
                        string protocol = "NetworkScanning";
                        string ipaddress = scaninfo.ipaddress;
                        string hostName = scaninfo.HostName;
                        string hostname = hostName;
                        this.zeroConfDeviceInfoService.OnDataChangeDeviceDiscoveryNotificationService(sWversion, hWversion, serial, deviceID, vendorID, zeroConfstatus, port, protocol, ipaddress, hostname, hostName);
                    }
                });
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// This methods sets the network scanning info.
        /// </summary>
        private void SetNetworkScanningInfo()
        {
            this._networkScanInfo.IsEnabled = true;
            this.ipAddressFrom = this._networkScanInfo.StartIPAddressField1.ToString() + "." +
                                      this._networkScanInfo.StartIPAddressField2.ToString() + "." +
                                      this._networkScanInfo.StartIPAddressField3.ToString() + "." +
                                      this._networkScanInfo.StartIPAddressField4.ToString();
            this.ipAddressTo = this._networkScanInfo.StartIPAddressField5.ToString() + "." +
                                    this._networkScanInfo.StartIPAddressField6.ToString() + "." +
                                    this._networkScanInfo.StartIPAddressField7.ToString() + "." +
                                    this._networkScanInfo.StartIPAddressField8.ToString();
            this.timeOut = this._networkScanInfo.TimeOut.ToString();

            // Disable controls to avoid multiple submission for network scanning.
            this._networkScanInfo.EnableControlsForScan = false;

            // Determinate progress and the stop button stay on until the completion branch or
            // ApplyStopCommand turns them off.
            this._networkScanInfo.IsProgressBarDeterminate = true;
            this._networkScanInfo.StopEnableDisable = true;
        }


        /// <summary>
        /// Apply command has been triggered from the network scanning view.
        /// </summary>
        internal void ApplyScanCommand()
        {
            try
            {
                /// Set the Network scan info.
                this.SetNetworkScanningInfo();

                if (this.networkScanning != null)
                {
                    /// resets the status info.
                    this._networkScanInfo.ScanStatusLogInfo = string.Empty;
                    this._networkScanInfo.ReachableDevices = string.Empty;
                    this._networkScanInfo.ReachableModbusDevices = string.Empty;
                    this._networkScanInfo.ReachableEvritorDevices = string.Empty;
                    this._networkScanInfo.ScanEnableDisable = false;
                    this.firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = false;
                    // These flags are static members of FirmwareUpgradeOptionsViewModel, so they
                    // are shared across instances; they stay true until completion or stop.
                    FirmwareUpgradeOptionsViewModel.NetworkScanningInProgress = true;
                    FirmwareUpgradeOptionsViewModel.UpdatePreviousNetworkScanningStatus = true;

                    this.PerformPingScanMechanism();
                    this.PerformModbusScanMechanism();

                }
            }
             catch (Exception)
            {
            }

        }

        /// <summary>
        /// Apply stop command has been triggered from the network scanning view.
        /// </summary>
        internal void ApplyStopCommand()
        {
            // Stop restores the same idle control and flag state that the completion branch of the
            // device-stage handler sets, and overwrites the three progress texts with abort
            // messages.
            try
            {
                // Trigger the cancel token.
                this.networkScanning.CancelNetworkScanning();

                this._networkScanInfo.EnableControlsForScan = true;
                this._networkScanInfo.IsProgressBarDeterminate = false;
                this._networkScanInfo.StopEnableDisable = false;
                this._networkScanInfo.ScanEnableDisable = true;
                this._networkScanInfo.ProgressPingInfo = "Network scanning aborted.";
                this._networkScanInfo.ProgressModbusInfo = "Modbus scanning aborted.";
                this._networkScanInfo.ProgressEvritorDeviceInfo = "Evritor devices scanning aborted.";

                // This append takes the same lock as the completion message, so the two log lines
                // are appended one at a time.
                lock (_networkScanningLock)
                {
                    this._networkScanInfo.ScanStatusLogInfo += "Scan aborted." + Environment.NewLine;
                    
                }
                this.firmwareUpgradeOptionsViewModel.IsBrowseExitButtonEnable = true;
                FirmwareUpgradeOptionsViewModel.NetworkScanningInProgress = false;
                FirmwareUpgradeOptionsViewModel.UpdatePreviousNetworkScanningStatus = false;


            }
            catch (Exception)
            {

            }
        }
    }
}
