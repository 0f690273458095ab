/*
 * A dialog window bound to a view model it creates itself. Callers reach that view model through
 * the getter to learn when the package is unpacked, and close the window through the public
 * method.
 */
using System.Windows;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// The dialog that asks for the special boot upgrade package.
    /// </summary>
    public partial class BootUpgradeSpecialUpfFileView : Window
    {
        private readonly BootUpgradeSpecialUpfFileViewModel _bootUpgradeSpecialUpfFileViewModel = new BootUpgradeSpecialUpfFileViewModel();

        public BootUpgradeSpecialUpfFileView(FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsViewModel)
        {
            InitializeComponent();
            DataContext = _bootUpgradeSpecialUpfFileViewModel;
        }

        /// <summary>
        /// This is the same instance as DataContext, so a handler added to its event hears the
        /// dialog's Start.
        /// </summary>
        public BootUpgradeSpecialUpfFileViewModel GetBootUpgradeSpecialUpfFileViewModelInstance()
        {
            return _bootUpgradeSpecialUpfFileViewModel;
        }

        public void CloseBootUpgradeSpecialUpfFileViewWindow()
        {
            Close();
        }
    }
}
