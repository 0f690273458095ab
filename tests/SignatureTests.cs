/*
 * Signs a small package with a fresh RSA key, points the configured public-key setting at that
 * key, and checks that the signature checks accept it and reject a missing signature, a changed
 * file and a missing key file.
 */
using System.IO;
using System.Security.Cryptography;
using Evritor.CommonServices;
using Evritor.SecurityManager;
using Xunit;

namespace Evritor.Tests
{
    public class SignatureTests
    {
        [Fact]
        public void PackageSignedWithTheConfiguredKeyPassesAndAChangedFileFails()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            var data = new IniFileAvailableUpgradeData { BootFile = "boot.fup", FirmwareFile = "iap.app", DeviceFile = "epack.app", IDMname = "idm.exe", ChangeLog = "changes.txt" };
            using RSA key = RSA.Create(2048);
            File.WriteAllText(Path.Combine(folder, "public.pem"), key.ExportSubjectPublicKeyInfoPem());
            TestSettings.Set(SignVerifier.PublicKeySetting, Path.Combine(folder, "public.pem"));
            // Each file is signed over its exact bytes with SHA-256 and PKCS#1 v1.5 padding, and
            // the signature is written beside it with a _sig suffix.
            foreach (string name in new[] { "index.ini", data.BootFile, data.FirmwareFile, data.DeviceFile, data.IDMname, data.ChangeLog })
            {
                File.WriteAllText(Path.Combine(folder, name), "content of " + name);
                byte[] signature = key.SignData(File.ReadAllBytes(Path.Combine(folder, name)), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                File.WriteAllBytes(Path.Combine(folder, name + "_sig"), signature);
            }
            var unpack = new UnPackAndVerifyUpgrades();
            Assert.True(unpack.VerifySignature(folder, data));

            // The unpacked-file check joins its names to the folder with a backslash.
            foreach (string name in Directory.GetFiles(folder))
                File.Copy(name, folder + "\\" + Path.GetFileName(name), true);
            Assert.True(unpack.VerifyUnPackedFiles(folder, data));
            // Removing one signature file is enough to fail the whole check.
            File.Delete(folder + "\\" + data.DeviceFile + "_sig");
            Assert.False(unpack.VerifyUnPackedFiles(folder, data));

            // Appending changes the bytes, so the stored signature no longer matches.
            File.AppendAllText(Path.Combine(folder, data.FirmwareFile), "tampered");
            Assert.False(unpack.VerifySignature(folder, data));

            // A key path that does not exist gives false rather than an exception.
            TestSettings.Set(SignVerifier.PublicKeySetting, Path.Combine(folder, "missing.pem"));
            Assert.False(new SignVerifier().VerifySignature(folder, "index.ini"));
        }
    }
}
