/*
 * Turns a string into one Base64 line and back with AES-CBC: both methods hash the key's UTF-8
 * bytes with SHA-256 into the same 32-byte key, and Encrypt puts its random IV in front, where
 * Decrypt reads it back.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MacMBoxExport
{
    // Encrypts the lines of the licence config file and the scan info file (one Base64 line each).
    public static class Security
    {
        public static string Encrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.EncryptCbc(data, aes.IV);
                // PKCS7 padding, the EncryptCbc default, fills whole 16-byte blocks: a 5-byte text
                // gives 16 IV bytes plus 16 cipher bytes, 32 bytes or 44 Base64 characters.
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                // The first 16 bytes are the IV; input shorter than that makes BlockCopy throw.
                byte[] iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, iv.Length, data.Length - iv.Length), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
