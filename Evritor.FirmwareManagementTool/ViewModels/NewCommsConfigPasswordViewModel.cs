/*
 * Checks a new communications configuration password typed into a dialog and closes the dialog
 * when the password passes. The constructor builds PasswordNavigation, whose action receives an
 * object array from the view (two PasswordBox controls and a Label), runs ValidateModifyPassword,
 * and sets PasswordErrorMessage to "Visible" or "Hidden"; on success it also closes
 * MainContentNewCommsConfigPassword. ValidateModifyPassword first checks quality through
 * CheckPasswordQuality, then checks for an empty value and for a match with the confirmation, and
 * stores the accepted text in NewPassword. As an IMultiValueConverter, the class also packs bound
 * values into that array.
 */
namespace Evritor.FirmwareManagementTool.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Evritor.FirmwareManagementTool.Frameworks;
    using Evritor.FirmwareManagementTool.ModelServices;
    using System.Windows.Data;
    using System.Globalization;
    using System.Linq;

   public class NewCommsConfigPasswordViewModel : BaseViewModel, IMultiValueConverter
    {
        #region Private variable      
        /// <summary>
        /// This field is shared. Validation writes message text into it directly, without
        /// notification, and the command then overwrites it with "Hidden" or "Visible" through the
        /// property, so bindings only see those two words.
        /// </summary>
        private string _passwordErrorMessage = "Hidden"; 

        private Window _mainContentNewCommsConfigPassword = null;

        private string _newPassword = string.Empty;


        #endregion
        #region Properties
        public string PasswordErrorMessage
        {
            get
            {
                return _passwordErrorMessage;
            }
            set
            {
                // A null value leaves the field unchanged, but a change notification is still
                // raised.
                if (value != null)
                {
                    _passwordErrorMessage = value;
                }
                this.Notify("PasswordErrorMessage");
            }
        }

        #region MainContentNewCommsConfigPassword
        /// <summary>
        /// Gets or sets to main content new comms config password.
        /// </summary>
        /// <value>
        /// To main content new comms config password.
        /// </value>
        public Window MainContentNewCommsConfigPassword
        {
            get
            {
                return _mainContentNewCommsConfigPassword;
            }
            set
            {
                _mainContentNewCommsConfigPassword = value;
                this.Notify("MainContentNewCommsConfigPassword");
            }
        }
        #endregion
        #region NewPassword
        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>
        /// The new password.
        /// </value>
        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                // null is ignored. No notification is raised, so bindings are not told when this
                // value changes.
                if (value != null)
                {
                    _newPassword = value;
                }
            }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NewCommsConfigPasswordViewModel" /> class.
        /// </summary>
        public NewCommsConfigPasswordViewModel()
        {
            NavigateCommandAction();
        }
        #endregion


        #region Public and Private methods
        #region NavigateCommandAction
        /// <summary>
        /// navigates the command action.
        /// </summary>
        private void NavigateCommandAction()
        {
            // The parameter goes straight to ValidateModifyPassword.
            // MainContentNewCommsConfigPassword must be set before a valid password is submitted,
            // because Close is called on it.
            PasswordNavigation = new DelegateCommand<object>((commandParameter) =>
            {

                if (ValidateModifyPassword(commandParameter))
                {
                    PasswordErrorMessage = "Hidden";
                    MainContentNewCommsConfigPassword.Close();
                }
                else
                {
                    PasswordErrorMessage = "Visible";
                  
                }
            },null);
        }
        #endregion
        #region CheckPasswordQuality
        /// <summary>
        /// Checks the password quality.
        /// </summary>
        /// <param name="Password">The password.</param>
        /// <returns></returns>
        private bool CheckPasswordQuality(string Password)
        {
            // A password passes when it has at least 8 characters from at least two of the four
            // character classes. Example: "abcdefgh" is long enough but uses one class, so it
            // fails; the message is the complexity line, "Not enough:", then Numeric, Uppercase
            // and Special Characters.
            int kMinCharacters = 8;
            int kMinTypes = 2;

            string kNotEnough = "Not enough:\n";
            string kLengthMessage = "Not long enough\n";
            string kComplexityMessage = "Password does not meet minimum recommended requirements.\n";
            string kTooShort = "Not long enough, and not enough:\n";
            string kNoDigit = " - Numeric\n";
            string kNoUppercase = " - Uppercase\n";
            string kNoLowercase = " - Lowercase\n";
            string kNoSpecial = " - Special Characters\n";

            string strNotEnough = string.Empty;

            bool uppercase = false;
            bool lowercase = false;
            bool digit = false;
            bool special = false;

            bool long_enough = Password.Length >= kMinCharacters;

            // Each character falls into exactly one class. Anything that is not an ASCII digit or
            // letter, including spaces and non-ASCII letters, counts as special.
            for (int i = 0; i < Password.Length; i++)
            {
                if (Password[i] >= '0' && Password[i] <= '9')
                {
                    digit = true;
                }
                else if (Password[i] >= 'A' && Password[i] <= 'Z')
                {
                    uppercase = true;
                }
                else if (Password[i] >= 'a' && Password[i] <= 'z')
                {
                    lowercase = true;
                }
                else
                {
                    special = true;
                }
            }

            int howMany = 0;
            if (uppercase)
                ++howMany;
            if (lowercase)
                ++howMany;
            if (digit)
                ++howMany;
            if (special)
                ++howMany;

            bool result = (long_enough && howMany >= kMinTypes);

            if (result)
            {
                strNotEnough = "";
            }
            else
            {
                strNotEnough = kComplexityMessage;
                // When too few classes are present, every missing class is listed, with a heading
                // that also reports the length. When only the length fails, just the length line
                // is added. Example: "Ab1" has three classes but is short, so the message is the
                // complexity line plus "Not long enough".
                if (howMany < kMinTypes)
                {
                    if (!long_enough)
                    {
                        strNotEnough += kTooShort;
                    }
                    else
                    {
                        strNotEnough += kNotEnough;
                    }

                    if (!digit)
                    {
                        strNotEnough += kNoDigit;
                    }
                    if (!uppercase)
                    {
                        strNotEnough += kNoUppercase;
                    }
                    if (!lowercase)
                    {
                        strNotEnough += kNoLowercase;
                    }
                    if (!special)
                    {
                        strNotEnough += kNoSpecial;
                    }
                }
                else if (!long_enough)
                {
                    strNotEnough += kLengthMessage;
                }
            }
            // The text is written to the backing field without Notify; ValidateModifyPassword
            // copies it into the Label.
            _passwordErrorMessage = strNotEnough;
            return result;
        }
        #endregion  

        #region ValidateModifyPassword
        /// <summary>
        /// Validates the modify password.
        /// </summary>
        /// <param name="commandParamter">The command paramter.</param>
        /// <returns></returns>
        private bool ValidateModifyPassword(object commandParamter)
        {
            try
            {
                //Access Passed Parameters from View
                
                object[] parameters = (object[])commandParamter;
                // The order is fixed: new password, confirmation, then the Label for messages. A
                // different order or type makes a cast throw, and the catch returns false.
                PasswordBox password = (PasswordBox)parameters[0];
                PasswordBox confirmpassword = (PasswordBox)parameters[1];
                Label message = (Label)parameters[2];
            
                // NewPassword is reset first, so after any failed attempt it holds an empty
                // string.
                NewPassword = string.Empty;
                if (CheckPasswordQuality(password.Password) == false)
                {                    
                    message.Content = _passwordErrorMessage;
                    return false;
                }
                else
                {
                    // Quality is checked before this, so an empty new password already fails with
                    // length 0 and this branch only catches an empty confirmation.
                    if (string.IsNullOrEmpty(password.Password) || string.IsNullOrEmpty(confirmpassword.Password))
                    {
                        _passwordErrorMessage = "Password cannot be empty.";
                        message.Content = _passwordErrorMessage;
                        return false;
                    }
                    // string.Equals on two strings is ordinal and case-sensitive.
                    if (string.Equals(password.Password, confirmpassword.Password) == false)
                    {
                        _passwordErrorMessage = "New password is not the same as  confirm new password.";
                        message.Content = _passwordErrorMessage;
                        return false;
                    }
                    else
                    {
                        NewPassword = password.Password;
                        _passwordErrorMessage = string.Empty;
                        return true;
                    }
                }
            }
            catch(Exception)
            {
                return false;
            }
           
        }
        #endregion       

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {          
            // Returns a new array holding the bound values, which matches the object[] that
            // ValidateModifyPassword casts its parameter to.
            return values.ToArray();
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only the forward direction is supported; any write back from the target throws.
            throw new NotSupportedException();
        }

        #endregion
    }     
}
