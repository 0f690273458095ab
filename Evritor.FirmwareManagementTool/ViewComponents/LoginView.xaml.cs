/*
 * Code-behind for the login window. It creates its own LoginViewModel, gives that model this
 * window, binds to it, and exposes it through GetLoginViewModelInstance; both Cancel and
 * CloseLoginWindow just close the window.
 */
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        LoginViewModel loginViewModel;

        public LoginView()
        {
            InitializeComponent();

            loginViewModel = new LoginViewModel();
            loginViewModel.MainContentLoginPassword = this;
            // The DataContext is set after the window reference is handed over, so bindings see a
            // model that already holds it.
            DataContext = loginViewModel;
        }

        public LoginViewModel GetLoginViewModelInstance()
        {
            return loginViewModel;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void CloseLoginWindow()
        {
            Close();
        }
    }
}
