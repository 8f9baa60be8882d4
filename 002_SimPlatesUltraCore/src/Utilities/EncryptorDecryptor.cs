namespace SimPlatesUltra.Core.Utilities
{
    /// <summary>
    /// Turns log lines into ASCII text that is not readable as it stands: each line is XORed with
    /// the key (DauntlessHelper.LoTransform), then written as three digits a character
    /// (DauntlessHelper.EncryptData).
    /// </summary>
    public static class EncryptorDecryptor
    {
        private const string Key = "SimPlatesUltraLog";

        public static string Encrypt(string text)
        {
            return DauntlessHelper.EncryptData(DauntlessHelper.LoTransform(text, Key));
        }

        /// <summary>
        /// Encrypt keeps no state from one line to the next, so there is nothing to reset.
        /// </summary>
        public static void Reset()
        {
        }
    }
}
