using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Evritor.CommonServices;
using Evritor.DeviceDiscovery;
using Evritor.DeviceStandIn;
using Xunit;

namespace Evritor.Tests
{
    /// <summary>One device stand-in on 127.0.0.2 for every test of this class.</summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// Shared by every test in DeviceTests. It stores the files it receives in a fresh
        /// temporary folder, which tests read back.
        /// </summary>
        public readonly Device Device;

        public StandInFixture()
        {
            // These values are the ones the tests assert on: serial 1234567, type id E1A1, boot
            // V504, firmware V413 and host name epack-1.
            Device = new Device { Address = "127.0.0.2", TypeId = "E1A1", Serial = "1234567", Boot = "V504", Firmware = "V413", DeviceVersion = "V413", Mode = "operating", HostName = "epack-1", Folder = Directory.CreateTempSubdirectory().FullName };
            Device.Start();
        }

        public void Dispose()
        {
            // Runs after the last test of the class and shuts the device down.
            Device.Dispose();
        }
    }

    public class DeviceTests : IClassFixture<StandInFixture>
    {
        private readonly Device device;

        public DeviceTests(StandInFixture fixture)
        {
            device = fixture.Device;
            // xUnit builds a new DeviceTests for each test, so this undoes any fup or config mode
            // a previous test left on the shared device.
            device.Mode = "operating";
        }

        /// <summary>Runs a scan as NetworkScanningViewModel drives it and gathers the devices its events carry.</summary>
        private static (List<ScanEvritorDeviceInfoUpdate> devices, List<string> messages) Scan(string from, string to, Action<NetworkScanning> whileRunning = null, NetworkScanning scanning = null)
        {
            var devices = new List<ScanEvritorDeviceInfoUpdate>();
            var messages = new List<string>();
            // done is set by the completion message or by an abort. pinging is set once the ping
            // phase reports, which is when the whileRunning hook may run.
            var done = new ManualResetEventSlim();
            var pinging = new ManualResetEventSlim();
            scanning ??= new NetworkScanning();
            // An aborted scan never sends the completion message, so the abort message must also
            // release done.
            scanning.networkScanningPingInfoEvent += info => { lock (messages) messages.Add(info.ProgressInfo); if (info.ProgressInfo.StartsWith("Pinging")) pinging.Set(); if (info.ProgressInfo.EndsWith("Aborted")) done.Set(); };
            // Modbus progress is ignored here; OnlyAModbusAnswerCountsAsAModbusDevice subscribes
            // its own handler to that event.
            scanning.networkScanningModbusInfoEvent += info => { };
            scanning.networkScanningEvritorDeviceInfoEvent += info =>
            {
                lock (messages) messages.Add(info.ProgressInfo);
                // Only events that carry a device status count as devices, and each address is
                // kept once even if it is reported again.
                if (info.deviceStatus != null && !devices.Any(d => d.ipaddress == info.ipaddress))
                    devices.Add(new ScanEvritorDeviceInfoUpdate { deviceStatus = info.deviceStatus, HostName = info.HostName, ipaddress = info.ipaddress });
                if (info.ProgressInfo == "Evritor devices scanning completed.")
                    done.Set();
            };
            scanning.OnScanAction(from, to, "1000");
            scanning.OnModbusScanAction();
            // The hook runs only if pinging starts within 10 s. Otherwise it is skipped and the
            // test relies on done alone.
            if (whileRunning != null && pinging.Wait(TimeSpan.FromSeconds(10)))
                whileRunning(scanning);
            // A scan must finish or abort within 60 s; otherwise this assertion fails instead of
            // the test hanging.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            return (devices, messages);
        }

        [Fact]
        public void NetworkScanReportsTheDeviceInItsRange()
        {
            var (devices, messages) = Scan("127.0.0.2", "127.0.0.3");
            ScanEvritorDeviceInfoUpdate found = Assert.Single(devices);
            Assert.Equal("127.0.0.2", found.ipaddress);
            Assert.Equal("epack-1", found.HostName);
            Assert.Equal("1234567", found.deviceStatus.status.sn);
            Assert.Equal("E1A1", found.deviceStatus.status.deviceID);
            Assert.Equal("V413", found.deviceStatus.version.device);
            Assert.Equal("V504", found.deviceStatus.version.boot);
        }

        [Fact]
        public void NetworkScanOfAnEmptyRangeCompletesWithNoDevice()
        {
            // The same NetworkScanning is reused so that a second scan over an empty range shows
            // no device from the first. A reversed range (from above to) must still report
            // completion.
            var scanning = new NetworkScanning();
            Assert.Single(Scan("127.0.0.2", "127.0.0.3", scanning: scanning).devices);
            var (devices, messages) = Scan("127.0.0.5", "127.0.0.6", scanning: scanning);
            Assert.Empty(devices);
            Assert.Contains("Evritor devices scanning completed.", messages);
            Assert.Contains("Evritor devices scanning completed.", Scan("127.0.0.6", "127.0.0.5").messages);
        }

        [Fact]
        public void OnlyAModbusAnswerCountsAsAModbusDevice()
        {
            // 127.0.0.3 closes each connection on port 502 at once, 127.0.0.4 never answers.
            var closing = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.3"), 502);
            // The silent listener accepts connections and never writes, and held keeps those
            // clients open so the connections stay pending.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.4"), 502);
            closing.Start();
            silent.Start();
            var held = new List<System.Net.Sockets.TcpClient>();
            // Background threads do not keep the process alive. Stop in the finally block makes
            // the blocking accept throw, which ends each loop.
            new Thread(() => { try { while (true) closing.AcceptTcpClient().Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
            new Thread(() => { try { while (true) held.Add(silent.AcceptTcpClient()); } catch (Exception) { } }) { IsBackground = true }.Start();
            var scanning = new NetworkScanning();
            int modbusDevices = 0;
            // Keeps the last count reported.
            scanning.networkScanningModbusInfoEvent += info => modbusDevices = info.NoofModbusDevicesFound;
            try
            {
                // Three addresses are scanned, but only the device on .2 gives a Modbus answer.
                // The closed connection and the silent one must not count.
                Assert.Single(Scan("127.0.0.2", "127.0.0.4", scanning: scanning).devices);
                Assert.Equal(1, modbusDevices);
            }
            finally
            {
                // Frees port 502 on both addresses for later tests, even when an assertion fails.
                closing.Stop();
                silent.Stop();
                held.ForEach(client => client.Close());
            }
        }

        [Fact]
        public void CancelStopsTheScan()
        {
            // The wide range gives the ping phase time to be cancelled once it starts. The abort
            // message appears and the completion message never does.
            var (devices, messages) = Scan("127.0.0.10", "127.0.0.254", scanning => scanning.CancelNetworkScanning());
            Assert.Contains("Scan using Ping Mechanism Aborted", messages);
            Assert.DoesNotContain("Evritor devices scanning completed.", messages);
        }

        [Fact]
        public void DeviceStatusIsReadOverHttp()
        {
            var http = new HttpManager();
            Evritor.CommonServices.DeviceStatus status = http.GetDeviceStatus("127.0.0.2");
            Assert.Equal("1234567", status.status.sn);
            Assert.Equal("V413", status.version.firmware);
            // An address with nothing listening yields null even after the retries.
            Assert.Null(http.GetDeviceStatusWithAutoRetries("127.0.0.9"));
            Assert.False(http.IsDeviceInFUPMode("127.0.0.2"));
            // Mode changes on the shared device show up at once in the HTTP calls.
            device.Mode = "fup";
            Assert.True(http.IsDeviceInFUPMode("127.0.0.2"));
            Assert.False(http.IsDeviceInConfigMode("127.0.0.2"));
            device.Mode = "config";
            Assert.True(http.IsDeviceInConfigMode("127.0.0.2"));
            Assert.False(http.IsTheFirmwareBad("firmware", "127.0.0.2"));
            device.Firmware = "bad";
            Assert.True(http.IsTheFirmwareBad("firmware", "127.0.0.2"));
            // Restores the firmware so later tests read V413 again.
            device.Firmware = "V413";

            ScanEvritorDeviceInfoUpdate scan = new EvritorDeviceScanning().PeformEvritorDeviceNetworkScan("127.0.0.2");
            Assert.Equal("epack-1", scan.HostName);
            Assert.Equal("E1A1", scan.deviceStatus.status.deviceID);
            Assert.Null(new EvritorDeviceScanning().PeformEvritorDeviceNetworkScan("127.0.0.9"));
        }

        [Fact]
        public void ResetAndBootUploadReachTheDevice()
        {
            var http = new HttpManager();
            // The count is read first because other tests may already have reset the shared
            // device.
            int resets = device.Resets;
            Assert.True(http.ResetInstrument("127.0.0.2"));
            Assert.Equal(resets + 1, device.Resets);

            string boot = Path.Combine(Directory.CreateTempSubdirectory().FullName, "BOOT.fup");
            // 5000 bytes of i*7 truncated to a byte, so the content repeats with a period of 256
            // rather than being uniform.
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(boot, content);
            Assert.True(http.UploadBootFileToDevice("127.0.0.2", boot));
            // The device keeps the upload under the same file name in its folder.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(device.Folder, "BOOT.fup")));
        }

        [Fact]
        public void FirmwareFilesAreSentOverTftp()
        {
            string package = Directory.CreateTempSubdirectory().FullName;
            // The firmware is 128*600+17 = 76817 bytes, 17 bytes past a multiple of 128. The
            // device file is 384 bytes, exactly 3*128.
            byte[] firmware = Enumerable.Range(0, 128 * 600 + 17).Select(i => (byte)(i * 13)).ToArray();
            byte[] deviceFile = Enumerable.Range(0, 128 * 3).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(package, "fw.bin"), firmware);
            File.WriteAllBytes(Path.Combine(package, "dev.bin"), deviceFile);
            var settings = new UserConfigSettings { TftpRetryWaitTime = "abc" };
            // A non-numeric retry wait is rejected with this message, including its leading space.
            Assert.Equal(" Timeout must be a whole number of seconds", ((System.ComponentModel.IDataErrorInfo)settings)["TftpRetryWaitTime"]);
            settings.TftpRetryWaitTime = "1";
            // A fresh settings object reads "1", so the setter stores the value beyond the
            // instance.
            Assert.Equal("1", new UserConfigSettings().TftpRetryWaitTime);
            var tftp = new TftpManager();

            // The "firmware" kind is stored on the device as iap.app and the "device" kind as
            // epack.app.
            Assert.True(tftp.DoTFTPUpgrade(package, "firmware", "127.0.0.2", "fw.bin"));
            Assert.Equal(firmware, File.ReadAllBytes(Path.Combine(device.Folder, "iap.app")));
            Assert.True(tftp.DoTFTPUpgrade(package, "device", "127.0.0.2", "dev.bin"));
            Assert.Equal(deviceFile, File.ReadAllBytes(Path.Combine(device.Folder, "epack.app")));

            // A transfer to an address with no device returns false.
            Assert.False(tftp.DoTFTPUpgrade(package, "firmware", "127.0.0.9", "fw.bin"));
        }
    }
}
