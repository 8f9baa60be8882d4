using System;
using System.Text;

namespace SimPlatesUltra.Core.Utilities
{
    /// <summary>
    /// Covers portions of Microsoft.VisualBasic.Strings lib for examples like "Chr(n)" and IsNumeric, etc. 
    /// </summary>
    class VisualBasicHelper
    {
        /// <summary>
        /// Similar to VisualBasic.Chr, returns a string of the ascii character corresponding to the chrNum passed in. 
        /// </summary>
        /// <param name="intByte"></param>
        /// <returns></returns>
        public static String Chr(int intByte)
        {
          //Argument checking
          if ((intByte < 0) || (intByte > 255))
            throw new ArgumentOutOfRangeException("intByte", intByte, "Must be between 1 and 255.");

          // The range check above keeps the byte cast lossless, and code page 1252 maps each
          // single byte to one character.
          byte[] byteArray = new byte[] { (byte)intByte };
          //Return it as a string 
          return Encoding.GetEncoding(1252).GetString(byteArray);
        }
        /// <summary>
        /// Similar to VisualBasic.Asc gets the ascii character value as an int for the char provided. Only works for 
        /// byte sized character sets and does not include code pages that are double byte currently. 
        /// </summary>
        /// <param name="pChar"></param>
        /// <returns></returns>
        public static int Asc(Char pChar)
        {
            char[] charArray = new char[] { pChar };
            // Code page 1252 is single-byte, so the first byte is the whole encoded character.
            return Encoding.GetEncoding(1252).GetBytes(charArray)[0];
        }

        public static int Asc(String strChar)
        {
            // Only the first character counts; an empty string throws IndexOutOfRangeException.
            return Asc(strChar.ToCharArray()[0]);
        }

        public static bool IsNumeric(String testVar)
        {
            double testRes = 0;
            // Parsing uses the current culture's separators, so "1,5" may pass on one machine and
            // fail on another; null gives false.
            return double.TryParse(testVar, out testRes);
        }
    }
}
