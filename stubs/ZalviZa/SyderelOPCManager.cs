// Plain stand-in for ZalviZa.SyderelOPCManager, the COM class of the configuration suite's local
// OPC server, which commands the devices. The server is not rebuilt: this keeps, for all instances
// of the process, the ports and devices that are added until they are unloaded, the comms
// parameters written to them and their mode, and raises its log event for every command. It does
// not talk to any device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalviZa
{
    public class SyderelOPCManager
    {
        private class Device
        {
            public string Ip = string.Empty, Address = "1", Mode = "Auto", Baud = "19200", HttpServer = "0", State = "operating";
            /// <summary>255.255.255.0, written as a number as clone files hold addresses.</summary>
            public string SubnetMask = "4294967040", IPMode = "0";
            public Dictionary<string, string> Items = new Dictionary<string, string>();
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        private static readonly HashSet<string> Ports = new HashSet<string>();
        private static bool serverLoaded;

        public event _ISyderelOPCEvents_SyderelOPCOnLogUpdateEventHandler SyderelOPCOnLogUpdate;

        /// <summary>
        /// As with the COM server, a failing event sink does not fail the command.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                SyderelOPCOnLogUpdate?.Invoke(message);
            }
            catch (Exception)
            {
            }
        }

        private Device Find(string root)
        {
            lock (Sync)
            {
                if (!serverLoaded)
                    throw new InvalidOperationException("The OPC server is not loaded");
                if (root == null || !Devices.TryGetValue(root, out Device device))
                    throw new ArgumentException("No device is loaded at " + root);
                return device;
            }
        }

        public void LoadOPCServer() { lock (Sync) serverLoaded = true; Log("OPC server loaded"); }

        public void UnLoadOPCServer()
        {
            lock (Sync) { serverLoaded = false; Devices.Clear(); Ports.Clear(); }
            Log("OPC server unloaded");
        }

        public void AddPortAndDevice(string portName, string deviceName, string ipAddress)
        {
            lock (Sync)
            {
                if (!serverLoaded)
                    throw new InvalidOperationException("The OPC server is not loaded");
                Ports.Add(portName);
                Devices[portName + "." + deviceName] = new Device { Ip = ipAddress };
            }
            Log("Added " + portName + "." + deviceName + " at " + ipAddress);
        }

        public void AddPortAndDeviceForSimulation(string deviceName, string cloneFile, out string opcPath)
        {
            opcPath = "SIMULATION." + deviceName;
            lock (Sync)
            {
                if (!serverLoaded)
                    throw new InvalidOperationException("The OPC server is not loaded");
                if (!File.Exists(cloneFile))
                    throw new FileNotFoundException("Clone file not found", cloneFile);
                Device device = new Device();
                ReadClone(cloneFile, device);
                Devices[opcPath] = device;
            }
            Log("Simulated " + opcPath + " from " + cloneFile);
        }

        public void UnLoadTheDevice(string opcRoot)
        {
            lock (Sync)
                if (!Devices.Remove(opcRoot ?? string.Empty))
                    throw new ArgumentException("No device is loaded at " + opcRoot);
            Log("Unloaded " + opcRoot);
        }

        public void UnLoadThePort(string portName)
        {
            lock (Sync)
            {
                if (!Ports.Remove(portName ?? string.Empty))
                    throw new ArgumentException("No port " + portName);
                foreach (string root in Devices.Keys.Where(k => k.StartsWith(portName + ".")).ToList())
                    Devices.Remove(root);
            }
            Log("Unloaded port " + portName);
        }

        public void PurgeBadDevices()
        {
            lock (Sync)
                foreach (string root in Devices.Where(d => d.Value.State == "bad").Select(d => d.Key).ToList())
                    Devices.Remove(root);
            Log("Purged bad devices");
        }

        public void FindOPCPath(string serialNo, string ipAddress, out string opcPath)
        {
            lock (Sync)
                opcPath = Devices.Where(d => d.Value.Ip == ipAddress).Select(d => d.Key).FirstOrDefault() ?? string.Empty;
            Log("Find " + serialNo + " at " + ipAddress + ": " + opcPath);
        }

        public void EnableDisableHTTPserver(string opcRoot, string enable) { Find(opcRoot).HttpServer = enable; Log("HTTP server of " + opcRoot + ": " + enable); }

        public void EnableDisableHTTPserverLevel2(string opcRoot, string enable, string passCode) { EnableDisableHTTPserver(opcRoot, enable); }

        public void PutTheDeviceIntoConfigMode(string opcRoot) { Find(opcRoot).State = "config"; Log(opcRoot + " in config mode"); }

        public void PutTheDeviceIntoConfigModeLevel2(string opcRoot, string passCode) { PutTheDeviceIntoConfigMode(opcRoot); }

        public void PutTheDeviceIntoFUPMode(string opcRoot, string passCode) { Find(opcRoot).State = "fup"; Log(opcRoot + " in firmware upgrade mode"); }

        public void PutTheDeviceIntoFUPModeLevel2(string opcRoot, string passCode) { PutTheDeviceIntoFUPMode(opcRoot, passCode); }

        public void DisableCommunicationCommand(string opcRoot) { Find(opcRoot).State = "operating"; Log(opcRoot + " communication command disabled"); }

        public void ReLoadAddressSpace(string opcRoot) { Find(opcRoot); Log(opcRoot + " address space reloaded"); }

        public void ReadOPCItemValue(string opcRoot, string item, out string value)
        {
            Find(opcRoot).Items.TryGetValue(item, out value);
            value = value ?? "0";
        }

        public void ReadCOMMSParameters(string opcRoot, out string address, out string mode, out string baud)
        {
            Device device = Find(opcRoot);
            address = device.Address; mode = device.Mode; baud = device.Baud;
        }

        public void ReadCOMMSParametersLevel2(string opcRoot, out string address, out string mode, out string baud, string passCode)
        {
            ReadCOMMSParameters(opcRoot, out address, out mode, out baud);
        }

        public void WriteCOMMSParameters(string opcRoot, string address, string mode, string baud)
        {
            Device device = Find(opcRoot);
            device.Address = address; device.Mode = mode; device.Baud = baud;
            Log(opcRoot + " comms parameters written");
        }

        public void WriteCOMMSParametersLevel2(string opcRoot, string address, string mode, string baud, string passCode)
        {
            WriteCOMMSParameters(opcRoot, address, mode, baud);
        }

        /// <summary>
        /// The clone holds the device's comms parameters and OPC items, one "name,type,value" a
        /// line; addresses are written as numbers, as clone files hold them. An item restored under
        /// a comms name the device writes itself, such as its IP address, is not written twice.
        /// </summary>
        public void GetCloneFileFromDevice(string opcRoot, string cloneFile, out string status)
        {
            Device device = Find(opcRoot);
            var lines = new List<string> { "Comms.Address,0," + device.Address, "Comms.Mode,0," + device.Mode, "Comms.Baud,0," + device.Baud, "Comms.Subnet_Mask,0," + device.SubnetMask, "Comms.IPMode,0," + device.IPMode };
            if (System.Net.IPAddress.TryParse(device.Ip, out System.Net.IPAddress ip))
                lines.Add("Comms.IP_address,0," + ip.GetAddressBytes().Aggregate(0L, (sum, part) => sum * 256 + part));
            lines.AddRange(device.Items.Where(i => !lines.Any(l => l.StartsWith(i.Key + ","))).Select(i => i.Key + ",0," + i.Value));
            File.WriteAllLines(cloneFile, lines);
            status = cloneFile;
            Log("Clone of " + opcRoot + " saved to " + cloneFile);
        }

        public void GetCloneFileFromDeviceLevel2(string opcRoot, string cloneFile, out string status, string passCode)
        {
            GetCloneFileFromDevice(opcRoot, cloneFile, out status);
        }

        public void RestoreCloneFromFileToDevice(string cloneFile, string opcRoot)
        {
            ReadClone(cloneFile, Find(opcRoot));
            Log("Clone " + cloneFile + " restored to " + opcRoot);
        }

        public void RestoreCloneFromFileToDeviceLevel2(string cloneFile, string opcRoot, string passCode)
        {
            RestoreCloneFromFileToDevice(cloneFile, opcRoot);
        }

        private static void ReadClone(string cloneFile, Device device)
        {
            foreach (string line in File.ReadAllLines(cloneFile))
            {
                string[] parts = line.Split(new[] { ',' }, 3);
                if (parts.Length < 3)
                    continue;
                if (parts[0] == "Comms.Address") device.Address = parts[2];
                else if (parts[0] == "Comms.Mode") device.Mode = parts[2];
                else if (parts[0] == "Comms.Baud") device.Baud = parts[2];
                else if (parts[0] == "Comms.Subnet_Mask") device.SubnetMask = parts[2];
                else if (parts[0] == "Comms.IPMode") device.IPMode = parts[2];
                else device.Items[parts[0]] = parts[2];
            }
        }

        public void ReloadIDMRegistryInfo() { Log("IDM registry information reloaded"); }

        /// <summary>
        /// The stand-in holds no device drivers, so it answers "false" and the package's own
        /// driver installer runs.
        /// </summary>
        public void IsIDMInstalled(string deviceType, string version, out string installed)
        {
            installed = "false";
            Log("IDM " + deviceType + " " + version + " is not installed");
        }
    }
}
