using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelroTor.Shell
{
    /// <summary>
    /// Symmetric string encryption whose key and IV come from MD5 hex digests of the caller's key
    /// and salt; Encrypt and Decrypt must derive both the same way to round-trip.
    /// </summary>
    public class Crypt
    {
        public static string Encrypt(string plainText, string key, string salt)
        {
            // Null or empty plaintext returns an empty string rather than ciphertext, and Decrypt
            // returns empty for empty input, so the pair still round-trips.
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;

            MD5 md5 = MD5.Create();
            // The digest is 32 lowercase hex characters, so the UTF-8 key is 32 bytes, giving a
            // 256-bit key.
            key = GetMd5Hash(md5, key);
            // Only the first 16 hex characters of the salt digest feed the IV, matching the 16
            // bytes a 128-bit block needs.
            salt = GetMd5Hash(md5, salt);

            byte[] encrypted;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                BlockSize = 128,
                IV = Encoding.UTF8.GetBytes(salt.ToCharArray(), 0, 16)
            })
            {
                // Create an encryptor to perform the stream transform.
                var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swDecrypt = new StreamWriter(csEncrypt))
                        {
                            swDecrypt.Write(plainText);
                            swDecrypt.Flush();
                        }

                        // Disposing the writer also closes the CryptoStream, which writes the
                        // final padded block, so the buffer is read only after that.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return System.Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Input must be Base64 of ciphertext made by Encrypt with the same key and salt strings.
        /// </summary>
        public static string Decrypt(string cipherText, string key, string salt)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;

            MD5 md5 = MD5.Create();
            key = GetMd5Hash(md5, key);
            salt = GetMd5Hash(md5, salt);

            string plaintext;

            // Malformed Base64 throws FormatException here, before any cipher object exists.
            byte[] cipher = System.Convert.FromBase64String(cipherText);
            
            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                BlockSize = 128,
                IV = Encoding.UTF8.GetBytes(salt.ToCharArray(), 0, 16)
            })
            {
                // Create a decryptor to perform the stream transform.
                var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                
                // Create the streams used for decryption.
                using (var msDecrypt = new MemoryStream(cipher))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 input as lowercase hex. A null hasher is replaced
        /// with a new one.
        /// </summary>
        public static string GetMd5Hash(MD5 md5Hash, string input)
        {
            if (md5Hash == null)
                md5Hash = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads each byte to two digits, e.g. 0x0A becomes "0a", so the result is
                // always 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
