using System;
using System.Collections;
using System.Text;

namespace Installer.Common.System
{
    /// <summary>
    /// Fixed 16-byte key block cipher. Output is Base64 of whole 8-byte blocks.
    /// </summary>
    public class Encryption
    {
        ///<summary>	Encrypt a string </summary>
        ///<param name="data"> Data to encrypt </param>
        ///<param name="key"> Base Key to use to encrypt the data </param>
        ///<returns> Encrypted string.</returns>
        public static string TeaEncypher(string data, string key)
        {
            //Make sure the data is not null or empty			
            if (((data == null) || (data == String.Empty)))
                //Return no data
                return String.Empty;

            //make sure key is not null
            else if (((key == null) || (key == string.Empty)))
                return data;

            // Characters past 16 are dropped, and keys shorter than 16 are padded with zero bytes.
            // Each char keeps only its low 8 bits, so different non-ASCII keys can produce the
            // same bytes.
            byte[] bKey = new byte[16];
            //can only be 16 chars so truncate if greater than 16
            if ((key.Length > 16))
            {
                key = key.Substring(0, 16);
            }
            //put key chars in bkey
            for (int i = 0; (i < 16); i++)
            {
                if ((key.Length > i))
                {
                    bKey[i] = (byte)key[i];
                }
                else
                {
                    bKey[i] = 0;
                }
            }

            // A null or empty data string returns "", and a null or empty key returns the data
            // unchanged and unencrypted.
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            //Needs to a multiple of 8.  If not multiple of 8 then
            //calcualte the pad.
            int nPad = 0;
            if ((dataBytes.Length % 8) > 0)
            {
                // Pads up to the next multiple of 8. For example, 13 bytes gives nPad 3, for 16
                // bytes in two blocks, while 16 bytes gives nPad 0.
                nPad = 8 - (dataBytes.Length % 8);
            }

            //allocate space for encrypted string
            byte[] encData = new byte[(dataBytes.Length + nPad)];

            byte[] encData2 = new byte[(dataBytes.Length + nPad)];

            //pad the string with zeros
            ArrayList padData = new ArrayList(dataBytes);
            // The zero padding cannot be told apart from trailing zero bytes in the data itself.
            for (int i = 0; (i < nPad); i++)
            {
                padData.Add((byte)0);
            }

            //convert the array list to a byte array
            encData2 = ((byte[])(padData.ToArray(typeof(byte))));

            //set the length of the string traversal
            int nLength = (dataBytes.Length + nPad);

            int counter = 0;
            //encrypt all the data 8 bytes at a time
            while ((counter < nLength))
            {
                // Fresh buffers are used per block, so each block depends only on its own 8 bytes
                // and the key. Identical blocks give identical output.
                byte[] src = new byte[8];
                byte[] dest = new byte[8];

                src[0] = encData2[counter];
                src[1] = encData2[(counter + 1)];
                src[2] = encData2[(counter + 2)];
                src[3] = encData2[(counter + 3)];
                src[4] = encData2[(counter + 4)];
                src[5] = encData2[(counter + 5)];
                src[6] = encData2[(counter + 6)];
                src[7] = encData2[(counter + 7)];

                //encrypt the 8 bytes
                Encypher((src), (dest), bKey);

                encData[counter] = dest[0];
                encData[(counter + 1)] = dest[1];
                encData[(counter + 2)] = dest[2];
                encData[(counter + 3)] = dest[3];
                encData[(counter + 4)] = dest[4];
                encData[(counter + 5)] = dest[5];
                encData[(counter + 6)] = dest[6];
                encData[(counter + 7)] = dest[7];

                counter = (counter + 8);

            }

            return global::System.Convert.ToBase64String(encData);
        }

        // C++ to C# Converter topic (KB14351)
        // and https://code.google.com/p/tiny-encryption-algorithm/
        ///<summary>	The guts of the TEA algorithm.</summary>
        ///<param name="src"> Clear text to encrypt </param>
        ///<param name="dest">Where to return the encrypted text </param>
        ///<param name="bKey">Key is used to encrypt the text </param>
        public static void Encypher(byte[] src, byte[] dest, byte[] bKey)
        {
            // Bytes are packed little-endian into two 32-bit halves, and the key is packed the
            // same way into four words.
            uint v0 = 0;
            v0 |= (uint)(src[0] & 0xff);
            v0 |= (uint)((src[1] & 0xff) << 8);
            v0 |= (uint)((src[2] & 0xff) << 16);
            v0 |= (uint)((src[3] & 0xff) << 24);

            uint v1 = 0;
            v1 |= (uint)(src[4] & 0xff);
            v1 |= (uint)((src[5] & 0xff) << 8);
            v1 |= (uint)((src[6] & 0xff) << 16);
            v1 |= (uint)((src[7] & 0xff) << 24);

            uint[] key4 = new uint[4];
            key4[0] = (uint)bKey[0]; key4[0] |= (uint)bKey[1] << 8; key4[0] |= (uint)bKey[2] << 16; key4[0] |= (uint)bKey[3] << 24;
            key4[1] = (uint)bKey[4]; key4[1] |= (uint)bKey[5] << 8; key4[1] |= (uint)bKey[6] << 16; key4[1] |= (uint)bKey[7] << 24;
            key4[2] = (uint)bKey[8]; key4[2] |= (uint)bKey[9] << 8; key4[2] |= (uint)bKey[10] << 16; key4[2] |= (uint)bKey[11] << 24;
            key4[3] = (uint)bKey[12]; key4[3] |= (uint)bKey[13] << 8; key4[3] |= (uint)bKey[14] << 16; key4[3] |= (uint)bKey[15] << 24;

            // 32 rounds. The arithmetic relies on uint wraparound and would throw inside a checked
            // context.
            int n = 32;
            uint sum = 0;

            while (n-- > 0)
            {
                // The two halves use different key words, picked from the low 2 bits of sum and
                // from bits 11-12 of sum.
                v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key4[sum & 3]);
                sum += 0x9E3779B9;
                v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key4[(sum >> 11) & 3]);
            }

            dest[0] = (byte)(v0 & 0xff);
            dest[1] = (byte)((v0 >> 8) & 0xff);
            dest[2] = (byte)((v0 >> 16) & 0xff);
            dest[3] = (byte)((v0 >> 24) & 0xff);

            dest[4] = (byte)(v1 & 0xff);
            dest[5] = (byte)((v1 >> 8) & 0xff);
            dest[6] = (byte)((v1 >> 16) & 0xff);
            dest[7] = (byte)((v1 >> 24) & 0xff);
        }

        ///<summary>	Decrypt a string </summary>
        ///<param name="text"> Data to decrypt </param>
        ///<returns> Decrypted string.</returns>
        public static string DecryptString(string text)
        {
            // This only Base64-decodes the text and reads the bytes as ASCII.
            return B64Decrypt(text);
        }

        ///<summary>	B64Decrypt returns an ascii string</summary>
        ///<param name="b64"> Data to decrypt </param>
        private static string B64Decrypt(string b64)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            return (B64Decrypt(b64, asciiEncoding));
        }

        ///<summary>	B64Decrypt returns an encoded string.</summary>
        ///<param name="b64"> Data to decrypt.</param>
        ///<param name="enc"> Encoding type to use.</param>
        private static string B64Decrypt(string b64, Encoding enc)
        {
            // Throws FormatException on input that is not valid Base64.
            byte[] data = global::System.Convert.FromBase64String(b64);

            return (enc.GetString(data));
        }

    }
}
