using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using Evritor.UpgradeUtility;

namespace Evritor.SecurityManager
{
    /// <summary>
    /// Checks the files of an unpacked firmware package against their signatures: each file has
    /// beside it a file of the same name ending in "_sig" that holds the RSA (PKCS#1 v1.5,
    /// SHA-256) signature of its bytes. The public key is the PEM file that the application
    /// setting "UpgradeSignaturePublicKeyFile" names, relative to the program's folder or absolute.
    /// </summary>
    public class SignVerifier
    {
        public const string PublicKeySetting = "UpgradeSignaturePublicKeyFile";

        /// <summary>
        /// No key, a missing file or signature, or a signature that does not match gives false.
        /// </summary>
        public bool VerifySignature(string folder, string fileName)
        {
            try
            {
                string keyFile = ConfigurationManager.AppSettings[PublicKeySetting];
                if (string.IsNullOrEmpty(keyFile) || string.IsNullOrEmpty(fileName))
                {
                    return false;
                }
                keyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, keyFile);
                string file = Path.Combine(folder, fileName);
                if (!File.Exists(keyFile) || !File.Exists(file) || !File.Exists(file + "_sig"))
                {
                    return false;
                }
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportFromPem(File.ReadAllText(keyFile));
                    return rsa.VerifyData(File.ReadAllBytes(file), File.ReadAllBytes(file + "_sig"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Signature of " + fileName + " could not be verified: " + ex.Message);
                return false;
            }
        }
    }
}
