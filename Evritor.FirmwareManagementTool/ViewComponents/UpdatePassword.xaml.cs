using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// Interaction logic for UpdatePassword.xaml
    /// </summary>
    public partial class UpdatePassword : Window
    {
        UpdatePasswordViewModel updatePasswordViewModel;

        /// <summary>
        /// The view model gets this window before it becomes the DataContext, so it holds a
        /// reference back to the dialog from the start.
        /// </summary>
        public UpdatePassword()
        {
            updatePasswordViewModel = new UpdatePasswordViewModel();
            // The view model converts the OK button's password boxes and label itself.
            Resources["PasswordConverter"] = updatePasswordViewModel;
            InitializeComponent();

            updatePasswordViewModel.MainContentUpdatePassword = this;
            DataContext = updatePasswordViewModel;
        }

        /// <summary>
        /// Returns the instance the bindings edit, so callers read the dialog's live state.
        /// </summary>
        public UpdatePasswordViewModel GetUpdatePasswordViewModelInstance()
        {
            return updatePasswordViewModel;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Closes this update-password dialog, for code that holds the window.
        /// </summary>
        public void CloseUpdatePasswordWindow()
        {
            Close();
        }
    }
}
