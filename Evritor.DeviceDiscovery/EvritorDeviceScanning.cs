using System;
using ZalviZa;
using Evritor.UpgradeUtility;
namespace Evritor.DeviceDiscovery
{
    /// <summary>
    /// Reads one device's status and host name over HTTP; when either is missing, it switches the
    /// device's web server on through the OPC server and reads again. One instance serves every
    /// host of a scan, so _deviceStatus and _opcRoot carry over between calls.
    /// </summary>
    public class EvritorDeviceScanning
    {
        private ZalviZa.SyderelOPCManager syderelOPCManager;
        private HTTPservice httpService;
        private DeviceStatus _deviceStatus;
        private string _opcRoot = string.Empty;

        public EvritorDeviceScanning()
        {
            // A failure here leaves both fields null; PeformEvritorDeviceNetworkScan then skips
            // the OPC path and the HTTP reads return null.
            try
            {
                syderelOPCManager = new ZalviZa.SyderelOPCManager();
                httpService = new HTTPservice();
            }
            catch (Exception ex)
            {
            }          
        }

        /// <summary>
        /// Returns null unless both a status object and a non-empty host name were obtained; any
        /// exception also yields null.
        /// </summary>
        public ScanEvritorDeviceInfoUpdate PeformEvritorDeviceNetworkScan(string ipAddress)
        {
            try
            {
                ScanEvritorDeviceInfoUpdate scaninfo = new ScanEvritorDeviceInfoUpdate();
                //Get the Status
                _deviceStatus = GetDeviceStatus(ipAddress);
                //Get the HostName
                string hostName = GetHostName(ipAddress);
                // The OPC path runs only when the direct HTTP reads came back incomplete, so
                // devices whose web server already answers are not touched.
                if (_deviceStatus == null || string.IsNullOrEmpty(hostName))
                {
                    if (syderelOPCManager != null && httpService != null)
                    {
                        //Load a OPCserver
                        LoadSyderelOPCServer();
                        //add port and device using IPaddress
                        AddPortusingIPAddress(ipAddress);

                        // _opcRoot is assigned only after AddPortAndDevice returns; if that call
                        // throws, the outer catch returns null.
                        if (!string.IsNullOrEmpty(_opcRoot))
                        {

                            //Enable HttpServer---> to get the device diagnostic or status  info
                            EnableHTTPServer(true);
                            //Get the Status
                            _deviceStatus = GetDeviceStatus(ipAddress);
                            //Get the HostName
                            hostName = GetHostName(ipAddress);
                            //Un load Selected OPC server
                            syderelOPCManager.UnLoadTheDevice(_opcRoot);
                        }
                    }
                    if (_deviceStatus != null && !string.IsNullOrEmpty(hostName))
                    {
                        scaninfo.deviceStatus = _deviceStatus;
                        scaninfo.HostName = hostName;
                        return scaninfo;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    if (_deviceStatus != null && !string.IsNullOrEmpty(hostName))
                    {
                        scaninfo.deviceStatus = _deviceStatus;
                        scaninfo.HostName = hostName;
                        return scaninfo;
                    }
                    else
                    {
                        return null;
                    }
                }             
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Load a OPC server
        /// </summary>
        private void LoadSyderelOPCServer()
        {
            try
            {
                LogManager.WriteMessage(" Loading the Syderel  OPC Server ...");
                syderelOPCManager.LoadOPCServer();               
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Error in  while Loading the OPC Server");            
            }
        }
        /// <summary>
        ///add port and device using IPaddress
        /// </summary>
        /// <param name="IPaddress"></param>
        public void AddPortusingIPAddress(string IPaddress)
        {
            // Replaces the manager made in the constructor, unloading the OPC server loaded on the
            // one it replaces, and loads the OPC server on the new instance before adding the port
            // and device.
            syderelOPCManager.UnLoadOPCServer();
            syderelOPCManager = new ZalviZa.SyderelOPCManager();
            syderelOPCManager.LoadOPCServer();
            syderelOPCManager.AddPortAndDevice("EPack_Evritor", "modbus_epack", IPaddress);
            _opcRoot = "EPack_Evritor.modbus_epack";
        }
        /// <summary>
        /// Enable HttpServer---> to get the device diagnostic or status  info
        /// </summary>
        /// <param name="enable"></param>
        private void EnableHTTPServer(bool enable)
        {
            try
            {
                LogManager.WriteMessage("Enabling Upgrade Service...");
                // "1" switches the device's web server on and "0" switches it off; errors are
                // swallowed so the status and host name reads still run.
                if (enable)
                {
                    syderelOPCManager.EnableDisableHTTPserver(_opcRoot, "1");
                }
                else
                {
                    syderelOPCManager.EnableDisableHTTPserver(_opcRoot, "0");
                }
            }
            catch (Exception ex)
            {
               

            }
        }
        //Get Device Status
        private DeviceStatus GetDeviceStatus(string IP_address)
        {
            if (httpService == null)
            {
                return null;
            }
            DeviceStatus deviceStatus = null;
            // Up to three attempts; stops at the first non-null status, otherwise returns null.
            for (int i = 0; i < 3; i++)
            {
                deviceStatus = httpService.GetDeviceStatus(IP_address);
                if (deviceStatus != null)
                {
                    break;
                }
            }
            return deviceStatus;
        }
        //Get HostName from Device.
        private string GetHostName(string IP_address)
        {
            if (httpService == null)
            {
                return null;
            }
            string hostName = string.Empty;
            // Up to three attempts; returns an empty string if every attempt failed, but null when
            // httpService is missing.
            for (int i = 0; i < 3; i++)
            {
                hostName = httpService.ReadUrlStringAndGetHostName(IP_address);
                if (!string.IsNullOrEmpty(hostName))
                {
                    break;
                }
            }
            return hostName;
        }
    }
}
