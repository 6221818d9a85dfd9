/*
 * Exercises the licence library through its static and instance calls: symmetric string
 * encryption, an RSA provider's own XML key parsing, custom-value lookups on a licence, and how
 * ShellManager treats licences it cannot verify. ShellManager keeps what it is given in static
 * state that lives for the whole test process, so the tests use distinct names such as text, file,
 * never-loaded and a context that only one test initializes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TelroTor.Shell;
using TelroTor.Shell.Extensions;
using Xunit;

namespace TelroTor.Tests
{
    /// <summary>
    /// The licence library through its public calls. No public key is shipped, so every licence is
    /// refused; these tests check the refusals and the rules that need no key.
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void Crypt_RoundTripsAndKeepsEmptyInputEmpty()
        {
            // Encrypt and Decrypt take the same key and salt, and empty input to Encrypt or null
            // input to Decrypt gives an empty string instead of throwing.
            var cipher = Crypt.Encrypt("licence body", "key", "salt");

            Assert.NotEqual("licence body", cipher);
            Assert.Equal("licence body", Crypt.Decrypt(cipher, "key", "salt"));
            Assert.Equal(string.Empty, Crypt.Encrypt("", "key", "salt"));
            Assert.Equal(string.Empty, Crypt.Decrypt(null, "key", "salt"));
        }

        [Fact]
        public void CryptoProvider_ParsesItsOwnXmlKeyByHandAndRejectsOtherXml()
        {
            using (var generated = new CryptoProvider(Defaults.ServerKeyLength))
            using (var parsed = new CryptoProvider(Defaults.ServerKeyLength))
            {
                // ToXmlString(true) includes the private key, so when the parsed provider decrypts
                // the generated one's cipher, that shows FromXmlString2 read the private parts
                // too.
                parsed.FromXmlString2(generated.ToXmlString(true));

                var cipher = generated.Encrypt(Encoding.UTF8.GetBytes("salt"));
                Assert.Equal("salt", Encoding.UTF8.GetString(parsed.Decrypt(cipher)));

                // XML whose root is not RSAKeyValue fails with a plain Exception carrying this
                // exact message.
                var error = Assert.Throws<Exception>(() => parsed.FromXmlString2("<NotAKey><Modulus>AQAB</Modulus></NotAKey>"));
                Assert.Equal("Invalid XML RSA key.", error.Message);
            }
        }

        [Fact]
        public void ShellLicenseExtensions_ReadCustomValues()
        {
            var license = new ShellLicense();
            // Without CustomValues both lookups give null, and GetCustomValue returns the first
            // entry of the key's list.
            Assert.Null(license.GetCustomValues("module"));

            license.CustomValues = new Dictionary<string, List<string>> { { "module", new List<string> { "Email Templates", "Other" } } };
            Assert.Equal(2, license.GetCustomValues("module").Count);
            Assert.Equal("Email Templates", license.GetCustomValue("module"));
            Assert.Null(license.GetCustomValue("version"));
        }

        [Fact]
        public void ShellManager_RefusesWhatItCannotVerify()
        {
            // Text that cannot be verified fails TryParse with a null result, and even the
            // explicit setter stores nothing under the name text.
            Assert.False(ShellManager.TryParse("this is no licence", "TelroTor.Nop", out var parsed));
            Assert.Null(parsed);

            ShellManager.SetLicenseExplicit<ShellLicense>("text", "this is no licence", "TelroTor.Nop", true);
            Assert.Null(ShellManager.GetLicense("text", "TelroTor.Nop"));

            // For a name that was never loaded every validity check is false, and
            // IsAnyLicenseValid leaves its out licence null.
            Assert.False(ShellManager.IsLicenseValid("never-loaded", "TelroTor.Nop"));
            Assert.False(ShellManager.IsLicenseValid("never-loaded", "TelroTor.Nop", "module", "Email Templates"));
            Assert.False(ShellManager.IsAnyLicenseValid("TelroTor.Nop", "module", "Email Templates", out var any));
            Assert.Null(any);
            Assert.False(ShellManager.IsAnyLicenseValid("TelroTor.Nop", new[] { "module" }, new[] { "Email Templates", "extra" }, out _));
        }

        [Fact]
        public void ShellManager_InitializeTwiceForOneContextThrows()
        {
            // The context name is used by no other test, so only the second call here can throw,
            // and its message ends with that name.
            ShellManager.Initialize("<RSAKeyValue />", "TelroTor.Tests.Twice");

            var error = Assert.Throws<PublicKeyAlreadyInitializedException>(() => ShellManager.Initialize("<RSAKeyValue />", "TelroTor.Tests.Twice"));
            Assert.EndsWith("TelroTor.Tests.Twice", error.Message);
        }

        [Fact]
        public void ShellManager_SetLicenseOfMissingFileThrowsUnlessSuppressed()
        {
            // A new Guid under the temp folder gives a path with no file, and passing true
            // swallows the FileNotFoundException but still stores no licence.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");

            Assert.Throws<FileNotFoundException>(() => ShellManager.SetLicense<ShellLicense>("file", missing, "TelroTor.Nop"));

            ShellManager.SetLicense<ShellLicense>("file", missing, "TelroTor.Nop", true);
            Assert.Null(ShellManager.GetLicense("file", "TelroTor.Nop"));
        }
    }
}
