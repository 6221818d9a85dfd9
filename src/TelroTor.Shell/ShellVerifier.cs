/*
 * Loads a license by fetching the server public key registered for the context in ShellManager and
 * splitting the text into three Base64 marker blocks. The first block holds AES-encrypted license
 * data followed by a 128-byte RSA block. The second holds client public key XML that decrypts that
 * block into a passphrase. The third holds a salt decrypted with the server key. Crypt.Decrypt
 * turns the passphrase and salt into an AES key and IV, and the resulting JSON is deserialized
 * into the requested type.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace TelroTor.Shell
{
    internal class ShellVerifier : ILicenseVerifier
    {
        public T LoadLicenseFromFile<T>(string fileName, string contextName, 
            bool suppressException = false) where T : ShellLicense
        {
            try
            {
                var license = File.ReadAllText(fileName);
                // suppressException is not passed on here, so only missing-file and
                // missing-directory errors can be suppressed. Decoding and decryption errors
                // always propagate.
                return LoadLicenseFromString<T>(license, contextName);
            }
            catch (FileNotFoundException)
            {
                if (suppressException)
                    return null;

                throw;
            }
            catch (DirectoryNotFoundException)
            {
                if (suppressException)
                    return null;

                throw;
            }
        }

        public T LoadLicenseFromString<T>(string licenseString, string contextName,
            bool suppressException = false) where T : ShellLicense
        {
            try
            {
                // Both providers are disposed when the using block ends, on every path, including
                // the early null return.
                using (var oCryptoServiceProviderShell = new CryptoProvider(Defaults.ServerKeyLength))
                using (var oCryptoServiceProviderClient = new CryptoProvider(Defaults.ClientKeyLength))
                {
                    // Throws KeyNotFoundException when the context has no registered key. The
                    // outer catch then returns null or rethrows, as it does for any other failure.
                    var sSignPubKey =ShellManager.ServerPublicKey[contextName];

                    // Fall back to manual XML parsing where FromXmlString is not supported
                    try
                    {
                        oCryptoServiceProviderShell.FromXmlString(sSignPubKey);
                    }
                    catch (Exception)
                    {
                        oCryptoServiceProviderShell.FromXmlString2(sSignPubKey);
                    }

                    var licenseInput = licenseString;

                    // Each block must fit on one line, because "." does not match newlines. Blocks
                    // are used by position, and any beyond the third are ignored.
                    var matches = Regex.Matches(licenseInput, @"=====BEGIN=====(.+)=====END=====");
                    // Fewer than three blocks returns null even when suppressException is false.
                    if (matches.Count < 3)
                        return null;

                    // Read the RAW license data
                    var sLicenseData = matches[0].Groups[1].Value;

                    // Extract the license and the client signature from the license file
                    byte[] arrDenFinalData = Convert.FromBase64String(sLicenseData);
                    // 128 bytes is one RSA block for the 1024-bit client key. For a decoded block
                    // of 600 bytes, bytes 472 to 599 go to encryptedCssn and bytes 0 to 471 form
                    // estimatedLicense. With fewer than 128 bytes, the array size is negative and
                    // the call throws.
                    byte[] encryptedCssn = new byte[128];
                    byte[] estimatedLicense = new byte[arrDenFinalData.Length - 128];
                    Array.Copy(arrDenFinalData, arrDenFinalData.Length - 128, encryptedCssn, 0, 128);
                    Array.Copy(arrDenFinalData, 0, estimatedLicense, 0, estimatedLicense.Length);

                    // Load client public key into cryptosystem and decrypt client signature
                    var sClientPubKey = matches[1].Groups[1].Value;
                    byte[] arrDenClientPubKey = Convert.FromBase64String(sClientPubKey);
                    string sOrgClientPubKey = Encoding.UTF8.GetString(arrDenClientPubKey);
                    try
                    {
                        oCryptoServiceProviderClient.FromXmlString(sOrgClientPubKey);
                    }
                    catch
                    {
                        oCryptoServiceProviderClient.FromXmlString2(sOrgClientPubKey);
                    }

                    // The decrypted bytes are read as UTF-8 and become the passphrase that
                    // Crypt.Decrypt hashes into the AES key.
                    var arrDenClientSignature = oCryptoServiceProviderClient.Decrypt(encryptedCssn);
                    string sClientSignatureShell = Encoding.UTF8.GetString(arrDenClientSignature);

                    // Decrypt the salt with the server key
                    var sSaltData = matches[2].Groups[1].Value;
                    byte[] arrDenSalt = Convert.FromBase64String(sSaltData);
                    // Crypt.Decrypt hashes this salt and uses the first 16 hex characters of the
                    // hash as the IV.
                    byte[] arrSalt = oCryptoServiceProviderShell.Decrypt(arrDenSalt);
                    string sSalt = Encoding.UTF8.GetString(arrSalt);

                    // Decrypt license
                    string sEncData = Encoding.UTF8.GetString(estimatedLicense);
                    // The prefix bytes were read as UTF-8 text because Crypt.Decrypt takes its
                    // ciphertext as a Base64 string and decodes it itself.
                    string sLicense = Crypt.Decrypt(sEncData, sClientSignatureShell, sSalt);

                    // Expiry is not checked here; ShellManager's queries check it.
                    return JsonConvert.DeserializeObject<T>(sLicense);
                }
            }
            catch (Exception)
            {
                // Any failure in the steps above lands here, such as bad Base64, a key that does
                // not match or invalid JSON.
                if (suppressException)
                    return null;

                throw;
            }
        }
    }
}
