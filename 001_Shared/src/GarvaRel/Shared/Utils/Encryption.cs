/*
 * Encrypts strings with AES under one fixed key and returns Base64. Encrypt and Decrypt pair with
 * each other, while Decrypt_ECB only reads. Null in gives null out for all three methods.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GarvaRel.Shared.Utils
{
    // AES with the app's own key: CBC with a random IV in front of the cipher text; ECB for what older versions stored.
    public class Encryption
    {
        /// <summary>
        /// The key is the SHA-256 of a constant text: 32 bytes, so AES runs with a 256-bit key.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("GarvaRel.Shared.Utils.Encryption"));

        public string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                // Output layout is the 16-byte IV, then cipher text padded with PKCS7. Five bytes
                // of UTF-8 text give 16 + 16 = 32 bytes, which is 44 Base64 characters.
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public string Decrypt(string cipherText)
        {
            if (cipherText == null)
            {
                return null;
            }
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                // With a 128-bit block, the first 16 decoded bytes are taken as the IV; shorter
                // input makes Array.Copy throw.
                var ivLength = aes.BlockSize / 8;
                var iv = new byte[ivLength];
                Array.Copy(data, iv, ivLength);
                var plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }

        public string Decrypt_ECB(string cipherText)
        {
            if (cipherText == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                // The whole decoded buffer is cipher text with PKCS7 padding; a length or padding
                // that does not fit throws a CryptographicException.
                return Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromBase64String(cipherText), PaddingMode.PKCS7));
            }
        }
    }
}
