/*
 * Symmetric Triple DES over Base64 text. Encrypt and Decrypt use the same fixed key and IV, so a
 * string encrypted on one side decrypts on the other. Null or empty input gives an empty string in
 * both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Encrypts the password the PowerShell client sends to the REST service; both sides use
    /// the same key.
    /// </summary>
    public class CCSTripleDes
    {
        public static string Encrypt(string plain)
        {
            if (String.IsNullOrEmpty(plain))
            {
                return String.Empty;
            }

            TripleDESCryptoServiceProvider tdsc = new TripleDESCryptoServiceProvider();

            MemoryStream memStream = new MemoryStream();

            // The StreamWriter writes the text as UTF-8 into this CryptoStream, which encrypts
            // into memStream.
            CryptoStream encStream = new CryptoStream(memStream, tdsc.CreateEncryptor(DEFAULT_DES_KEY, IV), CryptoStreamMode.Write);

            using (StreamWriter sw = new StreamWriter(encStream))
            {
                sw.Write(plain);
                sw.Flush();
                // FlushFinalBlock writes the padded last block; reading memStream before it would
                // drop the final bytes.
                encStream.FlushFinalBlock();

                return Convert.ToBase64String(memStream.ToArray());
            }
        }

        public static string Decrypt(string crypted)
        {
            if (String.IsNullOrEmpty(crypted))
            {
                return String.Empty;
            }

            TripleDESCryptoServiceProvider tdsc = new TripleDESCryptoServiceProvider();

            // Input that is not valid Base64 throws FormatException here.
            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(crypted));

            CryptoStream decStream = new CryptoStream(memStream, tdsc.CreateDecryptor(DEFAULT_DES_KEY, IV), CryptoStreamMode.Read);

            using (StreamReader sr = new StreamReader(decStream))
            {
                return sr.ReadToEnd();
            }
        }

        #region "Private"

        // placeholder values, shared by client and server
        private static readonly byte[] IV = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        /// <summary>
        /// 24 bytes give the three 8-byte keys of Triple DES, and the 8-byte IV matches its 64-bit
        /// block.
        /// </summary>
        private static readonly byte[] DEFAULT_DES_KEY = new byte[] {
            0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12,
            0x13, 0x14, 0x15, 0x16, 0x17, 0x18
        };

        #endregion
    }
}
