using Evritor.FirmwareManagementTool.ViewModels;
using System.Windows;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// Interaction logic for NewCommsConfigPassword.xaml
    /// </summary>
    public partial class NewCommsConfigPassword : Window
    {
        NewCommsConfigPasswordViewModel _newCommsConfigPasswordViewModel;

        /// <summary>
        /// The view model gets this window before becoming the DataContext, so it holds a reference
        /// back to the dialog as soon as bindings attach.
        /// </summary>
        public NewCommsConfigPassword()
        {
            _newCommsConfigPasswordViewModel = new NewCommsConfigPasswordViewModel();
            // The view model converts the OK button's password boxes and label itself.
            Resources["PasswordConverter"] = _newCommsConfigPasswordViewModel;
            InitializeComponent();

            _newCommsConfigPasswordViewModel.MainContentNewCommsConfigPassword = this;
            DataContext = _newCommsConfigPasswordViewModel;

        }
        /// <summary>
        /// Returns the instance the bindings edit, not a copy of its state.
        /// </summary>
        public NewCommsConfigPasswordViewModel GetNewCommsConfigPasswordViewModelInstance()
        {
            return _newCommsConfigPasswordViewModel;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Closes this password dialog, for code that holds the window.
        /// </summary>
        public void CloseNewCommsConfigPasswordWindow()
        {
            Close();
        }
    }
}
