using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.Model;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// What every view model shares: the navigation and password commands, the collections the
    /// screens list, the content a view shows and the main window's view model.
    /// </summary>
    public class BaseViewModel : NotificationObject
    {
        private FrameworkElement _mainContent;

        public ICommand Navigation { get; set; }
        public ICommand ModifyPassword { get; set; }
        public ICommand PasswordNavigation { get; set; }

        public ObservableCollection<CommonServices.FirmwareUpgradeData> Firmwareupgradedata { get; set; } = new ObservableCollection<CommonServices.FirmwareUpgradeData>();
        public ObservableCollection<FirmwareTemplateInfo> FirmwareTemplateData { get; set; } = new ObservableCollection<FirmwareTemplateInfo>();
        public ObservableCollection<string> CheckForUpdatesComboboxItemsData { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<FirmwareOnlineUpdateInfo> FirmwareOnlineData { get; set; } = new ObservableCollection<FirmwareOnlineUpdateInfo>();

        /// <summary>
        /// The view that shows this view model; in the main window's view model, the screen it
        /// shows.
        /// </summary>
        public FrameworkElement MainContent
        {
            get { return _mainContent; }
            set { _mainContent = value; Notify("MainContent"); }
        }

        /// <summary>
        /// The main window's view model, whose content owns the dialogs.
        /// </summary>
        public BaseViewModel MainWindowDataContext { get; set; }
    }
}
