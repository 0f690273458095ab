using System.Windows;
using Evritor.FirmwareManagementTool.ViewModels;
using JaldeMex.BrandIdentity.Windows;

namespace Evritor.FirmwareManagementTool
{
    /// <summary>
    /// Shows the splash, then checks that the configuration suite the tool needs is installed:
    /// without it the user is told and the program ends; with it the main window opens.
    /// </summary>
    public partial class App : Application
    {
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            SplashScreenViewModel splashScreenViewModel = new SplashScreenViewModel();
            await splashScreenViewModel.ShowSplashScreen();

            if (!splashScreenViewModel.CheckIfiToolsIsInstalled())
            {
                MessageDialog.Show("Evritor Firmware Manangement Tool", "iTools not installed",
                    "IxteLix needs iTools V9.87 or later. Please install iTools and start IxteLix again.",
                    MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Error);
                Shutdown();
                return;
            }

            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
        }
    }
}
