/*
 * Wraps one RSACryptoServiceProvider so ShellVerifier can load an RSA key from XML text and run
 * encrypt and decrypt calls on byte arrays. A key is loaded with FromXmlString, or with
 * FromXmlString2 where the platform's XML import is unavailable, and either one replaces the key
 * set up at construction. Each instance owns its provider and must be disposed, which
 * ShellVerifier does through using blocks.
 */
using TelroTor.Shell.Extensions;
using System;
using System.Security.Cryptography;

namespace TelroTor.Shell
{
    public class CryptoProvider : IDisposable
    {
        /// <summary>
        /// Owned by this instance: created once in the constructor and released in Dispose.
        /// </summary>
        private readonly RSACryptoServiceProvider _cryptoServiceProvider;

        public CryptoProvider(int keyLength)
        {
            // Starts with a key of keyLength bits, which stands only until one of the
            // FromXmlString methods imports another key.
            _cryptoServiceProvider = new RSACryptoServiceProvider(keyLength);
        }

        public byte[] Decrypt(byte[] rgb)
        {
            // false selects PKCS#1 v1.5 padding instead of OAEP, so the input must use that
            // padding and be exactly one RSA block, which is 128 bytes for the 1024-bit sizes in
            // Defaults.
            return _cryptoServiceProvider.Decrypt(rgb, false);
        }

        public byte[] Encrypt(byte[] rgb)
        {
            // Uses the same PKCS#1 v1.5 padding as Decrypt, so the plain input must be no longer
            // than the key size in bytes minus 11.
            return _cryptoServiceProvider.Encrypt(rgb, false);
        }

        public void FromXmlString(string xmlString)
        {
            _cryptoServiceProvider.FromXmlString(xmlString);
        }

        public string ToXmlString(bool includePrivateParameters)
        {
            return _cryptoServiceProvider.ToXmlString(includePrivateParameters);
        }

        public void Dispose()
        {
            _cryptoServiceProvider?.Dispose();
        }

        /// <summary>
        /// Builds RSAParameters by hand from the RSAKeyValue XML format, reading each known element
        /// as Base64. Empty elements become null, unknown elements are skipped, and any other root
        /// element throws.
        /// </summary>
        public void FromXmlString2(string xmlString)
        {
            RSAParameters parameters = new RSAParameters();
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, the document cannot pull in external entities or DTDs while it
            // loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);
            if (xmlDoc.DocumentElement.Name.Equals("RSAKeyValue"))
            {
                foreach (System.Xml.XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Modulus":
                            parameters.Modulus = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "Exponent":
                            parameters.Exponent = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "P":
                            parameters.P = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "Q":
                            parameters.Q = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "DP":
                            parameters.DP = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "DQ":
                            parameters.DQ = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "InverseQ":
                            parameters.InverseQ = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                        case "D":
                            parameters.D = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                            break;
                    }
                }
            }
            else
            {
                throw new Exception("Invalid XML RSA key.");
            }

            // The import runs once, after every child element has been read, so the order of
            // elements in the XML does not matter.
            _cryptoServiceProvider.ImportParameters(parameters);
        }
    }
}
