/*
 * Creates one main window view model for the window's whole life and binds the window to it. As
 * the window closes, that view model stops device discovery.
 */
using System.ComponentModel;
using System.Windows;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.FirmwareManagementTool
{
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _mainWindowViewModel = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _mainWindowViewModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _mainWindowViewModel.OnClosing();
        }
    }
}
