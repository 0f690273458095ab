/*
 * Loads the three upgrade plug-in assemblies through MEF from a temporary folder, and checks which
 * device types the exports of each contract declare in their metadata. Host receives both import
 * lists through ComposeParts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritor.UpgradePluginContract;
using Xunit;

namespace Evritor.Tests
{
    public class PluginTests
    {
        /// <summary>Imports the plug-ins as PerformUpgrades declares them.</summary>
        private class Host
        {
            /// <summary>
            /// Each export is lazy, so its metadata can be read without creating the plug-in.
            /// </summary>
            [ImportMany(typeof(IBootUpgradePlugin))]
            public IEnumerable<Lazy<IBootUpgradePlugin, IFirmwareUpgradePluginMetadata>> bootUpgradePlugin { get; set; }

            [ImportMany(typeof(IFirmwareUpgradePlugin))]
            public IEnumerable<Lazy<IFirmwareUpgradePlugin, IFirmwareUpgradePluginMetadata>> firmwareUpgradePlugin { get; set; }
        }

        [Fact]
        public void PluginsInTheProgramFolderAreFoundByDeviceType()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Copying into a folder of their own means the DirectoryCatalog sees only these three
            // assemblies and not every DLL beside the tests.
            foreach (string plugin in new[] { "EvritorEPackLiteUpgradePlugin", "EvritorEPC2000UpgradePlugin", "EvritorEPackUpgradePlugin" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, plugin + ".dll"), Path.Combine(folder, plugin + ".dll"));
            var host = new Host();
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new DirectoryCatalog(folder));
            new CompositionContainer(catalog).ComposeParts(host);

            // Sorted because the catalog's order is not fixed. EPackLite exports both contracts,
            // EPC2000 only firmware and EPack only boot.
            Assert.Equal(new[] { "EPC2000", "EPackLite" }, host.firmwareUpgradePlugin.Select(p => p.Metadata.DeviceType).OrderBy(t => t, StringComparer.Ordinal));
            Assert.Equal(new[] { "EPack", "EPackLite" }, host.bootUpgradePlugin.Select(p => p.Metadata.DeviceType).OrderBy(t => t, StringComparer.Ordinal));
            // Reading Value creates the export, which must come from the EPackLite assembly.
            Assert.Equal("EvritorEPackLiteUpgradePlugin", host.firmwareUpgradePlugin.Single(p => p.Metadata.DeviceType == "EPackLite").Value.GetType().Assembly.GetName().Name);
        }
    }
}
