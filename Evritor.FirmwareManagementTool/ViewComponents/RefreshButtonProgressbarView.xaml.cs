/*
 * This window binds to a FirmwareUpgradeOptionsViewModel passed in by its creator rather than
 * making its own, so it shares that model's state.
 */
using Evritor.FirmwareManagementTool.ViewModels;
using System.Windows;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
       /// <summary>
       /// Interaction logic for RefreshButtonProgressbarView.xaml
       /// </summary>
       public partial class RefreshButtonProgressbarView : Window
    {
        FirmwareUpgradeOptionsViewModel _firmwareupgradeOptionsViewModel;

        public RefreshButtonProgressbarView(FirmwareUpgradeOptionsViewModel firmwareupgradeOptionsVM)
        {
            this.InitializeComponent();
            this._firmwareupgradeOptionsViewModel = firmwareupgradeOptionsVM;
            DataContext = _firmwareupgradeOptionsViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button only asks the view model to cancel the refresh; the window does not close
            // itself here.
            _firmwareupgradeOptionsViewModel.CancelDeviceStatusRefresh();
        }
    }
}
