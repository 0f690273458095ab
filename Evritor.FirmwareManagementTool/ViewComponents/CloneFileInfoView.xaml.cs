using System.Windows;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// Asks, for the selected devices found in upgrade mode, what to do with their clone files.
    /// </summary>
    public partial class CloneFileInfoView : Window
    {
        public CloneFileInfoView(FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            InitializeComponent();
            DataContext = firmwareUpgradeOptionsViewModel;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
