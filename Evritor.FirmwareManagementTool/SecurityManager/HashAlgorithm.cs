using System.Security.Cryptography;
using System.Text;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.SecurityManager
{
    /// <summary>
    /// SHA-256 hashes of the login's user name and password, kept as the hash bytes read as text,
    /// and compared with the ones the program keeps.
    /// </summary>
    public class HashAlgorithm
    {
        public string GetHashUsingSHA256(string text)
        {
            return Encoding.UTF8.GetString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        public bool CompareIfTheHashesAreSameForUserName(string hash)
        {
            return hash == LoginViewModel.hashComputed_UserName;
        }

        /// <summary>
        /// Compares with the password hash stored in the registry, which holds the default
        /// password's hash until the user changes it.
        /// </summary>
        public bool CompareIfTheHashesAreSameFoPassword(string hash)
        {
            LoginViewModel loginViewModel = new LoginViewModel();
            loginViewModel.WriteDefaultPasswordintoRegistry();
            return hash == loginViewModel.GetRegistryValueForPassword();
        }
    }
}
