/*
 * Checks, before an upgrade, whether the clone files chosen for devices would clash with the
 * network setup of the other devices in the batch. First the user is asked to confirm whenever a
 * selected device will take its comms settings from an uploaded clone file. Then each device's IP
 * is refreshed from its DeviceInfo, and the IP read from every such clone file is compared against
 * every other device's current IP. A clone file is read as comma-separated lines, and the third
 * field of the Comms.IP_address, Comms.Subnet_Mask and Comms.IPMode lines is taken. The address
 * and mask are stored as decimal integers and are turned into dotted form before comparison.
 * Dialogs are marshalled to the UI thread, so the checks can run from a background thread.
 */
using Evritor.CommonServices;
using Evritor.UpgradeUtility;
using JaldeMex.BrandIdentity.Windows;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace Evritor.FirmwareManagementTool.ModelServices
{
    public class CloneFileCompatibility
    {
        /// <summary>
        /// When performing a firmware upgrade, the user may elect to supply their own IP addressing data
        /// through a clone file. This function checks that any such data does not conflict against the IP addressing
        /// of any other EPack device included in the current upgrade file.
        /// </summary>
        /// <returns>True iff no problems detected, false otherwise</returns>
        public bool CheckCloneFileIPConflictwithOtherEPackDevices(CommsParameter otherdeviceComms, string cloneFilePath)
        {
            // Returns true when the addresses differ. Both sides are compared as dotted strings.
            // Errors from reading or parsing the clone file are not caught here; they reach the
            // caller's catch.
            return GetCloneFileCommsParamter(cloneFilePath).IP_Address != otherdeviceComms.IP_Address;
        }

        /// <summary>
        /// Clone file has the ip mask in decima. We will convert to IP format with the seperator
        /// </summary>
        /// <param name="CommsTCPAddress"></param>
        /// <returns></returns>
        public string GetFormatttedTCP_IP_Address(string CommsTCPAddress)
        {
            long tcpLong = long.Parse(CommsTCPAddress);
            long ip1 = tcpLong % 256;
            long ip2 = (tcpLong / 256) % 256;
            long ip3 = ((tcpLong / 256) / 256) % 256;
            long ip4 = ((tcpLong / 256) / 256 / 256) % 256;
            return ip4.ToString() + "." + ip3.ToString() + "." + ip2.ToString() + "." + ip1.ToString();
        }
        /// <summary>
        /// Returns false when the user declines the confirmation, when any clone IP equals another
        /// device's IP, or when any exception occurs.
        /// </summary>
        internal bool AretheDevicesCloneFileCompatibile(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            try
            {
                bool result =false;
                var message = string.Empty;
              // At most one confirmation dialog appears, however many devices qualify.
              result =  WarnTheUserIfRetainDeviceCommsUncheckedForNetworkCompatibility(firmwareupgradedata);
                if (!result)
                {
                    return false;
                }
                // Device IPs must be refreshed before the pairwise loop, because the comparison
                // reads DeviceCommsParameter.
                if (UpdateDeviceComms(firmwareupgradedata))
                {
                    foreach (FirmwareUpgradeData deviceData in firmwareupgradedata)
                    {
                        // Each device is checked against every other entry, selected for upgrade
                        // or not. The loop keeps going after a clash, so every clashing pair is
                        // logged before the single warning dialog.
                        foreach (FirmwareUpgradeData deviceData2 in firmwareupgradedata)
                        {
                            // Skips comparing an entry with itself, which would always report a
                            // clash.
                            if (deviceData != deviceData2)
                            {
                                if (deviceData.ConfigOptions == ConfigOptions.UploadNewConfig)
                                {
                                    // Devices that keep their own comms settings do not apply the
                                    // clone IP, so they are not checked.
                                    if(!deviceData.RetainDeviceCommsParameter)
                                    if (!CheckCloneFileIPConflictwithOtherEPackDevices(deviceData2.DeviceCommsParameter, deviceData.CloneFile))
                                    {
                                        LogManager.WriteMessage("The clone file  you have selected for the device:  " + deviceData.DeviceInfo.HostName + "_" + deviceData.DeviceInfo.IP + " is having same  IP address  of the other device: " + deviceData2.DeviceInfo.HostName + "_" + deviceData2.DeviceInfo.IP + ". Please select valid clone file with no IP conflict.\n\rUpgrade would be aborted now.");
                                        result = false;
                                    }
                                }
                            }
                        }
                    }
                }
                if (!result)
                {
                    message = "Duplicate IP address detected in the clone file.  Please check log for more information.\n\rUpgrade would be aborted now.";
                    ShowWarningMessage(message);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("CloneFileCompatibility.cs", "AretheDevicesCloneFileCompatibile", ex);
                return false;
            }
        }
        /// <summary>
        /// Two addresses share a network when IP AND mask gives the same value for both. Any parse
        /// error counts as incompatible.
        /// </summary>
        private bool CheckCloneFileNetworkCompability(string cloneFile, CommsParameter deviceCommsParameter)
        {
            try
            {
                CommsParameter cloneCommsParameter = GetCloneFileCommsParamter(cloneFile);
                string networkAddress1 = GetNetworkAddress(cloneCommsParameter.IP_Address, cloneCommsParameter.SubnetMask);
                string networkAddress2 = GetNetworkAddress(deviceCommsParameter.IP_Address, deviceCommsParameter.SubnetMask);
                if (networkAddress1 == networkAddress2)
                {
                    return true;
                }
                else
                {
                    LogManager.WriteMessage("The clone file  you selected for the device:  " + deviceCommsParameter.IP_Address + "is not network compatible . Please select valid clone file with compatible IP and subnetmask");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetNetworkAddress(string ip_Address, string subnet_Mask)
        {
           string[] ipParts = ip_Address.Split(new Char[] { '.' });
           string[] maskParts = subnet_Mask.Split(new Char[] { '.' });
           int c1 = (int.Parse(ipParts[0]) & int.Parse(maskParts[0]));
           int c2 = (int.Parse(ipParts[1]) & int.Parse(maskParts[1]));
           int c3 = (int.Parse(ipParts[2]) & int.Parse(maskParts[2]));
           int c4 = (int.Parse(ipParts[3]) & int.Parse(maskParts[3]));
            return c1.ToString() + '.' + c2.ToString() + '.' + c3.ToString() + '.' + c4.ToString();
        }
        private bool UpdateDeviceComms(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            try
            {
                foreach (FirmwareUpgradeData deviceData in firmwareupgradedata)
                {
                    // A new CommsParameter replaces any earlier one. Only the IP is filled in; the
                    // mask and mode are left empty.
                    deviceData.DeviceCommsParameter = new CommsParameter();
                    deviceData.DeviceCommsParameter.IP_Address = deviceData.DeviceInfo.IP;
                    deviceData.DeviceCommsParameter.SubnetMask = string.Empty;
                    deviceData.DeviceCommsParameter.IPMode = string.Empty;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private CommsParameter GetCloneFileCommsParamter(string cloneFile)
        {
            CommsParameter commsparam = new CommsParameter();
            string tcpAddrStr = "Comms.IP_address";
            string tcpMaskStr = "Comms.Subnet_Mask";
            string ipModeStr = "Comms.IPMode";
            String TcpAddress = "";
            String TcpMask = "";
            String IpMode = "";
            // Matching is a case-sensitive substring test. When several lines contain a key, the
            // last one wins.
            string[] linearray = File.ReadAllLines(cloneFile);
            foreach (string line in linearray)
            {
                if (line.Contains(tcpAddrStr))
                {
                    TcpAddress = line;
                }

                if (line.Contains(tcpMaskStr))
                {
                    TcpMask = line;
                }

                if (line.Contains(ipModeStr))
                {
                    IpMode = line;
                }
            }
            // Index 2 is the third comma-separated field. A key that never appears leaves an empty
            // string, and indexing it throws, so a clone file without these keys fails the whole
            // check.
            string ipadd = TcpAddress.Split(',')[2];
           string ip_add = GetFormatttedTCP_IP_Address(ipadd);
           string tcpMask = TcpMask.Split(',')[2];
           string sub_mask = GetFormatttedTCP_IP_Address(tcpMask);
           string ipMode = IpMode.Split(',')[2];
            commsparam.IP_Address = ip_add;
            commsparam.SubnetMask = sub_mask;
            commsparam.IPMode = ipMode;
            return commsparam;
        }
        private void ShowWarningMessage(string message)
        {
            // Invoke blocks until the dialog is closed on the UI thread, so the warning is seen
            // before the caller returns false.
            System.Windows.Application.Current.Dispatcher.Invoke(
            new System.Action(() =>
            {
                MessageDialog.Show("Evritor Firmware Manangement Tool", "Clone file - IP address integrity check", message,
                MessageDialogButtonGroup.Ok, MessageDialogResult.Ok, MessageDialogImage.Information, null);
            }));
        }
        private bool DoestheUserWantToContinueUpgradeWithRetainDeviceCommsUnchecked()
        {
            string message = "External clone file is loaded with retain device comms option unchecked.\nPlease verify that IP configuration of the clone file is compatible with the device's current network.\nIf incompatible, the device will become unavailable and the clone will fail.\n\rDo you want to continue the upgrade?";
            bool result = true;
            // Because Invoke is synchronous, the lambda has already written result before it is
            // returned. Any answer other than No, including the default Yes, lets the upgrade
            // continue.
            System.Windows.Application.Current.Dispatcher.Invoke(
            new System.Action(() =>
            {
                MessageDialogResult response = JaldeMex.BrandIdentity.Windows.MessageDialog.Show("Evritor Firmware Manangement Tool", "Clone file - Network compatibility", message,
                MessageDialogButtonGroup.YesNo, MessageDialogResult.Yes, MessageDialogImage.Information, null);
                if (response == MessageDialogResult.No)
                {
                   result = false;
                }
              }));
            return result;
        }

        /// <summary>
        /// Returns true when no selected device uploads a clone file with retain-comms off.
        /// Otherwise it returns the user's answer to a single prompt shown for the first such
        /// device.
        /// </summary>
        internal bool WarnTheUserIfRetainDeviceCommsUncheckedForNetworkCompatibility(ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            bool result = true;
            foreach (FirmwareUpgradeData deviceData in firmwareupgradedata)
            {
                if (deviceData.ConfigOptions == ConfigOptions.UploadNewConfig
                    && !deviceData.RetainDeviceCommsParameter
                    && deviceData.SelectForUpgrade == true)
                {
                    if (DoestheUserWantToContinueUpgradeWithRetainDeviceCommsUnchecked())
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
