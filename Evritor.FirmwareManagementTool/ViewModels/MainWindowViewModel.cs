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
        private FirmwareUpgradeOptions _firmwareUpgradeOptions;
        private FirmwareUpgradeOptionsViewModel _firmwareUpgradeOptionsViewModel;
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
            if (info.TargetViewName == "FirmwareUpgradeOptions" && info.IsForward)
            {
                // The upgrade screen is made once and starts discovery; its view model shows
                // its dialogs over this window's content.
                if (_firmwareUpgradeOptions == null)
                {
                    _firmwareUpgradeOptions = new FirmwareUpgradeOptions();
                    _firmwareUpgradeOptionsViewModel = (FirmwareUpgradeOptionsViewModel)_firmwareUpgradeOptions.DataContext;
                    _firmwareUpgradeOptionsViewModel.MainWindowDataContext = this;
                    ShellNotify = _firmwareUpgradeOptionsViewModel.ShellNotify;
                }
                MainContent = _firmwareUpgradeOptions;
            }
            else
            {
                MainContent = _startPage;
            }
        }

        /// <summary>
        /// Called as the main window closes: discovery stops.
        /// </summary>
        public void OnClosing()
        {
            _firmwareUpgradeOptionsViewModel?.StopZeroConfService();
        }
    }
}
