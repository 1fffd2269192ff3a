/*
 * Encrypts strings or byte arrays with RijndaelManaged, using a 128-bit block, PKCS7 padding and
 * the fixed key and IV from CryptKey and CryptIV, and returns the ciphertext as lowercase hex.
 * Decryption parses that hex back into bytes and runs the matching decryptor with the same
 * settings. Each call builds a fresh RijndaelManaged, so no cipher state is shared between calls.
 * Encrypt(string) and Decrypt add UTF-8 conversion on top of the byte-level methods, so text
 * survives a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Galviren.Core
{
    internal class Crypto
    {
        private static byte[] CryptKey
        {
            get
            {
                return Convert.FromBase64String("mrnRYtnrCmMHX8wp5K4raZiB5ZKNcTNrimtJFck87OU=");
            }
        }

        private static byte[] CryptIV
        {
            get
            {
                return Convert.FromBase64String("3mVBuq6IdBLhF22hcm4QBg==");
            }
        }

        public static string Encrypt(string toEncrypt)
        {
            // Null or empty input is returned as is rather than encrypted, and Decrypt of an empty
            // string yields an empty string, so empty text round-trips.
            if (string.IsNullOrEmpty(toEncrypt)) { return toEncrypt; }
            return Encrypt(Encoding.UTF8.GetBytes(toEncrypt));
        }

        public static string Encrypt(byte[] toEncryptArray)
        {
            RijndaelManaged rDel = new RijndaelManaged
            {
                BlockSize = 128,
                Key = CryptKey,
                IV = CryptIV,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            // Each byte becomes two hex digits, for example 0x0A gives "0a", so the output is
            // twice the ciphertext length, and with 16-byte PKCS7 blocks that is a multiple of 32
            // characters.
            return string.Join("", resultArray.Select(x => x.ToString("x2")).ToArray());
        }

        public static string Decrypt(string toDecrypt)
        {
            return Encoding.UTF8.GetString(DecryptToBytes(toDecrypt));
        }

        public static byte[] DecryptToBytes(string toDecrypt)
        {
            try
            {
                if (string.IsNullOrEmpty(toDecrypt)) { return new byte[0]; }
                // An odd length cannot be split into hex pairs, so it yields no bytes, which
                // Decrypt turns into an empty string.
                if (toDecrypt.Length % 2 != 0) { return new byte[0]; }
                List<byte> bytes = new List<byte>();
                for (int index = 0; index < toDecrypt.Length; index += 2)
                {
                    // A pair that is not valid base-16 throws here and is reported through the
                    // catch below.
                    bytes.Add(Convert.ToByte(toDecrypt.Substring(index, 2), 16));
                }
                byte[] toEncryptArray = bytes.ToArray();
                RijndaelManaged rDel = new RijndaelManaged()
                {
                    BlockSize = 128,
                    Key = CryptKey,
                    IV = CryptIV,
                    Padding = PaddingMode.PKCS7
                };

                ICryptoTransform cTransform = rDel.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                return resultArray;
            }
            catch (Exception)
            {
                // Bad hex, a wrong block length and bad padding all surface as this one
                // ArgumentException, and the inner exception is not attached.
                throw new ArgumentException("Provided key is not valid.");
            }
        }
    }
}
