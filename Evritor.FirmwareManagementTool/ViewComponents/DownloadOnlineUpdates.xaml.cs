/*
 * A window over a view model built from the upgrade options view model; its public methods and
 * button handlers only forward to that view model. Closing from the title bar is cancelled and
 * turned into Hide, and OK hides the window too, so the same window and its view model's state
 * live on between showings.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// The firmware that the online index lists, to download. One instance is shown again and
    /// again: closing it only hides it.
    /// </summary>
    public partial class DownloadOnlineUpdates : Window
    {
        private readonly DownloadOnlineUpdatesViewModel _downloadOnlineUpdatesViewModel;

        public DownloadOnlineUpdates(FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            InitializeComponent();
            _downloadOnlineUpdatesViewModel = new DownloadOnlineUpdatesViewModel(firmwareUpgradeOptionsViewModel);
            DataContext = _downloadOnlineUpdatesViewModel;
        }

        public Task<bool> CheckForUpdates()
        {
            return _downloadOnlineUpdatesViewModel.CheckForUpdates();
        }

        public void UpdateDeviceinfowithUPFfile(string selectedValue, int selectedIndex)
        {
            _downloadOnlineUpdatesViewModel.UpdateDeviceinfowithUPFfile(selectedValue, selectedIndex);
        }

        private void DownloadOption_Click(object sender, RoutedEventArgs e)
        {
            _downloadOnlineUpdatesViewModel.EnableDisableDownloadButton();
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            _downloadOnlineUpdatesViewModel.download();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _downloadOnlineUpdatesViewModel.OnOkButtonPressed();
            // The window is hidden rather than closed, so later calls to CheckForUpdates and
            // UpdateDeviceinfowithUPFfile still reach a live view model.
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Without the cancel the window would close for good, and showing it again would throw
            // InvalidOperationException.
            e.Cancel = true;
            Hide();
        }
    }
}
