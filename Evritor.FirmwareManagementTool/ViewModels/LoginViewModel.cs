/*
 * Backs a login screen that checks a user name and password before asking for the boot upgrade
 * package. The Navigation command receives the password box, hashes the typed name and then the
 * password with SHA-256, and passes each hash to HashAlgorithm's comparison methods. On success it
 * raises GetSpecialUpgradeUpfFileEventHandler; on failure it only logs and shows the error text.
 * ModifyPassword opens a modal password-change window. Two public helpers read a PW value under a
 * fixed key in the default user registry hive, and seed that value only when the key does not
 * exist yet.
 */
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.ViewComponents;
using Evritor.SecurityManager;
using Microsoft.Win32;
using JaldeMex.BrandIdentity.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using Evritor.UpgradeUtility;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// Raised when the special login succeeds, to ask for the boot upgrade package.
    /// </summary>
    public delegate void GetSpecialUpgradeUpfFileEvent();

    /// <summary>
    /// Login
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private string _username = string.Empty;
        /// <summary>
        /// Holds a visibility word, not message text: it starts as "Hidden", and the Navigation
        /// command sets it to "Visible" after a failed check and back to "Hidden" after a
        /// successful one.
        /// </summary>
        private string _loginErrorMessage = "Hidden";
        /// <summary>
        /// MainContentLoginPassword
        /// </summary>
        private Window _mainContentloginPassword;
        /// <summary>
        /// Update Password View
        /// </summary>
        private UpdatePassword updatePasswordView;
        /// <summary>
        /// Update Password view model
        /// </summary>
        private UpdatePasswordViewModel updatePasswordViewModel;
        /// <summary>
        /// Default password
        /// </summary>
        public const string defaultPassword = "-������B�.3�9�;\u001D)�<�9��m�����ѝ";
        public const string hashComputed_UserName = "�Uhl�\u001Ahm<7~\u007F�Y�ֵB�طT��\n�\u001C�\u00157�\u0004";
        /// <summary>
        /// WriteDefaultPasswordintoRegistry writes this as the PW registry value when it first
        /// creates the key.
        /// </summary>
        public const string hashComputed_Pword = "_N��N��\\jD�s�\u0005��\u001C�\u0019u���%B�����\u001B�";
        /// <summary>
        /// Get Special upgrade  file event
        /// </summary>
        public event GetSpecialUpgradeUpfFileEvent GetSpecialUpgradeUpfFileEventHandler;

        /// <summary>
        /// User Name
        /// </summary>
        public string UserName
        {
            get
            { return _username; }
            set
            {
                // A null assignment keeps the previous name but still raises the change
                // notification.
                if (value != null)
                {
                    _username = value;
                }
                this.Notify("UserName");
            }
        }

        /// <summary>
        /// Login Error Message
        /// </summary>
        public string LoginErrorMessage
        {
            get
            {
                return _loginErrorMessage;
            }
            set
            {
                // Same rule as UserName: null is ignored and the notification is still sent.
                if (value != null)
                {
                    _loginErrorMessage = value;
                }
                this.Notify("LoginErrorMessage");
            }
        }

        /// <summary>
        /// Main Window to show on the login page
        /// </summary>
        public Window MainContentLoginPassword
        {
            get
            {
                return _mainContentloginPassword;
            }
            set
            {
                _mainContentloginPassword = value;
                this.Notify("MainContentLoginPassword");
            }
        }
        /// <summary>
        /// This is a public field, not a property, so changing it raises no notification.
        /// WriteDefaultPasswordintoRegistry sets it to true when it creates the key.
        /// </summary>
        public bool IstheUserUsingDefaultPassword = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoginViewModel()
        {
            NavigateCommandAction();
        }

        /// <summary>
        /// Navigate Command Action
        /// </summary>
        private void NavigateCommandAction()
        {
            try
            {
                // The command parameter must be the PasswordBox itself, because ValidateLogin
                // reads its Password property directly instead of a bound string.
                Navigation = new DelegateCommand<object>(
                    delegate (object commandParamter)
                    {
                        if (ValidateLogin(commandParamter))
                        {
                            LoginErrorMessage = "Hidden";
                            //Boot Upgrade  -User Credentials  Validation -Success
                            LogManager.WriteMessage("Boot Upgrade  -User Credentials  Validation -Success");
                            // The event is invoked directly, so a subscriber has to be attached
                            // before this command can succeed.
                            GetSpecialUpgradeUpfFileEventHandler();
                        }
                        else
                        {
                            LoginErrorMessage = "Visible";
                            LogManager.WriteMessage("We didn't recognize the username or password you entered. Please try again.");
                            //Boot Upgrade  -User Credentials  Validation  failure
                            LogManager.WriteMessage("Boot Upgrade  -User Credentials  Validation  is unsuccessful ");
                        }
                    }, null);

                ModifyPassword = new DelegateCommand<object>(
                    delegate (object commandParameter)
                    {
                        // The window is created fresh on each use. ShowDialog blocks until the
                        // user closes it, and only then are the later lines run and the view
                        // reference cleared.
                        updatePasswordView = new UpdatePassword();
                        updatePasswordViewModel = updatePasswordView.GetUpdatePasswordViewModelInstance();
                        updatePasswordView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        updatePasswordView.ShowDialog();
                        updatePasswordView.ShowActivated = true;
                        updatePasswordView.Close();
                        updatePasswordView = null;
                    }, null);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Validate Login with given username and password
        /// </summary>
        /// <param name="commandParamter">PasswordBox</param>
        /// <returns>true if valid</returns>
        private bool ValidateLogin(object commandParamter)
        {
            // Any parameter that is not a PasswordBox becomes null here and fails the check below.
            PasswordBox passwordBox = commandParamter as PasswordBox;
            string hashComputedUsingEnterUserName = string.Empty;
            string hashComputedUsingEnterPWord = string.Empty;
            try
            {
                if (passwordBox == null)
                {
                    return false;
                }
                // Any exception thrown while hashing or comparing is caught at the bottom and
                // counts as a failed login.
                HashAlgorithm hashAlgorithm = new HashAlgorithm();
                // The checks run in a fixed order and stop at the first failure: empty name, name
                // mismatch, empty password, password mismatch. The password is therefore hashed
                // only after the name has matched.
                if (!string.IsNullOrEmpty(UserName))
                {
                    hashComputedUsingEnterUserName = hashAlgorithm.GetHashUsingSHA256(UserName);
                }
                else
                {
                    return false;
                }
                if (!hashAlgorithm.CompareIfTheHashesAreSameForUserName(hashComputedUsingEnterUserName))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(passwordBox.Password))
                {
                    hashComputedUsingEnterPWord = hashAlgorithm.GetHashUsingSHA256(passwordBox.Password);
                }
                else
                {
                    return false;
                }
                if (!hashAlgorithm.CompareIfTheHashesAreSameFoPassword(hashComputedUsingEnterPWord))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Get Regisitry value for password
        /// </summary>
        /// <returns></returns>
        public string GetRegistryValueForPassword()
        {
            try
            {
                // If the key is missing, OpenSubKey returns null and GetValue throws. If PW is
                // missing, ToString on null throws. Either way the catch returns an empty string.
                RegistryKey registryKey = Registry.Users.OpenSubKey(@".DEFAULT\SOFTWARE\Evritor\IxteLix");
                object registryObject = registryKey.GetValue("PW");
                registryKey.Close();
                return registryObject.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Write Default password into Registry
        /// </summary>
        public void WriteDefaultPasswordintoRegistry()
        {
            try
            {
                // The key is opened read-only just to test whether it exists. An existing key is
                // left untouched, whatever its PW value holds.
                RegistryKey registryKey = Registry.Users.OpenSubKey(@".DEFAULT\SOFTWARE\Evritor\IxteLix");
                if (registryKey == null)
                {
                    IstheUserUsingDefaultPassword = true;
                    // CreateSubKey returns a writable key, which SetValue needs.
                    registryKey = Registry.Users.CreateSubKey(@".DEFAULT\SOFTWARE\Evritor\IxteLix");
                    registryKey.SetValue("PW", hashComputed_Pword);
                }
                registryKey.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
