using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.Model;
using Evritor.FirmwareManagementTool.Shared;
using Evritor.FirmwareManagementTool.ViewComponents;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// The main window: it shows the start page, and its Navigation command swaps in the screen
    /// that a NavigationInfo names.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        private StartPage _startPage;
        private ShellNotificationData _shellNotify = new ShellNotificationData();

        public MainWindowViewModel()
        {
            _startPage = new StartPage();
            MainContent = _startPage;
            Navigation = new DelegateCommand<NavigationInfo>(Navigate, info => info != null);
        }

        /// <summary>
        /// The device and upgrade counts the status bar shows.
        /// </summary>
        public ShellNotificationData ShellNotify
        {
            get { return _shellNotify; }
            set { _shellNotify = value; Notify("ShellNotify"); }
        }

        private void Navigate(NavigationInfo info)
        {
            if (info.TargetViewName == "StartPage" || !info.IsForward)
            {
                MainContent = _startPage;
            }
        }

        /// <summary>
        /// Called as the main window closes.
        /// </summary>
        public void OnClosing()
        {
        }
    }
}
