/*
 * Encrypts and decrypts payment setting strings with AES using a fixed Base64 key and the default
 * CBC mode with PKCS7 padding. Encrypt makes a random IV for each call and stores it in front of
 * the ciphertext. Decrypt splits the IV back off. Both methods pass null and empty strings through
 * unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

namespace api.Helpers
{
    public static class PaymentSettingsEncryptionHelper
    {
        /// <summary>
        /// Both methods decode this same constant, so changing it makes every stored value
        /// unreadable.
        /// </summary>
        public const string EncryptionKey = "/n1jPgllrEHKZ/HMtp/8smOJExU7zXTT1Ub/YdlEhic=";

        public static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return plainText;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(EncryptionKey);
                // A fresh IV each call means the same plaintext encrypts to different text each
                // time, so stored values cannot be compared for equality as ciphertext.
                aes.GenerateIV();

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
                    byte[] encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    // Layout is IV (16 bytes, the AES block size) followed by the ciphertext, all
                    // Base64-encoded. Decrypt depends on this order.
                    byte[] combined = aes.IV.Concat(encryptedBytes).ToArray();
                    return Convert.ToBase64String(combined);
                }
            }
        }


        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return cipherText;

            byte[] fullCipher = Convert.FromBase64String(cipherText);
            // The first 16 bytes are the IV that Encrypt put in front. Input shorter than that
            // gives a short IV, and assigning it throws.
            byte[] iv = fullCipher.Take(16).ToArray();
            byte[] encryptedBytes = fullCipher.Skip(16).ToArray();

            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(EncryptionKey);
                aes.IV = iv;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // A wrong key or changed bytes normally fail the padding check and throw a
                    // CryptographicException.
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    return System.Text.Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }
    }
}
