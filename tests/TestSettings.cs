using System.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritor.Tests
{
    /// <summary>Writes an application setting the way UserConfigSettings does.</summary>
    internal static class TestSettings
    {
        public static void Set(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing first matters because Add on an existing key appends to the old value
            // instead of replacing it.
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, later reads would keep the cached section and miss the new
            // value.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
