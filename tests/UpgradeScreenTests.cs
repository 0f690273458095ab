/*
 * xUnit tests for the upgrade screen's pieces: downloading the device index over HTTP, checking
 * scan inputs, deriving a default scan range from an adapter's address and mask, unpacking an
 * upgrade package, the clone-file IP conflict check, and keeping templates across view model
 * instances. Each test builds its own inputs, such as a loopback listener, temporary folders or a
 * unique template name. The download and template tests depend on files that outlive the objects
 * under test, so a later object must see what an earlier one wrote.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.Model;
using Evritor.FirmwareManagementTool.ModelServices;
using Evritor.FirmwareManagementTool.ViewModels;
using Evritor.UpgradeUtility;
using Xunit;

namespace Evritor.Tests
{
    public class UpgradeScreenTests
    {
        [Fact]
        public void CheckForUpdatesDownloadsTheIndex()
        {
            // The listener answers exactly two requests, in order, on loopback port 18080.
            // HttpListener prefixes must end with a slash.
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:18080/firmware/");
            server.Start();
            // A background thread lets the test call the client while the listener blocks.
            // IsBackground keeps a missing second request from holding the process open.
            new Thread(() =>
            {
                // GetContext blocks until a request arrives; the first request gets the whole
                // index.
                HttpListenerContext request = server.GetContext();
                byte[] index = System.Text.Encoding.ASCII.GetBytes("[General]\r\nNumDevices=0\r\n");
                request.Response.OutputStream.Write(index, 0, index.Length);
                request.Response.Close();
                // The next download breaks off after its first bytes.
                request = server.GetContext();
                // The response announces 100 bytes but sends only 10, and Abort resets the
                // connection instead of closing it, so the client gets a short body.
                request.Response.ContentLength64 = 100;
                request.Response.OutputStream.Write(index, 0, 10);
                request.Response.OutputStream.Flush();
                request.Response.Abort();
            }) { IsBackground = true }.Start();
            var checkForUpdates = new CheckForUpdates();
            // Wait makes sure the index file is written before it is read back.
            checkForUpdates.DownloadINIfile("http://127.0.0.1:18080/firmware/itools_ver.txt").Wait();
            Assert.Equal("[General]\r\nNumDevices=0\r\n", File.ReadAllText(checkForUpdates.Directory_path + "\\" + "Deviceindex.ini"));

            // The cut-off download must report failure.
            Assert.False(checkForUpdates.DownloadINIfile("http://127.0.0.1:18080/firmware/itools_ver.txt").Result);
            server.Stop();
            // The file still holds the first index, so a failed download must not overwrite a good
            // one.
            Assert.Equal("[General]\r\nNumDevices=0\r\n", File.ReadAllText(checkForUpdates.Directory_path + "\\" + "Deviceindex.ini"));
        }

        [Fact]
        public void ScanInputsAreCheckedBeforeAScan()
        {
            var scan = new NetworkScanInfo
            {
                StartIPAddressField1 = "127", StartIPAddressField2 = "0", StartIPAddressField3 = "0", StartIPAddressField4 = "2",
                StartIPAddressField5 = "127", StartIPAddressField6 = "0", StartIPAddressField7 = "0", StartIPAddressField8 = "3", TimeOut = "1000"
            };
            var errors = (System.ComponentModel.IDataErrorInfo)scan;
            Assert.Equal(string.Empty, errors["TimeOut"]);
            Assert.True(scan.ScanEnableDisable);

            // A number under 500 gives an error message and disables scanning.
            scan.TimeOut = "400";
            Assert.Equal(" Timeout  should be  greater than 500 ms", errors["TimeOut"]);
            Assert.False(scan.ScanEnableDisable);
            // Non-numeric text raises no error but is replaced by "500".
            scan.TimeOut = "abc";
            Assert.Equal(string.Empty, errors["TimeOut"]);
            Assert.Equal("500", scan.TimeOut);

            // An invalid octet is cleared rather than flagged, yet scanning stays disabled while
            // the field is empty.
            scan.StartIPAddressField1 = "1x";
            Assert.Equal(string.Empty, errors["StartIPAddressField1"]);
            Assert.Equal(string.Empty, scan.StartIPAddressField1);
            Assert.False(scan.ScanEnableDisable);

            scan.StartIPAddressField1 = "127";
            scan.StartIPAddressField7 = "2";
            scan.StartIPAddressField3 = "1";
            Assert.Equal(string.Empty, errors["StartIPAddressField3"]);
            Assert.True(scan.ScanEnableDisable);
        }

        [Fact]
        public void DefaultScanRangeCoversTheAdaptersNetwork()
        {
            var scan = new NetworkScanInfo();
            new NetworkScanningViewModel(scan, new DeviceDiscoveryNotificationService(), null).UpdateStartIPandEndIP("192.168.1.37", "255.255.255.0");
            Assert.Equal("192.168.1.1", string.Join(".", scan.StartIPAddressField1, scan.StartIPAddressField2, scan.StartIPAddressField3, scan.StartIPAddressField4));
            Assert.Equal("192.168.1.254", string.Join(".", scan.StartIPAddressField5, scan.StartIPAddressField6, scan.StartIPAddressField7, scan.StartIPAddressField8));
            new NetworkScanningViewModel(scan, new DeviceDiscoveryNotificationService(), null).UpdateStartIPandEndIP("10.1.6.9", "255.255.252.0");
            Assert.Equal("10.1.7.254", string.Join(".", scan.StartIPAddressField5, scan.StartIPAddressField6, scan.StartIPAddressField7, scan.StartIPAddressField8));
        }

        [Fact]
        public void UpgradePackageWithAFolderIsUnpacked()
        {
            string package = Path.Combine(Directory.CreateTempSubdirectory().FullName, "V601.upf");
            using (var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
            {
                // A separate zero-length "docs/" entry marks a folder, which extraction must
                // create rather than write as a file.
                zip.CreateEntry("docs/");
                using (var writer = new StreamWriter(zip.CreateEntry("docs/changes.txt").Open()))
                    writer.Write("changes");
            }
            var viewModel = new FirmwareUpgradeOptionsViewModel();
            try
            {
                Assert.True(viewModel.UpdateFirmwareDatawithUPFfileInfo(package));
                Assert.Equal("changes", File.ReadAllText(Path.Combine(viewModel.GetTheNormalUpfFileExtractPath(), "docs", "changes.txt")));
            }
            finally
            {
                // Runs in finally so the service is stopped even when an assertion fails.
                viewModel.StopZeroConfService();
            }
        }

        [Fact]
        public void CloneFileAddressMustNotBeAnotherDevicesAddress()
        {
            string clone = Path.Combine(Directory.CreateTempSubdirectory().FullName, "device.uic");
            long address = (127L << 24) + 2;
            long mask = (255L << 24) + (255L << 16) + (255L << 8);
            // Each line has the form name,0,value.
            File.WriteAllLines(clone, new[] { "Comms.IP_address,0," + address, "Comms.Subnet_Mask,0," + mask, "Comms.IPMode,0,0" });
            var compatibility = new CloneFileCompatibility();
            // A device already using the clone's address is a conflict and returns false; another
            // address returns true.
            Assert.False(compatibility.CheckCloneFileIPConflictwithOtherEPackDevices(new CommsParameter { IP_Address = "127.0.0.2" }, clone));
            Assert.True(compatibility.CheckCloneFileIPConflictwithOtherEPackDevices(new CommsParameter { IP_Address = "127.0.0.3" }, clone));
        }

        [Fact]
        public void TemplatesAreSavedAndLoadedAgain()
        {
            // A random suffix keeps this run's template apart from stored ones.
            string name = "Line_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var editor = new FirmwareTemplateInfo();
            var templates = new ObservableCollection<FirmwareTemplateInfo>();
            var viewModel = new TemplateInfoViewModel(editor, templates);
            editor.TemplateName = name;
            editor.PassCode = "1234";
            editor.ConfigOptions = ConfigOptions.DefaultConfig;
            viewModel.AddCommand();

            var loaded = new ObservableCollection<FirmwareTemplateInfo>();
            var editor2 = new FirmwareTemplateInfo();
            // A new view model fills its collection from the stored templates.
            var restarted = new TemplateInfoViewModel(editor2, loaded);
            // The name comes back with each underscore doubled.
            FirmwareTemplateInfo template = Assert.Single(loaded, t => t.TemplateName == name.Replace("_", "__"));
            Assert.Equal(ConfigOptions.DefaultConfig, template.ConfigOptions);
            Assert.Equal("1234", template.PassCode);

            editor2.TemplateName = name + "E";
            editor2.PassCode = "5678";
            restarted.AddCommand();
            FirmwareTemplateInfo added = loaded.Last();
            // Removing only the newly added template must leave the earlier one in the collection.
            restarted.RemoveTemplateInfo(added, new ObservableCollection<FirmwareUpgradeData>());
            Assert.DoesNotContain(added, loaded);
            Assert.Contains(template, loaded);
        }
    }
}
