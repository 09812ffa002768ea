/*
 * Turns strings into Base64 text and back with a 32-round block cipher over 8-byte blocks; Cookie
 * uses it for every stored value. Encrypt prefixes a fresh GUID, so the same text encrypts
 * differently each time, pads the UTF-8 bytes to a multiple of eight and encodes each block on its
 * own. Decrypt reverses the rounds, strips the padding named by the last byte and drops the
 * 36-character prefix.
 */
using System;
using System.Text;

namespace Cyrarix.CCSWeb.Common
{
    public static class CookieEncryption
    {
        private static readonly uint[] encryptionKey = { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };
        private const uint encryptionKeyDelta = 761405123u;
        /// <summary>
        /// A GUID in its default string form has 32 hex digits plus 4 hyphens.
        /// </summary>
        private const int headerLength = 36; // 32 charakters (guid) + minus signs

        public static string Encrypt(this string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            // add a 36 character length header (new guid) -> decryption checksum
            string plainTextWithoutNullByte = string.Format("{0}{1}", Guid.NewGuid(), plainText);

            // Encodes the passed plainText and adds a n byte rest (= 8 byte - (length % 8)) 
            // that is filled with the number of added bytes
            byte[] textBytes = Encoding.UTF8.GetBytes(plainTextWithoutNullByte);
            // Always adds 1 to 8 bytes: 40 bytes give (48 % 8) = 0, so 8 are added for 48 in all;
            // 41 bytes give 7, also 48. Decrypt reads the last byte to know how many to cut.
            byte restCount = (byte)(8 - ((textBytes.Length + 8) % 8));
            uint sum = 0;
            uint value1 = 0;
            uint value2 = 0;
            byte[] cypherTextBytes = new byte[textBytes.Length + restCount];
            Array.Copy(textBytes, cypherTextBytes, textBytes.Length);
            for (int i = textBytes.Length; i < cypherTextBytes.Length; i++)
                // fill the rest bytes with the count of rest
            {
                cypherTextBytes[i] = restCount;
            }

            // Encode
            for (int startIndex = 0, maxIndex = cypherTextBytes.Length - 8; startIndex <= maxIndex; startIndex += 8)
            {
                // sum restarts at zero for each block, so each block is encoded independently;
                // Decrypt mirrors this by starting every block from the final sum.
                sum = 0;
                value1 = BitConverter.ToUInt32(cypherTextBytes, startIndex);
                value2 = BitConverter.ToUInt32(cypherTextBytes, startIndex + 4);

                for (uint i = 0; i < 32; i++)
                {
                    value1 += (((value2 << 4) ^ (value2 >> 5)) + value2) ^ (sum + encryptionKey[sum & 3]);
                    sum += encryptionKeyDelta;
                    value2 += (((value1 << 4) ^ (value1 >> 5)) + value1) ^ (sum + encryptionKey[(sum >> 11) & 3]);
                }

                Array.Copy(BitConverter.GetBytes(value1), 0, cypherTextBytes, startIndex, 4);
                Array.Copy(BitConverter.GetBytes(value2), 0, cypherTextBytes, startIndex + 4, 4);
            }

            return Convert.ToBase64String(cypherTextBytes);
        }

        public static string Decrypt(this string cypherText)
        {
            if (string.IsNullOrEmpty(cypherText))
            {
                return string.Empty;
            }

            // Text that is not Base64 makes FromBase64String throw FormatException.
            var cypherTextBytes = Convert.FromBase64String(cypherText);

            // Output of Encrypt is always a whole number of 8-byte blocks; any other length
            // decrypts to an empty string.
            if (cypherTextBytes == null || cypherTextBytes.Length % 8 != 0)
            {
                return string.Empty;
            }

            uint value1 = 0;
            uint value2 = 0;
            long sum = 0;

            for (int i = 0, maxIndex = cypherTextBytes.Length - 8; i <= maxIndex; i += 8)
            {
                // Starts from the sum Encrypt reaches after 32 additions of the delta. It is a
                // long and does not wrap, but only its low 32 bits (through the uint cast) and
                // bits 11 and 12 (through >> 11 & 3) are used, and these match the wrapping uint
                // sum in Encrypt.
                sum = ((long)encryptionKeyDelta << 5);
                value1 = BitConverter.ToUInt32(cypherTextBytes, i);
                value2 = BitConverter.ToUInt32(cypherTextBytes, i + 4);

                for (int j = 0; j < 32; j++)
                {
                    value2 -= (((value1 << 4) ^ (value1 >> 5)) + value1) ^ (uint)(sum + encryptionKey[(sum >> 11) & 3]);
                    sum -= encryptionKeyDelta;
                    value1 -= (((value2 << 4) ^ (value2 >> 5)) + value2) ^ (uint)(sum + encryptionKey[sum & 3]);
                }
                
                Array.Copy(BitConverter.GetBytes(value1), 0, cypherTextBytes, i, 4);
                Array.Copy(BitConverter.GetBytes(value2), 0, cypherTextBytes, i + 4, 4);
            }

            // The last byte is the padding count written by Encrypt, 1 to 8 for valid input.
            byte[] textWithoutRest = new byte[cypherTextBytes.Length - cypherTextBytes[cypherTextBytes.Length - 1]];
            Array.Copy(cypherTextBytes, textWithoutRest, textWithoutRest.Length);
            var plainText = Encoding.UTF8.GetString(textWithoutRest);

            // cut the header
            if (plainText.Length <= headerLength)
            {
                // Output no longer than the GUID prefix carries no text.
                return string.Empty;
            }

            return plainText.Substring(headerLength);
        }
    }
}
