/*
 * Shows a splash window with the same software information as the about box, and checks whether at
 * least a minimum iTools version is recorded in the registry. ShowSplashScreen steps the progress
 * display through three fixed stages about one second apart, then closes the window.
 * CheckIfiToolsIsInstalled reads the first two dot-separated parts of the registry value as major
 * and minor numbers.
 */
using JaldeMex.BrandIdentity.AboutBox;
using JaldeMex.BrandIdentity.Controls.Extensions;
using JaldeMex.BrandIdentity.Windows;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// View model of the splash screen.
    /// </summary>
    public class SplashScreenViewModel
    {
        #region Public Functions

        /// <summary>
        /// Shows the splash screen of the tool.
        /// </summary>
        /// <returns></returns>
        public async Task ShowSplashScreen()
        {
            // The splash shows what the about box shows.
            SoftwareInfo softwareInfo = EPackAboutViewModel.GetViewModel();

            var progressInfo = new ProgressInfo();
            var splashScreen = new SplashScreen(softwareInfo, progressInfo);

            // Animations are turned off before the window is shown. The progress steps are timed
            // delays and do not follow any real loading.
            ControlExtensions.DisableAllAnimations = true;
            splashScreen.Show();

            progressInfo.UpdateProgress(10, "Loading Discovery Modules");

            await Task.Delay(1000);

            progressInfo.UpdateProgress(50, "Loading Upgrade Modules");


            await Task.Delay(1000);

            progressInfo.UpdateProgress(100, "Loading completed");

            await Task.Delay(1000);

            splashScreen.Close(true);
        }

        /// <summary>
        /// Checks if i tools is installed.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfiToolsIsInstalled()
        {
            int minMajorVersion = 9;
            int minMinorVersion = 87;
            try
            {
                using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Evritor\Install History\iTools", false);
               // The key's default value is read. A missing key or value, or a version with fewer
               // than two numeric parts, throws, and the method returns false.
               string version = key.GetValue(null).ToString();
                string[] strings = version.Split('.');

                int majorVersion = int.Parse(strings[0]);
                int minorVerion = int.Parse(strings[1]);

                // Example: 10.0 passes on the major number; 9.87 and 9.90 pass on the minor
                // number; 9.86 and 8.99 fail.
                if(majorVersion > minMajorVersion)
                {
                    return true;
                }
                else if(majorVersion == minMajorVersion)
                {
                    if(minorVerion >= minMinorVersion)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch(Exception ex)
            {

            }

            return false;
        }

        #endregion
    }
}
