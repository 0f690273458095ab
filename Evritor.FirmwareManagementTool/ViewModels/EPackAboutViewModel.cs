using System;
using System.Reflection;
using JaldeMex.BrandIdentity.AboutBox;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// What the about box and the splash show: product, version and copyright. Engineering
    /// builds put an "E" in front of the assembly version.
    /// </summary>
    public static class EPackAboutViewModel
    {
        public static SoftwareInfo GetViewModel()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = engineeringbuild.RunAsEngineering() ? "Engineering Build E" + version : "V" + version;
            return new SoftwareInfo("IxteLix", version,
                new Uri("pack://application:,,,/IxteLix;component/ModelServices/Resources/Images/EFMT_SplashImage.png"),
                new CopyrightInfo("Evritor", "2025"));
        }
    }
}
