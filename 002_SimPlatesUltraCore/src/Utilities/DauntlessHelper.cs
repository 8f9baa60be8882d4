using System;

namespace SimPlatesUltra.Core.Utilities
{
    /// <summary>
    /// Simple reversible text encodings. These are plain character transforms, not real encryption.
    /// </summary>
    public class DauntlessHelper
    {
        /// <summary>
        /// Decrypts Data Into A String.
        /// 
        /// Syntax:  
        /// 
        /// string data = DauntlessHelper.DecryptData( &quot;181119116104105115032105115032097032116101120116&quot; );
        /// </summary>
        /// <param name="encryptedData">the string argument</param>
        /// <returns>String returned as unencrypted version.</returns>
        public static string DecryptData(string encryptedData)
        {
            // Reads three decimal digits per character. It stops at the first group that does not
            // parse or falls outside 1 to 254, and any trailing 1 or 2 digits are ignored.
            string DecryptData = null;

            int iValue = 0;
            DecryptData = string.Empty;
            while (encryptedData.Length >= 3)
            {

                if (!(int.TryParse(encryptedData.Substring(0, 3), out iValue)) || iValue <= 0 || iValue >= 255)
                {
                    break;
                }
                encryptedData = encryptedData.Substring(3);
                DecryptData = DecryptData + VisualBasicHelper.Chr(iValue);
            }

            return DecryptData;
        }

        /// <summary>
        /// Encrypts Data Into A String.
        /// 
        /// Syntax:  
        /// 
        /// string data = DauntlessHelper.EncryptData( "This is a text" );
        /// </summary>
        /// <param name="data">the string argument</param>
        /// <returns>String returned as encrypted version.</returns>
        public static string EncryptData(string data)
        {
            // Each character's code becomes three zero-padded digits, e.g. "A" (65) becomes "065".
            // A code above 999 would not fit in the three-digit slice.
            string EncryptData = string.Empty;

            for (int iCtr = 0; iCtr <= data.Length - 1; iCtr++)
            {
                string temp = "00" + (VisualBasicHelper.Asc(data.ToCharArray()[iCtr])).ToString();
                EncryptData = EncryptData + temp.Substring(temp.Length - 3, 3);
            }

            return EncryptData;
        }


        /// <summary>
        /// loTransform Algorithm: XORs the text with the repeating key.
        /// </summary>
        public static string LoTransform(string text, string key)
        {
            int i, j;
            string strReturn = string.Empty;

            for (i = 0; i < text.Length; i++)
            {
                // The key repeats along the text. With a 3-char key, text index 4 uses key index
                // 1. An empty key throws on the modulo. Applying the transform twice with the same
                // key restores the text.
                j = i % key.Length;
                strReturn = strReturn + VisualBasicHelper.Chr((VisualBasicHelper.Asc(key.Substring(j, 1))) ^ (VisualBasicHelper.Asc(text.Substring(i, 1))));
            }

            return strReturn;


        }

    }
}
