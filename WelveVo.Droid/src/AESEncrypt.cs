namespace WelveVo.Droid
{
    /// <summary>
    /// The map service password reaches the app encrypted by the product's server. Its key is not
    /// known here and the server stand-in sends the password as plain text, so this stand-in passes
    /// the text through unchanged; it decrypts nothing.
    /// </summary>
    public static class AESEncrypt
    {
        public static string DecryptStringAES(this string cipherText)
        {
            return cipherText ?? string.Empty;
        }
    }
}
