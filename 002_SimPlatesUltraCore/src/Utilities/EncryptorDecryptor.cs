namespace SimPlatesUltra.Core.Utilities
{
    /// <summary>
    /// Turns log lines into ASCII text that is not readable as it stands: each line is XORed with
    /// the key (DauntlessHelper.LoTransform), then written as three digits a character
    /// (DauntlessHelper.EncryptData).
    /// </summary>
    public static class EncryptorDecryptor
    {
        private const string DefaultKey = "SimPlatesUltraLog";
        private static string key = DefaultKey;

        public static string Encrypt(string text)
        {
            return DauntlessHelper.EncryptData(DauntlessHelper.LoTransform(text, key));
        }

        /// <summary>
        /// Puts the default key back.
        /// </summary>
        public static void Reset()
        {
            key = DefaultKey;
        }
    }
}
