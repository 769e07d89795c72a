/*
 * Encrypts and decrypts strings with TripleDES, returning and accepting Base64 text. Both
 * directions build the key the same way: a fixed key string has its characters reversed and is
 * then hashed with MD5. Both use the same mode and padding, so only text made by EncryptTripleDES
 * can be read back by DecryptTripleDES. Any change to the key string, ScrambleKey, the hash or the
 * cipher settings must be made in both methods, or previously stored values stop decrypting.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Data;


namespace api.Helpers
{
    public class CryptoApi
    {
        public static string EncryptTripleDES(string sIn)
        {
            string _sKey = "YOUR_TRIPLEDES_KEY_PLACEHOLDER";

            // The reversed key string, not the literal, is what gets hashed.
            _sKey = ScrambleKey(_sKey);

            using TripleDES _CryptoProvider = TripleDES.Create();
            using MD5 _MD5 = MD5.Create();

            // MD5 gives 16 bytes, which TripleDES accepts as a two-part key.
            _CryptoProvider.Key = _MD5.ComputeHash(Encoding.ASCII.GetBytes(_sKey));
            _CryptoProvider.Mode = CipherMode.ECB;
            _CryptoProvider.Padding = PaddingMode.PKCS7;

            var encryptor = _CryptoProvider.CreateEncryptor();
            // The plaintext is read as UTF-8, and DecryptTripleDES decodes it the same way.
            byte[] input = Encoding.UTF8.GetBytes(sIn);
            byte[] result = encryptor.TransformFinalBlock(input, 0, input.Length);

            return Convert.ToBase64String(result);
        }


        /// <summary>
        /// Reverses EncryptTripleDES: Base64 to bytes, decrypt, then UTF-8 to text. Input that is
        /// not valid Base64 throws a FormatException. A wrong key or altered bytes usually fail the
        /// PKCS7 padding check and throw.
        /// </summary>
        public static string DecryptTripleDES(string sOut)
        {
            string _sKey = "YOUR_TRIPLEDES_KEY_PLACEHOLDER";

            _sKey = ScrambleKey(_sKey);

            using TripleDES _CryptoProvider = TripleDES.Create();
            using MD5 _MD5 = MD5.Create();

            _CryptoProvider.Key = _MD5.ComputeHash(Encoding.ASCII.GetBytes(_sKey));
            _CryptoProvider.Mode = CipherMode.ECB;
            _CryptoProvider.Padding = PaddingMode.PKCS7;

            var decryptor = _CryptoProvider.CreateDecryptor();
            byte[] input = Convert.FromBase64String(sOut);
            byte[] result = decryptor.TransformFinalBlock(input, 0, input.Length);

            return Encoding.UTF8.GetString(result);
        }


        // ---------------- MY CUSTOM FUNCTIONS ------------------


        private static string ScrambleKey(string key)
        {
            // Reversing the characters is the only change made, so the same input always gives the
            // same key.
            char[] chars = key.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
