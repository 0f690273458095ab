/*
 * Checks how zero-config notifications become grid rows. The first test feeds argument lists
 * straight into the handler to cover family lookup, version formatting and status mapping. The
 * second announces a real DNS-SD service over multicast and waits for it to come back as an Add
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.ModelServices;
using Makaretu.Dns;
using Xunit;

namespace Evritor.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void DiscoveredDevicesBecomeRowsOfTheirFamily()
        {
            var service = new DeviceDiscoveryNotificationService();
            var raised = new List<(FirmwareUpgradeData row, ZeroConfigDevDisCoveryStatus status)>();
            service.DeviceDiscoveryInfoUpdateEvent += (row, status) => raised.Add((row, status));

            // Type id E1A1 maps to EPackLite, and software version 0413 becomes "V4.13" and 0x413.
            // The underscore in Line_1 is doubled, and this family starts with ConfIN.
            service.OnDataChangeDeviceDiscoveryNotificationService("1", "255", "0413", "1", "1234567", "E1A1", "341", "add", "502", "_modbus._tcp.", "127.0.0.2", "Line_1", "epack-1");
            var (added, addStatus) = Assert.Single(raised);
            Assert.Equal(ZeroConfigDevDisCoveryStatus.Add, addStatus);
            Assert.Equal("EPackLite", added.DeviceTypeForUpgradePlugin);
            Assert.Equal("EPackLite", added.DeviceInfo.Type);
            Assert.Equal("V4.13", added.DeviceInfo.FW);
            Assert.Equal(0x413, added.DeviceInfo.FWNumeric);
            Assert.Equal("127.0.0.2", added.DeviceInfo.IP);
            Assert.Equal("Line__1", added.DeviceInfo.Description);
            Assert.Equal(ConfigOptions.ConfIN, added.ConfigOptions);
            Assert.True(added.DeviceInfo.bPWSet);

            // E930 maps to EPC2000, which gets ConfigOptions.NA. The "update" and "delete" strings
            // map to their statuses.
            service.OnDataChangeDeviceDiscoveryNotificationService("1", "255", "0601", "1", "7654321", "E930", "341", "update", "502", "_modbus._tcp.", "127.0.0.3", "", "epc-1");
            service.OnDataChangeDeviceDiscoveryNotificationService("1", "255", "0601", "1", "7654321", "E930", "341", "delete", "502", "_modbus._tcp.", "127.0.0.3", "", "epc-1");
            // Type id FFFF belongs to no family, so this add raises nothing and only three events
            // are recorded.
            service.OnDataChangeDeviceDiscoveryNotificationService("1", "255", "0601", "1", "1111111", "FFFF", "341", "add", "502", "_modbus._tcp.", "127.0.0.4", "", "other");
            Assert.Equal(new[] { ZeroConfigDevDisCoveryStatus.Add, ZeroConfigDevDisCoveryStatus.Update, ZeroConfigDevDisCoveryStatus.Delete }, raised.Select(r => r.status));
            Assert.Equal("EPC2000", raised[1].row.DeviceTypeForUpgradePlugin);
            Assert.Equal(ConfigOptions.NA, raised[1].row.ConfigOptions);
        }

        /// <summary>
        /// Multicast stays on this machine only where loopback is the one interface up: .ci/run
        /// runs the tests in a network namespace of its own that holds only loopback.
        /// </summary>
        [Fact]
        public void ZeroConfigAnnouncementArrivesAsAnAdd()
        {
            // On a machine with any other interface up, the test returns early and so passes
            // without running.
            if (NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                return;
            var service = new DeviceDiscoveryNotificationService();
            var added = new ManualResetEventSlim();
            FirmwareUpgradeData row = null;
            // Only Add events are kept; later updates for the same instance are ignored.
            service.DeviceDiscoveryInfoUpdateEvent += (r, status) => { if (status == ZeroConfigDevDisCoveryStatus.Add) { row = r; added.Set(); } };
            service.StartZeroConfigService();

            // Instance epack-7 is offered on loopback, with the TXT keys the zero-config manager
            // reads.
            var profile = new ServiceProfile("epack-7", "_modbus._tcp", 502, new[] { IPAddress.Loopback });
            foreach (var (key, value) in new[] { ("typeid", "E1A1"), ("slno", "7777777"), ("swver", "0413"), ("hwver", "1"), ("vendorid", "341") })
                profile.AddProperty(key, value);
            using (var device = new ServiceDiscovery())
            {
                device.Advertise(profile);
                device.Announce(profile);
                // Disposing the ServiceDiscovery afterwards withdraws the announcement.
                Assert.True(added.Wait(TimeSpan.FromSeconds(20)));
            }
            service.StopZeroConfigService();
            Assert.Equal("7777777", row.DeviceInfo.SerialNumber);
            Assert.Equal("EPackLite", row.DeviceTypeForUpgradePlugin);
            // The address comes from the A record for the loopback advertisement.
            Assert.Equal("127.0.0.1", row.DeviceInfo.IP);
        }
    }
}
