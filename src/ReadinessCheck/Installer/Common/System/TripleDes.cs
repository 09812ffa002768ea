/*
 * Encrypts and decrypts strings with Triple DES in the provider's default CBC mode with PKCS7
 * padding, using a fixed IV and either a caller key or a built-in default key. Encrypt writes the
 * text through a StreamWriter, which encodes it as UTF-8, into a CryptoStream over a MemoryStream,
 * and returns the ciphertext as Base64. Decrypt reverses each step, so a string round-trips only
 * when both sides use the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Installer.Common.System
{
    public class TripleDes
    {
        public static string Encrypt(string plain, byte[] key)
        {
            // Empty input returns an empty string before the key is checked, so Encrypt("", null)
            // does not throw.
            if (String.IsNullOrEmpty(plain))
            {
                return String.Empty;
            }

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }

            CryptoStream encStream = null;
            StreamWriter sw = null;

            TripleDESCryptoServiceProvider tdsc = new TripleDESCryptoServiceProvider();

            MemoryStream memStream = new MemoryStream();

            encStream = new CryptoStream(memStream, tdsc.CreateEncryptor(key, IV), CryptoStreamMode.Write);

            using (sw = new StreamWriter(encStream))
            {
                sw.Write(plain);
                sw.Flush();
                // FlushFinalBlock writes the padded last block; it must run before the buffer is
                // read, or the final block is missing. GetBuffer can be longer than the data
                // written, so only Length bytes are encoded.
                encStream.FlushFinalBlock();
                sw.Flush();

                return Convert.ToBase64String(memStream.GetBuffer(), 0, (int) memStream.Length);
            }
        }

        public static string Decrypt(string crypted, byte[] key)
        {
            if (String.IsNullOrEmpty(crypted))
            {
                return String.Empty;
            }

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }

            StreamReader sr = null;
            CryptoStream decStream = null;

            TripleDESCryptoServiceProvider tdsc = new TripleDESCryptoServiceProvider();

            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(crypted));

            decStream = new CryptoStream(memStream, tdsc.CreateDecryptor(key, IV), CryptoStreamMode.Read);

            using (sr = new StreamReader(decStream))
            {
                return sr.ReadToEnd();
            }
        }

        public static string Encrypt(string plain)
        {
            return Encrypt(plain, DEFAULT_DES_KEY);
        }

        public static string Decrypt(string crypted)
        {
            return Decrypt(crypted, DEFAULT_DES_KEY);
        }

        #region "Private"

        // Platzhalterwerte
        private static readonly byte[] IV = new byte[] {0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08};
        private static readonly byte[] DEFAULT_DES_KEY = new byte[] {
            0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12,
            0x13, 0x14, 0x15, 0x16, 0x17, 0x18
        };

        #endregion
    }
}
