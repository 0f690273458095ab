/*
 * Shows a timed splash screen and checks the registry for an install-history version of at least
 * 9.70.
 */
namespace Evritor.FirmwareManagementTool.ViewModels
{
    using System.Threading.Tasks;
    using System.Reflection;
    using System;
    using Microsoft.Win32;
    using ZallanexElectric.BrandIdentity.AboutBox;
    using ZallanexElectric.BrandIdentity.Windows;
    using ZallanexElectric.BrandIdentity.Controls.Extensions;

    public class SplashScreenViewModel
    {
        public async Task ShowSplashScreen()
        {
            // Create the software and copyright information
            string version = "V" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            SoftwareInfo softwareInfo = new SoftwareInfo("IxteLix", version, new Uri("pack://application:,,,/IxteLix;component/ModelServices/Resources/Images/EPack-Range-1PH-2PH-3PH-823x1024.png"), new CopyrightInfo("Evritor by Zallanex -Electric", "2018"));
            ProgressInfo progressInfo = new ProgressInfo();

            SplashScreen splashScreen = new SplashScreen(softwareInfo, progressInfo);
            ControlExtensions.DisableAllAnimations = true;
            splashScreen.Show();
            progressInfo.UpdateProgress(10.0, "Loading Discovery Modules");
            await Task.Delay(1000);
            progressInfo.UpdateProgress(50.0, "Loading Upgrade Modules");
            await Task.Delay(1000);
            progressInfo.UpdateProgress(100, "Loading completed");
            await Task.Delay(1000);
            splashScreen.Close(true);
        }

        /// <summary>
        /// Reads the default value of an install-history key under HKEY_LOCAL_MACHINE as
        /// major.minor and returns true for 9.70 or later. Examples: 10.0 and 9.71 give true, while
        /// 9.7 gives false because its minor part, 7, is below 70. A missing key or value, or text
        /// that does not parse, ends in the catch and gives false.
        /// </summary>
        public bool CheckIfiToolsIsInstalled()
        {
            int majorVersion = 9;
            int minorVersion = 70;
            try
            {

                using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Evritor\Install History\iTools", false);
                string[] keys = key.GetValueNames();
                string versionString=key.GetValue(null).ToString();

                string[] versionData = versionString.Split('.');
                int majorv = int.Parse(versionData[0]);
                int minorv = int.Parse(versionData[1]);

                if (majorv > majorVersion)
                    return true;
                else if (majorv == majorVersion)
                {
                    if (minorv >= minorVersion)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }
}
