using System;
using System.Security.Cryptography;
using System.Text;

namespace WelveVo.Droid
{
    /// <summary>
    /// The map service credentials come from the server encrypted: AES-128 in CBC mode with PKCS7
    /// padding, Base64 text, under the key and IV below (the server encrypts with the same pair).
    /// </summary>
    public static class AESEncrypt
    {
        static readonly byte[] Key = Encoding.UTF8.GetBytes("Quarevik#AM-2016");
        static readonly byte[] IV = Encoding.UTF8.GetBytes("WelveVo!Mobile#1");

        /// <summary>
        /// Text that is not such a cipher (a password stored in plain text) comes back unchanged;
        /// null or empty gives an empty string.
        /// </summary>
        public static string DecryptStringAES(this string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;
            try
            {
                using (var aes = Create())
                using (var decryptor = aes.CreateDecryptor())
                {
                    var bytes = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return cipherText;
            }
        }

        public static string EncryptStringAES(this string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            using (var aes = Create())
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        static Aes Create()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Key;
            aes.IV = IV;
            return aes;
        }
    }
}
