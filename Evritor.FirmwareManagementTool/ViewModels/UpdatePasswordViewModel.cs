using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.SecurityManager;
using Microsoft.Win32;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// Changes the login password: the current one must match, and the new one passes the same
    /// checks as a new comms configuration password. Its hash replaces the one in the registry
    /// that the login compares with.
    /// </summary>
    public class UpdatePasswordViewModel : NewCommsConfigPasswordViewModel
    {
        public Window MainContentUpdatePassword
        {
            get { return MainContentNewCommsConfigPassword; }
            set { MainContentNewCommsConfigPassword = value; }
        }

        public UpdatePasswordViewModel()
        {
            ICommand checkNewPassword = PasswordNavigation;
            // The parameter holds the current, new and confirm password boxes and the message
            // label, in that order.
            PasswordNavigation = new DelegateCommand<object>(commandParameter =>
            {
                object[] values = (object[])commandParameter;
                HashAlgorithm hashAlgorithm = new HashAlgorithm();
                if (!hashAlgorithm.CompareIfTheHashesAreSameFoPassword(hashAlgorithm.GetHashUsingSHA256(((PasswordBox)values[0]).Password)))
                {
                    ((Label)values[3]).Content = "The current password is not correct.";
                    PasswordErrorMessage = "Visible";
                    return;
                }
                checkNewPassword.Execute(new[] { values[1], values[2], values[3] });
                if (NewPassword != string.Empty)
                {
                    using (RegistryKey registryKey = Registry.Users.CreateSubKey(@".DEFAULT\SOFTWARE\Evritor\IxteLix"))
                    {
                        registryKey.SetValue("PW", hashAlgorithm.GetHashUsingSHA256(NewPassword));
                    }
                }
            }, null);
        }
    }
}
